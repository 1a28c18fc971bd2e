using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

// The link stage reads link segment rows from the results databases in the network's results
// folder: a table whose columns carry the lane record's keys is found by its columns, whatever its
// name, and a table of another kind in the same database is left alone. The node stage keeps each
// run's row of the same turn and interval, and the overview's runs come from the run log.
public class ResultStageTests
{
    [WindowsFact]
    public void LinkResultsAreReadFromTheTableThatCarriesTheLaneKeys()
    {
        string root = Path.Combine(Path.GetTempPath(), "vhelper-results-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            var settings = new NetworkImportSettings { fileName = Path.Combine(root, "net.inpx"), network = new VISSIMNetwork() };
            string folder = SqliteHelper.BuildOutputPath(settings.fileName, null);
            Directory.CreateDirectory(folder);
            string database = Path.Combine(folder, RuntimeGuard.Lookup(1924534946));
            using (var connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText =
                    "CREATE TABLE segments (SimRun TEXT, LinkID INTEGER, LaneID INTEGER, SegStartDistance INTEGER, SegLength REAL, StartTime INTEGER, EndTime INTEGER, Volume REAL, Speed REAL, Density REAL);" +
                    "INSERT INTO segments VALUES ('1', 7, 1, 0, 50.0, 0, 900, 1200.0, 48.5, 24.7);" +
                    "INSERT INTO segments VALUES ('2', 7, 1, 0, 50.0, 0, 900, 1000.0, NULL, 20.0);" +
                    "CREATE TABLE counters (SimRun TEXT, QCID INTEGER, StartTime INTEGER);" +
                    "INSERT INTO counters VALUES ('1', 3, 0);" +
                    "CREATE TABLE turns (SimRun TEXT, NodeID INTEGER, FromLink INTEGER, ToLink INTEGER, StartTime INTEGER, EndTime INTEGER, Volume INTEGER);" +
                    "INSERT INTO turns VALUES ('1', 4, 7, 8, 0, 900, 300);" +
                    "INSERT INTO turns VALUES ('2', 4, 7, 8, 0, 900, 280);" +
                    "CREATE TABLE SIMULATIONRUN (NO INTEGER, TIMESTAMP TEXT, RANDSEED INTEGER, VISSIMVER TEXT, COMMENT TEXT);" +
                    "INSERT INTO SIMULATIONRUN VALUES (1, '2024-05-02 10:00', 42, '2024.00-01', NULL);" +
                    "INSERT INTO SIMULATIONRUN VALUES (2, '2024-05-02 10:05', 43, '2024.00-01', 'second');";
                command.ExecuteNonQuery();
            }

            var messages = new List<string>();
            NetworkData data = ResultProcessor.ReadLinkResults(settings, messages, out bool found);

            Assert.True(found);
            Assert.Empty(messages);
            Assert.Equal(new[] { "1", "2" }, data.Links.Rows.Select(row => row.SimRun).ToArray());
            LaneSampleRecord first = data.Links.Rows[0];
            Assert.Equal(7, first.LinkID);
            Assert.Equal(900, first.EndTime);
            Assert.Equal(1200.0, first.Volume);
            Assert.Equal(48.5, first.Speed);
            Assert.Null(data.Links.Rows[1].Speed);

            Assert.Null(ResultProcessor.LoadNodeResults(settings.network, folder).Describe());
            Assert.Equal(new[] { 300L, 280L }, settings.network.Results.GetNodes().Rows.Select(row => row.Volume).ToArray());

            List<VHelper.Api.SimulationRun> runs = ResultProcessor.ReadRuns(folder, messages);
            Assert.Empty(messages);
            Assert.Equal(new[] { "1", "2" }, runs.Select(run => run.Run).ToArray());
            Assert.Equal(43, runs[1].RandomSeed);
            Assert.Equal("second", runs[1].Comment);
        }
        finally
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }
    }

    // compare-counts: link evaluation volumes are per hour, so the quarter hours of an hour are
    // weighted by their length (800, 1000, 1200 and 1400 veh/h give 1100 veh/h).
    [WindowsFact]
    public void QuarterHourVolumesMakeTheHourComparedWithTheCount()
    {
        var network = new VISSIMNetwork();
        var link = new LinkModel { ID = 7 };
        var count = new CapacityByVehicleType();
        count.SetDefaultCapacity(1100);
        link.GetMapItems()[0] = count;
        network.LinkConnectorsDict.AddEntry(link);
        var data = new NetworkData(network, false);
        data.Links.LoadRows(Enumerable.Range(0, 8).Select(i => new LaneSampleRecord { SimRun = "1", LinkID = 7, LaneID = 1 + i % 2, SegLength = 100, StartTime = i / 2 * 900, EndTime = i / 2 * 900 + 900, Volume = 400 + i / 2 * 100 }));
        var result = new VHelper.Api.SimulationCountComparison { Run = "1", StartTime = 0, EndTime = 3600 };

        CountFitCalculator.ComputeCountFit(data, result);

        var fit = Assert.Single(result.Links);
        Assert.Equal(1100d, fit.Simulated);
        Assert.Equal(0d, fit.Geh);
    }
}
