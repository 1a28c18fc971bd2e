/*
 * Matches the zone list of a demand-result record to network elements, and joins zone names into
 * sorted text. AreZoneKeysValid decides whether a record's keys or its ids are used, and
 * SelectZoneList returns the chosen list. ResolveZonesForRecord and TryResolveZones both build a
 * case-insensitive lookup over the elements and map each chosen zone string through it. The first
 * throws on duplicate element keys, while the second keeps one element per key and stops at the
 * first miss. Lambda delegates are created on first use and kept in static fields of the nested
 * cache class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class CorridorZoneUtils
{
    /// <summary>
    /// True only when the record is non-null, both lists exist and their counts match. When
    /// checkKeys is set, every key must also pass the cached key predicate. A record with keys
    /// ["a","b"] and ids [1] fails on the count check alone.
    /// </summary>
    internal static bool AreZoneKeysValid(CorridorODMEResultRecord record, bool checkKeys)
    {
        return record?.ZoneKeys != null && record.ZoneIds != null && record.ZoneKeys.Count == record.ZoneIds.Count && (!checkKeys || Enumerable.All<string>(record.ZoneKeys, DelegateCache.KeyPredicate ?? (DelegateCache.KeyPredicate = new Func<string, bool>(DelegateCache.Instance.IsUsableKey))));
    }

    /// <summary>
    /// The caller must pass a record whose chosen list is non-null; nothing here checks it.
    /// </summary>
    internal static IList<string> SelectZoneList(CorridorODMEResultRecord record, bool useZoneKeys)
    {
        IList<string> zones;
        if (!useZoneKeys)
        {
            zones = record.ZoneIds;
        }
        else
        {
            zones = record.ZoneKeys;
        }

        return zones;
    }

    /// <summary>
    /// The element is shown by its zone key when useKey is set, and otherwise by its
    /// invariant-culture zone id.
    /// </summary>
    internal static string FormatZoneName(NetworkElement element, bool useKey)
    {
        return useKey ? CorridorRuleLookup.ZoneKeyOf(element) : ZoneIdText(element);
    }

    /// <summary>
    /// Keys are chosen without the per-key check, so any record with matching list lengths is read
    /// by its keys. ToDictionary throws ArgumentException if two elements share a key under
    /// case-insensitive comparison. The flag and the lookup are stored on the state object before
    /// its selectors run. ToList forces the mapping at once, so it sees that state as set here.
    /// </summary>
    internal static List<NetworkElement> ResolveZonesForRecord(CorridorODMEResultRecord record, IEnumerable<NetworkElement> elements)
    {
        ZoneBuildState state = new ZoneBuildState();
        state.useZoneKeys = AreZoneKeysValid(record, false);
        state.zoneLookup = Enumerable.ToDictionary<NetworkElement, string>(elements, new Func<NetworkElement, string>(state.GetLookupKey), StringComparer.OrdinalIgnoreCase);
        return Enumerable.ToList<NetworkElement>(Enumerable.Select<string, NetworkElement>(SelectZoneList(record, state.useZoneKeys), new Func<string, NetworkElement>(state.LookUpZone)));
    }

    /// <summary>
    /// Returns false with a message naming the failing zone's id. Zones matched before the miss
    /// stay in the out list. For keys ["A","B"] where only "A" matches, zones holds one element and
    /// error is set.
    /// </summary>
    internal static bool TryResolveZones(CorridorODMEResultRecord record, IEnumerable<NetworkElement> elements, out List<NetworkElement> zones, out string error)
    {
        ZoneLookupState state = new ZoneLookupState();
        zones = new List<NetworkElement>();
        error = string.Empty;
        // This method uses the strict check, so a record whose keys fail the predicate falls back
        // to its ids. The flag is set before the grouping below, which uses a selector of this
        // state object.
        state.useZoneKeys = AreZoneKeysValid(record, true);
        // Grouping before building the dictionary means duplicate element keys collapse into one
        // entry instead of throwing. A null element sequence gives an empty lookup, so every zone
        // is then reported missing.
        Dictionary<string, NetworkElement> lookup = Enumerable.ToDictionary<IGrouping<string, NetworkElement>, string, NetworkElement>(Enumerable.GroupBy<NetworkElement, string>(elements ?? Enumerable.Empty<NetworkElement>(), new Func<NetworkElement, string>(state.GetGroupKey), StringComparer.OrdinalIgnoreCase), DelegateCache.GroupKeySelector ?? (DelegateCache.GroupKeySelector = new Func<IGrouping<string, NetworkElement>, string>(DelegateCache.Instance.GetKey)), DelegateCache.GroupValueSelector ?? (DelegateCache.GroupValueSelector = new Func<IGrouping<string, NetworkElement>, NetworkElement>(DelegateCache.Instance.GetFirst)), StringComparer.OrdinalIgnoreCase);
        IList<string> keys = SelectZoneList(record, state.useZoneKeys);
        for (int index = 0; index < keys.Count; index++)
        {
            NetworkElement zone;
            bool missing = !lookup.TryGetValue(keys[index], out zone);
            if (missing)
            {
                // The message always quotes the id at the same position. When keys are in use, the
                // equal-count check makes that index valid in ZoneIds.
                error = RuntimeGuard.Lookup(1924646130) + record.ZoneIds[index] + RuntimeGuard.Lookup(1924545334);
                return false;
            }

            zones.Add(zone);
        }

        return true;
    }

    /// <summary>
    /// Null input is treated as empty, which yields an empty string. Items the predicate rejects
    /// are dropped. The rest are ordered ordinally by the trim selector, so "B" sorts before "a".
    /// </summary>
    internal static string JoinSortedKeys(IEnumerable<string> keys)
    {
        return string.Join(RuntimeGuard.Lookup(1924552366), Enumerable.OrderBy<string, string>(Enumerable.Where<string>(keys ?? Enumerable.Empty<string>(), DelegateCache.NonEmptyPredicate ?? (DelegateCache.NonEmptyPredicate = new Func<string, bool>(DelegateCache.Instance.IsNonEmpty))), DelegateCache.TrimSelector ?? (DelegateCache.TrimSelector = new Func<string, string>(DelegateCache.Instance.TrimKey)), StringComparer.Ordinal));
    }

    internal static string JoinZoneNames(IEnumerable<NetworkElement> elements, CorridorDemandClass demandClass)
    {
        // Only the corridor paths picked for the demand class, with the flag set, contribute
        // names. Those names go through the same filtering and ordering as JoinSortedKeys.
        return JoinSortedKeys(Enumerable.Select<NetworkElement, string>(DemandFlowHelper.SelectCorridorPaths(elements ?? Enumerable.Empty<NetworkElement>(), demandClass, true), new Func<NetworkElement, string>(CorridorRuleLookup.ZoneKeyOf)));
    }

    internal static string ZoneIdText(NetworkElement element)
    {
        // Invariant culture keeps the text independent of the machine's regional settings.
        return element.ZoneId.ToString(CultureInfo.InvariantCulture);
    }

    private sealed partial class ZoneLookupState
    {
        /// <summary>
        /// Read by this state's key selector when the lookup is grouped.
        /// </summary>
        public bool useZoneKeys;
        public ZoneLookupState() { }

        /// <summary>
        /// The grouping key: the element's zone key or its zone id, as FormatZoneName shows it.
        /// </summary>
        internal string GetGroupKey(NetworkElement element) => FormatZoneName(element, useZoneKeys);
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each field starts null and is filled the first time its method runs. Later calls reuse
        /// the same delegate instance.
        /// </summary>
        public static Func<string, bool> KeyPredicate;
        public static Func<IGrouping<string, NetworkElement>, string> GroupKeySelector;
        public static Func<IGrouping<string, NetworkElement>, NetworkElement> GroupValueSelector;
        public static Func<string, bool> NonEmptyPredicate;
        public static Func<string, string> TrimSelector;
        public static readonly DelegateCache Instance = new DelegateCache();

        public DelegateCache() { }

        /// <summary>
        /// A zone key is usable when it holds more than white space.
        /// </summary>
        internal bool IsUsableKey(string key) => !string.IsNullOrWhiteSpace(key);

        internal string GetKey(IGrouping<string, NetworkElement> group) => group.Key;

        /// <summary>
        /// The first element of a group stands for all elements that share its key.
        /// </summary>
        internal NetworkElement GetFirst(IGrouping<string, NetworkElement> group) => group.First();

        internal bool IsNonEmpty(string key) => !string.IsNullOrWhiteSpace(key);

        internal string TrimKey(string key) => key.Trim();
    }

    private sealed partial class ZoneBuildState
    {
        public bool useZoneKeys;
        /// <summary>
        /// Filled before the zone list is mapped, so the mapping selector can read it.
        /// </summary>
        public Dictionary<string, NetworkElement> zoneLookup;
        public ZoneBuildState() { }

        /// <summary>
        /// The dictionary key: the element's zone key or its zone id, as FormatZoneName shows it.
        /// </summary>
        internal string GetLookupKey(NetworkElement element) => FormatZoneName(element, useZoneKeys);

        /// <summary>
        /// A key with no element in the lookup throws KeyNotFoundException.
        /// </summary>
        internal NetworkElement LookUpZone(string key) => zoneLookup[key];
    }
}
