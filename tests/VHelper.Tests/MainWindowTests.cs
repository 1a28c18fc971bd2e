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
}
