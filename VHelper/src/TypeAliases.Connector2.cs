// Global alias (its target is not in the build yet; this file builds once it is).
// Connector road in VISSIMNetwork.RouteLookups/Navigation: GetPosition, GetSourceId, GetLinkId, GetSpeed, Length, ID = RoadSegment's members (RoadSegment is an alias of SegmentProfile).
global using Connector2 = SegmentProfile;
