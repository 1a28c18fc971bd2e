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
            dictionary[item.ID] = ((item == value) ? new List<ParameterEntry>() : FindChangedParameters(comparer, item, flag ? value : CloneBehavior(network, item)));
            // Preset matching runs only for non-equivalent behaviors with at least one change; a
            // null result leaves no entry in the preset map.
            RouteIdentifier adjusted = (!flag && dictionary[item.ID].Count > 0) ? FindMatchingPreset(network, comparer, item) : null;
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

    /// <summary>
    /// Stand-ins for CompareBehaviors and BuildAdjustedParameters, which wait in
    /// DrivingBehaviorHelper.Aside.cs: without them no parameter counts as changed and no preset
    /// is matched.
    /// </summary>
    private static List<ParameterEntry> FindChangedParameters(DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, VISSIMDrivingBehavior b)
    {
        List<ParameterEntry> changes = new List<ParameterEntry>();
        CollectChangedParameters(comparer, a, b, changes);
        return changes;
    }

    static partial void CollectChangedParameters(DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, VISSIMDrivingBehavior b, List<ParameterEntry> changes);

    private static RouteIdentifier FindMatchingPreset(VISSIMNetwork network, DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a)
    {
        RouteIdentifier preset = null;
        MatchPreset(network, comparer, a, ref preset);
        return preset;
    }

    static partial void MatchPreset(VISSIMNetwork network, DrivingBehaviorComparer comparer, VISSIMDrivingBehavior a, ref RouteIdentifier preset);
}
