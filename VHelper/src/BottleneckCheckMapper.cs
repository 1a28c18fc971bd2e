/*
 * Copies a NetworkDataSet into a BottleneckCheckResult in three passes: header values (clock
 * start, tolerances, warnings), then one corridor per link batch holding its mapped bottlenecks
 * and extra queues, then summary totals. MapItem converts each LinkRecord, the Describe methods
 * turn enum values into display strings, and the Round overloads trim values to two decimals. The
 * result's lists are appended to, never cleared, so filling the same result twice adds every
 * corridor and warning twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;
using VHelper.Api;

internal static partial class BottleneckCheckMapper
{
    internal static void FillResult(NetworkDataSet data, BottleneckCheckResult result)
    {
        // A null settings object falls back to RenderSettings2.Create(), so the tolerance block
        // below is always filled.
        RenderSettings2 settings = data.GetSettings() ?? RenderSettings2.Create();
        // ClockAtZero stays null when the data set has no limit; otherwise the minute count is
        // formatted as a clock time.
        result.ClockAtZero = data.GetLimit().HasValue ? ClockTimeHelper.FormatMinutesAsClock(data.GetLimit().Value) : null;
        // The two ratio settings become percentages rounded to two decimals, e.g. 0.1234 becomes
        // 12.34; the other three values are copied unrounded.
        result.Tolerances = new BottleneckCheckTolerances
        {
            DischargePercent = Round(settings.GetSnapTolerance() * 100d),
            StoredPercent = Round(settings.GetMatchTolerance() * 100d),
            StoredFloorVehicles = settings.GetSearchRadius(),
            TimingMinutes = settings.GetMaxAngle(),
            ReachMiles = settings.GetWeight()
        };
        result.Warnings.AddRange(data.GetNames());

        // Each batch becomes one corridor whose start and end offsets are reported as path-segment
        // and result-segment counts.
        foreach (RecordBatch batch in data.GetLinks())
        {
            BottleneckCheckCorridor corridor = new BottleneckCheckCorridor
            {
                Id = batch.Index,
                Name = batch.Tag,
                PathSegments = batch.StartOffset,
                SegmentsWithResults = batch.EndOffset,
                Notes = batch.Messages.ToList()
            };
            corridor.Bottlenecks.AddRange(batch.Records.Select(MapItem));
            corridor.ExtraQueues.AddRange(batch.Items.Select(item => ExtraQueueMap(item)));
            result.Corridors.Add(corridor);
        }

        // Entries are flattened once into a list so that Count and the per-item sum read the same
        // sequence; ExtraQueues calls GetLinks a second time.
        List<LinkRecord> items = data.FlattenEntries().ToList();
        result.Summary = new BottleneckCheckSummary
        {
            Bottlenecks = items.Count,
            Within = data.SumEntryQuantities(),
            Outside = data.SumEntryCapacities(),
            NotChecked = items.Sum(item => BottleneckCount(item)),
            ExtraQueues = data.GetLinks().Sum(batch => ExtraQueueCount(batch))
        };
    }

    private static BottleneckCheckItem MapItem(LinkRecord record)
    {
        BottleneckCheckItem item = new BottleneckCheckItem
        {
            Link = record.Ticks(),
            Name = record.Name,
            Lanes = record.Segments(),
            FieldRatePerLane = Round(record.Offset()),
            FieldRateSource = DescribeDischargeSource(record.Discharge()),
            FieldRateFrom = record.Label(),
            FieldRateConfidence = record.Profile().ToString().ToLowerInvariant(),
            SimulatedRatePerLane = Round(record.DensityPerLane()),
            Roads = record.Stamps().ToList(),
            Behavior = record.Title(),
            Cc1Seconds = Round(record.Minimum()),
            ProposedCc1Seconds = record.Maximum(),
            Within = record.CountPrimaryConflicts(),
            Outside = record.CountSecondaryConflicts(),
            Notes = record.Tags().ToList()
        };

        // Skips null keys and keeps the first value seen for a repeated key, so Dictionary.Add
        // never throws on duplicates here.
        foreach (KeyValuePair<string, double> estimate in record.Weights())
        {
            if (estimate.Key != null && !item.FieldEstimates.ContainsKey(estimate.Key))
            {
                item.FieldEstimates.Add(estimate.Key, Round(estimate.Value));
            }
        }

        item.Criteria.AddRange(record.Conflicts().Select(measure => MeasureMap(measure)));
        item.Intervals.AddRange(record.Records().Select(row => IntervalMap(row)));
        return item;
    }

    /// <summary>
    /// One measure row: field, simulated, difference and tolerance texts as the analysis wrote them.
    /// </summary>
    private static BottleneckCheckMeasure MeasureMap(ObjectMetadata measure)
    {
        return new BottleneckCheckMeasure
        {
            Name = measure.Name,
            Status = DescribeMode(measure.Owner),
            Field = measure.Description ?? string.Empty,
            Simulated = measure.Category ?? string.Empty,
            Difference = measure.Kind ?? string.Empty,
            Tolerance = measure.Source ?? string.Empty,
            Note = measure.Notes ?? string.Empty
        };
    }

    /// <summary>
    /// One interval row: its minutes as clock times, the field queue (set only where a field queue
    /// overlaps the interval) and the simulated queue, stored vehicles, reach and the bottleneck
    /// link's flow.
    /// </summary>
    private static BottleneckCheckIntervalRow IntervalMap(ConnectorRecord row)
    {
        return new BottleneckCheckIntervalRow
        {
            Start = ClockTimeHelper.FormatMinutesAsClock(row.GetRowIndex()),
            End = ClockTimeHelper.FormatMinutesAsClock(row.GetColumnIndex()),
            FieldQueued = row.GetIsEnabled(),
            FieldStored = Round(row.GetMinSpeed()),
            FieldReachMiles = Round(row.GetMinDistance()),
            SimulatedQueued = row.GetIsHidden(),
            SimulatedStored = Round(row.GetMaxSpeed()),
            SimulatedReachMiles = Round(row.GetMaxDistance()),
            SimulatedFlow = Round(row.GetSpacingRatio())
        };
    }

    /// <summary>
    /// A queue away from every known bottleneck: its head link, minutes queued, first and last
    /// minute and longest reach.
    /// </summary>
    private static BottleneckCheckExtraQueue ExtraQueueMap(Measurements queue)
    {
        return new BottleneckCheckExtraQueue
        {
            HeadLink = queue.GetVolume(),
            Name = queue.Name,
            Minutes = queue.GetLanes(),
            First = ClockTimeHelper.FormatMinutesAsClock(queue.GetPhases()),
            Last = ClockTimeHelper.FormatMinutesAsClock(queue.GetCycles()),
            LongestReachMiles = Round(queue.GetWeight())
        };
    }

    /// <summary>
    /// The measures of a bottleneck that neither passed nor failed.
    /// </summary>
    private static int BottleneckCount(LinkRecord record)
    {
        return record.Conflicts().Count(measure => measure.Owner != PassFailState.Pass && measure.Owner != PassFailState.Fail);
    }

    private static int ExtraQueueCount(RecordBatch batch)
    {
        return batch.Items.Count;
    }

    /// <summary>
    /// Anything other than Pass or Fail, including an undefined cast value, gets the default
    /// string.
    /// </summary>
    internal static string DescribeMode(PassFailState mode)
    {
        switch (mode)
        {
            case PassFailState.Pass:
                return RuntimeGuard.Lookup(1924544699);
            case PassFailState.Fail:
                return RuntimeGuard.Lookup(1924544693);
            default:
                return RuntimeGuard.Lookup(1924544347);
        }
    }

    /// <summary>
    /// Unlisted or undefined source values fall through to the default string instead of throwing.
    /// </summary>
    internal static string DescribeDischargeSource(BottleneckDischargeSource source)
    {
        switch (source)
        {
            case BottleneckDischargeSource.Measured:
                return RuntimeGuard.Lookup(1924544686);
            case BottleneckDischargeSource.Entered:
                return RuntimeGuard.Lookup(1924544671);
            case BottleneckDischargeSource.Carried:
                return RuntimeGuard.Lookup(1924544653);
            case BottleneckDischargeSource.InrixSpeeds:
                return RuntimeGuard.Lookup(1924544755);
            case BottleneckDischargeSource.Default:
                return RuntimeGuard.Lookup(1924544748);
            default:
                return RuntimeGuard.Lookup(1924544722);
        }
    }

    /// <summary>
    /// Two decimal places using Math.Round's default midpoint rule, which rounds halves to even.
    /// </summary>
    private static double Round(double value)
    {
        return Math.Round(value, 2);
    }

    /// <summary>
    /// A missing value stays null instead of becoming zero.
    /// </summary>
    private static double? Round(double? value)
    {
        if (!value.HasValue)
        {
            return null;
        }
        return Math.Round(value.Value, 2);
    }
}
