// Global aliases from helper t3 whose targets are not in the build yet (this file builds once they are).

// Connector road in VISSIMNetwork.6.2/Navigation: GetPosition, GetSourceId, GetLinkId, GetSpeed, Length, ID = RoadSegment's members.
global using Connector2 = RoadSegment;
// Navigation graph edge tag: the other versions tag edges with SpanSection; same ctor (road, weight, length, start, end).
global using NavigationEdgeTag = SpanSection;
// StreetLight O-D import entry (Source, mapping settings, link->zone names, List<ReportRow>) = DataSourceHolder.
global using PatternItem = DataSourceHolder;
// Per-file batch outcome (path = ccf(), output directory = ccg(), error = tue()): Views/MainWindow2.10 does the same with ErrorReport.
global using CorridorItem = ErrorReport;
// Browser/route-editor object-kind row: new RoadEntry(kind, header, count), .Type; ApplyEditorMode/CreateOptionNode take ObjectPanel.
global using RoadEntry = ObjectPanel;
// Bus stop (ID, Name, LinkID, LaneID, Position, Length): VISSIMNetwork.3 keeps BusStopDictionary as Dictionary<long, LaneRecord> (Models.cs class).
global using BusStop = LaneRecord;
// Via point (link ID, distance): RouteEditorControl.routeCache holds List<SegmentPoint>, same ctor/GetSegmentId/Distance.
global using RouteConnector = SegmentPoint;
// Route via point in the other map-view version: new ConnectorItem(linkId, distance), .Distance (its ejl() is GetSegmentId()).
global using ConnectorItem = SegmentPoint;
// Travel time measurement (ID, Start/EndLinkID, Start/EndLinkPos, Cumulative*LinkPos) = VHelper.TravelTimeMeasurement.
global using VISSIMTravelTimeMeasurement = VHelper.TravelTimeMeasurement;
// Map engine change event args: the engine is built from the network with a history like NetworkEditor, whose change event carries NotificationArgs.
global using NetworkChangedArgs = NotificationArgs;
// Render pass context: new IRenderContext(network, visual, pixelsPerDip, builder, file), .VHelperFile = NetworkRenderContext (gzh/ust/usu are its getters).
global using IRenderContext = NetworkRenderContext;
// The program's main window (Application.MainWindow, CurrentFilePath, INotifyPropertyChanged) = Views.MainWindow2.
global using NetworkWindow = Views.MainWindow2;
// Link or connector in VISSIMNetwork.6.2 (GetLinkConnector returns a link or a Connector2 = RoadSegment): their base LinkConnector.
global using LinkConnectorInfo = LinkConnector;
// Desired speed decision: VISSIMNetwork.3 keeps DesiredSpeedDecisions as Dictionary<long, LaneSpeedRecord>.
global using VISSIMDesiredSpeedDecision = LaneSpeedRecord;
