// Global alias, in a file of its own until its target type is in the build.
// A link's start distance and end offset: LinkPlacement holds one where LinkEndpoint holds a LinkOffset, and
// the link lookup keeps lists of them as RouteSet keeps lists of LinkOffset.
global using RouteSegment3 = LinkOffset;
