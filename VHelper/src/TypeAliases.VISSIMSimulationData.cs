// Global alias (its target is not in the build yet; this file builds once it is).
// Network whose ShortDistanceUnit formats a link connector's volume segments (VolumeSegmentFactory) = VHelper.VISSIMNetwork.
global using VISSIMSimulationData = VHelper.VISSIMNetwork;
