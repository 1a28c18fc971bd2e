// NetworkData2.Controllers holds the time-sliced route paths that the route
// rewriter turns into routing decisions: key, start and end link with distances, vehicle classes, the link
// path, per-interval relative flows and the decisions they came from, as PathRecord keeps them.
global using ControllerItem = PathRecord;
