/*
 * NetworkMapView's position along a link connector's centre line: the connector, the distance from its start and
 * the lateral offset of the point it was taken from. The default value (no connector) means none.
 * The data collection points that other files call LanePosition are VISSIMDataCollectionPoint.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        internal struct LanePosition
        {
            private readonly VISSIMLinkConnector link;
            private readonly double distance;
            private readonly double lateralOffset;

            public LanePosition(VISSIMLinkConnector link, double distance, double lateralOffset)
            {
                this.link = link;
                this.distance = distance;
                this.lateralOffset = lateralOffset;
            }

            public VISSIMLinkConnector GetLink()
            {
                return link;
            }

            public VISSIMLinkConnector GetConnector()
            {
                return link;
            }

            public double Distance
            {
                get { return distance; }
            }

            public double GetLateralOffset()
            {
                return lateralOffset;
            }

            public bool IsEmpty()
            {
                return link == null;
            }

            /// <summary>
            /// Projects the point onto the nearest centre-line segment; empty when the connector has
            /// fewer than two points.
            /// </summary>
            public static LanePosition FromPoint(VISSIMLinkConnector link, Point point)
            {
                SortedList<double, Point> points = link?.SortedCenterLinePoints;
                if (points == null || points.Count < 2)
                {
                    return default(LanePosition);
                }

                double bestOffset = double.MaxValue;
                double bestDistance = 0d;
                for (int i = 1; i < points.Count; i++)
                {
                    Point start = points.Values[i - 1];
                    Vector segment = points.Values[i] - start;
                    if (segment.LengthSquared <= 0d)
                    {
                        continue;
                    }

                    double fraction = Math.Max(0d, Math.Min(1d, Vector.Multiply(point - start, segment) / segment.LengthSquared));
                    double offset = (point - (start + segment * fraction)).Length;
                    if (offset >= bestOffset)
                    {
                        continue;
                    }

                    bestOffset = offset;
                    bestDistance = points.Keys[i - 1] + fraction * (points.Keys[i] - points.Keys[i - 1]);
                }

                return bestOffset != double.MaxValue ? new LanePosition(link, bestDistance, bestOffset) : default(LanePosition);
            }

            public static Point GetPoint(VISSIMLinkConnector link, double distance)
            {
                Vector direction;
                return GetPoint(link, distance, out direction);
            }

            /// <summary>
            /// The centre-line point at the distance (clamped to the ends) and the unit heading there.
            /// </summary>
            public static Point GetPoint(VISSIMLinkConnector link, double distance, out Vector direction)
            {
                SortedList<double, Point> points = link.SortedCenterLinePoints;
                direction = new Vector(1d, 0d);
                if (points.Count == 0)
                {
                    return default(Point);
                }

                if (points.Count == 1)
                {
                    return points.Values[0];
                }

                for (int i = 1; i < points.Count; i++)
                {
                    if (points.Keys[i] < distance && i < points.Count - 1)
                    {
                        continue;
                    }

                    Point start = points.Values[i - 1];
                    Point end = points.Values[i];
                    double length = points.Keys[i] - points.Keys[i - 1];
                    double fraction = length <= 0d ? 0d : Math.Max(0d, Math.Min(1d, (distance - points.Keys[i - 1]) / length));
                    if ((end - start).LengthSquared > 0d)
                    {
                        direction = end - start;
                        direction.Normalize();
                    }
                    return start + (end - start) * fraction;
                }

                return points.Values[points.Count - 1];
            }
        }
    }
}
