using System.Linq;
using Xunit;

namespace VHelper.Tests;

// Behaviours fall in one comparison group when their car-following model (ignoring case) and
// cycle-track kind agree; the legend presets pair each of their four levels with each of their
// three rings, numbered priority, level, ring.
public class DrivingBehaviorComparisonTests
{
    [Fact]
    public void BehavioursOfOneModelAndTrackKindAreEquivalent()
    {
        var a = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann99" };
        var b = new VISSIMDrivingBehavior { carFollowModType = "WIEDEMANN99" };
        var cycle = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann99", IsCycleTrackKind = true };
        var other = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann74" };

        Assert.True(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, b));
        Assert.False(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, cycle));
        Assert.False(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, other));
        Assert.True(DrivingBehaviorHelper.AreBehaviorsEquivalent(
            new VISSIMDrivingBehavior { carFollowModType = null }, new VISSIMDrivingBehavior { carFollowModType = null }));
    }

    // The presets hold WPF colours, whose runtime exists on Windows only.
    [WindowsFact]
    public void LegendItemsPairEveryLevelWithEveryRingUnderItsLegend()
    {
        var items = LegendPresets.FlattenLegendItems().ToList();

        Assert.Equal(24, items.Count);
        Assert.Equal(new[] { 111, 112, 113, 121 }, items.Take(4).Select(item => item.Number));
        Assert.Equal(243, items.Last().Number);
        Assert.Same(LegendPresets.SecondaryLegend, items[12].GetParentGroup());
        // The third level of each preset carries a behaviour's stored defaults.
        var defaults = new VISSIMDrivingBehavior();
        Assert.Equal(defaults.w99cc0_Default, LegendPresets.PrimaryLegend.Capacity[2].GetStandstillDistance());
        Assert.Equal(defaults.w99cc2_Default, LegendPresets.PrimaryLegend.Capacity[2].GetFollowingVariation());
        Assert.Equal(defaults.w74ax_Default, LegendPresets.SecondaryLegend.Capacity[2].GetAverageStandstillDistance());
        Assert.Equal(defaults.w74bxAdd_Default, LegendPresets.SecondaryLegend.Capacity[2].GetAdditiveFactor());
        Assert.Equal(defaults.w74bxMult_Default, LegendPresets.SecondaryLegend.Capacity[2].GetMultiplicativeFactor());
    }
}

// The link values file of the import/export buttons: one "behaviour,capacity" line per
// behaviour; the import sets the capacity of each behaviour the network holds and skips the rest.
public class LinkValuesFileTests
{
    [WindowsFact]
    public void CapacitiesAreExportedAndImportedForKnownBehavioursOnly()
    {
        string path = System.IO.Path.GetTempFileName();
        try
        {
            var network = new VISSIMNetwork();
            network.DrivingBehaviorTypes[1] = new VISSIMDrivingBehavior { ID = 1, Capacity = 1800 };
            network.DrivingBehaviorTypes[2] = new VISSIMDrivingBehavior { ID = 2, Capacity = 1500, carFollowModType = "External1" };
            VissimNetworkTools.SaveCapacitiesToFile(path, network);
            Assert.Equal(new[] { "1,1800" }, System.IO.File.ReadAllLines(path));

            System.IO.File.WriteAllLines(path, new[] { "ID,Capacity", "1, 2000", "9,900", "", "2,1600" });
            var changed = VissimNetworkTools.LoadCapacitiesFromFile(path, network);
            Assert.Equal(new[] { 1, 2 }, changed.OrderBy(id => id));
            Assert.Equal(2000, network.DrivingBehaviorTypes[1].Capacity);
            Assert.Equal(1600, network.DrivingBehaviorTypes[2].Capacity);
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }
}
