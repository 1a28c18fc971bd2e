/*
 * Declares part of VISSIMNetwork: public change flags that start false, plus collections that
 * start empty. The graph and the attribute dictionary start null, and the reference point starts
 * at its default value.
 */
using System.Collections.Generic;
using QuickGraph;
using RBush;
using Point = System.Windows.Point;

namespace VHelper
{
    public partial class VISSIMNetwork
    {

        /// <summary>
        /// Public setters let any caller raise or clear each flag on its own.
        /// </summary>
        public bool LinksChanged { get; set; } = false;
        public bool DataCollectionsChanged { get; set; } = false;
        public bool DetectorsChanged { get; set; } = false;
        public bool TravelTimesChanged { get; set; } = false;
        public bool RefPointsChanged { get; set; } = false;
        public bool NodesChanged { get; set; } = false;
        public bool SectionsChanged { get; set; } = false;
        public bool ObstaclesChanged { get; set; } = false; 
        public bool RBCChanged { get; set; } = false;
        /// <summary>
        /// Indexing a missing key throws, so a key's list must exist before items are added to it.
        /// </summary>
        private Dictionary<long, List<LinkPosition>> connectorEntries = new Dictionary<long, List<LinkPosition>>();
        /// <summary>
        /// Starts null and must be assigned before use.
        /// </summary>
        private IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> bidirectionalGraph;
        private List<string> highlightRouteIdList = new List<string>();
        /// <summary>
        /// Readonly fixes only the reference; the list's contents can still change.
        /// </summary>
        internal readonly List<ConflictAreaSource> ConflictAreas2 = new List<ConflictAreaSource>();
        internal List<CompressedPayload> sectionList = new List<CompressedPayload>();
        private List<LaneSegment2> evaluationItemList = new List<LaneSegment2>();
        private Point refPointNetValue;
        /// <summary>
        /// The sorted dictionary enumerates connectors in ascending key order.
        /// </summary>
        private SortedDictionary<long, VISSIMLinkConnector> linkConnectorLookup = new SortedDictionary<long, VISSIMLinkConnector>();
        /// <summary>
        /// Starts null, unlike the collections around it.
        /// </summary>
        private Dictionary<string, string> customAttributeValues;
        public Dictionary<string, Volume> ExtractedODMatrix = new Dictionary<string, Volume>();
    }
}
