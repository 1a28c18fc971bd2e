/*
 * One corridor path as the zone report lists it: its index, ID and name, its link count, first
 * and last link, the node IDs along it and the zones that lie on it.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    internal sealed class ObservedRow
    {
        public int Index { get; set; }

        public int Kind { get; set; }

        public string Origin2 { get; set; }

        public int Link2 { get; set; }

        public long Flow2 { get; set; }

        public long Volume { get; set; }

        public List<long> LinkIds { get; set; }

        public List<int> ZoneIds { get; set; }
    }
}
