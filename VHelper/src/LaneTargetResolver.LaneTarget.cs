/*
 * Where a direction's labels stand when a lane target was found for it: on the target's link,
 * walked back from the crossing.
 */
using System;
using System.Windows;

internal sealed partial class LaneTargetResolver
{
    internal sealed partial class LaneTarget
    {
        /// <summary>
        /// The point the given distance before the crossing along the link, but not before the
        /// start of this crossing's span, and the link's direction there (with its Y flipped, as
        /// Direction holds it).
        /// </summary>
        internal Point GetAnchorAt(double distance, out Vector direction)
        {
            double position = Math.Max(Start, Offset - distance);
            direction = RoadGeometry.FlipY(routeAngleAtDistance(Link.Points, position));
            return pointIntersectingRouteDistance(Link.Points, position);
        }
    }
}
