/*
 * Parts of DrivingBehaviorHelper moved unchanged out of DrivingBehaviorHelper.cs: the preset match
 * (BuildAdjustedParameters) and the parameter comparison (CompareBehaviors), with the two nested
 * classes they use. The zone, series and ring predicates (MatchesZone, MatchesSeries, MatchesRing),
 * the scaler (Scale), the tolerance test (AreClose) and the row-to-entry conversion
 * (ToParameterEntry) exist nowhere, and the code does not show which values they compare or how a
 * compare row's group and two values fill an entry's identifier, label and current value.
 * BuildComparison calls them through FindChangedParameters and FindMatchingPreset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class DrivingBehaviorHelper
{
    /// <summary>
    /// Returns a preset reference only when a legend zone, a capacity series and a link style all
    /// match, and applying their values to a reset copy reproduces the behavior with no changed
    /// rows. Cycle-track behaviors, and those whose lane-change rule differs from the looked-up
    /// rule, return null.
    /// </summary>
    internal static RouteIdentifier BuildAdjustedParameters(VISSIMNetwork network, DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a)
    {
        ConversionContext context = new ConversionContext();
        context.behavior = a;
        context.network = network;
        ZoneDefinition zone = LegendPresets.Legends.FirstOrDefault(new Func<ZoneDefinition, bool>(context.MatchesZone));
        if (zone == null || context.behavior.IsCycleTrackKind || !string.Equals(context.behavior.lnChgRule, RuntimeGuard.Lookup(1924552846), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A reference comparison with the primary legend decides which parameter family is
        // written: the w99 set for the primary legend, the w74 set for any other.
        context.isStandardCase = zone == LegendPresets.PrimaryLegend;
        context.scaler = new Func<double, double>(context.Scale);
        context.comparer = DelegateCache.CachedDoubleComparer ?? (DelegateCache.CachedDoubleComparer = new Func<double, double, bool>(DelegateCache.Instance.AreClose));
        context.timeDistribution = GetDistributionValue(context.network, context.behavior);
        SeriesEntry series = zone.Capacity.FirstOrDefault(new Func<SeriesEntry, bool>(context.MatchesSeries));
        RingStyle ring = zone.GetLinks().FirstOrDefault(new Func<RingStyle, bool>(context.MatchesRing));
        if (series == null || ring == null)
        {
            return null;
        }

        VISSIMDrivingBehavior adjusted = CloneBehavior(context.network, context.behavior);
        if (context.isStandardCase)
        {
            adjusted.w99cc0 = context.scaler(series.GetStandstillDistance());
            adjusted.w99cc2 = context.scaler(series.GetFollowingVariation());
            adjusted.w99cc1 = context.timeDistribution;
            adjusted.w99cc1Distr = context.behavior.w99cc1Distr;
        }
        else
        {
            adjusted.w74ax = context.scaler(series.GetAverageStandstillDistance());
            adjusted.w74bxAdd = series.GetAdditiveFactor();
            adjusted.w74bxMult = series.GetMultiplicativeFactor();
        }

        // Deceleration and headway values pass through the scaler, while the lane-change safety
        // factor and the cooperation flag are copied unscaled.
        adjusted.maxDecelOwn = context.scaler(ring.GetOffset());
        adjusted.maxDecelTrail = context.scaler(ring.GetDuration());
        adjusted.accDecelOwn = context.scaler(ring.GetGap());
        adjusted.accDecelTrail = context.scaler(ring.GetMinGreen());
        adjusted.safDistFactLnChg = ring.GetMaxGreen();
        adjusted.coopDecel = context.scaler(ring.GetYellow());
        adjusted.coopLnChg = ring.GetEnabled();
        adjusted.minHdwy = context.scaler(ring.GetWeight());
        // Any remaining difference means the preset does not reproduce this behavior, so no match
        // is reported.
        if (CompareBehaviors(comparer, context.behavior, adjusted).Count != 0)
        {
            return null;
        }

        RouteIdentifier routeIdentifier = new RouteIdentifier();
        routeIdentifier.SetParentGroup(zone);
        routeIdentifier.Capacity = series;
        routeIdentifier.SetDetail(ring);
        return routeIdentifier;
    }

    /// <summary>
    /// Builds compare rows for the pair, keeps only the rows the cached filter marks as changed and
    /// converts them; an empty list means no difference was found.
    /// </summary>
    private static List<ParameterEntry> CompareBehaviors(DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, VISSIMDrivingBehavior b)
    {
        return comparer.BuildCompareRows(new VISSIMDrivingBehavior[2] { a, b })
            .Where(DelegateCache.CachedRowFilter ?? (DelegateCache.CachedRowFilter = new Func<DrivingBehaviorCompareRow, bool>(DelegateCache.Instance.IsChanged)))
            .Select(DelegateCache.CachedRowSelector ?? (DelegateCache.CachedRowSelector = new Func<DrivingBehaviorCompareRow, ParameterEntry>(DelegateCache.Instance.ToParameterEntry)))
            .ToList();
    }

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each field starts null and is filled with a delegate bound to Instance the first time a
        /// caller needs it, then reused.
        /// </summary>
        public static Func<double, double, bool> CachedDoubleComparer;

        public static Func<DrivingBehaviorCompareRow, bool> CachedRowFilter;

        public static Func<DrivingBehaviorCompareRow, ParameterEntry> CachedRowSelector;

        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed partial class ConversionContext
    {
        /// <summary>
        /// Carries the state read by the zone, series and ring match predicates and by the scaler;
        /// one instance serves one BuildAdjustedParameters call.
        /// </summary>
        public VISSIMDrivingBehavior behavior;

        public VISSIMNetwork network;

        public bool isStandardCase;

        public Func<double, double, bool> comparer;

        public Func<double, double> scaler;

        public double timeDistribution;
    }

    static partial void CollectChangedParameters(DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, VISSIMDrivingBehavior b, List<ParameterEntry> changes)
    {
        changes.AddRange(CompareBehaviors(comparer, a, b));
    }

    static partial void MatchPreset(VISSIMNetwork network, DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, ref RouteIdentifier preset)
    {
        preset = BuildAdjustedParameters(network, comparer, a);
    }
}
