using System.IO;
using Xunit;

namespace VHelper.Tests;

// Relocating controller supply files: each distinct source is copied once to its backup, each
// controller then points at the backup name built from its stored file name and the template,
// and a backup that exists already is left alone (and its controllers keep their path) without
// overwrite. Windows only: the method takes the network model, whose fields hold WPF types.
public class SupplyFileTests
{
    [WindowsFact]
    public void RelocateSuppliesCopiesEachSourceOnceAndRenamesTheControllersFile()
    {
        string root = Path.Combine(Path.GetTempPath(), "vhelper-supply-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            string source = Path.Combine(root, "ctl.json");
            string backup = Path.Combine(root, "ctl_bak.json");
            File.WriteAllText(source, "{}");
            var first = new VISSIMSignalController { ID = 1, SupplyFile1 = "ctl.json", SupplyFile2 = "old" };
            var second = new VISSIMSignalController { ID = 2, SupplyFile1 = "ctl.json", SupplyFile2 = "old" };
            var record = new TurnRecord { Label = "{1}_bak" };
            record.Items.Add(new SignalControlInfo { SignalController = first, Title = "ctl.json", Category = source, Identifier = backup });
            record.Items.Add(new SignalControlInfo { SignalController = second, Title = "ctl.json", Category = source, Identifier = backup });

            RouteOption outcome = SupplyFileService.RelocateSupplies(null, record, false);

            Assert.True(File.Exists(backup));
            Assert.Equal(2, outcome.Index);
            Assert.False(outcome.IsSet);
            Assert.Equal("ctl_bak.json", first.SupplyFile1);
            Assert.Equal(string.Empty, first.SupplyFile2);
            Assert.Equal("ctl_bak.json", second.SupplyFile1);

            var third = new VISSIMSignalController { ID = 3, SupplyFile1 = "ctl.json", SupplyFile2 = "old" };
            var again = new TurnRecord { Label = "{1}_bak" };
            again.Items.Add(new SignalControlInfo { SignalController = third, Title = "ctl.json", Category = source, Identifier = backup });

            RouteOption skipped = SupplyFileService.RelocateSupplies(null, again, false);

            Assert.Equal(0, skipped.Index);
            Assert.Equal("ctl.json", third.SupplyFile1);
            Assert.Equal("old", third.SupplyFile2);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
