/*
 * Adds path and diagnostic helpers to the network. A path query's edges are folded into a labeled
 * lane path that records the sequence of roads and two running totals. Detectors of zero length
 * are reported as issue records, placed on their link when that link is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuickGraph;
using VHelper.Properties;
using Point = System.Windows.Point;

namespace VHelper
{
    public partial class VISSIMNetwork
    {

        /// <summary>
        /// A known connector id is replaced by its link id or source id, depending on the flag; any
        /// other id is returned unchanged.
        /// </summary>
        private long GetConnectorEndpointID(long id, bool useLinkId)
        {
            if (Connectors.TryGetValue(id, out VISSIMConnector connector))
            {
                return useLinkId ? connector.GetLinkId() : connector.GetSourceId();
            }

            return id;
        }

        private LanePath BuildPathResultFromEdges(
            TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> tryGetPaths,
            LocatedDistance target,
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeCost,
            string label)
        {
            LanePath result = LanePath.CreateLabeled(label);
            // With no query function, or no path to the target, the result stays labeled and not
            // completed.
            if (tryGetPaths == null || !tryGetPaths(target, out IEnumerable<TaggedEdge<LocatedDistance, SpanSection>> edges))
            {
                return result;
            }

            result.SetCompleted(true);
            result.SetLabel(string.Empty);
            result.SetEndCost(0d);
            result.SetStartCost(0d);

            foreach (TaggedEdge<LocatedDistance, SpanSection> edge in edges)
            {
                long linkConnectorID = edge.Tag.GetRoad().ID;
                // Consecutive edges on the same road share one path entry, so roads 5, 5, 7 give
                // path [5, 7]; a road that recurs after a different one is added again.
                if (result.Path.Count == 0 || result.Path[result.Path.Count - 1] != linkConnectorID)
                {
                    result.Path.Add(linkConnectorID);
                }

                // EndCost sums the caller's per-edge cost, while StartCost sums the raw edge
                // lengths.
                result.SetEndCost(result.GetEndCost() + edgeCost(edge));
                result.SetStartCost(result.GetStartCost() + edge.Tag.GetLength());
            }

            return result;
        }

        private void CheckZeroLengthDetectors(VISSIMDiagnosticIssues issues)
        {
            foreach (Detector det in this.Detectors.Values)
            {
                if (det.Length == 0)
                {
                    LinkConnectorsDict.TryGetValue(det.LinkID, out VISSIMLinkConnector link);
                    string prefix = string.Format("Detector: {0}, Signal Controller: {1}, Port: {2}, Link: {3}", det.ID, det.SCID, det.PortNumber, det.LinkID);
                    if (link != null)
                    {
                        // The issue is placed at the detector's distance along its link.
                        Point position = link.GetPointAtDistance(det.Position);
                        AppUtilities.AddIssueRecord(this, prefix, "Detector Length is zero", "Detector Error", position, errordiagnoses: issues);
                    }
                    else
                    {
                        // Without a matching link, the issue gets a default point of (0,0).
                        AppUtilities.AddIssueRecord(this, prefix, "Detector Length is zero", "Detector Error", default(Point), errordiagnoses: issues);
                    }
                }
            }
        }
    }

}
