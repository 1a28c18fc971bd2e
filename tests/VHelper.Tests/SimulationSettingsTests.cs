using VHelper;
using Xunit;

namespace VHelper.Tests;

public class SimulationSettingsTests
{
    private static VISSIMSimulationSetting Valid() => new VISSIMSimulationSetting
    {
        SimPeriod = 3600, SimRes = 10, RandSeed = 42, RandSeedIncr = 1, NumRuns = 10, StartTm = 0
    };

    [Fact]
    public void SoundSettingsPassValidation()
    {
        Assert.Null(Valid().Validate());
    }

    [Fact]
    public void SeedsThatWouldOverflowOnTheLastRunAreRejected()
    {
        var s = Valid();
        s.RandSeed = int.MaxValue - 5;
        Assert.Contains("exhausted", s.Validate());
        s.NumRuns = 6;
        Assert.Null(s.Validate());
    }

    [Fact]
    public void SpeedAndCoresAreCheckedOnlyWhenTheyApply()
    {
        var s = Valid();
        s.SimSpeed = 0;
        s.NumCores = 0;
        Assert.Null(s.Validate());
        s.UseMaxSimSpeed = false;
        Assert.Contains("speed", s.Validate());
        s.SimSpeed = 10;
        s.UseAllCores = false;
        Assert.Contains("cores", s.Validate());
    }

    [Fact]
    public void BreakMustLieWithinThePeriod()
    {
        var s = Valid();
        s.SimBreakAt = 3601;
        Assert.Contains("break", s.Validate());
    }

    [Fact]
    public void CloneCanBeEditedWithoutChangingTheOriginal()
    {
        var s = Valid();
        var c = s.Clone();
        c.NumRuns = 3;
        Assert.Equal(10, s.NumRuns);
        Assert.NotEqual(s.Signature, c.Signature);
    }
}
