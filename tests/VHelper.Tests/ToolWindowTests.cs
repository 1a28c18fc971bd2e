using Xunit;

namespace VHelper.Tests;

// The tool windows' jobs that run through the program's own code (Windows only: the network model
// holds WPF points).
public class ToolWindowTests
{
    // The detector window's "create detectors" edit: one detector per space of the typed lots, on
    // the controller typed as the multiplier, with ports counted on across the lots from the start
    // index; the planned rows go into the network as one undoable edit, and a row whose number is
    // taken or whose place is off the lane refuses the whole edit.
    [WindowsFact]
    public void DetectorWindowAddsPlannedDetectorsAsOneUndoableEdit()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        network.ParkingLots = new System.Collections.Generic.Dictionary<long, VISSIMParkingLot>
        {
            [1] = new VISSIMParkingLot { ID = 1, Name = "A", LinkID = 1, LaneID = 2, Position = 10, Length = 12, LengthPerSpace = 6 },
            [2] = new VISSIMParkingLot { ID = 2, Name = "B", LinkID = 2, LaneID = 1, Position = 0, Length = 6, LengthPerSpace = 6 }
        };
        var editor = new NetworkEditor(network);
        var planned = ParkingDetectorPlanner.BuildParkingDetectors(network, new long[] { 1, 9, 2 }, null, 3, 4);
        Assert.Equal(new[] { "A_4", "A_5", "B_6" }, planned.ConvertAll(r => r.name));
        Assert.Equal(new[] { 4, 5, 6 }, planned.ConvertAll(r => r.portNumber));
        Assert.All(planned, r => Assert.Equal(3, r.controllerNumber));
        NetworkEditor.DetectorData first = planned[0];
        NetworkEditor.DetectorData second = planned[1];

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

    // A link box that takes numbers lets a pasted link number through, and still stops letters.
    [Fact]
    public void LinkBoxPasteTakesLinkNumbers()
    {
        Assert.True(LinkPathBox.IsPasteAllowed(LinkPathText.NumbersAndSpaces, "1213"));
        Assert.False(LinkPathBox.IsPasteAllowed(LinkPathText.NumbersAndSpaces, "12abc"));
    }
}
