using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace VHelper.Tests;

public class ReferenceTallyAndSaveDataTests
{
    [Fact]
    public void AUsageTallyListsItsReferrersMostUsedFirstAndAnUnknownIdReadsAsUnused()
    {
        CultureInfo previous = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            var used = new ReferenceTally();
            used.GetPrimaryCounts()["Lanes used by sections"] = 2;
            used.GetPrimaryCounts()["12"] = 1234;
            var tallies = new Dictionary<string, ReferenceTally> { ["5"] = used };

            ReferenceTally found = ReferenceTally.LookupTally(tallies, 5);
            Assert.Same(used, found);
            Assert.Equal(1236, found.TotalCount());
            Assert.Equal("AvgSim(1,234x 12, 2x Lanes used by sections)", found.Description);

            ReferenceTally missing = ReferenceTally.LookupTally(tallies, 6);
            Assert.Equal(0, missing.TotalCount());
            Assert.Equal("Not used in any place", missing.Description);
            Assert.Equal("Not used in any place", ReferenceTally.LookupTally(null, null).Description);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = previous;
        }
    }

    [Fact]
    public void TheSaveDataReaderFillsTheSlotGridAndTheTwoRowTableFromTheirSections()
    {
        var data = new byte[8192];
        int slotSection = 2048 + 1 + 256 + 20 * 256;
        data[slotSection + 4 + 16 * 1 + 2] = 5;   // row 1, column 2
        data[slotSection + 68 + 3] = 1;           // column 3 taken
        int tableSection = 2048 + 1 + 256 + 3 * 256 - 2048;
        data[tableSection + 9 * 2] = 7;           // entry 2: a byte, then an Int32
        BitConverter.GetBytes(12345).CopyTo(data, tableSection + 9 * 2 + 1);

        var grid = new SlotGrid();
        var table = new ConflictMatrix();
        using (var reader = new SaveDataReader(data))
        {
            reader.ReadMatrixRecord(grid);
            reader.ReadTableRecords(table);
        }

        Assert.Equal(5, grid.Slots[1, 2]);
        Assert.Equal(0, grid.Slots[0, 2]);
        Assert.True(grid.Occupied[3]);
        Assert.False(grid.Occupied[2]);
        Assert.Equal(7, table.Matrix()[0, 2]);
        Assert.Equal(12345, table.Matrix()[1, 2]);
        Assert.Equal(0, table.Matrix()[0, 1]);
    }

    [Fact]
    public void TheControllerDatabaseReaderReadsTheSdRatesUnscaledInBothHalves()
    {
        var data = new byte[8192];
        using var reader = new BinaryTableReader(data);
        data[reader.GetBlockOffset(1) + 21] = 25;   // slot 0
        data[reader.GetBlockOffset(0) + 21] = 25;   // slot 8
        var buffers = new SimulationBuffers();
        reader.ReadSdTable(buffers);

        Assert.Equal(25, buffers.GetRates()[0]);
        Assert.Equal(25, buffers.GetRates()[8]);
    }
}

// The network view's tooltips come from NetworkReport.BuildElementReport (its signature names the network model, which
// holds WPF types).
public class NetworkReportTests
{
    [WindowsFact]
    public void AHoverReportNamesTheElementsLinkAndIsEmptyForAnUnknownObject()
    {
        var file = new VHelperFile();
        var point = new VISSIMDataCollectionPoint { ID = 3, LinkID = 7 };

        var report = Assert.IsType<string>(NetworkReport.BuildElementReport(null, point, file));
        Assert.EndsWith(Environment.NewLine + "- Link 7", report);
        Assert.Null(NetworkReport.BuildElementReport(null, new object(), file));
        Assert.Throws<ArgumentNullException>(() => NetworkReport.BuildElementReport(null, point, null));
    }
}

// The run error import reads the simulator's log rows through ReportParser; the detector
// transfer window rewrites a fixed-width count report through ReportFormatter.
public class RunLogAndCountReportTests
{
    [Fact]
    public void ADirectoryRowAndAConnectorRowWithoutItsFromLinkEachGiveAnEntry()
    {
        var entries = ReportParser.ParseReport(new[]
        {
            "检查输出目录 'out' 是否可写",
            "(在 Connector 10001 上的位置 12.5 Meter)"
        });

        Assert.Equal(2, entries.Count);
        Assert.Equal("OutputDirectoryNotWritable", entries[0].ErrorType);
        Assert.Equal("Path: out", entries[0].Location);
        Assert.Equal("ConnectorLocationOutOfRange", entries[1].ErrorType);
        Assert.Equal(12.5, entries[1].Distance);
    }

    [Fact]
    public void ACountReportWithABlankLineAboveTheDataAndAShortLastLineIsRewritten()
    {
        string dir = Directory.CreateTempSubdirectory("vhelper-countreport-").FullName;
        try
        {
            string source = Path.Combine(dir, "counts.txt"), target = Path.Combine(dir, "counts.out");
            var lines = new List<string> { "Report", "Site", "", "", "x 42;a", "", "", "Time  AB", "    1111", "    1234", "", "" };
            for (int n = 0; n < 11; n++)
                lines.Add("08" + n.ToString("00") + "abcd");
            lines.Add("--");
            File.WriteAllLines(source, lines);

            var columns = new List<int>();
            ReportFormatter.WriteFormattedFile(source, target, (total, column) => { columns.Add(column); return "D" + column; });

            string[] written = File.ReadAllLines(target);
            Assert.Equal(new[] { 11, 12, 13, 14 }, columns);
            Assert.Equal(lines.Count + 1, written.Length);
            Assert.Equal("Report", written[0]);
            Assert.Equal("--", written[written.Length - 1]);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
