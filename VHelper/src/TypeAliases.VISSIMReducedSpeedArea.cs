// An alias in its own file, so it builds once its target does.
global using VISSIMReducedSpeedArea = LaneSegment; // VISSIMNetwork.GraphAndLaneChange's RSAs value type; VISSIMNetwork.Import declares the same RSAs with LaneSegment
