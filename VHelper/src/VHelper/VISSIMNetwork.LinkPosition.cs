/*
 * Pairs a distance value with a LocatedDistance inside VISSIMNetwork; the distance goes through a
 * property, the LocatedDistance only through GetNode and SetNode, and neither path checks its
 * input.
 */
using System.Collections.Generic;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        private sealed class LinkPosition
        {
            /// <summary>
            /// Both fields are hidden from the debugger, so the debugger shows Distance and not its
            /// backing field, and the node does not appear at all, being reached only through
            /// methods.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private double distance;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private LocatedDistance node;

            public double Distance
            {
                get
                {
                    return this.distance;
                }
                set
                {
                    this.distance = value;
                }
            }

            public LocatedDistance GetNode()
            {
                return this.node;
            }

            public void SetNode(LocatedDistance value)
            {
                this.node = value;
            }
        }
    }
}
