/*
 * Resolves origin-destination pair rules on a freeway corridor. Elements are turned into string
 * zone keys, the corridor's rules are narrowed to one demand class, and the first rule whose
 * origin and destination keys match is chosen. IsPairExcluded builds on this lookup for indexed
 * element lists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class CorridorRuleLookup
{
    internal static string ZoneKeyOf(NetworkElement element)
    {
        // Elements that are null or have a blank name fall back to a fixed prefix plus the zone
        // id; a null element gives zone id 0.
        if (string.IsNullOrWhiteSpace(element?.GetName()))
        {
            int zoneId = element?.ZoneId ?? 0;
            return RuntimeGuard.Lookup(1924647297) + zoneId.ToString(CultureInfo.InvariantCulture);
        }

        return element.GetName();
    }

    internal static IEnumerable<CorridorODPairRule> GetPairRulesForClass(FreewayCorridorDefinition corridor, CorridorDemandClass demandClass)
    {
        DemandClassClosure closure = new DemandClassClosure();
        closure.demandClass = demandClass;
        // A null corridor or a null rule list yields an empty sequence, so later lookups return
        // null instead of throwing.
        IEnumerable<CorridorODPairRule> rules = corridor?.ODPairRules ?? new List<CorridorODPairRule>();
        return rules.Where(closure.Matches);
    }

    internal static CorridorODPairRule FindPairRule(FreewayCorridorDefinition corridor, NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return FindPairRuleByKeys(corridor, ZoneKeyOf(origin), ZoneKeyOf(destination), demandClass);
    }

    internal static CorridorODPairRule FindPairRuleByKeys(FreewayCorridorDefinition corridor, string originKey, string destinationKey, CorridorDemandClass demandClass)
    {
        OdPairClosure closure = new OdPairClosure();
        closure.originKey = originKey;
        closure.destinationKey = destinationKey;
        // Returns the first matching rule in list order, or null when none matches.
        return GetPairRulesForClass(corridor, demandClass).FirstOrDefault(closure.Matches);
    }

    internal static bool IsPairExcluded(FreewayCorridorDefinition corridor, IList<NetworkElement> elements, int originIndex, int destinationIndex, CorridorDemandClass demandClass)
    {
        // Indices outside the list never count as excluded; with three elements, index 3 or -1
        // returns false.
        if (originIndex < 0 || destinationIndex < 0 || originIndex >= elements.Count || destinationIndex >= elements.Count)
        {
            return false;
        }

        CorridorODPairRule rule = FindPairRule(corridor, elements[originIndex], elements[destinationIndex], demandClass);
        // Only an explicit Excluded rule counts; a missing rule or any other mode returns false.
        return rule != null && rule.Mode == CorridorODPairRuleMode.Excluded;
    }

    private sealed partial class DemandClassClosure
    {
        public CorridorDemandClass demandClass;

        internal bool Matches(CorridorODPairRule rule)
        {
            return rule != null && rule.DemandClass == demandClass;
        }
    }

    private sealed partial class OdPairClosure
    {
        public string originKey;
        public string destinationKey;

        internal bool Matches(CorridorODPairRule rule)
        {
            return string.Equals(rule.OriginZoneKey, originKey, System.StringComparison.Ordinal)
                && string.Equals(rule.DestinationZoneKey, destinationKey, System.StringComparison.Ordinal);
        }
    }
}
