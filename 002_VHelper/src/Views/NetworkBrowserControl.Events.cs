/*
 * The browser's expanded-state event, whose add/remove accessors were lost with the rest of its
 * subscribe methods: SetExpanded raises the field aipu right after it has changed the state and
 * the Expand button's label, before it scrolls the selection into view. The other version of this
 * browser (src/CorridorEditor, out of the build) raises its field at the same place with the same
 * delegate type (EventHandler) and names the event NetworkChanged.
 */
using System;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>Raised by SetExpanded once the expanded state has changed (IsUpdating tells the new state).</summary>
        public event EventHandler NetworkChanged
        {
            add { this.aipu += value; }
            remove { this.aipu -= value; }
        }
    }
}
