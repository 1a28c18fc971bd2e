/*
 * Builds one fixed, ordered list of layer descriptors, one per kind of network object, and
 * provides lookups into it by object kind, link kind or node kind. Most entries come from two
 * CreateLayer overloads. Each fills a new ImportRequest with an object kind, an alignment, a link
 * or node kind, a rule, display strings, a tag array and a condition and callback pair. A few
 * layers are assembled by hand: they set no link or node kind and use a fixed hint. All
 * display text and tags are fetched through RuntimeGuard.Lookup by numeric key. JunctionDetails is
 * a bindable row in which only IsIncluded raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;
using Views;
using Xceed.Wpf.Toolkit;

internal static partial class LayerCatalog
{
    /// <summary>
    /// Set exactly once, at the end of the static constructor, and never reassigned. The three Find
    /// methods scan it in insertion order with FirstOrDefault. So the order of the Add calls below
    /// decides which layer is returned when more than one entry matches a filter.
    /// </summary>
    public static readonly IReadOnlyList<ImportRequest> Layers;

    /// <summary>
    /// Runs before the first access to any LayerCatalog member, so callers never see a partly built
    /// catalog. Every RuntimeGuard.Lookup call in this body runs at that moment. The condition and
    /// callback lambdas only capture their DelegateCache calls and run them later. An exception
    /// thrown here surfaces as a TypeInitializationException, and the type then stays unusable for
    /// the rest of the process.
    /// </summary>
    static LayerCatalog()
    {
        // Built as a mutable local list and only published through Layers after every entry has
        // been added.
        var layers = new List<ImportRequest>();

        // Links
        var links = new ImportRequest();
        // The links layer is assembled by hand: only its object kind and alignment are set,
        // with no link or node kind, and no rule, condition, callback or hint is set.
        links.Origin = NetworkObjectKind.LinkConnectors;
        links.Destination = AlignmentMode.Links;
        // This is the only layer in the catalog whose IsVisible is set to false.
        links.IsVisible = false;
        // Title and Note are looked-up strings here, as for every hand-built layer; only the
        // CreateLayer overloads derive any text from a rule.
        links.Title = RuntimeGuard.Lookup(1924543315);
        links.Note  = RuntimeGuard.Lookup(1924523333);
        // Every layer gets its own tag array built at this point. Many lookup keys repeat across
        // layers, but the arrays are separate instances.
        links.Tags = new[]
        {
            RuntimeGuard.Lookup(1924523678),
            RuntimeGuard.Lookup(1924523657),
            RuntimeGuard.Lookup(1924523574),
            RuntimeGuard.Lookup(1924523561),
            RuntimeGuard.Lookup(1924523521),
            RuntimeGuard.Lookup(1924523637),
            RuntimeGuard.Lookup(1924523584),
            RuntimeGuard.Lookup(1924523965),
            RuntimeGuard.Lookup(1924524018),
            RuntimeGuard.Lookup(1924524012),
            RuntimeGuard.Lookup(1924523838),
            RuntimeGuard.Lookup(1924523816),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924523897),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524218),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924524283),
        };
        // Added first, so the links layer comes before every other entry in lookup order.
        layers.Add(links);

        // Desired Speed Decision
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.DesiredSpeedDecisions,
            objectKind: NetworkObjectKind.DesiredSpeedDecisions,
            alignment: AlignmentMode.DesiredSpeedDecisions,
            rule: ConflictMarkerRules.VehicleTypes,
            caption: RuntimeGuard.Lookup(1924524246),
            title: RuntimeGuard.Lookup(1924466674),
            note: RuntimeGuard.Lookup(1924524085),

            condition: () => DelegateCache.Instance.GetShowDesiredSpeedDecisions(),
            callback: () => DelegateCache.Instance.SetShowDesiredSpeedDecisions(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924524425), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924524367), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Reduced Speed Area
        layers.Add(AsReady(CreateLayer(
            linkKind: SignalTargetKind.ReducedSpeedAreas,
            objectKind: NetworkObjectKind.ReducedSpeedAreas,
            alignment: AlignmentMode.ReducedSpeedAreas,
            rule: ConflictMarkerRules.Zones,
            caption: RuntimeGuard.Lookup(1924524675),
            title: RuntimeGuard.Lookup(1924466584),
            note: RuntimeGuard.Lookup(1924524794),

            condition: () => DelegateCache.Instance.GetShowReducedSpeedAreas(),
            callback: () => DelegateCache.Instance.SetShowReducedSpeedAreas(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524617), RuntimeGuard.Lookup(1924524975), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924525048), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            })));

        // Conflict Area
        var conflictAreas = new ImportRequest();
        // Same hand-built pattern as links, but a rule is assigned through Kind and a condition,
        // callback and hint follow. No link or node kind is set.
        conflictAreas.Origin = NetworkObjectKind.ConflictAreas;
        conflictAreas.Destination = AlignmentMode.ConflictAreas;
        // Kind is set directly because this layer does not go through CreateLayer, which is where
        // Kind is otherwise assigned.
        conflictAreas.Kind = ConflictMarkerRules.Connectors;
        conflictAreas.Title = RuntimeGuard.Lookup(1924466500);
        conflictAreas.Note = RuntimeGuard.Lookup(1924525007);
        conflictAreas.Tags = new[]
        {
            RuntimeGuard.Lookup(1924525273),
            RuntimeGuard.Lookup(1924525111),
            RuntimeGuard.Lookup(1924524493),
            RuntimeGuard.Lookup(1924524349),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924525176),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524702),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924525125),
        };
        // Stored as lambdas, so GetShowConflictArea and SetShowConflictArea on the shared DelegateCache instance run only when
        // the layer invokes them, never while the catalog is being built.
        conflictAreas.Condition = () => DelegateCache.Instance.GetShowConflictArea();
        conflictAreas.Callback = () => DelegateCache.Instance.SetShowConflictArea();
        // The hint is a fixed looked-up string. It is not the capitalised rule category plus
        // suffix that the CreateLayer overloads produce.
        conflictAreas.Hint = RuntimeGuard.Lookup(1924525473);
        layers.Add(conflictAreas);

        // Priority Rule
        var priorityRules = new ImportRequest();
        // Priority rules follow the conflict-area pattern: object kind and alignment only, an
        // explicit rule, and deferred GetShowPriorityRules and SetShowPriorityRules calls.
        priorityRules.Origin = NetworkObjectKind.PriorityRules;
        priorityRules.Destination = AlignmentMode.PriorityRules;
        priorityRules.Kind = ConflictMarkerRules.PriorityRules;
        priorityRules.Title = RuntimeGuard.Lookup(1924466845);
        priorityRules.Note = RuntimeGuard.Lookup(1924525539);
        priorityRules.Tags = new[]
        {
            RuntimeGuard.Lookup(1924524438),
            RuntimeGuard.Lookup(1924525712),
            RuntimeGuard.Lookup(1924525816),
            RuntimeGuard.Lookup(1924525776),
            RuntimeGuard.Lookup(1924525613),
            RuntimeGuard.Lookup(1924525573),
            RuntimeGuard.Lookup(1924524493),
            RuntimeGuard.Lookup(1924525652),
            RuntimeGuard.Lookup(1924524333),
            RuntimeGuard.Lookup(1924524318),
            RuntimeGuard.Lookup(1924524404),
            RuntimeGuard.Lookup(1924526008),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924525998),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524702),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924526038),
        };
        priorityRules.Condition = () => DelegateCache.Instance.GetShowPriorityRules();
        priorityRules.Callback = () => DelegateCache.Instance.SetShowPriorityRules();
        // Like the other hand-built layers, the hint comes straight from a lookup key rather than
        // from the rule.
        priorityRules.Hint = RuntimeGuard.Lookup(1924525872);
        layers.Add(priorityRules);

        // Stop Sign
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.StopSigns,
            objectKind: NetworkObjectKind.StopSigns,
            alignment: AlignmentMode.StopSigns,
            rule: ConflictMarkerRules.StopSigns,
            caption: RuntimeGuard.Lookup(1924525825),
            title: RuntimeGuard.Lookup(1924466620),
            note: RuntimeGuard.Lookup(1924525937),

            condition: () => DelegateCache.Instance.GetShowStopSigns(),
            callback: () => DelegateCache.Instance.SetShowStopSigns(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924526272), RuntimeGuard.Lookup(1924526097),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924526089), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924526182), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Signal Head
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.SignalHeads,
            objectKind: NetworkObjectKind.SignalHeads,
            alignment: AlignmentMode.SignalHeads,
            rule: ConflictMarkerRules.SignalHeads,
            caption: RuntimeGuard.Lookup(1924526146),
            title: RuntimeGuard.Lookup(1924466607),
            note: RuntimeGuard.Lookup(1924526524),

            condition: () => DelegateCache.Instance.GetShowSignalHead(),
            callback: () => DelegateCache.Instance.SetShowSignalHead(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924526455), RuntimeGuard.Lookup(1924526406),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924526776), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924526739), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Detector
        layers.Add(AsReady(CreateLayer(
            linkKind: SignalTargetKind.Detectors,
            objectKind: NetworkObjectKind.Detectors,
            alignment: AlignmentMode.Detectors,
            rule: ConflictMarkerRules.Detectors,
            caption: RuntimeGuard.Lookup(1924402967),
            title: RuntimeGuard.Lookup(1924466640),
            note: RuntimeGuard.Lookup(1924526841),

            condition: () => DelegateCache.Instance.GetShowDetector(),
            callback: () => DelegateCache.Instance.SetShowDetector(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524617), RuntimeGuard.Lookup(1924526662), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924527017), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            })));

        // Vehicle Input
        var vehicleInputs = new ImportRequest();
        // Vehicle inputs are hand-built with no Kind assignment, unlike the conflict-area,
        // priority-rule, transit-line and travel-time layers.
        vehicleInputs.Origin = NetworkObjectKind.VehicleInputs;
        vehicleInputs.Destination = AlignmentMode.Inputs;
        vehicleInputs.Title = RuntimeGuard.Lookup(1924610707);
        vehicleInputs.Note = RuntimeGuard.Lookup(1924526986);
        vehicleInputs.Tags = new[]
        {
            RuntimeGuard.Lookup(1924526875),
            RuntimeGuard.Lookup(1924526962),
            RuntimeGuard.Lookup(1924526939),
            RuntimeGuard.Lookup(1924524349),
            RuntimeGuard.Lookup(1924527286),
            RuntimeGuard.Lookup(1924527266),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924527232),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524702),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924524283),
        };
        // GetShowVehicleInputs and SetShowVehicleInputs are wrapped in lambdas, so they are only reached when the layer's condition
        // or callback is used.
        vehicleInputs.Condition = () => DelegateCache.Instance.GetShowVehicleInputs();
        vehicleInputs.Callback = () => DelegateCache.Instance.SetShowVehicleInputs();
        vehicleInputs.Hint = RuntimeGuard.Lookup(1924527328);
        layers.Add(vehicleInputs);

        // Routing Decision
        var routingDecisions = new ImportRequest();
        // Routing decisions also set no Kind and set no link or node kind. They carry
        // sixteen tags, built in the array below.
        routingDecisions.Origin = NetworkObjectKind.RoutingDecisions;
        routingDecisions.Destination = AlignmentMode.Routings;
        routingDecisions.Title = RuntimeGuard.Lookup(1924527153);
        routingDecisions.Note = RuntimeGuard.Lookup(1924527148);
        routingDecisions.Tags = new[]
        {
            RuntimeGuard.Lookup(1924526875),
            RuntimeGuard.Lookup(1924527523),
            RuntimeGuard.Lookup(1924527494),
            RuntimeGuard.Lookup(1924527603),
            RuntimeGuard.Lookup(1924527558),
            RuntimeGuard.Lookup(1924527410),
            RuntimeGuard.Lookup(1924527367),
            RuntimeGuard.Lookup(1924527474),
            RuntimeGuard.Lookup(1924527453),
            RuntimeGuard.Lookup(1924527435),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924527791),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524702),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924524283),
        };
        routingDecisions.Condition = () => DelegateCache.Instance.GetShowRouting();
        routingDecisions.Callback = () => DelegateCache.Instance.SetShowRouting();
        routingDecisions.Hint = RuntimeGuard.Lookup(1924527859);
        layers.Add(routingDecisions);

        // Vehicle Attribute Decision
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.VehicleAttributeDecisions,
            objectKind: NetworkObjectKind.VehicleAttributeDecisions,
            alignment: AlignmentMode.VehicleAttributeDecisions,
            rule: ConflictMarkerRules.VehicleAttributeDecisions,
            caption: RuntimeGuard.Lookup(1924527821),
            title: RuntimeGuard.Lookup(1924466867),
            note: RuntimeGuard.Lookup(1924527660),

            condition: () => DelegateCache.Instance.GetShowVehicleAttributeDecisions(),
            callback: () => DelegateCache.Instance.SetShowVehicleAttributeDecisions(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924528113), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924528094), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Parking Lot
        layers.Add(AsReady(CreateLayer(
            linkKind: SignalTargetKind.ParkingLots,
            objectKind: NetworkObjectKind.ParkingLots,
            alignment: AlignmentMode.ParkingLots,
            rule: ConflictMarkerRules.ParkingLots,
            caption: RuntimeGuard.Lookup(1924527932),
            title: RuntimeGuard.Lookup(1924466477),
            note: RuntimeGuard.Lookup(1924527918),

            condition: () => DelegateCache.Instance.GetShowParkingLot(),
            callback: () => DelegateCache.Instance.SetShowParkingLot(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524617), RuntimeGuard.Lookup(1924528271), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924528339), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            })));

        // PT Stop
        layers.Add(AsReady(CreateLayer(
            linkKind: SignalTargetKind.PtStops,
            objectKind: NetworkObjectKind.BusStops,
            alignment: AlignmentMode.PtStops,
            rule: ConflictMarkerRules.Routes,
            caption: RuntimeGuard.Lookup(1924528185),
            title: RuntimeGuard.Lookup(1924528175),
            note: RuntimeGuard.Lookup(1924528130),

            condition: () => DelegateCache.Instance.GetShowBusStop(),
            callback: () => DelegateCache.Instance.SetShowBusStop(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524617), RuntimeGuard.Lookup(1924528607), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924528442), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            })));

        // Transit Line
        var transitLines = new ImportRequest();
        // Transit lines are built by hand with a rule assigned directly. Their sixteen tags end
        // with the same key used by the priority-rule layer.
        transitLines.Origin = NetworkObjectKind.TransitLines;
        transitLines.Destination = AlignmentMode.PtLines;
        transitLines.Kind = ConflictMarkerRules.DrivingBehaviors;
        transitLines.Title = RuntimeGuard.Lookup(1924528510);
        transitLines.Note = RuntimeGuard.Lookup(1924528477);
        transitLines.Tags = new[]
        {
            RuntimeGuard.Lookup(1924523574),
            RuntimeGuard.Lookup(1924528856),
            RuntimeGuard.Lookup(1924525816),
            RuntimeGuard.Lookup(1924528665),
            RuntimeGuard.Lookup(1924528742),
            RuntimeGuard.Lookup(1924528723),
            RuntimeGuard.Lookup(1924524333),
            RuntimeGuard.Lookup(1924524318),
            RuntimeGuard.Lookup(1924528713),
            RuntimeGuard.Lookup(1924529045),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924529126),
            RuntimeGuard.Lookup(1924523853),
            RuntimeGuard.Lookup(1924524702),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924526038),
        };
        // Deferred calls to GetShowTransitLines and SetShowTransitLines on the shared DelegateCache instance.
        transitLines.Condition = () => DelegateCache.Instance.GetShowTransitLines();
        transitLines.Callback = () => DelegateCache.Instance.SetShowTransitLines();
        transitLines.Hint = RuntimeGuard.Lookup(1924529095);
        // Appended after the PT stop layer, so FirstOrDefault reaches it later in the scan.
        layers.Add(transitLines);

        // Node
        layers.Add(CreateLayer(
            nodeKind: SelectableKind.Nodes,
            objectKind: NetworkObjectKind.Nodes,
            alignment: AlignmentMode.Nodes,
            rule: ConflictMarkerRules.Streets,
            note: RuntimeGuard.Lookup(1924528902),

            condition: () => DelegateCache.Instance.GetShowNode(),
            callback: () => DelegateCache.Instance.SetShowNode(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924529393),
                RuntimeGuard.Lookup(1924529379),
                RuntimeGuard.Lookup(1924524333),
                RuntimeGuard.Lookup(1924529356),
                RuntimeGuard.Lookup(1924529268),
                RuntimeGuard.Lookup(1924529249),
                RuntimeGuard.Lookup(1924529228),
                RuntimeGuard.Lookup(1924529592),
                RuntimeGuard.Lookup(1924529553),
                RuntimeGuard.Lookup(1924529547),
                RuntimeGuard.Lookup(1924529634),
                RuntimeGuard.Lookup(1924529628),
                RuntimeGuard.Lookup(1924523786),
                RuntimeGuard.Lookup(1924529608),
                RuntimeGuard.Lookup(1924529449),
                RuntimeGuard.Lookup(1924529415),
                RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702),
            }));

        // Data Collection Point
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.DataCollectionPoints,
            objectKind: NetworkObjectKind.DataCollectionPoints,
            alignment: AlignmentMode.DataCollectionPoints,
            rule: ConflictMarkerRules.Sections,
            caption: RuntimeGuard.Lookup(1924529492),
            title: RuntimeGuard.Lookup(1924610764),
            note: RuntimeGuard.Lookup(1924529480),

            condition: () => DelegateCache.Instance.GetShowDataCollectionPoints(),
            callback: () => DelegateCache.Instance.SetShowDataCollectionPoints(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924529787), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924529731), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Travel Time Measurement
        var travelTimes = new ImportRequest();
        // Travel time measurements are the last hand-built layer: explicit rule, fixed looked-up
        // hint and deferred GetShowTravelTimeMeasurements and SetShowTravelTimeMeasurements calls.
        travelTimes.Origin = NetworkObjectKind.TravelTimeMeasurements;
        travelTimes.Destination = AlignmentMode.TravelTimes;
        travelTimes.Kind = ConflictMarkerRules.TravelTimeMeasurements;
        travelTimes.Title = RuntimeGuard.Lookup(1924530067);
        travelTimes.Note = RuntimeGuard.Lookup(1924530164);
        travelTimes.Tags = new[]
        {
            RuntimeGuard.Lookup(1924523574),
            RuntimeGuard.Lookup(1924530039),
            RuntimeGuard.Lookup(1924525816),
            RuntimeGuard.Lookup(1924530005),
            RuntimeGuard.Lookup(1924513978),
            RuntimeGuard.Lookup(1924513937),
            RuntimeGuard.Lookup(1924527558),
            RuntimeGuard.Lookup(1924514036),
            RuntimeGuard.Lookup(1924524333),
            RuntimeGuard.Lookup(1924524318),
            RuntimeGuard.Lookup(1924523786),
            RuntimeGuard.Lookup(1924514000),
            RuntimeGuard.Lookup(1924524273),
            RuntimeGuard.Lookup(1924526038),
        };
        // As with the other layers, the condition runs only when it is evaluated, not at catalog
        // construction.
        travelTimes.Condition = () => DelegateCache.Instance.GetShowTravelTimeMeasurements();
        travelTimes.Callback = () => DelegateCache.Instance.SetShowTravelTimeMeasurements();
        travelTimes.Hint = RuntimeGuard.Lookup(1924513854);
        layers.Add(travelTimes);

        // Queue Counter
        layers.Add(AsHidden(CreateLayer(
            linkKind: SignalTargetKind.QueueCounters,
            objectKind: NetworkObjectKind.QueueCounters,
            alignment: AlignmentMode.QueueCounters,
            rule: ConflictMarkerRules.Links,
            caption: RuntimeGuard.Lookup(1924484385),
            title: RuntimeGuard.Lookup(1924610595),
            note: RuntimeGuard.Lookup(1924513913),

            condition: () => DelegateCache.Instance.GetShowQueueCounter(),
            callback: () => DelegateCache.Instance.SetShowQueueCounter(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924523574), RuntimeGuard.Lookup(1924514104), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924514059), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            })));
        // Sections layer, built with the node-kind overload by naming nodeKind. Its caption, title
        // and hint therefore all come from the Lanes rule rather than from lookup keys.
        layers.Add(CreateLayer(
            nodeKind: SelectableKind.Sections,
            objectKind: NetworkObjectKind.Sections,
            alignment: AlignmentMode.Sections,
            rule: ConflictMarkerRules.Lanes,
            note: RuntimeGuard.Lookup(1924514131),

            condition: () => DelegateCache.Instance.GetShowSection(),
            callback: () => DelegateCache.Instance.SetShowSection(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924529393), RuntimeGuard.Lookup(1924514340), RuntimeGuard.Lookup(1924514306),
                RuntimeGuard.Lookup(1924514407), RuntimeGuard.Lookup(1924514379), RuntimeGuard.Lookup(1924529249),
                RuntimeGuard.Lookup(1924529228), RuntimeGuard.Lookup(1924514721), RuntimeGuard.Lookup(1924529553),
                RuntimeGuard.Lookup(1924529547), RuntimeGuard.Lookup(1924529634), RuntimeGuard.Lookup(1924514715),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924514800), RuntimeGuard.Lookup(1924529449),
                RuntimeGuard.Lookup(1924514770), RuntimeGuard.Lookup(1924523853), RuntimeGuard.Lookup(1924524702),
            }));

        // Pavement Marking
        layers.Add(CreateLayer(
            linkKind: SignalTargetKind.PavementMarkings,
            objectKind: NetworkObjectKind.PavementMarkings,
            alignment: AlignmentMode.PavementMarkings,
            rule: ConflictMarkerRules.Nodes,
            caption: RuntimeGuard.Lookup(1924514604),
            title: RuntimeGuard.Lookup(1924466447),
            note: RuntimeGuard.Lookup(1924514565),

            condition: () => DelegateCache.Instance.GetShowPavementMarking(),
            callback: () => DelegateCache.Instance.SetShowPavementMarking(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924524438), RuntimeGuard.Lookup(1924514846), RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924524349), RuntimeGuard.Lookup(1924524333), RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924524404), RuntimeGuard.Lookup(1924524389),
                RuntimeGuard.Lookup(1924523786), RuntimeGuard.Lookup(1924514925), RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702), RuntimeGuard.Lookup(1924524273), RuntimeGuard.Lookup(1924524283),
            }));

        // Obstacle
        layers.Add(CreateLayer(
            nodeKind: SelectableKind.Obstacles,
            objectKind: NetworkObjectKind.Obstacles,
            alignment: AlignmentMode.Obstacles,
            rule: ConflictMarkerRules.VehicleCompositions,
            note: RuntimeGuard.Lookup(1924514895),

            condition: () => DelegateCache.Instance.GetShowObstacle(),
            callback: () => DelegateCache.Instance.SetShowObstacle(),
            tags: new[]
            {
                RuntimeGuard.Lookup(1924515492),
                RuntimeGuard.Lookup(1924515480),
                RuntimeGuard.Lookup(1924515542),
                RuntimeGuard.Lookup(1924515381),
                RuntimeGuard.Lookup(1924515334),
                RuntimeGuard.Lookup(1924515448),
                RuntimeGuard.Lookup(1924524493),
                RuntimeGuard.Lookup(1924529249),
                RuntimeGuard.Lookup(1924524333),
                RuntimeGuard.Lookup(1924524318),
                RuntimeGuard.Lookup(1924515418),
                RuntimeGuard.Lookup(1924515769),
                RuntimeGuard.Lookup(1924529553),
                RuntimeGuard.Lookup(1924529547),
                RuntimeGuard.Lookup(1924523786),
                RuntimeGuard.Lookup(1924515729),
                RuntimeGuard.Lookup(1924523853),
                RuntimeGuard.Lookup(1924524702),
                RuntimeGuard.Lookup(1924524273),
                RuntimeGuard.Lookup(1924526038),
            }));

        // Published last. Because this assignment is inside the static constructor, no caller can
        // read Layers before all entries are in place.
        Layers = layers;
    }

    /// <summary>
    /// Returns the first layer, in catalog order, that the filter's MatchesOrigin method accepts for the
    /// given object kind, or null when none does. Unlike the two lookups below, it has no early
    /// return for a None value.
    /// </summary>
    public static ImportRequest FindLayerByType(NetworkObjectKind kind)
    {
        var filter = new LayerTypeFilter { Kind = kind };
        return Layers.FirstOrDefault(filter.MatchesOrigin);
    }

    /// <summary>
    /// A None kind returns null without scanning. Otherwise it returns the first layer accepted by
    /// the filter's MatchesTarget method, or null. Only layers created through the link-kind CreateLayer
    /// overload had a SignalTargetKind set (Target).
    /// </summary>
    public static ImportRequest FindLayerByLinkKind(SignalTargetKind kind)
    {
        var filter = new LinkKindFilter { Kind = kind };
        // filter.Kind holds the same value as kind, so this test is the None check on the
        // argument.
        return filter.Kind == SignalTargetKind.None ? null : Layers.FirstOrDefault(filter.MatchesTarget);
    }

    /// <summary>
    /// A None kind returns null without scanning. Otherwise it returns the first layer accepted by
    /// MatchesProfile. Only the node, section and obstacle layers were built through the node-kind overload.
    /// </summary>
    public static ImportRequest FindLayerByNodeKind(SelectableKind kind)
    {
        var filter = new NodeKindFilter { Kind = kind };
        return filter.Kind == SelectableKind.None ? null : Layers.FirstOrDefault(filter.MatchesProfile);
    }

    // local helpers
    private static ImportRequest CreateLayer(
        SignalTargetKind linkKind,
        NetworkObjectKind objectKind,
        AlignmentMode alignment,
        RuleBase rule,
        string caption,
        string title,
        string note,
        Func<bool> condition,
        Action callback,
        string[] tags)
    {
        // Link-kind overload. C# picks it whenever the call names a linkKind argument. The caller
        // supplies caption and title; only the hint is derived from the rule.
        var layer = new ImportRequest();
        layer.Origin = objectKind;
        layer.Destination = alignment;
        // Setting the link kind (Target) is the step that sets these layers apart from the
        // hand-built ones, which set only an object kind and an alignment.
        layer.Target = linkKind;
        // Kind is assigned before the hint is built, but the hint reads the rule parameter, not
        // Kind, so this order is not required.
        layer.Kind = rule;
        layer.Caption = caption;
        layer.Title = title;
        layer.Note = note;
        layer.Tags = tags;
        layer.Condition = condition;
        // The condition and callback delegates are stored, not invoked.
        layer.Callback = callback;
        // The hint is the rule category with its first character upper-cased under the invariant
        // culture, followed by a looked-up suffix. For a category "abc" it begins "Abc".
        // GetCategory() is called twice and must return a non-empty string, because reading index
        // 0 of an empty string throws IndexOutOfRangeException.
        layer.Hint = $"{char.ToUpper(rule.GetCategory()[0], System.Globalization.CultureInfo.InvariantCulture)}{rule.GetCategory().Substring(1)}{RuntimeGuard.Lookup(1924515826)}";
        return layer;
    }

    private static ImportRequest CreateLayer(
        SelectableKind nodeKind,
        NetworkObjectKind objectKind,
        AlignmentMode alignment,
        RuleBase rule,
        string note,
        Func<bool> condition,
        Action callback,
        string[] tags)
    {
        // Node-kind overload: caption, title and hint all derive from the rule, so callers pass
        // only a note. TsmName is the category with an invariant-culture capital first letter; for
        // example "abc" becomes "Abc". It is computed once and reused for Title and Hint.
        var TsmName = $"{char.ToUpper(rule.GetCategory()[0], System.Globalization.CultureInfo.InvariantCulture)}{rule.GetCategory().Substring(1)}";
        var layer = new ImportRequest();
        layer.Origin = objectKind;
        layer.Destination = alignment;
        // The SelectableKind takes the place that the SignalTargetKind holds in the other
        // overload.
        layer.Profile = nodeKind;
        layer.Kind = rule;
        // Caption uses rule.Name, not the category, capitalised the same way. Name must also be
        // non-empty, since its first character is read.
        layer.Caption = $"{char.ToUpper(rule.Name[0], System.Globalization.CultureInfo.InvariantCulture)}{rule.Name.Substring(1)}";
        layer.Title = TsmName;
        layer.Note = note;
        layer.Tags = tags;
        layer.Condition = condition;
        layer.Callback = callback;
        // Same hint shape as the link overload: the capitalised category followed by the same
        // looked-up suffix.
        layer.Hint = $"{TsmName}{RuntimeGuard.Lookup(1924515826)}";
        return layer;
    }

    /// <summary>
    /// Extension method that sets IsReady to true and returns the same instance, so it can wrap a
    /// CreateLayer call inside layers.Add. It is applied to the reduced speed area, detector,
    /// parking lot and PT stop layers.
    /// </summary>
    private static ImportRequest AsReady(this ImportRequest request)
    {
        request.IsReady = true;
        return request;
    }

    /// <summary>
    /// Same chaining pattern setting IsHidden to true; applied only to the queue counter layer.
    /// </summary>
    private static ImportRequest AsHidden(this ImportRequest request)
    {
        request.IsHidden = true;
        return request;
    }

    private sealed partial class LinkKindFilter
    {
        /// <summary>
        /// Set in the object initializer before the predicate is handed to FirstOrDefault. Each
        /// lookup creates its own filter, so lookups for different kinds never share this field.
        /// </summary>
        public SignalTargetKind Kind;
    }

    private sealed partial class NodeKindFilter
    {
        /// <summary>
        /// Set per lookup, as in LinkKindFilter; FindLayerByNodeKind tests it against None before
        /// scanning.
        /// </summary>
        public SelectableKind Kind;
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// The one shared instance whose methods every condition and callback lambda in the catalog
        /// calls.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed partial class LayerTypeFilter
    {
        /// <summary>
        /// Set per call by FindLayerByType; no None check is made on it before the scan.
        /// </summary>
        public NetworkObjectKind Kind;
    }
}

/// <summary>
/// One selectable junction row. Only IsIncluded goes through SetProperty and raises a change
/// notification; the other setters write their backing fields directly and raise none.
/// </summary>
public sealed class JunctionDetails : ObservableObject
{
    /// <summary>
    /// Starts false, so a newly created row is not included until IsIncluded is set.
    /// </summary>
    private bool isIncluded = false;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string accessPointKey;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string junctionType;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string reference;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string nodeName;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string zoneSummary;
    [field: System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool hasImportedTurningMovementCounts;

    public JunctionDetails()
    {
    }

    public string AccessPointKey
    {
        get => accessPointKey;
        set => accessPointKey = value;
    }

    public string JunctionType
    {
        get => junctionType;
        set => junctionType = value;
    }

    public string Reference
    {
        get => reference;
        set => reference = value;
    }

    public string NodeName
    {
        get => nodeName;
        set => nodeName = value;
    }

    public string ZoneSummary
    {
        get => zoneSummary;
        set => zoneSummary = value;
    }

    /// <summary>
    /// Plain field write, so TurningCountsDisplay is not re-announced when this flag changes.
    /// </summary>
    public bool HasImportedTurningMovementCounts
    {
        get => hasImportedTurningMovementCounts;
        set => hasImportedTurningMovementCounts = value;
    }

    /// <summary>
    /// Recomputed on every get, choosing between two looked-up strings according to
    /// HasImportedTurningMovementCounts.
    /// </summary>
    public string TurningCountsDisplay
    {
        get
        {
            return HasImportedTurningMovementCounts
                ? RuntimeGuard.Lookup(1924536570)
                : RuntimeGuard.Lookup(1924536563);
        }
    }

    public bool IsIncluded
    {
        get => isIncluded;
        // SetProperty is given a looked-up string as the property name carried in the
        // notification.
        set => this.SetProperty(ref isIncluded, value, RuntimeGuard.Lookup(1924536556));
    }
}

// The condition and callback bodies of the layers, and the three lookup filters, each written from
// its call site. A layer's condition asks whether the map draws its objects (the layer's Show
// setting); when it does not, the main window runs the callback, which turns that drawing on, then
// redraws the map and shows the layer's hint (MainWindow2.SelectTarget). The filters test the kind
// each lookup names against the kind the layer was built with.
internal static partial class LayerCatalog
{
    private sealed partial class DelegateCache
    {
        internal bool GetShowDesiredSpeedDecisions() => VHelper.Properties.Settings.Default.ShowDesiredSpeedDecisions;

        internal void SetShowDesiredSpeedDecisions() => VHelper.Properties.Settings.Default.ShowDesiredSpeedDecisions = true;

        internal bool GetShowReducedSpeedAreas() => VHelper.Properties.Settings.Default.ShowReducedSpeedAreas;

        internal void SetShowReducedSpeedAreas() => VHelper.Properties.Settings.Default.ShowReducedSpeedAreas = true;

        internal bool GetShowConflictArea() => VHelper.Properties.Settings.Default.ShowConflictArea;

        internal void SetShowConflictArea() => VHelper.Properties.Settings.Default.ShowConflictArea = true;

        internal bool GetShowPriorityRules() => VHelper.Properties.Settings.Default.ShowPriorityRules;

        internal void SetShowPriorityRules() => VHelper.Properties.Settings.Default.ShowPriorityRules = true;

        internal bool GetShowStopSigns() => VHelper.Properties.Settings.Default.ShowStopSigns;

        internal void SetShowStopSigns() => VHelper.Properties.Settings.Default.ShowStopSigns = true;

        internal bool GetShowSignalHead() => VHelper.Properties.Settings.Default.ShowSignalHead;

        internal void SetShowSignalHead() => VHelper.Properties.Settings.Default.ShowSignalHead = true;

        internal bool GetShowDetector() => VHelper.Properties.Settings.Default.ShowDetector;

        internal void SetShowDetector() => VHelper.Properties.Settings.Default.ShowDetector = true;

        internal bool GetShowVehicleInputs() => VHelper.Properties.Settings.Default.ShowVehicleInputs;

        internal void SetShowVehicleInputs() => VHelper.Properties.Settings.Default.ShowVehicleInputs = true;

        internal bool GetShowRouting() => VHelper.Properties.Settings.Default.ShowRouting;

        internal void SetShowRouting() => VHelper.Properties.Settings.Default.ShowRouting = true;

        internal bool GetShowVehicleAttributeDecisions() => VHelper.Properties.Settings.Default.ShowVehicleAttributeDecisions;

        internal void SetShowVehicleAttributeDecisions() => VHelper.Properties.Settings.Default.ShowVehicleAttributeDecisions = true;

        internal bool GetShowParkingLot() => VHelper.Properties.Settings.Default.ShowParkingLot;

        internal void SetShowParkingLot() => VHelper.Properties.Settings.Default.ShowParkingLot = true;

        internal bool GetShowBusStop() => VHelper.Properties.Settings.Default.ShowBusStop;

        internal void SetShowBusStop() => VHelper.Properties.Settings.Default.ShowBusStop = true;

        internal bool GetShowTransitLines() => VHelper.Properties.Settings.Default.ShowTransitLines;

        internal void SetShowTransitLines() => VHelper.Properties.Settings.Default.ShowTransitLines = true;

        internal bool GetShowNode() => VHelper.Properties.Settings.Default.ShowNode;

        internal void SetShowNode() => VHelper.Properties.Settings.Default.ShowNode = true;

        internal bool GetShowDataCollectionPoints() => VHelper.Properties.Settings.Default.ShowDataCollectionPoints;

        internal void SetShowDataCollectionPoints() => VHelper.Properties.Settings.Default.ShowDataCollectionPoints = true;

        internal bool GetShowTravelTimeMeasurements() => VHelper.Properties.Settings.Default.ShowTravelTimeMeasurements;

        internal void SetShowTravelTimeMeasurements() => VHelper.Properties.Settings.Default.ShowTravelTimeMeasurements = true;

        internal bool GetShowQueueCounter() => VHelper.Properties.Settings.Default.ShowQueueCounter;

        internal void SetShowQueueCounter() => VHelper.Properties.Settings.Default.ShowQueueCounter = true;

        internal bool GetShowSection() => VHelper.Properties.Settings.Default.ShowSection;

        internal void SetShowSection() => VHelper.Properties.Settings.Default.ShowSection = true;

        internal bool GetShowPavementMarking() => VHelper.Properties.Settings.Default.ShowPavementMarking;

        internal void SetShowPavementMarking() => VHelper.Properties.Settings.Default.ShowPavementMarking = true;

        internal bool GetShowObstacle() => VHelper.Properties.Settings.Default.ShowObstacle;

        internal void SetShowObstacle() => VHelper.Properties.Settings.Default.ShowObstacle = true;
    }

    private sealed partial class LinkKindFilter
    {
        internal bool MatchesTarget(ImportRequest layer) => layer.Target == this.Kind;
    }

    private sealed partial class NodeKindFilter
    {
        internal bool MatchesProfile(ImportRequest layer) => layer.Profile == this.Kind;
    }

    private sealed partial class LayerTypeFilter
    {
        internal bool MatchesOrigin(ImportRequest layer) => layer.Origin == this.Kind;
    }
}
