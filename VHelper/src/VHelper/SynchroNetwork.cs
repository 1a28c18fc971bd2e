/*
 * Finds the links that leave or enter one node by scanning every entry of Links on each call and
 * yielding matches lazily, so the results reflect Links at the time they are enumerated.
 */
using System.Collections.Generic;

namespace VHelper
{
    internal partial class SynchroNetwork
    {
        public IEnumerable<SynchroLink> GetOutgoingLinks(long nodeId)
        {
            foreach (SynchroLink synchroLink in this.Links.Values)
            {
                // A node id that no link uses matches nothing, which gives an empty sequence
                // rather than an error.
                if (synchroLink.SourceNodeID == nodeId)
                {
                    yield return synchroLink;
                }
            }
        }

        public IEnumerable<SynchroLink> GetIncomingLinks(long nodeId)
        {
            foreach (SynchroLink synchroLink in this.Links.Values)
            {
                if (synchroLink.TargetNodeID == nodeId)
                {
                    yield return synchroLink;
                }
            }
        }
    }
}
