using System.IO;
using System.Threading;
using Xunit;

namespace VHelper.Tests;

// Members the model's callers needed and that were written from them: the speed export's column
// map, the bottleneck check's within/outside counts and the count reader's second-set labels.
public class ModelGapTests
{
    [Fact]
    public void SpeedExportColumnsAreFoundByTheirHeaderNames()
    {
        string path = Path.Combine(Path.GetTempPath(), "model-gap-speeds-" + System.Guid.NewGuid().ToString("N") + ".csv");
        try
        {
            File.WriteAllLines(path, new[]
            {
                " Speed ,Measurement Tstamp,SEGMENT_ID",
                "40,2024-05-01 07:00:00,ab12cd",
                "60,2024-05-01 07:15:00,ab12cd",
                "50,2024-05-01 07:00:00,"
            });
            ModelSettings summary = SpeedDataReader.ReadStatisticsFile(path, null, CancellationToken.None);

            Assert.True(summary.IsParsed());
            Assert.False(summary.HasLinks());
            Assert.Equal(50d, summary.GetMeasurements()["ab12cd"].GetAverage());
            // The row without a segment id is skipped.
            Assert.Equal(1L, summary.GetPeriodEnd());

            File.WriteAllLines(path, new[] { "segment_id,speed", "ab12cd,40" });
            Assert.Throws<InvalidDataException>(() => SpeedDataReader.ReadStatisticsFile(path, null, CancellationToken.None));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void BottleneckMeasuresCountAsWithinWhenPassedAndOutsideWhenFailed()
    {
        var record = new LinkRecord();
        record.Conflicts().Add(new ObjectMetadata { Owner = PassFailState.Pass });
        record.Conflicts().Add(new ObjectMetadata { Owner = PassFailState.Pass });
        record.Conflicts().Add(new ObjectMetadata { Owner = PassFailState.Fail });
        record.Conflicts().Add(new ObjectMetadata { Owner = PassFailState.NotApplicable });

        Assert.Equal(2, record.CountPrimaryConflicts());
        Assert.Equal(1, record.CountSecondaryConflicts());
    }

    [Fact]
    public void SecondSetLabelsLeadBackToTheirMovementName()
    {
        string name = RuntimeGuard.Lookup(1924536791);
        Assert.True(ExcelRangeReader.IsExcludedName(name));
        Assert.False(ExcelRangeReader.IsExcludedKey(name));
        Assert.True(ExcelRangeReader.IsExcludedKey(" " + name + "* "));
        Assert.Equal(name.ToUpperInvariant(), ExcelRangeReader.ToKey(name + "*"));
    }
}
