/*
 * Holds the settings for importing counts from a workbook. These include the file, worksheet and
 * A1-style range to search, and where the LinkID-to-zone mapping rows are. They also name the
 * column headers that hold origin zone, destination zone, day of week, time period and trip
 * values. The day-type and day-part lists filter rows by the selected text. Every string starts
 * with a default, either empty or a header name such as "Trips", so no property starts as null.
 */
using System.Collections.Generic;

namespace VHelper;

/// <summary>Import settings for files containing volume and turning-movement counts.</summary>
public class CountImportSettings
{
    /// <summary>
    /// A new settings object is enabled by default.
    /// </summary>
    public bool IsEnabled { get; set; } = true;
    /// <summary>
    /// Turning-movement counts are the default import type.
    /// </summary>
    public CountImportType CountType { get; set; } = CountImportType.TurningMovement;

    /// <summary>Display label for the hour being imported.</summary>
    public string HourLabel { get; set; } = string.Empty;
    /// <summary>Display range for the selected simulation start and end.</summary>
    public string SimulationTimeRange { get; set; } = string.Empty;

    /// <summary>Full path to the source count file.</summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>Worksheet containing the search range.</summary>
    public string WorksheetName { get; set; } = string.Empty;

    /// <summary>Searched A1-style range address.</summary>
    public string RangeAddress { get; set; } = string.Empty;

    /// <summary>Worksheet containing the LinkID/Zone mapping rows.</summary>
    public string StreetLightMappingWorksheetName { get; set; } = string.Empty;

    /// <summary>A1-style range address of the mapping rows.</summary>
    public string StreetLightMappingRangeAddress { get; set; } = "A:C";

    /// <summary>Column containing LinkID lookup values.</summary>
    public string StreetLightLinkIDColumn { get; set; } = "LinkID";

    /// <summary>Column containing Zone values.</summary>
    public string StreetLightZoneColumn { get; set; } = "Zone";

    /// <summary>Column containing origin zone IDs.</summary>
    public string StreetLightOriginZoneColumn { get; set; } = "O Zone ID";

    /// <summary>Column containing destination zone IDs.</summary>
    public string StreetLightDestinationZoneColumn { get; set; } = "D Zone ID";

    /// <summary>Column containing day-of-week text.</summary>
    public string StreetLightDayOfWeekColumn { get; set; } = "Day of Week";

    /// <summary>Column containing time-period text.</summary>
    public string StreetLightTimePeriodColumn { get; set; } = "Time Period";

    /// <summary>Column containing trip counts.</summary>
    public string StreetLightTripsColumn { get; set; } = "Trips";

    /// <summary>Selected day-of-week text filters.</summary>
    public List<string> StreetLightSelectedDayTypes { get; set; } = new();

    /// <summary>Selected time-period text filters.</summary>
    public List<string> StreetLightSelectedDayParts { get; set; } = new();

}
