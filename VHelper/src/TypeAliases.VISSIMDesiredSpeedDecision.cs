// Global alias (its target is not in the build yet; this file builds once it is).
// Desired speed decision: VISSIMNetwork.Import keeps DesiredSpeedDecisions as Dictionary<long, LaneSpeedRecord>.
global using VISSIMDesiredSpeedDecision = LaneSpeedRecord;
