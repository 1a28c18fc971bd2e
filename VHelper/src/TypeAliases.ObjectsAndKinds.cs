// Global aliases: names the callers use -> the type that stands for them.

// Data collection point (ID, LinkID, LaneID, PositionDistance; DCPsDictionary values). NetworkMapView's own
// link position struct is NetworkMapView.LanePosition.
global using LanePosition = VHelper.VISSIMDataCollectionPoint;

// Navigation graph vertex: the other VISSIMNetwork versions build AdjacencyGraph<LocatedDistance, ...>; Distance, sections' values.
global using NavigationVertex = LocatedDistance;
// Node diagram turn arrow (from/to vectors, ortho vectors, centre, FromDirectionLabel, angle, label text) = ApproachGeometry.
global using ConnectorPath = ApproachGeometry;
// Per-vehicle-type volume (TotalVolume, ContainsVehicleType, ClearEachVehicleTypeVolume) = VISSIMVolumebyVehicleType.
global using Volume = VHelper.VISSIMVolumebyVehicleType;
// Map radio-button object kind: every member used (LinkConnectors, Nodes, StopSigns, ...) is a NetworkObjectKind member.
global using ButtonInfo = Views.NetworkObjectKind;
// Chart point (X, Y) used by global-namespace charts: VHelper.PointRecord.
global using PointRecord = VHelper.PointRecord;
// Path-file import progress report (PathType, FileName, file/record counts, percent) = CorridorEditor.ImportProgress.
global using PathDescriptor = CorridorEditor.ImportProgress;
// Routing decision type (Static, Partial, Parking): VISSIMRouteDecisionStatic.RoutingType is RoutingEnums.ZoneType = Views.ZoneType.
global using VISSIMRoutingType = Views.ZoneType;
// Time distribution (ID, Name, Mean, StdDev, Type, values): VISSIMNetwork.VolumesAndSpeeds keeps TimeDistributions as Dictionary<int, DistributionStatistics>.
global using TimeDistribution = DistributionStatistics;
// Editor style/destination of a browser section or map layer (None, Links, Inputs, ..., Routings): ImportRequest.Destination is AlignmentMode, same members.
global using ShowMode = AlignmentMode;
// Why a reachable-segment search branch stopped (Complete, LimitReached, DeadEnd, Cycle): the same kinds as RouteEndReason in the other version.
global using PathStepKind = VHelper.RouteEndReason;
// Network level (ID, Name, Visible, zCoord; VISSIMNetwork.Levels values; NetworkDataView lists them as MapLayerItem2).
global using Level = MapLayerItem2;
global using NetworkLevel = MapLayerItem2;
// Route-name replacement row (Find, ReplaceWith, VehicleClass, Comments) edited in the grids = ReplacementRule.
global using EditorState = ReplacementRule;
// Row of a StreetLight O-D group (origin, destination, day type/part, trips): ZoneMatrixLoader fills group rows with ReportRow.
global using StreetLightRow = ReportRow;
// Simulation run settings new X(1, 3, 60) in MainWindow2: the other MainWindow2 version holds the same field as RenderSettings(1, 3, 60).
global using RetryPolicy = RenderSettings;
// Link evaluation measure (Density, Speed, Volume) read per segment and lane = EvalMetric ("measure read from a link evaluation").
global using MoeType = EvalMetric;
// Command handlers' event args in files that lack the using: WPF's own System.Windows.Input.ExecutedRoutedEventArgs.
global using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
// Routing-type choice (display text, optional Static/Partial/Parking) for a combo box = RoutingOption.
global using ConnectorOption = RoutingOption;
// Offset reference of the legacy controller's global settings (LeadGreen, ...): BinaryTableReader reads GlobalSettings().OffsetReference as LagType.
global using CoordinationPhase = LagType;
// INotifyPropertyChanged base (its subclass raises PropertyChanged through gew(name)) = VHelper.ObservableObject, the fullest such base.
global using ChangeNotifier = VHelper.ObservableObject;
