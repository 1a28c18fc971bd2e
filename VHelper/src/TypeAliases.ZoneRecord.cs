// An alias in its own file, so it builds once its target does.
global using ZoneRecord = RouteNode; // the corridor OD zone: CorridorDemandWindow holds zones as RouteNode elsewhere; callers use Label()/Priority()/Tag()/IsOrigin()/Elevation()/CanRoute as RouteNode has them
