// An alias in its own file, so it builds once its target does.
global using RoadPosition = LaneRecord; // the bus stop: NetworkBrowserControl builds its BusStops section as CreateSection<RoadPosition> over ConflictMarkerRules.Routes (NetworkElementProvider<LaneRecord>); VISSIMNetwork.Import types BusStopDictionary with LaneRecord
