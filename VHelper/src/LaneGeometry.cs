/*
 * Builds the geometry of a connector between two links: its centerline polyline with cumulative
 * distances, its lane edge offsets at start and end, and a stop point and direction on each
 * neighbouring link. TryCreate checks the connector and both links and computes the two stop
 * points with TryGetStopPointForLink. Only after that does it call the private constructor.
 * GetLanePoints, GetOffsetPoints and GetPointAtDistance all go through PointAt, which puts the
 * stop points in place of the end vertices and shifts every vertex sideways by an offset
 * interpolated linearly along the length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed class LaneGeometry
{
    private readonly List<Point> _roughLine;
    /// <summary>
    /// Entry i is the polyline length up to vertex i, so entry 0 is 0 and the last entry is the
    /// total length.
    /// </summary>
    private readonly double[] _cumulativeDistance;
    /// <summary>
    /// Lane edge offsets from the centerline at the start, where lane k lies between entries k and
    /// k + 1; the reverse array holds the same values built from the end widths.
    /// </summary>
    private readonly double[] _laneCenterOffsets;
    private readonly double[] _reverseLaneOffsets;
    private readonly double _length;
    private readonly Point _forwardStopPoint;
    private readonly Point _reverseStopPoint;
    private readonly Vector _forwardExteriorVector;
    private readonly Vector _reverseExteriorVector;

    private LaneGeometry(SegmentProfile link, Point forwardStopPoint, Point reverseStopPoint, Vector forwardExteriorVector, Vector reverseExteriorVector)
    {
        this._roughLine = link.GetPolyline();

        //build cumulative distances
        this._cumulativeDistance = new double[this._roughLine.Count];

        for (int i = 1; i < this._roughLine.Count; i++)
        {
            this._cumulativeDistance[i] = this._cumulativeDistance[i - 1] + RoadGeometry.GetDistance(this._roughLine[i - 1], this._roughLine[i]);
        }

        // Repeated vertices add zero distance, so the total can be 0; TryCreate rejects that case.
        this._length = this._cumulativeDistance[this._cumulativeDistance.Length - 1];
        this._laneCenterOffsets = LaneGeometry.CreateOffsetArrayAroundCenterline(link.GetLanewidths());
        this._reverseLaneOffsets = LaneGeometry.CreateOffsetArrayAroundCenterline(link.GetLanewidthsBL());
        this._forwardStopPoint = forwardStopPoint;
        this._reverseStopPoint = reverseStopPoint;
        this._forwardExteriorVector = forwardExteriorVector;
        this._reverseExteriorVector = reverseExteriorVector;
    }

    private static double[] CreateOffsetArrayAroundCenterline(List<float> transverseOffsets)
    {
        double[] ret = new double[transverseOffsets.Count + 1];

        // Example: widths [3, 3.5] sum to 6.5 and give edges [-3.25, -0.25, 3.25], centred on the
        // polyline.
        ret[0] = -transverseOffsets.Sum(c => (double)c) / 2;

        for (int i = 0; i < transverseOffsets.Count; i++)
        {
            ret[i + 1] = ret[i] + transverseOffsets[i];
        }

        return ret;
    }

    internal static bool TryCreate(LinkModel lnnet, out LaneGeometry route)
    {
        // Check if the link data is valid
        route = null;
        SegmentProfile ln = lnnet as SegmentProfile;
        VISSIMNetwork nf = ln?.GetNetwork();
        // Rejects the connector unless it is a SegmentProfile in a network of at least the
        // required version, has lanes and a polyline of two or more points, has one mapping and
        // one width entry per lane at each end, and both neighbouring links are found.
        if (nf == null
            || nf.NetworkVersion < 1300
            || ln.NumofLanes <= 0
            || ln.GetPolyline() == null
            || ln.GetPolyline().Count < 2
            || ln.GetFromLanes().Count != ln.NumofLanes
            || ln.GetToLanes().Count != ln.NumofLanes
            || ln.GetLanewidths().Count != ln.NumofLanes
            || ln.GetLanewidthsBL().Count != ln.NumofLanes
            || !nf.Links.TryGetValue(ln.StartTick(), out LinkGeometry pl)
            || !nf.Links.TryGetValue(ln.EndTick(), out LinkGeometry nl)
        )
        {
            return false;
        }

        for (int i = 0; i < ln.NumofLanes; ++i)
        {
            // A lane mapped to 0 at both ends connects to nothing, and that rejects the whole
            // connector.
            if (ln.GetFromLanes()[i] == 0 && ln.GetToLanes()[i] == 0)
            {
                return false;
            }
        }

        if
        (
            !TryGetStopPointForLink(pl, ln.GetFromLanes(), ln.StartDistance(), ln.GetTotalLaneWidth(), out Point StartPoint, out Vector PStartVec)
            || !TryGetStopPointForLink(nl, ln.GetToLanes(), ln.EndDistance(), ln.GetTotalLaneWidthBL(), out Point EndPoint, out Vector PEndVec)
        )
        {
            return false;
        }

        LaneGeometry tempRoute = new LaneGeometry(ln, StartPoint, EndPoint, PStartVec, PEndVec);
        // Also rejects polylines whose points all coincide, since they give a length of 0.
        if (tempRoute._length <= 0 || double.IsNaN(tempRoute._length) || double.IsInfinity(tempRoute._length))
        {
            return false;
        }

        // route is valid
        route = tempRoute;

        return true;
    }

    private static bool TryGetStopPointForLink(LinkGeometry link, List<int> TabLanes, double distance, double widthCorrection, out Point Stoppunt, out Vector PathExtensionVector)
    {
        Stoppunt = new Point();
        PathExtensionVector = new Vector();
        // Mapping entries of 0 mark unconnected lanes; the other entries are 1-based lane numbers
        // of this link.
        var visbleLanes = TabLanes.Where(p => p != 0).ToArray();

        // Connected lanes must be consecutive and ascending: [0, 2, 3] passes, while [2, 4] and
        // [3, 2] fail against Range(first, count).
        if  (
            link.GetPolyline() == null
            || link.GetPolyline().Count < 2
            || link.GetLanewidths().Count != link.NumofLanes
            || widthCorrection <= 0
            || visbleLanes.Length == 0
            || TabLanes.Any(p => p < 0 || p > link.NumofLanes)
            || !visbleLanes.SequenceEqual(Enumerable.Range(visbleLanes[0], visbleLanes.Length))
        )
        {
            return false;
        }

        PathExtensionVector = link.GetVectorAtDistance(distance);
        // A zero-length direction cannot be used to offset the point, so the link is rejected.
        if (PathExtensionVector.LengthSquared < 1e-12)
        {
            return false;
        }

        // The shift from the link centerline is minus half the link width, plus the widths of the
        // lanes before the first connected lane, plus half of widthCorrection. Example: lanes [3,
        // 3, 3], first connected lane 2 and widthCorrection 6 give -4.5 + 3 + 3 = 1.5.
        double offset = -link.GetTotalLaneWidth() / 2f + link.GetLanewidths().Take(visbleLanes[0] - 1).Sum(c => (double)c) + widthCorrection / 2;
        Stoppunt = RoadGeometry.OffsetPointByMode(link.GetPointAtDistance(distance), PathExtensionVector, offset, OffsetSide.Left);
        return true;
    }

    internal List<Point> GetPoints(double initialOffset, double finalOffset)
    {
        var ret = new List<Point>(this._roughLine.Count);

        for (int i = 0; i < this._roughLine.Count; i++)
        {
            ret.Add(this.PointAt(i, initialOffset, finalOffset));
        }

        return ret;
    }

    private Point PointAt(int i, double initialOffset, double finalOffset)
    {
        Point point = this._roughLine[i];
        int previous;
        int next;
        Vector vector;
        double ratio = 1;

        // first and last point special treatment
        if (this._cumulativeDistance[i] == 0)
        {
            // Any vertex at distance 0, including repeats of the first vertex, is replaced by the
            // start stop point and uses its stored direction with ratio 1.
            point = this._forwardStopPoint;
            vector = this._forwardExteriorVector;
        }
        else if (this._cumulativeDistance[i] == this._length)
        {
            // Vertices at the full length likewise take the end stop point.
            point = this._reverseStopPoint;
            vector = this._reverseExteriorVector;
        }
        else // regular point
        {
            // move backwards until arrive to a different point, in case is a duplicate
            previous = i - 1;
            // Repeated vertices would give a zero vector, so the search steps past them, stopping
            // at the first and last vertex.
            while (previous > 0 && this._roughLine[previous] == point)
            {
                previous--;
            }

            // move forward until arrive to a different point, in case is a duplicate
            next = i + 1;
            while (next < this._roughLine.Count - 1 && this._roughLine[next] == point)
            {
                next++;
            }

            // The ratio returned with the miter direction scales the sideways shift at this
            // vertex.
            vector = RoadGeometry.GetMiterDirection(point - this._roughLine[previous], this._roughLine[next] - point, out ratio);
        }

        // The offset varies linearly with distance: going from -1.75 to 1.75, a vertex halfway
        // along gets 0.
        double widthOffset = initialOffset + (finalOffset - initialOffset) * this._cumulativeDistance[i] / this._length;
        // A near-zero direction leaves the point unshifted.
        return vector.LengthSquared > 1e-12 ? RoadGeometry.OffsetPointByMode(point, vector, widthOffset * ratio, OffsetSide.Left) : point;
    }

    internal List<Point> GetLanePoints(int lane)
    {
        // lane is 0-based, and its center is the midpoint of its two edges, for example -1.75 for
        // lane 0 with edges -3.25 and -0.25.
        return this.GetPoints((this._laneCenterOffsets[lane] + this._laneCenterOffsets[lane + 1]) / 2, (this._reverseLaneOffsets[lane] + this._reverseLaneOffsets[lane + 1]) / 2);
    }

    internal List<Point> GetOffsetPoints(int lane, double widthRatio)
    {
        // widthRatio is added directly to the lane's first edge offset at both ends, so it acts as
        // a distance.
        return this.GetPoints(this._laneCenterOffsets[lane] + widthRatio, this._reverseLaneOffsets[lane] + widthRatio);
    }

    /// <summary>
    /// Calculates the point on the center of a lane at a given distance along the link
    /// </summary>
    /// <param name="lane"></param>
    /// <param name="distance"></param>
    /// <returns></returns>
    internal Point GetPointAtDistance(int lane, double distance)
    {
        double startOffset = (this._laneCenterOffsets[lane] + this._laneCenterOffsets[lane + 1]) / 2;
        double endOffset = (this._reverseLaneOffsets[lane] + this._reverseLaneOffsets[lane + 1]) / 2;

        // edge cases first
        if (distance <= 0)
        {
            return this.PointAt(0, startOffset, endOffset);
        }

        // A NaN distance passes neither check here nor the one in the loop, so it ends at the last
        // vertex.
        if (distance >= this._length)
        {
            return this.PointAt(this._roughLine.Count - 1, startOffset, endOffset);
        }

        // Takes the first segment of positive length that reaches distance and interpolates
        // between its two shifted vertices. Example: cumulative distances 10 and 15 with distance
        // 12 give a fraction of 0.4.
        for (int i = 1; i < this._roughLine.Count; i++)
        {
            var components = this._cumulativeDistance[i] - this._cumulativeDistance[i - 1];
            if (this._cumulativeDistance[i] >= distance && components > 0)
            {
                return RoadGeometry.InterpolatePoint(this.PointAt(i - 1, startOffset, endOffset), this.PointAt(i, startOffset, endOffset), Math.Max(0, (distance - this._cumulativeDistance[i - 1]) / components));
            }
        }

        //fallback
        return this.PointAt(this._roughLine.Count - 1, startOffset, endOffset);
    }
}
