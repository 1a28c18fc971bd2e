/*
 * Partial-method stand-ins for the ReportWriter pieces moved aside into ReportWriter.Aside.cs (out
 * of the build). Until their lost selectors are written, each stand-in writes nothing: the named
 * table is left out of the document, and the named cells stay blank (AddTable pads short rows).
 */
using System;
using System.Collections.Generic;
using VHelper.Calibration;

internal static partial class ReportWriter
{
    static partial void AddRuleTallyCells(List<TableCell2> cells, CalibrationReport report, int index);
    static partial void AddHourSummaryCells(List<TableCell2> shareRow, Tuple<string, List<CalibrationCountRow>, List<CalibrationHourSummary>> family);
    static partial void WriteVariationPathTable(BodyWriter writer, CalibrationVariationReport variation);
    static partial void WriteVariationIntervalTable(BodyWriter writer, CalibrationVariationPath path);
    static partial void AddTravelTimeSummaryCells(List<TableCell2> row, TravelTimeGroup group);
    static partial void WriteTravelTimeHourTable(BodyWriter writer, CalibrationReport report, List<CalibrationTravelTimeRow> selected, List<CalibrationTravelTimeRow> shown, HourRowContext hourRow, int hourIndex);
    static partial void WriteBottleneckTable(BodyWriter writer, CalibrationReport report);
    static partial void WriteIntersectionTable(BodyWriter writer, CalibrationReport report, List<string> headers, List<int> widths);
    static partial void WriteSampleMeasureTable(BodyWriter writer, CalibrationSampleSize sample);
    static partial void WriteRunMeasureTable(BodyWriter writer, List<Tuple<CalibrationRunMeasures, bool>> runs);
}
