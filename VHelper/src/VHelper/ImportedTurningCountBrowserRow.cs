/*
 * One imported turning-count row for a node and period with start and end times. Its movement
 * counts use case-insensitive keys, so "NBL" and "nbl" name the same entry.
 */
using System;
using System.Collections.Generic;

namespace VHelper
{
    public sealed class ImportedTurningCountBrowserRow
    {
        public long NodeID { get; set; }
        public string Name { get; set; }
        public string Period { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public IDictionary<string, int?> MovementValues { get; set; } =
            new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);
    }
}
