// An alias in its own file, so it builds once its target does.
global using LinkEnd = RouteChoice; // NetworkMapView takes it from a routing decision's Routes (VehicleInput2.Routes: SortedDictionary<long, RouteChoice>); inside namespace VHelper, VHelper.LinkEnd (Start/End) stands first
