using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

public class SignalControllerViewTests
{
    [Fact]
    public void ThePhaseTableGivesOneRowPerColumnWithEachPhasesValue()
    {
        var grid = new PhaseGrid("phases");
        grid.UpdateData(new List<RBCPhase>
        {
            new RBCPhase { Number = 2, Yellow = 3.5, VehExtension = 2 },
            new RBCPhase { Number = 6, Yellow = 4, VehExtension = 1.5 },
        });

        var rows = grid.Data.ToDictionary(row => (string)row[0], row => row.Skip(1).ToArray());
        Assert.Equal(new object[] { 2, 6 }, rows["Phasennummer"]);
        Assert.Equal(new object[] { 3.5, 4.0 }, rows["Gelb"]);
        Assert.Equal(new object[] { 2.0, 1.5 }, rows["VehicleExtension"]);
    }

    [Fact]
    public void ARingBarrierFileFillsThePlanWithPhasesPatternsOverlapsAndSequences()
    {
        var controller = new Controller
        {
            ExecutionFrequency = 10,
            VehicleSignalGroups = new List<VehicleSignalGroup>
            {
                new VehicleSignalGroup { ID = 2, Name = "EBT", MinGreen = 50, MaxGreen1 = 300, Yellow = 35, RedClearance = 15 },
                new VehicleSignalGroup { ID = 6, Name = "WBT", MinGreen = 50, MaxGreen1 = 250, Yellow = 40, RedClearance = 20 },
            },
            Patterns = new List<Pattern>
            {
                new Pattern
                {
                    PatternNumber = 3, CycleLength = 900, Offset = 120,
                    VehicleSignalGroupsInPattern = new List<VehicleSignalGroupsInPattern>
                    {
                        new VehicleSignalGroupsInPattern { VehicleSignalGroup = 6, Split = 420 },
                    },
                },
            },
            VehicleOverlapSignalGroups = new List<VehicleOverlapSignalGroup>
            {
                new VehicleOverlapSignalGroup { ID = 9, Parents = new List<int> { 2, 6 }, DelayEnable = new List<int>(), TrailEnable = new List<object>(), Yellow = 30 },
            },
            Sequence = new Sequence
            {
                BarrierGroups = new List<BarrierGroup>
                {
                    new BarrierGroup { RingGroups = new List<RingGroup> { new RingGroup { VehicleSignalGroups = new List<int> { 2 } }, new RingGroup { VehicleSignalGroups = new List<int> { 6 } } } },
                },
            },
        };
        var signalController = new VISSIMSignalController { SignalType = VISSIMSignalControllerType.RINGBARRIERCONTROLLER };

        var plan = SignalPlanBuilder.Create(signalController, new PRBC { Controller = controller });

        Assert.Equal(new[] { 2, 6 }, plan.Phases.Select(p => p.Number));
        Assert.Equal(3.5, plan.Phases[0].Yellow);
        // Pattern 3's split lands in the phase's third pattern slot, in seconds.
        Assert.Equal(42.0, plan.Phases[1].GetPattern(3).Splits);
        var pattern = Assert.IsType<RBCPattern>(plan.signalValues[2]);
        Assert.Equal(90.0, pattern.CycleLength);
        Assert.Equal("2,6", Assert.Single(plan.OverlapPhases).ParentPhase);
        Assert.Equal(4, plan.Sequences.Count);
        Assert.Equal(new[] { 2 }, plan.Sequences[0].Phases);
        Assert.Equal(new[] { 6 }, plan.Sequences[1].Phases);
        Assert.Equal(10, Assert.IsType<RBCGlobal>(plan.patternSource).ExecutionFrequency);
        Assert.Empty(plan.Preempts);
    }

    // The chart draws into a DrawingVisual (WPF).
    [WindowsFact]
    public void TheTimingChartPlacesRingsSideBySideAndMakesABarrierAsLongAsItsLongestRing()
    {
        var controller = new Controller
        {
            VehicleSignalGroups = new List<VehicleSignalGroup>
            {
                new VehicleSignalGroup { ID = 1, MaxGreen1 = 200, Yellow = 30, RedClearance = 20 },
                new VehicleSignalGroup { ID = 2, MaxGreen1 = 150, Yellow = 30, RedClearance = 20 },
                new VehicleSignalGroup { ID = 5, MaxGreen1 = 500, Yellow = 30, RedClearance = 20 },
            },
            Sequence = new Sequence
            {
                BarrierGroups = new List<BarrierGroup>
                {
                    new BarrierGroup
                    {
                        RingGroups = new List<RingGroup>
                        {
                            new RingGroup { VehicleSignalGroups = new List<int> { 1, 2 } },
                            new RingGroup { VehicleSignalGroups = new List<int> { 5 } },
                        }
                    }
                }
            }
        };

        var chart = new ChartBuilder(new PRBC { Controller = controller }, 0);

        // Ring 1: 25 s + 20 s; ring 2: 55 s. The barrier takes the longer ring, 55 s, and the
        // second phase of ring 1 starts where the first ends.
        Assert.Equal(55.0, chart.TotalSpan(), 6);
        var second = chart.Bars().Single(bar => bar.laneCount == 2);
        Assert.Equal(25.0, second.offset, 6);
        Assert.Equal(15.0, second.firstLength, 6);
    }
}
