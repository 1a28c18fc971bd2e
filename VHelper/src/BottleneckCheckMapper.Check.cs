/*
 * The check behind ResultsApi.CheckBottlenecks. It opens the network with its project read-only,
 * reads the link evaluation results averaged over the runs and measures them at the bottlenecks
 * saved on each freeway corridor's general purpose path (the Bottlenecks editor: the link, its
 * field discharge rate and source, the start times INRIX shows it active and its INRIX reach).
 * Every evaluation interval gets the run's queue at the bottleneck: the path links slower than the
 * queue model's slow speed, walked upstream from the bottleneck; its vehicles stored above free
 * flow (the queue model's k(v) on each lane segment, as QueueAnalyzer.SumWeightedLength weighs
 * them); its reach; and the bottleneck's discharge per lane. Five criteria then compare the run
 * with the field within the RenderSettings2 tolerances, and queues the run has away from every
 * saved bottleneck become extra queues. SetBehaviors adds each bottleneck's driving behavior, its
 * CC1 and, when the discharge is outside, a CC1 to try; FillResult maps the data set onto the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

internal static partial class BottleneckCheckMapper
{
    /// <summary>
    /// Opens the network with its project read-only, reads the link evaluation results and checks
    /// the run averaged over the runs at every freeway corridor's bottlenecks, or only at the
    /// requested corridor's. Found is false, and nothing else is filled, when the network has no
    /// results.
    /// </summary>
    internal static BottleneckCheckResult Check(BottleneckCheckRequest request, Action<string> progress, CancellationToken cancellation)
    {
        string path = InputHelpers.ValidateFilePath(request.NetworkPath);
        List<OptionEntry> messages = new List<OptionEntry>();
        NetworkImportSettings settings = VHelperFileLoader.LoadProject(path, progress, messages);
        VHelperFile file = settings.vhelperFile ?? new VHelperFile();
        BottleneckCheckResult result = new BottleneckCheckResult { NetworkPath = path };
        result.Warnings.AddRange(messages.Select(entry => entry.name));
        NetworkData links = ResultProcessor.ReadLinkResults(settings, result.Warnings, out bool found);
        result.Found = found;
        if (!found)
        {
            return result;
        }

        cancellation.ThrowIfCancellationRequested();
        progress?.Invoke("Checking the run at the bottlenecks");
        // The rows averaged over the runs carry the run label that CountFitCalculator matches for
        // its averaged run.
        string averaged = RuntimeGuard.Lookup(1924544825);
        List<LaneSampleRecord> rows = links.Links.Rows.Where(row => row.SimRun == averaged).ToList();
        VISSIMNetwork network = settings.network;
        // Lengths and speeds come in the network's display units: feet and mph when the setting
        // is 1, meters and km/h otherwise.
        double milesPerUnit = network.ShortDistanceUnit == 1 ? 1d / 5280d : 1d / 1609.344;
        double mphPerUnit = network.SpeedUnit == 1 ? 1d : 1d / 1.609344;
        NetworkDataSet data = Analyze(file, ClockTimeHelper.ResolveClockAtZero(network, file), rows, milesPerUnit, mphPerUnit, request.CorridorId, cancellation);
        SetBehaviors(network, data);
        FillResult(data, result);
        return result;
    }

    /// <summary>
    /// Builds the data set FillResult maps: one batch per freeway corridor (all of them, or the one
    /// with corridorId), each with a record per saved bottleneck on its general purpose path and
    /// the run's queues away from them. Times are simulation seconds in the rows and the saved
    /// bottlenecks, and clock minutes (clockAtZero plus the simulation minute) in the data set.
    /// </summary>
    internal static NetworkDataSet Analyze(VHelperFile file, int? clockAtZero, IList<LaneSampleRecord> rows, double milesPerUnit, double mphPerUnit, int? corridorId, CancellationToken cancellation)
    {
        NetworkDataSet data = new NetworkDataSet();
        data.SetLimit(clockAtZero);
        QueueModel model = QueueModel.FromFileOrDefault(file);
        if (!clockAtZero.HasValue)
        {
            data.GetNames().Add("No clock time at simulation second 0 was found (Calibration Report, or turning-count hour labels); times are counted from 0:00.");
        }

        if (rows.Count == 0)
        {
            data.GetNames().Add("The results have no link evaluation rows averaged over the runs.");
        }

        Dictionary<long, List<LaneSampleRecord>> rowsByLink = rows.GroupBy(row => row.LinkID).ToDictionary(group => group.Key, group => group.ToList());
        List<FreewayCorridorDefinition> corridors = (file.FreewayCorridors ?? new List<FreewayCorridorDefinition>())
            .Where(corridor => corridor != null && corridor.CorridorType != CorridorType.Arterial && (!corridorId.HasValue || corridor.Id == corridorId.Value))
            .ToList();
        if (corridors.Count == 0)
        {
            data.GetNames().Add(corridorId.HasValue
                ? "The project has no freeway corridor with id " + corridorId.Value.ToString(CultureInfo.InvariantCulture) + "."
                : "The project has no freeway corridor.");
        }

        foreach (FreewayCorridorDefinition corridor in corridors)
        {
            cancellation.ThrowIfCancellationRequested();
            data.GetLinks().Add(CheckCorridor(corridor, file, clockAtZero ?? 0, rowsByLink, milesPerUnit, mphPerUnit, model, data.GetSettings()));
        }

        return data;
    }

    /// <summary>
    /// Each bottleneck's driving behavior (through its link's behavior type, as the network keys
    /// them) and that behavior's CC1. When the run discharges outside the field rate while queued,
    /// the proposed CC1 moves the run's headway a lane (3600 / rate) to the field's: CC1 is the
    /// time part of the following headway, so a larger CC1 lengthens each headway by as much.
    /// </summary>
    internal static void SetBehaviors(VISSIMNetwork network, NetworkDataSet data)
    {
        foreach (LinkRecord record in data.FlattenEntries())
        {
            VehicleTypeMix type;
            VISSIMDrivingBehavior behavior;
            if (!network.LinkConnectorsDict.TryGetValue(record.Ticks(), out LinkModel link) || network.LinkBehaviorTypes == null || !network.LinkBehaviorTypes.TryGetValue(link.LinkBehaviorTypeID, out type)
                || network.DrivingBehaviorTypes == null || !network.DrivingBehaviorTypes.TryGetValue(type.GetPosition(), out behavior) || behavior == null)
            {
                continue;
            }

            double cc1 = DrivingBehaviorHelper.GetDistributionValue(network, behavior);
            record.SetTitle(DrivingBehaviorHelper.DescribeBehavior(behavior));
            record.SetLimit(cc1);
            // The first criterion is the discharge while queued.
            if (record.Conflicts()[0].Owner == PassFailState.Fail && record.DensityPerLane().HasValue)
            {
                record.SetHeadway(Math.Round(cc1 + 3600d / record.Offset().Value - 3600d / record.DensityPerLane().Value, 2));
            }
        }
    }

    private static RecordBatch CheckCorridor(FreewayCorridorDefinition corridor, VHelperFile file, int clockAtZero, Dictionary<long, List<LaneSampleRecord>> rowsByLink,
        double milesPerUnit, double mphPerUnit, QueueModel model, RenderSettings2 tolerances)
    {
        RecordBatch batch = new RecordBatch { Index = corridor.Id, Tag = corridor.Name };
        FreewayPathDefinition path = corridor.GetGeneralPurposePath();
        List<long> pathIds;
        if (path == null || !IdParser.TryParseIdList(path.LinkConnectorSequence, out pathIds))
        {
            batch.Messages.Add("The corridor has no general purpose path.");
            return batch;
        }

        batch.StartOffset = pathIds.Count;
        batch.EndOffset = pathIds.Count(id => rowsByLink.ContainsKey(id));
        List<LaneSampleRecord> pathRows = pathIds.Distinct().Where(id => rowsByLink.ContainsKey(id)).SelectMany(id => rowsByLink[id]).ToList();
        List<int> starts = pathRows.Select(row => row.StartTime).Distinct().OrderBy(start => start).ToList();
        Dictionary<int, int> ends = pathRows.GroupBy(row => row.StartTime).ToDictionary(group => group.Key, group => group.Max(row => row.EndTime));
        if (starts.Count == 0)
        {
            batch.Messages.Add("The results have no link evaluation rows on the corridor's general purpose path.");
        }

        // One state per interval: each path position's rows, length and speed in that interval.
        List<PathInterval> intervals = starts.Select(start => new PathInterval(pathIds, rowsByLink, start, ends[start], clockAtZero, milesPerUnit, mphPerUnit, model)).ToList();
        List<CorridorBottleneck> bottlenecks = (corridor.Bottleneck?.Bottlenecks ?? new List<CorridorBottleneck>())
            .Where(bottleneck => bottleneck != null && pathIds.Contains(bottleneck.LinkId))
            .ToList();
        if (bottlenecks.Count == 0)
        {
            batch.Messages.Add("No bottleneck is saved on the corridor's general purpose path (Bottlenecks).");
        }

        List<int> slots = (corridor.Bottleneck?.AnalysisStartTimes ?? new List<int>())
            .Concat(bottlenecks.SelectMany(bottleneck => bottleneck.ActiveStartTimes ?? new List<int>()))
            .Concat(bottlenecks.SelectMany(bottleneck => (bottleneck.InrixReach ?? new List<CorridorBottleneckReach>()).Select(reach => reach.StartTime)))
            .Distinct()
            .OrderBy(slot => slot)
            .ToList();
        foreach (CorridorBottleneck bottleneck in bottlenecks)
        {
            batch.Records.Add(CheckBottleneck(bottleneck, pathIds.IndexOf(bottleneck.LinkId), intervals, slots, file, model, tolerances));
        }

        batch.Items.AddRange(FindExtraQueues(pathIds, bottlenecks.Select(bottleneck => pathIds.IndexOf(bottleneck.LinkId)).ToList(), intervals, model));
        return batch;
    }

    /// <summary>
    /// One bottleneck: its interval rows, the field and run values, and the five criteria in the
    /// order discharge, stored vehicles, queue forms, queue clears, reach.
    /// </summary>
    private static LinkRecord CheckBottleneck(CorridorBottleneck bottleneck, int index, List<PathInterval> intervals, List<int> slots, VHelperFile file, QueueModel model, RenderSettings2 tolerances)
    {
        int lanes = Math.Max(1, intervals.Select(interval => interval.Lanes(index)).DefaultIfEmpty(0).Max());
        // A rate saved without a source counts as entered; without a rate the project default
        // stands in and is not judged.
        bool hasRate = bottleneck.DischargeRatePerLane.HasValue;
        BottleneckDischargeSource source = !hasRate ? BottleneckDischargeSource.Default
            : bottleneck.DischargeSource == BottleneckDischargeSource.None ? BottleneckDischargeSource.Entered : bottleneck.DischargeSource;
        double fieldRate = hasRate ? bottleneck.DischargeRatePerLane.Value : file.BottleneckDefaultDischargePerLane;
        bool measured = source != BottleneckDischargeSource.Default;

        LinkRecord record = new LinkRecord { Name = string.IsNullOrWhiteSpace(bottleneck.Name) ? "Link " + bottleneck.LinkId.ToString(CultureInfo.InvariantCulture) : bottleneck.Name };
        record.SetTicks(bottleneck.LinkId);
        record.SetLanes(index);
        record.SetSegments(lanes);
        record.SetFirstIndex(fieldRate);
        record.SetDischarge(source);
        record.SetLabel(measured ? "Bottlenecks" : "project default");
        record.SetProfile(RateConfidence(source));
        record.Stamps().Add(bottleneck.LinkId);
        if (hasRate)
        {
            record.Weights().Add(new KeyValuePair<string, double>(source.ToString().ToLowerInvariant(), bottleneck.DischargeRatePerLane.Value));
        }

        record.Weights().Add(new KeyValuePair<string, double>("project_default", file.BottleneckDefaultDischargePerLane));

        List<double> queuedRates = new List<double>();
        foreach (PathInterval interval in intervals)
        {
            List<int> stretch = interval.QueueBehind(index);
            int? slot = SlotOf(slots, interval.Start);
            bool fieldQueued = slot.HasValue && (bottleneck.ActiveStartTimes ?? new List<int>()).Contains(slot.Value);
            CorridorBottleneckReach reach = slot.HasValue ? (bottleneck.InrixReach ?? new List<CorridorBottleneckReach>()).FirstOrDefault(item => item.StartTime == slot.Value) : null;

            ConnectorRecord row = new ConnectorRecord();
            row.SetRowIndex(interval.StartMinute);
            row.SetColumnIndex(interval.EndMinute);
            row.SetIsEnabled(fieldQueued);
            // The field's stored vehicles are the INRIX reach at the queue model's queue speed.
            if (fieldQueued && reach != null)
            {
                row.SetMinDistance(reach.Miles);
                row.SetMinSpeed(reach.Miles * lanes * model.ExcessPace(model.CongestionQueueSpeedMph()));
            }

            row.SetIsHidden(stretch.Count > 0);
            row.SetMaxSpeed(interval.Stored(stretch));
            row.SetMaxDistance(interval.Miles(stretch));
            row.SetSpacingRatio(interval.Flow(index));
            record.Records().Add(row);

            double? flow = interval.Flow(index);
            if (stretch.Count > 0 && flow.HasValue)
            {
                queuedRates.Add(flow.Value / lanes);
            }
        }

        if (queuedRates.Count > 0)
        {
            record.SetDensity(queuedRates.Average() * lanes);
            record.SetCycles(queuedRates.Count);
        }

        if (record.Records().Count > 0 && record.Records()[0].GetIsHidden())
        {
            record.Tags().Add("The run has a queue here in its first interval: the warm-up built it.");
        }

        record.Conflicts().Add(DischargeMeasure(record, measured, tolerances));
        record.Conflicts().Add(StoredMeasure(record.Records(), tolerances));
        int intervalMinutes = intervals.Select(interval => interval.EndMinute - interval.StartMinute).DefaultIfEmpty(0).Max();
        record.Conflicts().Add(TimingMeasure("queue forms", record.Records(), intervalMinutes, tolerances, true));
        record.Conflicts().Add(TimingMeasure("queue clears", record.Records(), intervalMinutes, tolerances, false));
        record.Conflicts().Add(ReachMeasure(record.Records(), tolerances));
        return record;
    }

    /// <summary>
    /// Measured and entered rates are high confidence, a rate carried from another bottleneck
    /// medium, one from INRIX's queue speeds low, and the project default none.
    /// </summary>
    private static BottleneckClass RateConfidence(BottleneckDischargeSource source)
    {
        switch (source)
        {
            case BottleneckDischargeSource.Measured:
            case BottleneckDischargeSource.Entered:
                return BottleneckClass.High;
            case BottleneckDischargeSource.Carried:
                return BottleneckClass.Medium;
            case BottleneckDischargeSource.InrixSpeeds:
                return BottleneckClass.Low;
            default:
                return BottleneckClass.None;
        }
    }

    /// <summary>
    /// The analysis slot holding a simulation second: the last slot starting at or before it, as
    /// long as the second falls before that slot's end (the next slot's start, or for the last
    /// slot the gap before it, 900 s when there is only one).
    /// </summary>
    private static int? SlotOf(List<int> slots, int second)
    {
        for (int i = slots.Count - 1; i >= 0; i--)
        {
            if (slots[i] > second)
            {
                continue;
            }

            int length = i + 1 < slots.Count ? slots[i + 1] - slots[i] : i > 0 ? slots[i] - slots[i - 1] : 900;
            return second < slots[i] + Math.Max(1, length) ? slots[i] : null;
        }

        return null;
    }

    private static ObjectMetadata DischargeMeasure(LinkRecord record, bool measured, RenderSettings2 tolerances)
    {
        ObjectMetadata measure = new ObjectMetadata
        {
            Name = "discharge while queued",
            Description = measured ? FormatRate(record.Offset().Value) : "no field rate",
            Category = record.DensityPerLane().HasValue ? FormatRate(record.DensityPerLane().Value) : "no queue in the run",
            Source = FormatNumber(tolerances.GetSnapTolerance() * 100d) + "%"
        };
        if (!measured)
        {
            measure.Owner = PassFailState.NotApplicable;
            measure.Notes = "No field discharge rate: enter one in Bottlenecks, or take it from counts.";
        }
        else if (!record.DensityPerLane().HasValue)
        {
            // As in QueueAnalyzer: with interval rows but no queue, the run never loads the
            // bottleneck, which fails; without rows nothing is judged.
            measure.Owner = record.Records().Count > 0 ? PassFailState.Fail : PassFailState.NotApplicable;
            measure.Notes = record.Records().Count > 0 ? "The run has no queue at this bottleneck, so it never discharges at capacity: its demand is too low or its capacity too high." : null;
        }
        else
        {
            double difference = (record.DensityPerLane().Value - record.Offset().Value) / record.Offset().Value;
            measure.Kind = FormatSigned(difference * 100d) + "%";
            measure.Owner = Math.Abs(difference) <= tolerances.GetSnapTolerance() ? PassFailState.Pass : PassFailState.Fail;
            if (measure.Owner == PassFailState.Fail)
            {
                measure.Notes = difference > 0d
                    ? "The run discharges more than the field: lower the bottleneck's capacity (a larger CC1 in its driving behavior) before changing the demand."
                    : "The run discharges less than the field: raise the bottleneck's capacity (a smaller CC1 in its driving behavior) before changing the demand.";
            }
        }

        return measure;
    }

    /// <summary>
    /// The most vehicles stored over the intervals, field against run; within the percentage or
    /// the vehicle floor, whichever is larger.
    /// </summary>
    private static ObjectMetadata StoredMeasure(List<ConnectorRecord> rows, RenderSettings2 tolerances)
    {
        List<double> field = rows.Where(row => row.GetMinSpeed().HasValue).Select(row => row.GetMinSpeed().Value).ToList();
        double simulated = rows.Select(row => row.GetMaxSpeed() ?? 0d).DefaultIfEmpty(0d).Max();
        ObjectMetadata measure = new ObjectMetadata
        {
            Name = "vehicles stored",
            Description = field.Count > 0 ? FormatNumber(field.Max()) + " veh" : "no INRIX reach",
            Category = FormatNumber(simulated) + " veh",
            Source = FormatNumber(tolerances.GetMatchTolerance() * 100d) + "% or " + FormatNumber(tolerances.GetSearchRadius()) + " veh"
        };
        if (rows.Count == 0 || field.Count == 0)
        {
            measure.Owner = PassFailState.NotApplicable;
            measure.Notes = rows.Count == 0 ? null : "INRIX gives no reach for this bottleneck's active times, so its stored vehicles can't be estimated.";
            return measure;
        }

        double difference = simulated - field.Max();
        measure.Kind = FormatSigned(difference) + " veh";
        measure.Owner = Math.Abs(difference) <= Math.Max(tolerances.GetMatchTolerance() * field.Max(), tolerances.GetSearchRadius()) ? PassFailState.Pass : PassFailState.Fail;
        if (measure.Owner == PassFailState.Fail)
        {
            measure.Notes = difference > 0d ? "The run stores more vehicles than the field: less demand upstream, once the discharge is within." : "The run stores fewer vehicles than the field: more demand upstream, once the discharge is within.";
        }

        return measure;
    }

    /// <summary>
    /// When the queue forms (the first queued interval's start) or clears (the last queued
    /// interval's end), field against run. Both without a queue agree; one without fails. Intervals
    /// longer than twice the tolerance are too coarse to judge.
    /// </summary>
    private static ObjectMetadata TimingMeasure(string name, List<ConnectorRecord> rows, int intervalMinutes, RenderSettings2 tolerances, bool forms)
    {
        List<ConnectorRecord> field = rows.Where(row => row.GetIsEnabled()).ToList();
        List<ConnectorRecord> simulated = rows.Where(row => row.GetIsHidden()).ToList();
        int? fieldMinute = field.Count == 0 ? null : forms ? field.First().GetRowIndex() : field.Last().GetColumnIndex();
        int? simulatedMinute = simulated.Count == 0 ? null : forms ? simulated.First().GetRowIndex() : simulated.Last().GetColumnIndex();
        ObjectMetadata measure = new ObjectMetadata
        {
            Name = name,
            Description = fieldMinute.HasValue ? ClockTimeHelper.FormatMinutesAsClock(fieldMinute.Value) : "no queue",
            Category = simulatedMinute.HasValue ? ClockTimeHelper.FormatMinutesAsClock(simulatedMinute.Value) : "no queue",
            Source = tolerances.GetMaxAngle().ToString(CultureInfo.InvariantCulture) + " min"
        };
        if (rows.Count == 0)
        {
            measure.Owner = PassFailState.NotApplicable;
        }
        else if (!fieldMinute.HasValue || !simulatedMinute.HasValue)
        {
            measure.Owner = fieldMinute.HasValue == simulatedMinute.HasValue ? PassFailState.Pass : PassFailState.Fail;
        }
        else
        {
            int difference = simulatedMinute.Value - fieldMinute.Value;
            measure.Kind = FormatSigned(difference) + " min";
            if (intervalMinutes > 2 * tolerances.GetMaxAngle())
            {
                measure.Owner = PassFailState.NotApplicable;
                measure.Notes = "The run's evaluation intervals (" + intervalMinutes.ToString(CultureInfo.InvariantCulture) + " min) are too coarse to judge this within " + tolerances.GetMaxAngle().ToString(CultureInfo.InvariantCulture) + " min.";
            }
            else
            {
                measure.Owner = Math.Abs(difference) <= tolerances.GetMaxAngle() ? PassFailState.Pass : PassFailState.Fail;
            }
        }

        if (measure.Owner == PassFailState.Fail)
        {
            measure.Notes = forms ? "The queue forms at another time in the run: check the demand's timing upstream." : "The queue clears at another time in the run: check the demand's timing upstream.";
        }

        return measure;
    }

    private static ObjectMetadata ReachMeasure(List<ConnectorRecord> rows, RenderSettings2 tolerances)
    {
        List<double> field = rows.Where(row => row.GetMinDistance().HasValue).Select(row => row.GetMinDistance().Value).ToList();
        double simulated = rows.Select(row => row.GetMaxDistance() ?? 0d).DefaultIfEmpty(0d).Max();
        ObjectMetadata measure = new ObjectMetadata
        {
            Name = "longest reach",
            Description = field.Count > 0 ? FormatNumber(field.Max()) + " mi" : "no INRIX reach",
            Category = FormatNumber(simulated) + " mi",
            Source = FormatNumber(tolerances.GetWeight()) + " mi"
        };
        if (rows.Count == 0 || field.Count == 0)
        {
            measure.Owner = PassFailState.NotApplicable;
            return measure;
        }

        double difference = simulated - field.Max();
        measure.Kind = FormatSigned(difference) + " mi";
        measure.Owner = Math.Abs(difference) <= tolerances.GetWeight() ? PassFailState.Pass : PassFailState.Fail;
        return measure;
    }

    /// <summary>
    /// Queues whose head (the most downstream slow link of a run of slow links) is neither a saved
    /// bottleneck's link nor the link just before it, one per head link, kept when they last at
    /// least the queue model's minimum minutes, in order of their first minute.
    /// </summary>
    private static List<Measurements> FindExtraQueues(List<long> pathIds, List<int> bottleneckIndexes, List<PathInterval> intervals, QueueModel model)
    {
        Dictionary<int, Measurements> byHead = new Dictionary<int, Measurements>();
        foreach (PathInterval interval in intervals)
        {
            for (int head = 0; head < pathIds.Count; head++)
            {
                if (!interval.IsSlow(head) || (head + 1 < pathIds.Count && interval.IsSlow(head + 1)))
                {
                    continue;
                }

                if (bottleneckIndexes.Any(index => head == index || head == index - 1))
                {
                    continue;
                }

                List<int> stretch = interval.SlowUpstream(head);
                Measurements queue;
                if (!byHead.TryGetValue(head, out queue))
                {
                    queue = new Measurements { Name = "Link " + pathIds[head].ToString(CultureInfo.InvariantCulture) };
                    queue.SetVolume(pathIds[head]);
                    queue.SetPhases(interval.StartMinute);
                    byHead.Add(head, queue);
                }

                queue.SetLanes(queue.GetLanes() + interval.EndMinute - interval.StartMinute);
                queue.SetCycles(interval.EndMinute);
                queue.SetWeight(Math.Max(queue.GetWeight(), interval.Miles(stretch)));
            }
        }

        return byHead.Values.Where(queue => queue.GetLanes() >= model.MinimumMinutes()).OrderBy(queue => queue.GetPhases()).ToList();
    }

    private static string FormatRate(double perLane)
    {
        return perLane.ToString("0", CultureInfo.InvariantCulture) + " veh/h/lane";
    }

    private static string FormatNumber(double value)
    {
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    private static string FormatSigned(double value)
    {
        return (value >= 0d ? "+" : "-") + FormatNumber(Math.Abs(value));
    }

    /// <summary>
    /// The run on the path in one evaluation interval: per path position the link's lane and
    /// segment rows, its length (one lane's segments) in miles and its length-weighted speed in mph.
    /// A position without rows or speeds has no speed and counts as not slow.
    /// </summary>
    private sealed class PathInterval
    {
        private readonly List<LaneSampleRecord>[] rows;
        private readonly double[] miles;
        private readonly double?[] speeds;
        private readonly double milesPerUnit;
        private readonly double mphPerUnit;
        private readonly QueueModel model;

        internal int Start { get; }

        internal int StartMinute { get; }

        internal int EndMinute { get; }

        internal PathInterval(List<long> pathIds, Dictionary<long, List<LaneSampleRecord>> rowsByLink, int start, int end, int clockAtZero, double milesPerUnit, double mphPerUnit, QueueModel model)
        {
            Start = start;
            StartMinute = clockAtZero + (int)Math.Round(start / 60d);
            EndMinute = clockAtZero + (int)Math.Round(end / 60d);
            this.milesPerUnit = milesPerUnit;
            this.mphPerUnit = mphPerUnit;
            this.model = model;
            rows = new List<LaneSampleRecord>[pathIds.Count];
            miles = new double[pathIds.Count];
            speeds = new double?[pathIds.Count];
            for (int i = 0; i < pathIds.Count; i++)
            {
                List<LaneSampleRecord> linkRows;
                rows[i] = rowsByLink.TryGetValue(pathIds[i], out linkRows) ? linkRows.Where(row => row.StartTime == start).ToList() : new List<LaneSampleRecord>();
                miles[i] = rows[i].GroupBy(row => row.SegStartDistance).Sum(segment => segment.First().SegLength) * milesPerUnit;
                List<LaneSampleRecord> timed = rows[i].Where(row => row.Speed.HasValue).ToList();
                double weight = timed.Sum(row => Math.Max(row.SegLength, 0d));
                speeds[i] = timed.Count == 0 ? null
                    : (weight > 0d ? timed.Sum(row => row.Speed.Value * Math.Max(row.SegLength, 0d)) / weight : timed.Average(row => row.Speed.Value)) * mphPerUnit;
            }
        }

        internal double? Speed(int index)
        {
            return index >= 0 && index < speeds.Length ? speeds[index] : null;
        }

        internal bool IsSlow(int index)
        {
            double? speed = Speed(index);
            return speed.HasValue && speed.Value < model.SlowSpeedMph();
        }

        internal int Lanes(int index)
        {
            return index >= 0 && index < rows.Length ? rows[index].Select(row => row.LaneID).Distinct().Count() : 0;
        }

        /// <summary>
        /// The link's volume over its lanes on its first segment, as CountFitCalculator reads it.
        /// </summary>
        internal double? Flow(int index)
        {
            if (index < 0 || index >= rows.Length || rows[index].Count == 0)
            {
                return null;
            }

            int first = rows[index].Min(row => row.SegStartDistance);
            return rows[index].Where(row => row.SegStartDistance == first).Sum(row => row.Volume);
        }

        /// <summary>
        /// The run of slow links ending at index, walked upstream, in path positions.
        /// </summary>
        internal List<int> SlowUpstream(int index)
        {
            List<int> stretch = new List<int>();
            for (int i = index; i >= 0 && IsSlow(i); i--)
            {
                stretch.Add(i);
            }

            return stretch;
        }

        /// <summary>
        /// The queue behind a bottleneck: the slow run from its own link, or from the link before
        /// it when its own link flows.
        /// </summary>
        internal List<int> QueueBehind(int index)
        {
            return IsSlow(index) ? SlowUpstream(index) : SlowUpstream(index - 1);
        }

        internal double Miles(List<int> stretch)
        {
            return stretch.Sum(i => miles[i]);
        }

        /// <summary>
        /// Vehicles above free flow on the stretch: each slow lane segment's miles times the queue
        /// model's excess density at its speed.
        /// </summary>
        internal double Stored(List<int> stretch)
        {
            double total = 0d;
            foreach (int i in stretch)
            {
                foreach (LaneSampleRecord row in rows[i])
                {
                    if (row.Speed.HasValue && row.Speed.Value * mphPerUnit < model.SlowSpeedMph() && row.SegLength > 0d)
                    {
                        total += row.SegLength * milesPerUnit * model.ExcessPace(row.Speed.Value * mphPerUnit);
                    }
                }
            }

            return total;
        }
    }
}
