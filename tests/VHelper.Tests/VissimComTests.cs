using System;
using System.IO;
using VISSIMCOM;
using Xunit;

namespace VHelper.Tests;

public class VissimComTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("vissimcom").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private IVISSIMCOM StartWithNetwork(out string netPath)
    {
        netPath = Path.Combine(dir, "corridor.inpx");
        File.WriteAllText(netPath, "<network version=\"2024\"><links /></network>");
        IVISSIMCOM com = VissimComFactory.CreateVissimCom("{EA8D3A06-0000-0000-0000-000000000000}");
        Assert.True(com.IsSuccess);
        com.LoadNet(netPath);
        return com;
    }

    [Fact]
    public void WrapperFromTheFactoryLoadsSavesAsAndCountsRuns()
    {
        IVISSIMCOM com = StartWithNetwork(out string netPath);
        Assert.Equal("corridor.inpx", com.FileName);
        string copyPath = Path.Combine(dir, "corridor_copy.inpx");

        com.SaveNetAs(copyPath);
        Assert.Equal(File.ReadAllText(netPath), File.ReadAllText(copyPath));
        Assert.Equal("corridor_copy.inpx", com.FileName);

        Assert.Equal(0, com.NumPreviousResults);
        com.RunContinuous();
        Assert.Equal(1, com.NumPreviousResults);
        com.RemoveSimulationRun();
        Assert.Equal(0, com.NumPreviousResults);
        com.Exit();
    }

    [Fact]
    public void AddedLinksAreJoinedByAConnectorAndKeepTheirAttributes()
    {
        IVISSIMCOM com = StartWithNetwork(out _);
        com.AddLink(1, "0,0,0 0,240,0", new object[] { 3.5, 3.5 });
        com.AddLink(2, "0,240,0 0,452,0", new object[] { 3.5 });
        com.AddConnector(3, 1, 2, 240, 2, 1, 0.1, 1, "GAP");
        com.SetLinkAttValue(3, "Name", "ramp");
        com.ChangeLinkBehaviorType(2, 7);

        Assert.Equal("ramp", com.GetLinkAttValue(3, "Name"));
        Assert.Equal(7, com.GetLinkAttValue(2, "LinkBehavType"));
        Assert.Null(com.GetLinkAttValue(1, "Name"));
    }

    [Theory]
    [InlineData("{525C407B-1}", typeof(VISSIMCOM8))]
    [InlineData("{C7813577-1}", typeof(VISSIMCOM9))]
    [InlineData("{525C407C-1}", typeof(VISSIMCOM10))]
    [InlineData("{525C4079-1}", typeof(VISSIMCOM11))]
    [InlineData("{525C407D-1}", typeof(VISSIMCOM2020))]
    [InlineData("{F2E02FC6-1}", typeof(VISSIMCOM2021))]
    [InlineData("{65C8BBBB-1}", typeof(VISSIMCOM2022))]
    [InlineData("{0AF6CC5C-1}", typeof(VISSIMCOM2023))]
    [InlineData("{EA8D3A06-1}", typeof(VISSIMCOM2024))]
    [InlineData("{F0E76FB3-1}", typeof(VISSIMCOM2025))]
    [InlineData("{DDE80009-1}", typeof(VISSIMCOM2026))]
    public void FactoryReturnsTheWrapperOfEachClassIdentifier(string classId, Type wrapper)
    {
        Assert.Equal(wrapper, VissimComFactory.CreateVissimCom(classId).GetType());
    }

    [Fact]
    public void FactoryReturnsNullForAnUnknownClassIdentifier()
    {
        Assert.Null(VissimComFactory.CreateVissimCom("{00000000-1}"));
    }
}
