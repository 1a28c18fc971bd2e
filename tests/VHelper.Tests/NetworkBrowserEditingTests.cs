using System;
using System.Collections.Generic;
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
}
