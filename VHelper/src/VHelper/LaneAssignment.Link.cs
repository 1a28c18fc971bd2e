using System.Diagnostics;

namespace VHelper
{
    /// <summary>
    /// The form the visual builder and the map's hit testing tag their drawings with: the link the
    /// drawing belongs to, its segment (or lane) index on that link, and the kind of piece drawn.
    /// </summary>
    public sealed partial class LaneAssignment
    {
        public LaneAssignment(LinkModel link, int index, ConnectorKind kind)
        {
            this.link = link;
            this.Index(index);
            this.kind = kind;
        }

        public LaneAssignment(LinkModel link, int index, ConnectorKind kind, int laneId) : this(link, index, kind)
        {
            this.LaneID = laneId;
        }

        public LinkModel GetLink()
        {
            return this.link;
        }

        public int GetLinkId()
        {
            return this.Index();
        }

        public ConnectorKind GetVehicleType()
        {
            return this.kind;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LinkModel link;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConnectorKind kind;
    }
}
