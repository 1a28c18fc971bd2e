// Global aliases from helper t3: names the callers use -> the type that stands for them.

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
// Time distribution (ID, Name, Mean, StdDev, Type, values): VISSIMNetwork.4 keeps TimeDistributions as Dictionary<int, DistributionStatistics>.
global using TimeDistribution = DistributionStatistics;
// Editor style/destination of a browser section or map layer (None, Links, Inputs, ..., Routings): ImportRequest.Destination is AlignmentMode, same members.
global using ShowMode = AlignmentMode;
