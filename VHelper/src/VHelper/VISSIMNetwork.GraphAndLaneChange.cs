using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Windows.Point;


namespace VHelper
{
    public partial class VISSIMNetwork
    {
        private IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> GetNetworkGraph()
        {
            return this.bidirectionalGraph;
        }
        private void SetNetworkGraph(IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> a)
        {
            this.bidirectionalGraph = a;
        }
        /// <summary>
        /// Converts an internal vehicle input identifier back to the original VISSIM vehicle input identifier.
        /// </summary>
        /// <param name="internalId">Internal vehicle input identifier.</param>
        /// <returns>Original VISSIM vehicle input identifier.</returns>
        public static string GetVehicleInputGroupId(string internalId)
        {
            int a;
            string c;
            if (String.IsNullOrWhiteSpace(internalId))
            {
                c = "";
            }
            else
            {
                a = internalId.IndexOf('-');
                c = a > 0 ? internalId.Substring(0, a) : internalId;
            }
            return c;
        }
        /// <summary>
        /// the route IDs to be highlihgted
        /// </summary>
        public List<string> HighlightRouteIDs
        {
            get { return highlightRouteIdList; }
            set { highlightRouteIdList = value; }
        }
        public List<LaneSegment2> SegmentVolumeResults
        {
            get { return evaluationItemList; }
        }
        private void AllOnSameLink(List<LaneSegment2> a)
        {
            this.evaluationItemList = a;
        }
        public Point RefPointNet
        {
            get { return refPointNetValue; }
            set { refPointNetValue = value; }
        }
        /// <summary>
        /// Calculate the local scaling factor
        /// </summary>
        /// <param name="refPointMap">RefPointMap</param>
        /// <returns>Local scaling factor: The greater, the more metric distance in a network coordinate which is equivalent to 1 m</returns>
        public static double GetLocalScaling(Point refPointMap)
        {
            double a = (2 * Math.Atan(Math.Exp(1.001120232
                    * refPointMap.Y / 6378137.0)) - 1.5707963267948966)
                    * 180 / Math.PI;
            return 1 / Math.Cos(a / 180 * Math.PI);
        }
        private void SetLinkConnectors(SortedDictionary<long, VISSIMLinkConnector> a)
        {
            linkConnectorLookup = a;
        }
        /// <summary>
        /// the DTA edges stored as a dictionary, its Key is translatedDTAEdgeID in the form as 1->2 independent of the path IDs, Value DTAEdgeID
        /// in which DTAEdgeID is a unique int ID independent of O-D, e.g.: 1, 2, 3,...
        /// </summary>
        public Dictionary<string, string> DTAEdgeDict
        {
            get { return customAttributeValues; }
            set { customAttributeValues = value; }
        }
        internal FlowSummary ComputeLaneChangeRange(VISSIMConnector a)
        {
            var list = new List<double>();

            // Collect distance distributions used by this connector.
            var ids = new HashSet<int>();
            if (a.LaneChangeDistanceDistributionID > 0)
            {
                ids.Add(a.LaneChangeDistanceDistributionID);
            }

            foreach (var id in a.GetLaneSpeeds().Values)
            {
                if (id > 0) ids.Add(id);
            }

            if (!(a.LaneChangeDistanceDistributionID > 0))
            {
                list.Add(a.LaneChangeDistance);
            }

            foreach (var id in ids)
            {
                if (DistanceDistributions.TryGetValue(id, out var dist) && dist.GetValues().Count > 0)
                {
                    list.Add(dist.GetMinKey());
                    list.Add(dist.GetMaxKey());
                }
            }

            if (list.Count == 0)
            {
                list.Add(a.LaneChangeDistance);
            }

            var range = new FlowSummary();
            range.SetFirstValue(list.Min());
            range.SetSecondValue(list.Max());
            range.SetIndexes(ids.OrderBy(x => x).ToList());
            return range;
        }
        public void ModifyDrivingBehaviors()
        {
            ApplyDrivingBehaviorSettings();
            DrivingBehaviorCatalog.ApplyParameters(this, ParameterTable.FromSettings(VHelper.Properties.Settings.Default));
        }
    }
}
