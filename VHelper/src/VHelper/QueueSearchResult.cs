/*
 * What VISSIMNetwork.BuildLinkRoute finds upstream of a queue start: one item per path it followed,
 * and whether the search branched.
 */
using System.Collections.Generic;

namespace VHelper
{
    internal sealed class QueueSearchResult
    {
        private readonly List<QueueItem> items = new List<QueueItem>();
        private bool branched;

        internal List<QueueItem> GetItems()
        {
            return items;
        }

        internal void SetBranched(bool value)
        {
            branched = value;
        }
    }
}
