/*
 * What one imported routing file yields: its source key, its time interval and the routing
 * decisions it holds. Files with the same source key are later given the same set of intervals.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    internal sealed class ParsedFileData
    {
        public string SourceKey { get; set; }

        public int TimeInterval { get; set; }

        public List<RoutingDecision> Decisions { get; } = new List<RoutingDecision>();
    }
}
