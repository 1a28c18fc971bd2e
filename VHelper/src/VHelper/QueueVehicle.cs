/*
 * One stretch of a queue traced upstream: the road it lies on, its start and end distance on that
 * road, and where it starts and ends measured along the queue from its head.
 */
namespace VHelper
{
    internal sealed class QueueVehicle
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private LinkConnector road;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double start;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double end;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double queueStart;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double queueEnd;

        public LinkConnector GetRoad() => this.road;
        public void SetRoad(LinkConnector value) => this.road = value;

        public double GetStart() => this.start;
        public void SetStart(double value) => this.start = value;

        public double GetEnd() => this.end;
        public void SetEnd(double value) => this.end = value;

        public double GetQueueStart() => this.queueStart;
        public void SetQueueStart(double value) => this.queueStart = value;

        public double GetQueueEnd() => this.queueEnd;
        public void SetQueueEnd(double value) => this.queueEnd = value;
    }
}
