/*
 * One observed flow to match against the corridor's paths: either a single element the flow
 * passes (ElementId) or a gantry pair (OriginElementId to DestinationElementId), with its target
 * volume and the indices of the paths that match it.
 */
using System.Collections.Generic;
using VHelper;

namespace CorridorEditor
{
    internal sealed class OdPair
    {
        public string LinkPath { get; set; }
        public long ElementId { get; set; }
        public long OriginElementId { get; set; }
        public long DestinationElementId { get; set; }
        public double TargetVolume { get; set; }
        public ArterialObservedFlowDefinition SourceFlow { get; set; }
        public List<int> MatchedPairs { get; } = new List<int>();

        /// <summary>
        /// A single-element flow matches a path that passes the element; a gantry pair matches a
        /// path that passes the origin and, after it, the destination.
        /// </summary>
        internal bool Matches(IList<long> path)
        {
            if (path == null)
            {
                return false;
            }
            if (ElementId != 0L)
            {
                return path.Contains(ElementId);
            }
            int origin = path.IndexOf(OriginElementId);
            if (origin < 0)
            {
                return false;
            }
            for (int index = origin; index < path.Count; index++)
            {
                if (path[index] == DestinationElementId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
