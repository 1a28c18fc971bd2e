/*
 * The ID sets a corridor's zone building checks connectors against: the links of all its paths,
 * the connectors and connection links joining paths, and the same three for the express-lane
 * subpaths alone.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    internal sealed class LinkSetGroup
    {
        private readonly HashSet<long> linkIds;
        private readonly HashSet<long> subpathLinkIds;
        private readonly HashSet<long> connectorIds;
        private readonly HashSet<long> boundaryLinkIds;
        private readonly HashSet<long> subpathConnectorIds;
        private readonly HashSet<long> subpathBoundaryLinkIds;

        internal LinkSetGroup(HashSet<long> linkIds, HashSet<long> subpathLinkIds, HashSet<long> connectorIds, HashSet<long> boundaryLinkIds, HashSet<long> subpathConnectorIds, HashSet<long> subpathBoundaryLinkIds)
        {
            this.linkIds = linkIds;
            this.subpathLinkIds = subpathLinkIds;
            this.connectorIds = connectorIds;
            this.boundaryLinkIds = boundaryLinkIds;
            this.subpathConnectorIds = subpathConnectorIds;
            this.subpathBoundaryLinkIds = subpathBoundaryLinkIds;
        }

        internal HashSet<long> LinkIds() => linkIds;
        internal HashSet<long> SubpathLinkIds() => subpathLinkIds;
        internal HashSet<long> ConnectorIds() => connectorIds;
        internal HashSet<long> BoundaryLinkIds() => boundaryLinkIds;
        internal HashSet<long> SubpathConnectorIds() => subpathConnectorIds;
        internal HashSet<long> SubpathBoundaryLinkIds() => subpathBoundaryLinkIds;
    }
}
