/*
 * Fills a calibration report from a network data set. It adds general notes first, then for each
 * corridor its messages, per-bottleneck notes and rows, and per-item rows, and finally one summary
 * criterion. Bottleneck rows pass through ApplyBehavior, which copies road ids and headway values
 * onto them. BuildNetworkEdit later turns such a row and a chosen headway into an edit over those
 * road ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper.Api;
using VHelper.Calibration;

internal static class CalibrationReportWriter {

    internal static void FillReport(CalibrationReport report, NetworkDataSet data) {
        report.BottleneckNotes.AddRange(data.GetNames());
        // Messages get a corridor prefix only when there is more than one corridor.
        bool hasMultipleCorridors = data.GetLinks().Count > 1;
        foreach (RecordBatch corridor in data.GetLinks()) {
            // A corridor without a tag is named from looked-up text plus its index.
            string corridorName = corridor.Tag ?? RuntimeGuard.Lookup(1924554371) + corridor.Index;
            report.BottleneckNotes.AddRange(corridor.Messages.Select(x => hasMultipleCorridors ? corridorName + RuntimeGuard.Lookup(1924562068) + x : x));
            foreach (LinkRecord bottleneck in corridor.Records) {
                string label = bottleneck.Name + RuntimeGuard.Lookup(1924536494) + bottleneck.Segments() + RuntimeGuard.Lookup(1924589927);
                foreach (string tag in bottleneck.Tags()) {
                    report.BottleneckNotes.Add(label + RuntimeGuard.Lookup(1924562068) + tag);
                }
                List<string> notes = bottleneck.Conflicts().Select(x => x.Notes).Distinct().ToList();
                // The measures collapse into one row only when there is at least one measure, none
                // has passed or failed, and all share exactly one non-empty note. For example,
                // three undecided measures with the same note give one row, while a single passed
                // measure sends every measure to its own row below.
                if (bottleneck.Conflicts().Count > 0 && bottleneck.Conflicts().All(x => x.Owner != PassFailState.Pass && x.Owner != PassFailState.Fail) && notes.Count == 1 && !string.IsNullOrEmpty(notes[0])) {
                    // Reading FourthIndex().Value requires FourthIndex to have a value whenever
                    // ThirdIndex does.
                    report.Bottlenecks.Add(ApplyBehavior(bottleneck, new CalibrationBottleneckRow { Corridor = corridorName, Bottleneck = label, Link = bottleneck.Ticks(), Measure = RuntimeGuard.Lookup(1924582216), Field = bottleneck.ThirdIndex() == null ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924582586) + ClockTimeHelper.FormatMinutesAsClock(bottleneck.ThirdIndex().Value) + RuntimeGuard.Lookup(1924554000) + ClockTimeHelper.FormatMinutesAsClock(bottleneck.FourthIndex().Value), Vissim = bottleneck.Quota() == null ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924582569) + ClockTimeHelper.FormatMinutesAsClock(bottleneck.Quota().Value), Note = notes[0], MapLinks = { bottleneck.Ticks() } }));
                } else {
                    foreach (ObjectMetadata measure in bottleneck.Conflicts()) {
                        // Met maps Pass to true, Fail to false and any other state to null.
                        report.Bottlenecks.Add(ApplyBehavior(bottleneck, new CalibrationBottleneckRow { Corridor = corridorName, Bottleneck = label, Link = bottleneck.Ticks(), Measure = measure.Name, Field = measure.Description ?? string.Empty, Vissim = measure.Category ?? string.Empty, Difference = measure.Kind ?? string.Empty, Tolerance = measure.Source ?? string.Empty, Met = measure.Owner == PassFailState.Pass ? true : measure.Owner == PassFailState.Fail ? false : null, Note = measure.Notes ?? string.Empty, MapLinks = { bottleneck.Ticks() } }));
                    }
                }
            }
            // Item rows skip ApplyBehavior, so their Roads and headway fields stay at the row's
            // defaults.
            foreach (Measurements uniform in corridor.Items) {
                report.Bottlenecks.Add(new CalibrationBottleneckRow { Corridor = corridorName, Bottleneck = uniform.Name, Link = uniform.GetVolume(), Measure = RuntimeGuard.Lookup(1924582555), Field = RuntimeGuard.Lookup(1924588731), Vissim = uniform.GetLanes() + RuntimeGuard.Lookup(1924582648) + ClockTimeHelper.FormatMinutesAsClock(uniform.GetPhases()) + RuntimeGuard.Lookup(1924582635) + uniform.GetWeight().ToString(RuntimeGuard.Lookup(1924566194), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924580229), Note = RuntimeGuard.Lookup(1924582616), MapLinks = { uniform.GetVolume() } });
            }
        }
        int quantities = data.SumEntryQuantities();
        int capacities = data.SumEntryCapacities();
        int entryCount = data.FlattenEntries().Count();
        // The summary is left untouched when there are neither entries nor bottleneck rows.
        if (entryCount == 0 && report.Bottlenecks.Count == 0) return;
        RenderSettings2 settings = data.GetSettings() ?? RenderSettings2.Create();
        // Met is null when quantities plus capacities is zero, and otherwise true only when
        // capacities is zero: 5 and 0 give true, 5 and 2 give false. The entry count gets a plural
        // suffix unless it is exactly one.
        CalibrationCriterionResult criterion = new CalibrationCriterionResult { Item = RuntimeGuard.Lookup(1924582484), Criterion = RuntimeGuard.Lookup(1924582838) + FormatPercent(settings.GetSnapTolerance()) + RuntimeGuard.Lookup(1924582813) + FormatPercent(settings.GetMatchTolerance()) + RuntimeGuard.Lookup(1924582909) + settings.GetSearchRadius().ToString(RuntimeGuard.Lookup(1924554142), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924582881) + settings.GetMaxAngle() + RuntimeGuard.Lookup(1924582857) + settings.GetWeight().ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924580229), Source = RuntimeGuard.Lookup(1924582699), Values = new List<CalibrationCriterionValue> { new CalibrationCriterionValue { Value = quantities + RuntimeGuard.Lookup(1924530603) + (quantities + capacities) + RuntimeGuard.Lookup(1924582768) + entryCount + RuntimeGuard.Lookup(1924589488) + (entryCount == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)), Met = quantities + capacities == 0 ? null : capacities == 0 } } };
        // The criterion is inserted before the first summary item with the same Item text, or
        // appended if there is none. That item is not removed, so repeated calls add another
        // criterion each time.
        int index = report.Summary.FindIndex(x => x.Item == RuntimeGuard.Lookup(1924582484));
        report.Summary.Insert(index < 0 ? report.Summary.Count : index, criterion);
    }

    /// <summary>
    /// Returns the same row it was given so the call can sit inside the Add.
    /// </summary>
    private static CalibrationBottleneckRow ApplyBehavior(LinkRecord bottleneck, CalibrationBottleneckRow row) {
        row.Roads = bottleneck.Stamps().ToList();
        row.Behavior = bottleneck.Title() ?? string.Empty;
        row.Cc1Seconds = bottleneck.Minimum();
        row.ProposedCc1Seconds = bottleneck.Maximum();
        return row;
    }

    /// <summary>
    /// Duplicate road ids are dropped and the headway is rounded to two decimals, so 1.456 becomes
    /// 1.46. The name keeps the label text before the first separator, which is the same separator
    /// FillReport puts after the bottleneck name.
    /// </summary>
    internal static NetworkEdit BuildNetworkEdit(CalibrationBottleneckRow row, double cc1Seconds) {
        return new NetworkEdit { Op = RuntimeGuard.Lookup(1924530223), Ids = row.Roads.Distinct().ToList(), Cc1Seconds = Math.Round(cc1Seconds, 2), Name = RuntimeGuard.Lookup(1924582754) + (row.Bottleneck ?? string.Empty).Split(new[] { RuntimeGuard.Lookup(1924536494) }, StringSplitOptions.None)[0] };
    }

    /// <summary>
    /// Scales a fraction to a percentage, so 0.15 becomes 15 before formatting.
    /// </summary>
    private static string FormatPercent(double value) => (value * 100).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617);
}
