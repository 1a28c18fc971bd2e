/*
 * Compares every driving behavior of a network against a chosen one, or against a reset copy of
 * itself, and tries to match each differing behavior to a standard preset. BuildComparison drives
 * the pass: it groups behaviors by car-following model and cycle-track kind, collects changed
 * parameters through CompareBehaviors, and calls BuildAdjustedParameters for behaviors that
 * differ. CloneBehavior makes the reset copy by copying each suffixed property onto its base
 * property. GetDistributionValue supplies the headway value from a time distribution or from the
 * behavior itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VHelper;

internal static partial class DrivingBehaviorHelper
{
    /// <summary>
    /// Returns a fallback text for null. Otherwise it joins the ID, formatted with the current
    /// culture, a separator text and the name.
    /// </summary>
    internal static string DescribeBehavior(VISSIMDrivingBehavior a)
    {
        if (a == null)
        {
            return RuntimeGuard.Lookup(1924552526);
        }

        return a.ID.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924562068) + a.Name;
    }

    /// <summary>
    /// Builds three maps keyed by behavior ID: changed parameters, a matched preset, and the label
    /// of the group the behavior falls in. Throws ArgumentNullException for a null network. An
    /// unknown selected ID leaves value null, so no behavior counts as equivalent and each is
    /// compared against its own reset copy; the exporter then receives ID 0.
    /// </summary>
    internal static ElementDescriptionExporter BuildComparison(VISSIMNetwork network, int selectedDrivingBehaviorId)
    {
        if (network == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924552871));
        }

        Dictionary<int, VISSIMDrivingBehavior> drivingBehaviorTypes = network.DrivingBehaviorTypes;
        drivingBehaviorTypes.TryGetValue(selectedDrivingBehaviorId, out var value);
        string text = ((value == null) ? RuntimeGuard.Lookup(1924552458) : DescribeBehavior(value));
        Dictionary<int, List<ParameterEntry>> dictionary = new Dictionary<int, List<ParameterEntry>>();
        Dictionary<int, RouteIdentifier> dictionary2 = new Dictionary<int, RouteIdentifier>();
        Dictionary<int, string> dictionary3 = new Dictionary<int, string>();
        DrivingBehaviorComparer comparer = new DrivingBehaviorComparer(network);
        Dictionary<int, VISSIMDrivingBehavior>.ValueCollection values = network.DrivingBehaviorTypes.Values;
        foreach (VISSIMDrivingBehavior item in values)
        {
            // Equivalent behaviors share the selected one's label and are compared with it. The
            // rest get the fallback label and are compared with a reset copy of themselves, which
            // lists where they differ from their own defaults.
            bool flag = value != null && AreBehaviorsEquivalent(item, value);
            dictionary3[item.ID] = (flag ? text : RuntimeGuard.Lookup(1924552458));
            // Reference equality: the selected behavior itself gets an empty list instead of being
            // compared with itself.
            dictionary[item.ID] = ((item == value) ? new List<ParameterEntry>() : CompareBehaviors(comparer, item, flag ? value : CloneBehavior(network, item)));
            // Preset matching runs only for non-equivalent behaviors with at least one change; a
            // null result leaves no entry in the preset map.
            RouteIdentifier adjusted = (!flag && dictionary[item.ID].Count > 0) ? BuildAdjustedParameters(network, comparer, item) : null;
            if (adjusted != null)
            {
                dictionary2[item.ID] = adjusted;
            }
        }

        return new ElementDescriptionExporter(network, value?.ID ?? 0, text, dictionary, dictionary2, dictionary3);
    }

    /// <summary>
    /// Model types are compared ignoring case, so two null types also count as equal; the
    /// cycle-track kind must match as well.
    /// </summary>
    internal static bool AreBehaviorsEquivalent(VISSIMDrivingBehavior a, VISSIMDrivingBehavior b)
    {
        if (string.Equals(a.carFollowModType, b.carFollowModType, StringComparison.OrdinalIgnoreCase))
        {
            return a.IsCycleTrackKind == b.IsCycleTrackKind;
        }

        return false;
    }

    /// <summary>
    /// The cycle-track kind is checked before the model type, and a null or empty type gives its
    /// own text before the model-code mapping is tried.
    /// </summary>
    internal static string GetBehaviorKindName(VISSIMDrivingBehavior row)
    {
        if (row.IsCycleTrackKind)
        {
            return RuntimeGuard.Lookup(1924552860);
        }

        if (string.IsNullOrEmpty(row.carFollowModType))
        {
            return RuntimeGuard.Lookup(1924552872);
        }

        return DrivingBehaviorComparer.MapModelCode(row.carFollowModType);
    }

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

    /// <summary>
    /// Makes a copy by invoking a non-public instance method of object, named by a lookup, and then
    /// overwrites each base property with its suffixed counterpart. The base name is the suffixed
    /// name minus its last eight characters. A pair is copied only when the base property exists,
    /// is writable and has the same type.
    /// </summary>
    internal static VISSIMDrivingBehavior CloneBehavior(VISSIMNetwork network, VISSIMDrivingBehavior drivingBehavior)
    {
        VISSIMDrivingBehavior drivingBehavior2 = (VISSIMDrivingBehavior)typeof(object).GetMethod(RuntimeGuard.Lookup(1924552934), BindingFlags.Instance | BindingFlags.NonPublic).Invoke(drivingBehavior, null);
        PropertyInfo[] properties = typeof(VISSIMDrivingBehavior).GetProperties();
        foreach (PropertyInfo val in properties)
        {
            if (!val.Name.EndsWith(RuntimeGuard.Lookup(1924548219), StringComparison.Ordinal))
            {
                continue;
            }

            PropertyInfo property = typeof(VISSIMDrivingBehavior).GetProperty(val.Name.Substring(0, val.Name.Length - 8));
            if (property != null && property.CanWrite && property.PropertyType == val.PropertyType)
            {
                property.SetValue(drivingBehavior2, val.GetValue(drivingBehavior));
            }
        }

        // The headway is reset to its stored default, and the distribution reference survives only
        // if its central value lies within 1E-06 of that default. Example: a central value of 1.5
        // and a default of 0.9 differ by 0.6, so the copy's distribution becomes -1 and
        // GetDistributionValue then reads w99cc1 directly.
        drivingBehavior2.w99cc1 = drivingBehavior.w99cc1_Default;
        drivingBehavior2.w99cc1Distr = ((Math.Abs(GetDistributionValue(network, drivingBehavior) - drivingBehavior.w99cc1_Default) > 1E-06) ? (-1) : drivingBehavior.w99cc1Distr);
        // The copy gets a fresh, empty following list, so it shares no list with the source.
        drivingBehavior2.VehClassFollowing = new List<VISSIMVehClassFollowingBehavior>();
        return drivingBehavior2;
    }

    /// <summary>
    /// Uses the central value of the referenced time distribution when the reference is
    /// non-negative and present in the network. Otherwise, including for -1, it falls back to
    /// w99cc1.
    /// </summary>
    internal static double GetDistributionValue(VISSIMNetwork network, VISSIMDrivingBehavior drivingBehavior)
    {
        if (drivingBehavior.w99cc1Distr >= 0 && network.TimeDistributions.TryGetValue(drivingBehavior.w99cc1Distr, out DistributionStatistics distribution))
        {
            return distribution.GetCentralValue();
        }

        return drivingBehavior.w99cc1;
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
}
