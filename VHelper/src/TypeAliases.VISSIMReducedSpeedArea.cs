// An alias in its own file, so it builds once its target does.
global using VISSIMReducedSpeedArea = LaneSegment; // VISSIMNetwork.2.2's RSAs value type; VISSIMNetwork.3 declares the same RSAs with LaneSegment
