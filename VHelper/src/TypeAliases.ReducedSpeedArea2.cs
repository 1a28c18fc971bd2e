// An alias in its own file, so it builds once its target does.
global using ReducedSpeedArea2 = LaneSegment; // NetworkObjectExporter reads it from network.RSAs, which VISSIMNetwork.Import declares as Dictionary<long, LaneSegment>
