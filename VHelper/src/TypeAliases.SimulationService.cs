// An alias in its own file, so it builds once its target does.
global using SimulationService = NetworkEditor; // the same engine in NetworkMapView: GetRouteNetwork() (an EditedItemsProvider) takes SimulationService.RemoveMode; static GetLanePoint/GetLaneAt as NetworkEditor's in RouteRenderer
