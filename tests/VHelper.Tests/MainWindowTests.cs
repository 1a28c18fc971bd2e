using System;
using System.IO;
using Xunit;

namespace VHelper.Tests;

public class MainWindowTests
{
    // Opening a shared project file as the project carries the database of the network the file
    // belongs to; resetting the network drops the stored database.
    [Fact]
    public void ASharedProjectsDatabaseIsCopiedToTheOpenNetworkAndAResetDeletesIt()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            string sharedNetwork = Path.Combine(folder, "shared.inpx");
            string openNetwork = Path.Combine(folder, "open.inpx");
            File.WriteAllText(NetworkDatabase.ResolveDatabasePath(sharedNetwork), "stored rows");

            NetworkStore.CopyDatabaseStrippingSuffix(sharedNetwork + ".vhe", openNetwork);

            string copied = NetworkDatabase.ResolveDatabasePath(openNetwork);
            Assert.Equal("stored rows", File.ReadAllText(copied));

            NetworkStore.ResetDatabase(openNetwork);
            Assert.False(File.Exists(copied));
            NetworkStore.ResetDatabase(openNetwork);
            Assert.True(File.Exists(NetworkDatabase.ResolveDatabasePath(sharedNetwork)));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // The main window's parking lot and pavement marking dialogs accept a record only with a valid
    // number and a span that lies on an existing link and lane.
    [WindowsFact]
    public void TheEditorDialogsRefuseABadNumberOrPlacement()
    {
        var editor = new NetworkEditor(NetworkEditorEditingTests.Load());

        var lot = new NetworkEditor.ParkingLotData { parkingLotId = 5, linkId = 1, laneNumber = 1, position = 10, length = 5 };
        Assert.Null(editor.Resolve(lot, 0));
        lot.parkingLotId = 0;
        Assert.NotNull(editor.Resolve(lot, 0));
        lot.parkingLotId = 5;
        lot.linkId = 99;
        Assert.NotNull(editor.Resolve(lot, 0));

        var marking = new NetworkEditor.SignalHeadData { id = 3, linkId = 2, laneNumber = 2, position = 20 };
        Assert.NotNull(editor.Resolve(marking, 0)); // link 2 has one lane
        marking.laneNumber = 1;
        Assert.Null(editor.Resolve(marking, 0));
    }
}
