/*
 * Static geometry helpers on WPF Point and Vector values. Polylines are measured by summing
 * segment lengths. GetPointAtDistance and GetSegmentIndexAtDistance feed the center-point and
 * tangent helpers, and BuildOffsetPolyline combines miter directions with the perpendicular offset
 * helpers to trace a parallel edge. Compass codes come from RuntimeGuard.Lookup and form an
 * eight-entry ring in DirectionCodes, ordered by increasing GetVectorAngle, so angle snapping,
 * code-to-vector mapping and turn shifts all use the same sectors. GetLaneSpanBounds builds
 * per-lane polygons for two links, intersects them with Clipper2 and records how far along each
 * link the overlap lies. The only shared state is the two static fields.
 */
using Clipper2Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public static class RoadGeometry
{
    /// <summary>
    /// Ring of eight direction codes in 45-degree steps, in the same order GetDirectionVector maps
    /// them: (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1), (1,-1). ApplyTurnCode turns a
    /// direction by moving a fixed number of slots around this ring, so the order must not change.
    /// </summary>
    private static readonly string[] DirectionCodes = new string[] { RuntimeGuard.Lookup(1924536664), RuntimeGuard.Lookup(1924558720), RuntimeGuard.Lookup(1924536657), RuntimeGuard.Lookup(1924558730), RuntimeGuard.Lookup(1924536650), RuntimeGuard.Lookup(1924601955), RuntimeGuard.Lookup(1924536643), RuntimeGuard.Lookup(1924558844) };
    public static Vector UnitXVector = new Vector(1, 0);
    /// <summary>
    /// Degrees to radians: 180 gives Math.PI.
    /// </summary>
    public static double ToRadians(this double degrees)
    {
        double radians;
        radians = degrees * Math.PI / 180.0;
        return radians;
    }
    public static double ToDegrees(this double radians)
    {
        double degrees;
        degrees = radians * (180.0 / Math.PI);
        return degrees;
    }
    /// <summary>
    /// FitMetrics is used here as a bounding box (see ComputeBounds: Correlation holds maxY and
    /// MeanAbsoluteError holds minY), so this returns minY + maxY - value, the value mirrored about
    /// the box's vertical centre. Example: minY 10, maxY 30, value 12 gives 28.
    /// </summary>
    public static double GetBoundsOffset(double value, FitMetrics bounds)
    {
        double alpha;
        alpha = bounds.GetCorrelation() - value + bounds.GetMeanAbsoluteError();
        return alpha;
    }
    /// <summary>
    /// Collects the polyline points of every listed road that the network's LinkConnectorsDict
    /// contains and boxes them. Ids that are not in the dictionary are skipped. If nothing is
    /// collected, ComputeBounds throws on the empty sequence, and the catch logs a warning and
    /// returns null, so callers must handle null.
    /// </summary>
    public static FitMetrics GetRoadsBounds(VHelper.VISSIMNetwork network, List<long> roadIds)
    {
        try
        {
            var points = new List<System.Windows.Point>();
            foreach (var id in roadIds)
            {
                if (network.LinkConnectorsDict.ContainsKey(id))
                {
                    var road = network.GetRoad(id);
                    points.AddRange(road.GetPolyline());
                }
            }
            return ComputeBounds(points);
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924477125));
            return null;
        }
    }
    /// <summary>
    /// Stores the axis-aligned box in FitMetrics slots: Bias = minX, RootMeanSquaredError = maxX,
    /// MeanAbsoluteError = minY, Correlation = maxY. Readers of the box must use the same slot
    /// mapping. LINQ Min and Max throw InvalidOperationException on an empty sequence.
    /// </summary>
    public static FitMetrics ComputeBounds(IEnumerable<System.Windows.Point> points)
    {
        double minX = points.Min((System.Windows.Point p) => p.X);
        double maxX = points.Max((System.Windows.Point p) => p.X);
        double minY = points.Min((System.Windows.Point p) => p.Y);
        double maxY = points.Max((System.Windows.Point p) => p.Y);
        var bounds = new FitMetrics();
        bounds.SetBias(minX);
        bounds.SetRootMeanSquaredError(maxX);
        bounds.SetMeanAbsoluteError(minY);
        bounds.SetCorrelation(maxY);
        return bounds;
    }
    /// <summary>
    /// Checks all four box slots against positive and negative infinity.
    /// </summary>
    public static bool IsBoundsFinite(FitMetrics bounds)
    {
        return bounds.GetBias() != double.NegativeInfinity && bounds.GetBias() != double.PositiveInfinity && bounds.GetMeanAbsoluteError() != double.NegativeInfinity && bounds.GetMeanAbsoluteError() != double.PositiveInfinity && bounds.GetRootMeanSquaredError() != double.NegativeInfinity && bounds.GetRootMeanSquaredError() != double.PositiveInfinity && bounds.GetCorrelation() != double.NegativeInfinity && bounds.GetCorrelation() != double.PositiveInfinity;
    }
    /// <summary>
    /// Mirrors the vector across the X axis by negating Y.
    /// </summary>
    public static Vector FlipY(this Vector vector)
    {
        return new Vector(vector.X, -vector.Y);
    }
    /// <summary>
    /// Maps value from [min, max] onto an angle and returns the unit X vector rotated by it. The
    /// angle spans 135 to 405 degrees, a 270-degree sweep, or 180 to 360 degrees when useHalfRange
    /// is set. InterpolateClamped clamps it, so values outside the range pin to the ends. Example:
    /// value 5 in [0, 10] gives 270 degrees, and Matrix.Rotate turns (1,0) into about (0,-1).
    /// </summary>
    public static Vector RotateUnitVector(this double value, bool useHalfRange, double min, double max)
    {
        double startAngle = 135.0;
        double endAngle = 405.0;
        if (useHalfRange == true)
        {
            startAngle = 180;
            endAngle = 360;
        }
        double tmp = 0;
        var matrix = System.Windows.Media.Matrix.Identity;
        tmp = InterpolateClamped(value, min, max, startAngle, endAngle, true);
        matrix.Rotate(tmp);
        return matrix.Transform(UnitXVector);
    }
    /// <summary>
    /// Angle is in degrees. Example: angle 90 and radius 2 give about (0, 2).
    /// </summary>
    public static Point PolarToPoint(double angle, double radius)
    {
        double angleRadians = angle.ToRadians();
        double x = radius * Math.Cos(angleRadians);
        double y = radius * Math.Sin(angleRadians);
        return new Point(x, y);
    }
    /// <summary>
    /// Atan2 returns (-pi, pi], and negative results get 2*pi added, so the result lies in [0,
    /// 360). Example: (0,-1) gives -pi/2, then 3*pi/2, then 270. The zero vector gives 0.
    /// </summary>
    public static double GetVectorAngle(this Vector vector)
    {
        double radians = Math.Atan2(vector.Y, vector.X);
        if (radians < 0)
        {
            radians += 2 * Math.PI;
        }
        return radians.ToDegrees();
    }
    public static Point OffsetPoint(Point point, double dx, double dy)
    {
        return new Point(point.X + dx, point.Y + dy);
    }
    /// <summary>
    /// The sign of the dot product with direction.Right picks the side. Points exactly on the line
    /// (dot product 0) count as Left_Off.
    /// </summary>
    internal static RoutingEnums.TurnDirection GetSideOfLane(Point point, Point origin, TravelDirection direction)
    {
        return (point - origin) * direction.Right > 0 ? RoutingEnums.TurnDirection.Right_Off : RoutingEnums.TurnDirection.Left_Off;
    }
    /// <summary>
    /// Moves the point by factor*length along the sum of a forward or backward unit and a sideways
    /// unit. Right_Off and Left_Off use forward and every other turn uses backward. Right_Off and
    /// Right_On use Right and every other turn uses Left. Example: if GetForward is (1,0) and Right
    /// is (0,-1), Right_Off with factor 0.5 and length 4 adds (2,-2).
    /// </summary>
    internal static Point ComputeLaneEndpoint(Point point, RoutingEnums.TurnDirection turn, TravelDirection direction, double length, double factor)
    {
        var tmp = factor * length;
        var tmp2 = turn switch
        {
            RoutingEnums.TurnDirection.Right_Off => direction.GetForward(),
            RoutingEnums.TurnDirection.Left_Off => direction.GetForward(),
            _ => -direction.GetForward()
        };
        var tmp3 = turn == RoutingEnums.TurnDirection.Right_Off || turn == RoutingEnums.TurnDirection.Right_On ? direction.Right : direction.Left;
        return point + (tmp2 + tmp3) * tmp;
    }
    /// <summary>
    /// Moves the point along direction.Right by factor*distance.
    /// </summary>
    internal static Point ShiftPointRight(Point point, TravelDirection direction, double distance, double factor)
    {
        return point + direction.Right * (factor * distance);
    }
    /// <summary>
    /// Moves the point along direction.Left by factor*distance.
    /// </summary>
    internal static Point ShiftPointLeft(Point point, TravelDirection direction, double distance, double factor)
    {
        return point + direction.Left * (factor * distance);
    }
    /// <summary>
    /// Snaps to a normalized axis or diagonal unit vector, using the same sectors as
    /// GetDirectionCode.
    /// </summary>
    public static Vector SnapDirection(this Vector direction, bool fourWay)
    {
        var angle = direction.GetVectorAngle();
        var vector = new Vector(1.0, 0.0);
        // Four-way mode uses 90-degree sectors centred on the axes. Upper edges are inclusive, so
        // exactly 45 snaps to +X and 135 snaps to +Y. Angles above 315 fall to the else branch and
        // wrap to +X.
        if (fourWay)
        {
            if (angle >= 0.0 && angle <= 45.0)
            {
                vector = new Vector(1.0, 0.0);
            }
            else if (angle > 45.0 && angle <= 135.0)
            {
                vector = new Vector(0.0, 1.0);
            }
            else if (angle > 135.0 && angle <= 225.0)
            {
                vector = new Vector(-1.0, 0.0);
            }
            else if (angle > 225.0 && angle <= 315.0)
            {
                vector = new Vector(0.0, -1.0);
            }
            else
            {
                vector = new Vector(1.0, 0.0);
            }
        }
        else if (angle >= 0.0 && angle <= 35.0)
        {
            vector = new Vector(1.0, 0.0);
        }
        else if (angle > 35.0 && angle < 55.0)
        {
            vector = new Vector(1.0, 1.0);
        }
        else if (angle >= 55.0 && angle <= 125.0)
        {
            vector = new Vector(0.0, 1.0);
        }
        else if (angle > 125.0 && angle < 145.0)
        {
            vector = new Vector(-1.0, 1.0);
        }
        else if (angle >= 145.0 && angle <= 215.0)
        {
            vector = new Vector(-1.0, 0.0);
        }
        else if (angle > 215.0 && angle < 235.0)
        {
            vector = new Vector(-1.0, -1.0);
        }
        else if (angle >= 235.0 && angle <= 305.0)
        {
            vector = new Vector(0.0, -1.0);
        }
        else if (angle > 305.0 && angle < 325.0)
        {
            vector = new Vector(1.0, -1.0);
        }
        else
        {
            vector = new Vector(1.0, 0.0);
        }
        // Only the diagonal vectors change length here. The axis vectors are already unit length.
        vector.Normalize();
        return vector;
    }
    /// <summary>
    /// Returns the code whose GetDirectionVector matches what SnapDirection would give for the same
    /// vector and mode. Example: angle 230 in eight-way mode gives the code that maps to (-1,-1).
    /// </summary>
    public static string GetDirectionCode(this Vector direction, bool fourWay)
    {
        var angle = direction.GetVectorAngle();
        string result = string.Empty;
        if (fourWay)
        {
            if (angle >= 0.0 && angle <= 45.0)
            {
                result = RuntimeGuard.Lookup(1924536664);
            }
            else if (angle > 45.0 && angle <= 135.0)
            {
                result = RuntimeGuard.Lookup(1924536657);
            }
            else if (angle > 135.0 && angle <= 225.0)
            {
                result = RuntimeGuard.Lookup(1924536650);
            }
            else if (angle > 225.0 && angle <= 315.0)
            {
                result = RuntimeGuard.Lookup(1924536643);
            }
            else
            {
                result = RuntimeGuard.Lookup(1924536664);
            }
        }
        else if (angle >= 0.0 && angle <= 35.0)
        {
            result = RuntimeGuard.Lookup(1924536664);
        }
        else if (angle > 35.0 && angle < 55.0)
        {
            result = RuntimeGuard.Lookup(1924558720);
        }
        else if (angle >= 55.0 && angle <= 125.0)
        {
            result = RuntimeGuard.Lookup(1924536657);
        }
        else if (angle > 125.0 && angle < 145.0)
        {
            result = RuntimeGuard.Lookup(1924558730);
        }
        else if (angle >= 145.0 && angle <= 215.0)
        {
            result = RuntimeGuard.Lookup(1924536650);
        }
        else if (angle > 215.0 && angle < 235.0)
        {
            result = RuntimeGuard.Lookup(1924601955);
        }
        else if (angle >= 235.0 && angle <= 305.0)
        {
            result = RuntimeGuard.Lookup(1924536643);
        }
        else if (angle > 305.0 && angle < 325.0)
        {
            result = RuntimeGuard.Lookup(1924558844);
        }
        else
        {
            result = RuntimeGuard.Lookup(1924536664);
        }
        return result;
    }
    /// <summary>
    /// Turns an index into a cell's top-left position. row = (index - 1) / columns, so column runs
    /// 1..columns rather than 0..columns-1. Example: index 5 with 4 columns gives row 1, column 1,
    /// which is (cellSize, cellSize). Index 4 gives row 0, column 4.
    /// </summary>
    public static Point GridToPoint(int index, int columns, int cellSize)
    {
        int row = ((index - 1) / columns);
        int column = index - row * columns;
        return new Point(column * cellSize, row * cellSize);
    }
    public static double GetDistance(Point first, Point second)
    {
        return Math.Sqrt((first.X - second.X) * (first.X - second.X) + (first.Y - second.Y) * (first.Y - second.Y));
    }
    /// <summary>
    /// Sums consecutive segment lengths. Lists with fewer than two points give 0.
    /// </summary>
    public static double GetPolylineLength(List<Point> points)
    {
        double length = 0.0;
        for (int i = 0; i < points.Count - 1; i++)
        {
            length += GetDistance(points[i], points[i + 1]);
        }
        return length;
    }
    /// <summary>
    /// Bernstein form of a cubic Bézier. t = 0 gives p0, t = 1 gives p3, and t = 0.5 gives (p0 +
    /// 3*p1 + 3*p2 + p3) / 8. Points are cast to Vector so they can be scaled and added.
    /// </summary>
    public static Point CubicBezierPoint(Point p0, Point p1, Point p2, Point p3, double t)
    {
        Vector v0 = (Vector)p0;
        Vector v1 = (Vector)p1;
        Vector v2 = (Vector)p2;
        Vector v3 = (Vector)p3;
        Vector sum = v0 * Math.Pow(1.0 - t, 3.0) + 3.0 * v1 * t * Math.Pow(1.0 - t, 2.0) + 3.0 * v2 * Math.Pow(t, 2.0) * (1.0 - t) + v3 * Math.Pow(t, 3.0);
        return (Point)sum;
    }
    /// <summary>
    /// Derivative of the cubic Bézier with respect to t, expanded term by term, then normalized to
    /// unit length. At t = 0 it points along p1 - p0, and at t = 1 along p3 - p2.
    /// </summary>
    public static Vector CubicBezierTangent(Point p0, Point p1, Point p2, Point p3, double t)
    {
        Vector v0 = (Vector)p0;
        Vector v1 = (Vector)p1;
        Vector v2 = (Vector)p2;
        Vector v3 = (Vector)p3;
        Vector tangent = -3.0 * Math.Pow(1.0 - t, 2.0) * v0 + 3.0 * Math.Pow(1.0 - t, 2.0) * v1 - 6.0 * t * (1.0 - t) * v1 - 3.0 * t * t * v2 + 6.0 * t * (1.0 - t) * v2 + 3.0 * t * t * v3;
        tangent.Normalize();
        return tangent;
    }
    /// <summary>
    /// Appends to paths one offset point per input point from start to end, moved perpendicular to
    /// the local direction on the chosen side. skipEnds drops the first and last input points.
    /// Fewer than two remaining points append nothing, because the loop needs end &gt; start.
    /// </summary>
    public static void BuildOffsetPolyline(List<Point> paths, List<Point> points, double offset, OffsetSide side, bool skipEnds, double endOffset)
    {
        int start = 0;
        int end = points.Count - 1;
        if (skipEnds)
        {
            start++;
            end--;
        }
        // When endOffset is non-negative and differs from offset, the offset tapers along the
        // line. distances then holds the cumulative arc length from start to each index. Example:
        // segment lengths 10 and 30 give {start: 0, +1: 10, +2: 40}.
        Dictionary<int, double> distances = new Dictionary<int, double>();
        if (endOffset >= 0.0 && endOffset != offset)
        {
            distances.Add(start, 0.0);
            for (int k = start; k < end; k++)
            {
                distances.Add(k + 1, distances[k] + GetDistance(points[k], points[k + 1]));
            }
        }
        for (int l = start; l < end; l++)
        {
            // The first point uses the direction of its outgoing segment, skipping zero-length
            // segments. Later points use the miter bisector of their two adjacent segments.
            Vector vector = GetNonDegenerateDirection(points, l, start, end);
            double scale = 1.0;
            if (l > start)
            {
                // Example: a 90-degree corner from (1,0) into (0,1) gives bisector (0.707, 0.707)
                // and scale about 1.414. The widened offset keeps the edge at the full distance
                // from both segments.
                vector = GetMiterDirection(Point.Subtract(points[l], points[l - 1]), Point.Subtract(points[l + 1], points[l]), out scale);
            }
            if (vector.LengthSquared < 1E-18)
            {
                vector = GetNonDegenerateDirection(points, l, start, end);
            }
            // With tapering, the offset passed to AppUtilities.Interpolate uses the fraction of
            // the arc length covered so far, distances[l] / distances[end]. In the example above,
            // index start+1 is at fraction 0.25.
            double currentOffset = offset;
            if (endOffset >= 0.0 && endOffset != offset)
            {
                currentOffset = AppUtilities.Interpolate(offset, endOffset, distances[l] / distances[end]);
            }
            paths.Add(OffsetPointByMode(points[l], vector, currentOffset * scale, side));
            // The loop stops one short of end, so the final point is added here. It uses the plain
            // last segment direction, no miter scale, and the exact endOffset when tapering.
            if (l == end - 1)
            {
                if (endOffset >= 0.0 && endOffset != offset)
                {
                    currentOffset = endOffset;
                }
                vector = Point.Subtract(points[l + 1], points[l]);
                if (vector.LengthSquared < 1E-18)
                {
                    vector = GetNonDegenerateDirection(points, l, start, end);
                }
                paths.Add(OffsetPointByMode(points[l + 1], vector, currentOffset, side));
            }
        }
    }
    /// <summary>
    /// Finds a usable direction near index. It first scans forward for the first segment at or
    /// after index with non-negligible length, then scans backward from the segment before index.
    /// If every segment in [start, end] has zero length, it returns (1,0).
    /// </summary>
    private static Vector GetNonDegenerateDirection(List<Point> points, int index, int start, int end)
    {
        for (int i = index; i < end; i++)
        {
            Vector vector = points[i + 1] - points[i];
            if (vector.LengthSquared >= 1E-18)
            {
                return vector;
            }
        }
        for (int j = Math.Min(index, end) - 1; j >= start; j--)
        {
            Vector vector2 = points[j + 1] - points[j];
            if (vector2.LengthSquared >= 1E-18)
            {
                return vector2;
            }
        }
        return new Vector(1.0, 0.0);
    }
    /// <summary>
    /// Returns the unit bisector of the two segment directions and sets scale = 1 / cos of the
    /// angle between the bisector and the outgoing direction. The cosine is floored at 0.25, so
    /// scale never exceeds 4. If either segment is shorter than 1e-9, the other one is returned
    /// with scale 1. A near-reversal whose unit vectors cancel returns outgoing with scale 1.
    /// </summary>
    public static Vector GetMiterDirection(Vector incoming, Vector outgoing, out double scale)
    {
        scale = 1.0;
        double length = incoming.Length;
        double length2 = outgoing.Length;
        Vector vector;
        if (length < 1E-09)
        {
            vector = outgoing;
        }
        else if (length2 < 1E-09)
        {
            vector = incoming;
        }
        else
        {
            Vector bisector = incoming / length + outgoing / length2;
            if (bisector.Length < 1E-06)
            {
                vector = outgoing;
            }
            else
            {
                bisector.Normalize();
                scale = 1.0 / Math.Max(Vector.Multiply(bisector, outgoing / length2), 0.25);
                vector = bisector;
            }
        }
        return vector;
    }
    public static Point GetMidpoint(Point first, Point second)
    {
        return new Point((first.X + second.X) / 2.0, (first.Y + second.Y) / 2.0);
    }
    /// <summary>
    /// Moves back from end toward start by distance. A negative distance extends past end along the
    /// same line. A zero-length segment returns end unchanged.
    /// </summary>
    public static Point PullBackEndpoint(Point start, Point end, double distance)
    {
        double length = GetDistance(start, end);
        Point result;
        if (length < 1E-09)
        {
            result = end;
            return result;
        }
        double x = end.X - distance / length * (end.X - start.X);
        double y = end.Y - distance / length * (end.Y - start.Y);
        result = new Point(x, y);
        return result;
    }
    /// <summary>
    /// Linear blend: t = 0 gives start, t = 1 gives end, and values outside [0, 1] extrapolate.
    /// </summary>
    public static Point InterpolatePoint(Point start, Point end, double t)
    {
        return new Point(start.X * (1.0 - t) + end.X * t, start.Y * (1.0 - t) + end.Y * t);
    }
    /// <summary>
    /// Walks the segments until the cumulative length reaches distance, then pulls back from that
    /// segment's end by the overshoot. Example: segment lengths 10 and 10 with distance 15 stop at
    /// travelled 20 and pull back 5, giving the middle of the second segment. A distance past the
    /// total length extrapolates beyond the last point along the final segment. At least two points
    /// are required.
    /// </summary>
    public static Point GetPointAtDistance(List<Point> points, double distance)
    {
        double travelled = 0.0;
        int i = 0;
        while (i < points.Count - 1)
        {
            travelled += GetDistance(points[i], points[i + 1]);
            if (travelled >= distance)
            {
                return PullBackEndpoint(points[i], points[i + 1], travelled - distance);
            }
            i++;
        }
        return PullBackEndpoint(points[points.Count - 2], points[points.Count - 1], travelled - distance);
    }
    /// <summary>
    /// A negative distance means halfway along the polyline. With two or fewer points, distance is
    /// ignored and the midpoint of the first two points is returned. A single point is clamped onto
    /// itself.
    /// </summary>
    public static Point GetCenterPoint(List<Point> points, double distance)
    {
        Point result;
        if (points.Count > 2)
        {
            if (distance < 0.0)
            {
                distance = GetPolylineLength(points) / 2.0;
            }
            result = GetPointAtDistance(points, distance);
        }
        else
        {
            result = GetMidpoint(GetPointClamped(points, 0), GetPointClamped(points, 1));
        }
        return result;
    }
    /// <summary>
    /// Clamps the index into [0, Count - 1]. Below-range indexes are checked first, so an empty
    /// list still ends at index -1.
    /// </summary>
    public static Point GetPointClamped(List<Point> points, int index)
    {
        if (index < 0)
        {
            index = 0;
        }
        else if (index > points.Count - 1)
        {
            index = points.Count - 1;
        }
        return points[index];
    }
    /// <summary>
    /// Uses the segment leaving index, or the segment arriving at the last point when index is
    /// last. If that segment has zero length, it scans forward and then backward for the nearest
    /// non-degenerate segment. Only when every segment is degenerate does it return the zero-length
    /// vector.
    /// </summary>
    public static Vector GetSegmentTangent(List<Point> points, int index)
    {
        Vector vector;
        if (index < points.Count - 1)
        {
            vector = GetPointClamped(points, index + 1) - GetPointClamped(points, index);
        }
        else
        {
            vector = GetPointClamped(points, index) - GetPointClamped(points, index - 1);
        }
        Vector result;
        if (vector.LengthSquared > 1E-18)
        {
            result = vector;
            return result;
        }
        int forward = Math.Max(0, index);
        while (forward < points.Count - 1)
        {
            Vector vector2 = points[forward + 1] - points[forward];
            if (vector2.LengthSquared > 1E-18)
            {
                result = vector2;
                return result;
            }
            forward++;
        }
        for (int backward = Math.Min(index, points.Count - 1); backward > 0; backward--)
        {
            Vector vector3 = points[backward] - points[backward - 1];
            if (vector3.LengthSquared > 1E-18)
            {
                result = vector3;
                return result;
            }
        }
        result = vector;
        return result;
    }
    /// <summary>
    /// The tangent is not normalized. Its length is the length of the chosen segment.
    /// </summary>
    public static Vector GetTangentAtDistance(List<Point> points, double distance)
    {
        int index = GetSegmentIndexAtDistance(points, distance, false);
        return GetSegmentTangent(points, index);
    }
    /// <summary>
    /// Like GetCenterPoint, a negative distance means halfway, and two or fewer points use the
    /// first segment. This method never returns a near-zero vector. Components within 1e-8 of zero
    /// fall back to (1,0).
    /// </summary>
    public static Vector GetSafeTangent(List<Point> points, double distance)
    {
        Vector vector;
        if (points.Count > 2)
        {
            if (distance < 0.0)
            {
                distance = GetPolylineLength(points) / 2.0;
            }
            vector = GetTangentAtDistance(points, distance);
        }
        else
        {
            vector = GetPointClamped(points, 1) - GetPointClamped(points, 0);
        }
        Vector result;
        if (FloatingPointExtensions.IsNear(vector.X, 0.0, 1E-08) && FloatingPointExtensions.IsNear(vector.Y, 0.0, 1E-08))
        {
            result = new Vector(1.0, 0.0);
        }
        else
        {
            result = vector;
        }
        return result;
    }
    /// <summary>
    /// Returns the first segment whose cumulative end length is at least distance. Example: lengths
    /// 10 and 10 with distance 10 give index 0, and distance 10.5 gives 1. Any return after the
    /// loop means distance exceeds the total length.
    /// </summary>
    public static int GetSegmentIndexAtDistance(List<Point> points, double distance, bool fallbackToStart)
    {
        double travelled = 0.0;
        int result;
        for (int i = 0; i < points.Count - 1; i++)
        {
            travelled += GetDistance(points[i], points[i + 1]);
            if (travelled >= distance)
            {
                result = i;
                return result;
            }
        }
        // Past the end, the result is the last segment unless fallbackToStart is set and travelled
        // is not within 1e-5 of distance. In that case it is 0.
        if (FloatingPointExtensions.IsNear(travelled, distance, 1E-05))
        {
            result = points.Count - 2;
        }
        else if (fallbackToStart)
        {
            result = 0;
        }
        else
        {
            result = points.Count - 2;
        }
        return result;
    }
    /// <summary>
    /// Sums (x2 - x1) * (y2 + y1) over every edge, including the closing edge from the last point
    /// back to the first. Example: (0,0), (0,1), (1,1), (1,0) sums to 2, so the result is true,
    /// which is the clockwise winding when Y points up.
    /// </summary>
    public static bool IsClockwise(List<Point> points)
    {
        double sum = 0.0;
        Point previous = points[points.Count - 1];
        for (int i = 0; i < points.Count; i++)
        {
            Point current = points[i];
            sum += (current.X - previous.X) * (current.Y + previous.Y);
            previous = current;
        }
        return sum > 0.0;
    }
    /// <summary>
    /// Plain average of the vertices, not the area centroid. An empty list divides 0 by 0 and gives
    /// NaN.
    /// </summary>
    public static Point GetCentroid(List<Point> points)
    {
        double sumX = 0.0;
        double sumY = 0.0;
        foreach (Point point in points)
        {
            sumX += point.X;
            sumY += point.Y;
        }
        return new Point(sumX / points.Count, sumY / points.Count);
    }
    /// <summary>
    /// Right is the only value that selects the right side. Every other OffsetSide goes left.
    /// </summary>
    public static Point OffsetPointByMode(Point point, Vector direction, double distance, OffsetSide side)
    {
        bool flag = side == OffsetSide.Right;
        Point result;
        if (flag)
        {
            result = OffsetPointRight(point, direction, distance);
        }
        else
        {
            result = OffsetPointLeft(point, direction, distance);
        }
        return result;
    }
    /// <summary>
    /// Offsets perpendicular to the line from reference to point, to its right, so the point does
    /// not move toward or away from reference.
    /// </summary>
    public static Point OffsetPointAway(Point point, Point reference, double distance)
    {
        return OffsetPointRight(point, Point.Subtract(point, reference), distance);
    }
    /// <summary>
    /// Offsets perpendicular to the line from reference to point, to its left.
    /// </summary>
    public static Point OffsetPointToward(Point point, Point reference, double distance)
    {
        return OffsetPointLeft(point, Point.Subtract(point, reference), distance);
    }
    /// <summary>
    /// Rotates the normalized direction (x, y) to (y, -x) and scales it by distance. For direction
    /// (1,0), distance 2 moves the point by (0,-2). Direction is a struct, so the caller's vector
    /// is not changed.
    /// </summary>
    public static Point OffsetPointRight(Point point, Vector direction, double distance)
    {
        direction.Normalize();
        double x = direction.X;
        direction.X = direction.Y;
        direction.Y = -x;
        direction = Vector.Multiply(direction, distance);
        return point + direction;
    }
    /// <summary>
    /// Rotates the normalized direction (x, y) to (-y, x), so direction (1,0) with distance 2 moves
    /// the point by (0,2). This is the mirror of OffsetPointRight.
    /// </summary>
    public static Point OffsetPointLeft(Point point, Vector direction, double distance)
    {
        direction.Normalize();
        double x = direction.X;
        direction.X = -direction.Y;
        direction.Y = x;
        direction = Vector.Multiply(direction, distance);
        return point + direction;
    }
    public static Point OffsetPointRightBy(Point point, Vector direction, double distance)
    {
        return OffsetPointRight(point, direction, distance);
    }
    public static Point OffsetPointLeftBy(Point point, Vector direction, double distance)
    {
        return OffsetPointLeft(point, direction, distance);
    }
    /// <summary>
    /// Collects every crossing between the polygon's edges and the polyline's segments, in
    /// polygon-edge order and then polyline-segment order. The closing edge from the last vertex to
    /// the first is included only when closed is set. Crossings at shared endpoints can be added
    /// more than once, since IntersectSegments includes both ends.
    /// </summary>
    public static List<Point> ComputeMiteredOffsetPoints(List<Point> polygon, List<Point> polyline, bool closed)
    {
        List<Point> list = new List<Point>();
        int count = polygon.Count - 1;
        if (closed)
        {
            count = polygon.Count;
        }
        int i = 0;
        while (i < count)
        {
            int j = 0;
            while (j < polyline.Count - 1)
            {
                Point? tmp = IntersectSegments(polygon[i], polygon[(i + 1) % polygon.Count], polyline[j], polyline[j + 1]);
                if (tmp.HasValue)
                {
                    list.Add(tmp.Value);
                }
                j++;
            }
            i++;
        }
        return list;
    }
    /// <summary>
    /// Solves start1 + t*(end1 - start1) = start2 + u*(end2 - start2) with 2D cross products,
    /// accepting only t and u in [0, 1]. Parallel or collinear segments have a zero denominator and
    /// return null. Example: (0,0)-(2,0) against (1,-1)-(1,1) gives denominator 4, t = 0.5 and u =
    /// 0.5, which is (1,0).
    /// </summary>
    public static Point? IntersectSegments(Point start1, Point end1, Point start2, Point end2)
    {
        Vector vector = end1 - start1;
        Vector vector2 = end2 - start2;
        double denominator = vector.X * vector2.Y - vector.Y * vector2.X;
        Point? result;
        Point? point;
        if (denominator == 0.0)
        {
            point = null;
            result = point;
            return result;
        }
        Vector vector3 = start2 - start1;
        double t = (vector3.X * vector2.Y - vector3.Y * vector2.X) / denominator;
        if (t < 0.0 || t > 1.0)
        {
            point = null;
            result = point;
            return result;
        }
        double u = (vector3.X * vector.Y - vector3.Y * vector.X) / denominator;
        if (u < 0.0 || u > 1.0)
        {
            point = null;
            result = point;
            return result;
        }
        result = new Point(start1.X + t * vector.X, start1.Y + t * vector.Y);
        return result;
    }
    /// <summary>
    /// Lane k of a link is the band between boundary polyline k and boundary polyline k+1. The
    /// boundaries are the inner outline, then any lane-change shapes, then the right edge, so each
    /// link needs NumofLanes + 1 boundaries. Returns per-lane minimum and maximum along-link
    /// distances of the overlap, in the order (first mins, first maxes, second mins, second maxes).
    /// </summary>
    public static Tuple<List<double>, List<double>, List<double>, List<double>> GetLaneSpanBounds(LinkModel first, LinkModel second)
    {
        first.BuildOutlinePoints(false, false);
        List<List<Point>> list = new List<List<Point>>
        {
            first.GetInnerOutline()
        };
        if (first.NumofLanes > 1)
        {
            first.BuildLaneChangeShapes(false, false);
            foreach (List<Point> shape in first.GetLaneChangeShapes())
            {
                list.Add(shape);
            }
        }
        list.Add(first.GetRightEdgePoints());
        // Each lane starts at MaxValue for its minimum and MinValue for its maximum. A lane that
        // overlaps nothing keeps these values, so callers can test for them.
        var aList = new List<double>();
        var bList = new List<double>();
        for (var i = 0; i < first.NumofLanes; i++)
        {
            aList.Add(double.MaxValue);
            bList.Add(double.MinValue);
        }

        second.BuildOutlinePoints(false, false);
        List<List<Point>> list2 = new List<List<Point>>
        {
            second.GetInnerOutline()
        };
        if (second.NumofLanes > 1)
        {
            second.BuildLaneChangeShapes(false, false);
            foreach (List<Point> shape2 in second.GetLaneChangeShapes())
            {
                list2.Add(shape2);
            }
        }
        list2.Add(second.GetRightEdgePoints());
        var cList = new List<double>();
        var dList = new List<double>();
        for (var i = 0; i < second.NumofLanes; i++)
        {
            cList.Add(double.MaxValue);
            dList.Add(double.MinValue);
        }
        PathsD pathsD = new PathsD();
        PathsD pathsD2 = new PathsD();
        for (int k = 0; k < first.NumofLanes; k++)
        {
            for (int l = 0; l < second.NumofLanes; l++)
            {
                // The paths are reused for every lane pair and cleared here, so each intersection
                // sees only the current two lane polygons.
                pathsD.Clear();
                pathsD2.Clear();
                // Makes a closed ring by walking one boundary forward and the next one backward,
                // flattened into x, y pairs as Clipper.MakePath expects.
                var vertice = list[k].SelectMany((System.Windows.Point p) => new double[]
                {
                    p.X,
                    p.Y
                }).Concat(Enumerable.Reverse(list[k + 1]).SelectMany((System.Windows.Point p) => new double[]
                {
                    p.X,
                    p.Y
                }));
                pathsD.Add(Clipper.MakePath(vertice.ToArray()));
                var vertice2 = list2[l].SelectMany((System.Windows.Point p) => new double[]
                {
                    p.X,
                    p.Y
                }).Concat(Enumerable.Reverse(list2[l + 1]).SelectMany((System.Windows.Point p) => new double[]
                {
                    p.X,
                    p.Y
                }));
                pathsD2.Add(Clipper.MakePath(vertice2.ToArray()));
                // Intersects with the NonZero fill rule. Only the vertices of the resulting
                // overlap polygons are measured, not points along their edges.
                var close = Clipper.Intersect(pathsD, pathsD2, FillRule.NonZero);
                if (close.Count > 0)
                {
                    foreach (PathD path in close)
                    {
                        foreach (PointD vertex in path)
                        {
                            var intersection = new System.Windows.Point(vertex.x, vertex.y);
                            UpdateLaneExtents(aList, bList, cList, dList, first, second, k, l, intersection);
                        }
                    }
                }
            }
        }
        return Tuple.Create(aList, bList, cList, dList);
    }
    /// <summary>
    /// Projects the point onto each link with GetDistanceToPoint and widens that lane's [min, max]
    /// range on each side. The lists are updated in place.
    /// </summary>
    public static void UpdateLaneExtents(List<double> firstMin, List<double> firstMax, List<double> secondMin, List<double> secondMax, LinkModel first, LinkModel second, int firstLane, int secondLane, Point point)
    {
        double distance = first.GetDistanceToPoint(point);
        if (distance < firstMin[firstLane])
        {
            firstMin[firstLane] = distance;
        }
        if (distance > firstMax[firstLane])
        {
            firstMax[firstLane] = distance;
        }
        double distance2 = second.GetDistanceToPoint(point);
        if (distance2 < secondMin[secondLane])
        {
            secondMin[secondLane] = distance2;
        }
        if (distance2 > secondMax[secondLane])
        {
            secondMax[secondLane] = distance2;
        }
    }
    /// <summary>
    /// Linear map from [fromMin, fromMax] to [toMin, toMax]. A zero-width source range returns
    /// toMin. Example: 5 in [0, 10] mapped to [135, 405] gives 270. Clamping is applied only when
    /// clamp is set.
    /// </summary>
    public static double InterpolateClamped(double value, double fromMin, double fromMax, double toMin, double toMax, bool clamp)
    {
        double mapped = 0.0;
        if (fromMin == fromMax)
        {
            mapped = toMin;
        }
        else
        {
            mapped = (toMax - toMin) / (fromMax - fromMin) * (value - fromMin) + toMin;
        }
        bool flag = clamp;
        if (flag)
        {
            if (mapped > toMax)
            {
                mapped = toMax;
            }
            else if (mapped < toMin)
            {
                mapped = toMin;
            }
        }
        return mapped;
    }
    /// <summary>
    /// cross equals from.Y*to.X - from.X*to.Y, the negated 2D cross product. A negative value means
    /// to lies counterclockwise from from when Y points up. Example: (1,0) to (0,1) gives -1, so
    /// the result is true. Parallel vectors give false.
    /// </summary>
    public static bool IsLeftTurn(Vector from, Vector to)
    {
        double cross = from.X * -to.Y + from.Y * to.X;
        bool result;
        if (cross >= 0.0)
        {
            result = false;
            return result;
        }
        result = true;
        return result;
    }
    /// <summary>
    /// Lateral offset in lane widths. It counts from the far lane down when
    /// direction.IsRightPositive() is true, and upward past the unused lanes otherwise. Example:
    /// laneCount 3, lane 1, laneShift 0, width 3.5 gives 7. The other branch with totalLanes 4
    /// gives (4 - 3 + 1) * 3.5 = 7.
    /// </summary>
    internal static Point ComputeLaneOffsetPoint(double start, double end, double ratio, int lane, int laneCount, int totalLanes, int laneShift, TravelDirection direction, double laneWidth)
    {
        double y = direction.IsRightPositive() ? ((laneCount - lane - laneShift) * laneWidth) : ((totalLanes - laneCount + lane + laneShift) * laneWidth);
        return direction.ToPoint(direction.Interpolate(start, end, ratio), y);
    }
    /// <summary>
    /// Same longitudinal position as ComputeLaneOffsetPoint, with lateral offset 0.
    /// </summary>
    internal static Point GetLaneOrigin(double start, double end, double ratio, TravelDirection direction)
    {
        return direction.ToPoint(direction.Interpolate(start, end, ratio), 0.0);
    }
    /// <summary>
    /// Sums the sizes of all rows above and columns before the cell, adds the offsets, and scales
    /// by targetSize / sourceSize. Example: columnWidths {10, 20} with columnIndex 2 gives 30, and
    /// source 100 to target 50 gives 15. A sourceSize of 0 maps both coordinates to 0.
    /// </summary>
    public static Point GetCumulativeOffsetPoint(int rowIndex, int columnIndex, double[] columnWidths, double[] rowHeights, double sourceSize, double targetSize, double offsetX, double offsetY)
    {
        double sumX = 0.0;
        double sumY = 0.0;
        for (int k = rowIndex - 1; k >= 0; k--)
        {
            sumY += rowHeights[k];
        }
        for (int l = columnIndex - 1; l >= 0; l--)
        {
            sumX += columnWidths[l];
        }
        return CreatePoint(sumX + offsetX, sumY + offsetY, sourceSize, targetSize);
    }
    /// <summary>
    /// Scales each coordinate by targetSize / sourceSize without clamping.
    /// </summary>
    public static Point CreatePoint(double x, double y, double sourceSize, double targetSize)
    {
        double scaledX = InterpolateClamped(x, 0.0, sourceSize, 0.0, targetSize, false);
        double scaledY = InterpolateClamped(y, 0.0, sourceSize, 0.0, targetSize, false);
        return new Point(scaledX, scaledY);
    }
    /// <summary>
    /// Swaps each code with the code pointing the other way. Any code not matched above, including
    /// the (1,-1) code and unknown strings, returns the code for (-1,1).
    /// </summary>
    public static string GetOppositeDirectionCode(this string code)
    {
        string result;
        if (code == RuntimeGuard.Lookup(1924536657))
        {
            result = RuntimeGuard.Lookup(1924536643);
        }
        else if (code == RuntimeGuard.Lookup(1924536643))
        {
            result = RuntimeGuard.Lookup(1924536657);
        }
        else if (code == RuntimeGuard.Lookup(1924536664))
        {
            result = RuntimeGuard.Lookup(1924536650);
        }
        else if (code == RuntimeGuard.Lookup(1924536650))
        {
            result = RuntimeGuard.Lookup(1924536664);
        }
        else if (code == RuntimeGuard.Lookup(1924558720))
        {
            result = RuntimeGuard.Lookup(1924601955);
        }
        else if (code == RuntimeGuard.Lookup(1924601955))
        {
            result = RuntimeGuard.Lookup(1924558720);
        }
        else if (code == RuntimeGuard.Lookup(1924558730))
        {
            result = RuntimeGuard.Lookup(1924558844);
        }
        else
        {
            result = RuntimeGuard.Lookup(1924558730);
        }
        return result;
    }
    /// <summary>
    /// Diagonal results are not normalized. (1,1) has length about 1.414, unlike SnapDirection.
    /// Unknown codes give (1,0).
    /// </summary>
    public static Vector GetDirectionVector(this string code)
    {
        Vector result;
        if (code == RuntimeGuard.Lookup(1924536657))
        {
            result = new Vector(0.0, 1.0);
        }
        else if (code == RuntimeGuard.Lookup(1924536643))
        {
            result = new Vector(0.0, -1.0);
        }
        else if (code == RuntimeGuard.Lookup(1924536650))
        {
            result = new Vector(-1.0, 0.0);
        }
        else if (code == RuntimeGuard.Lookup(1924536664))
        {
            result = new Vector(1.0, 0.0);
        }
        else if (code == RuntimeGuard.Lookup(1924558730))
        {
            result = new Vector(-1.0, 1.0);
        }
        else if (code == RuntimeGuard.Lookup(1924558720))
        {
            result = new Vector(1.0, 1.0);
        }
        else if (code == RuntimeGuard.Lookup(1924601955))
        {
            result = new Vector(-1.0, -1.0);
        }
        else if (code == RuntimeGuard.Lookup(1924558844))
        {
            result = new Vector(1.0, -1.0);
        }
        else
        {
            result = new Vector(1.0, 0.0);
        }
        return result;
    }
    /// <summary>
    /// Needs exactly three characters. The first two are looked up as a direction and the last as a
    /// turn. Null, a wrong length, an unknown direction or an unknown turn all produce the code for
    /// (1,0).
    /// </summary>
    public static string GetNormalizedTurnCode(this string code)
    {
        string str = code != null && code.Length == 3 ? ApplyTurnCode(code.Substring(0, 2), code.Substring(2)) : string.Empty;
        return (str.Length > 0) ? str : RuntimeGuard.Lookup(1924536664);
    }
    /// <summary>
    /// Rotates a direction around the DirectionCodes ring: shift 2 is +90 degrees, 6 is -90, 4 is
    /// 180 and 0 keeps the direction. Example: the (0,-1) code at index 6 with shift 2 wraps to
    /// index 0, the (1,0) code. Unknown codes or turns return an empty string.
    /// </summary>
    public static string ApplyTurnCode(string code, string turn)
    {
        int index = Array.IndexOf<string>(DirectionCodes, code);
        string result;
        if (index < 0)
        {
            result = string.Empty;
            return result;
        }
        int shift;
        if (turn == RuntimeGuard.Lookup(1924560101))
        {
            shift = 2;
        }
        else if (turn == RuntimeGuard.Lookup(1924560125))
        {
            shift = 0;
        }
        else if (turn == RuntimeGuard.Lookup(1924537021))
        {
            shift = 6;
        }
        else if (turn == RuntimeGuard.Lookup(1924556248))
        {
            shift = 4;
        }
        else
        {
            result = string.Empty;
            return result;
        }
        result = DirectionCodes[(index + shift) % DirectionCodes.Length];
        return result;
    }
    /// <summary>
    /// Even-odd ray test. Each edge that crosses the point's horizontal line at or left of the
    /// point flips the result. Points equal to a vertex, or on a horizontal edge, count as inside.
    /// Enumerable.Last throws on an empty polygon.
    /// </summary>
    public static bool IsPointInPolygon(this System.Windows.Point point, IEnumerable<System.Windows.Point> polygon)
    {
        bool result = false;
        System.Windows.Point previous = polygon.Last<System.Windows.Point>();
        foreach (System.Windows.Point current in polygon)
        {
            if (current.X == point.X && current.Y == point.Y)
            {
                result = true;
                return result;
            }
            if (current.Y == previous.Y && point.Y == previous.Y)
            {
                if ((previous.X <= point.X && point.X <= current.X) || (previous.X >= point.X && point.X >= current.X))
                {
                    result = true;
                    return result;
                }
            }
            if ((current.Y < point.Y && previous.Y >= point.Y) || (previous.Y < point.Y && current.Y >= point.Y))
            {
                // The crossing test only runs when the edge straddles point.Y, so previous.Y
                // differs from current.Y and the division cannot be by zero.
                if (current.X + (point.Y - current.Y) / (previous.Y - current.Y) * (previous.X - current.X) <= point.X)
                {
                    result = !result;
                }
            }
            previous = current;
        }
        return result;
    }
    /// <summary>
    /// Projects the point onto the segment with parameter t = dot(point - start, end - start) /
    /// |end - start|^2, clamps it to the endpoints, and returns the distance to that closest point.
    /// Example: point (1,1) against (0,0)-(2,0) gives t 0.5, closest (1,0), distance 1. A
    /// zero-length segment measures to start.
    /// </summary>
    public static double GetDistanceToSegment(Point point, Point start, Point end, out Point closest)
    {
        double dx = end.X - start.X;
        double dy = end.Y - start.Y;
        double result;
        if (dx == 0.0 && dy == 0.0)
        {
            closest = start;
            dx = point.X - start.X;
            dy = point.Y - start.Y;
            result = Math.Sqrt(dx * dx + dy * dy);
            return result;
        }
        double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / (dx * dx + dy * dy);
        if (t < 0.0)
        {
            closest = new Point(start.X, start.Y);
            dx = point.X - start.X;
            dy = point.Y - start.Y;
        }
        else if (t > 1.0)
        {
            closest = new Point(end.X, end.Y);
            dx = point.X - end.X;
            dy = point.Y - end.Y;
        }
        else
        {
            closest = new Point(start.X + t * dx, start.Y + t * dy);
            dx = point.X - closest.X;
            dy = point.Y - closest.Y;
        }
        result = Math.Sqrt(dx * dx + dy * dy);
        return result;
    }
}
