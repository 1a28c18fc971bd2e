using System.IO;
using Xunit;

namespace VHelper.Tests;

// The batch run reads each file's run count, seed and document name before it starts the
// simulator: a network file through its XML root, a snapshot file through its keyword lines.
public class BatchRunTests
{
    [Fact]
    public void RunRequestReadsANetworkFileAsXmlAndASnapshotFileAsKeywordLines()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vhelper-batchrun-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        try
        {
            string network = Path.Combine(dir, "model.inpx");
            File.WriteAllText(network, "\uFEFF<?xml version=\"1.0\"?>\n<inpx doc=\"netdoc\"><macrosimulationscenario number_of_runs=\"4\" seed_base=\"42\" /></inpx>");
            TextStyleSpec fromNetwork = SimulationRunner.ToRunRequest(new RunSettings(network, null, false));
            Assert.Equal("netdoc", fromNetwork.GetSecondary());
            Assert.Equal(4, fromNetwork.GetMinSize());
            Assert.Equal(42, fromNetwork.GetMaxSize());

            string snapshot = Path.Combine(dir, "model.snp");
            File.WriteAllText(snapshot, "  BASE_SEED 1 snapdoc\nNUMBER_RUNS 5\nSNAPSHOT 1\nRANDOM_SEED_I 3\nSNAPSHOT 2\nRANDOM_SEED_I 9\n");
            TextStyleSpec fromSnapshot = SimulationRunner.ToRunRequest(new RunSettings(snapshot, null, false));
            Assert.Equal("snapdoc", fromSnapshot.GetSecondary());
            Assert.Equal(5, fromSnapshot.GetMinSize());
            Assert.Equal(3, fromSnapshot.GetMaxSize());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
