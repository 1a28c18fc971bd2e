/*
 * The browser's expanded-state event, whose add/remove accessors were lost with the rest of its
 * subscribe methods: SetExpanded raises the field expandedChanged right after it has changed the state and
 * the Expand button's label, before it scrolls the selection into view. The other version of this
 * browser (src/CorridorEditor, out of the build) raises its field at the same place with the same
 * delegate type (EventHandler) and names the event NetworkChanged.
 * The row activation (rowActivated: a row double-clicked, an imported count row resolved to its
 * link or node, a routing decision or corridor OD zone row opened) lost its accessors the same way.
 */
using System;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>Raised by SetExpanded once the expanded state has changed (IsUpdating tells the new state).</summary>
        public event EventHandler NetworkChanged
        {
            add { this.expandedChanged += value; }
            remove { this.expandedChanged -= value; }
        }

        /// <summary>Raised with the activated row's kind and item.</summary>
        public event EventHandler<ItemEventArgs3> RowActivated
        {
            add { this.rowActivated += value; }
            remove { this.rowActivated -= value; }
        }
    }
}
