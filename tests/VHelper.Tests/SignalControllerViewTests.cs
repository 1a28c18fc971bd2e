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
