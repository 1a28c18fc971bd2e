// Global alias (its target is not in the build yet; this file builds once it is).
// Route via point in the other map-view version: new ConnectorItem(linkId, distance), .Distance.
global using ConnectorItem = SegmentPoint;
