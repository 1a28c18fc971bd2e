// Global alias, in a file of its own until its target type is in the build.
// A freeway segment with its list of time windows: same ctor(FreewaySegment), GetSegment, lane list (GetLanes = GetLaneItems/GetFlows/GetOfferedUsages).
global using LaneSegment2 = SegmentLaneSet;
