/*
 * One browser row for an imported link count: the link's ID, name and type, plus counts keyed by
 * string, where a null value means no count.
 */
using System.Collections.Generic;

namespace VHelper
{
    public sealed class ImportedLinkCountBrowserRow
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string LinkType { get; set; }
        public IDictionary<string, int?> CountValues { get; set; } =
            new Dictionary<string, int?>();
    }
}
