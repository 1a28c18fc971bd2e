using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class ReportAndRoutingTests
{
    // The routing window's "delete decisions" goes through the network editor as one undoable
    // command (Windows only: the network model holds WPF points).
    [WindowsFact]
    public void StaticRoutingDecisionsAreDeletedAsOneUndoableCommand()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        network.StaticRoutingDecisions = new Dictionary<long, VehicleInput2> { [1] = new VehicleInput2(), [2] = new VehicleInput2() };
        var editor = new NetworkEditor(network);

        Assert.False(editor.DeleteStaticRoutingDecisions(new List<long> { 1, 3 }).IsValid());
        Assert.Equal(2, network.StaticRoutingDecisions.Count);
        Assert.True(editor.DeleteStaticRoutingDecisions(new List<long> { 1, 2 }).IsValid());
        Assert.Empty(network.StaticRoutingDecisions);
        Assert.True(editor.Undo().IsValid());
        Assert.Equal(2, network.StaticRoutingDecisions.Count);
    }
}
