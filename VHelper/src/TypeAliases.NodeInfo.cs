// Global alias, in a file of its own until its target type is in the build.
// An obstacle: NetworkMapView's conflict-rule factory takes NodeInfo where RouteEditorControl's nodeBuilder takes ElevatedObstacle, and reads it from VISSIMNetwork.Obstacles (Dictionary<long, ElevatedObstacle>).
global using NodeInfo = ElevatedObstacle;
