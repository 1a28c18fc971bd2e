/*
 * Simulates how queues form and discharge along a freeway corridor, one short time step at a time
 * within each demand period. Segments are first split into ordered cases at their ramps. Ramp
 * volumes then build a chained demand window for each case, and a capacity factor from merge,
 * diverge, weave, high-flow and lane-drop losses scales the saturation flow. Each step splits the
 * limited capacity between mainline and on-ramp demand and passes each case's through flow to the
 * next case downstream. The per-case CalibrationSettings states carry queued vehicles, held
 * mainline demand and waiting ramp volumes from step to step and from period to period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public sealed partial class FreewayAnalyzer
{
    /// <summary>
    /// Default per-lane hourly rate, used when no positive override exists for a segment's
    /// LinkBehaviorTypeID.
    /// </summary>
    private readonly double saturationFlowRate;
    /// <summary>
    /// Spacing used when a segment index has no discharge setting, or its setting has neither a
    /// matching period value nor an optional factor.
    /// </summary>
    private readonly double fallbackVehicleSpacing;
    /// <summary>
    /// Chosen once at construction; only DiscreteProportional changes how AdvanceStep splits
    /// capacity between mainline and on-ramps.
    /// </summary>
    private readonly ControlMode controlMode;
    /// <summary>
    /// Keyed by LinkBehaviorTypeID; only positive values replace saturationFlowRate.
    /// </summary>
    private readonly IReadOnlyDictionary<int, double> flowRateOverrides;
    /// <summary>
    /// Keyed by segment index (a case's signal index). Holds validated copies, so later edits to
    /// the caller's FactorSet objects or their dictionaries do not reach the analyzer.
    /// </summary>
    private readonly IReadOnlyDictionary<int, FactorSet> dischargeSettings;
    /// <summary>
    /// Rejects a non-positive flow rate or spacing, then validates each discharge setting. A null
    /// setting throws, and so does any scale that is NaN, infinite or negative, or any optional or
    /// period factor that is NaN, infinite or not strictly positive. Valid settings are copied into
    /// new FactorSet instances.
    /// </summary>
    public FreewayAnalyzer(double flowRate = 2100, double vehicleSpacing = 89.66037735849056, IReadOnlyDictionary<int, double> flowOverrides = null, IReadOnlyDictionary<int, FactorSet> settings = null, ControlMode? mode = null)
    {
        if (flowRate <= 0)
            throw new ArgumentOutOfRangeException(nameof(flowRate));

        controlMode = mode ?? DefaultControlMode;

        if (vehicleSpacing <= 0)
            throw new ArgumentOutOfRangeException(nameof(vehicleSpacing));

        saturationFlowRate = flowRate;
        fallbackVehicleSpacing = vehicleSpacing;
        flowRateOverrides = flowOverrides ?? new Dictionary<int, double>();
        // The copies are built in a fresh dictionary, so one invalid entry throws before any field
        // holds a partial result.
        Dictionary<int, FactorSet> copies = new Dictionary<int, FactorSet>();
        if (settings != null)
        {
            foreach (KeyValuePair<int, FactorSet> kvp in settings)
            {
                FactorSet setting = kvp.Value;
                if (setting == null)
                    throw new ArgumentException("Queue discharge setting is null for key " + string.Format("{0}.", kvp.Key), nameof(settings));
                if (double.IsNaN(setting.GetPrimaryScale()) || double.IsInfinity(setting.GetPrimaryScale()) || setting.GetPrimaryScale() < 0)
                    throw new ArgumentOutOfRangeException("SaturationFlowRate", "Saturation flow rate must be finite and nonnegative.");
                if (double.IsNaN(setting.GetSecondaryScale()) || double.IsInfinity(setting.GetSecondaryScale()) || setting.GetSecondaryScale() < 0)
                    throw new ArgumentOutOfRangeException("QueueDensity", "Queue vehicle density must be finite and nonnegative.");
                if (setting.GetOptionalFactor().HasValue && (double.IsNaN(setting.GetOptionalFactor().Value) || double.IsInfinity(setting.GetOptionalFactor().Value) || setting.GetOptionalFactor().Value <= 0))
                    throw new ArgumentOutOfRangeException("FreeFlowSpeed", "Queue free-flow speed must be finite and positive.");
                if (setting.GetSecondaryFactors() != null && setting.GetSecondaryFactors().Values.Any(k => double.IsNaN(k) || double.IsInfinity(k) || k <= 0))
                    throw new ArgumentOutOfRangeException("SaturationFlowRateByPeriod", "Period saturation flow rates must be finite and positive.");
                if (setting.GetPrimaryFactors() != null && setting.GetPrimaryFactors().Values.Any(k => double.IsNaN(k) || double.IsInfinity(k) || k <= 0))
                    throw new ArgumentOutOfRangeException("FreeFlowSpeedByPeriod", "Period queue speeds must be finite and positive.");
                FactorSet copy = new FactorSet();
                copy.SetPrimaryScale(setting.GetPrimaryScale());
                copy.SetSecondaryScale(setting.GetSecondaryScale());
                copy.SetOptionalFactor(setting.GetOptionalFactor());
                // The period dictionaries are duplicated as well, because the getters would
                // otherwise share the caller's instances.
                copy.SetPrimaryFactors(setting.GetPrimaryFactors() == null ? null : new Dictionary<int, double>(setting.GetPrimaryFactors()));
                copy.SetSecondaryFactors(setting.GetSecondaryFactors() == null ? null : new Dictionary<int, double>(setting.GetSecondaryFactors()));
                copies[kvp.Key] = copy;
            }
        }

        dischargeSettings = copies;
    }

    /// <summary>
    /// Used by the constructor when no mode is given. Being static and mutable, a change affects
    /// only analyzers created afterwards.
    /// </summary>
    internal static ControlMode DefaultControlMode = ControlMode.Continuous;

    /// <summary>
    /// Used as the step length in seconds whenever a caller passes a step of zero.
    /// </summary>
    internal static int DefaultIterationCount = 10;

    private double GetVehicleSpacing(int key)
    {
        return GetVehicleSpacing(key, null);
    }

    /// <summary>
    /// Finds the first period band whose start key satisfies key &lt;= startTime &lt; key + 3600
    /// and returns 5280.0 divided by that band's value. With no match, or no start time, it uses
    /// the optional factor the same way, and otherwise the fallback. For example, a band value of
    /// 60 gives 88.
    /// </summary>
    private double GetVehicleSpacing(int key, int? startTime)
    {
        if (!dischargeSettings.TryGetValue(key, out FactorSet setting))
            return fallbackVehicleSpacing;
        if (startTime.HasValue && setting.GetPrimaryFactors() != null)
        {
            foreach (KeyValuePair<int, double> kvp in setting.GetPrimaryFactors())
            {
                // Bands are scanned in dictionary enumeration order, so if bands overlap,
                // whichever is met first wins.
                if (startTime.Value >= kvp.Key && startTime.Value < kvp.Key + 3600)
                    return 5280.0 / kvp.Value;
            }
        }
        return setting.GetOptionalFactor().HasValue ? 5280.0 / setting.GetOptionalFactor().Value : fallbackVehicleSpacing;
    }

    private double GetSaturationFlowRate(FreewaySegment segment)
    {
        double rate = saturationFlowRate;
        if (flowRateOverrides.TryGetValue(segment.LinkBehaviorTypeID, out double overrideRate) && overrideRate > 0)
            rate = overrideRate;
        return rate;
    }

    /// <summary>
    /// Returns the discharge-rate multiplier for a time: 1 when there is no setting, a one-hour
    /// band value from the secondary factors when one covers the time, and otherwise the secondary
    /// scale. The secondary scale may be zero, and that zeroes the queue capacity.
    /// </summary>
    internal static double ProfileValueAt(FactorSet setting, int time)
    {
        if (setting == null)
            return 1;
        if (setting.GetSecondaryFactors() != null)
        {
            foreach (KeyValuePair<int, double> kvp in setting.GetSecondaryFactors())
            {
                if (time >= kvp.Key && time < kvp.Key + 3600)
                    return kvp.Value;
            }
        }

        return setting.GetSecondaryScale();
    }

    /// <summary>
    /// The lookup uses the case's signal index, which BuildCases sets to the segment's position in
    /// the list. Settings must therefore be keyed by segment position, and a missing key yields
    /// null.
    /// </summary>
    private FactorSet GetDischargeSettings(LaneCandidate candidate)
    {
        if (candidate == null)
            throw new ArgumentNullException("segment");
        dischargeSettings.TryGetValue(candidate.GetSignalIndex(), out FactorSet setting);
        return setting;
    }

    /// <summary>
    /// Capacity in vehicles for the given number of seconds. It multiplies the saturation flow by
    /// the geometric capacity factor and the time-profile rate, then hands the result to
    /// ComputeHourlyVolume with the case's lane count. A non-positive profile rate short-circuits
    /// to zero.
    /// </summary>
    private double ComputeQueueDischargeCapacity(LaneCandidate candidate, FlowWindow demand, int seconds)
    {
        if (candidate == null)
            throw new ArgumentNullException("segment");
        if (demand == null)
            throw new ArgumentNullException("demandLane");
        FactorSet setting = GetDischargeSettings(candidate);
        double rate = ProfileValueAt(setting, demand.StartTime);
        if (rate <= 0)
            return 0;
        double rampFlowPerLane = ComputePeakRampFlowPerLane(candidate, demand);
        // Through the FlowWindow members, the factor receives total demand (MinSpeed), on-ramp
        // demand (MaxSpeed) and off-ramp demand (AverageSpeed) as filled in by
        // BuildSegmentDemands. The lane-drop flag is always false here.
        double factor = ComputeCapacityFactor(candidate.GetSegment().SegmentType, candidate.GetSegmentLaneCount(), ComputeEffectiveWeight(candidate), demand.MinSpeed, demand.MaxSpeed, demand.AverageSpeed, rampFlowPerLane, false, 1);
        double queueCapacity = GetSaturationFlowRate(candidate.GetSegment()) * factor * rate;
        return CapacityCalculator.ComputeHourlyVolume(candidate.GetSegmentLaneCount(), seconds, queueCapacity);
    }

    /// <summary>
    /// Returns zero for the first case when it has only off-ramps, and for the last case when it
    /// has only on-ramps. A zero length makes every FallingRamp term in the loss functions zero,
    /// which removes the length-dependent losses. Otherwise it returns the case weight.
    /// </summary>
    internal static double ComputeEffectiveWeight(LaneCandidate candidate)
    {
        bool offRampsOnly = candidate.GetEndTicks().Count > 0 && candidate.GetStartTicks().Count == 0;
        bool onRampsOnly = candidate.GetStartTicks().Count > 0 && candidate.GetEndTicks().Count == 0;
        if ((candidate.GetIsPrimary() & offRampsOnly) || (candidate.GetIsActive() & onRampsOnly))
            return 0;
        return candidate.GetWeight();
    }

    /// <summary>
    /// Converts each off-ramp's interval volume (SpeedByLink) to an hourly rate per ramp lane and
    /// keeps the largest. For example, 150 vehicles over 900 s on a ramp whose Index() is 1 gives
    /// 600 per lane. An unknown ramp, or an Index() below 1, counts as one lane.
    /// </summary>
    private static double ComputePeakRampFlowPerLane(LaneCandidate candidate, FlowWindow demand)
    {
        int duration = demand.EndTime - demand.StartTime;
        if (duration <= 0 || demand.SpeedByLink.Count == 0)
            return 0;
        double peak = 0;
        foreach (KeyValuePair<long, double> kvp in demand.SpeedByLink)
        {
            TrackEntry ramp = candidate.GetSegment().FindRamp(kvp.Key);
            int lanes = ramp == null ? 1 : Math.Max(1, ramp.Index());
            double hourly = kvp.Value * 3600.0 / duration;
            double perLane = hourly / lanes;
            peak = Math.Max(peak, perLane);
        }

        return peak;
    }

    /// <summary>
    /// When a segment's primary scale differs from 1, this multiplies that case's demand window by
    /// the scale. Scales within 1e-6 of 1 are skipped, which avoids needless rewrites.
    /// </summary>
    private void ApplyDischargeScaling(IList<LaneCandidate> cases, FlowWindow[] demands)
    {
        for (int i = 0; i < cases.Count; i++)
        {
            FactorSet setting = GetDischargeSettings(cases[i]);
            if (setting == null || FloatingPointExtensions.IsNearInclusive(setting.GetPrimaryScale(), 1, 1e-6, false))
                continue;
            double scale = setting.GetPrimaryScale();
            FlowWindow demand = demands[i];
            demand.MaxSpeed = demand.MaxSpeed * scale;
            demand.AverageSpeed = demand.AverageSpeed * scale;
            // The first case scales every total. Later cases scale only their ramp totals, then
            // rebuild total demand from their Volume plus the scaled on-ramp total, and rebuild
            // through flow as that total minus the off-ramps.
            if (i == 0)
            {
                demand.MinSpeed = demand.MinSpeed * scale;
                demand.Volume = demand.Volume * scale;
                demand.Density = demand.Density * scale;
            }
            else
            {
                demand.MinSpeed = demand.Volume + demand.MaxSpeed;
                demand.Density = Math.Max(0, demand.MinSpeed - demand.AverageSpeed);
            }

            // ToList snapshots the keys, because assigning through the indexer while enumerating
            // the live key collection would throw.
            foreach (long key in demand.VolumeByLink.Keys.ToList())
                demand.VolumeByLink[key] *= scale;
            foreach (long key in demand.SpeedByLink.Keys.ToList())
                demand.SpeedByLink[key] *= scale;
        }
    }

    /// <summary>
    /// Returns a capacity multiplier clamped to [0.5, 1]. The combined loss is capped at 0.35, and
    /// the lane-drop ratio scales what remains. Example: a 4-lane merge of length 800 with on-ramp
    /// share 0.2 has demandScale 0.5, vScale 0.7, merge50 0.6 and merge100 0, so the loss is
    /// 0.08*0.7*0.6*0.5 = 0.0168 and the factor is 0.9832.
    /// </summary>
    internal static double ComputeCapacityFactor(FreewaySegmentType segmentType, int laneCount, double effectiveLength, double totalDemand, double onRampDemand, double offRampDemand, double rampFlowPerLane, bool hasLaneDrop, int droppedLanes)
    {
        // A zero or negative lane count means no adjustment, and it also guards the 2.0 /
        // laneCount division below.
        if (laneCount <= 0)
            return 1;

        double coreMin = 1;
        if (hasLaneDrop)
        {
            // For example, 3 lanes with 1 dropped caps the multiplier at 2/3 before any ramp
            // losses are applied.
            int lanesAfterReduction = Math.Max(0, laneCount - droppedLanes);
            double reductionMax = lanesAfterReduction / (double)laneCount;
            coreMin = Math.Min(coreMin, reductionMax);
        }

        double ramp = Share(onRampDemand, totalDemand);
        double terminal = Share(offRampDemand, totalDemand);
        // Losses are damped on wide freeways: 2 lanes or fewer take the full loss, 4 lanes take
        // half, and 8 lanes take a quarter.
        double demandScale = Math.Min(1.0, 2.0 / laneCount);

        double coreLoss;
        switch (segmentType)
        {
            case FreewaySegmentType.Merge:
                coreLoss = MergeLoss(effectiveLength, ramp) * demandScale;
                break;
            case FreewaySegmentType.Diverge:
                coreLoss = DivergeLoss(effectiveLength, terminal) * demandScale;
                break;
            case FreewaySegmentType.Weave:
            case FreewaySegmentType.Multiple:
                coreLoss = WeaveLoss(effectiveLength, ramp, terminal, demandScale);
                break;
            default:
                coreLoss = 0;
                break;
        }

        double midRampLoss = 0;
        // Merge sections take no ramp-flow loss from this term, and each term applied here is
        // scaled by at least 0.75.
        if (segmentType == FreewaySegmentType.Diverge || segmentType == FreewaySegmentType.Weave || segmentType == FreewaySegmentType.Multiple)
            midRampLoss = RampFlowLoss(effectiveLength, rampFlowPerLane) * Math.Max(0.75, demandScale);

        // Applied to every segment type, including those with no core loss, whenever the peak ramp
        // flow per lane reaches 1500.
        double freewayDemandLoss = HighFlowLoss(rampFlowPerLane);
        double coreMultiplier = coreMin * (1.0 - Math.Max(0, Math.Min(0.35, coreLoss + (freewayDemandLoss * demandScale) + midRampLoss)));
        return Math.Max(0.5, Math.Min(1, coreMultiplier));
    }

    /// <summary>
    /// The first term fades out with length between 500 and 1500 and grows with on-ramp share
    /// between 5% and 30%. The second adds up to 0.04 for shares of 20% to 45% at any length, so
    /// the loss never exceeds 0.12.
    /// </summary>
    private static double MergeLoss(double length, double onRampShare)
    {
        double vScale = FallingRamp(length, 500, 1500);
        double merge50 = RisingRamp(onRampShare, 0.05, 0.30);
        double merge100 = RisingRamp(onRampShare, 0.20, 0.45);
        return (0.08 * vScale * merge50) + (0.04 * merge100);
    }

    /// <summary>
    /// Has the same shape as MergeLoss, but the high-share term starts at 25%, reaches 60% and is
    /// worth up to 0.08, so the loss never exceeds 0.16.
    /// </summary>
    private static double DivergeLoss(double length, double offRampShare)
    {
        double vScale = FallingRamp(length, 500, 1500);
        double diverge50 = RisingRamp(offRampShare, 0.05, 0.30);
        double diverge100 = RisingRamp(offRampShare, 0.25, 0.60);
        return (0.08 * vScale * diverge50) + (0.08 * diverge100);
    }

    /// <summary>
    /// Up to 0.40 when ramp flow per lane reaches 1500 on a section of length 500 or less. The loss
    /// falls to zero at length 2000 or more, and at flows of 1000 or less.
    /// </summary>
    private static double RampFlowLoss(double length, double rampFlowPerLane)
    {
        double vScale = FallingRamp(length, 500, 2000);
        if (vScale <= 0)
            return 0;
        double vh = RisingRamp(rampFlowPerLane, 1000, 1500);
        return 0.40 * vScale * vh;
    }

    /// <summary>
    /// When both ramp shares are positive, the combined share is scaled between 10% and 60%, with a
    /// floor of 0.05 plus up to 0.10 for short sections. For example, shares of 0.2 and 0.2 at
    /// length 1250 give 0.6 * (0.05 + 0.10*0.5) = 0.06. With only one kind of ramp, the merge or
    /// diverge rule applies instead.
    /// </summary>
    private static double WeaveLoss(double length, double onRampShare, double offRampShare, double demandScale)
    {
        if (onRampShare > 0 && offRampShare > 0)
        {
            double vScale = FallingRamp(length, 500, 2000);
            double mixedLevel = Math.Min(1, onRampShare + offRampShare);
            double vComb = RisingRamp(mixedLevel, 0.10, 0.60);
            return (0.05 + (0.10 * vScale)) * vComb;
        }

        if (onRampShare > 0)
            return MergeLoss(length, onRampShare) * demandScale;
        if (offRampShare > 0)
            return DivergeLoss(length, offRampShare) * demandScale;
        return 0;
    }

    /// <summary>
    /// Zero below 1500 per lane, then a step to 0.03 rising to 0.12 at 2200. For example, 1850
    /// gives 0.03 + 0.09*0.5 = 0.075.
    /// </summary>
    private static double HighFlowLoss(double flowPerLane)
    {
        if (flowPerLane < 1500)
            return 0;
        double demandScale = RisingRamp(flowPerLane, 1500, 2200);
        return 0.03 + (0.09 * demandScale);
    }

    private static double Share(double part, double total)
    {
        if (part <= 0 || total <= 0)
            return 0;
        return Math.Min(1.0, part / total);
    }

    /// <summary>
    /// Returns 1 up to full, falls linearly to 0 at zero, and is 0 beyond that. Any non-positive
    /// value also returns 0, so a zero-length section contributes no loss.
    /// </summary>
    private static double FallingRamp(double value, double full, double zero)
    {
        if (value <= 0 || value >= zero)
            return 0;
        if (value <= full)
            return 1;
        return (zero - value) / (zero - full);
    }

    /// <summary>
    /// Returns 0 up to zero and rises linearly to 1 at full. For example, RisingRamp(0.2, 0.05,
    /// 0.30) = 0.6.
    /// </summary>
    private static double RisingRamp(double value, double zero, double full)
    {
        if (value <= zero)
            return 0;
        if (value >= full)
            return 1;
        return (value - zero) / (full - zero);
    }

    /// <summary>
    /// Builds one demand window per case, indexed by case lane number, for the interval [start,
    /// end]. Within a segment the cases are chained: each case's through flow (Density) becomes the
    /// next case's incoming Volume. The last through flow is carried into a following Multiple
    /// segment as its incoming volume.
    /// </summary>
    internal FlowWindow[] BuildSegmentDemands(IList<SegmentLaneSet> segments, IList<LaneCandidate> ordered, int start, int end)
    {
        if (segments == null)
            throw new ArgumentNullException("segments");
        if (ordered == null)
            throw new ArgumentNullException("ordered");
        FlowWindow[] demands = new FlowWindow[ordered.Count];
        double? carried = null;
        for (int i = 0; i < segments.Count; i++)
        {
            SegmentLaneSet laneSet = segments[i];
            FreewaySegment segment = laneSet.GetSegment();
            // Throws when no period of this segment lies entirely within [start, end].
            TimeWindowSettings period = FindPeriod(laneSet, start, end);
            List<LaneCandidate> segmentCases = ordered.Where(k => k.GetSignalIndex() == i).OrderBy(k => k.GetSegmentLaneCount()).ToList();
            if (segmentCases.Count == 0)
                throw new InvalidOperationException("No VISSIM link-position case was found for freeway segment key " + string.Format("{0}.", segment.LinkID));
            // An unsplit segment takes its demand straight from the mapper, and its through flow
            // is remembered for the next segment.
            if (segmentCases.Count == 1)
            {
                FlowWindow single = FreewaySegmentMapper.CreateSegmentDemand(segment, period);
                demands[segmentCases[0].GetLaneNumber()] = single;
                carried = single.Density;
                continue;
            }

            double incomingQueue;
            if (segment.SegmentType == FreewaySegmentType.Multiple)
            {
                if (carried.HasValue)
                    incomingQueue = carried.Value;
                else if (period.GetOptionalLimit().HasValue)
                    incomingQueue = period.GetOptionalLimit().Value;
                else
                {
                    // With no carried flow and no explicit limit, the incoming mainline volume is
                    // back-calculated as the slot total minus on-ramp volume plus off-ramp volume,
                    // floored at zero. For example, 3200 - 400 + 600 gives 3400.
                    double startDemand = SumRampVolumes(segment, period, true);
                    double endDemand = SumRampVolumes(segment, period, false);
                    incomingQueue = Math.Max(0, period.GetSlot() - startDemand + endDemand);
                }
            }
            else
            {
                FlowWindow single = FreewaySegmentMapper.CreateSegmentDemand(segment, period);
                incomingQueue = single.Volume;
            }

            foreach (LaneCandidate candidate in segmentCases)
            {
                // MinSpeed is set to incoming plus on-ramp volume, AverageSpeed holds the off-ramp
                // total, and Density holds what continues. For example, incoming 3000, on 400 and
                // off 600 give 3400 total and 2800 through.
                FlowWindow window = new FlowWindow { StartTime = start, EndTime = end }; window.Volume = incomingQueue;
                foreach (long rampId in candidate.GetStartTicks())
                {
                    double volume = GetRampVolume(period, rampId); window.VolumeByLink[rampId] = volume;
                    window.MaxSpeed = window.MaxSpeed + volume;
                }

                window.MinSpeed = incomingQueue + window.MaxSpeed;
                foreach (long rampId in candidate.GetEndTicks())
                {
                    double volume = GetRampVolume(period, rampId);
                    window.SpeedByLink[rampId] = volume;
                    window.AverageSpeed = window.AverageSpeed + volume;
                }

                window.Density = Math.Max(0, window.MinSpeed - window.AverageSpeed);
                demands[candidate.GetLaneNumber()] = window;
                incomingQueue = window.Density;
            }

            carried = incomingQueue;
        }

        return demands;
    }

    /// <summary>
    /// Ramp volumes are integers keyed by ramp ID, and a ramp with no entry contributes zero.
    /// </summary>
    private static double GetRampVolume(TimeWindowSettings period, long rampId)
    {
        if (period == null)
            throw new ArgumentNullException("period");
        return period.GetOffsets().TryGetValue(rampId, out int volume) ? volume : 0;
    }

    /// <summary>
    /// Totals on-ramp or off-ramp volume for a segment. Ramps of any other type are skipped either
    /// way.
    /// </summary>
    private static double SumRampVolumes(FreewaySegment segment, TimeWindowSettings period, bool onRamps)
    {
        if (segment == null)
            throw new ArgumentNullException("segment");
        if (period == null)
            throw new ArgumentNullException("period");
        double total = 0;
        foreach (TrackEntry ramp in segment.Ramps)
        {
            bool matches = onRamps ? SignalStateChecks.IsOn(ramp.Type) : SignalStateChecks.IsOff(ramp.Type);
            if (!matches)
                continue;
            total += GetRampVolume(period, ramp.ID);
        }

        return total;
    }

    /// <summary>
    /// Produces the corridor's cases in segment order, splitting segments that have an interior
    /// off-ramp. It then numbers the cases by position and flags the first as primary and the last
    /// as active. A one-case corridor gets both flags on the same case.
    /// </summary>
    internal static IList<LaneCandidate> BuildCases(IList<SegmentLaneSet> segments)
    {
        if (segments == null)
            throw new ArgumentNullException("segments");
        List<LaneCandidate> cases = new List<LaneCandidate>();
        for (int i = 0; i < segments.Count; i++)
        {
            FreewaySegment segment = segments[i].GetSegment();
            if (HasInteriorOffRamp(segment))
                AddSplitCases(segment, i, cases);
            else
                AddSegmentCase(segment, i, cases);
        }

        // Lane numbers must equal list positions, because demand arrays, states and results are
        // all indexed by them.
        for (int i = 0; i < cases.Count; i++)
        {
            cases[i].SetLaneNumber(i);
            cases[i].SetIsPrimary(i == 0);
            cases[i].SetIsActive(i == cases.Count - 1);
        }

        return cases;
    }

    /// <summary>
    /// Multiple segments always split. A Diverge segment splits only when an off-ramp lies strictly
    /// inside it and at least 50 units before its end, so ramps at or near the end leave it whole.
    /// </summary>
    private static bool HasInteriorOffRamp(FreewaySegment segment)
    {
        if (segment == null)
            throw new ArgumentNullException("segment");
        if (segment.SegmentType == FreewaySegmentType.Multiple)
            return true;

        if (segment.SegmentType == FreewaySegmentType.Diverge)
        {
            foreach (TrackEntry ramp in segment.Ramps)
            {
                if (!SignalStateChecks.IsOff(ramp.Type))
                    continue;
                double position = ramp.Position;
                if (position <= segment.StartPosition || position >= segment.EndPosition)
                    continue;
                double downstreamDistance = segment.EndPosition - position;
                if (downstreamDistance >= 50)
                    return true;
            }
        }

        return false;
    }

    private static void AddSegmentCase(FreewaySegment segment, int index, IList<LaneCandidate> cases)
    {
        if (segment == null)
            throw new ArgumentNullException("segment");
        LaneCandidate candidate = new LaneCandidate();
        candidate.SetSignalIndex(index);
        candidate.SetSegment(segment);
        candidate.SetStartDistance(segment.StartPosition);
        candidate.SetEndDistance(segment.EndPosition);
        // Ramps that are neither on nor off are not attached to the case.
        candidate.SetWeight(CapacityCalculator.ComputeRange(segment.StartPosition, segment.EndPosition));
        foreach (TrackEntry ramp in segment.Ramps)
        {
            if (SignalStateChecks.IsOn(ramp.Type))
                candidate.GetStartTicks().Add(ramp.ID);
            else if (SignalStateChecks.IsOff(ramp.Type))
                candidate.GetEndTicks().Add(ramp.ID);
        }

        cases.Add(candidate);
    }

    /// <summary>
    /// Cuts the segment at each off-ramp that HasInteriorOffRamp counts (strictly inside and at
    /// least 50 units before the end), giving one case per piece in downstream order. An off-ramp
    /// ends the piece it closes, and an on-ramp at a cut starts the next piece; ramps outside the
    /// segment go to the first or last piece.
    /// </summary>
    private static void AddSplitCases(FreewaySegment segment, int index, IList<LaneCandidate> cases)
    {
        if (segment == null)
            throw new ArgumentNullException("segment");
        List<double> cuts = segment.Ramps
            .Where(ramp => SignalStateChecks.IsOff(ramp.Type) && ramp.Position > segment.StartPosition && ramp.Position < segment.EndPosition
                && segment.EndPosition - ramp.Position >= 50)
            .Select(ramp => ramp.Position).Distinct().OrderBy(position => position).ToList();
        List<double> bounds = new List<double> { segment.StartPosition };
        bounds.AddRange(cuts);
        bounds.Add(segment.EndPosition);
        List<LaneCandidate> pieces = new List<LaneCandidate>();
        for (int i = 0; i < bounds.Count - 1; i++)
        {
            LaneCandidate candidate = new LaneCandidate();
            candidate.SetSignalIndex(index);
            candidate.SetSegment(segment);
            candidate.SetStartDistance(bounds[i]);
            candidate.SetEndDistance(bounds[i + 1]);
            candidate.SetWeight(CapacityCalculator.ComputeRange(bounds[i], bounds[i + 1]));
            pieces.Add(candidate);
        }

        foreach (TrackEntry ramp in segment.Ramps)
        {
            if (SignalStateChecks.IsOn(ramp.Type))
                pieces[cuts.Count(cut => cut <= ramp.Position)].GetStartTicks().Add(ramp.ID);
            else if (SignalStateChecks.IsOff(ramp.Type))
                pieces[cuts.Count(cut => cut < ramp.Position)].GetEndTicks().Add(ramp.ID);
        }

        foreach (LaneCandidate piece in pieces)
            cases.Add(piece);
    }

    /// <summary>
    /// Starts with an empty queue, no held mainline demand and no previous departures. The storage
    /// value comes from ComputeRatio over the case weight, lane count and the segment's default
    /// spacing.
    /// </summary>
    private CalibrationSettings CreateInitialState(LaneCandidate candidate)
    {
        if (candidate == null)
            throw new ArgumentNullException("caseSegment");
        CalibrationSettings state = new CalibrationSettings();
        state.FirstFactor = 0;
        state.ThirdFactor = 0;
        state.FourthFactor = 0;
        state.SecondFactor = CapacityCalculator.ComputeRatio(candidate.GetWeight(), candidate.GetSegmentLaneCount(), GetVehicleSpacing(candidate.GetSignalIndex()));
        return state;
    }

    private IList<CalibrationSettings> CreateInitialStates(IList<LaneCandidate> cases)
    {
        if (cases == null)
            throw new ArgumentNullException("cases");
        List<CalibrationSettings> states = new List<CalibrationSettings>(cases.Count);
        foreach (LaneCandidate candidate in cases)
            states.Add(CreateInitialState(candidate));
        return states;
    }

    /// <summary>
    /// Gives callers fresh states for the same cases that ComputeResults rebuilds, so the state
    /// count matches the case count.
    /// </summary>
    internal IList<CalibrationSettings> BuildQueueStates(IList<SegmentLaneSet> segments)
    {
        if (segments == null)
            throw new ArgumentNullException("segments");
        IList<LaneCandidate> cases = BuildCases(segments);
        return CreateInitialStates(cases);
    }

    private static double LimitOutflow(double outflow, double capacity)
    {
        if (outflow <= 0)
            return 0;
        return Math.Min(outflow, capacity);
    }

    /// <summary>
    /// An empty queue gets full capacity. Otherwise the room is storage minus the queue plus the
    /// previous step's departures, floored at zero and capped at capacity. For example, storage
    /// 100, queue 80 and departures 10 give 30.
    /// </summary>
    private static double LimitByStorage(double queued, double storage, double carryOver, double capacity)
    {
        if (queued <= 0)
            return capacity;
        return Math.Min(capacity, Math.Max(0, storage - queued + Math.Max(0, carryOver)));
    }

    private static void UpdateQueue(CalibrationSettings state, double inflow, double outflow)
    {
        state.FirstFactor = Math.Max(0, state.FirstFactor + inflow - outflow);
    }

    /// <summary>
    /// Prorates an interval volume to one step. For example, 1200 vehicles over 900 s gives 13.33
    /// for a 10 s step.
    /// </summary>
    private static double VolumeForStep(double volume, int stepSeconds, int totalSeconds)
    {
        if (totalSeconds <= 0)
            throw new ArgumentOutOfRangeException("seconds");
        return volume * stepSeconds / totalSeconds;
    }

    /// <summary>
    /// Picks the first period entirely inside [start, end], so a period that only overlaps the
    /// interval is not used.
    /// </summary>
    private static TimeWindowSettings FindPeriod(SegmentLaneSet laneSet, int start, int end)
    {
        TimeWindowSettings period = laneSet.GetLanes().FirstOrDefault(j => start <= j.StartTime && j.EndTime <= end);
        if (period == null)
            throw new InvalidOperationException("Freeway segment " + string.Format("{0}", laneSet.GetSegment().LinkID) + string.Format(" does not have demand data for interval [{0}, {1}] seconds.", start, end));
        return period;
    }

    private static double ValueOrZero(IDictionary<long, double> values, long key)
    {
        return values == null || !values.TryGetValue(key, out double value) ? 0 : value;
    }

    /// <summary>
    /// Adds the amount to the existing value, or creates the entry when the key is absent.
    /// </summary>
    private static void AddValue(IDictionary<long, double> values, long key, double amount)
    {
        if (values.TryGetValue(key, out double value))
            values[key] = value + amount;
        else
            values[key] = amount;
    }

    /// <summary>Converts queue discharge interval volumes into queue length and bottleneck queue capacity profiles.</summary>
    public IList<CorridorSegmentInfo> AnalyzeFacility(IList<SegmentLaneSet> segments, int stepSeconds)
    {
        // A step of zero falls back to DefaultIterationCount. The negative check comes after the
        // empty-list return, so an empty corridor never throws for a bad step.
        if (stepSeconds == 0)
            stepSeconds = DefaultIterationCount;

        if (segments == null)
            throw new ArgumentNullException("segments");
        if (segments.Count == 0)
            return new List<CorridorSegmentInfo>();
        if (stepSeconds <= 0)
            throw new ArgumentOutOfRangeException("interval");

        IList<LaneCandidate> cases = BuildCases(segments);
        IList<CalibrationSettings> states = CreateInitialStates(cases);
        List<CorridorSegmentInfo> results = new List<CorridorSegmentInfo>(cases.Count);

        foreach (LaneCandidate candidate in cases)
        {
            CorridorSegmentInfo info = new CorridorSegmentInfo();
            info.Segment(candidate.GetSegment());
            info.LaneCount(candidate.GetSignalIndex());
            info.StartOffset(candidate.GetStartDistance());
            info.EndOffset(candidate.GetEndDistance());
            info.Length(CapacityCalculator.ComputeRatio(candidate.GetWeight(), candidate.GetSegmentLaneCount(), GetVehicleSpacing(candidate.GetSignalIndex())));
            results.Add(info);
        }

        // The first segment's periods define the time line, and FindPeriod requires every other
        // segment to have a period inside each one.
        List<TimeWindowSettings> periods = segments[0].GetLanes().OrderBy(k => k.StartTime).ThenBy(k => k.EndTime).ToList();
        foreach (TimeWindowSettings period in periods)
        {
            // Storage is recomputed with the spacing for this period's start, while the queue and
            // the waiting values carry over from the previous period.
            for (int ci = 0; ci < cases.Count; ci++)
                states[ci].SecondFactor = CapacityCalculator.ComputeRatio(cases[ci].GetWeight(), cases[ci].GetSegmentLaneCount(), GetVehicleSpacing(cases[ci].GetSignalIndex(), period.StartTime));

            IList<LinkStatistics> intervalResults = SimulateInterval(segments, cases, states, period.StartTime, period.EndTime, stepSeconds);
            for (int ci = 0; ci < results.Count; ci++)
                results[ci].Links().Add(intervalResults[ci]);
        }

        return results;
    }

    // Converts queue discharge demand into discharge, accumulating lane specific demand and discharge inside the interval.
    internal IList<LinkStatistics> ComputeResults(IList<SegmentLaneSet> segments, IList<CalibrationSettings> states, int start, int end, int stepSeconds)
    {
        // The caller owns the states and may pass states from a previous call, so queues continue
        // across calls.
        if (stepSeconds == 0)
            stepSeconds = DefaultIterationCount;

        IList<LaneCandidate> cases = BuildCases(segments);
        return SimulateInterval(segments, cases, states, start, end, stepSeconds);
    }

    /// <summary>
    /// Runs one interval and returns one statistics row per case. The interval is cut into steps of
    /// stepSeconds with a shorter last step; for example, 900 s with 120 s steps gives seven steps
    /// of 120 and one of 60. The states are updated in place.
    /// </summary>
    private IList<LinkStatistics> SimulateInterval(IList<SegmentLaneSet> segments, IList<LaneCandidate> cases, IList<CalibrationSettings> states, int start, int end, int stepSeconds)
    {
        if (segments == null)
            throw new ArgumentNullException("segments");
        if (cases == null)
            throw new ArgumentNullException("caseSegments");
        if (states == null)
            throw new ArgumentNullException("states");
        if (segments.Count == 0)
            return new List<LinkStatistics>();
        if (states.Count != cases.Count)
            throw new ArgumentException("State and case list lengths must match.");
        if (end <= start)
            throw new ArgumentException("End must be greater than start.");
        if (stepSeconds <= 0)
            throw new ArgumentOutOfRangeException("seconds");
        int count = cases.Count;
        FlowWindow[] demands = BuildSegmentDemands(segments, cases, start, end);
        // Scaling must run after the demands are built and before the steps, because every step
        // reads the scaled windows.
        ApplyDischargeScaling(cases, demands);
        double[] initialQueues = new double[count];
        Dictionary<long, double>[] initialOnRamp = new Dictionary<long, double>[count];
        Dictionary<long, double>[] initialOffRamp = new Dictionary<long, double>[count];
        // The held mainline demand and the waiting ramp volumes are snapshotted before stepping,
        // so each row can report both start and end values.
        for (int t = 0; t < count; t++)
        {
            initialQueues[t] = states[t].ThirdFactor;
            initialOnRamp[t] = new Dictionary<long, double>(states[t].PrimaryValues);
            initialOffRamp[t] = new Dictionary<long, double>(states[t].SecondaryValues);
        }

        SegmentAccumulator[] accumulators = new SegmentAccumulator[count];
        for (int t = 0; t < count; t++)
            accumulators[t] = new SegmentAccumulator();
        int current = start;
        int total = end - start;
        while (current < end)
        {
            int len = Math.Min(stepSeconds, end - current);
            AdvanceStep(cases, demands, states, accumulators, len, total);
            current += len;
        }

        List<LinkStatistics> results = new List<LinkStatistics>(count);
        for (int t = 0; t < count; t++)
        {
            LaneCandidate candidate = cases[t];
            // Unlike the per-step capacities, this is the capacity over the whole interval.
            double capacity = ComputeQueueDischargeCapacity(candidate, demands[t], total);
            LinkStatistics stats = new LinkStatistics { StartTime = start, EndTime = end };
            stats.SetTravelTime(demands[t].MinSpeed);
            stats.SetDelay(accumulators[t].GetLinkWeight());
            stats.SetStops(accumulators[t].GetSpillWeight());
            stats.SetThroughput(initialQueues[t]);
            stats.SetOccupancy(states[t].ThirdFactor);
            stats.SetDensity(states[t].FirstFactor);
            // Converts the queue into a length from the case weight, lane count and period
            // spacing.
            stats.QueueLength = CapacityCalculator.ComputeLimitedRate(candidate.GetWeight(), candidate.GetSegmentLaneCount(), states[t].FirstFactor, GetVehicleSpacing(candidate.GetSignalIndex(), start));
            stats.SetEmissions(states[t].SecondFactor);
            stats.SetMaxQueue(capacity);
            foreach (KeyValuePair<long, double> kv in demands[t].VolumeByLink)
            {
                long rampId = kv.Key;
                LinkMetrics row = new LinkMetrics();
                row.SetDuration(rampId);
                row.SetRate(kv.Value);
                row.SetWeight(ValueOrZero(accumulators[t].GetRampWeights(), rampId));
                row.SetOffset(ValueOrZero(initialOnRamp[t], rampId));
                row.SetScale(ValueOrZero(states[t].PrimaryValues, rampId));
                stats.GetVehicleMap()[rampId] = row;
            }

            // Off-ramp rows are written after on-ramp rows, so a ramp ID present in both keeps its
            // off-ramp row. Both kinds read the same shared ramp-weight totals.
            foreach (KeyValuePair<long, double> kv in demands[t].SpeedByLink)
            {
                long rampId = kv.Key;
                LinkMetrics row = new LinkMetrics();
                row.SetDuration(rampId);
                row.SetRate(kv.Value);
                row.SetWeight(ValueOrZero(accumulators[t].GetRampWeights(), rampId));
                row.SetOffset(ValueOrZero(initialOffRamp[t], rampId));
                row.SetScale(ValueOrZero(states[t].SecondaryValues, rampId));
                stats.GetVehicleMap()[rampId] = row;
            }

            results.Add(stats);
        }

        return results;
    }

    /// <summary>
    /// Advances every case by one step from upstream to downstream. Each case's served mainline
    /// flow limits what the case before it could pass through. Queue changes are applied only after
    /// all cases are resolved, so every case in the step sees start-of-step queues.
    /// </summary>
    private void AdvanceStep(IList<LaneCandidate> cases, FlowWindow[] demands, IList<CalibrationSettings> states, SegmentAccumulator[] accumulators, int stepSeconds, int totalSeconds)
    {
        int count = cases.Count;
        double[] capacity = new double[count];
        double[] available = new double[count];
        double[] mainlineOut = new double[count];
        double[] rampOut = new double[count];
        double[] served = new double[count];
        double[] downstreamDemand = new double[count];
        double[] throughFlow = new double[count];
        double[] exitFlow = new double[count];
        double[] departed = new double[count];
        // Capacity first, then limited by the room left in storage.
        for (int t = 0; t < count; t++)
            capacity[t] = ComputeQueueDischargeCapacity(cases[t], demands[t], stepSeconds);
        for (int t = 0; t < count; t++)
            available[t] = LimitByStorage(states[t].FirstFactor, states[t].SecondFactor, states[t].FourthFactor, capacity[t]);

        for (int t = 0; t < count; t++)
        {
            double upstreamStep = VolumeForStep(demands[t].Volume, stepSeconds, totalSeconds);
            double mainlineDemand;
            // The first case is fed by its held demand plus this step's share of upstream volume.
            // Later cases are fed by the flow the previous case sends onward.
            if (t == 0)
                mainlineDemand = states[t].ThirdFactor + upstreamStep;
            else
                mainlineDemand = downstreamDemand[t - 1];
            Dictionary<long, double> onRampDemand = BuildOnRampDemand(demands[t], states[t], stepSeconds, totalSeconds);
            double onRampTotal = onRampDemand.Values.Sum();
            double onRampStep = VolumeForStep(demands[t].MaxSpeed, stepSeconds, totalSeconds);
            double? mainlineShare = null;
            // In proportional mode the mainline gets its lane share. For example, 3 mainline lanes
            // and one ramp whose Index() is 1 give 3/(3+1) = 0.75.
            if (controlMode == ControlMode.DiscreteProportional && onRampDemand.Count > 0)
            {
                int mainlineLanes = Math.Max(1, t > 0 ? cases[t - 1].GetSegmentLaneCount() : cases[t].GetSegmentLaneCount());
                int rampLanes = onRampDemand.Keys.Sum(key =>
                {
                    TrackEntry ramp = cases[t].GetSegment().FindRamp(key);
                    return ramp == null ? 1 : Math.Max(1, ramp.Index());
                });
                mainlineShare = mainlineLanes / (double)(mainlineLanes + rampLanes);
            }

            AllocateCapacity(mainlineDemand, onRampTotal, available[t], upstreamStep, onRampStep, out double mainlineServed, out double rampServed, mainlineShare);
            mainlineOut[t] = mainlineServed;
            rampOut[t] = rampServed;
            // The previous case's through flow can be settled only now, once this case's accepted
            // mainline flow is known.
            if (t > 0 && OutflowRatio(demands[t - 1]) > 1e-6)
                ResolveOffRamps(t - 1, mainlineServed, served[t - 1], demands[t - 1], states[t - 1], accumulators[t - 1], throughFlow, exitFlow, departed, stepSeconds, totalSeconds);
            if (t == 0)
                states[t].ThirdFactor = Math.Max(0, mainlineDemand - mainlineServed);
            else
            {
                // Held demand for later cases grows by their own upstream share and falls by what
                // was served.
                double queuedDemand = states[t].ThirdFactor + upstreamStep;
                states[t].ThirdFactor = Math.Max(0, queuedDemand - mainlineServed);
            }

            DistributeOnRampFlow(onRampDemand, rampServed, states[t], accumulators[t]);
            // The case's queue is added to this step's arrivals, and the sum is capped by the
            // per-step capacity.
            double outflow = states[t].FirstFactor + mainlineServed + rampServed;
            served[t] = LimitOutflow(outflow, capacity[t]);
            double ratio = OutflowRatio(demands[t]);
            downstreamDemand[t] = served[t] * ratio;
            // A case with no through share sends everything to its off-ramps, so it is settled
            // here. Otherwise the last case is settled against its own onward demand, because
            // nothing downstream limits it.
            if (ratio <= 1e-6)
                ResolveOffRamps(t, 0, served[t], demands[t], states[t], accumulators[t], throughFlow, exitFlow, departed, stepSeconds, totalSeconds);
            if (t == count - 1 && ratio > 1e-6)
                ResolveOffRamps(t, downstreamDemand[t], served[t], demands[t], states[t], accumulators[t], throughFlow, exitFlow, departed, stepSeconds, totalSeconds);
        }

        for (int t = 0; t < count; t++)
        {
            // The queue gains the mainline and ramp flow admitted this step and loses the vehicles
            // that departed through or off.
            UpdateQueue(states[t], mainlineOut[t] + rampOut[t], departed[t]);
            SegmentAccumulator linkAccumulator = accumulators[t];
            linkAccumulator.SetLinkWeight(linkAccumulator.GetLinkWeight() + mainlineOut[t]);
            SegmentAccumulator spillAccumulator = accumulators[t];
            spillAccumulator.SetSpillWeight(spillAccumulator.GetSpillWeight() + throughFlow[t]);
        }

        // Departures are stored last, because LimitByStorage in the next step adds them back as
        // freed room.
        for (int t = 0; t < count; t++)
            states[t].FourthFactor = departed[t];
    }

    /// <summary>
    /// Each on-ramp's demand is its prorated arrivals plus what was left waiting. Ramps that have
    /// waiting vehicles but no volume this interval still count.
    /// </summary>
    private static Dictionary<long, double> BuildOnRampDemand(FlowWindow demand, CalibrationSettings state, int stepSeconds, int totalSeconds)
    {
        Dictionary<long, double> rampDemand = new Dictionary<long, double>();
        foreach (KeyValuePair<long, double> kvp in demand.VolumeByLink)
        {
            long rampId = kvp.Key;
            double arriving = VolumeForStep(kvp.Value, stepSeconds, totalSeconds);
            double waiting = ValueOrZero(state.PrimaryValues, rampId);
            rampDemand[rampId] = arriving + waiting;
        }

        foreach (KeyValuePair<long, double> kv in state.PrimaryValues)
        {
            if (!rampDemand.ContainsKey(kv.Key) && kv.Value > 0)
                rampDemand[kv.Key] = kv.Value;
        }

        return rampDemand;
    }

    // Allocates downstream demand proportionally between origin inflow and through mainline flow.
    private static void AllocateCapacity(double mainlineDemand, double rampDemand, double capacity, double mainlineWeight, double rampWeight, out double mainlineServed, out double rampServed, double? mainlineShare)
    {
        mainlineDemand = Math.Max(0, mainlineDemand);
        rampDemand = Math.Max(0, rampDemand);
        capacity = Math.Max(0, capacity);
        mainlineWeight = Math.Max(0, mainlineWeight);
        rampWeight = Math.Max(0, rampWeight);
        mainlineServed = 0;
        rampServed = 0;
        double totalDemand = mainlineDemand + rampDemand;
        // No demand or no capacity serves nothing. Demand within capacity is served in full, with
        // no weighting.
        if (totalDemand <= 0 || capacity <= 0)
            return;
        if (totalDemand <= capacity)
        {
            mainlineServed = mainlineDemand;
            rampServed = rampDemand;
            return;
        }

        double totalWeight = mainlineWeight + rampWeight;
        double mainlineFraction, rampFraction;
        if (mainlineShare.HasValue)
        {
            mainlineFraction = Math.Max(0, Math.Min(1, mainlineShare.Value));
            rampFraction = 1 - mainlineFraction;
        }
        else if (totalWeight > 0)
        {
            mainlineFraction = mainlineWeight / totalWeight;
            rampFraction = rampWeight / totalWeight;
        }
        else
        {
            mainlineFraction = mainlineDemand / totalDemand;
            rampFraction = rampDemand / totalDemand;
        }

        double mainlineTarget = capacity * mainlineFraction;
        double rampTarget = capacity * rampFraction;
        mainlineServed = Math.Min(mainlineDemand, mainlineTarget);
        rampServed = Math.Min(rampDemand, rampTarget);
        double remaining = capacity - mainlineServed - rampServed;
        if (remaining <= 0)
            return;
        double mainlineLeft = mainlineDemand - mainlineServed;
        double mainlineExtra = Math.Min(mainlineLeft, remaining);
        mainlineServed += mainlineExtra;
        remaining -= mainlineExtra;
        if (remaining <= 0)
            return;
        double rampLeft = rampDemand - rampServed;
        double rampExtra = Math.Min(rampLeft, remaining);
        rampServed += rampExtra;
    }

    /// <summary>
    /// Splits served ramp flow in proportion to each ramp's demand and keeps the rest waiting. For
    /// example, 12 served over demands of 15 and 5 gives 9 and 3, leaving 6 and 2 waiting.
    /// </summary>
    private static void DistributeOnRampFlow(Dictionary<long, double> rampDemand, double served, CalibrationSettings state, SegmentAccumulator accumulator)
    {
        if (rampDemand == null || rampDemand.Count == 0)
            return;
        double total = rampDemand.Values.Sum();
        foreach (KeyValuePair<long, double> kvp in rampDemand)
        {
            long rampId = kvp.Key;
            double demand = kvp.Value;
            double share = total > 0 ? served * demand / total : 0;
            share = Math.Min(demand, share);
            state.PrimaryValues[rampId] = Math.Max(0, demand - share);
            AddValue(accumulator.GetRampWeights(), rampId, share);
        }
    }

    /// <summary>
    /// The fraction of total demand that continues downstream, clamped to [0, 1]. For example, 2800
    /// through of 3400 gives about 0.82. A window with no total demand counts as all through.
    /// </summary>
    private static double OutflowRatio(FlowWindow demand)
    {
        if (demand == null)
            throw new ArgumentNullException("demand");
        if (demand.MinSpeed <= 0)
            return 1;
        double ratio = demand.Density / demand.MinSpeed;
        return Math.Max(0, Math.Min(1, ratio));
    }

    /// <summary>
    /// Splits the exit flow among the off-ramps by their share of the interval volume. What cannot
    /// be released yet stays waiting, floored at zero.
    /// </summary>
    private static void DistributeOffRampFlow(FlowWindow demand, CalibrationSettings state, SegmentAccumulator accumulator, double exitFlow, int stepSeconds, int totalSeconds)
    {
        if (demand.SpeedByLink.Count == 0)
            return;
        double total = demand.SpeedByLink.Values.Sum();
        foreach (KeyValuePair<long, double> kvp in demand.SpeedByLink)
        {
            long rampId = kvp.Key;
            double arriving = VolumeForStep(kvp.Value, stepSeconds, totalSeconds);
            double waiting = ValueOrZero(state.SecondaryValues, rampId);
            double pending = waiting + arriving;
            double released = 0;
            if (total > 0)
            {
                double share = kvp.Value / total;
                released = exitFlow * share;
            }

            state.SecondaryValues[rampId] = Math.Max(0, pending - released);
            AddValue(accumulator.GetRampWeights(), rampId, released);
        }
    }

    /// <summary>
    /// Vehicles keep the fixed through-to-exit ratio, so a downstream limit on through flow also
    /// holds back exits. For example, served 100, ratio 0.8 and downstream acceptance 60 give
    /// through 60, released 75 and exiting 15. The remaining 25 stay queued.
    /// </summary>
    private static void ResolveOffRamps(int index, double downstreamServed, double served, FlowWindow demand, CalibrationSettings state, SegmentAccumulator accumulator, double[] throughFlow, double[] exitFlow, double[] departed, int stepSeconds, int totalSeconds)
    {
        double ratio = OutflowRatio(demand);
        if (ratio <= 1e-6)
        {
            throughFlow[index] = 0;
            exitFlow[index] = served;
            departed[index] = served;
        }
        else
        {
            double through = Math.Min(downstreamServed, served * ratio);
            double released = through / ratio;
            released = Math.Min(served, released);
            double exiting = Math.Max(0, released - through);
            throughFlow[index] = through;
            exitFlow[index] = exiting;
            departed[index] = released;
        }

        DistributeOffRampFlow(demand, state, accumulator, exitFlow[index], stepSeconds, totalSeconds);
    }

    /// <summary>
    /// Holds one interval's per-case totals: mainline flow served, through flow passed on, and flow
    /// per ramp ID. SimulateInterval creates a fresh one for each interval.
    /// </summary>
    private sealed class SegmentAccumulator
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private double linkWeight; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private double spillWeight; [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private Dictionary<long, double> rampWeights = new Dictionary<long, double>();
        public SegmentAccumulator() { }
        public double GetLinkWeight() { return linkWeight; }
        public void SetLinkWeight(double value) { linkWeight = value; }
        public double GetSpillWeight() { return spillWeight; }
        public void SetSpillWeight(double value) { spillWeight = value; }
        public Dictionary<long, double> GetRampWeights() { return rampWeights; }
        public void SetRampWeights(Dictionary<long, double> value) { rampWeights = value; }
    }
}
