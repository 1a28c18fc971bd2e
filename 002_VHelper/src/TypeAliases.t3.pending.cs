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
// O-D estimation session (IsVissim, Original, Targets, Zones; djt = the static link key) = VHelper.NetworkODMESession.
global using NetworkScenario = VHelper.NetworkODMESession;
// OSM road graph cached on the network (VISSIMNetwork.ConnectorGraph): RoadNetworkBuilder stores itself there (network.ConnectorGraph = res).
global using ConnectorGraph2 = RoadNetworkBuilder;
// Base of ExcelRangeReader (reads NameCodeMap rows from a path and a WorksheetRange) = NameCodeReaderBase (its ReadMaps is ExcelRangeReader.Read).
global using mb = NameCodeReaderBase;
// Field-data study of a FieldDataStudyItem (kind, site, date, analyst, FilePath): the other version types Study as ServiceRecord.
global using aef = ServiceRecord;
// NetworkView.LoadVisualNetwork passes it to VISSIMVisualBuilder.CreateMainVisual as odArcData, whose type is ItemCollection2.
global using VisualSettings = ItemCollection2;
// Network whose ShortDistanceUnit formats a link connector's volume segments (VolumeSegmentFactory) = VHelper.VISSIMNetwork.
global using VISSIMSimulationData = VHelper.VISSIMNetwork;
// The network's run error messages (list with Count, Find, Where over RunErrorMessage) = VHelper.VISSIMRunErrorMessages.
global using RunErrorList = VHelper.VISSIMRunErrorMessages;
// Visual host's hit tester (clear, hit test at a point, step through hits) = VisualHitTester (its ftk overloads are ClearSelection/HitTest/...).
global using HitTester = VisualHitTester;
// Stored position on an element (target, value getter/setter, optional getter/setter, Kind, ID, SetAttachment, SetIdSetter) = ValueBinding.
global using ElementReference = ValueBinding;
// Main window's document model: GetDocumentModel() returns the changeTracker field, a NetworkSession.
global using DocumentModel = NetworkSession;
// Item of VISSIMNetwork.ErrorMessages (Item text, GetFixDetail) = ConflictIssue, the list's element type.
global using DiagnosticIssue = ConflictIssue;
// Link/conflict window the corridor editor opens (Window; an EventHandler and an EventHandler<LinkEventArgs> to subscribe; network setter) = CorridorEditor.FilterSet.
global using DataSaver = CorridorEditor.FilterSet;
