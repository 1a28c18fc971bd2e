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
    /// Each provider reads the network dictionary that holds its type. The first two texts are the
    /// name and title the layers show for the kind (ProjectExplorerControl builds a node layer's
    /// caption and title from Name and GetCategory), the last two the file's container and element
    /// (ElementCursor); the kinds whose references NetworkXmlWriter renumbers or strips are
    /// flagged. A file name that shows nowhere in the code is left null.
    /// </summary>
    static ConflictMarkerRules()
    {
        SignalHeads = new NetworkElementProvider<VISSIMSignalHead>(RuntimeGuard.Lookup(1924526146), RuntimeGuard.Lookup(1924466607), "signalHeads", "signalHead",
            network => network.AllSignalHeads,
            (command, network, item) => command.RemoveItem(FindSignalHeadGroup(network, item), item)).UseSingleLink();
        Detectors = CreateNetworkSet(RuntimeGuard.Lookup(1924402967), RuntimeGuard.Lookup(1924466640), RuntimeGuard.Lookup(1924544534), RuntimeGuard.Lookup(1924279263), network => network.Detectors).UseSingleLink();
        Sections = CreateNetworkSet(RuntimeGuard.Lookup(1924529492), RuntimeGuard.Lookup(1924610764), RuntimeGuard.Lookup(1924468819), RuntimeGuard.Lookup(1924466709), network => network.DCPsDictionary).UseScalarLink().WithFlag();
        StopSigns = CreateNetworkSet(RuntimeGuard.Lookup(1924525825), RuntimeGuard.Lookup(1924466620), "stopSigns", "stopSign", network => network.StopSigns).UseSingleLink();
        VehicleTypes = CreateNetworkSet(RuntimeGuard.Lookup(1924524246), RuntimeGuard.Lookup(1924466674), "desiredSpeedDecisions", "desiredSpeedDecision", network => network.DesiredSpeedDecisions).UseSingleLink();
        VehicleAttributeDecisions = CreateNetworkSet(RuntimeGuard.Lookup(1924527821), RuntimeGuard.Lookup(1924466867), null, null, network => network.VehicleAttributeDecisions).UseSingleLink();
        Zones = CreateNetworkSet(RuntimeGuard.Lookup(1924524675), RuntimeGuard.Lookup(1924466584), "reducedSpeedAreas", "reducedSpeedArea", network => network.RSAs).UseSingleLink();
        Routes = CreateNetworkSet(RuntimeGuard.Lookup(1924528185), RuntimeGuard.Lookup(1924528175), null, RuntimeGuard.Lookup(1924480247), network => network.BusStopDictionary).UseSingleLink().WithFlag();
        ParkingLots = CreateNetworkSet(RuntimeGuard.Lookup(1924527932), RuntimeGuard.Lookup(1924466477), RuntimeGuard.Lookup(1924330216), RuntimeGuard.Lookup(1924466792), network => network.ParkingLots).UseSingleLink().WithFlag();
        // Pavement markings are keyed by int, so this provider is built over the values itself.
        Nodes = new NetworkElementProvider<LaneInfo>(RuntimeGuard.Lookup(1924514604), RuntimeGuard.Lookup(1924466447), null, null,
            network => network.PavementMarkings.Values,
            (command, network, item) => command.RemoveEntry(network.PavementMarkings, item.ID)).UseSingleLink();
        Links = CreateNetworkSet(RuntimeGuard.Lookup(1924484385), RuntimeGuard.Lookup(1924610595), "queueCounters", "queueCounter", network => network.QueueCounters).UseScalarLink();
        TravelTimeMeasurements = CreateNetworkSet(RuntimeGuard.Lookup(1924530067), RuntimeGuard.Lookup(1924530067), "vehicleTravelTimeMeasurements", "vehicleTravelTimeMeasurement", network => network.TravelTimeMeasurements);
        Connectors = CreateNetworkSet(RuntimeGuard.Lookup(1924466500), RuntimeGuard.Lookup(1924466500), "conflictAreas", "conflictArea", network => network.ConflictAreas);
        PriorityRules = CreateNetworkSet(RuntimeGuard.Lookup(1924466845), RuntimeGuard.Lookup(1924466845), "priorityRules", "priorityRule", network => network.PriorityRules).UseSingleLink();
        DrivingBehaviors = CreateNetworkSet(RuntimeGuard.Lookup(1924528510), RuntimeGuard.Lookup(1924528510), RuntimeGuard.Lookup(1924330414), RuntimeGuard.Lookup(1924466703), network => network.BusLineDictionary).WithFlag();
        Streets = CreateNetworkSet(RuntimeGuard.Lookup(1924543303), RuntimeGuard.Lookup(1924543303), "nodes", "node", network => network.Nodes);
        Lanes = CreateNetworkSet(RuntimeGuard.Lookup(1924466535), RuntimeGuard.Lookup(1924466535), null, null, network => network.Sections);
        VehicleCompositions = CreateNetworkSet(RuntimeGuard.Lookup(1924466516), RuntimeGuard.Lookup(1924466516), null, null, network => network.Obstacles);
        SignalControls = new RuleBase[]
        {
            SignalHeads, Detectors, Sections, StopSigns, VehicleTypes, VehicleAttributeDecisions, Zones, Routes, ParkingLots,
            Nodes, Links, TravelTimeMeasurements, Connectors, PriorityRules, DrivingBehaviors, Streets, Lanes, VehicleCompositions
        };
    }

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
