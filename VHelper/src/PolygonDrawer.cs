/*
 * Builds longitude/latitude polygons one click at a time and keeps the finished ones for a
 * street-data download. StartDrawing opens a polygon, AddVertex and UndoVertex edit its points,
 * and FinishPolygon checks them with ValidateRing before moving a copy into the completed list;
 * CancelDrawing drops the open points. Every change updates a status string and fires the
 * points-changed handlers, and changes to the completed list also fire the polygons-changed
 * handlers. ExportPolygons checks every finished polygon again and works only when no polygon is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using VHelper;

// Interactive map polygon creator for OSM downloads.
// Clicks add points, double click or the button completes the polygon.
// The finished polygon can then be removed or the whole list cleared by the user.
internal sealed partial class PolygonDrawer
{
    /// <summary>
    /// Fired after any change to the open polygon, the status text or the completed list.
    /// </summary>
    private Action _pointsChanged;
    /// <summary>
    /// Fired only when the completed list itself gains or loses polygons.
    /// </summary>
    private Action _polygonsChanged;

    /// <summary>
    /// Not readonly because LoadPolygons replaces it with the caller's own list, which is then used
    /// directly.
    /// </summary>
    private List<OsmDownloadPolygon> _completedPolygons = new List<OsmDownloadPolygon>();
    /// <summary>
    /// Points of the polygon being drawn, in click order; the ring closes from the last point back
    /// to the first.
    /// </summary>
    private readonly List<Point> _drawingPoints = new List<Point>();

    private bool _isDrawingPolygon;
    private string _drawingStatus = "Select Draw Polygon, then click at least three points on the map.";

    public PolygonDrawer()
    {
    }

    /// <summary>
    /// Returns the live list, so callers see later additions and removals.
    /// </summary>
    internal List<OsmDownloadPolygon> GetPolygons()
    {
        return _completedPolygons;
    }

    internal List<Point> GetVertices()
    {
        return _drawingPoints;
    }

    internal bool IsDrawing()
    {
        return _isDrawingPolygon;
    }

    internal string GetStatus()
    {
        return _drawingStatus;
    }

    /// <summary>
    /// Reads the current delegate, builds the combined one and stores it only if no other thread
    /// replaced the field in between, retrying otherwise so no registration is lost.
    /// </summary>
    internal void AddChangedHandler(Action handler)
    {
        Action snapshot;
        do
        {
            snapshot = _pointsChanged;
        }
        while (Interlocked.CompareExchange(ref _pointsChanged, (Action)Delegate.Combine(snapshot, handler), snapshot) != snapshot);
    }

    /// <summary>
    /// Same retry loop as AddChangedHandler, removing instead of combining; removing a handler that
    /// was never added leaves the delegate unchanged.
    /// </summary>
    internal void RemoveChangedHandler(Action handler)
    {
        Action snapshot;
        do
        {
            snapshot = _pointsChanged;
        }
        while (Interlocked.CompareExchange(ref _pointsChanged, (Action)Delegate.Remove(snapshot, handler), snapshot) != snapshot);
    }

    internal void AddPolygonsChangedHandler(Action handler)
    {
        Action snapshot;
        do
        {
            snapshot = _polygonsChanged;
        }
        while (Interlocked.CompareExchange(ref _polygonsChanged, (Action)Delegate.Combine(snapshot, handler), snapshot) != snapshot);
    }

    internal void RemovePolygonsChangedHandler(Action handler)
    {
        Action snapshot;
        do
        {
            snapshot = _polygonsChanged;
        }
        while (Interlocked.CompareExchange(ref _polygonsChanged, (Action)Delegate.Remove(snapshot, handler), snapshot) != snapshot);
    }

    /// <summary>
    /// Uses the given list as the completed list, or an empty one for null, and discards any open
    /// polygon and its points.
    /// </summary>
    internal void LoadPolygons(List<OsmDownloadPolygon> polygons)
    {
        _drawingPoints.Clear();
        _isDrawingPolygon = false;
        _completedPolygons = polygons ?? new List<OsmDownloadPolygon>();
        _drawingStatus = "Select Draw Polygon, then click at least three points on the map.";

        _pointsChanged?.Invoke();
    }

    // Start a new polygon. Existing finished polygons are kept.
    internal void StartDrawing()
    {
        _drawingPoints.Clear();
        _isDrawingPolygon = true;
        _drawingStatus = "Click at least three points on the map. Double click or press Complete Polygon to finish.";

        _pointsChanged?.Invoke();
    }

    // Add one clicked point. Invalid or duplicate points are ignored.
    // Coordinates must be lon/lat degrees.
    internal void AddVertex(Point p)
    {
        // Clicks outside drawing mode are ignored without any status change.
        if (!_isDrawingPolygon)
        {
            return;
        }

        if (!IsValidLonLatPoint(p))
        {
            _drawingStatus = "The clicked point is not valid. Click again inside the visible map area.";
            _pointsChanged?.Invoke();
            return;
        }

        // An exact repeat of an existing point is dropped silently, so ValidateRing's uniqueness
        // rule cannot fail on clicked points.
        if (_drawingPoints.Contains(p))
        {
            return;
        }

        _drawingPoints.Add(p);
        // Example: the second click gives "2 point(s) selected. At least three points are
        // required."
        _drawingStatus = _drawingPoints.Count.ToString() + " point(s) selected. " +
            (_drawingPoints.Count < 3 ? "At least three points are required." : "Double click or press Complete Polygon.");

        _pointsChanged?.Invoke();
    }

    // Remove the last clicked point from the current polygon.
    internal void UndoVertex()
    {
        if (!_isDrawingPolygon || _drawingPoints.Count == 0)
        {
            return;
        }

        _drawingPoints.RemoveAt(_drawingPoints.Count - 1);
        _drawingStatus = _drawingPoints.Count.ToString() + " point(s) selected in the current polygon.";

        _pointsChanged?.Invoke();
    }

    // Complete the current polygon and add it to the finished polygon list.
    internal bool FinishPolygon()
    {
        if (!_isDrawingPolygon)
        {
            return false;
        }

        // Null means every check passed; otherwise the message becomes the status and the polygon
        // stays open for more edits.
        string reason = ValidateRing(_drawingPoints);
        if (reason != null)
        {
            _drawingStatus = reason;
            _pointsChanged?.Invoke();
            return false;
        }

        // The ID is one above the highest existing ID, or 1 when the list is empty (IDs 1 and 4
        // give 5). The points are copied so clearing _drawingPoints below leaves the stored
        // polygon intact.
        OsmDownloadPolygon polygon = new OsmDownloadPolygon()
        {
            ID = _completedPolygons.Select(p => p.ID).DefaultIfEmpty(0).Max() + 1,
            Points = new List<Point>(_drawingPoints),
        };

        _completedPolygons.Add(polygon);

        _drawingPoints.Clear();
        _isDrawingPolygon = false;
        _drawingStatus = polygon.DisplayName + " was created. You can keep drawing another polygon or proceed.";

        _pointsChanged?.Invoke();
        _polygonsChanged?.Invoke();

        return true;
    }

    // Cancel only the current unfinished polygon.
    internal void CancelDrawing()
    {
        if (!_isDrawingPolygon)
        {
            return;
        }

        _drawingPoints.Clear();
        _isDrawingPolygon = false;
        _drawingStatus = "Polygon drawing was cancelled.";

        _pointsChanged?.Invoke();
    }

    /// <summary>
    /// Does nothing, not even a status change, when the polygon is not in the list.
    /// </summary>
    internal void RemovePolygon(OsmDownloadPolygon polygon)
    {
        if (!_completedPolygons.Remove(polygon))
        {
            return;
        }

        _drawingStatus = "The selected polygon was removed.";

        _pointsChanged?.Invoke();
        _polygonsChanged?.Invoke();
    }

    internal void ClearPolygons()
    {
        if (_completedPolygons.Count == 0)
        {
            return;
        }

        _completedPolygons.Clear();
        _drawingStatus = "All OSM download polygons were removed.";

        _pointsChanged?.Invoke();
        _polygonsChanged?.Invoke();
    }

    /// <summary>
    /// Throws ArgumentException if a polygon is still open or any finished polygon, including a
    /// null entry, fails ValidateRing; otherwise passes every point list to
    /// NetworkGeoService.BuildMultiPolygonString.
    /// </summary>
    internal string ExportPolygons()
    {
        if (_isDrawingPolygon)
        {
            throw new ArgumentException("Please complete or cancel the current polygon before downloading OSM data.");
        }

        foreach (OsmDownloadPolygon polygon in _completedPolygons)
        {
            string reason = ValidateRing(polygon?.Points);
            if (reason != null)
            {
                throw new ArgumentException("Polygon is not valid. " + reason);
            }
        }

        return NetworkGeoService.BuildMultiPolygonString(_completedPolygons.Select(p => p.Points));
    }

    /// <summary>
    /// Requires finite values, with X as longitude within ±180 and Y as latitude within ±90, bounds
    /// included.
    /// </summary>
    private static bool IsValidLonLatPoint(Point p)
    {
        return !double.IsNaN(p.X) && !double.IsNaN(p.Y) &&
            !double.IsInfinity(p.X) && !double.IsInfinity(p.Y) &&
            Math.Abs(p.X) <= 180.0 && Math.Abs(p.Y) <= 90.0;
    }

    /// <summary>
    /// Returns null for a valid ring, or the message of the first rule that fails. The order is:
    /// three distinct points, valid coordinates, no repeated point, then per edge the
    /// longitude-span, fold-back and crossing tests, and last a nonzero area.
    /// </summary>
    internal static string ValidateRing(IList<Point> points)
    {
        if (points == null || points.Count < 3 || points.Distinct().Count() < 3)
        {
            return "A polygon must contain at least three distinct points.";
        }

        if (points.Any(p => !IsValidLonLatPoint(p)))
        {
            return "Every point must use valid longitude and latitude values.";
        }

        if (points.Distinct().Count() != points.Count)
        {
            return "Each clicked point must be unique.";
        }

        // A shoelace sum taken relative to the first point gives twice the signed area; for
        // (0,0),(1,0),(1,1),(0,1) the edge terms are 0, 1, 1 and 0, so the total is 2.
        double signedArea = 0.0;
        Point origin = points[0];

        for (int i = 0; i < points.Count; i++)
        {
            Point p1 = points[i];
            Point p2 = points[(i + 1) % points.Count];

            // An edge whose longitudes differ by more than 180°, such as from 170 to -170, is
            // rejected.
            if (Math.Abs(p1.X - p2.X) > 180.0)
            {
                return "Polygon edges cannot cross the ±180° longitude boundary (antimeridian).";
            }

            Point p3 = points[(i + 2) % points.Count];
            // True when the vertex after p2 lands back on edge p1-p2, or p1 lies on edge p2-p3;
            // for example, (0,0),(2,0),(1,0) folds back because (1,0) lies on the first edge.
            bool collinearEdge =
                PointIsOnClosedSegment(p1, p2, p3) ||
                PointIsOnClosedSegment(p2, p3, p1);

            if (collinearEdge)
            {
                return "A polygon edge cannot contain three consecutive collinear points.";
            }

            signedArea += (p1.X - origin.X) * (p2.Y - origin.Y) - (p2.X - origin.X) * (p1.Y - origin.Y);

            // Compares edge i with every later edge, skipping the two that share a vertex with it;
            // in a triangle every pair is adjacent, so no test runs.
            for (int j = i + 1; j < points.Count; j++)
            {
                bool isAdjacentEdge =
                    j == i + 1 ||
                    (i == 0 && j == points.Count - 1);

                if (isAdjacentEdge)
                {
                    continue;
                }

                if (SegmentsIntersect(p1, p2, points[j], points[(j + 1) % points.Count]))
                {
                    return "A polygon cannot self-intersect. Redraw it so its edges do not cross.";
                }
            }
        }

        // The tolerance applies to twice the area, in squared degrees.
        if (Math.Abs(signedArea) < 1e-14)
        {
            return "The polygon area must be nonzero.";
        }

        return null;
    }

    /// <summary>
    /// Cross product of b-a and c-a: positive when c is left of the directed line from a to b,
    /// negative when it is right, and zero when the points are collinear.
    /// </summary>
    private static double OrientationValue(Point a, Point b, Point c)
    {
        return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
    }

    /// <summary>
    /// True when c is collinear with a and b within 1e-14 and inside their bounding box, so c lies
    /// on the closed segment.
    /// </summary>
    private static bool PointIsOnClosedSegment(Point a, Point b, Point c)
    {
        return Math.Abs(OrientationValue(a, b, c)) < 1e-14 &&
            c.X >= Math.Min(a.X, b.X) && c.X <= Math.Max(a.X, b.X) &&
            c.Y >= Math.Min(a.Y, b.Y) && c.Y <= Math.Max(a.Y, b.Y);
    }

    /// <summary>
    /// Reports a hit when each pair of orientation signs differs, or when any endpoint lies on the
    /// other segment, so shared points and overlaps also count.
    /// </summary>
    private static bool SegmentsIntersect(Point a, Point b, Point c, Point d)
    {
        double ab = OrientationValue(a, b, c);
        double ac = OrientationValue(a, b, d);
        double cd = OrientationValue(c, d, a);
        double cb = OrientationValue(c, d, b);

        bool properIntersection =
            Math.Sign(ab) != Math.Sign(ac) &&
            Math.Sign(cd) != Math.Sign(cb);

        bool touches =
            PointIsOnClosedSegment(a, b, c) ||
            PointIsOnClosedSegment(a, b, d) ||
            PointIsOnClosedSegment(c, d, a) ||
            PointIsOnClosedSegment(c, d, b);

        return properIntersection || touches;
    }
}
