/*
 * The tool panel's per-group filter: NetworkMapView.ToolTipsAndRouteConnectors fills Types with the object kinds of a layer
 * entry's radio buttons and keeps the panel items whose kind is one of them.
 */
using System.Collections.Generic;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        private sealed class GroupFilter
        {
            public HashSet<ButtonInfo> Types;

            internal bool Accepts(ItemDescriptor item)
            {
                return item != null && Types.Contains(item.Type);
            }
        }
    }
}
