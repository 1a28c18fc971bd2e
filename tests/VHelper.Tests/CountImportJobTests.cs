using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ClosedXML.Excel;
using VHelper;
using Xunit;

namespace VHelper.Tests;

// Job 64 (count import): before an import the window checks every enabled row through
// CountDataImporter.ImportCountRow, and the rows it keeps are saved with the project file.
public class CountImportJobTests
{
    private static ImportSettingsModel Row(CountImportType type, string path) => new ImportSettingsModel
    {
        CountType = type,
        HourLabel = "7:00",
        SimulationTimeRange = "0-3600",
        FilePath = path,
        WorksheetName = "Counts",
        RangeAddress = "A1:C3"
    };

    [Fact]
    public void RowsThatCannotImportAreMarkedWithTheirReason()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vh-countimport-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // A link range must start with its header; one whose top-left cell is an id starts
            // at the data and is refused.
            string workbook = Path.Combine(dir, "counts.xlsx");
            using (var book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.AddWorksheet("Counts");
                sheet.Cell(1, 1).Value = 1001;
                sheet.Cell(1, 2).Value = 250;
                sheet.Cell(2, 1).Value = 1002;
                sheet.Cell(2, 2).Value = 300;
                book.SaveAs(workbook);
            }

            var rows = new[]
            {
                Row(CountImportType.Link, string.Empty),
                Row(CountImportType.Link, Path.Combine(dir, "missing.xlsx")),
                Row(CountImportType.Link, workbook),
                new ImportSettingsModel { CountType = CountImportType.TurningMovement, FilePath = workbook, WorksheetName = "Counts", RangeAddress = "A1:C3" }
            };
            using var cache = new NetworkCache();
            foreach (ImportSettingsModel row in rows)
            {
                Assert.False(CountDataImporter.ImportCountRow(row, null, cache));
                Assert.False(row.IsValid);
                Assert.True(row.HasValidationError);
                Assert.False(string.IsNullOrEmpty(row.ValidationMessage));
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // VHelperFile's base loads WPF types, so this runs on Windows only.
    [WindowsFact]
    public void ImportRowsAreKeptInTheProjectFile()
    {
        var file = new VHelperFile();
        file.CountImportSources.Add(new CountImportSettings { CountType = CountImportType.StreetLightOD, FilePath = @"C:\counts\od.xlsx", WorksheetName = "Trips", StreetLightSelectedDayTypes = { "Weekday" } });
        string path = Path.Combine(Path.GetTempPath(), "vh-project-" + Guid.NewGuid().ToString("N") + ".vhe");
        try
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(VHelperFile)).Serialize(writer, file);
            }

            Assert.True(FileOperations.TryLoadFile(path, out VHelperFile loaded, out Exception error), error?.ToString());
            CountImportSettings row = Assert.Single(loaded.CountImportSources);
            Assert.Equal(CountImportType.StreetLightOD, row.CountType);
            Assert.Equal("Trips", row.WorksheetName);
            Assert.Equal(new[] { "Weekday" }, row.StreetLightSelectedDayTypes);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // A trips cell holding a number gives that number, also where the comma is the decimal
    // separator: 12.5 trips must not come back as 125.
    [Fact]
    public void TripCountsKeepTheirDecimalsUnderACommaCulture()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vh-trips-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            string workbook = Path.Combine(dir, "od.xlsx");
            using (var book = new XLWorkbook())
            {
                IXLWorksheet map = book.AddWorksheet("Map");
                map.Cell(1, 1).Value = "Link";
                map.Cell(1, 2).Value = "Zone";
                map.Cell(2, 1).Value = 1001;
                map.Cell(2, 2).Value = "A";
                IXLWorksheet trips = book.AddWorksheet("Trips");
                trips.Cell(1, 1).Value = "Origin";
                trips.Cell(1, 2).Value = "Destination";
                trips.Cell(1, 3).Value = "Trips";
                trips.Cell(2, 1).Value = "A";
                trips.Cell(2, 2).Value = "B";
                trips.Cell(2, 3).Value = 12.5;
                trips.Cell(3, 1).Value = "A";
                trips.Cell(3, 2).Value = "C";
                trips.Cell(3, 3).Value = "7,5";
                book.SaveAs(workbook);
            }

            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var settings = new ImportSettingsModel { CountType = CountImportType.StreetLightOD, FilePath = workbook, WorksheetName = "Trips", RangeAddress = "A1:C3" };
            var mapping = new MappingSettings { MappingWorksheetName = "Map", MappingRangeAddress = "A2:B2", LinkIDColumn = "Link", StreetLightZoneColumn = "Zone", OriginZoneColumn = "Origin", DestinationZoneColumn = "Destination", TripsColumn = "Trips" };
            DataSourceHolder holder = new ExcelTripImporter().ImportFile(settings, mapping);

            Assert.Equal(new[] { 12.5, 7.5 }, holder.GetItems().Select(item => item.Amount()));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            Directory.Delete(dir, true);
        }
    }
}
