using Xunit;

namespace VHelper.Tests;

// The tool windows' jobs that run through the program's own code (Windows only: the network model
// holds WPF points).
public class ToolWindowTests
{
    // The detector window's "create detectors" edit: the planned rows go into the network as one
    // undoable edit, and a row whose number is taken or whose place is off the lane refuses the
    // whole edit.
    [WindowsFact]
    public void DetectorWindowAddsPlannedDetectorsAsOneUndoableEdit()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        var editor = new NetworkEditor(network);
        NetworkEditor.DetectorData first = editor.CreateDetector(1, 1, 10, 2);
        NetworkEditor.DetectorData second = editor.CreateDetector(1, 2, 20, 2);
        second.id = first.id + 1;

        Assert.True(editor.AddDetectors(new[] { first, second }).IsValid());
        Assert.True(network.Detectors.ContainsKey(first.id));
        Assert.Equal(2, network.Detectors[second.id].LaneID);

        Assert.True(editor.Undo().IsValid());
        Assert.False(network.Detectors.ContainsKey(first.id));
        Assert.False(network.Detectors.ContainsKey(second.id));

        NetworkEditor.DetectorData offLane = editor.CreateDetector(2, 2, 10, 2); // link 2 has one lane
        offLane.id = second.id + 1;
        Assert.False(editor.AddDetectors(new[] { first, offLane }).IsValid());
        Assert.False(network.Detectors.ContainsKey(first.id));
        Assert.True(editor.AddDetectors(new[] { first }).IsValid());
        Assert.False(editor.AddDetectors(new[] { first }).IsValid());
    }
}
