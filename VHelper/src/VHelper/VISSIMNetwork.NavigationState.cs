/*
 * The small state holders the navigation code (VISSIMNetwork.Navigation) binds its delegates to:
 * the point transform of a normalization pass, the getter/setter pairs of the position references,
 * the filters and costs of the navigation graph search, and the plan the upstream collector builds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using QuickGraph;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>Moves points into the frame's network coordinates, relative to its reference point.</summary>
        private sealed class NormalizationContext
        {
            public MercatorViewport Network;
            public Func<Point, Point> PointTransform;

            public Point TransformPoint(Point point) => Network.ToRelative(point.X, point.Y);

            /// <summary>Transforms every point of the list in place.</summary>
            public void TransformPoint(List<Point> points)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i] = PointTransform(points[i]);
                }
            }
        }

        private sealed class ElementQueryContext
        {
            public long EndLinkId;

            public bool IsEndLink(VehicleRoute busLine) => busLine.EndLinkID == EndLinkId;
        }

        private sealed class ConnectorReferenceContext
        {
            public SegmentProfile Item;

            public double Start() => Item.StartDistance();

            public void Start(double value) => Item.StartDistance(value);

            public double End() => Item.EndDistance();

            public void End(double value) => Item.EndDistance(value);
        }

        private sealed class RoutingDecisionReferenceContext
        {
            public VehicleInput2 segment;

            public double GetStartDistance() => segment.StartDistance;

            public void SetStartDistance(double value) => segment.StartDistance = value;
        }

        private sealed class RouteRangeHolder
        {
            public RouteChoice route;

            public double GetSectionStart() => route.StartDistance;

            public void SetSectionStart(double value) => route.StartDistance = value;

            public double GetSectionEnd() => route.EndDistance;

            public void SetSectionEnd(double value) => route.EndDistance = value;
        }

        private sealed class EndMarkerDistanceHolder
        {
            public VISSIMRouteEndMarker marker;

            public double GetMarkerDistance() => marker.Distance;

            public void SetMarkerDistance(double value) => marker.Distance = value;
        }

        private sealed class BusLineReferenceContext
        {
            public VehicleRoute Link;

            public double EndDistance() => Link.EndDistance;

            public void EndDistance(double value) => Link.EndDistance = value;
        }

        /// <summary>
        /// The in-edges the upstream collector may follow: a blocked edge (an offset of 1e9 or more)
        /// never; with IncludeAll every other edge, else only edges along links.
        /// </summary>
        private sealed class EdgeTagFilter
        {
            public bool IncludeAll;
            public VISSIMNetwork Network;

            public bool IsRoutable(TaggedEdge<LocationDistance, LinkSegment> edge)
            {
                if (edge.Tag == null || edge.Tag.GetLink() == null || edge.Tag.GetOffset() >= 1e9)
                    return false;
                return IncludeAll || Network.IsLink(edge.Tag.GetLink().ID);
            }
        }

        /// <summary>Accepts sections and crossings at or before the threshold distance.</summary>
        private sealed class DistanceThresholdFilter
        {
            public double threshold;

            public bool IsWithinThresholdEntry(KeyValuePair<double, LocationDistance> entry) => entry.Key <= threshold;

            public bool IsWithinThreshold(ConnectorCrossing crossing) => crossing.Distance <= threshold;
        }

        private sealed class ConnectorDistanceCalculator
        {
            public SegmentProfile Connector;
            public double targetDistance;

            public double GetPointDistance(Point point) => Connector.GetDistanceToPoint(point);

            public double GetPointDistanceAlt(Point point) => Connector.GetDistanceToPoint(point);

            public double GetDistanceDifference(ConnectorCrossing crossing) => Math.Abs(crossing.Distance - targetDistance);
        }

        private sealed class DistanceFilter
        {
            public LinkGeometry Estimator;

            public double DistanceToPoint(Point point) => Estimator.GetDistanceToPoint(point);

            public double DistanceToPointB(Point point) => Estimator.GetDistanceToPoint(point);
        }

        private sealed class EdgeFilter
        {
            public VISSIMNetwork Network;
            public PathCostMode Mode;

            public bool IsEdgeAllowed(TaggedEdge<LocationDistance, LinkSegment> edge) => Network.IsEdgeTraversable(edge, Mode);
        }

        /// <summary>An edge costs its offset, scaled by the link type preferences of the search.</summary>
        private sealed class EdgeCostCalculator
        {
            public VISSIMNetwork Network;
            public PathCostMode vehicleClassInfo;

            public double GetEdgeCost(TaggedEdge<LocationDistance, LinkSegment> edge) => Network.ScaleLinkCost(edge.Tag.GetLink(), edge.Tag.GetOffset(), vehicleClassInfo);
        }

        /// <summary>The stretches the upstream collector reached, one step per branch, and whether the walk branched.</summary>
        internal sealed class PathPlan
        {
            private readonly List<PathStep> entries = new List<PathStep>();
            private bool changeFlag;

            public List<PathStep> GetEntries() => entries;

            public bool GetChangeFlag() => changeFlag;

            public void SetChangeFlag(bool value) => changeFlag = value;
        }

        /// <summary>One branch of a plan: its segments and why it stopped.</summary>
        internal sealed class PathStep
        {
            private List<Segment> items;
            private PathStepKind mode;

            public List<Segment> GetItems() => items;

            public void SetItems(List<Segment> value) => items = value;

            public PathStepKind GetMode() => mode;

            public void SetMode(PathStepKind value) => mode = value;
        }
    }
}
