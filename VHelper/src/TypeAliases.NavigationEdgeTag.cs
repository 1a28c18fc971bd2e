// Global alias (its target is not in the build yet; this file builds once it is).
// Navigation graph edge tag: the other versions tag edges with SpanSection; same ctor (road, weight, length, start, end).
global using NavigationEdgeTag = SpanSection;
