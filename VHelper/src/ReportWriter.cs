/*
 * Builds a Word report from a CalibrationReport. ExportDocument creates the package with a style
 * part and a page-number footer, then hands a BodyWriter over the new body to WriteBody. Last, it
 * appends the section properties that bind the footer and page layout. WriteBody emits the fixed
 * sections in order and calls the Write* methods for the results subsections, several of which are
 * skipped when their data is empty. All output goes through BodyWriter, which appends to the body
 * in call order and keeps a running table counter, so call order is document order and table
 * numbers follow it. Widths are in twentieths of a point, sized against a 9360-wide text area: the
 * 12240 page width less two 1440 margins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using VHelper.Calibration;
using DocFieldChar = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues;
using DocJustification = DocumentFormat.OpenXml.Wordprocessing.JustificationValues;

internal static partial class ReportWriter
{
    /// <summary>
    /// Writes the report to path. A null report throws before any file is created. A null options
    /// value is replaced by a default NetworkExportOptions, so the Write* methods never see null
    /// options.
    /// </summary>
    internal static void ExportDocument(string path, CalibrationReport report, NetworkExportOptions options)
    {
        if (report == null) throw new ArgumentNullException(nameof(report));
        // Every later step reads the resolved options rather than the argument, which may be null.
        NetworkExportOptions resolved = options ?? new NetworkExportOptions();
        // Disposing the package at the end of the using block is what flushes all parts to the
        // file at path.
        using (WordprocessingDocument document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            MainDocumentPart main = document.AddMainDocumentPart();
            StyleDefinitionsPart stylesPart = main.AddNewPart<StyleDefinitionsPart>();
            // Builds the style part from looked-up markup through the Styles constructor that
            // takes outer XML.
            stylesPart.Styles = new Styles(RuntimeGuard.Lookup(1924584876));
            // The footer part is added before the body is written because the section properties
            // at the end need its relationship id.
            FooterPart footerPart = main.AddNewPart<FooterPart>();
            footerPart.Footer = CreateFooter();
            Body body = new Body();
            main.Document = new Document(body);
            // BodyWriter appends to this same Body instance, which is already attached to the
            // document, so WriteBody needs no further link to the part.
            BodyWriter writer = new BodyWriter(body);
            WriteBody(writer, report, resolved);
            // The section properties are appended only after WriteBody, because they must be the
            // body's last child to apply to the whole document.
            body.Append(new SectionProperties(
                new FooterReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(footerPart) },
                new PageSize { Width = 12240U, Height = 15840U },
                new PageMargin { Top = 1440, Right = 1440U, Bottom = 1440, Left = 1440U, Header = 720U, Footer = 720U, Gutter = 0U }));
            main.Document.Save();
        }
    }

    /// <summary>
    /// Emits, in order, the cover page, introductory sections, data and criteria sections, the
    /// numbered results subsections, sample size and conclusions. Each Write* helper appends
    /// straight after the heading written just before it, so moving a call moves that content in
    /// the document.
    /// </summary>
    private static void WriteBody(BodyWriter writer, CalibrationReport report, NetworkExportOptions options)
    {
        CalibrationCriteria criteria = report.Criteria;
        string network = NetworkName(report);
        // Lists every hour label of the report joined by a looked-up separator, using HourLabel so
        // blank labels fall back to a seconds range.
        string hourList = string.Join(RuntimeGuard.Lookup(1924542309), Enumerable.Range(0, report.Hours.Count).Select(p => HourLabel(report, p)));
        // When report.Run equals a particular looked-up value, the period text counts report.Runs.
        // Otherwise it names the single run.
        string period = report.Run == RuntimeGuard.Lookup(1924544825)
            ? RuntimeGuard.Lookup(1924585932) + report.Runs.Count.ToString() + RuntimeGuard.Lookup(1924585786)
            : RuntimeGuard.Lookup(1924585942) + report.Run;

        writer.AddStyledParagraph(RuntimeGuard.Lookup(1924585747), RuntimeGuard.Lookup(1924585825));
        writer.AddStyledParagraph(network, RuntimeGuard.Lookup(1924585813));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924585818));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924586167));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924586141));
        writer.AddParagraph(RuntimeGuard.Lookup(1924586236) + criteria.Name);
        writer.AddParagraph(RuntimeGuard.Lookup(1924586195) + options.GeneratedAt.ToString(RuntimeGuard.Lookup(1924586182), CultureInfo.InvariantCulture));
        writer.AddNoteParagraph(RuntimeGuard.Lookup(1924586035));
        // The page break ends the cover page so that the first numbered heading starts on a new
        // page.
        writer.AddPageBreak();

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924586464));
        // Assembles one sentence from looked-up fragments around the network name, criteria name,
        // pluralised hour count, hour list and period. Plural adds its suffix for any count other
        // than 1.
        writer.AddParagraph(RuntimeGuard.Lookup(1924586462) + network + RuntimeGuard.Lookup(1924586250) + criteria.Name + RuntimeGuard.Lookup(1924586342)
            + Plural(report.Hours.Count, RuntimeGuard.Lookup(1924568977)) + RuntimeGuard.Lookup(1924536494) + hourList + RuntimeGuard.Lookup(1924586315) + period + RuntimeGuard.Lookup(1924545334));
        // Each optional fragment appears only when the option text is non-empty, and is then
        // prefixed by the looked-up separator. ParameterText and SelectionText must not be null
        // here, since Length is read directly.
        writer.AddParagraph(RuntimeGuard.Lookup(1924586683)
            + (options.ParameterText.Length > 0 ? RuntimeGuard.Lookup(1924540373) + options.ParameterText : string.Empty)
            + RuntimeGuard.Lookup(1924586652)
            + (options.SelectionText.Length > 0 ? RuntimeGuard.Lookup(1924540373) + options.SelectionText : string.Empty)
            + RuntimeGuard.Lookup(1924545334));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924586747));
        writer.AddNumberedHeading(2, RuntimeGuard.Lookup(1924586501));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924586579));

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924586978));
        writer.AddParagraph(RuntimeGuard.Lookup(1924586949));
        // Builds one coverage row per hour. Each count is taken only over rows whose slot for that
        // hour is non-null, so an hour without observations shows zeros rather than being omitted.
        List<IReadOnlyList<TableCell2>> coverageRows = new List<IReadOnlyList<TableCell2>>();
        for (int hourIndex = 0; hourIndex < report.Hours.Count; hourIndex++)
        {
            coverageRows.Add(new[]
            {
                TableCell2.Create(HourLabel(report, hourIndex), null, false, false),
                TableCell2.FromNumber(report.Movements.Where(p => p.Hours[hourIndex] != null).Select(MovementIdSelector).Distinct().Count()),
                TableCell2.FromNumber(report.Movements.Count(p => p.Hours[hourIndex] != null)),
                TableCell2.FromNumber(report.Links.Count(p => p.Hours[hourIndex] != null)),
                TableCell2.FromNumber(report.TravelTimes.Count(p => p.Kind == RuntimeGuard.Lookup(1924584641) && p.Hours[hourIndex].Observed.HasValue))
            });
        }
        // Five headers and five widths: 2400 plus 4 × 1740 gives 9360, the full text width.
        writer.AddTable(RuntimeGuard.Lookup(1924586760),
            new[] { RuntimeGuard.Lookup(1924586836), RuntimeGuard.Lookup(1924586841), RuntimeGuard.Lookup(1924587169), RuntimeGuard.Lookup(1924587161), RuntimeGuard.Lookup(1924587253) },
            coverageRows, new[] { 2400, 1740, 1740, 1740, 1740 });
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924587246));

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924587441));
        // The exclusions table is written only when there are excluded items. Otherwise the
        // section holds just the optional latent-demand sentence and the note.
        if (options.ExcludedItems.Count > 0)
        {
            writer.AddTable(RuntimeGuard.Lookup(1924587392),
                new[] { RuntimeGuard.Lookup(1924587514), RuntimeGuard.Lookup(1924547804) },
                options.ExcludedItems.Select(VolumeTupleRowSelector).ToList(), new[] { 4680, 2000 });
        }
        CalibrationRunMeasures mean = report.Consistency.Mean;
        // Mean is null when there are no consistency measures, and then the sentence is skipped.
        // Within it, missing values are written as 0 through GetValueOrDefault.
        if (mean != null)
        {
            writer.AddParagraph(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924587497),
                mean.LatentDemandAtEnd.GetValueOrDefault(), mean.VehiclesInNetworkAtEnd.GetValueOrDefault()));
        }
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924604084));

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924604017));
        // A non-blank criteria.Reference is used trimmed. Otherwise only one looked-up criteria
        // name gets a fixed looked-up reference, and every other name gets null.
        string reference = !string.IsNullOrWhiteSpace(criteria.Reference)
            ? criteria.Reference.Trim()
            : criteria.Name == RuntimeGuard.Lookup(1924582748) ? RuntimeGuard.Lookup(1924583354) : null;
        // With a reference, the sentence continues with a connector and the reference. Without
        // one, it is closed with the looked-up ending used throughout.
        writer.AddParagraph(RuntimeGuard.Lookup(1924603995) + criteria.Name + (reference != null ? RuntimeGuard.Lookup(1924562068) + reference : RuntimeGuard.Lookup(1924545334)));
        writer.AddTable(RuntimeGuard.Lookup(1924604327),
            new[] { RuntimeGuard.Lookup(1924604312), RuntimeGuard.Lookup(1924604301), RuntimeGuard.Lookup(1924604413) },
            report.Summary.Select(CriterionRowSelector).ToList(), new[] { 2600, 4960, 1800 });
        // The not-checked sentence and its highlighted note appear only when criteria.NotChecked
        // has visible text.
        if (!string.IsNullOrWhiteSpace(criteria.NotChecked))
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924604384) + criteria.NotChecked.Trim());
            writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924604211));
        }

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924604229));
        // Settings are grouped by key, and each group becomes one table row. An empty settings
        // list writes a fallback paragraph instead of an empty table.
        if (options.Settings.Count > 0)
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924604576));
            writer.AddTable(RuntimeGuard.Lookup(1924604483),
                new[] { RuntimeGuard.Lookup(1924604802), RuntimeGuard.Lookup(1924604923), RuntimeGuard.Lookup(1924604886) },
                options.Settings.GroupBy(GroupKeySelector).Select(GroupRowSelector).ToList(), new[] { 2200, 900, 6260 });
        }
        else
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924604873));
        }
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924604773));

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924605135));
        int sectionNumber = 0;
        // The local function captures sectionNumber, so numbers are handed out only to subsections
        // actually written. For example, with no travel times and no variation, bottlenecks
        // becomes 3 after criteria results and count comparisons.
        string NumberedLabel(string title)
        {
            sectionNumber++;
            return RuntimeGuard.Lookup(1924584670) + sectionNumber.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + title;
        }
        writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924604968)));
        WriteCriteriaResults(writer, report);
        writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924604958)));
        WriteCountComparisons(writer, report);
        // Travel times, variation, bottlenecks and intersections are conditional subsections. Each
        // heading is written only together with its content, so no heading is ever left empty.
        if (report.TravelTimes.Count > 0)
        {
            writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924605044)));
            WriteTravelTimes(writer, report);
        }
        if (report.Variation != null)
        {
            writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924605025)));
            WriteVariation(writer, report);
        }
        // Bottlenecks are shown when either the table rows or the free-text notes exist.
        // WriteBottlenecks handles the case where only one of them is present.
        if (report.Bottlenecks.Count > 0 || report.BottleneckNotes.Count > 0)
        {
            writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924605001)));
            WriteBottlenecks(writer, report);
        }
        if (report.Intersections.Count > 0)
        {
            writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924605347)));
            WriteIntersections(writer, report);
        }
        writer.AddNumberedHeading(2, NumberedLabel(RuntimeGuard.Lookup(1924605425)));
        writer.AddParagraph(RuntimeGuard.Lookup(1924605412));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924605284));

        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924605635));
        WriteSampleSize(writer, report);
        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924605498));
        WriteConclusions(writer, report);
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924605462));
        writer.AddNumberedHeading(1, RuntimeGuard.Lookup(1924605875));
        writer.AddParagraph(RuntimeGuard.Lookup(1924605856));
    }

    /// <summary>
    /// Writes one row per criterion, with a value and a flag column for each hour. The first column
    /// takes the remaining width but never drops below 1400.
    /// </summary>
    private static void WriteCriteriaResults(BodyWriter writer, CalibrationReport report)
    {
        List<string> headers = new List<string> { RuntimeGuard.Lookup(1924604312) };
        List<int> widths = new List<int>();
        // For 2 hours this gives 6760 / 2 − 520 = 2860 per value column. For 6 hours, 1126 − 520 =
        // 606 is raised to the 900 floor.
        int valueWidth = Math.Max(900, 6760 / Math.Max(1, report.Hours.Count) - 520);
        for (int hourIndex = 0; hourIndex < report.Hours.Count; hourIndex++)
        {
            headers.Add(HourLabel(report, hourIndex));
            headers.Add(RuntimeGuard.Lookup(1924605765));
        }
        // For 2 hours the first column gets 9360 − 2 × 3380 = 2600. For 6 hours 9360 − 6 × 1420 =
        // 840 is raised to 1400, so the total becomes 1400 + 8520 = 9920.
        widths.Add(Math.Max(1400, 9360 - report.Hours.Count * (valueWidth + 520)));
        for (int hourIndex = 0; hourIndex < report.Hours.Count; hourIndex++)
        {
            widths.Add(valueWidth);
            widths.Add(520);
        }
        List<IReadOnlyList<TableCell2>> rows = new List<IReadOnlyList<TableCell2>>();
        foreach (CalibrationCriterionResult result in report.Summary)
        {
            List<TableCell2> cells = new List<TableCell2> { TableCell2.Create(result.Item, null, false, false) };
            // Values line up with the hour columns only when there is exactly one per hour.
            // Otherwise the first value goes under the first hour and the remaining hour cells
            // stay blank.
            bool perHour = result.Values.Count == report.Hours.Count;
            for (int hourIndex = 0; hourIndex < report.Hours.Count; hourIndex++)
            {
                CalibrationCriterionValue value = perHour
                    ? result.Values[hourIndex]
                    : hourIndex == 0 && result.Values.Count > 0 ? result.Values[0] : null;
                cells.Add(TableCell2.Create(value?.Value ?? string.Empty, null, false, false));
                // A missing value gives an empty flag cell. FromFlag is used only when a value
                // exists, so its null case here reflects value.Met alone.
                cells.Add(value == null ? TableCell2.Create(string.Empty, null, false, false) : TableCell2.FromFlag(value.Met));
            }
            rows.Add(cells);
        }
        writer.AddTable(RuntimeGuard.Lookup(1924605775), headers, rows, widths.ToArray());
    }

    /// <summary>
    /// Writes, for movements and then links, a rule tally table and a volume band table. Then it
    /// writes network totals per hour and a list of rows failing at the peak hour.
    /// </summary>
    private static void WriteCountComparisons(BodyWriter writer, CalibrationReport report)
    {
        CalibrationCriteria criteria = report.Criteria;
        foreach (Tuple<string, List<CalibrationCountRow>, List<CalibrationHourSummary>> family in new[]
        {
            Tuple.Create(RuntimeGuard.Lookup(1924606113), report.Movements, report.MovementSummary),
            Tuple.Create(RuntimeGuard.Lookup(1924532520), report.Links, report.LinkSummary)
        })
        {
            // A family without count rows is skipped whole, including its band table.
            if (family.Item2.Count == 0) continue;
            // The boolean tells the builder whether this family is the movement family, by
            // comparing the label with the same looked-up text used to create it.
            List<int> ruleIndexes = CalibrationReportBuilder.SelectRuleIndexes(report, family.Item1 == RuntimeGuard.Lookup(1924606113)).ToList();
            if (ruleIndexes.Count > 0)
            {
                List<string> headers = new List<string> { RuntimeGuard.Lookup(1924606105) };
                headers.AddRange(Enumerable.Range(0, report.Hours.Count).Select(p => HourLabel(report, p)));
                List<IReadOnlyList<TableCell2>> ruleRows = ruleIndexes.Select(index =>
                {
                    List<TableCell2> cells = new List<TableCell2> { TableCell2.Create(report.RuleSummaries[index].Criterion, null, false, false) };
                    AddRuleTallyCells(cells, report, index);
                    return (IReadOnlyList<TableCell2>)cells;
                }).ToList();
                // ColumnWidths(3600, n) splits the remaining width evenly over the hour columns.
                // The rule name column takes the integer-division remainder.
                writer.AddTable(RuntimeGuard.Lookup(1924606082) + family.Item1 + RuntimeGuard.Lookup(1924606195), headers, ruleRows, ColumnWidths(3600, report.Hours.Count));
            }
            // Without volume bands there is no band table. Because of continue, the next family is
            // still processed.
            if (criteria.VolumeBands.Count == 0) continue;
            List<string> bandHeaders = new List<string> { RuntimeGuard.Lookup(1924606163) };
            bandHeaders.AddRange(Enumerable.Range(0, report.Hours.Count).Select(p => HourLabel(report, p)));
            List<IReadOnlyList<TableCell2>> bandRows = new List<IReadOnlyList<TableCell2>>();
            for (int bandIndex = 0; bandIndex < criteria.VolumeBands.Count; bandIndex++)
            {
                List<TableCell2> bandRow = new List<TableCell2> { TableCell2.Create(criteria.DescribeBand(bandIndex), null, false, false) };
                // Each hour cell shows passing and checked counts for this band, joined by a
                // looked-up separator. This indexes p.Bands by band position, so every hour
                // summary must carry one entry per criteria band.
                bandRow.AddRange(family.Item3.Select(p => TableCell2.Create(p.Bands[bandIndex].Passing.ToString() + RuntimeGuard.Lookup(1924530603) + p.Bands[bandIndex].Checked.ToString(), null, false, false)));
                bandRows.Add(bandRow);
            }
            // The share row is bold and quotes the required share as a percentage; for example,
            // 0.85 gives 85 in Percent's format. Its per-hour cells come from the hour summary
            // selector.
            List<TableCell2> shareRow = new List<TableCell2> { TableCell2.Create(RuntimeGuard.Lookup(1924606157) + Percent(criteria.VolumeShare) + RuntimeGuard.Lookup(1924536465), null, true, false) };
            AddHourSummaryCells(shareRow, family);
            bandRows.Add(shareRow);
            writer.AddTable(RuntimeGuard.Lookup(1924606082) + family.Item1 + RuntimeGuard.Lookup(1924605988), bandHeaders, bandRows, ColumnWidths(3600, report.Hours.Count));
        }

        if (report.Totals.Count > 0)
        {
            // The criteria flag picks link-based totals over overall totals for the count and
            // simulated columns, and also picks the table caption.
            bool useLinkTotals = criteria.NetworkTotalOfLinks;
            List<IReadOnlyList<TableCell2>> totalRows = report.Totals.Select((totals, index) => (IReadOnlyList<TableCell2>)new[]
            {
                TableCell2.Create(HourLabel(report, index), null, false, false),
                TableCell2.FromNumber(useLinkTotals ? totals.LinkCount : totals.TotalCount),
                TableCell2.FromNumber(useLinkTotals ? totals.LinkSimulated : totals.TotalSimulated),
                TableCell2.Create(totals.PercentDifference.HasValue
                    ? totals.PercentDifference.Value.ToString(RuntimeGuard.Lookup(1924565829), CultureInfo.InvariantCulture)
                    : RuntimeGuard.Lookup(1924544803), null, false, true),
                TableCell2.Create(totals.PercentDifference.HasValue
                    ? totals.Geh.ToString(RuntimeGuard.Lookup(1924573067), CultureInfo.InvariantCulture)
                    : RuntimeGuard.Lookup(1924544803), null, false, true)
            }).ToList();
            writer.AddTable(useLinkTotals ? RuntimeGuard.Lookup(1924606058) : RuntimeGuard.Lookup(1924605958),
                new[] { RuntimeGuard.Lookup(1924586836), RuntimeGuard.Lookup(1924606384), RuntimeGuard.Lookup(1924606374), RuntimeGuard.Lookup(1924606357), RuntimeGuard.Lookup(1924606340) },
                totalRows, new[] { 2760, 1650, 1650, 1650, 1650 });
        }

        // The peak hour is the one with the largest total count. Without totals the index is −1,
        // and the failing-rows list is not written at all.
        int peakIndex = PeakHourIndex(report);
        if (peakIndex < 0)
            return;
        // CombineHourMeets == false keeps only rows that definitely fail, so rows whose result is
        // null are left out. Rows are sorted by GEH, highest first, with a missing GEH counted as
        // 0.
        List<CalibrationCountRow> failingRows = report.Movements.Concat(report.Links)
            .Where(p => CalibrationReportBuilder.CombineHourMeets(p.Hours[peakIndex]) == false)
            .OrderByDescending(p => p.Hours[peakIndex].Geh.GetValueOrDefault())
            .ToList();
        if (failingRows.Count == 0)
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924606350) + HourLabel(report, peakIndex) + RuntimeGuard.Lookup(1924545334));
        }
        else
        {
            // When more than 25 rows fail, the caption tells how many are shown (25) and how many
            // exist. Take(25) below keeps the worst ones, since the list is already sorted.
            string caption = RuntimeGuard.Lookup(1924606262) + HourLabel(report, peakIndex)
                + (failingRows.Count > 25
                    ? RuntimeGuard.Lookup(1924606209) + 25.ToString() + RuntimeGuard.Lookup(1924606324) + failingRows.Count.ToString() + RuntimeGuard.Lookup(1924536465)
                    : string.Empty);
            List<IReadOnlyList<TableCell2>> failingCells = failingRows.Take(25).Select(row => (IReadOnlyList<TableCell2>)new[]
            {
                TableCell2.Create(row.Kind == RuntimeGuard.Lookup(1924584503)
                    ? RuntimeGuard.Lookup(1924536473) + row.Id.ToString() + RuntimeGuard.Lookup(1924540373) + row.Name
                    : row.Kind + RuntimeGuard.Lookup(1924540373) + row.Id.ToString() + RuntimeGuard.Lookup(1924540373) + row.Name, null, false, false),
                TableCell2.Create(row.Movement, null, false, false),
                TableCell2.FromNumber(row.Hours[peakIndex].Count),
                TableCell2.FromNumber(row.Hours[peakIndex].Simulated.GetValueOrDefault()),
                TableCell2.Create(row.Hours[peakIndex].PercentDifference.HasValue
                    ? row.Hours[peakIndex].PercentDifference.Value.ToString(RuntimeGuard.Lookup(1924565829), CultureInfo.InvariantCulture)
                    : RuntimeGuard.Lookup(1924544803), null, false, true),
                TableCell2.Create(row.Hours[peakIndex].Geh.HasValue
                    ? row.Hours[peakIndex].Geh.Value.ToString(RuntimeGuard.Lookup(1924573067), CultureInfo.InvariantCulture)
                    : RuntimeGuard.Lookup(1924544803), null, false, true)
            }).ToList();
            writer.AddTable(caption,
                new[] { RuntimeGuard.Lookup(1924606304), RuntimeGuard.Lookup(1924584503), RuntimeGuard.Lookup(1924535807), RuntimeGuard.Lookup(1924606374), RuntimeGuard.Lookup(1924606357), RuntimeGuard.Lookup(1924606340) },
                failingCells, new[] { 3960, 1000, 1100, 1100, 1100, 1100 });
            writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924606289));
        }
    }

    /// <summary>
    /// Writes the run-to-run variation subsection. When there are no paths, or any path matches the
    /// filter, only the notes are written and the method returns early.
    /// </summary>
    private static void WriteVariation(BodyWriter writer, CalibrationReport report)
    {
        CalibrationVariationReport variation = report.Variation;
        if (variation.Paths.Count == 0 || variation.Paths.Any(VariationPathFilter))
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924606683) + string.Join(RuntimeGuard.Lookup(1924540373), variation.Notes));
            return;
        }
        // RepresentativeDay is read with .Value, so this branch relies on it being set whenever
        // paths exist and none match the filter. IntervalSeconds is divided by 60 with integer
        // division, so 900 gives 15 and 90 gives 1.
        writer.AddParagraph(string.Concat(
            RuntimeGuard.Lookup(1924606467), variation.Days.Count.ToString(),
            RuntimeGuard.Lookup(1924606883), variation.DaysChosen,
            RuntimeGuard.Lookup(1924606879), variation.RepresentativeDay.Value.ToString(RuntimeGuard.Lookup(1924606930), CultureInfo.InvariantCulture),
            RuntimeGuard.Lookup(1924606773), variation.Run,
            RuntimeGuard.Lookup(1924606723), (variation.IntervalSeconds / 60).ToString(),
            RuntimeGuard.Lookup(1924606840)));
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924607087));
        WriteVariationPathTable(writer, variation);
        // The extra paragraph appears only when at least one path matches the run predicate.
        if (variation.Paths.Any(VariationPathHasRunPredicate))
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924607733));
        }
        string runSentence;
        // A null AllMet counts as not met. That sentence reports how many runs pass the filter out
        // of all runs, and the other sentence is used only when AllMet is true.
        if (!variation.AllMet.GetValueOrDefault())
        {
            runSentence = string.Concat(
                RuntimeGuard.Lookup(1924607911), variation.Run, RuntimeGuard.Lookup(1924607912),
                variation.Runs.Count(VariationRunFilter).ToString(), RuntimeGuard.Lookup(1924530603),
                variation.Runs.Count.ToString(), RuntimeGuard.Lookup(1924607969));
        }
        else
        {
            runSentence = RuntimeGuard.Lookup(1924607911) + variation.Run + RuntimeGuard.Lookup(1924607953);
        }
        writer.AddParagraph(runSentence);
        // The runs-needed sentence is written only when a number of needed runs was computed, and
        // states it next to the number of runs used.
        if (variation.RunsNeeded.HasValue)
        {
            writer.AddParagraph(string.Concat(
                RuntimeGuard.Lookup(1924607783), variation.RunsNeeded.Value.ToString(),
                RuntimeGuard.Lookup(1924607770), variation.RunsUsed.ToString(),
                RuntimeGuard.Lookup(1924545334)));
        }
        // Interval tables are written for the first four paths only. For example, with six paths,
        // four tables are written and the paragraph below reports the other 2.
        foreach (CalibrationVariationPath path in variation.Paths.Take(4))
        {
            WriteVariationIntervalTable(writer, path);
        }
        if (variation.Paths.Count > 4)
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924608096) + (variation.Paths.Count - 4).ToString() + RuntimeGuard.Lookup(1924608083));
        }
    }

    /// <summary>
    /// Writes the travel-time subsection. It has a summary table per road group unless
    /// criteria.TravelTimeVariation is set, then one detail table per hour, then a truncation note
    /// and a highlighted note.
    /// </summary>
    private static void WriteTravelTimes(BodyWriter writer, CalibrationReport report)
    {
        CalibrationCriteria criteria = report.Criteria;
        TravelTimeContext context = new TravelTimeContext { Report = report };
        List<string> headers = new List<string> { RuntimeGuard.Lookup(1924608386) };
        // Header labels come from the context's HourLabelAt, which is handed the report through
        // the context object.
        headers.AddRange(Enumerable.Range(0, report.Hours.Count).Select(context.HourLabelAt));
        List<IReadOnlyList<TableCell2>> summaryRows = new List<IReadOnlyList<TableCell2>>();
        Tuple<string, List<CalibrationTravelTimeSummary>>[] groups =
        {
            Tuple.Create(RuntimeGuard.Lookup(1924552709), report.ArterialTravelTimeSummary),
            Tuple.Create(RuntimeGuard.Lookup(1924552899), report.FreewayTravelTimeSummary)
        };
        for (int groupIndex = 0; groupIndex < groups.Length; groupIndex++)
        {
            TravelTimeGroup group = new TravelTimeGroup { Group = groups[groupIndex] };
            // A group gets a summary row only when at least one travel-time row belongs to it, as
            // decided by the group's IncludesRow.
            if (!report.TravelTimes.Any(group.IncludesRow)) continue;
            List<TableCell2> row = new List<TableCell2>
            {
                TableCell2.Create(group.Group.Item1 + RuntimeGuard.Lookup(1924536494) + criteria.DescribeTravelTime(group.Group.Item1) + RuntimeGuard.Lookup(1924536465), null, false, false)
            };
            AddTravelTimeSummaryCells(row, group);
            summaryRows.Add(row);
        }
        // In variation mode, the summary rows built above are not written.
        if (criteria.TravelTimeVariation)
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924608499));
        }
        else
        {
            // The minimum-length clause is added only when TravelTimeMinimumMiles is positive, so
            // 0 leaves it out entirely.
            writer.AddParagraph(RuntimeGuard.Lookup(1924608766) + Percent(criteria.TravelTimeShare) + RuntimeGuard.Lookup(1924608596)
                + (criteria.TravelTimeMinimumMiles > 0d
                    ? RuntimeGuard.Lookup(1924530603) + criteria.TravelTimeMinimumMiles.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924608943)
                    : string.Empty)
                + RuntimeGuard.Lookup(1924545334));
            writer.AddTable(RuntimeGuard.Lookup(1924608921), headers, summaryRows, ColumnWidths(3600, report.Hours.Count));
        }
        // Rows passing the filter are listed. When none pass, the first 40 rows of all travel
        // times are shown, and the first header and the caption prefix switch to their other
        // looked-up forms.
        List<CalibrationTravelTimeRow> selected = report.TravelTimes.Where(TravelTimeRowFilter).ToList();
        List<CalibrationTravelTimeRow> shown = selected.Count > 0 ? selected : report.TravelTimes.Take(40).ToList();
        for (int hourIndex = 0; hourIndex < report.Hours.Count; hourIndex++)
        {
            // A new context per hour carries the hour index, so BuildRow fills each row for that
            // hour alone.
            HourRowContext hourRow = new HourRowContext { HourIndex = hourIndex };
            WriteTravelTimeHourTable(writer, report, selected, shown, hourRow, hourIndex);
        }
        // The truncation paragraph appears only in the fallback case, and only when more than 40
        // rows exist, giving shown and total counts.
        if (selected.Count == 0 && report.TravelTimes.Count > shown.Count)
        {
            writer.AddParagraph(string.Concat(
                RuntimeGuard.Lookup(1924608868), shown.Count.ToString(),
                RuntimeGuard.Lookup(1924530603), report.TravelTimes.Count.ToString(),
                RuntimeGuard.Lookup(1924608855)));
        }
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924609168));
    }

    /// <summary>
    /// Writes an introduction, then the bottleneck table when rows exist, then each bottleneck note
    /// as its own paragraph, and finally a highlighted note.
    /// </summary>
    private static void WriteBottlenecks(BodyWriter writer, CalibrationReport report)
    {
        writer.AddParagraph(RuntimeGuard.Lookup(1924609064));
        if (report.Bottlenecks.Count > 0)
        {
            WriteBottleneckTable(writer, report);
        }
        foreach (string note in report.BottleneckNotes)
        {
            writer.AddParagraph(note);
        }
        writer.AddHighlightedParagraph(RuntimeGuard.Lookup(1924609736));
    }

    /// <summary>
    /// Writes the intersections table, with three fixed columns followed by one column per hour.
    /// </summary>
    private static void WriteIntersections(BodyWriter writer, CalibrationReport report)
    {
        IntersectionContext context = new IntersectionContext { Report = report };
        List<string> headers = new List<string> { RuntimeGuard.Lookup(1924540283), RuntimeGuard.Lookup(1924609605), RuntimeGuard.Lookup(1924609974) };
        headers.AddRange(Enumerable.Range(0, report.Hours.Count).Select(context.HourLabelAt));
        // Each hour column gets 4760 / n, but at least 1000. For n = 2 that is 2380, and for n = 5
        // it is 952, raised to 1000.
        int hourWidth = Math.Max(1000, 4760 / Math.Max(1, report.Hours.Count));
        // The name column takes what is left of 7360. Because 700 + 7360 + 1300 = 9360, the widths
        // add up to the full text width; for n = 5 it is 700 + 2360 + 1300 + 5000.
        List<int> widths = new List<int> { 700, 7360 - hourWidth * report.Hours.Count, 1300 };
        widths.AddRange(Enumerable.Repeat(hourWidth, report.Hours.Count));
        writer.AddParagraph(RuntimeGuard.Lookup(1924609956));
        WriteIntersectionTable(writer, report, headers, widths);
    }

    /// <summary>
    /// Writes the sample-size sentence and measures table, then a table of per-run measures with
    /// mean, standard deviation and coefficient of variation rows added when a mean exists.
    /// </summary>
    private static void WriteSampleSize(BodyWriter writer, CalibrationReport report)
    {
        CalibrationSampleSize sample = report.SampleSize;
        string sentence;
        // Without a required run count, the sentence is simply sample.Note.
        if (!sample.RequiredRuns.HasValue)
        {
            sentence = sample.Note;
        }
        else
        {
            string outcome;
            // Met true and Met false each pick a looked-up outcome phrase, and null leaves the
            // phrase empty. The run-count wording switches to its singular form only when exactly
            // one run was performed.
            if (sample.Met.GetValueOrDefault())
                outcome = RuntimeGuard.Lookup(1924610263);
            else
                outcome = sample.Met == false ? RuntimeGuard.Lookup(1924610288) : string.Empty;
            // The looked-up format receives seven arguments, positions 0 to 6, in the order given
            // here, so the format's placeholders must match this order.
            sentence = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924609807),
                sample.RequiredRuns.Value,
                Percent(sample.Tolerance),
                Percent(sample.Confidence),
                sample.MinimumRuns,
                sample.RunsPerformed,
                sample.RunsPerformed == 1 ? RuntimeGuard.Lookup(1924610190) : RuntimeGuard.Lookup(1924610181),
                outcome);
        }
        writer.AddParagraph(sentence);
        if (sample.Measures.Count > 0)
        {
            WriteSampleMeasureTable(writer, sample);
        }
        CalibrationConsistency consistency = report.Consistency;
        // With no per-run measures the run table is skipped, even when a sample-size sentence was
        // written.
        if (consistency.Runs.Count == 0)
            return;
        // Each run is paired with a flag. Of the added summary rows, only the
        // coefficient-of-variation row gets true, and the flag is handed with the row to
        // MeasureTupleRowSelector.
        List<Tuple<CalibrationRunMeasures, bool>> runs = consistency.Runs.Select(RunMeasureTupleSelector).ToList();
        if (consistency.Mean != null)
        {
            runs.Add(Tuple.Create(consistency.Mean, false));
            runs.Add(Tuple.Create(consistency.StandardDeviation, false));
            runs.Add(Tuple.Create(consistency.CoefficientOfVariation, true));
        }
        WriteRunMeasureTable(writer, runs);
    }

    /// <summary>
    /// Sorts criteria into a passed list and a failed list and writes a sentence for each non-empty
    /// list. A criterion that neither passes nor has any hour picked by IncludesHour appears in
    /// neither.
    /// </summary>
    private static void WriteConclusions(BodyWriter writer, CalibrationReport report)
    {
        SampleContext sampleContext = new SampleContext { Report = report };
        List<string> passedItems = new List<string>();
        List<string> failedItems = new List<string>();
        foreach (CalibrationCriterionResult result in report.Summary)
        {
            // A fresh context per criterion lets IncludesHour judge hour indexes against this
            // criterion's values.
            CriterionContext context = new CriterionContext { CriterionRow = result };
            List<int> hours = Enumerable.Range(0, result.Values.Count).Where(context.IncludesHour).ToList();
            // A criterion passes only when all its values satisfy the all-predicate and at least
            // one satisfies the any-predicate. This means an empty Values list never passes.
            if (result.Values.All(CriterionValueAllPredicate) && result.Values.Any(CriterionValueAnyPredicate))
            {
                passedItems.Add(LowerFirst(result.Item));
            }
            else if (hours.Count > 0)
            {
                string hourText;
                // Failing hours are named only when the values line up one per hour and the report
                // has more than one hour. Otherwise the item is listed without hours.
                if (result.Values.Count != report.Hours.Count || report.Hours.Count <= 1)
                    hourText = string.Empty;
                else
                    hourText = RuntimeGuard.Lookup(1924536494) + string.Join(RuntimeGuard.Lookup(1924542309), hours.Select(sampleContext.HourLabelAt)) + RuntimeGuard.Lookup(1924536465);
                failedItems.Add(LowerFirst(result.Item) + hourText);
            }
        }
        if (passedItems.Count > 0)
        {
            // The closing looked-up text differs when the report covers more than one hour.
            writer.AddParagraph(RuntimeGuard.Lookup(1924610527) + JoinWithAnd(passedItems) + (report.Hours.Count > 1 ? RuntimeGuard.Lookup(1924610343) : RuntimeGuard.Lookup(1924545334)));
        }
        if (failedItems.Count > 0)
        {
            writer.AddParagraph(RuntimeGuard.Lookup(1924610308) + JoinWithAnd(failedItems) + RuntimeGuard.Lookup(1924545334));
        }
    }

    /// <summary>
    /// Uses the file name of the network path, and a looked-up fallback when the path is null
    /// (GetFileName then returns null) or ends in a separator (giving an empty name).
    /// </summary>
    private static string NetworkName(CalibrationReport report)
    {
        string name = System.IO.Path.GetFileName(report.NetworkPath);
        return name != null && name.Length > 0 ? name : RuntimeGuard.Lookup(1924609732);
    }

    /// <summary>
    /// Prefers a non-blank entry of HourLabels at index. Otherwise it writes the hour's start
    /// second and the start plus 3600 around looked-up text; for example, 25200 becomes 25200 and
    /// 28800. HourLabels may be shorter than Hours.
    /// </summary>
    private static string HourLabel(CalibrationReport report, int index)
    {
        return report.HourLabels.Count > index && !string.IsNullOrWhiteSpace(report.HourLabels[index])
            ? report.HourLabels[index]
            : report.Hours[index].ToString() + RuntimeGuard.Lookup(1924544803) + (report.Hours[index] + 3600).ToString() + RuntimeGuard.Lookup(1924544811);
    }

    private static int PeakHourIndex(CalibrationReport report)
    {
        // OrderByDescending is a stable sort, so on tied totals the earliest hour index is chosen.
        return report.Totals.Count == 0
            ? -1
            : Enumerable.Range(0, report.Totals.Count).OrderByDescending(index => report.Totals[index].TotalCount).First();
    }

    /// <summary>
    /// Lowers only the first letter, and only when the second letter is not uppercase, so a leading
    /// acronym keeps its case. Text of zero or one character is returned unchanged.
    /// </summary>
    private static string LowerFirst(string text)
    {
        return text.Length > 1 && char.IsUpper(text[0]) && !char.IsUpper(text[1])
            ? string.Concat(char.ToLowerInvariant(text[0]).ToString(), text.Substring(1))
            : text;
    }

    /// <summary>
    /// Takes a fraction and scales it by 100 before formatting; for example, 0.85 becomes 85, then
    /// the looked-up suffix is added.
    /// </summary>
    private static string Percent(double value)
    {
        return (value * 100d).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617);
    }

    /// <summary>
    /// Adds the looked-up suffix for every count other than 1, so 0 also gets it.
    /// </summary>
    private static string Plural(int count, string noun)
    {
        return count.ToString() + RuntimeGuard.Lookup(1924540373) + noun + (count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211));
    }

    /// <summary>
    /// One item is returned as is. Otherwise all but the last are joined by the list separator, and
    /// a looked-up connector goes before the last item. Callers pass only non-empty lists.
    /// </summary>
    private static string JoinWithAnd(List<string> items)
    {
        return items.Count == 1
            ? items[0]
            : string.Join(RuntimeGuard.Lookup(1924542309), items.Take(items.Count - 1)) + RuntimeGuard.Lookup(1924559995) + items[items.Count - 1];
    }

    /// <summary>
    /// Splits what is left after firstWidth evenly over columnCount columns, and gives the first
    /// column the integer remainder. For 3600 and 7 hours, each hour column is 822 and the first is
    /// 9360 − 5754 = 3606.
    /// </summary>
    private static int[] ColumnWidths(int firstWidth, int columnCount)
    {
        int width = (9360 - firstWidth) / Math.Max(1, columnCount);
        return new[] { 9360 - width * columnCount }.Concat(Enumerable.Repeat(width, columnCount)).ToArray();
    }

    /// <summary>
    /// Builds a centred footer with a PAGE field. Begin, code, separate, cached result and end runs
    /// are the complex-field sequence Word expects, and "1" is only the result shown until Word
    /// updates the field.
    /// </summary>
    private static Footer CreateFooter()
    {
        return new Footer(
            new Paragraph(
                new ParagraphProperties(new ParagraphStyleId { Val = "Footer" }, new Justification { Val = DocJustification.Center }),
                new Run(new FieldChar { FieldCharType = DocFieldChar.Begin }),
                new Run(new FieldCode("PAGE") { Space = SpaceProcessingModeValues.Preserve }),
                new Run(new FieldChar { FieldCharType = DocFieldChar.Separate }),
                new Run(new Text("1")),
                new Run(new FieldChar { FieldCharType = DocFieldChar.End })));
    }

    /// <summary>
    /// A null value gives the looked-up placeholder. With useFixedFormat, a looked-up format is
    /// used and the format argument is ignored.
    /// </summary>
    internal static string FormatOptionalNumber(double? value, string format, bool useFixedFormat)
    {
        return !value.HasValue
            ? RuntimeGuard.Lookup(1924544803)
            : useFixedFormat
                ? value.Value.ToString(RuntimeGuard.Lookup(1924584618), CultureInfo.InvariantCulture)
                : value.Value.ToString(format, CultureInfo.InvariantCulture);
    }

    private static GridColumn GridColumnSelector(int width)
    {
        return new GridColumn { Width = width.ToString(CultureInfo.InvariantCulture) };
    }

    private static long MovementIdSelector(CalibrationCountRow row)
    {
        return row.Id;
    }

    private static IReadOnlyList<TableCell2> VolumeTupleRowSelector(Tuple<string, double> item)
    {
        return new[] { TableCell2.Create(item.Item1, null, false, false), TableCell2.FromNumber(item.Item2) };
    }

    private static IReadOnlyList<TableCell2> CriterionRowSelector(CalibrationCriterionResult result)
    {
        return new[]
        {
            TableCell2.Create(result.Item, null, false, false),
            TableCell2.Create(result.Criterion, null, false, false),
            TableCell2.Create(result.Source, null, false, false)
        };
    }

    private static string GroupKeySelector(Tuple<string, string> setting)
    {
        return setting.Item1;
    }

    private static IReadOnlyList<TableCell2> GroupRowSelector(IGrouping<string, Tuple<string, string>> group)
    {
        return new[]
        {
            TableCell2.Create(group.Key, null, false, false),
            TableCell2.FromNumber(group.Count()),
            TableCell2.Create(string.Join(RuntimeGuard.Lookup(1924542309), group.Select(setting => setting.Item2)), null, false, false)
        };
    }

    private static bool VariationPathFilter(CalibrationVariationPath path)
    {
        return path.Check == null;
    }

    private static bool VariationPathHasRunPredicate(CalibrationVariationPath path)
    {
        return path.RunsNeeded.HasValue;
    }

    private static bool VariationRunFilter(CalibrationVariationRun run)
    {
        return run.AllMet;
    }

    private static bool TravelTimeRowFilter(CalibrationTravelTimeRow row)
    {
        return row.Kind == RuntimeGuard.Lookup(1924584689);
    }

    private static Tuple<CalibrationRunMeasures, bool> RunMeasureTupleSelector(CalibrationRunMeasures run)
    {
        return Tuple.Create(run, false);
    }

    private static bool CriterionValueAllPredicate(CalibrationCriterionValue value)
    {
        return value.Met != false;
    }

    private static bool CriterionValueAnyPredicate(CalibrationCriterionValue value)
    {
        return value.Met == true;
    }

    private sealed partial class TravelTimeGroup
    {
        internal bool IncludesRow(CalibrationTravelTimeRow row)
        {
            return row.Facility == Group.Item1;
        }
    }

    private sealed partial class IntersectionContext
    {
        internal string HourLabelAt(int index)
        {
            return HourLabel(Report, index);
        }
    }

    private sealed partial class CriterionContext
    {
        internal bool IncludesHour(int index)
        {
            return CriterionRow.Values[index].Met == false;
        }
    }

    private sealed partial class SampleContext
    {
        internal string HourLabelAt(int index)
        {
            return HourLabel(Report, index);
        }
    }

    private sealed partial class TravelTimeContext
    {
        internal string HourLabelAt(int index)
        {
            return HourLabel(Report, index);
        }
    }

    private sealed partial class TravelTimeGroup
    {
        /// <summary>
        /// Holds one group's name and summary list, so that IncludesRow can test travel-time rows
        /// against it.
        /// </summary>
        public Tuple<string, List<CalibrationTravelTimeSummary>> Group;
    }

    private sealed partial class HourRowContext
    {
        /// <summary>
        /// WriteTravelTimes sets this before passing BuildRow as the row selector for that hour's
        /// table.
        /// </summary>
        public int HourIndex;
    }

    private sealed partial class IntersectionContext
    {
        /// <summary>
        /// The report whose hour labels HourLabelAt is used to read when building the intersection
        /// headers.
        /// </summary>
        public CalibrationReport Report;
    }

    private sealed partial class CriterionContext
    {
        /// <summary>
        /// The criterion whose values IncludesHour tests, one context per criterion in
        /// WriteConclusions.
        /// </summary>
        public CalibrationCriterionResult CriterionRow;
    }

    private sealed partial class SampleContext
    {
        /// <summary>
        /// The report whose hour labels HourLabelAt supplies for failed-criterion hour lists.
        /// </summary>
        public CalibrationReport Report;
    }

    private sealed partial class TravelTimeContext
    {
        /// <summary>
        /// The report whose hour labels HourLabelAt supplies for the travel-time headers.
        /// </summary>
        public CalibrationReport Report;
    }

    /// <summary>
    /// Describes one table cell before it becomes OpenXML: text, optional fill, bold, and
    /// alignment. Right alignment wins over centring when both are set.
    /// </summary>
    private sealed class TableCell2
    {
        internal string Text = string.Empty;
        /// <summary>
        /// A null fill means the cell gets no shading element.
        /// </summary>
        internal string Fill;
        internal bool Bold;
        internal bool RightAligned;
        internal bool CenterAligned;

        internal static TableCell2 Create(string text, string fill, bool bold, bool rightAligned)
        {
            // A null text is stored as empty, so CreateCell always has text to write.
            return new TableCell2 { Text = text ?? string.Empty, Fill = fill, Bold = bold, RightAligned = rightAligned };
        }

        internal static TableCell2 FromNumber(double value)
        {
            // Numbers are right-aligned and formatted with one looked-up pattern using invariant
            // culture, so the output does not depend on the machine's locale.
            return Create(value.ToString(RuntimeGuard.Lookup(1924548024), CultureInfo.InvariantCulture), null, false, true);
        }

        /// <summary>
        /// Maps a three-state result onto text, fill and bold. True and false each get their own
        /// looked-up text and fill, and only false is bold. Null gets the same placeholder used for
        /// missing numbers, with no fill.
        /// </summary>
        internal static TableCell2 FromFlag(bool? value)
        {
            TableCell2 cell = new TableCell2();
            if (value.GetValueOrDefault())
                cell.Text = RuntimeGuard.Lookup(1924536570);
            else
                cell.Text = value == false ? RuntimeGuard.Lookup(1924536563) : RuntimeGuard.Lookup(1924544803);
            if (value.GetValueOrDefault())
                cell.Fill = RuntimeGuard.Lookup(1924584578);
            else
                cell.Fill = value == false ? RuntimeGuard.Lookup(1924584607) : null;
            cell.Bold = value == false;
            cell.CenterAligned = true;
            return cell;
        }
    }

    private sealed partial class BodyWriter
    {
        private readonly Body body;
        /// <summary>
        /// Counts tables written so far, so captions are numbered 1, 2, 3 in document order.
        /// </summary>
        private int tableCount;

        internal BodyWriter(Body body)
        {
            this.body = body;
        }

        internal void AddStyledParagraph(string text, string styleId)
        {
            body.AppendChild(new Paragraph(
                new ParagraphProperties(new ParagraphStyleId { Val = styleId }),
                CreateRun(text, null)));
        }

        /// <summary>
        /// The paragraph style id is a looked-up prefix followed by the level. Levels 1 and 2 are
        /// the only ones used in this file.
        /// </summary>
        internal void AddNumberedHeading(int level, string text)
        {
            AddStyledParagraph(text, RuntimeGuard.Lookup(1924584484) + level.ToString());
        }

        internal void AddParagraph(string text)
        {
            body.AppendChild(new Paragraph(CreateRun(text, null)));
        }

        internal void AddHighlightedParagraph(string text)
        {
            // The text is wrapped in looked-up opening and closing markers and highlighted yellow.
            body.AppendChild(new Paragraph(CreateRun(
                string.Concat(RuntimeGuard.Lookup(1924572644), text, RuntimeGuard.Lookup(1924562061)),
                new RunProperties(new Highlight { Val = HighlightColorValues.Yellow }))));
        }

        internal void AddNoteParagraph(string text)
        {
            body.AppendChild(new Paragraph(CreateRun(
                text,
                new RunProperties(new Italic(), new Color { Val = RuntimeGuard.Lookup(1924584490) }))));
        }

        internal void AddPageBreak()
        {
            body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
        }

        /// <summary>
        /// Writes a numbered caption paragraph, then a bordered table with a repeating header row,
        /// then an empty paragraph. The counter is increased first, so the first table is captioned
        /// 1.
        /// </summary>
        internal void AddTable(string caption, IReadOnlyList<string> headers, IReadOnlyList<IReadOnlyList<TableCell2>> rows, int[] widths)
        {
            tableCount++;
            body.AppendChild(new Paragraph(
                new ParagraphProperties(new ParagraphStyleId { Val = RuntimeGuard.Lookup(1924584473) }),
                CreateRun(string.Concat(RuntimeGuard.Lookup(1924584463), tableCount.ToString(CultureInfo.InvariantCulture), RuntimeGuard.Lookup(1924584562), caption), null)));

            string borderColor = RuntimeGuard.Lookup(1924584549);
            Table table = new Table();
            table.AppendChild(new TableProperties(
                new TableWidth { Width = widths.Sum().ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa },
                new TableBorders(
                    new TopBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor },
                    new LeftBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor },
                    new BottomBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor },
                    new RightBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor },
                    new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor },
                    new InsideVerticalBorder { Val = BorderValues.Single, Size = 4U, Color = borderColor }),
                new TableLayout { Type = TableLayoutValues.Fixed },
                new TableCellMarginDefault(
                    new TopMargin { Width = RuntimeGuard.Lookup(1924584552), Type = TableWidthUnitValues.Dxa },
                    new TableCellLeftMargin { Width = 70, Type = TableWidthValues.Dxa },
                    new BottomMargin { Width = RuntimeGuard.Lookup(1924584552), Type = TableWidthUnitValues.Dxa },
                    new TableCellRightMargin { Width = 70, Type = TableWidthValues.Dxa })));
            // The grid defines one column per width entry, and every row below follows it.
            table.AppendChild(new TableGrid(widths.Select(GridColumnSelector)));

            // TableHeader repeats this row at the top of each page the table spans, and CantSplit
            // keeps each row on a single page.
            TableRow headerRow = new TableRow(new TableRowProperties(new TableHeader(), new CantSplit()));
            for (int column = 0; column < headers.Count; column++)
            {
                TableCell2 headerCell = new TableCell2 { Text = headers[column], Fill = RuntimeGuard.Lookup(1924584531), Bold = true };
                // Columns beyond the widths array reuse its last width rather than failing.
                headerRow.AppendChild(CreateCell(headerCell, widths[Math.Min(column, widths.Length - 1)]));
            }
            table.AppendChild(headerRow);

            foreach (IReadOnlyList<TableCell2> cells in rows)
            {
                TableRow row = new TableRow(new TableRowProperties(new CantSplit()));
                // The loop runs over the header count. Short rows are padded with empty cells, and
                // cells beyond the header count are dropped.
                for (int column = 0; column < headers.Count; column++)
                {
                    TableCell2 cell = column >= cells.Count ? TableCell2.Create(string.Empty, null, false, false) : cells[column];
                    row.AppendChild(CreateCell(cell, widths[Math.Min(column, widths.Length - 1)]));
                }
                table.AppendChild(row);
            }
            body.AppendChild(table);
            // The empty paragraph keeps the next caption or table from sitting directly against
            // this one.
            body.AppendChild(new Paragraph());
        }

        /// <summary>
        /// Builds the OpenXML cell with a fixed width, optional shading, vertical centring and a
        /// looked-up paragraph style. Right justification wins over centring when both flags are
        /// set.
        /// </summary>
        private static TableCell CreateCell(TableCell2 cell, int width)
        {
            TableCellProperties properties = new TableCellProperties(
                new TableCellWidth { Width = width.ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa });
            if (cell.Fill != null)
            {
                // Clear shading with a looked-up pattern colour fills the cell with cell.Fill.
                properties.AppendChild(new Shading { Val = ShadingPatternValues.Clear, Color = RuntimeGuard.Lookup(1924584518), Fill = cell.Fill });
            }
            properties.AppendChild(new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center });
            ParagraphProperties paragraphProperties = new ParagraphProperties(new ParagraphStyleId { Val = RuntimeGuard.Lookup(1924584523) });
            if (cell.RightAligned || cell.CenterAligned)
            {
                paragraphProperties.AppendChild(new Justification { Val = cell.RightAligned ? JustificationValues.Right : JustificationValues.Center });
            }
            return new TableCell(
                properties,
                new Paragraph(paragraphProperties, CreateRun(cell.Text, cell.Bold ? new RunProperties(new Bold()) : null)));
        }

        private static Run CreateRun(string text, RunProperties properties)
        {
            Run run = new Run();
            // Run properties are appended before the text because they must be the run's first
            // child.
            if (properties != null)
            {
                run.AppendChild(properties);
            }
            // Preserving spaces keeps leading and trailing spaces in the text. The concatenated
            // fragments throughout this file rely on these spaces to separate words.
            run.AppendChild(new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }
    }
}
