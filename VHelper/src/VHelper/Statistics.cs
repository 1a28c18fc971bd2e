/*
 * One link split recorded by the network's edit tracker: the source link and the new link made
 * from its second part, with the points before and after the split. NetworkXmlWriter replays each
 * split into the network file (clones the link element, rewrites both point lists and the paths
 * that run over the source link).
 */
using System.Collections.Generic;

namespace VHelper
{
    public class Statistics
    {
        /// <summary>The id of the link that was split.</summary>
        public long SourceLinkId;

        /// <summary>The id of the new link holding the second part.</summary>
        public long successCount;

        /// <summary>The id that paths over the split place between the two parts.</summary>
        public long failureCount;

        /// <summary>The source link's point keys before the split.</summary>
        public List<object> SourcePointKeys = new List<object>();

        /// <summary>The source link's points before the split.</summary>
        public List<Coordinate> SourcePointsBefore = new List<Coordinate>();

        /// <summary>The source link's points after the split.</summary>
        public List<Coordinate> groups = new List<Coordinate>();

        /// <summary>The new link's points.</summary>
        public List<Coordinate> history = new List<Coordinate>();
    }
}
