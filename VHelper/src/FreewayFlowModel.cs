/*
 * Models freeway traffic as a chain of pieces. CreateSegmentData cuts each allocated segment into
 * SegmentInfo pieces: Multiple segments, and Diverge segments with an interior off-ramp at least
 * 50 before their end, are cut at their ramps. Each piece gets a DelayStatistics record that
 * carries its state from one period to the next. For a period, BuildSegmentFlows turns lane-usage
 * volumes into per-piece IntervalSettings rates, ApplyDemandFactors scales them by link overrides,
 * and AdvanceStep moves flow downstream in sub-steps, splitting each piece's intake between
 * mainline and on-ramps and sending part of its output to off-ramps. EstimateFlows repeats this
 * for each period of the first allocation in time order, and BuildRecords flattens the results
 * into FreewaySegment2 rows. Statistics, settings and results are all matched to pieces by
 * position, so every step must rebuild the pieces from the same allocations list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

public sealed partial class FreewayFlowModel
{
    /// <summary>
    /// Per-lane base value that GetBaseCapacity returns when the segment's behavior type has no
    /// positive entry of its own; the constructor requires it to be above zero.
    /// </summary>
    private readonly double uniformLaneWidth;

    /// <summary>
    /// Passed to FlowCalculator for each piece's MaxDelay, the SegmentData width and the reported
    /// queue length; the constructor requires it to be above zero.
    /// </summary>
    private readonly double freeFlowSpeed;

    /// <summary>
    /// Per-behavior-type replacement for uniformLaneWidth, keyed by LinkBehaviorTypeID; an entry at
    /// or below 0 is ignored and the uniform value is used instead.
    /// </summary>
    private readonly IReadOnlyDictionary<int, double> laneWidthsByBehavior;

    /// <summary>
    /// Validated copies of the caller's overrides, keyed by segment index, which is the position of
    /// the allocation in the list passed to CreateSegmentData.
    /// </summary>
    private readonly IReadOnlyDictionary<int, LinkOverride> linkOverrides;

    /// <summary>
    /// Both scalar arguments must be strictly positive. A null behavior map or a null override map
    /// becomes an empty map.
    /// </summary>
    public FreewayFlowModel(
        double uniformLaneWidthCm = 2100.0,
        double freeFlowSpeedMetersPerSecond = 25.0,
         IReadOnlyDictionary <int, double>
            behaviorSpecificLaneWidths = null,
           IReadOnlyDictionary <int, LinkOverride> linkCalibrationSettings = null)
    {
        if (uniformLaneWidthCm <= 0.0)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114355852));
        }
        if (freeFlowSpeedMetersPerSecond <= 0.0)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114355857));
        }
        uniformLaneWidth = uniformLaneWidthCm;
        freeFlowSpeed = freeFlowSpeedMetersPerSecond;
        // The behavior map is kept as the same dictionary object, so later changes the caller
        // makes to it are seen by GetBaseCapacity.
        laneWidthsByBehavior = behaviorSpecificLaneWidths ?? new Dictionary<int, double>();
        Dictionary<int, LinkOverride> dictionary = new Dictionary<int, LinkOverride>();
        if (linkCalibrationSettings != null)
        {
            foreach (KeyValuePair<int, LinkOverride> linkCalibrationSetting in linkCalibrationSettings)
            {
                LinkOverride value = linkCalibrationSetting.Value;
                // A null override, or a demand or capacity factor that is NaN, infinite or
                // negative, is rejected. A factor of exactly zero is accepted.
                if (value == null)
                {
                    throw new ArgumentException(StringTable.Lookup(114355942) + string.Format(StringTable.Lookup(114355913), linkCalibrationSetting.Key), StringTable.Lookup(114355759));
                }
                if (double.IsNaN(value.GetDemandFactor()) || double.IsInfinity(value.GetDemandFactor()) || value.GetDemandFactor() < 0.0)
                {
                    throw new ArgumentOutOfRangeException(StringTable.Lookup(114355764), StringTable.Lookup(114355769));
                }
                if (double.IsNaN(value.GetCapacityFactor()) || double.IsInfinity(value.GetCapacityFactor()) || value.GetCapacityFactor() < 0.0)
                {
                    throw new ArgumentOutOfRangeException(StringTable.Lookup(114355819), StringTable.Lookup(114355824));
                }
                // Each accepted override is rebuilt as a new LinkOverride holding just its two
                // factors, so the model does not keep the caller's instances.
                LinkOverride copy = new LinkOverride();
                copy.SetDemandFactor(value.GetDemandFactor());
                copy.SetCapacityFactor(value.GetCapacityFactor());
                dictionary[linkCalibrationSetting.Key] = copy;
            }
        }
        linkOverrides = dictionary;
    }

    /// <summary>
    /// Returns the LinkBehaviorTypeID entry from laneWidthsByBehavior when one exists and is above
    /// zero, and uniformLaneWidth otherwise. With the default 2100 and an entry of 1800 the result
    /// is 1800. An entry of 0, or no entry, gives 2100.
    /// </summary>
    private double GetBaseCapacity(
        FreewaySegment segment)
    {
        var speedMetersPerSecond =
            uniformLaneWidth;

        if
        (
            laneWidthsByBehavior.TryGetValue
            (
                segment.LinkBehaviorTypeID,
                out var behaviorSpecificWidth
            )
            &&
            behaviorSpecificWidth > 0.0
        )
        {
            speedMetersPerSecond =
            behaviorSpecificWidth;
        }

        return
            speedMetersPerSecond;
    }

    /// <summary>
    /// Looks the piece up by its segment index, so every piece cut from one segment shares the same
    /// override. Returns null when no override was configured for that index; callers treat null as
    /// factors of 1.
    /// </summary>
    private LinkOverride GetLinkOverride(
        SegmentInfo data)
    {
        if (data == null)
        {
            throw new ArgumentNullException
            (StringTable.Lookup(114356128));
        }

        linkOverrides.TryGetValue
        (
            data.GetSegmentIndex(),
            out var calibrationSetting
        );

        return
            calibrationSetting;
    }

    /// <summary>
    /// Gives a piece's capacity for a span of durationSeconds. The GetBaseCapacity value is
    /// multiplied by the ComputeCapacityFactor multiplier and by the override's capacity factor,
    /// then handed to FlowCalculator.CalculateFlow with the lane count and the span. AdvanceStep
    /// calls this once per step with the step length. ComputeIntervalResults calls it once per
    /// period with the period length, for the reported ratio.
    /// </summary>
    private double ComputeCapacity(
        SegmentInfo data,
        IntervalSettings modeInput,
        int durationSeconds)
    {
        if (data == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114356149));
        }

        if (modeInput == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114356154));
        }

        LinkOverride calibrationSetting =
    this.GetLinkOverride(data);

        // Only the capacity factor is read here; the demand factor is applied separately by
        // ApplyDemandFactors. A missing override counts as 1.0.
        var demandMultiplier =
            calibrationSetting?.GetCapacityFactor() ?? 1.0;

        // The constructor rejects negative factors, so this branch is reached by a factor of zero,
        // which makes the piece's capacity 0 without further computation.
        if (demandMultiplier <= 0.0)
        {
            return 0.0;
        }

        // The busiest off-ramp's hourly flow per ramp lane is what ComputeCapacityFactor receives
        // as its speedMetersPerSecond argument. That argument drives RampFlowReduction and
        // HighRampFlowReduction.
        var speedMetersPerSecond =
            GetMaxRampFlowPerLane(data, modeInput);

        // The piece length goes in as the start-position argument. The first, second and third
        // rates go in as upstream demand, on-ramp demand and off-ramp demand. Passing false skips
        // the lane-drop step, so the trailing 1 has no effect in this call.
        var mergeThresholdMultiplier =
            ComputeCapacityFactor
            (
                data.GetSegment().SegmentType,
                data.GetLaneCount(),
                data.GetLength(),
                modeInput.GetFirstRate(),
                modeInput.GetSecondRate(),
                modeInput.GetThirdRate(),
                speedMetersPerSecond,
                false,
                1
            );

        // Example: a base of 2100, a multiplier of 0.952 and a capacity factor of 1.0 give 1999.2,
        // which is then passed to CalculateFlow.
        var maximumFlowSingleVehiclePerHour =
            this.GetBaseCapacity(data.GetSegment())
            *
            mergeThresholdMultiplier
            *
            demandMultiplier;

        return
            FlowCalculator.CalculateFlow
            (
                data.GetLaneCount(),
                durationSeconds,
                maximumFlowSingleVehiclePerHour
            );
    }

    /// <summary>
    /// Returns the highest hourly flow per ramp lane among the off-ramps listed in TimeSeriesB.
    /// Each volume is turned into an hourly rate using the EndTime minus StartTime span, then
    /// divided by that ramp's lane count.
    /// </summary>
    private static double GetMaxRampFlowPerLane(
  SegmentInfo data,
  IntervalSettings modeInput)
    {
        var rampCountChangeCount =
    modeInput.EndTime
    -
    modeInput.StartTime;

        // A span of zero or less, or no off-ramp entries at all, returns 0 before any division is
        // made.
        if
        (
            rampCountChangeCount
            <= 0
            ||
            modeInput.GetTimeSeriesB().Count == 0
        )
        {
            return 0.0;
        }

        var rampThroughputVehiclePerHourPerLane = 0.0;
        foreach (var rampExitFlowVehiclesPerHour in modeInput.GetTimeSeriesB())
        {
            // A ramp with no matching entry in RampNumLanes, or with a listed lane count below 1,
            // counts as one lane.
            var rampNumberOfLanes = 1;

            var rampIndex =
                data.GetSegment().RampIDs
                    .IndexOf
                    (
                        rampExitFlowVehiclesPerHour.Key
                    );

            if
            (
                rampIndex >= 0
                &&
                rampIndex
                <
                data.GetSegment().RampNumLanes.Count
            )
            {
                rampNumberOfLanes =
                    Math.Max
                    (
                        1,
                        data.GetSegment().RampNumLanes[
                            rampIndex
                        ]
                    );
            }

            // Example: 300 vehicles over a 900 second span become 300 × 3600 / 900 = 1200 per
            // hour. On a two-lane ramp that is 600 per lane.
            var perLaneFlowVehiclePerHour =
                rampExitFlowVehiclesPerHour.Value
                *
                3600.0
                /
                rampCountChangeCount;

            var throughputVehiclePerHourPerLane =
                perLaneFlowVehiclePerHour
                /
                rampNumberOfLanes;

            // The maximum is kept, not the sum, so ramps at 600 and 400 per lane yield 600.
            rampThroughputVehiclePerHourPerLane =
                Math.Max
                (
                    rampThroughputVehiclePerHourPerLane,
                    throughputVehiclePerHourPerLane
                );
        }

        return
            rampThroughputVehiclePerHourPerLane;
    }

    /// <summary>
    /// Multiplies, in place, every rate and every ramp volume of a piece's settings by that piece's
    /// override demand factor. modeInputs must be parallel to mapperData, as BuildSegmentFlows
    /// returns it. BuildSegmentFlows creates new settings on each call, so the scaling does not
    /// compound across periods. All pieces cut from one segment receive the same factor.
    /// </summary>
    private void ApplyDemandFactors(
        IList<SegmentInfo> mapperData,
        IntervalSettings[] modeInputs)
    {
        for
        (
            var mapperIndex = 0;
            mapperIndex < mapperData.Count;
            mapperIndex++
        )
        {
            var calibrationSetting =
                this.GetLinkOverride(
                    mapperData[mapperIndex]);

            // A piece is left as it is when it has no override, or when
            // NumericExtensions.IsWithinTolerance accepts its demand factor against 1.0 at 1e-06.
            if
            (
                calibrationSetting == null
                ||
                NumericExtensions.IsWithinTolerance
                (
                    calibrationSetting.GetDemandFactor(),
                    1.0,
                    1e-06,
                    false
                )
            )
            {
                continue;
            }

            var multiplier =
                calibrationSetting.GetDemandFactor();

            // Example: a factor of 1.2 turns a first rate of 3000 into 3600 and an on-ramp volume
            // of 400 into 480.
            var input =
                modeInputs[mapperIndex];

            input.SetFirstRate(input.GetFirstRate() * multiplier);
            input.SetSecondRate(input.GetSecondRate() * multiplier);
            input.SetThirdRate(input.GetThirdRate() * multiplier);
            input.SetFourthRate(input.GetFourthRate() * multiplier);
            input.SetFifthRate(input.GetFifthRate() * multiplier);

            // The keys are copied to a list first, so the loop does not enumerate the same
            // dictionary whose values it writes back.
            foreach (
                var rampId in
                input.GetTimeSeriesA().Keys.ToList()
            )
            {
                input.GetTimeSeriesA()[rampId] *= multiplier;
            }

            foreach (
                var rampId in
                input.GetTimeSeriesB().Keys.ToList()
            )
            {
                input.GetTimeSeriesB()[rampId] *= multiplier;
            }
        }
    }

    /// <summary>
    /// Returns a multiplier between 0.5 and 1.0 for the base capacity. It adds reductions for the
    /// segment type, which depend on the on- and off-ramp shares of the upstream demand and on the
    /// position argument, plus terms for heavy off-ramp flow. It caps their sum at 0.35 and applies
    /// it to an optional lane-drop ratio. A lane count of zero or less gives 1.0.
    /// </summary>
    internal static double ComputeCapacityFactor(
      FreewaySegmentType segmentType,
      int numberOfLanes,
      double startPositionMeters,
      double upstreamTrafficDemandVehiclePerHour,
      double primaryRampDemandVehiclePerHour,
      double readOnlyRequirementRampDemandVehiclePerHour,
      double speedMetersPerSecond,
      bool hasReadOnlyMergeRamps,
      int reportedFramework)
    {
        // Protects the 2.0 / numberOfLanes division and the lane-ratio division below; zero or
        // negative lanes mean no reduction.
        if (numberOfLanes <= 0)
        {
            return 1.0;
        }

        var multiplier = 1.0;

        bool laneDropInterferenceMultiplier =
            hasReadOnlyMergeRamps;

        if
        (
            laneDropInterferenceMultiplier
        )
        {
            // Example: 3 lanes with reportedFramework 1 leave 2, so the multiplier becomes 2/3.
            // Dropping as many lanes as exist, or more, gives 0 here, and the final clamp lifts
            // that to 0.5.
            var requestedLane =
                Math.Max
                (
                    0,
                    numberOfLanes
                    -
                    reportedFramework
                );

            var laneRemainRatio =
                (double)
                requestedLane
                /
                numberOfLanes;

            multiplier =
                Math.Min
                (
                    multiplier,
                    laneRemainRatio
                );
        }

        // Both shares are taken against the upstream demand. upstreamUtilization is the on-ramp
        // demand over it, and primaryRampUtilization is the off-ramp demand over it. Each share is
        // capped at 1, and is 0 when either input is not positive. Example: upstream 3000 with 600
        // on and 300 off gives 0.2 and 0.1.
        var upstreamUtilization =
            Utilization
            (
                primaryRampDemandVehiclePerHour,
                upstreamTrafficDemandVehiclePerHour
            );

        var primaryRampUtilization =
            Utilization
            (
                readOnlyRequirementRampDemandVehiclePerHour,
                upstreamTrafficDemandVehiclePerHour
            );

        // Weakens the type-specific terms on wide roads: 1 or 2 lanes give 1.0, 3 lanes give 0.667
        // and 4 lanes give 0.5.
        var laneRatioPenalty =
            Math.Min
            (
                1.0,
                2.0 / numberOfLanes
            );

        double baseCapacity;

        // Merge uses the on-ramp share and Diverge the off-ramp share. Weave and Multiple use both
        // shares through WeaveReduction, which applies the lane ratio itself only in its fallback
        // branches.
        switch
        (
            segmentType
        )
        {
            case FreewaySegmentType.Merge:
                baseCapacity =
                    MergeReduction
                    (
                        startPositionMeters,
                        upstreamUtilization
                    )
                    * laneRatioPenalty;
                break;

            case FreewaySegmentType.Diverge:
                baseCapacity =
                    DivergeReduction
                    (
                        startPositionMeters,
                        primaryRampUtilization
                    )
                    * laneRatioPenalty;
                break;

            case FreewaySegmentType.Weave:
            case FreewaySegmentType.Multiple:
                baseCapacity =
                    WeaveReduction
                    (
                        startPositionMeters,
                        upstreamUtilization,
                        primaryRampUtilization,
                        laneRatioPenalty
                    );
                break;
            // A Basic segment, or any other type, starts with no type-specific reduction but can
            // still receive the heavy off-ramp term below.
            case FreewaySegmentType.Basic:
            default:
                baseCapacity = 0.0;
                break;
        }

        var readOnlyRequirementPenalty =
            0.0;

        // Only Diverge, Weave and Multiple get the RampFlowReduction term. Its lane scaling is
        // held at 0.75 or more, so it weakens less on wide roads than the other terms.
        bool readOnlyRequirementRequired =
            segmentType == FreewaySegmentType.Diverge
            ||
            segmentType == FreewaySegmentType.Weave
            ||
            segmentType == FreewaySegmentType.Multiple;

        if
        (
            readOnlyRequirementRequired
        )
        {
            readOnlyRequirementPenalty =
                RampFlowReduction
                (
                    startPositionMeters,
                    speedMetersPerSecond
                )
                * Math.Max
                (
                    0.75,
                    laneRatioPenalty
                );
        }

        // Added for every segment type. It stays zero until the off-ramp flow argument reaches
        // 1500.
        var downstreamCapacity =
            HighRampFlowReduction
            (
                speedMetersPerSecond
            );

        baseCapacity +=
            downstreamCapacity
            * laneRatioPenalty;

        baseCapacity +=
            readOnlyRequirementPenalty;

        // Example: a merge term of 0.048 with no other terms stays 0.048. Terms adding up to 0.5
        // are cut to 0.35, so these reductions alone take at most 35% of capacity.
        baseCapacity =
            Math.Max
            (
                0.0,
                Math.Min
                (
                    0.35,
                    baseCapacity
                )
            );

        // Example: a lane ratio of 1.0 with a reduction of 0.048 gives 0.952. A lane ratio of 2/3
        // with a reduction of 0.35 gives 0.433, which the clamp below raises to 0.5.
        multiplier *=
            1.0
            -
            baseCapacity;

        return
            Math.Max
            (
                0.5,
                Math.Min
                (
                    1.0,
                    multiplier
                )
            );
    }

    /// <summary>
    /// Merge reduction, at most 0.12. A 0.08 term needs both a position within 1500 (full up to
    /// 500) and an on-ramp share above 0.05 (full from 0.30). A 0.04 term grows with shares from
    /// 0.20 to 0.45, whatever the position. Example: position 400 and share 0.2 give 0.08 × 1 × 0.6
    /// + 0 = 0.048.
    /// </summary>
    private static double MergeReduction(
        double startPositionMeters,
        double upstreamUtilization)
    {
        var startPositionPenalty =
            DecreasingRamp
            (
                startPositionMeters,
                500.0,
                1500.0
            );

        var lowUtilizationBonus =
            IncreasingRamp
            (
                upstreamUtilization,
                0.05,
                0.30
            );

        var targetHighUtilizationBonus =
            IncreasingRamp
            (
                upstreamUtilization,
                0.20,
                0.45
            );

        return
            0.08
            * startPositionPenalty
            * lowUtilizationBonus
            +
            0.04
            * targetHighUtilizationBonus;
    }

    /// <summary>
    /// Diverge reduction, at most 0.16. It has the same position-weighted 0.08 term as
    /// MergeReduction, applied to the off-ramp share. Its position-free term weighs 0.08 and grows
    /// between shares 0.25 and 0.60. Example: position 1000 and share 0.4 give 0.08 × 0.5 × 1 +
    /// 0.08 × 0.4286 ≈ 0.074.
    /// </summary>
    private static double DivergeReduction(
double startPositionMeters,
double primaryRampUtilization)
    {
        var startPositionPenalty =
            DecreasingRamp
            (
                startPositionMeters,
                500.0,
                1500.0
            );

        var lowUtilizationBonus =
            IncreasingRamp
            (
                primaryRampUtilization,
                0.05,
                0.30
            );

        var targetHighUtilizationBonus =
            IncreasingRamp
            (
                primaryRampUtilization,
                0.25,
                0.60
            );

        return
            0.08
            * startPositionPenalty
            * lowUtilizationBonus
            +
            0.08
            * targetHighUtilizationBonus;
    }

    /// <summary>
    /// Reduction of up to 0.40, driven by the hourly per-lane off-ramp flow from
    /// GetMaxRampFlowPerLane. It is full for positions up to 500 and fades out by 2000. It grows
    /// from zero at a flow of 1000 to full at 1500. Example: position 1250 and flow 1250 give 0.40
    /// × 0.5 × 0.5 = 0.10.
    /// </summary>
    private static double RampFlowReduction(
      double startPositionMeters,
      double readOnlyRequirementUtilization)
    {
        var completionPotential =
            DecreasingRamp
            (
                startPositionMeters,
                500.0,
                2000.0
            );

        // At a position of 2000 or more, or at a non-positive one, the flow term is skipped.
        if
        (
            completionPotential <= 0.0
        )
        {
            return 0.0;
        }

        var reductionStrength =
            IncreasingRamp
            (
                readOnlyRequirementUtilization,
                1000.0,
                1500.0
            );

        return
            0.40
            *
            completionPotential
            *
            reductionStrength;
    }

    /// <summary>
    /// With both on- and off-ramp shares present, the reduction is (0.05 + 0.10 × position weight)
    /// times a ramp on the combined share from 0.10 to 0.60. That result is at most 0.15 and is not
    /// scaled by the lane ratio. With only one kind of share it falls back to the merge or diverge
    /// formula times laneRatioPenalty, and with neither it is zero.
    /// </summary>
    private static double WeaveReduction(
        double startPositionMeters,
        double upstreamUtilization,
        double primaryRampUtilization,
        double laneRatioPenalty)
    {
        if
        (
            upstreamUtilization > 0.0
            &&
            primaryRampUtilization > 0.0
        )
        {
            var completionPotential =
                DecreasingRamp
                (
                    startPositionMeters,
                    500.0,
                    2000.0
                );

            // Example: shares 0.2 and 0.1 at position 800 give a combined share of 0.3, a ramp
            // value of 0.4 and a position weight of 0.8, so (0.05 + 0.08) × 0.4 = 0.052.
            var combinedUtilization =
                Math.Min
                (
                    1.0,
                    upstreamUtilization
                    +
                    primaryRampUtilization
                );

            var lowCombinedUtilizationBonus =
                IncreasingRamp
                (
                    combinedUtilization,
                    0.10,
                    0.60
                );

            return
                (0.05 + 0.10 * completionPotential)
                *
                lowCombinedUtilizationBonus;
        }

        if
        (
            upstreamUtilization > 0.0
        )
        {
            return
                MergeReduction
                (
                    startPositionMeters,
                    upstreamUtilization
                )
                * laneRatioPenalty;
        }

        if
        (
            primaryRampUtilization > 0.0
        )
        {
            return
                DivergeReduction
                (
                    startPositionMeters,
                    primaryRampUtilization
                )
                * laneRatioPenalty;
        }

        return 0.0;
    }

    /// <summary>
    /// Extra reduction once the off-ramp flow argument reaches 1500. It jumps to 0.03 there and
    /// rises linearly to 0.12 at 2200 and above. Example: 1850 gives 0.03 + 0.09 × 0.5 = 0.075.
    /// </summary>
    private static double HighRampFlowReduction(
  double utilization)
    {
        if
        (
            utilization
            <
            1500.0
        )
        {
            return 0.0;
        }

        var completionStrength =
            IncreasingRamp
            (
                utilization,
                1500.0,
                2200.0
            );

        return
            0.03
            +
            0.09 * completionStrength;
    }

    /// <summary>
    /// Share of demand in capacity, capped at 1. Non-positive inputs give 0, so empty periods add
    /// no reduction and the division never sees zero.
    /// </summary>
    private static double Utilization(
        double demand,
        double capacity)
    {
        if
        (
            demand <= 0.0
            ||
            capacity <= 0.0
        )
        {
            return 0.0;
        }

        return
            Math.Min
            (
                1.0,
                demand / capacity
            );
    }

    /// <summary>
    /// A weight that is 1 for 0 &lt; x ≤ completeBelow, falls linearly to 0 at zeroAbove, and is 0
    /// outside that range. Because of the x ≤ 0 check, a piece of zero or negative length gets no
    /// position-based reduction.
    /// </summary>
    private static double DecreasingRamp(
double x,
double completeBelow,
double zeroAbove)
    {
        if
        (
            x <= 0.0 ||
            x >= zeroAbove
        )
        {
            return 0.0;
        }

        if
        (
            x <= completeBelow
        )
        {
            return 1.0;
        }

        // Example: x = 1000 with bounds 500 and 1500 gives 500 / 1000 = 0.5.
        return
            (zeroAbove - x)
            /
            (zeroAbove - completeBelow);
    }

    /// <summary>
    /// The mirror of DecreasingRamp: 0 up to zeroBelow, 1 from completeAbove, and linear in
    /// between; negative x simply gives 0. Example: x = 0.2 with bounds 0.05 and 0.30 gives 0.15 /
    /// 0.25 = 0.6.
    /// </summary>
    private static double IncreasingRamp(
        double x,
        double zeroBelow,
        double completeAbove)
    {
        if
        (
            x <= zeroBelow
        )
        {
            return 0.0;
        }

        if
        (
            x >= completeAbove
        )
        {
            return 1.0;
        }

        return
            (
                x - zeroBelow
            )
            /
            (completeAbove - zeroBelow);
    }

    /// <summary>
    /// Builds one IntervalSettings per piece for the window from selectedSourceStart to
    /// selectedSourceEnd, stored at the piece's GetIndex position. mapperData must come from
    /// CreateSegmentData on the same allocations, so that every slot is filled. Allocations are
    /// walked in order, and each one's downstream volume is kept for the next, so a split Multiple
    /// segment can start from the upstream outflow.
    /// </summary>
    internal IntervalSettings[] BuildSegmentFlows(
      IList<LaneSegment2> allocations,
      IList<SegmentInfo> mapperData,
      int selectedSourceStart,
      int selectedSourceEnd)
    {
        if (allocations == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114356111));
        }
        if (mapperData == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114356116));
        }

        var outputs = new IntervalSettings[mapperData.Count];

        // Fifth rate of the previous allocation, or null before the first allocation has been
        // processed. Only split Multiple segments read it.
        double? sectionCapacityStagger = null;

        for
        (
            var allocationIndex = 0;
            allocationIndex < allocations.Count;
            allocationIndex++
        )
        {
            var allocation =
                allocations[allocationIndex];

            var segment =
                allocation.GetSegment();

            // Picks the first lane usage that covers the whole window; if none does, FindUsage
            // throws, so every allocation needs data for every requested window.
            var usage =
                FindUsage
                (
                    allocation,
                    selectedSourceStart,
                    selectedSourceEnd
                );

            // This allocation's pieces in downstream order. CreateSegmentData numbers them
            // consecutively, so ordering by index keeps their order by position.
            var datasets =
                mapperData
                    .Where
                    (
                        data =>
                            data.GetSegmentIndex()
                            ==
                            allocationIndex
                    )
                    .OrderBy
                    (
                        data => data.GetIndex()
                    )
                    .ToList();

            // Every allocation must own at least one piece in mapperData.
            if
            (
                datasets.Count
                == 0
            )
            {
                throw new InvalidOperationException
                (StringTable.Lookup(114356121) + string.Format(StringTable.Lookup(114356180), segment.LinkID));
            }

            // A segment that stays whole is solved directly from its ramps and its usage slot. Its
            // settings carry the usage's own StartTime and EndTime rather than the requested
            // window.
            if
            (
                datasets.Count
                == 1
            )
            {
                var calculatedInput =
                    SegmentFlowSolver.Solve
                    (
                        segment,
                        usage
                    );

                outputs[
                        datasets[0].GetIndex()
                    ] = calculatedInput;
                sectionCapacityStagger =
                    new double?(calculatedInput.GetFifthRate());
                continue;
            }

            double mutualArrivalCapacity;

            // For a split Multiple segment, the mainline arrival is the upstream allocation's
            // outflow when there is one. Otherwise it is rebuilt from the slot, floored at 0: slot
            // 3000 with 400 on and 600 off gives 3200.
            if
            (
                segment.SegmentType
                ==
                (FreewaySegmentType.Multiple)
            )
            {
                if
                (
                    sectionCapacityStagger
                        .HasValue
                )
                {
                    mutualArrivalCapacity =
                      sectionCapacityStagger.Value;
                }
                else
                {
                    var downstreamRampArrivals =
                        SumRampVolumes
                        (
                            segment,
                            usage,
                            true
                        );

                    var exitArrivals =
                        SumRampVolumes
                        (
                            segment,
                            usage,
                            false
                        );

                    mutualArrivalCapacity =
                        Math.Max
                        (
                            0.0,
                            usage.GetSlot()
                            -
                            downstreamRampArrivals
                            +
                            exitArrivals
                        );
                }
            }
            else
            {
                // A split Diverge segment takes its mainline arrival from SegmentFlowSolver, whose
                // fourth rate is the slot minus the on-ramp volume.
                var calculatedInput =
                    SegmentFlowSolver.Solve
                    (
                        segment,
                        usage
                    );

                mutualArrivalCapacity =
                    calculatedInput
                        .GetFourthRate();
            }

            // Pieces are chained: each starts from the previous piece's downstream volume, adds
            // its own on-ramps and removes its own off-ramps. Example: an arrival of 3000, then a
            // piece with a 600 off-ramp, then a piece with a 200 on-ramp give fifth rates of 2400
            // and 2600.
            foreach
            (
                var data in datasets
            )
            {
                var input =
                    new IntervalSettings
                    {
                        StartTime =
                            selectedSourceStart,

                        EndTime =
                            selectedSourceEnd
                    };

                input.SetFourthRate
                (
                    mutualArrivalCapacity
                );

                foreach
                (
                    var rampId
                    in data.GetOnRampIds()
                )
                {
                    var result =
                        GetRampVolume
                        (
                            usage,
                            rampId
                        );

                    // Every on-ramp of the piece gets an entry, with 0 when the usage has no
                    // volume for it, so later steps see all of the piece's on-ramps.
                    input.GetTimeSeriesA()[rampId] =
                        result;

                    input.SetSecondRate
                    (
                        input.GetSecondRate()
                        +
                        result
                    );
                }

                // The first rate is the mainline arrival plus the on-ramp total that was just
                // summed.
                input.SetFirstRate
                (
                    mutualArrivalCapacity
                    +
                    input.GetSecondRate()
                );

                foreach
                (
                    var rampId
                    in data.GetOffRampIds()
                )
                {
                    var result =
                        GetRampVolume
                        (
                            usage,
                            rampId
                        );

                    input.GetTimeSeriesB()[rampId] =
                        result;

                    input.SetThirdRate
                    (
                        input.GetThirdRate()
                        +
                        result
                    );
                }

                // The downstream volume is floored at 0 when the off-ramp volume exceeds what
                // entered the piece.
                input.SetFifthRate
                (
                    Math.Max
                    (
                        0.0,
                        input.GetFirstRate()
                        -
                        input.GetThirdRate()
                    )
                );

                outputs[
                        data.GetIndex()
                    ] = input;

                // This piece's downstream volume becomes the next piece's mainline arrival.
                mutualArrivalCapacity =
                    input.GetFifthRate();
            }

            // After the loop this holds the last piece's downstream volume, which a following
            // split Multiple segment reads.
            sectionCapacityStagger =
                new double?(mutualArrivalCapacity);
        }

        return
            outputs;
    }

    /// <summary>
    /// Volume for a ramp taken from the usage's offsets, or 0 when the ramp has no entry there.
    /// </summary>
    private static double GetRampVolume(
        LaneItem usage,
        long rampId)
    {
        if (usage == null)
        {
            throw new ArgumentNullException
            (StringTable.Lookup(114356021));
        }

        return
            usage.GetOffsets().TryGetValue
            (
                rampId,
                out var value
            )
                ? value
                : 0.0;
    }

    /// <summary>
    /// Sums the usage volumes of the segment's on-ramps when the flag is true, or of its off-ramps
    /// when it is false. Ramps that RampClassifier counts as neither are skipped. RampTypes is read
    /// at the same index as RampIDs, so the two lists must be parallel.
    /// </summary>
    private static double SumRampVolumes(
        FreewaySegment segment,
        LaneItem usage,
        bool primaryRampArrivals)
    {
        if (segment == null)
        {
            throw new ArgumentNullException
            (StringTable.Lookup(114356026));
        }

        if (usage == null)
        {
            throw new ArgumentNullException
            (StringTable.Lookup(114355983));
        }

        var arrivalRampTotal = 0.0;

        for
        (
            var rampIndex = 0;
            rampIndex
            <
            segment.RampIDs.Count;
            rampIndex++
        )
        {
            var rampType =
                segment.RampTypes[
                    rampIndex];

            var matchesArrivalDirection =
                primaryRampArrivals
                    ? RampClassifier.IsOnRamp(rampType)
                    : RampClassifier.IsOffRamp(rampType);

            if
            (
                !matchesArrivalDirection
            )
            {
                continue;
            }

            var rampId =
                segment.RampIDs[
                    rampIndex];

            arrivalRampTotal +=
                GetRampVolume
                (
                    usage,
                    rampId
                );
        }

        return
            arrivalRampTotal;
    }

    /// <summary>
    /// Turns allocations into the ordered piece list that every other step indexes by position. A
    /// split segment contributes several pieces in position order; any other segment contributes
    /// one. Each piece stores its allocation's position as its segment index. The final pass
    /// numbers pieces from 0 to n−1, which is the slot BuildSegmentFlows writes to and the order
    /// every DelayStatistics list must follow.
    /// </summary>
    internal static IList<SegmentInfo> CreateSegmentData(
      IList<LaneSegment2> allocations)
    {
        if (allocations == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114355988));
        }

        var items = new List<SegmentInfo>();
        for (var i = 0; i < allocations.Count; i++)
        {
            FreewaySegment segment = allocations[i].GetSegment();
            if (RequiresSplit(segment))
            {
                AddSplitSegmentData(segment, i, items);
            }
            else
            {
                AddSegmentData(segment, i, items);
            }
        }
        // Numbering happens after all pieces exist, so indices run across allocations without
        // gaps.
        for (var j = 0; j < items.Count; j++)
        {
            items[j].SetIndex(j);
        }
        return items;
    }

    /// <summary>
    /// A Multiple segment is split whatever its ramps are. A Diverge segment is split only when an
    /// off-ramp lies strictly inside it with at least 50 of length after it. Every other type stays
    /// whole.
    /// </summary>
    private static bool RequiresSplit(
        FreewaySegment segment)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114355993));
        }

        if (segment.SegmentType == FreewaySegmentType.Multiple)
        {
            return true;
        }

        if (segment.SegmentType == FreewaySegmentType.Diverge)
        {
            for (var i = 0; i < segment.RampIDs.Count; i++)
            {
                if
                (
                    !RampClassifier.IsOffRamp(segment.RampTypes[i])
                    )
                {
                    continue;
                }

                var rampPosition = segment.RampPositions[i];

                if
                (
                    rampPosition <= segment.StartPosition
                    ||
                    rampPosition >= segment.EndPosition
                    )
                {
                    continue;
                }

                var downstreamDistance =
                    segment.EndPosition
                    -
                    rampPosition;

                // Example: a segment from 0 to 400 with an off-ramp at 360 has 40 left after it
                // and stays whole; with the off-ramp at 300 it has 100 left and is split.
                if
                (
                    downstreamDistance
                    >=
                    50
                    )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the whole segment as a single piece and sorts its ramps into the on- and off-ramp
    /// lists. A ramp of any other type goes into neither list.
    /// </summary>
    private static void AddSegmentData(FreewaySegment segment, int modeSettingIndex, IList<SegmentInfo> mapperData)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114356078));
        }

        var data = new SegmentInfo();
        data.SetSegmentIndex(modeSettingIndex);
        data.SetSegment(segment);
        data.SetStartPosition(segment.StartPosition);
        data.SetEndPosition(segment.EndPosition);
        data.SetLength(FlowCalculator.CalculateSpan(segment.StartPosition, segment.EndPosition));
        var current = data;

        for (var i = 0; i < segment.RampIDs.Count; i++)
        {
            var rampId = segment.RampIDs[i];
            var rampType = segment.RampTypes[i];
            if (RampClassifier.IsOnRamp(rampType))
            {
                current.GetOnRampIds().Add(rampId);
            }
            else if (RampClassifier.IsOffRamp(rampType))
            {
                current.GetOffRampIds().Add(rampId);
            }
        }

        mapperData.Add(current);
    }

    /// <summary>
    /// Cuts the segment at the ramps that split it (see RequiresSplit: every ramp inside a
    /// Multiple segment, each off-ramp of a Diverge segment lying at least 50 before its end) and
    /// adds one piece per part, in order. An on-ramp joins the piece that starts at or after it,
    /// an off-ramp leaves from the piece that ends at or after it.
    /// </summary>
    private static void AddSplitSegmentData(FreewaySegment segment, int modeSettingIndex, IList<SegmentInfo> mapperData)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        var ramps = new List<RampPosition>();
        for (var i = 0; i < segment.RampIDs.Count; i++)
        {
            ramps.Add(new RampPosition
            {
                RampId = segment.RampIDs[i],
                Type = segment.RampTypes[i],
                Position = segment.RampPositions[i]
            });
        }

        // Only interior ramp positions become cut points, and duplicate positions are merged, so k
        // distinct positions make k + 1 pieces.
        var cuts = ramps
            .Where(ramp => ramp.Position > segment.StartPosition && ramp.Position < segment.EndPosition)
            .Where(ramp => segment.SegmentType == FreewaySegmentType.Multiple
                || (RampClassifier.IsOffRamp(ramp.Type) && segment.EndPosition - ramp.Position >= 50))
            .Select(ramp => ramp.Position)
            .Distinct()
            .OrderBy(position => position)
            .ToList();

        var pieces = new List<SegmentInfo>();
        var start = segment.StartPosition;
        // Each piece runs from the previous cut to the next, and the last piece ends at the
        // segment end. Example: a segment from 0 to 1000 with cuts at 300 and 700 gives pieces
        // 0–300, 300–700 and 700–1000.
        foreach (var end in cuts.Concat(new[] { segment.EndPosition }))
        {
            var data = new SegmentInfo();
            data.SetSegmentIndex(modeSettingIndex);
            data.SetSegment(segment);
            data.SetStartPosition(start);
            data.SetEndPosition(end);
            data.SetLength(FlowCalculator.CalculateSpan(start, end));
            pieces.Add(data);
            start = end;
        }

        foreach (var ramp in ramps.OrderBy(ramp => ramp.Position))
        {
            if (RampClassifier.IsOnRamp(ramp.Type))
            {
                // Counting cuts at or before the position puts an on-ramp at 300 into piece
                // 300–700, and an on-ramp at or before the start into the first piece. An on-ramp
                // past the end lands in the last piece, so the index stays in range.
                pieces[cuts.Count(cut => cut <= ramp.Position)].GetOnRampIds().Add(ramp.RampId);
            }
            else if (RampClassifier.IsOffRamp(ramp.Type))
            {
                // Counting only cuts strictly before the position puts an off-ramp at 300 into
                // piece 0–300. An off-ramp before the start lands in the first piece.
                pieces[cuts.Count(cut => cut < ramp.Position)].GetOffRampIds().Add(ramp.RampId);
            }
        }

        foreach (var piece in pieces)
        {
            mapperData.Add(piece);
        }
    }

    /// <summary>
    /// New per-piece state. MinDelay, MeanDelay and TotalDelay start at 0. MaxDelay is set from
    /// FlowCalculator.CalculateRatio on the piece's length and lane count and the free-flow speed,
    /// and UpdateQueue uses it as the ceiling on MinDelay.
    /// </summary>
    private DelayStatistics CreateDelayStatistics(
        SegmentInfo data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114356088));
        }

        var laneIndex =
     new DelayStatistics();
        laneIndex.SetMinDelay(0.0);
        laneIndex.SetMeanDelay(0.0);
        laneIndex.SetTotalDelay(0.0);
        laneIndex.SetMaxDelay(
             FlowCalculator.CalculateRatio
             (
                 data.GetLength(),
                 data.GetLaneCount(),
                 freeFlowSpeed
             ));

        return
            laneIndex;
    }

    /// <summary>
    /// One statistics record per piece, in the same order as mapperData; ComputeIntervalResults
    /// checks only that the counts match.
    /// </summary>
    private IList<DelayStatistics> CreateDelayStatisticsList(
       IList<SegmentInfo> mapperData)
    {
        if (mapperData == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114356045));
        }

        var laneIndex =
            new List<DelayStatistics>
            (
                mapperData.Count
            );

        foreach
        (
            var data in mapperData
        )
        {
            laneIndex.Add
            (
                CreateDelayStatistics(data)
            );
        }

        return
            laneIndex;
    }

    /// <summary>
    /// Starting state for a run: zeroed statistics for the pieces of these allocations, ready to
    /// pass to ComputeTimeSlices with the same allocations.
    /// </summary>
    internal IList<DelayStatistics> GetResults(
        IList<LaneSegment2> allocations)
    {
        if (allocations == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114356050));
        }

        var mapperData =
            CreateSegmentData(allocations);

        return
            CreateDelayStatisticsList(mapperData);
    }

    /// <summary>
    /// What a piece passes on in a step: its content up to its step capacity, or 0 when the content
    /// is not positive.
    /// </summary>
    private static double LimitTransfer(
        double rampEntry,
        double positionalCapacity)
    {
        return
            rampEntry <= 0.0
                ? 0.0
                : Math.Min(
                    rampEntry,
                    positionalCapacity);
    }

    /// <summary>
    /// Intake limit for a step: the room left below the ceiling (rampFlow minus freewayThroughput,
    /// floored at 0), plus the previous step's released flow, capped by the step capacity.
    /// AdvanceStep passes MinDelay, MaxDelay, TotalDelay and the step capacity. Example: ceiling
    /// 50, content 40, released 30 and capacity 35 give min(35, 10 + 30) = 35.
    /// </summary>
    private static double ComputeReleaseCapacity(
double freewayThroughput,
double rampFlow,
double inheritedQueue,
double outputLimit)
    {
        var actualMergeCapacity =
            Math.Max(
                0.0,
                rampFlow
                -
                freewayThroughput);

        var transferableCapacity =
            actualMergeCapacity
            +
            Math.Max(
                0.0,
                inheritedQueue);

        var outputsVehiclePerHourPerLane =
            Math.Min(
                outputLimit,
                transferableCapacity);

        return
            outputsVehiclePerHourPerLane;
    }

    /// <summary>
    /// New content is the old MinDelay plus what entered minus what was released, kept between 0
    /// and MaxDelay. Example with a ceiling of 50: 40 + 25 − 30 = 35 stays 35, while 40 + 25 − 5 =
    /// 60 is held at 50.
    /// </summary>
    private static void UpdateQueue(
      DelayStatistics laneIndex,
      double arrivingDensity,
      double passingDensity)
    {
        var density =
            laneIndex.MinDelay()
            +
            arrivingDensity
            -
            passingDensity;

        laneIndex.SetMinDelay(
            Math.Max(
                0.0,
                Math.Min(
                    density,
                    laneIndex.MaxDelay())));
    }

    /// <summary>
    /// Prorates a period volume to a sub-span: value × span / period. Callers pass the step length
    /// and then the period length, so 1200 over a 900 second period with a 60 second step becomes
    /// 80. A period of zero or less throws.
    /// </summary>
    private static double ScaleToInterval(
        double vehiclePerHourPerLane,
        int reportedFramework,
        int numberOfLanes)
    {
        if (numberOfLanes <= 0)
        {
            throw new ArgumentOutOfRangeException(StringTable.Lookup(114352295));
        }

        var vehiclePerHourOnAllLanes =
            vehiclePerHourPerLane
            *
            reportedFramework
            /
            numberOfLanes;

        return
            vehiclePerHourOnAllLanes;
    }

    /// <summary>
    /// Returns the first lane usage, in list order, whose span contains the whole window. If none
    /// matches, it throws with the link id and the window.
    /// </summary>
    private static LaneItem FindUsage(
        LaneSegment2 sourceAllocation,
        int selectedSourceStart,
        int selectedSourceEnd)
    {
        var usage =
            sourceAllocation.GetLanes().FirstOrDefault
            (
                offeredUsage =>
                    offeredUsage.StartTime
                    <=
                    selectedSourceStart

                &&
                    offeredUsage.EndTime
                    >=
                    selectedSourceEnd
            );

        if (usage == null)
        {
            throw new InvalidOperationException(StringTable.Lookup(114352300) + string.Format(StringTable.Lookup(114352272),
                    sourceAllocation
                        .GetSegment()
                        .LinkID)
                 + string.Format(StringTable.Lookup(114352357), selectedSourceStart, selectedSourceEnd));
        }

        return usage;
    }

    /// <summary>
    /// Returns 0 when the dictionary is null or the ramp is absent.
    /// </summary>
    private static double GetValueOrZero(
        IDictionary<long, double> walkingTimes,
        long rampId)
    {
        return
            walkingTimes != null
            &&
            walkingTimes.TryGetValue(
                rampId,
                out var walkingTime)
                ? walkingTime
                : 0.0;
    }

    /// <summary>
    /// Adds to an existing total or starts a new one, so served flows for a ramp id accumulate
    /// across steps.
    /// </summary>
    private static void AddToValue(
        IDictionary<long, double> exposures,
        long rampId,
        double exposure)
    {
        if (
            exposures.TryGetValue(
                rampId,
                out var existingExposure))
        {
            exposures[rampId] =
                existingExposure
                +
                exposure;

            return;
        }

        exposures[rampId] =
            exposure;
    }

    /// <summary>
    /// Runs the model over each usage period of the first allocation. It returns one SegmentData
    /// per piece, each holding one SegmentStats per period in time order. A single statistics list
    /// is reused for all periods, so content and ramp residuals carry from one period into the
    /// next. Every other allocation must have a usage covering each of these periods.
    /// </summary>
    public IList<SegmentData> EstimateFlows(
        IList<LaneSegment2> allocations,
        int zoneDurationSeconds)
    {
        if (allocations == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114352379));
        }

        // An empty list returns before the duration is checked.
        if (
            allocations.Count
            ==
            0)
        {
            return
                new List<SegmentData>();
        }

        if (
            zoneDurationSeconds
            <=
            0)
        {
            throw new ArgumentOutOfRangeException(
                StringTable.Lookup(114352320));
        }

        var mapperData =
            CreateSegmentData(
                allocations);

        var laneIndex =
            CreateDelayStatisticsList(
                mapperData);

        var accumulators =
            new List<SegmentData>(
                mapperData.Count);

        foreach
        (
            var data in mapperData
        )
        {
            var accumulator =
                new SegmentData();

            accumulator.SetSegment(data.GetSegment());
            // The value passed to SetLaneCount is the piece's segment index.
            accumulator.SetLaneCount(data.GetSegmentIndex());
            accumulator.SetStart(data.GetStartPosition());
            accumulator.SetEnd(data.GetEndPosition());
            // This is the same CalculateRatio value that CreateDelayStatistics stores as the
            // piece's MaxDelay.
            accumulator.SetWidth(
                FlowCalculator.CalculateRatio(
                    data.GetLength(),
                    data.GetLaneCount(),
                    freeFlowSpeed));

            accumulators.Add(
                accumulator);
        }

        // The periods come from allocations[0] only, sorted by start and then by end.
        var usages =
            allocations[0]
                .GetLanes()
                .OrderBy(
                    offeredUsage =>
                        offeredUsage.StartTime)
                .ThenBy(
                    offeredUsage =>
                        offeredUsage.EndTime)
                .ToList();

        foreach
        (
            var usage in usages
        )
        {
            // Each period advances the shared statistics. Results come back in mapperData order,
            // which matches the order of the accumulators.
            var results =
                ComputeIntervalResults(
                    allocations,
                    mapperData,
                    laneIndex,
                    usage.StartTime,
                    usage.EndTime,
                    zoneDurationSeconds);

            for
            (
                var index = 0;
                index < accumulators.Count;
                index++
            )
            {
                accumulators[index]
                    .GetItems()
                    .Add(
                        results[index]);
            }
        }

        return
            accumulators;
    }

    /// <summary>
    /// Runs one period from statistics the caller holds, such as the list from GetResults. The
    /// pieces are rebuilt here, so densities must have been created for the same allocations; they
    /// are changed in place.
    /// </summary>
    internal IList<SegmentStats> ComputeTimeSlices(
       IList<LaneSegment2> allocations,
       IList<DelayStatistics> densities,
       int selectedSourceStart,
       int selectedSourceEnd,
       int durationSeconds)
    {
        var mapperData =
            CreateSegmentData(allocations);

        return
            this.ComputeIntervalResults(
                allocations,
                mapperData,
                densities,
                selectedSourceStart,
                selectedSourceEnd,
                durationSeconds);
    }

    /// <summary>
    /// Simulates one period. It builds and scales the piece settings, steps the statistics through
    /// sub-steps of durationSeconds with AdvanceStep, then reports per piece. densities is updated
    /// in place and must be parallel to mapperData. The reported capacity ratio uses the whole
    /// period length, while each step uses its own length.
    /// </summary>
    private IList<SegmentStats> ComputeIntervalResults(
      IList<LaneSegment2> allocations,
      IList<SegmentInfo> mapperData,
      IList<DelayStatistics> densities,
      int selectedSourceStart,
      int selectedSourceEnd,
      int durationSeconds)
    {
        if (allocations == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114352341));
        }

        if (mapperData == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114352346));
        }

        if (densities == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114352175));
        }

        if (allocations.Count == 0)
        {
            return
                new List<SegmentStats>();
        }

        // Statistics are paired with pieces by position, so the counts must agree.
        if (densities.Count != mapperData.Count)
        {
            throw new ArgumentException(
                StringTable.Lookup(114352180)
            );
        }

        if
        (
            selectedSourceEnd
            <=
            selectedSourceStart
        )
        {
            throw new ArgumentException(
                StringTable.Lookup(114352249)
            );
        }

        if
        (
            durationSeconds
            <=
            0
        )
        {
            throw new ArgumentOutOfRangeException(
                StringTable.Lookup(114352561));
        }

        var count =
            mapperData.Count;

        var preparations =
            this.BuildSegmentFlows
            (
                allocations,
                mapperData,
                selectedSourceStart,
                selectedSourceEnd
            );

        // Demand factors are applied after BuildSegmentFlows has chained the pieces. Each piece's
        // rates are therefore scaled on their own, and the scaling is not passed on to the next
        // piece's arrival.
        ApplyDemandFactors
        (
            mapperData,
            preparations
        );

        var zoneResidualLanes =
            new double[count];

        var entryDensities =
            new Dictionary<long, double>[count];

        var exitDensities =
            new Dictionary<long, double>[count];

        // MeanDelay and the per-ramp residuals at the start of the period are copied here because
        // AdvanceStep overwrites them. They are reported as Flow and as each ramp's Stiffness.
        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            zoneResidualLanes[index] =
                densities[index]
                    .MeanDelay();

            entryDensities[index] =
                new Dictionary<long, double>
                (
                    densities[index]
                        .FirstDelays()
                );

            exitDensities[index] =
                new Dictionary<long, double>
                (
                    densities[index]
                        .SecondDelays()
                );
        }

        // New totals for each period: mainline flow received, flow accepted downstream, and
        // per-ramp served flow, summed over the steps.
        var instantaneousLoads =
            new FlowAccumulator[count];

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            instantaneousLoads[index] =
                new FlowAccumulator();
        }

        var absoluteFromStart =
            selectedSourceStart;

        // Period length, used to prorate period volumes to each step.
        var zoneDurationSeconds =
            selectedSourceEnd
            -
            selectedSourceStart;

        // Steps are durationSeconds long, with a shorter last step when needed. Example: a 900
        // second period with 120 second steps runs seven steps of 120 and one of 60.
        while
        (
            absoluteFromStart
            <
            selectedSourceEnd
        )
        {
            var currentIntegrationSeconds =
                Math.Min
                (
                    durationSeconds,

                    selectedSourceEnd
                    -
                    absoluteFromStart
                );

            this.AdvanceStep
            (
                mapperData,
                preparations,
                densities,
                instantaneousLoads,

                currentIntegrationSeconds,

                zoneDurationSeconds
            );

            absoluteFromStart +=
                currentIntegrationSeconds;
        }

        var outputs =
            new List<SegmentStats>(
                count);

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            var data =
                mapperData[index];

            // Capacity over the whole period, reported as the ratio.
            var dispatchStrength =
                this.ComputeCapacity
                (
                    data,
                    preparations[
                        index
                    ],
                    zoneDurationSeconds
                );

            var output =
                new SegmentStats
                {
                    StartTime =
                        selectedSourceStart,

                    EndTime =
                        selectedSourceEnd
                };

            // Speed gets the scaled first rate, Density the mainline flow taken in over the
            // period, and Capacity the flow the next piece accepted.
            output.SetSpeed
            (
                preparations[
                    index
                ].GetFirstRate()
            );

            output.SetDensity
            (
                instantaneousLoads[
                    index
                ].ReceivedFlow
            );

            output.SetCapacity
            (
                instantaneousLoads[
                    index
                ].DischargedFlow
            );

            // Flow is MeanDelay at the period start, Occupancy is MeanDelay at its end, and Weight
            // is the end-of-period MinDelay.
            output.SetFlow
            (
                zoneResidualLanes[
                    index
                ]
            );

            output.SetOccupancy
            (
                densities[index]
                    .MeanDelay()
            );

            output.SetWeight
            (
                densities[index]
                    .MinDelay()
            );

            // Queue length is derived from the end-of-period MinDelay together with the piece
            // length, lane count and free-flow speed.
            output.QueueLength =
                FlowCalculator.CalculateLimitedLength
                (
                    data.GetLength(),

                    data.GetLaneCount(),

                    densities[index]
                        .MinDelay(),

                    freeFlowSpeed
                );

            output.SetRatio
            (
                dispatchStrength
            );

            // One Metrics per on-ramp: its scaled period volume, the flow it put onto the mainline
            // over all steps, and its unserved residual at the start and at the end of the period.
            foreach
            (
                var source
                in preparations[
                        index
                    ].GetTimeSeriesA()
            )
            {
                var rampId =
                    source.Key;

                var metrics = new Metrics();
                metrics.Timestamp(rampId);
                metrics.Tolerance(source.Value);
                metrics.Damping(GetValueOrZero
                            (
                                instantaneousLoads[
                                    index
                                ]
                                    .RampFlows,

                                rampId
                            ));
                metrics.Stiffness(GetValueOrZero
                            (
                                entryDensities[
                                    index
                                ],

                                rampId
                            ));
                metrics.Mass(GetValueOrZero
                            (
                                densities[index]
                                    .FirstDelays(),

                                rampId
                            ));
                output.GetItems()[
                        rampId
                    ] =
                    metrics;
            }

            // Off-ramps get the same fields from the exit residuals. A ramp id present in both
            // series keeps the off-ramp entry, and its Damping reads the single RampFlows total
            // that holds both directions.
            foreach
            (
                var source
                in preparations[
                        index
                    ].GetTimeSeriesB()
            )
            {
                var rampId =
                    source.Key;

                var metrics = new Metrics();
                metrics.Timestamp(rampId);
                metrics.Tolerance(source.Value);
                metrics.Damping(GetValueOrZero
                            (
                                instantaneousLoads[
                                    index
                                ]
                                    .RampFlows,

                                rampId
                            ));
                metrics.Stiffness(GetValueOrZero
                            (
                                exitDensities[
                                    index
                                ],

                                rampId
                            ));
                metrics.Mass(GetValueOrZero
                            (
                                densities[index]
                                    .SecondDelays(),

                                rampId
                            ));
                output.GetItems()[
                        rampId
                    ] =
                    metrics;
            }

            outputs.Add(
                output);
        }

        return
            outputs;
    }

    /// <summary>
    /// Advances all pieces by one step, from upstream to downstream. Mainline and on-ramp demand
    /// compete for each piece's intake limit, the piece's output is capped by its step capacity,
    /// and part of it continues downstream while the rest leaves by off-ramps. A piece's outflow is
    /// settled only once the next piece's mainline intake is known, so downstream limits hold flow
    /// back upstream. Content, residuals and released flow are written back to densities for the
    /// next step.
    /// </summary>
    private void AdvanceStep(
      IList<SegmentInfo> mapperData,
      IntervalSettings[] preparations,
      IList<DelayStatistics> densities,
      FlowAccumulator[] instantaneousLoads,
      int currentIntegrationSeconds,
      int zoneDurationSeconds)
    {
        var count =
            mapperData.Count;

        var completionCaps =
            new double[count];

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            // Capacity of each piece for this step's length.
            completionCaps[index] =
                this.ComputeCapacity
                (
                    mapperData[index],
                    preparations[index],
                    currentIntegrationSeconds
                );
        }

        var lanesAfterCompletion =
            new double[count];

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            // Intake limit: the room under MaxDelay plus last step's released flow (TotalDelay),
            // capped by the step capacity.
            lanesAfterCompletion[index] =
                ComputeReleaseCapacity
                (
                    densities[index]
                        .MinDelay(),

                    densities[index]
                        .MaxDelay(),

                    densities[index]
                        .TotalDelay(),

                    completionCaps[index]
                );
        }

        // Per-step arrays indexed like the pieces. The three outflow arrays are filled by
        // ResolveSegmentOutflow, sometimes while the loop is already at the next index.
        var entryObservations =
            new double[count];

        var availableEntryDemands =
            new double[count];

        var zoneResiduals =
            new double[count];

        var completedEntryResiduals =
            new double[count];

        var acceptedOutflows =
            new double[count];

        var offRampOutflows =
            new double[count];

        var releasedOutflows =
            new double[count];

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            // Mainline arrival for this step, prorated from the fourth rate.
            var positionalEntry =
                ScaleToInterval
                (
                    preparations[index]
                        .GetFourthRate(),

                    currentIntegrationSeconds,

                    zoneDurationSeconds
                );

            double rampFlows;

            // The first piece draws on its carried MeanDelay plus new arrivals. Each later piece
            // draws on what the upstream piece offered, computed in the previous iteration.
            if
            (
                index == 0
            )
            {
                rampFlows =
                    densities[index]
                        .MeanDelay()
                    +
                    positionalEntry;
            }
            else
            {
                rampFlows =
                    completedEntryResiduals[
                        index - 1
                    ];
            }

            // On-ramp demand for each ramp in this step, including that ramp's unserved residual.
            var shortRampOffers =
                BuildOnRampDemands
                (
                    preparations[index],
                    densities[index],
                    currentIntegrationSeconds,
                    zoneDurationSeconds
                );

            var shortRampFlow =
                shortRampOffers
                    .Sum(v => v.Value);

            // The prorated on-ramp volume weighs the ramp side when the intake limit has to be
            // shared.
            var shortFreeFlow =
                ScaleToInterval
                (
                    preparations[index]
                        .GetSecondRate(),

                    currentIntegrationSeconds,

                    zoneDurationSeconds
                );

            // Splits the intake limit between mainline demand and total on-ramp demand, weighted
            // by this step's mainline and on-ramp arrivals.
            AllocateMergeCapacity
            (
                rampFlows,
                shortRampFlow,
                lanesAfterCompletion[index],
                positionalEntry,
                shortFreeFlow,
                out var instantaneousAbsorption,
                out var continuingEntryCapacity
            );

            entryObservations[index] =
                instantaneousAbsorption;

            availableEntryDemands[index] =
                continuingEntryCapacity;

            // Once this piece's mainline intake is known, the upstream piece's outflow can be
            // settled, since it cannot send on more than this piece took in. Pieces with an
            // outflow ratio at or below 1e-06 were already settled at their own index and are
            // skipped here.
            if
            (
                index > 0
                &&
                GetOutflowRatio
                (
                    preparations[
                        index - 1
                    ]
                )
                >
                1e-06
            )
            {
                ResolveSegmentOutflow
                (
                    index - 1,
                    instantaneousAbsorption,

                    zoneResiduals[
                        index - 1
                    ],

                    preparations[
                        index - 1
                    ],

                    densities[
                        index - 1
                    ],

                    instantaneousLoads[
                        index - 1
                    ],

                    acceptedOutflows,
                    offRampOutflows,
                    releasedOutflows,

                    currentIntegrationSeconds,
                    zoneDurationSeconds
                );
            }

            // The first piece keeps what it could not absorb as MeanDelay. A later piece adds its
            // own prorated arrival to MeanDelay and subtracts what it absorbed. Both results are
            // floored at 0.
            if
            (
                index == 0
            )
            {
                densities[index]
                    .SetMeanDelay(
                        Math.Max
                        (
                            0.0,
                            rampFlows
                            -
                            instantaneousAbsorption
                        ));
            }
            else
            {
                var requestedEntryDensity =
                    densities[index]
                        .MeanDelay()
                    +
                    positionalEntry;

                densities[index]
                    .SetMeanDelay(
                        Math.Max
                        (
                            0.0,
                            requestedEntryDensity
                            -
                            instantaneousAbsorption
                        ));
            }

            // Shares the on-ramp intake among the ramps and writes each ramp's unserved demand
            // back into FirstDelays.
            DistributeOnRampFlow
            (
                shortRampOffers,

                continuingEntryCapacity,

                densities[index],

                instantaneousLoads[
                    index
                ]
            );

            // Content plus this step's intake, limited to the step capacity, is what the piece can
            // pass on.
            var residualTransfer =
                densities[index]
                    .MinDelay()
                +
                instantaneousAbsorption
                +
                continuingEntryCapacity;

            var zoneResidual =
                LimitTransfer
                (
                    residualTransfer,

                    completionCaps[
                        index
                    ]
                );

            zoneResiduals[index] =
                zoneResidual;

            // Share of the output that stays on the mainline: the fifth rate over the first rate.
            var gainsDemandRate =
                GetOutflowRatio
                (
                    preparations[
                        index
                    ]
                );

            // Demand offered to the next piece. Example: an output of 100 with a ratio of 0.8
            // offers 80.
            completedEntryResiduals[index] =
                zoneResidual
                *
                gainsDemandRate;

            // When nearly all traffic leaves by off-ramps there is nothing downstream to wait for,
            // so the piece is settled now with no downstream demand.
            if
            (
                gainsDemandRate
                <=
                1e-06
            )
            {
                ResolveSegmentOutflow
                (
                    index,

                    0.0,

                    zoneResidual,

                    preparations[
                        index
                    ],

                    densities[
                        index
                    ],

                    instantaneousLoads[
                        index
                    ],

                    acceptedOutflows,
                    offRampOutflows,
                    releasedOutflows,

                    currentIntegrationSeconds,
                    zoneDurationSeconds
                );
            }

            // The last piece has no downstream piece, so it is settled against its own offer and
            // its output is released in full.
            if
            (
                index == count - 1
                &&
                gainsDemandRate
                >
                1e-06
            )
            {
                ResolveSegmentOutflow
                (
                    index,

                    completedEntryResiduals[
                        index
                    ],

                    zoneResidual,

                    preparations[
                        index
                    ],

                    densities[
                        index
                    ],

                    instantaneousLoads[
                        index
                    ],

                    acceptedOutflows,
                    offRampOutflows,
                    releasedOutflows,

                    currentIntegrationSeconds,
                    zoneDurationSeconds
                );
            }
        }

        // This loop runs after all pieces are done, when every piece has its released flow.
        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            // Content grows by mainline plus on-ramp intake and shrinks by the released flow.
            UpdateQueue(
                densities[index],

                entryObservations[index]
                +
                availableEntryDemands[index],

                releasedOutflows[index]);

            var load =
                instantaneousLoads[index];

            load.ReceivedFlow =

                load.ReceivedFlow
                +
                entryObservations[index];

            load.DischargedFlow =

                load.DischargedFlow
                +
                acceptedOutflows[index];
        }

        for
        (
            var index = 0;
            index < count;
            index++
        )
        {
            // Released flow becomes TotalDelay, which the next step's ComputeReleaseCapacity adds
            // to the intake limit.
            densities[index]
                .SetTotalDelay(
                    releasedOutflows[
                        index
                    ]);
        }
    }

    /// <summary>
    /// Flattens EstimateFlows results into one FreewaySegment2 per piece and per period. The pieces
    /// are rebuilt here and matched by position, so allocations must be the ones that produced
    /// accumulators.
    /// </summary>
    public IList<FreewaySegment2> BuildRecords(
       IList<LaneSegment2> allocations,
       IList<SegmentData> accumulators)
    {
        var mapperData =
            CreateSegmentData(
                allocations);

        // Pieces and results cannot be paired unless their counts agree.
        if
        (
            mapperData.Count
            !=
            accumulators.Count
        )
        {
            throw new InvalidOperationException(StringTable.Lookup(114352518)
            );
        }

        var results =
            new List<FreewaySegment2>();

        for
        (
            var allocationIndex = 0;
            allocationIndex < mapperData.Count;
            allocationIndex++
        )
        {
            var data =
                mapperData[
                    allocationIndex
                ];

            var accumulator =
                accumulators[
                    allocationIndex
                ];

            for
            (
                var usageIndex = 0;
                usageIndex
                <
                accumulator.GetItems().Count;
                usageIndex++
            )
            {
                var
                    usageOutput
                    = accumulator
                        .GetItems()[
                            usageIndex
                        ];

                var record =
                    new FreewaySegment2();

                // The lane number is the period index, the start lane is the piece index and the
                // end lane is the segment index. StartX and StartY hold the piece's start and end
                // positions.
                record.SetLaneNumber(usageIndex);
                record.SetStartLane(allocationIndex);
                record.SetEndLane(data.GetSegmentIndex());
                record.LinkID =
                    data.GetSegment()
                        .LinkID;
                record.SetStartX(data.GetStartPosition());
                record.SetStartY(data.GetEndPosition());
                record.SegmentType =
                    data.GetSegment()
                        .SegmentType;
                record.SetPointCount(data.GetSegment().NumLanes);
                // EndX, EndY, ControlX, ControlY and Length receive the period's Speed, Density,
                // Capacity, Weight and Occupancy.
                record.SetEndX(usageOutput.GetSpeed());
                record.SetEndY(usageOutput.GetDensity());
                record.SetControlX(usageOutput.GetCapacity());
                record.SetControlY(usageOutput.GetWeight());
                record.SetLength(usageOutput.GetOccupancy());

                results.Add(
                    record);
            }
        }

        return
            results;
    }

    /// <summary>
    /// Demand per on-ramp for one step: the prorated share of the period volume plus the ramp's
    /// residual in FirstDelays. A ramp in FirstDelays but not in the series still gets its residual
    /// when it is positive, so unserved demand is kept. The two int parameters receive the step
    /// length and then the period length.
    /// </summary>
    private static Dictionary<long, double> BuildOnRampDemands(
        IntervalSettings operatingInput,
        DelayStatistics laneIndex,
        int zoneDurationSeconds,
        int durationSeconds)
    {
        var requirements =
            new Dictionary<long, double>();

        foreach
        (
            var calculatedUnitInput
            in operatingInput
                .GetTimeSeriesA()
        )
        {
            var rampId =
                calculatedUnitInput.Key;

            // Example: a volume of 400 per 900 second period, over a 60 second step, is 26.67;
            // with a residual of 5 the demand is 31.67.
            var calculatedZone =
                ScaleToInterval
                (
                    calculatedUnitInput.Value,

                    zoneDurationSeconds,

                    durationSeconds
                );

            var residualDensity =
                GetValueOrZero
                (
                    laneIndex.FirstDelays(),

                    rampId
                );

            requirements[rampId] =
                calculatedZone
                +
                residualDensity;
        }

        // A residual-only ramp whose residual is 0 is left out.
        foreach
        (
            var residual
            in laneIndex.FirstDelays()
        )
        {
            var hasCalculatedEntry =
                requirements.ContainsKey(
                    residual.Key);

            if
            (
                !hasCalculatedEntry
                &&
                residual.Value >
                0.0
            )
            {
                requirements[
                    residual.Key
                ] =
                    residual.Value;
            }
        }

        return
            requirements;
    }

    /// <summary>
    /// Splits a capacity between mainline and ramp demand. If all demand fits, both sides get it in
    /// full. Otherwise each side gets capacity times its arrival share (its demand share when there
    /// are no arrivals), up to its demand. Any capacity left over goes to the mainline first and
    /// then to the ramp.
    /// </summary>
    private static void AllocateMergeCapacity(
        double mainlineDemand,
        double rampDemand,
        double capacity,
        double mainlineArrival,
        double rampArrival,
        out double mainlineFlow,
        out double rampFlow)
    {
        // Negative inputs are treated as 0.
        mainlineDemand = Math.Max(0.0, mainlineDemand);
        rampDemand = Math.Max(0.0, rampDemand);
        capacity = Math.Max(0.0, capacity);
        mainlineArrival = Math.Max(0.0, mainlineArrival);
        rampArrival = Math.Max(0.0, rampArrival);

        mainlineFlow = 0.0;
        rampFlow = 0.0;

        var totalDemand =
            mainlineDemand
            +
            rampDemand;

        // With no demand or no capacity, both flows stay 0.
        if
        (
            totalDemand <= 0.0
            ||
            capacity <= 0.0
        )
        {
            return;
        }

        if
        (
            totalDemand <= capacity
        )
        {
            mainlineFlow = mainlineDemand;
            rampFlow = rampDemand;
            return;
        }

        var totalArrival =
            mainlineArrival
            +
            rampArrival;

        double mainlineShare;
        double rampShare;

        if
        (
            totalArrival > 0.0
        )
        {
            mainlineShare = mainlineArrival / totalArrival;
            rampShare = rampArrival / totalArrival;
        }
        else
        {
            mainlineShare = mainlineDemand / totalDemand;
            rampShare = rampDemand / totalDemand;
        }

        // Example: demands 80 and 40, capacity 100 and arrivals 60 and 20 give shares 0.75 and
        // 0.25. That yields 75 and 25, which uses all the capacity.
        mainlineFlow =
            Math.Min(
                mainlineDemand,
                capacity * mainlineShare);

        rampFlow =
            Math.Min(
                rampDemand,
                capacity * rampShare);

        var remaining =
            capacity
            -
            mainlineFlow
            -
            rampFlow;

        if
        (
            remaining <= 0.0
        )
        {
            return;
        }

        // Example: demands 80 and 40, capacity 100 and arrivals 90 and 10 first give 80 and 10.
        // The 10 left over cannot go to the mainline, which is already at its demand, so the ramp
        // ends with 20. The two flows never add up to more than the capacity.
        var extraMainline =
            Math.Min(
                mainlineDemand - mainlineFlow,
                remaining);

        mainlineFlow = mainlineFlow + extraMainline;
        remaining -= extraMainline;

        if
        (
            remaining <= 0.0
        )
        {
            return;
        }

        var extraRamp =
            Math.Min(
                rampDemand - rampFlow,
                remaining);

        rampFlow = rampFlow + extraRamp;
    }

    /// <summary>
    /// Divides the on-ramp intake among the ramps in proportion to their demand, with each share
    /// capped at that ramp's demand. Each ramp's unserved part replaces its FirstDelays entry, and
    /// its served part is added to RampFlows. Example: an intake of 30 for demands of 40 and 20
    /// gives 20 and 10, leaving residuals of 20 and 10.
    /// </summary>
    private static void DistributeOnRampFlow(
        Dictionary<long, double> rampDemands,
        double availableCapacity,
        DelayStatistics laneIndex,
        FlowAccumulator transferredDemand)
    {
        if
        (
            rampDemands == null
            ||
            rampDemands.Count == 0
        )
        {
            return;
        }

        var totalRequirement =
            rampDemands.Values.Sum();

        foreach
        (
            var requirement in rampDemands
        )
        {
            var rampId =
                requirement.Key;

            var demand =
                requirement.Value;

            var share =
                totalRequirement > 0.0
                    ? availableCapacity
                    *
                    demand
                    /
                    totalRequirement
                    : 0.0;

            share =
                Math.Min(
                    demand,
                    share);

            laneIndex.FirstDelays()[
                    rampId
                ] =
                Math.Max(
                    0.0,
                    demand
                    -
                    share);

            AddToValue(
                transferredDemand
                    .RampFlows,

                rampId,
                share
            );
        }
    }

    /// <summary>
    /// Share of a piece's first rate that remains as its fifth rate, clamped to between 0 and 1; a
    /// first rate of zero or less gives 1. Example: 3000 in and 2400 out gives 0.8.
    /// </summary>
    private static double GetOutflowRatio(
        IntervalSettings operatingInput)
    {
        if (operatingInput == null)
        {
            throw new ArgumentNullException(
                StringTable.Lookup(114352592));
        }

        return
            operatingInput.GetFirstRate() <= 0.0
                ? 1.0
                : Math.Max
                  (
                      0.0,

                      Math.Min
                      (
                          1.0,

                          operatingInput
                              .GetFifthRate()
                          /
                          operatingInput
                              .GetFirstRate()
                      )
                  );
    }

    /// <summary>
    /// Splits a piece's off-ramp outflow among its off-ramps in proportion to their period volumes.
    /// Each ramp takes at most its prorated step volume plus its residual in SecondDelays. Whatever
    /// it cannot take becomes its new residual, and what it takes is added to RampFlows. When all
    /// volumes are zero nothing is taken and all demand stays as residual.
    /// </summary>
    private static void DistributeOffRampFlow(
        IntervalSettings operatingInput,
        DelayStatistics laneIndex,
        FlowAccumulator transferredDemand,
        double freewayThroughput,
        int zoneDurationSeconds,
        int durationSeconds)
    {
        if
        (
            operatingInput.GetTimeSeriesB().Count == 0
        )
        {
            return;
        }

        var totalRampDemand =
            operatingInput.GetTimeSeriesB().Values.Sum();

        foreach
        (
            var rampExit
            in operatingInput.GetTimeSeriesB()
        )
        {
            var rampId =
                rampExit.Key;

            var calculatedZone =
                ScaleToInterval
                (
                    rampExit.Value,

                    zoneDurationSeconds,

                    durationSeconds
                );

            var residualDemand =
                GetValueOrZero
                (
                    laneIndex.SecondDelays(),

                    rampId
                );

            var availableDemand =
                residualDemand
                +
                calculatedZone;

            var allowedThroughput =
                0.0;

            if
            (
                totalRampDemand > 0.0
            )
            {
                // Example: an outflow of 30 with period volumes of 400 and 200 offers 20 and 10.
                allowedThroughput =
                    freewayThroughput
                    *
                    (rampExit.Value
                    /
                    totalRampDemand);
            }

            allowedThroughput =
                Math.Min(
                    availableDemand,
                    allowedThroughput);

            laneIndex.SecondDelays()[
                    rampId
                ] =
                Math.Max(
                    0.0,
                    availableDemand
                    -
                    allowedThroughput);

            AddToValue(
                transferredDemand
                    .RampFlows,

                rampId,
                allowedThroughput
            );
        }
    }

    /// <summary>
    /// Settles how a piece's output is divided between the next piece and its off-ramps, where
    /// demandRate is what the next piece took in. The downstream part is the smaller of that demand
    /// and output × ratio. The total released is that part divided by the ratio, and the difference
    /// goes to the off-ramps. Example: output 100, ratio 0.8, next piece took 60: accepted 60,
    /// released 75, off-ramps 15.
    /// </summary>
    private static void ResolveSegmentOutflow(
        int index,

        double demandRate,
        double freewayThroughput,

        IntervalSettings operatingInput,
        DelayStatistics laneIndex,
        FlowAccumulator transferredDemand,

        double[] acceptedOutflows,
        double[] offRampOutflows,
        double[] releasedOutflows,

        int zoneDurationSeconds,
        int durationSeconds)
    {
        var operatingRate =
            GetOutflowRatio(
                operatingInput);

        // A ratio at or below 1e-06 sends the whole output to the off-ramps and nothing
        // downstream.
        if
        (
            operatingRate
            <=
            1e-06
        )
        {
            acceptedOutflows[index] = 0.0;

            offRampOutflows[index] =
                freewayThroughput;

            releasedOutflows[index] =
                freewayThroughput;
        }
        else
        {
            var cappedMergeDemand =
                Math.Min(
                    demandRate,

                    freewayThroughput
                    *
                    operatingRate);

            var requestedFreewayThroughput =
                cappedMergeDemand
                /
                operatingRate;

            requestedFreewayThroughput =
                Math.Min(
                    freewayThroughput,

                    requestedFreewayThroughput);

            var offRampFlow =
                Math.Max(
                    0.0,

                    requestedFreewayThroughput
                    -
                    cappedMergeDemand);

            acceptedOutflows[index] =
                cappedMergeDemand;

            offRampOutflows[index] =
                offRampFlow;

            releasedOutflows[index] =
                requestedFreewayThroughput;
        }

        // The off-ramp flow is then shared among the piece's off-ramps; the int arguments are the
        // step length and the period length.
        DistributeOffRampFlow(
            operatingInput,

            laneIndex,

            transferredDemand,

            offRampOutflows[index],

            zoneDurationSeconds,

            durationSeconds
        );
    }

    /// <summary>
    /// The flows of a segment that stays in one piece, for the period of its volume entry. The
    /// entry's volume is read where the segment's ramps meet the mainline: after the on-ramps
    /// join and before the off-ramps leave (a Multiple segment's volume lies past all its ramps,
    /// as BuildSegmentFlows reads it). Rates: first = arrival plus on-ramps, second = on-ramps,
    /// third = off-ramps, fourth = mainline arrival, fifth = what leaves downstream.
    /// </summary>
    private static class SegmentFlowSolver
    {
        /// <summary>
        /// Reads each ramp's volume from the usage into the on- or off-ramp series and adds it to
        /// the matching total, then derives the mainline arrival from the usage slot. Ramps of any
        /// other type are skipped.
        /// </summary>
        internal static IntervalSettings Solve(FreewaySegment segment, LaneItem usage)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(nameof(segment));
            }

            if (usage == null)
            {
                throw new ArgumentNullException(nameof(usage));
            }

            var input = new IntervalSettings
            {
                StartTime = usage.StartTime,
                EndTime = usage.EndTime
            };

            for (var rampIndex = 0; rampIndex < segment.RampIDs.Count; rampIndex++)
            {
                var rampId = segment.RampIDs[rampIndex];
                var rampType = segment.RampTypes[rampIndex];
                var result = GetRampVolume(usage, rampId);
                if (RampClassifier.IsOnRamp(rampType))
                {
                    input.GetTimeSeriesA()[rampId] = result;
                    input.SetSecondRate(input.GetSecondRate() + result);
                }
                else if (RampClassifier.IsOffRamp(rampType))
                {
                    input.GetTimeSeriesB()[rampId] = result;
                    input.SetThirdRate(input.GetThirdRate() + result);
                }
            }

            // Example: slot 3000, on-ramps 400, off-ramps 600. A Multiple segment gets an arrival
            // of 3200, a first rate of 3600 and a fifth rate of 3000. Any other type gets 2600,
            // 3000 and 2400. The arrival is floored at 0.
            var arrival = segment.SegmentType == FreewaySegmentType.Multiple
                ? usage.GetSlot() - input.GetSecondRate() + input.GetThirdRate()
                : usage.GetSlot() - input.GetSecondRate();
            input.SetFourthRate(Math.Max(0.0, arrival));
            input.SetFirstRate(input.GetFourthRate() + input.GetSecondRate());
            input.SetFifthRate(Math.Max(0.0, input.GetFirstRate() - input.GetThirdRate()));
            return input;
        }
    }

    /// <summary>
    /// One ramp's id, type and position kept together so AddSplitSegmentData can filter and sort
    /// ramps as single items.
    /// </summary>
    private sealed class RampPosition
    {
        public long RampId { get; set; }

        public RampType Type { get; set; }

        public double Position { get; set; }
    }

    /// <summary>
    /// Per-piece totals over one period's steps. ComputeIntervalResults creates new ones for each
    /// period and copies them into the results.
    /// </summary>
    private sealed class FlowAccumulator
    {
        public double ReceivedFlow { get; set; }

        public double DischargedFlow { get; set; }

        /// <summary>
        /// Served flow per ramp id, for on-ramps and off-ramps alike, summed across steps.
        /// </summary>
        public Dictionary<long, double> RampFlows { get; set; } =
            new Dictionary<long, double>();
    }
}
