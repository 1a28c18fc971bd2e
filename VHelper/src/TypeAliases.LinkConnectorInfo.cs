// Global alias (its target is not in the build yet; this file builds once it is).
// Link or connector in VISSIMNetwork.RouteLookups (GetLinkConnector returns a link or a Connector2 = RoadSegment): their base LinkConnector.
global using LinkConnectorInfo = LinkConnector;
