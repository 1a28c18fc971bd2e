/*
 * Records a batch of static routing decision changes so they can be applied to a network,
 * reverted, and tested for whether the network still matches. Apply and Revert write each entry's
 * new or original decision through SetDecision, which keeps route end markers in step. The
 * descriptions saved after each write let CanApply and CanRevert detect later edits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using VHelper;

internal sealed class StaticRoutingSnapshot : ChangeTracker {
    private readonly List<int> originalStartTimes;
    private readonly List<int> newStartTimes;
    private readonly string description;
    private readonly List<RouteDecisionEntry> entries = new List<RouteDecisionEntry>();
    private readonly NetworkActionQueue actions = new NetworkActionQueue().AddObject(NetworkFeature.StaticRouting);

    /// <summary>
    /// An id absent from the network gets a null original, so reverting removes it again. Start
    /// times are copied, and a null list means the snapshot leaves start times alone.
    /// </summary>
    public StaticRoutingSnapshot(VISSIMNetwork network, string description, IEnumerable<KeyValuePair<long, VehicleInput2>> decisions, IList<int> startTimes = null) {
        this.description = description;
        foreach (var pair in decisions) {
            network.StaticRoutingDecisions.TryGetValue(pair.Key, out VehicleInput2 original);
            entries.Add(new RouteDecisionEntry {
                DecisionId = pair.Key,
                OriginalDecision = original,
                NewDecision = pair.Value,
                OriginalDescription = Describe(original)
            });
        }
        originalStartTimes = new List<int>(network.StaticRoutingStartTimes);
        newStartTimes = startTimes == null ? null : new List<int>(startTimes);
    }

    public string Description => description;

    public NetworkActionQueue GetLinkSet() {
        return actions;
    }

    public void Apply(VISSIMNetwork network) {
        GetLinkSet().Apply(network);
        // Start times are set before the decisions because SetDecision fills missing fractions for
        // the network's current start times.
        if (newStartTimes != null) {
            network.StaticRoutingStartTimes = new List<int>(newStartTimes);
        }
        foreach (var entry in entries) {
            SetDecision(network, entry.DecisionId, entry.NewDecision);
            // The description is taken after SetDecision, because filling fractions can change the
            // stored decision.
            entry.NewDescription = Describe(entry.NewDecision);
        }
    }

    public void Revert(VISSIMNetwork network) {
        GetLinkSet().Apply(network);
        if (newStartTimes != null) {
            network.StaticRoutingStartTimes = new List<int>(originalStartTimes);
        }
        // Entries are restored in reverse order, so if one id appears twice the earliest original
        // is the one left in place.
        for (int i = entries.Count - 1; i >= 0; i--) {
            var entry = entries[i];
            SetDecision(network, entry.DecisionId, entry.OriginalDecision);
            entry.OriginalDescription = Describe(entry.OriginalDecision);
        }
    }

    public bool CanApply(VISSIMNetwork network) {
        if (newStartTimes != null && !network.StaticRoutingStartTimes.SequenceEqual(newStartTimes)) {
            return false;
        }
        // NewDescription stays null until Apply has run, and Describe never returns null, so every
        // entry fails here before the first Apply.
        return entries.All(e => Matches(network, e.DecisionId, e.NewDecision, e.NewDescription));
    }

    public bool CanRevert(VISSIMNetwork network) {
        if (newStartTimes != null && !network.StaticRoutingStartTimes.SequenceEqual(originalStartTimes)) {
            return false;
        }
        return entries.All(e => Matches(network, e.DecisionId, e.OriginalDecision, e.OriginalDescription));
    }

    /// <summary>
    /// Requires the very same decision object and an unchanged description, which catches both
    /// replacement and in-place edits. A null decision matches an absent id because both describe
    /// as an empty string.
    /// </summary>
    private static bool Matches(VISSIMNetwork network, long decisionId, VehicleInput2 decision, string description) {
        network.StaticRoutingDecisions.TryGetValue(decisionId, out VehicleInput2 current);
        return ReferenceEquals(current, decision) && Describe(current) == description;
    }

    /// <summary>
    /// Clears the end markers this id left on the old decision's end links. It then removes the id
    /// for a null decision, or stores the new one, fills fractions, places fresh end markers and
    /// refreshes partial decision ids.
    /// </summary>
    internal static void SetDecision(VISSIMNetwork network, long decisionId, VehicleInput2 decision) {
        if (network.StaticRoutingDecisions.TryGetValue(decisionId, out VehicleInput2 existing)) {
            foreach (long linkId in existing.Routes.Values.Select(r => r.EndLinkID).Distinct()) {
                if (network.TryGetRoad(linkId, out LinkModel road)) {
                    road.GetRouteEndMarkers().RemoveAll(m => m.RouteDecisionID == decisionId);
                }
            }
        }

        if (decision == null) {
            network.StaticRoutingDecisions.Remove(decisionId);
            return;
        }

        network.StaticRoutingDecisions[decisionId] = decision;
        foreach (RouteChoice route in decision.Routes.Values) {
            foreach (int startTime in network.StaticRoutingStartTimes) {
                // Routes with no fractions stay empty; other routes get a value, taken from
                // GetFraction, for every network start time they lack.
                if (route.Fractions.Count > 0 && !route.Fractions.ContainsKey(startTime)) {
                    route.Fractions[startTime] = route.GetFraction(startTime);
                }
            }
        }
        foreach (RouteChoice route in decision.Routes.Values) {
            // End links missing from the network get no marker and are skipped.
            if (!network.TryGetRoad(route.EndLinkID, out LinkModel endRoad)) {
                continue;
            }
            endRoad.GetRouteEndMarkers().Add(new VISSIMRouteEndMarker {
                RouteDecisionID = decisionId,
                RouteID = route.ID,
                LinkID = route.EndLinkID,
                Distance = route.EndDistance,
                RoutingType = RoutingEnums.ZoneType.Static
            });
        }
        network.RefreshPartialDecisionIDs(decision);
    }

    internal static string Describe(VehicleInput2 decision) {
        if (decision == null) {
            return string.Empty;
        }
        var sb = new StringBuilder();
        sb.Append(decision.StartLinkID).Append('@')
            .Append(decision.StartDistance.ToString("R", CultureInfo.InvariantCulture)).Append('|')
            .Append(decision.Name).Append('|')
            .Append(string.Join(",", decision.VehicleClass));
        foreach (RouteChoice route in decision.Routes.Values) {
            sb.Append(';').Append(route.ID).Append(':').Append(route.EndLinkID).Append('@')
                .Append(route.EndDistance.ToString("R", CultureInfo.InvariantCulture)).Append('|')
                .Append(route.Name).Append('|')
                .Append(string.Join<long>("-", route.ComponentLinkConnector)).Append('|');
            foreach (KeyValuePair<int, double> fraction in route.Fractions) {
                sb.Append(fraction.Key).Append('=')
                    .Append(fraction.Value.ToString("R", CultureInfo.InvariantCulture)).Append(',');
            }
        }
        return sb.ToString();
    }

    private sealed class RouteDecisionEntry {
        public long DecisionId;
        public VehicleInput2 OriginalDecision;
        public VehicleInput2 NewDecision;
        public string OriginalDescription;
        public string NewDescription;
    }
}
