/*
 * Exposes one static provider for each category of network element, plus a list of RuleBase
 * entries. Providers built by CreateNetworkSet read a per-network dictionary keyed by element
 * number, and they record removals through a ChangeCommand so deletions can be undone. Two helpers
 * find the rule that contains an object and the signal-head list that a head belongs to.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using VHelper;

/// <summary>
/// Network element collections by category
/// </summary>
internal static class ConflictMarkerRules
{
    public static readonly NetworkElementProvider<VISSIMSignalHead> SignalHeads;
    public static readonly NetworkElementProvider<Detector> Detectors;
    public static readonly NetworkElementProvider<LanePosition> Sections;
    public static readonly NetworkElementProvider<VISSIMStopSign> StopSigns;
    public static readonly NetworkElementProvider<LaneSpeedRecord> VehicleTypes;
    public static readonly NetworkElementProvider<VISSIMVehicleAttributeDecision> VehicleAttributeDecisions;
    public static readonly NetworkElementProvider<LaneSegment> Zones;
    public static readonly NetworkElementProvider<LaneRecord> Routes;
    public static readonly NetworkElementProvider<VISSIMParkingLot> ParkingLots;
    public static readonly NetworkElementProvider<LaneInfo> Nodes;
    public static readonly NetworkElementProvider<LinkConnector> Links;
    public static readonly NetworkElementProvider<TravelTimeMeasurement> TravelTimeMeasurements;
    public static readonly NetworkElementProvider<LinkSettings> Connectors;
    public static readonly NetworkElementProvider<VISSIMPriorityRule> PriorityRules;
    public static readonly NetworkElementProvider<VehicleRoute> DrivingBehaviors;
    public static readonly NetworkElementProvider<Intersection> Streets;
    public static readonly NetworkElementProvider<MapElement> Lanes;
    public static readonly NetworkElementProvider<ElevatedObstacle> VehicleCompositions;
    public static readonly IReadOnlyList<RuleBase> SignalControls;

    /// <summary>
    /// The source delegate is called on every use, so each operation sees the network's current
    /// dictionary. Removal records a ChangeCommand.RemoveEntry keyed by item.Number, which adds no
    /// step when that number is absent.
    /// </summary>
    private static NetworkElementProvider<T> CreateNetworkSet<T>(string key, string singularName, string pluralName, string name, Func<VISSIMNetwork, Dictionary<long, T>> source) where T : class, INumberedItem
    {
        var provider = new NetworkElementProvider<T>(key, singularName, pluralName, name,
            network => source(network).Values,
            (command, network, item) => command.RemoveEntry(source(network), item.Number));
        provider.SetExistenceTest((network, id) => source(network).ContainsKey(id));
        // Returns null rather than throwing for an unknown number.
        provider.SetItemFinder((network, id) => source(network).TryGetValue(id, out var value) ? value : null);
        return provider;
    }

    /// <summary>
    /// Returns the first rule that accepts the object, or null when none does.
    /// </summary>
    public static RuleBase FindByIdentity(INumberedItem networkObject)
    {
        return SignalControls.FirstOrDefault(type => type.Accepts(networkObject));
    }

    /// <summary>
    /// Searches every signal group of every controller for the list that holds this head; a head
    /// found in no group resolves to network.UngroupedSignalHeads.
    /// </summary>
    private static IList<VISSIMSignalHead> FindSignalHeadGroup(VISSIMNetwork network, VISSIMSignalHead signalHead)
    {
        return network.SignalControllers.Values
            .SelectMany(controller => controller.SignalGroups.Values)
            .Select(group => group.SignalHeads)
            .FirstOrDefault(heads => heads.Contains(signalHead)) ?? network.UngroupedSignalHeads;
    }
}
