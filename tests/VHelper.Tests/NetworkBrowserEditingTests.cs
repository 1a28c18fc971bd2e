using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

// The network browser's table edits go through the network editor: each is one undoable command
// on the network (Windows only: the network model holds WPF points).
public class NetworkBrowserEditingTests
{
    [WindowsFact]
    public void LinkAndLaneEditsApplyAndUndo()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        var editor = new NetworkEditor(network);
        LinkModel link = network.GetRoad(1);

        Assert.True(editor.ApplyNamedChanges(new List<long> { 1 }, "  North  ").IsValid());
        Assert.Equal("North", link.Name);
        Assert.Contains(1L, network.GetEditTracker().GetPendingIds());
        Assert.True(editor.Undo().IsValid());
        Assert.Equal("West", link.Name);

        var lanes = new List<Tuple<long, int>> { Tuple.Create(1L, 2) };
        Assert.True(editor.Edit(lanes, true, new List<int> { 20, 10, 20 }).IsValid());
        Assert.Equal(new[] { 10, 20 }, link.NoLeftLaneChangeVehicleClassbyLane.GetClosures(2));
        Assert.Null(link.NoRightLaneChangeVehicleClassbyLane.GetClosures(2));
        Assert.True(editor.Undo().IsValid());
        Assert.Null(link.NoLeftLaneChangeVehicleClassbyLane.GetClosures(2));
        Assert.False(editor.Edit(new List<Tuple<long, int>> { Tuple.Create(1L, 3) }, true, new List<int> { 10 }).IsValid());

        NetworkEditor.TimeIntervalData sign = editor.CreateStopSign(1, 1, 40);
        Assert.True(editor.Apply(sign).IsValid());
        Assert.True(editor.ChangeStopSigns(new[] { sign.id }, "Assign", (item, data) => { data.startTime = 3; data.endTime = 4; return true; }).IsValid());
        Assert.Equal(3L, network.StopSigns[sign.id].SignalControllerID);
        Assert.Equal(4L, network.StopSigns[sign.id].SignalGroupID);
        Assert.False(editor.ChangeStopSigns(new[] { sign.id + 1 }, "Assign", (item, data) => true).IsValid());
    }

    [Fact]
    public void NumberFilterNamesNumbersAndRanges()
    {
        FilterExpression filter = FilterExpression.Parse("3, 7-9 12");
        Assert.True(filter.Matches(3));
        Assert.True(filter.Matches(8));
        Assert.True(filter.Matches(12));
        Assert.False(filter.Matches(4));
        Assert.False(filter.Matches(10));
        Assert.Null(FilterExpression.Parse("main street"));
        Assert.Null(FilterExpression.Parse("   "));
    }

    [WindowsFact]
    public void PlacedObjectsMoveAndResizeOnTheirLink()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        var editor = new NetworkEditor(network);
        NetworkEditor.LinkData stop = editor.CreatePtStop(1, 1, 10, 15);
        Assert.True(editor.Apply(stop).IsValid());
        long id = network.BusStopDictionary.Keys.Max();

        Assert.True(editor.SetPositions(network.BusStopDictionary, new[] { id }, "public transport stop", 30).IsValid());
        Assert.Equal(30d, network.BusStopDictionary[id].Position);
        Assert.True(editor.SetLengths(network.BusStopDictionary, new[] { id }, "public transport stop", 20).IsValid());
        Assert.Equal(20d, network.BusStopDictionary[id].Length);
        Assert.False(editor.SetPositions(network.BusStopDictionary, new[] { id }, "public transport stop", 1e9).IsValid());
        Assert.False(editor.SetPositions(network.BusStopDictionary, new[] { id + 1 }, "public transport stop", 30).IsValid());
        Assert.True(editor.Undo().IsValid());
        Assert.Equal(15d, network.BusStopDictionary[id].Length);
    }
}
