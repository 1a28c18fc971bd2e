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
