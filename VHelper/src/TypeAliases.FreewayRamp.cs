// An alias in its own file, so it builds once its target does.
global using FreewayRamp = TrackEntry; // FreewaySegment.Ramps holds it; FreewayVolumeCalculator and CorridorRenderer read segment.Ramps items as TrackEntry (ID, Type, Clone)
