/*
 * Collects the settings for one count import from a workbook: whether it runs, the count type,
 * hour label and simulation time range, the file, worksheet and range to read, and for StreetLight
 * data the mapping sheet, its range, the column headings to read, and the day types and day parts
 * to keep.
 */
using System.Collections.Generic;

namespace VHelper
{
    public class CountImportSettings
    {
        public CountImportSettings()
        {
        }
        public bool IsEnabled { get; set; } = true;
        public CountImportType CountType { get; set; } = CountImportType.TurningMovement;
        public string HourLabel { get; set; } = string.Empty;
        public string SimulationTimeRange { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public string WorksheetName { get; set; } = string.Empty;
        public string RangeAddress { get; set; } = string.Empty;
        public string StreetLightMappingWorksheetName { get; set; } = string.Empty;
        /// <summary>
        /// Only the StreetLight mapping range and column names start with a value, each fetched
        /// from StringTable by its numeric key; all other strings default to empty.
        /// </summary>
        public string StreetLightMappingRangeAddress { get; set; } = StringTable.Lookup(114303926);
        public string StreetLightLinkIDColumn { get; set; } = StringTable.Lookup(114305144);
        public string StreetLightZoneColumn { get; set; } = StringTable.Lookup(114305088);
        public string StreetLightOriginZoneColumn { get; set; } = StringTable.Lookup(114303928);
        public string StreetLightDestinationZoneColumn { get; set; } = StringTable.Lookup(114303894);
        public string StreetLightDayOfWeekColumn { get; set; } = StringTable.Lookup(114303983);
        public string StreetLightTimePeriodColumn { get; set; } = StringTable.Lookup(114303984);
        public string StreetLightTripsColumn { get; set; } = StringTable.Lookup(114303937);
        /// <summary>
        /// Both selection lists start empty rather than null.
        /// </summary>
        public List<string> StreetLightSelectedDayTypes { get; set; } = new List<string>();
        public List<string> StreetLightSelectedDayParts { get; set; } = new List<string>();
    }
}
