using System.Collections.Generic;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        private sealed class LinkPosition
        {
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

        private sealed class RouteState
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private LocatedDistance Origin;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private double length;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private double width;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private int count;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private List<QueueVehicle> segments;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private HashSet<string> labels;

            public LocatedDistance GetOrigin()
            {
                return this.Origin;
            }

            public void SetOrigin(LocatedDistance value)
            {
                this.Origin = value;
            }

            public double GetLength()
            {
                return this.length;
            }

            public void SetLength(double value)
            {
                this.length = value;
            }

            public double GetWidth()
            {
                return this.width;
            }

            public void SetWidth(double value)
            {
                this.width = value;
            }

            public int GetCount()
            {
                return this.count;
            }

            public void SetCount(int value)
            {
                this.count = value;
            }

            public List<QueueVehicle> GetSegments()
            {
                return this.segments;
            }

            public void SetSegments(List<QueueVehicle> value)
            {
                this.segments = value;
            }

            public HashSet<string> GetLabels()
            {
                return this.labels;
            }

            public void SetLabels(HashSet<string> value)
            {
                this.labels = value;
            }
        }
    }
}
