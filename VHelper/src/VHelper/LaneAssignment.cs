/*
 * Holds a mutable record that ties a LinkConnector to an integer index, a ConnectorSide, a lane id
 * and a priority value. Three constructors chain, and each adds one setting to the previous one:
 * first connector, index and side, then the lane id, then the priority. Values are read and
 * written through pairs of same-named overloaded methods, except LaneID, which is a property.
 */
using System.Diagnostics;

namespace VHelper
{
    public sealed partial class LaneAssignment
    {
        /// <summary>
        /// Sets only connector, index and side, so the lane id stays 0 and the priority stays -1.
        /// </summary>
        public LaneAssignment(LinkConnector fssTN, int num, ConnectorSide vhcCat)
        {
            this.Connector(fssTN);
            this.Index(num);
            this.Phase(vhcCat);
        }

        public LaneAssignment(LinkConnector fssTN, int num, ConnectorSide vhcCat, int laneId) : this(fssTN, num, vhcCat)
        {
            this.LaneID = laneId;
        }

        /// <summary>
        /// The upstream lane id is stored as the priority: new LaneAssignment(c, 2, s, 5, 3) gives
        /// LaneID 5 and Priority() 3.
        /// </summary>
        public LaneAssignment(LinkConnector fssTN, int num, ConnectorSide vhcCat, int laneId, int laneIdUpstream) : this(fssTN, num, vhcCat, laneId)
        {
            this.Priority(laneIdUpstream);
        }

        public LinkConnector Connector()
        {
            return this.connector;
        }

        public void Connector(LinkConnector value)
        {
            this.connector = value;
        }

        public int Index()
        {
            return this.index;
        }

        public void Index(int value)
        {
            this.index = value;
        }

        public ConnectorSide Phase()
        {
            return this.phase;
        }

        public void Phase(ConnectorSide value)
        {
            this.phase = value;
        }

        public int LaneID
        {
            get
            {
                return this.laneId;
            }
            set
            {
                this.laneId = value;
            }
        }

        public int Priority()
        {
            return this.priority;
        }

        public void Priority(int value)
        {
            this.priority = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LinkConnector connector;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int index;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConnectorSide phase;

        /// <summary>
        /// 0 is the lane id when neither the four- nor five-argument constructor nor the setter
        /// supplied one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int laneId = 0;

        /// <summary>
        /// -1 is what Priority() returns unless the five-argument constructor or the setter
        /// provided a value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int priority = -1;
    }
}
