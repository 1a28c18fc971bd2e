// An alias in its own file, so it builds once its target does.
global using DesiredSpeedDecision = LaneSpeedRecord; // NetworkObjectExporter reads it from network.DesiredSpeedDecisions (Dictionary<long, LaneSpeedRecord>)
