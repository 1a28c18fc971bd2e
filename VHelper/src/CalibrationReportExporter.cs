/*
 * Builds an Excel workbook from a finished CalibrationReport using ClosedXML. SaveReport creates
 * the workbook and sets a default font. It adds the Summary sheet, then adds each detail sheet
 * only when the report holds data for it. It always adds the comparison, consistency, sample-size
 * and criteria sheets, then saves. Every sheet writer starts with WriteTitle, which fills rows 1
 * to 3 and returns row 5 as the first free row. Writers then style their heading rows with Heading
 * and fill cells through Number and Pass, so missing values stay blank and pass/fail cells share
 * one colouring. Per-hour columns repeat in blocks, one per entry of report.Hours, so each row's
 * per-hour lists must follow that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using VHelper.Calibration;

/// <summary>
/// Writes the calibration report as an Excel workbook of separate sheets: a Summary sheet with
/// the pass/fail table against the chosen criteria, a sheet per detail table (the movement and
/// link counts, the travel-time paths, the variation between runs, the bottlenecks, the delay
/// at intersections, the queues, the comparison of totals, the consistency runs and the sample
/// size), and a sheet that records what those criteria were.
///
/// Each sheet repeats, above its own table, the network file and the simulation run(s) the
/// network was checked with.
/// </summary>
internal static class CalibrationReportExporter
{
    /// <summary>A cell that meets the criterion.</summary>
    private static readonly XLColor Met = XLColor.FromHtml("#E2F0D9");

    /// <summary>A cell that does not.</summary>
    private static readonly XLColor Miss = XLColor.FromHtml("#FCE4D6");

    /// <summary>A heading row.</summary>
    private static readonly XLColor HeadingFill = XLColor.FromHtml("#D9E1F2");

    /// <summary>
    /// Sheets appear in the workbook in the order of the Add calls below. Each sheet name is used
    /// once, because names must be unique within a workbook. report must not be null, and path goes
    /// to SaveAs unchanged.
    /// </summary>
    internal static void SaveReport(string path, CalibrationReport report)
    {
        if (report == null)
        {
            throw new ArgumentNullException(nameof(report));
        }

        // The using block disposes the workbook after SaveAs, and also when a sheet writer throws,
        // in which case no file is written.
        using (XLWorkbook workbook = new XLWorkbook())
        {
            // The workbook-wide style sets the default font for every cell. Later styling only
            // overrides bold, size, fill, alignment and borders on chosen cells.
            workbook.Style.Font.FontName = "Calibri";
            workbook.Style.Font.FontSize = 10;

            WriteSummarySheet(workbook.Worksheets.Add("Summary"), report);

            // Movements and Links share WriteCountsSheet. The last argument selects the
            // intersection headings (true) or the link headings (false), and kindLabel is the word
            // used in the band caption.
            if (report.Movements.Count > 0)
            {
                WriteCountsSheet(workbook.Worksheets.Add("Movements"), report, report.Movements, report.MovementSummary, "Turning movement counts", "movements", true);
            }

            if (report.Links.Count > 0)
            {
                WriteCountsSheet(workbook.Worksheets.Add("Links"), report, report.Links, report.LinkSummary, "Link counts", "links", false);
            }

            if (report.TravelTimes.Count > 0)
            {
                WriteTravelTimeSheet(workbook.Worksheets.Add("Travel-time paths"), report);
            }

            // A null Variation means no run-to-run comparison was made, so that sheet is left out.
            if (report.Variation != null)
            {
                WriteVariationSheet(workbook.Worksheets.Add("Variation"), report);
            }

            // The Bottlenecks sheet is added when there are bottleneck rows, or when there are
            // only notes to show.
            if (report.Bottlenecks.Count > 0 || report.BottleneckNotes.Count > 0)
            {
                WriteBottlenecksSheet(workbook.Worksheets.Add("Bottlenecks"), report);
            }

            if (report.Intersections.Count > 0)
            {
                WriteIntersectionSheet(workbook.Worksheets.Add("Intersections"), report);
            }

            // The Queues sheet reads the same movement rows as the Movements sheet, so it appears
            // under the same condition.
            if (report.Movements.Count > 0)
            {
                WriteMovementsSheet(workbook.Worksheets.Add("Queues"), report);
            }

            // These four sheets are always written. Their writers dereference report.Totals,
            // report.Consistency and report.SampleSize directly, so those must be set even for a
            // report with no counts.
            WriteComparisonSheet(workbook.Worksheets.Add("Comparison"), report);
            WriteConsistencySheet(workbook.Worksheets.Add("Consistency"), report);
            WriteSampleSheet(workbook.Worksheets.Add("Sample Size"), report);
            WriteCriteriaSheet(workbook.Worksheets.Add("Criterion"), report);

            workbook.SaveAs(path);
        }
    }

    /// <summary>The label of a checked hour: its own label, or its start and end in seconds.</summary>
    private static string HourLabel(CalibrationReport report, int index)
    {
        // Uses the hour's own label when HourLabels has an entry at this index and that entry
        // holds text. Otherwise the label is built from the start second and the start plus 3600,
        // so each hour is taken to last 3600 seconds. index must be valid for report.Hours.
        return report.HourLabels.Count > index && !string.IsNullOrWhiteSpace(report.HourLabels[index])
            ? report.HourLabels[index]
            : report.Hours[index] + "" + (report.Hours[index] + 3600) + " s";
    }

    /// <summary>The network file's name without its extension.</summary>
    private static string NetworkName(CalibrationReport report)
    {
        // Path.GetFileNameWithoutExtension returns null for a null path and an empty string for a
        // path with no file name. Both cases fall back to "Network".
        string name = Path.GetFileNameWithoutExtension(report.NetworkPath);
        return name != null && name.Length > 0 ? name : "Network";
    }

    /// <summary>The title, the network and the simulation run(s), one line each, above every sheet.</summary>
    private static int WriteTitle(IXLWorksheet sheet, CalibrationReport report, string title)
    {
        sheet.Cell(1, 1).Value = title;
        sheet.Cell(1, 1).Style.Font.Bold = true;
        sheet.Cell(1, 1).Style.Font.FontSize = 14;

        sheet.Cell(2, 1).Value = NetworkName(report);

        // Row 3 names the criteria set. When report.Run is exactly "All" it gives the number of
        // runs; otherwise it names the single run.
        sheet.Cell(3, 1).Value =
            "You are checking the network against " + report.Criteria.Name + ", from "
            + (report.Run == "All"
                ? "all " + report.Runs.Count + " simulation runs"
                : "simulation run " + report.Run) + ".";
        // Returns 5 and leaves row 4 empty, so several writers put a caption in row 4 and start
        // their table at row 5.
        return 5;
    }

    /// <summary>
    /// Styles one heading band: bold, filled, wrapped, vertically centred, with thin borders
    /// outside and between cells. Callers pass exactly the heading cells, so the range width
    /// decides how far the fill reaches.
    /// </summary>
    private static void Heading(IXLRange range)
    {
        range.Style.Font.Bold = true;
        range.Style.Fill.BackgroundColor = HeadingFill;
        range.Style.Alignment.WrapText = true;
        range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        range.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
    }

    /// <summary>A pass/fail cell: Y in green, N in red.</summary>
    private static void Pass(IXLCell cell, bool? met)
    {
        // null leaves the cell empty and unfilled, which keeps "not checked" distinct from a
        // failure. true writes Y on the Met fill, and false writes N on the Miss fill.
        cell.Value = met == true ? "Y" : met == false ? "N" : "";
        if (met.HasValue)
        {
            cell.Style.Fill.BackgroundColor = met.Value ? Met : Miss;
        }

        // Alignment is set for all three cases, so a blank pass cell still lines up with Y/N cells
        // in the same column.
        cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
    }

    /// <summary>A number, or nothing when there is none.</summary>
    private static void Number(IXLCell cell, double? value, string format)
    {
        // A missing value becomes an empty string with no number format. It is right-aligned,
        // where a number would sit.
        if (!value.HasValue)
        {
            cell.Value = "";
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            return;
        }

        // The value is stored as a number rather than text, so Excel can sort, filter and sum it.
        // format is an Excel number format code, e.g. "+0;-0;0", which puts a sign on positive and
        // negative differences and shows zero bare.
        cell.Value = value.Value;
        cell.Style.NumberFormat.Format = format;
    }

    private static void WriteSummarySheet(IXLWorksheet sheet, CalibrationReport report)
    {
        // The table starts at row 6, one below the usual first free row, because row 5 carries the
        // merged hour labels above each hour's pair of columns.
        int row = WriteTitle(sheet, report, NetworkName(report) + " - Summary") + 1;

        // Row 4 is left free by WriteTitle and here holds the source of the results.
        sheet.Cell(4, 1).Value =
            "Results from: " + report.ResultsSource;

        int hours = report.Hours.Count;

        sheet.Cell(row, 1).Value = "Item";
        sheet.Cell(row, 2).Value = "Criterion";
        sheet.Cell(row, 3).Value = "Criteria From";

        // Hour h takes columns 4+2h and 5+2h. With two hours the blocks are D:E and F:G, and each
        // hour label is merged across its pair one row above the headings.
        for (int h = 0; h < hours; h++)
        {
            sheet.Cell(row - 1, 4 + h * 2).Value = HourLabel(report, h);
            sheet.Range(row - 1, 4 + h * 2, row - 1, 5 + h * 2).Merge().Style.Font.Bold = true;

            sheet.Cell(row, 4 + h * 2).Value = "% Difference";
            sheet.Cell(row, 5 + h * 2).Value = "Met?";
        }

        // Math.Max keeps the heading band at least five columns wide, so with no hours it still
        // covers one empty pair of hour columns.
        Heading(sheet.Range(row, 1, row, 3 + Math.Max(1, hours) * 2));

        foreach (CalibrationCriterionResult result in report.Summary)
        {
            row++;

            sheet.Cell(row, 1).Value = result.Item;
            sheet.Cell(row, 2).Value = result.Criterion;
            sheet.Cell(row, 3).Value = result.Source;

            // Each result's Values are placed by index, so they must be in report.Hours order. A
            // result with fewer values leaves the later hour cells empty.
            for (int h = 0; h < result.Values.Count; h++)
            {
                sheet.Cell(row, 4 + h * 2).Value = result.Values[h].Value;
                Pass(sheet.Cell(row, 5 + h * 2), result.Values[h].Met);
            }

            // Criterion text can be long, so summary rows wrap and align to the top, keeping every
            // cell in a row starting level.
            sheet.Row(row).Style.Alignment.WrapText = true;
            sheet.Row(row).Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
        }

        // Leaves a blank row between the table and the notes below it.
        row += 2;

        sheet.Cell(row++, 1).Value =
            "These settings are from " + report.Runs.Count + " simulation run(s).";

        if (report.TravelTimes.Count == 0)
        {
            sheet.Cell(row++, 1).Value =
                "There are no travel time paths to check the simulation against.";
        }

        if (report.Movements.Count > 0)
        {
            sheet.Cell(row++, 1).Value =
                "There are no intersections to check the simulation against.";
        }

        // Warnings go under a bold label, one per row, after an extra blank row.
        if (report.Warnings.Count > 0)
        {
            row++;
            sheet.Cell(row++, 1).Value = "Warnings:";
            sheet.Cell(row - 1, 1).Style.Font.Bold = true;
            foreach (string warning in report.Warnings)
            {
                sheet.Cell(row++, 1).Value = warning;
            }
        }

        // Widths for hours past the first few are set in the loop, two columns per hour, matching
        // the layout above.
        sheet.Column(1).Width = 34;
        sheet.Column(2).Width = 60;
        sheet.Column(3).Width = 22;
        for (int h = 0; h < hours; h++)
        {
            sheet.Column(4 + h * 2).Width = 20;
            sheet.Column(5 + h * 2).Width = 9;
        }

        // FreezeRows(6) keeps rows 1 to 6, from the title through the column headings, in view
        // while scrolling.
        sheet.SheetView.FreezeRows(6);
    }

    /// <summary>
    /// Writes up to three tables on one sheet, one under another. The location-rule tally appears
    /// when rules were selected, and the volume-band tally when the criteria define bands. The
    /// row-per-count detail table is always written. row carries the next free row from table to
    /// table.
    /// </summary>
    private static void WriteCountsSheet(
        IXLWorksheet sheet,
        CalibrationReport report,
        List<CalibrationCountRow> rows,
        List<CalibrationHourSummary> summary,
        string title,
        string kindLabel,
        bool forIntersections)
    {
        int row = WriteTitle(sheet, report, title);
        CalibrationCriteria criteria = report.Criteria;
        // Band tables are only meaningful when the criteria define at least one volume band.
        bool byRule = criteria.VolumeBands.Count > 0;
        // The returned indexes point into both criteria.LocationRules and report.RuleSummaries,
        // which are read with the same index below, so those two lists must line up.
        List<int> ruled = CalibrationReportBuilder.SelectRuleIndexes(report, forIntersections).ToList();
        // On the link sheet only, a selected rule whose Locations splits on ';' into more than one
        // part (e.g. "A;B" gives two) turns on an extra Lane GEH column in every hour block.
        bool spreadsOut = !forIntersections
            && ruled.Any(day => criteria.LocationRules[day].Locations.Split(';').Length > 1);

        if (ruled.Count > 0)
        {
            sheet.Cell(row, 1).Value = "You chose to check the links by location (" + criteria.Name + ")";
            sheet.Cell(row, 1).Style.Font.Bold = true;
            row++;

            int tableTop = row;
            // The caption just written sits in row - 1. The hour labels below go into that same
            // row, at the first column of each five-column block, beside the caption.
            sheet.Cell(row, 1).Value = "";
            int header = 2;
            // Each hour takes five columns starting at 2+5h: No., Within Tolerance, Thus %,
            // Criterion %, Met. With two hours the second block starts in column 7.
            for (int h = 0; h < report.Hours.Count; h++)
            {
                sheet.Cell(row - 1, header).Value = HourLabel(report, h);
                foreach (string label in new[] { "No.", "Within Tolerance", "Thus %", "Criterion %", "Met" })
                {
                    sheet.Cell(row, header++).Value = label;
                }
            }

            Heading(sheet.Range(row, 1, row, header - 1));

            foreach (int day in ruled)
            {
                row++;
                sheet.Cell(row, 1).Value = report.RuleSummaries[day].Criterion;

                header = 2;
                // Tallies fill one five-column block each, in the order of that summary's Hours
                // list.
                foreach (CalibrationRuleTally hour in report.RuleSummaries[day].Hours)
                {
                    sheet.Cell(row, header).Value = hour.Checked;
                    sheet.Cell(row, header + 1).Value = hour.Passing;
                    Number(sheet.Cell(row, header + 2), hour.Share, "0.0");
                    // Criterion % repeats the rule's own share in every hour. The backslash in
                    // "0.0\\%" makes the percent sign literal, so Excel does not multiply the
                    // value by 100.
                    Number(sheet.Cell(row, header + 3), criteria.LocationRules[day].Share, "0.0\\%");
                    Pass(sheet.Cell(row, header + 4), hour.Met);
                    header += 5;
                }
            }

            // The border starts below the heading row. header - 1 is the last column written on
            // the final data row.
            sheet.Range(tableTop + 1, 1, row, header - 1).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            // Two rows down leaves one blank row before the next table.
            row += 2;
        }

        if (byRule)
        {
            sheet.Cell(row, 1).Value =
                ((criteria.VolumeShare * 100.0).ToString("0", CultureInfo.InvariantCulture) + "% of the checked "
                + kindLabel
                + " need a total hourly volume within the tolerance for their range.");
            sheet.Cell(row, 1).Style.Font.Bold = true;
            row++;

            int tableFirst = row;
            sheet.Cell(row, 1).Value = "Criterion";
            int header = 2;
            for (int h = 0; h < report.Hours.Count; h++)
            {
                sheet.Cell(row - 1, header).Value = HourLabel(report, h);
                foreach (string label in new[] { "No.", "Within Tolerance", "Thus %", "Criterion %", "Met" })
                {
                    sheet.Cell(row, header++).Value = label;
                }
            }

            Heading(sheet.Range(row, 1, row, header - 1));

            // One row per volume band, with only the No. and Within Tolerance cells filled. Each
            // hour's Bands list must have an entry for every band in the criteria.
            for (int band = 0; band < criteria.VolumeBands.Count; band++)
            {
                row++;
                sheet.Cell(row, 1).Value = criteria.DescribeBand(band);

                header = 2;
                foreach (CalibrationHourSummary hour in summary)
                {
                    sheet.Cell(row, header).Value = hour.Bands[band].Checked;
                    sheet.Cell(row, header + 1).Value = hour.Bands[band].Passing;
                    header += 5;
                }
            }

            // The closing row totals all bands for each hour and is the only row of this table
            // that carries the share, the required share and the pass/fail.
            row++;
            sheet.Cell(row, 1).Value = "All ranges inc. all recorded movements";
            sheet.Cell(row, 1).Style.Font.Bold = true;
            header = 2;
            foreach (CalibrationHourSummary hour in summary)
            {
                sheet.Cell(row, header).Value = hour.Checked;
                sheet.Cell(row, header + 1).Value = hour.Passing;
                Number(sheet.Cell(row, header + 2), hour.Share, "0.0");
                Number(sheet.Cell(row, header + 3), criteria.VolumeShare, "0.0\\%");
                Pass(sheet.Cell(row, header + 4), hour.Met);
                header += 5;
            }

            sheet.Range(tableFirst + 1, 1, row, header - 1).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            row += 2;
        }

        // countFirst is the heading row of the detail table; the filter and the frozen rows below
        // both start from it.
        int countFirst = row;
        // On the link sheet, the fourth heading reads Lanes only when location rules apply.
        // Otherwise it is blank and its column is made narrow (width 2) further down.
        List<string> headings = !forIntersections
            ? new List<string> { "No.", "Kind", "Name", ruled.Count > 0 ? "Lanes" : string.Empty }
            : new List<string> { "Node", "Name", "Movement", "VISSIM Movement" };

        for (int i = 0; i < headings.Count; i++)
        {
            sheet.Cell(row, i + 1).Value = headings[i];
        }

        // hourColumn counts the columns used so far. Each hour adds six (Count, Simulated, Diff, %
        // Diff, Met?, GEH), or seven with Lane GEH. With four headings and two hours the blocks
        // start at columns 5 and 11, and Note lands in column 17.
        int hourColumn = headings.Count;
        for (int h = 0; h < report.Hours.Count; h++)
        {
            string hourLabel = HourLabel(report, h);
            // Hour labels go into the row above the headings, which the previous table's two-row
            // gap leaves blank.
            sheet.Cell(row - 1, hourColumn + 1).Value = hourLabel;
            sheet.Cell(row - 1, hourColumn + 1).Style.Font.Bold = true;
            foreach (string label in new[] { "Count", "Simulated", "Diff", "% Diff", "Met?", "GEH" })
            {
                sheet.Cell(row, hourColumn + 1).Value = label;
                hourColumn++;
            }

            if (spreadsOut)
            {
                sheet.Cell(row, hourColumn + 1).Value = "Lane GEH";
                hourColumn++;
            }
        }

        sheet.Cell(row, hourColumn + 1).Value = "Note";
        Heading(sheet.Range(row, 1, row, hourColumn + 1));

        // column starts at the Note column, so the filter range and widths below are still right
        // when there are no count rows.
        int column = hourColumn + 1;
        foreach (CalibrationCountRow count in rows)
        {
            row++;
            sheet.Cell(row, 1).Value = count.Id;
            sheet.Cell(row, 2).Value = forIntersections ? count.Name : count.Kind;
            sheet.Cell(row, 3).Value = forIntersections ? count.Movement : count.Name;
            // For links under location rules the fourth cell joins the class, lane count and
            // lower-cased entry/exit tag. For example, class "Ramp", 2 lanes and tag "Entry" give
            // "Ramp (2 entry)"; without a tag it is "Ramp (2)".
            sheet.Cell(row, 4).Value = forIntersections
                ? count.VissimMovements
                : (ruled.Count > 0 ? count.LinkClass + " (" + count.Lanes + (count.EntryExit.Length > 0 ? " " + count.EntryExit.ToLowerInvariant() : "") + ")" : "");

            column = headings.Count + 1;
            // A null hour leaves its block empty but still advances column by the block width, so
            // later hours stay under their headings.
            foreach (CalibrationHourFit fit in count.Hours)
            {
                if (fit != null)
                {
                    Number(sheet.Cell(row, column), fit.Count, "#,##0");
                    Number(sheet.Cell(row, column + 1), fit.Simulated, "#,##0");
                    Number(sheet.Cell(row, column + 2), fit.Difference, "+0;-0;0");
                    Number(sheet.Cell(row, column + 3), fit.PercentDifference, "0.0");
                    // CombineHourMeets reduces the fit to one nullable result, and a null result
                    // leaves Met? blank.
                    Pass(sheet.Cell(row, column + 4), CalibrationReportBuilder.CombineHourMeets(fit));
                    Number(sheet.Cell(row, column + 5), fit.Geh, "0.00");
                    if (spreadsOut)
                    {
                        Number(sheet.Cell(row, column + 6), fit.LaneGeh, "0.00");
                    }
                }

                column += spreadsOut ? 7 : 6;
            }

            // After the loop, column is one past the last hour block, which is the Note column.
            sheet.Cell(row, column).Value = count.Note;
        }

        // The auto-filter spans the heading row and all data rows through Note. Freezing at
        // countFirst keeps the captions, tally tables and headings in view.
        sheet.Range(countFirst, 1, row, column).SetAutoFilter();
        sheet.SheetView.FreezeRows(countFirst);

        sheet.Column(1).Width = 9;
        sheet.Column(2).Width = forIntersections ? 34 : 11;
        sheet.Column(3).Width = forIntersections ? 10 : 30;
        // The fourth column is narrow when it has no content: link sheets without location rules.
        sheet.Column(4).Width = forIntersections ? 22 : (ruled.Count > 0 ? 22 : 2);
        for (int x = 5; x < column; x++)
        {
            sheet.Column(x).Width = 11;
        }

        sheet.Column(column).Width = 60;
        // The taller heading row leaves room for wrapped two-word headings.
        sheet.Row(countFirst).Height = 30;
    }

    private static void WriteTravelTimeSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Travel-time paths");
        CalibrationCriteria criteria = report.Criteria;

        // Under TravelTimeVariation the caption only names the comparison kind, and the tally
        // table is skipped. Otherwise the caption gives the required share, an optional minimum
        // length and both facility tolerances. For example, share 0.85 with minimum 1.5 reads "85%
        // ... tolerance/1.5 miles. The tolerances: ...".
        sheet.Cell(row, 1).Value = criteria.TravelTimeVariation
            ? "You compared travel times as a No Approaching Difference comparison."
            : (criteria.TravelTimeShare * 100.0).ToString("0", CultureInfo.InvariantCulture)
                + "% of the travel-time paths must have an observed trip time within their own tolerance"
                + (criteria.TravelTimeMinimumMiles > 0
                    ? "/" + criteria.TravelTimeMinimumMiles.ToString("0.#", CultureInfo.InvariantCulture) + " miles"
                    : "")
                + ". The tolerances: " + criteria.DescribeTravelTimeRule("Arterial")
                + "; " + criteria.DescribeTravelTimeRule("Freeway");
        sheet.Cell(row, 1).Style.Font.Bold = true;

        int column = 2;
        if (!criteria.TravelTimeVariation)
        {
            row++;
            int tableFirst = row;
            sheet.Cell(row, 1).Value = "Facility";
            column = 2;
            for (int h = 0; h < report.Hours.Count; h++)
            {
                sheet.Cell(row - 1, column).Value = HourLabel(report, h);
                foreach (string label in new[] { "No.", "Within Tolerance", "Thus %", "Criterion %", "Met" })
                {
                    sheet.Cell(row, column++).Value = label;
                }
            }

            Heading(sheet.Range(row, 1, row, column - 1));

            // Arterial comes first, then Freeway. A facility is skipped when no path row has that
            // Kind, so a network with only freeway paths shows one row.
            foreach (var group in new[]
            {
                Tuple.Create("Arterial", report.ArterialTravelTimeSummary),
                Tuple.Create("Freeway", report.FreewayTravelTimeSummary)
            })
            {
                bool used = report.TravelTimes.Any(row1 => row1.Kind == group.Item1);
                if (!used)
                {
                    continue;
                }

                row++;
                sheet.Cell(row, 1).Value = group.Item1 + " (" + criteria.DescribeTravelTime(group.Item1) + ")";

                column = 2;
                foreach (CalibrationTravelTimeSummary hour in group.Item2)
                {
                    sheet.Cell(row, column).Value = hour.Checked;
                    sheet.Cell(row, column + 1).Value = hour.Passing;
                    Number(sheet.Cell(row, column + 2), hour.Share, "0.0");
                    Number(sheet.Cell(row, column + 3), criteria.TravelTimeShare, "0.0\\%");
                    Pass(sheet.Cell(row, column + 4), hour.Met);
                    column += 5;
                }
            }

            // Math.Max keeps the bordered range at least two columns wide when there are no hours
            // to widen it.
            sheet.Range(tableFirst + 1, 1, row, Math.Max(2, column - 1)).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
        }

        // Both branches end with row on the last written row, so this leaves one blank row before
        // the detail table.
        row += 2;
        int first = row;

        // The free-flow column, and the two speed columns in each hour block, appear only when the
        // criteria judge travel times by speed.
        List<string> headings = criteria.TravelTimeBySpeed
            ? new List<string> { "Kind", "No.", "Name", "Facility", "Route", "Miles", "Free Flow (mph)" }
            : new List<string> { "Kind", "No.", "Name", "Facility", "Route", "Miles" };

        for (int i = 0; i < headings.Count; i++)
        {
            sheet.Cell(row, i + 1).Value = headings[i];
        }

        // Each hour block is five columns, or seven with the speeds. Met? is always last in the
        // block, at offset 4 or 6, as the data loop below repeats.
        int hourColumn = headings.Count + 1;
        for (int h = 0; h < report.Hours.Count; h++)
        {
            sheet.Cell(row - 1, hourColumn).Value = HourLabel(report, h);
            sheet.Cell(row - 1, hourColumn).Style.Font.Bold = true;

            foreach (string label in criteria.TravelTimeBySpeed
                ? new[] { "Observed", "Simulated", "Diff", "% Diff", "Observed Speed", "Simulated Speed", "Met?" }
                : new[] { "Observed", "Simulated", "Diff", "% Diff", "Met?" })
            {
                sheet.Cell(row, hourColumn++).Value = label;
            }
        }

        sheet.Cell(row, hourColumn).Value = "Note";
        Heading(sheet.Range(row, 1, row, hourColumn));

        column = hourColumn;
        foreach (CalibrationTravelTimeRow path in report.TravelTimes)
        {
            row++;
            sheet.Cell(row, 1).Value = path.Kind;
            // A measurement number of zero or less leaves the No. cell empty rather than showing
            // 0.
            if (path.Measurement > 0)
            {
                sheet.Cell(row, 2).Value = path.Measurement;
            }

            sheet.Cell(row, 3).Value = path.Name;
            sheet.Cell(row, 4).Value = path.Facility;
            sheet.Cell(row, 5).Value = path.Route;
            Number(sheet.Cell(row, 6), path.Miles, "0.00");

            if (criteria.TravelTimeBySpeed)
            {
                // A free-flow speed of zero or less is passed as null, which leaves the cell
                // blank.
                Number(sheet.Cell(row, 7), path.FreeFlowSpeed > 0 ? path.FreeFlowSpeed : null, "0");
            }

            column = headings.Count + 1;
            foreach (CalibrationTravelTimeFit fit in path.Hours)
            {
                Number(sheet.Cell(row, column), fit.Observed, "0.0");
                Number(sheet.Cell(row, column + 1), fit.Simulated, "0.0");
                Number(sheet.Cell(row, column + 2), fit.Difference, "+0.0;-0.0;0.0");
                Number(sheet.Cell(row, column + 3), fit.PercentDifference, "0.0");
                if (criteria.TravelTimeBySpeed)
                {
                    Number(sheet.Cell(row, column + 4), fit.ObservedSpeed, "0.0");
                    Number(sheet.Cell(row, column + 5), fit.SimulatedSpeed, "0.0");
                }

                Pass(sheet.Cell(row, column + (criteria.TravelTimeBySpeed ? 6 : 4)), fit.Meets);
                column += criteria.TravelTimeBySpeed ? 7 : 5;
            }

            sheet.Cell(row, column).Value = path.Note;

            // Rows of Kind "Route" are bolded across every column except Note.
            if (path.Kind == "Route")
            {
                sheet.Range(row, 1, row, column - 1).Style.Font.Bold = true;
            }
        }

        // The filter covers the heading row through the last path row and the Note column, and the
        // view is frozen down to the headings.
        sheet.Range(first, 1, row, column).SetAutoFilter();
        sheet.SheetView.FreezeRows(first);

        sheet.Column(1).Width = 9;
        sheet.Column(2).Width = 9;
        sheet.Column(3).Width = 40;
        sheet.Column(4).Width = 10;
        sheet.Column(5).Width = 14;
        // Hour columns share one width. The loop stops before column, which is the Note column,
        // widened separately.
        for (int x = headings.Count + 1; x < column; x++)
        {
            sheet.Column(x).Width = 11;
        }

        sheet.Column(column).Width = 60;
        sheet.Row(first).Height = 30;
    }

    private static void WriteVariationSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Variation between simulation runs");
        CalibrationVariationReport variation = report.Variation;

        // The first caption is built from optional parts, each added only when present: the days
        // chosen, the number of left-out days, the representative day, the interval length in
        // minutes and the run the plots compare. The date uses invariant culture, so the text does
        // not change with the machine's locale.
        var captions = new List<string>
        {
            "Each simulation was run with a different random seed.",
            "Counts compared: " + variation.Days.Count
                + (variation.DaysChosen.Length > 0 ? " (" + variation.DaysChosen + ")" : "")
                + (variation.LeftOutDays.Count > 0 ? ", " + variation.LeftOutDays.Count + " days with no time in" : "")
                + (variation.RepresentativeDay.HasValue
                    ? "; representative day " + variation.RepresentativeDay.Value.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture)
                    : "")
                + (variation.IntervalSeconds > 0 ? ". Intervals are " + variation.IntervalSeconds / 60 + " minutes long" : "")
                + (variation.Run.Length > 0 ? ". The plots compare " + variation.Run + (variation.RunChosenByYou ? ", as you chose" : ", after deleting the warm-up") : "")
                + "."
        };
        // Notes follow the first two captions, one per row, then a blank row.
        captions.AddRange(variation.Notes);

        foreach (string caption in captions)
        {
            sheet.Cell(row++, 1).Value = caption;
        }

        row++;

        // All tables below need at least one variation path. Without one, the sheet holds only the
        // captions.
        if (variation.Paths.Count > 0)
        {
            string[] headings =
            {
                "Path #", "Facility", "Segments", "Miles", "BDAEThreshold",
                "Mean Abs Error", "Error", "2-Sigma intervals within +/-2-Sigma", "Criteria I",
                "1-Sigma intervals within +/-1-Sigma", "Critical Interval", "Criteria II",
                "Criteria III", "Criteria IV", "All Criteria", "Tolerance", "Runs Needed", "Note"
            };

            int first = row;
            for (int i = 0; i < headings.Length; i++)
            {
                sheet.Cell(row, i + 1).Value = headings[i];
            }

            Heading(sheet.Range(row, 1, row, headings.Length));

            foreach (CalibrationVariationPath path in variation.Paths)
            {
                row++;
                CalibrationVariationCheck check = path.Check;
                // Route paths show their name alone. Other paths show their measurement number and
                // name joined by a dash, e.g. "12-Main St".
                sheet.Cell(row, 1).Value = path.Kind == "Route"
                    ? path.Name
                    : path.Measurement + "-" + path.Name;
                sheet.Cell(row, 2).Value = path.Facility;
                sheet.Cell(row, 3).Value = path.Segments;
                Number(sheet.Cell(row, 4), path.Miles, "0.00");
                Number(sheet.Cell(row, 5), path.BdaeThreshold, "0.0");
                // check is null for a path without a check. The ?. access passes null on, so
                // Number and Pass leave those cells blank.
                Number(sheet.Cell(row, 6), check?.MeanAbsoluteError, "0.0");
                Number(sheet.Cell(row, 7), check?.MeanError, "+0.0;-0.0;0.0");
                // Written as text such as "7/8": intervals inside the two-sigma band out of all
                // intervals.
                sheet.Cell(row, 8).Value = check == null ? "" : check.WithinTwoSigma + "/" + check.Intervals;
                Pass(sheet.Cell(row, 9), check?.MeetsI);
                sheet.Cell(row, 10).Value = check == null ? "" : check.WithinOneSigma + "/" + check.Intervals;
                Pass(sheet.Cell(row, 11), check?.CriticalWithinOneSigma);
                Pass(sheet.Cell(row, 12), check?.MeetsII);
                Pass(sheet.Cell(row, 13), check?.MeetsIII);
                Pass(sheet.Cell(row, 14), check?.MeetsIV);
                Pass(sheet.Cell(row, 15), check?.MeetsAll);
                Number(sheet.Cell(row, 16), path.ToleranceError, "0.0");
                Number(sheet.Cell(row, 17), path.RunsNeeded, "0");
                sheet.Cell(row, 18).Value = path.Note;
            }

            sheet.Range(first + 1, 1, row, headings.Length).Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            row += 2;

            sheet.Cell(row, 1).Value = "Runs";
            sheet.Cell(row, 1).Style.Font.Bold = true;
            row++;

            // The runs table follows one blank row after the path table, under a bold "Runs"
            // label.
            string[] runHeadings = { "Run", "Seed", "Paths Meeting All", "Met?", "All Criteria Met" };
            for (int i = 0; i < runHeadings.Length; i++)
            {
                sheet.Cell(row, i + 1).Value = runHeadings[i];
            }

            Heading(sheet.Range(row, 1, row, runHeadings.Length));

            foreach (CalibrationVariationRun run in variation.Runs)
            {
                row++;
                sheet.Cell(row, 1).Value = run.Run;
                if (run.Seed.HasValue)
                {
                    sheet.Cell(row, 2).Value = run.Seed.Value;
                }

                sheet.Cell(row, 3).Value = run.PathsMeetingAll + "/" + run.Paths;
                sheet.Cell(row, 4).Value = run.CriteriaMet + "/" + run.Paths * 4;
                Pass(sheet.Cell(row, 5), run.AllMet);
            }

            // ++row puts this line directly under the last run row.
            if (variation.RunsNeeded.HasValue)
            {
                sheet.Cell(++row, 1).Value = "Needed " + variation.RunsNeeded.Value + " runs; used " + variation.RunsUsed + ".";
            }

            row += 2;
            // One block per path follows: a bold title, its interval table, then after a blank row
            // a day-by-interval grid. Three rows separate one path's block from the next.
            foreach (CalibrationVariationPath path in variation.Paths)
            {
                sheet.Cell(row, 1).Value = path.Kind == "Route"
                    ? path.Name + " (" + path.Segments + ")"
                    : path.Measurement + "-" + path.Name;
                sheet.Cell(row, 1).Style.Font.Bold = true;
                row++;

                string[] intervalHeadings =
                {
                    "Interval", "Representative [sec]", "Mean [sec]", "Sigma [sec]", "2-Sigma Low [sec]",
                    "2-Sigma High [sec]", "1-Sigma Low [sec]", "1-Sigma High [sec]", "Simulated",
                    "2-Sigma intervals within +/-2-Sigma", "1-Sigma intervals within +/-1-Sigma", "Critical"
                };

                for (int i = 0; i < intervalHeadings.Length; i++)
                {
                    sheet.Cell(row, i + 1).Value = intervalHeadings[i];
                }

                Heading(sheet.Range(row, 1, row, intervalHeadings.Length));

                foreach (CalibrationVariationInterval interval in path.Intervals)
                {
                    row++;
                    sheet.Cell(row, 1).Value = interval.Label;
                    Number(sheet.Cell(row, 2), interval.Representative, "0.0");
                    Number(sheet.Cell(row, 3), interval.Mean, "0.0");
                    Number(sheet.Cell(row, 4), interval.Sigma, "0.0");
                    Number(sheet.Cell(row, 5), interval.TwoSigmaLow, "0.0");
                    Number(sheet.Cell(row, 6), interval.TwoSigmaHigh, "0.0");
                    Number(sheet.Cell(row, 7), interval.OneSigmaLow, "0.0");
                    Number(sheet.Cell(row, 8), interval.OneSigmaHigh, "0.0");
                    Number(sheet.Cell(row, 9), interval.Simulated, "0.0");
                    Pass(sheet.Cell(row, 10), interval.WithinTwoSigma);
                    Pass(sheet.Cell(row, 11), interval.WithinOneSigma);
                    sheet.Cell(row, 12).Value = interval.Critical ? "Critical" : "";
                }

                row += 2;
                sheet.Cell(row, 1).Value = "Day";
                // Grid columns follow path.Intervals order. Each day's Times[i] is written under
                // interval i, so both lists must share that order.
                for (int i = 0; i < path.Intervals.Count; i++)
                {
                    sheet.Cell(row, i + 2).Value = path.Intervals[i].Label;
                }

                Heading(sheet.Range(row, 1, row, path.Intervals.Count + 1));

                foreach (CalibrationVariationDay day in path.Days)
                {
                    row++;
                    // Dates use a fixed M/d/yyyy pattern with invariant culture. The day equal to
                    // the representative day gets " (rep)" and a bold row.
                    sheet.Cell(row, 1).Value = day.Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture)
                        + (variation.RepresentativeDay.HasValue && day.Date == variation.RepresentativeDay.Value ? " (rep)" : "");
                    if (variation.RepresentativeDay.HasValue && day.Date == variation.RepresentativeDay.Value)
                    {
                        sheet.Range(row, 1, row, path.Intervals.Count + 1).Style.Font.Bold = true;
                    }

                    for (int i = 0; i < day.Times.Count; i++)
                    {
                        Number(sheet.Cell(row, i + 2), day.Times[i], "0.0");
                    }
                }

                row += 3;
            }

            // Column widths are set only when path tables were written.
            sheet.Column(1).Width = 34;
            for (int c = 2; c <= 18; c++)
            {
                sheet.Column(c).Width = 12;
            }
        }
    }

    private static void WriteIntersectionSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Delay at intersections");
        // The caption goes in row 4, the row WriteTitle leaves free.
        sheet.Cell(4, 1).Value =
            "Each hour's columns are the volume, the average delay per vehicle (from the simulation"
            + " results), the level of service that delay corresponds to, and which movements and"
            + " lanes it was deferred from; all of an hour's cells are empty where the simulation"
            + " reported no delay.";

        int column;
        // Unlike the counts sheets, hour labels go on row 5 and column headings on the row below
        // it. The row++ after the headings moves row onto the heading row.
        string[] headings = { "Node", "Name", "Control", "Basis" };
        for (int i = 0; i < headings.Length; i++)
        {
            sheet.Cell(row + 1, i + 1).Value = headings[i];
        }

        column = headings.Length + 1;
        // Each hour is four columns with its label merged over all four. With two hours they are
        // columns 5 to 8 and 9 to 12, and Note lands in column 13.
        for (int h = 0; h < report.Hours.Count; h++)
        {
            sheet.Cell(row, column).Value = HourLabel(report, h);
            sheet.Range(row, column, row, column + 3).Merge().Style.Font.Bold = true;

            foreach (string label in new[] { "Volume", "Delay", "LOS", "Approach" })
            {
                sheet.Cell(row + 1, column++).Value = label;
            }
        }

        sheet.Cell(row + 1, column).Value = "Note";
        row++;

        int first = row;
        Heading(sheet.Range(row, 1, row, column));

        foreach (CalibrationIntersectionRow node in report.Intersections)
        {
            row++;
            sheet.Cell(row, 1).Value = node.Id;
            sheet.Cell(row, 2).Value = node.Name;
            sheet.Cell(row, 3).Value = node.Control;
            sheet.Cell(row, 4).Value = node.Basis;

            column = headings.Length + 1;
            foreach (CalibrationIntersectionHour hour in node.Hours)
            {
                // Volume and LOS are shown only when the hour has a delay, so an hour without
                // delay leaves Volume, Delay and LOS blank.
                Number(sheet.Cell(row, column), hour.Delay.HasValue ? hour.Volume : null, "#,##0");
                Number(sheet.Cell(row, column + 1), hour.Delay, "0.0");

                sheet.Cell(row, column + 2).Value = hour.Delay.HasValue ? hour.Los : "";
                sheet.Cell(row, column + 2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                sheet.Cell(row, column + 3).Value = hour.Approach;
                column += 4;
            }

            sheet.Cell(row, column).Value = node.Note;
        }

        // The filter and freeze start at the heading row, first. The merged hour labels sit above
        // it and stay in view.
        sheet.Range(first, 1, row, column).SetAutoFilter();
        sheet.SheetView.FreezeRows(first);

        sheet.Column(1).Width = 8;
        sheet.Column(2).Width = 40;
        sheet.Column(3).Width = 13;
        sheet.Column(4).Width = 22;
        for (int x = headings.Length + 1; x < column; x++)
        {
            sheet.Column(x).Width = 11;
        }

        sheet.Column(column).Width = 60;
        sheet.Row(first).Height = 30;
    }

    /// <summary>The bottleneck measures from the field against the simulation, one row each, then the notes.</summary>
    private static void WriteBottlenecksSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        // The table heading goes straight onto row 5, below the row-4 caption.
        int row = WriteTitle(sheet, report, "Bottleneck checks");
        sheet.Cell(4, 1).Value =
            "Each row compares a measure at a bottleneck in the field with the simulation.";

        string[] headings =
        {
            "Corridor", "Bottleneck", "Link", "Measure", "Field",
            "VISSIM", "Difference", "Tolerance", "Meets?", "Note"
        };

        for (int i = 0; i < headings.Length; i++)
        {
            sheet.Cell(row, i + 1).Value = headings[i];
        }

        int first = row;
        Heading(sheet.Range(row, 1, row, headings.Length));

        foreach (CalibrationBottleneckRow bottleneck in report.Bottlenecks)
        {
            row++;
            sheet.Cell(row, 1).Value = bottleneck.Corridor;
            sheet.Cell(row, 2).Value = bottleneck.Bottleneck;
            sheet.Cell(row, 3).Value = bottleneck.Link;
            sheet.Cell(row, 4).Value = bottleneck.Measure;
            sheet.Cell(row, 5).Value = bottleneck.Field;
            sheet.Cell(row, 6).Value = bottleneck.Vissim;
            // Field, simulated, difference and tolerance values are written as they are, with no
            // number format applied.
            sheet.Cell(row, 7).Value = bottleneck.Difference;
            sheet.Cell(row, 8).Value = bottleneck.Tolerance;
            Pass(sheet.Cell(row, 9), bottleneck.Met);
            sheet.Cell(row, 10).Value = bottleneck.Note;
        }

        // With notes but no bottleneck rows, no filter is added and the sheet shows only the
        // heading and the notes.
        if (report.Bottlenecks.Count > 0)
        {
            sheet.Range(first, 1, row, headings.Length).SetAutoFilter();
        }

        foreach (string note in report.BottleneckNotes)
        {
            // row += 2 leaves a blank row before each note, so the notes sit one row apart below
            // the table.
            sheet.Cell(row += 2, 1).Value = note;
        }

        sheet.SheetView.FreezeRows(first);

        // One width per heading, in heading order, with the last and widest for Note.
        double[] widths = { 12, 22, 9, 22, 32, 32, 12, 22, 6, 70 };
        for (int i = 0; i < widths.Length; i++)
        {
            sheet.Column(1 + i).Width = widths[i];
        }
    }

    private static void WriteMovementsSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Maximum queues");
        int column;
        // Maps each intersection's Id to its Name. ToDictionary throws if two intersections share
        // an Id.
        Dictionary<long, string> ids = report.Intersections.ToDictionary(node => node.Id, node => node.Name);

        // The caption names the length unit, which also appears in the two queue headings below.
        sheet.Cell(4, 1).Value =
            "Queues are in " + report.LengthUnit + "; the average weights each hour by its volume, and an hour the simulation gave no queue at all for counts as none.";

        // As on the intersection sheet, hour labels go on row 5 and headings on the row below.
        string[] headings = { "Node", "Name", "Movement", "Control" };
        for (int i = 0; i < headings.Length; i++)
        {
            sheet.Cell(row + 1, i + 1).Value = headings[i];
        }

        column = headings.Length + 1;
        for (int h = 0; h < report.Hours.Count; h++)
        {
            sheet.Cell(row, column).Value = HourLabel(report, h);
            // Each hour takes five columns (Simulated, Delay, LOS, Average Q, Max Q) with its
            // label merged across them.
            sheet.Range(row, column, row, column + 4).Merge().Style.Font.Bold = true;

            foreach (string label in new[] { "Simulated", "Delay", "LOS", "Average Q (" + report.LengthUnit + ")", "Max Q (" + report.LengthUnit + ")" })
            {
                sheet.Cell(row + 1, column++).Value = label;
            }
        }

        row++;
        int first = row;
        Heading(sheet.Range(row, 1, row, column - 1));

        foreach (CalibrationCountRow movement in report.Movements)
        {
            row++;
            sheet.Cell(row, 1).Value = movement.Id;
            sheet.Cell(row, 2).Value = movement.Name;
            sheet.Cell(row, 3).Value = movement.Movement;
            // The fourth cell is looked up by the movement's Id in the map above. It is blank when
            // no intersection row has that Id.
            sheet.Cell(row, 4).Value = ids.TryGetValue(movement.Id, out string intersection) ? intersection : "";

            column = headings.Length + 1;
            foreach (CalibrationHourFit hour in movement.Hours)
            {
                // A null hour leaves its five cells empty but still advances column, keeping later
                // hours aligned.
                if (hour != null)
                {
                    Number(sheet.Cell(row, column), hour.Simulated, "#,##0");
                    Number(sheet.Cell(row, column + 1), hour.Delay, "0.0");

                    sheet.Cell(row, column + 2).Value = hour.Los.Length > 0 ? hour.Los : "";
                    sheet.Cell(row, column + 2).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                    Number(sheet.Cell(row, column + 3), hour.QueueAverage, "#,##0");
                    Number(sheet.Cell(row, column + 4), hour.QueueMax, "#,##0");
                }

                column += 5;
            }
        }

        // After the loop, column is one past the last hour block, so column - 1 is the last data
        // column. This sheet has no Note column.
        sheet.Range(first, 1, row, column - 1).SetAutoFilter();
        sheet.SheetView.FreezeRows(first);

        sheet.Column(1).Width = 8;
        sheet.Column(2).Width = 40;
        sheet.Column(3).Width = 10;
        sheet.Column(4).Width = 13;
        for (int x = headings.Length + 1; x < column; x++)
        {
            sheet.Column(x).Width = 11;
        }

        sheet.Row(first).Height = 30;
    }

    private static void WriteComparisonSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Comparison of simulated and observed");
        CalibrationCriteria criteria = report.Criteria;

        // Without per-item GEH checks the sheet holds only the totals table, two rows below the
        // caption. With them, a per-hour GEH tally comes first and the totals table starts three
        // rows below its last row.
        if (!criteria.CheckGeh)
        {
            sheet.Cell(row, 1).Value =
                "Under " + criteria.Name + ", the sums of the counts are compared with simulated values"
                + (criteria.GehIsCriterion
                    ? ", with the GEH measure as a criterion."
                    : ", with the GEH measure reported but not used as a criterion.");

            row += 2;
            WriteSummaries(sheet, report, row);
        }
        else
        {
            sheet.Cell(row, 1).Value =
                criteria.GehIsCriterion
                    ? "Each movement and link is compared with a simulated value, using the GEH measure as a criterion, under " + criteria.Name + "."
                    : "Each movement and link is compared with a simulated value under " + criteria.Name + ", and the differences are compared using the GEH measure.";

            row += 2;
            sheet.Cell(row, 1).Value = "Sums of...";

            // Headings start in column 2, since column 1 holds the hour label of each row. The
            // same threshold text appears for movements and links.
            string[] headings =
            {
                "Movements checked",
                "Movements with GEH < " + criteria.GehThreshold.ToString("0.#", CultureInfo.InvariantCulture),
                "Thus %", "Meets?",
                "Links checked",
                "Links with GEH < " + criteria.GehThreshold.ToString("0.#", CultureInfo.InvariantCulture),
                "Thus %", "Meets?"
            };

            for (int i = 0; i < headings.Length; i++)
            {
                sheet.Cell(row, i + 2).Value = headings[i];
            }

            Heading(sheet.Range(row, 1, row, headings.Length + 1));

            // MovementSummary and LinkSummary are indexed by hour, so each needs at least
            // report.Hours.Count entries.
            for (int h = 0; h < report.Hours.Count; h++)
            {
                row++;
                CalibrationHourSummary movement = report.MovementSummary[h];
                CalibrationHourSummary link = report.LinkSummary[h];

                sheet.Cell(row, 1).Value = HourLabel(report, h);
                sheet.Cell(row, 2).Value = movement.GehChecked;
                sheet.Cell(row, 3).Value = movement.GehPassing;
                Number(sheet.Cell(row, 4), movement.GehShare, "0.0");
                Pass(sheet.Cell(row, 5), movement.GehMet);
                sheet.Cell(row, 6).Value = link.GehChecked;
                sheet.Cell(row, 7).Value = link.GehPassing;
                Number(sheet.Cell(row, 8), link.GehShare, "0.0");
                Pass(sheet.Cell(row, 9), link.GehMet);
            }

            WriteSummaries(sheet, report, row + 3);
        }
    }

    /// <summary>
    /// Writes the totals table from the given row down. Each entry of report.Totals gets one row,
    /// labelled with the hour at its position.
    /// </summary>
    private static void WriteSummaries(IXLWorksheet sheet, CalibrationReport report, int row)
    {
        CalibrationCriteria criteria = report.Criteria;

        sheet.Cell(row, 1).Value = "Sums of...";

        // Headings depend on the criteria. NetworkTotalOfLinks switches the % Diff and GEH wording
        // to "of Links", and a NetworkTotalTolerance of 0.1 gives "Within 10%".
        string[] headings =
        {
            "Movement Counts", "Movement Simulated", "Link Counts", "Link Simulated", "Total Count", "Total Simulated",
            criteria.NetworkTotalOfLinks ? "% Diff of Links" : "% Diff",
            "Within " + (criteria.NetworkTotalTolerance * 100.0).ToString("0", CultureInfo.InvariantCulture) + "%",
            criteria.NetworkTotalOfLinks ? "GEH of Links" : "GEH",
            criteria.NetworkGehThreshold > 0
                ? "GEH < " + criteria.NetworkGehThreshold.ToString("0.#", CultureInfo.InvariantCulture)
                : "GEH Met"
        };

        for (int i = 0; i < headings.Length; i++)
        {
            sheet.Cell(row, i + 2).Value = headings[i];
        }

        Heading(sheet.Range(row, 1, row, headings.Length + 1));

        foreach (CalibrationTotals total in report.Totals)
        {
            row++;
            // IndexOf finds this entry's position in Totals, and that position picks the hour
            // label, so Totals is taken to be in report.Hours order.
            sheet.Cell(row, 1).Value = HourLabel(report, report.Totals.IndexOf(total));
            Number(sheet.Cell(row, 2), total.MovementCount, "#,##0");
            Number(sheet.Cell(row, 3), total.MovementSimulated, "#,##0");
            Number(sheet.Cell(row, 4), total.LinkCount, "#,##0");
            Number(sheet.Cell(row, 5), total.LinkSimulated, "#,##0");
            Number(sheet.Cell(row, 6), total.TotalCount, "#,##0");
            Number(sheet.Cell(row, 7), total.TotalSimulated, "#,##0");
            Number(sheet.Cell(row, 8), total.PercentDifference, "+0.0;-0.0;0.0");
            Pass(sheet.Cell(row, 9), total.PercentMet);
            // The GEH value is shown when its pass/fail was decided, or, with no network GEH
            // threshold, whenever a percent difference exists. Otherwise it stays blank.
            Number(sheet.Cell(row, 10), total.GehMet.HasValue || (criteria.NetworkGehThreshold <= 0 && total.PercentDifference.HasValue) ? total.Geh : null, "0.00");
            Pass(sheet.Cell(row, 11), total.GehMet);
        }

        sheet.Column(1).Width = 22;
        for (int column = 2; column <= 11; column++)
        {
            sheet.Column(column).Width = 13;
        }
    }

    private static void WriteConsistencySheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Consistency of simulation runs");
        CalibrationConsistency consistency = report.Consistency;

        // The caption names the span from the first to the last hour label. HourLabel(report, 0)
        // needs at least one hour.
        string from = HourLabel(report, 0);
        string to = HourLabel(report, report.Hours.Count - 1);
        sheet.Cell(4, 1).Value =
            "The runs record, for the network as a whole, the delay, the fraction of total travel time "
            + "spent waiting, the speeds and the traffic that was still in the network at the end of "
            + (report.Hours.Count == 1 ? from : from + " through " + to)
            + " of each run; the mean, the standard deviation and the coefficient of variation are below the table.";

        string[] headings =
        {
            "Run", "Seed", "Average Delay", "Average Speed",
            "Average Stop Delay", "Total Delay (hrs)", "Latent Demand", "Vehicles in Network",
            "Vehicles Arrived"
        };

        for (int i = 0; i < headings.Length; i++)
        {
            sheet.Cell(row, i + 1).Value = headings[i];
        }

        Heading(sheet.Range(row, 1, row, headings.Length));

        // Each run becomes an ordinary row. The flag marks the statistic rows appended after them,
        // which are bolded.
        var rows = report.Consistency.Runs.Select(measure => Tuple.Create(measure, false)).ToList();

        // A null Mean skips all three statistic rows, not only the mean.
        if (consistency.Mean != null)
        {
            rows.Add(Tuple.Create(consistency.Mean, true));
            rows.Add(Tuple.Create(consistency.StandardDeviation, true));
            rows.Add(Tuple.Create(consistency.CoefficientOfVariation, true));
        }

        foreach (Tuple<CalibrationRunMeasures, bool> entry in rows)
        {
            row++;
            CalibrationRunMeasures measure = entry.Item1;
            // The coefficient-of-variation row is recognised by reference equality with the object
            // held in consistency. Its count columns then use one decimal instead of thousands
            // separators, since a ratio is not a count.
            bool ratio = measure == consistency.CoefficientOfVariation;

            sheet.Cell(row, 1).Value = measure.Run;
            if (measure.Seed.HasValue)
            {
                sheet.Cell(row, 2).Value = measure.Seed.Value;
            }

            string oneDecimal = ratio ? "0.0" : "0.0";
            string countFormat = ratio ? "0.0" : "#,##0";
            Number(sheet.Cell(row, 3), measure.AverageDelay, oneDecimal);
            Number(sheet.Cell(row, 4), measure.AverageSpeed, ratio ? "0.0" : "0.00");
            Number(sheet.Cell(row, 5), measure.AverageStopDelay, oneDecimal);
            Number(sheet.Cell(row, 6), measure.TotalDelayHours, oneDecimal);
            Number(sheet.Cell(row, 7), measure.LatentDemandAtEnd, countFormat);
            Number(sheet.Cell(row, 8), measure.VehiclesInNetworkAtEnd, countFormat);
            Number(sheet.Cell(row, 9), measure.VehiclesArrived, countFormat);

            if (entry.Item2)
            {
                sheet.Row(row).Style.Font.Bold = true;
            }
        }

        sheet.Column(1).Width = 24;
        for (int column = 2; column <= headings.Length; column++)
        {
            sheet.Column(column).Width = 15;
        }

        // Row 5 is the heading row, made taller for wrapped headings.
        sheet.Row(5).Height = 30;
    }

    private static void WriteSampleSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        int row = WriteTitle(sheet, report, "Sample size");
        CalibrationSampleSize sample = report.SampleSize;

        // Each entry pairs a label, a value boxed as object and a number format. A missing
        // RequiredRuns becomes an empty string, so the loop below writes it as text instead of a
        // number.
        foreach (var entry in new[]
        {
            Tuple.Create("Confidence Required", (object) sample.Confidence, "0.0\\%"),
            Tuple.Create("Allowable Error", (object) sample.Tolerance, "0.0\\%"),
            Tuple.Create("Runs needed before you can check", (object) sample.MinimumRuns, "0"),
            Tuple.Create("Runs recorded in the comparison", (object) sample.RunsPerformed, "0"),
            Tuple.Create("Runs needed by that comparison",  sample.RequiredRuns.HasValue ? (object)sample.RequiredRuns.Value : "", "0")
        })
        {
            sheet.Cell(row, 1).Value = entry.Item1;
            // Strings are written as text. Any other value is converted to double with invariant
            // culture and gets the entry's format.
            string text = entry.Item2 as string;
            if (text != null)
            {
                sheet.Cell(row, 2).Value = text;
            }
            else
            {
                sheet.Cell(row, 2).Value = Convert.ToDouble(entry.Item2, CultureInfo.InvariantCulture);
                sheet.Cell(row, 2).Style.NumberFormat.Format = entry.Item3;
            }

            row++;
        }

        // row - 1 is the last row written, "Runs needed by that comparison". It is bolded and gets
        // the overall pass/fail in column 3.
        sheet.Cell(row - 1, 1).Style.Font.Bold = true;
        Pass(sheet.Cell(row - 1, 3), sample.Met);

        if (sample.Note.Length > 0)
        {
            sheet.Cell(row++, 1).Value = sample.Note;
        }

        // The formula line explains how Runs Needed in the table below is derived.
        sheet.Cell(row++, 1).Value = "n = (t x s / allowable error)^2";
        row++;

        int first = row;
        List<string> headings = new List<string> { "Measure", "Runs", "Mean", "Standard Deviation", "t", "Allowed Error", "Runs Needed" };
        // Run names extend the headings, one column per run from column 8. Each measure's Values
        // must follow report.Runs order to sit under the right run.
        headings.AddRange(report.Runs.Select(run => run.Run));

        for (int i = 0; i < headings.Count; i++)
        {
            sheet.Cell(row, i + 1).Value = headings[i];
        }

        Heading(sheet.Range(row, 1, row, headings.Count));

        foreach (CalibrationSampleMeasure measure in sample.Measures)
        {
            row++;
            sheet.Cell(row, 1).Value = measure.Name;
            sheet.Cell(row, 2).Value = measure.Values.Count;
            Number(sheet.Cell(row, 3), measure.Mean, "0.0");
            Number(sheet.Cell(row, 4), measure.StandardDeviation, "0.0");
            Number(sheet.Cell(row, 5), measure.T, "0.000");
            Number(sheet.Cell(row, 6), measure.AllowedError, "0.0");
            // RunsNeeded is written as it is, with no number format.
            sheet.Cell(row, 7).Value = measure.RunsNeeded;

            for (int i = 0; i < measure.Values.Count; i++)
            {
                Number(sheet.Cell(row, 8 + i), measure.Values[i], "0.0");
            }
        }

        sheet.Column(1).Width = 44;
        for (int column = 2; column <= headings.Count; column++)
        {
            sheet.Column(column).Width = 12;
        }

        sheet.Row(first).Height = 30;
    }

    private static void WriteCriteriaSheet(IXLWorksheet sheet, CalibrationReport report)
    {
        CalibrationCriteria criteria = report.Criteria;
        int row = WriteTitle(sheet, report, "Criteria chosen: " + criteria.Name);

        // Column 1 describes each setting and column 2 gives what it requires, under one
        // two-column heading.
        sheet.Cell(row, 1).Value = "The Calibration tab settings below could still be missed, although they do not make the network unusable.";
        sheet.Cell(row, 2).Value = "To accept high percentages for these..., simulate as if the Calibration tab says...";
        Heading(sheet.Range(row, 1, row, 2));

        for (int band = 0; band < criteria.VolumeBands.Count; band++)
        {
            row++;
            sheet.Cell(row, 1).Value = criteria.DescribeBand(band);
            sheet.Cell(row, 2).Value = (criteria.VolumeShare * 100.0).ToString("0", CultureInfo.InvariantCulture) + "% of the volumes";
        }

        if (criteria.VolumeBands.Count == 0)
        {
            // ++row puts the message directly under the heading when there are no bands.
            sheet.Cell(++row, 1).Value = "There are no volume ranges with hourly volume tolerances.";
        }

        // LocationRules may be null here. The null-conditional with ?? 0 treats null as no rules.
        if ((criteria.LocationRules?.Count ?? 0) > 0)
        {
            row += 2;
            sheet.Cell(row, 1).Value = "When links to check are chosen by location";
            sheet.Cell(row, 2).Value = "The % required is";
            Heading(sheet.Range(row, 1, row, 2));

            foreach (CalibrationLocationRule rule in criteria.LocationRules)
            {
                row++;
                sheet.Cell(row, 1).Value = rule.Describe();
                // Only the exact values "Midblock" and "All" get fixed wording. Any other
                // Locations value reads "variable".
                sheet.Cell(row, 2).Value = rule.Locations == "Midblock"
                    ? "generally much easier to achieve"
                    : rule.Locations == "All"
                        ? "generally more difficult to achieve"
                        : "variable";
            }

            // Counts link rows that no location rule checks in any hour. With none, the line ends
            // in a plain full stop.
            int count = report.Links.Count(link => !IsChecked(criteria, link));
            sheet.Cell(++row, 1).Value =
                "Links not checked" + (count > 0 ? ", " + count + " links (see the VISSIM Checked attribute)" : ".");
        }

        row += 2;
        List<string> lines = new List<string>
        {
            "95 percent of the movements and links must simulate so that the computed totals meet the following:"
        };

        // The count sentence depends on CheckGeh and, without GEH, on whether location rules
        // exist. The GEH branch covers both the item threshold and the network total.
        if (!criteria.CheckGeh)
        {
            if ((criteria.LocationRules?.Count ?? 0) <= 0)
            {
                lines.Add("Each movement and link is checked against the tolerance of its volume range.");
            }
            else
            {
                lines.Add(
                    "The network total of the counts must be within "
                    + (criteria.NetworkTotalTolerance * 100.0).ToString("0", CultureInfo.InvariantCulture)
                    + "% of the simulated total of the "
                    + (criteria.NetworkTotalOfLinks ? "links" : "movements")
                    + (criteria.NetworkGehThreshold > 0
                        ? ", or have a GEH < " + criteria.NetworkGehThreshold.ToString("0.#", CultureInfo.InvariantCulture)
                        : "")
                    + ".");
            }
        }
        else
        {
            // Fractions print as whole percents: GehShare 0.85 gives "at least 85%", and
            // NetworkTotalTolerance 0.05 gives "within 5%".
            lines.Add(
                (criteria.GehIsCriterion
                    ? "Movements and links are checked with the GEH measure: "
                    : "Movements and links report the GEH measure: ")
                + "GEH < " + criteria.GehThreshold.ToString("0.#", CultureInfo.InvariantCulture)
                + " for at least " + (criteria.GehShare * 100.0).ToString("0", CultureInfo.InvariantCulture)
                + "% of them; the network total needs a GEH < " + criteria.NetworkGehThreshold.ToString("0.#", CultureInfo.InvariantCulture)
                + " or a difference within " + (criteria.NetworkTotalTolerance * 100.0).ToString("0", CultureInfo.InvariantCulture)
                + "%.");
        }

        // The travel-time line is always added, even when the report has no travel-time paths.
        lines.Add(
            "Travel Times: " + (criteria.TravelTimeShare * 100.0).ToString("0", CultureInfo.InvariantCulture)
            + "% of the travel time paths must be within their own tolerance: "
            + criteria.DescribeTravelTimeRule("Arterial") + "; " + criteria.DescribeTravelTimeRule("Freeway")
            + (criteria.TravelTimeMinimumMiles > 0
                ? ", with the tolerances computed with a minimum length of " + criteria.TravelTimeMinimumMiles.ToString("0.#", CultureInfo.InvariantCulture) + " miles."
                : "."));

        lines.Add("Each criterion is checked hour by hour.");

        // SampleConfidence and SampleTolerance are fractions printed as whole percents, e.g. 0.95
        // prints "95% confidence".
        lines.Add(
            "Network has a sufficient sample size to check: " + (criteria.SampleConfidence * 100.0).ToString("0", CultureInfo.InvariantCulture)
            + "% confidence, an allowable error of " + (criteria.SampleTolerance * 100.0).ToString("0", CultureInfo.InvariantCulture)
            + "%, and at least " + criteria.MinimumRuns + " runs.");

        if (!string.IsNullOrWhiteSpace(criteria.NotChecked))
        {
            lines.Add("Not checked: " + criteria.NotChecked.Trim());
        }

        // A reference given with the criteria wins. Otherwise only one built-in criteria name gets
        // a fixed reference, and any other name gets no reference line.
        string reference = !string.IsNullOrWhiteSpace(criteria.Reference)
            ? criteria.Reference.Trim()
            : criteria.Name == "FHWA" ? "FHWA Traffic Analysis Toolbox, Volume III" : null;
        if (reference != null)
        {
            lines.Add("Reference: " + reference);
        }

        // The collected lines go one per row in column 1, after the blank row left above.
        foreach (string line in lines)
        {
            sheet.Cell(row++, 1).Value = line;
        }

        sheet.Column(1).Width = 48;
        sheet.Column(2).Width = 60;
    }

    /// <summary>
    /// A link counts as checked when at least one location rule covers it in an hour that has a
    /// count, the same test the rule tallies apply.
    /// </summary>
    private static bool IsChecked(CalibrationCriteria criteria, CalibrationCountRow link)
    {
        return (criteria.LocationRules ?? new List<CalibrationLocationRule>()).Any(rule =>
            link.Hours.Any(fit => fit != null && rule.AppliesTo(link.Kind, link.LinkClass, link.EntryExit.Length > 0, fit.Count)));
    }
}
