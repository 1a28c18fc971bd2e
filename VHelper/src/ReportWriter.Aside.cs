/*
 * Moved aside unchanged from ReportWriter: the report tables and cells whose row or cell
 * selectors were lost and whose columns stand under hidden headers, with more record members than
 * columns (or several fitting members per column), so which member fills which column can't be
 * told: the rule-tally and hour-summary share cells, the variation path and interval tables, the
 * travel-time summary cells and per-hour tables, the bottleneck, intersection, sample-measure and
 * run-measure tables. Out of the build; ReportWriter.StandIns.cs declares each as a partial
 * method, so while this file is out those tables are left out of the document (and those cells
 * stay blank).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper.Calibration;

internal static partial class ReportWriter
{
    static partial void AddRuleTallyCells(List<TableCell2> cells, CalibrationReport report, int index)
    {
                    cells.AddRange(report.RuleSummaries[index].Hours.Select(RuleTallyCellSelector));
    }

    static partial void AddHourSummaryCells(List<TableCell2> shareRow, Tuple<string, List<CalibrationCountRow>, List<CalibrationHourSummary>> family)
    {
            shareRow.AddRange(family.Item3.Select(HourSummaryCellSelector));
    }

    static partial void WriteVariationPathTable(BodyWriter writer, CalibrationVariationReport variation)
    {
        writer.AddTable(RuntimeGuard.Lookup(1924607285) + variation.Run,
            new[]
            {
                RuntimeGuard.Lookup(1924607262), RuntimeGuard.Lookup(1924607235), RuntimeGuard.Lookup(1924607330), RuntimeGuard.Lookup(1924607338), RuntimeGuard.Lookup(1924607311),
                RuntimeGuard.Lookup(1924607670), RuntimeGuard.Lookup(1924607661), RuntimeGuard.Lookup(1924607639), RuntimeGuard.Lookup(1924607618)
            },
            variation.Paths.Select(VariationPathRowSelector).ToList(), new[] { 2460, 1000, 600, 1000, 600, 1300, 600, 1200, 600 });
    }

    static partial void WriteVariationIntervalTable(BodyWriter writer, CalibrationVariationPath path)
    {
            writer.AddTable(RuntimeGuard.Lookup(1924608234)
                    + (path.Kind == RuntimeGuard.Lookup(1924584689) ? path.Name : path.Measurement.ToString() + RuntimeGuard.Lookup(1924540373) + path.Name)
                    + RuntimeGuard.Lookup(1924608200),
                new[]
                {
                    RuntimeGuard.Lookup(1924608061), RuntimeGuard.Lookup(1924608038), RuntimeGuard.Lookup(1924608025), RuntimeGuard.Lookup(1924608000),
                    RuntimeGuard.Lookup(1924608125), RuntimeGuard.Lookup(1924606374), RuntimeGuard.Lookup(1924607235), RuntimeGuard.Lookup(1924607338)
                },
                path.Intervals.Select(VariationIntervalRowSelector).ToList(), new[] { 1500, 1300, 900, 1300, 1300, 1060, 1000, 1000 });
    }

    static partial void AddTravelTimeSummaryCells(List<TableCell2> row, TravelTimeGroup group)
    {
            row.AddRange(group.Group.Item2.Select(TravelTimeSummaryCellSelector));
    }

    static partial void WriteTravelTimeHourTable(BodyWriter writer, CalibrationReport report, List<CalibrationTravelTimeRow> selected, List<CalibrationTravelTimeRow> shown, HourRowContext hourRow, int hourIndex)
    {
            writer.AddTable((selected.Count > 0 ? RuntimeGuard.Lookup(1924608822) : RuntimeGuard.Lookup(1924608979)) + HourLabel(report, hourIndex),
                new[]
                {
                    selected.Count > 0 ? RuntimeGuard.Lookup(1924584689) : RuntimeGuard.Lookup(1924584641),
                    RuntimeGuard.Lookup(1924608386), RuntimeGuard.Lookup(1924608811), RuntimeGuard.Lookup(1924608773),
                    RuntimeGuard.Lookup(1924608885), RuntimeGuard.Lookup(1924606357), RuntimeGuard.Lookup(1924605765)
                },
                shown.Select(hourRow.BuildRow).ToList(), new[] { 3360, 1000, 1000, 1000, 1000, 1100, 900 });
    }

    static partial void WriteBottleneckTable(BodyWriter writer, CalibrationReport report)
    {
            writer.AddTable(RuntimeGuard.Lookup(1924609706),
                new[]
                {
                    RuntimeGuard.Lookup(1924609767), RuntimeGuard.Lookup(1924609750), RuntimeGuard.Lookup(1924589903),
                    RuntimeGuard.Lookup(1924609732), RuntimeGuard.Lookup(1924606357), RuntimeGuard.Lookup(1924605765)
                },
                report.Bottlenecks.Select(BottleneckRowSelector).ToList(), new[] { 1700, 1500, 2300, 2300, 860, 700 });
    }

    static partial void WriteIntersectionTable(BodyWriter writer, CalibrationReport report, List<string> headers, List<int> widths)
    {
        writer.AddTable(RuntimeGuard.Lookup(1924609849), headers, report.Intersections.Select(IntersectionRowSelector).ToList(), widths.ToArray());
    }

    static partial void WriteSampleMeasureTable(BodyWriter writer, CalibrationSampleSize sample)
    {
            writer.AddTable(RuntimeGuard.Lookup(1924610255),
                new[] { RuntimeGuard.Lookup(1924609750), RuntimeGuard.Lookup(1924610082), RuntimeGuard.Lookup(1924610071), RuntimeGuard.Lookup(1924610062) },
                sample.Measures.Select(SampleMeasureRowSelector).ToList(), new[] { 4560, 1600, 1600, 1600 });
    }

    static partial void WriteRunMeasureTable(BodyWriter writer, List<Tuple<CalibrationRunMeasures, bool>> runs)
    {
        writer.AddTable(RuntimeGuard.Lookup(1924610168),
            new[]
            {
                RuntimeGuard.Lookup(1924610118), RuntimeGuard.Lookup(1924610120), RuntimeGuard.Lookup(1924610493),
                RuntimeGuard.Lookup(1924610449), RuntimeGuard.Lookup(1924610445), RuntimeGuard.Lookup(1924610554)
            },
            runs.Select(MeasureTupleRowSelector).ToList(), new[] { 2160, 1200, 1500, 1500, 1500, 1500 });
    }
}
