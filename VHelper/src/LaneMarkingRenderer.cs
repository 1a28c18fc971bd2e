/*
 * Draws the pavement marking of one lane into a WPF DrawingContext. Every shape is built in a
 * lane-local frame, x running along the lane from 0 to length and y across it from -width/2 to
 * +width/2, and the caller's toPoint maps each local point to the screen, so markings follow the
 * road's direction and scale. DrawLane shows a custom image for user-defined markings when one
 * loads, and otherwise asks BuildGeometry, which sends each kind to its own helper writing through
 * GeometryWriter into a frozen StreamGeometry. The image helpers resolve file names against the
 * data directory or a caller's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

internal static partial class LaneMarkingRenderer
{
    private static string dataDirectory;
    private static bool dataDirectoryResolved;
    /// <summary>
    /// Static and shared by all callers; keys ignore letter case, so paths differing only in case
    /// share one entry.
    /// </summary>
    private static readonly Dictionary<string, ImageSource> imageCache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

    internal static void DrawLane(DrawingContext dc, LaneMarkingSpec spec, Func<double, double, Point> toPoint, double scale, Brush brush)
    {
        // A positive FixedWidth overrides the per-kind default; this value becomes the extent
        // along the lane.
        double length = spec.FixedWidth > 0d ? spec.FixedWidth : RoadMarkingHelper.GetMarkingWidth(spec.Kind);
        double width = RoadMarkingHelper.ResolveMarkingSize(spec.Kind, spec.Spacing);

        if (spec.Kind == LinkType.USERDEFINED)
        {
            ImageSource image = LoadImage(spec.CustomImagePath, spec.CustomImageName);
            if (image != null)
            {
                // Local (length, +w/2) becomes the image origin, the x axis runs across the lane
                // to (length, -w/2) and the y axis runs back to (0, +w/2), so the unit rectangle
                // fills the whole marking box. Push and Pop stay paired, and the return skips the
                // vector drawing.
                Point origin = toPoint(length, width / 2d);
                Vector xAxis = toPoint(length, -width / 2d) - origin;
                Vector yAxis = toPoint(0d, width / 2d) - origin;
                dc.PushTransform(new MatrixTransform(xAxis.X, xAxis.Y, yAxis.X, yAxis.Y, origin.X, origin.Y));
                dc.DrawImage(image, new Rect(0d, 0d, 1d, 1d));
                dc.Pop();
                return;
            }
        }

        // A user-defined marking whose image failed to load reaches here and falls to the default
        // case: a box with two diagonals, drawn dashed.
        Geometry geometry = BuildGeometry(spec.Kind, spec.Primary, spec.Secondary, length, width, spec.StrokeWidth, toPoint);
        // Outline thickness grows with scale, 0.15 at scale 1; the pen is frozen before use.
        Pen pen = new Pen(brush, 0.15 * scale)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        if (spec.Kind == LinkType.USERDEFINED)
        {
            pen.DashStyle = DashStyles.Dash;
        }
        pen.Freeze();
        // The same brush both fills and strokes, so closed figures such as stripes and the diamond
        // come out solid.
        dc.DrawGeometry(brush, pen, geometry);
    }

    internal static Geometry BuildGeometry(LinkType kind, string primary, string secondary, double length, double width, double strokeWidth, Func<double, double, Point> toPoint)
    {
        // The using block must close the context before Freeze, which is why Freeze comes after
        // it.
        StreamGeometry geometry = new StreamGeometry();
        using (StreamGeometryContext context = geometry.Open())
        {
            GeometryWriter writer = new GeometryWriter(context, toPoint);
            switch (kind)
            {
                case LinkType.ARROW:
                    AddArrow(writer, RoadMarkingHelper.ParseMarkingSet(primary), 0d, length, width);
                    break;
                case LinkType.DIAMONDLANE:
                    // Closed diamond touching both lane edges at mid-length.
                    writer.AddPolyline(true, new[] { Pt(0d, 0d), Pt(length / 2d, width / 2d), Pt(length, 0d), Pt(length / 2d, -width / 2d) });
                    break;
                case LinkType.UTURN:
                    AddUTurn(writer, length, width);
                    break;
                case LinkType.ROUNDABOUT:
                    AddRoundabout(writer, RoadMarkingHelper.ParseMarkingSet(secondary), length, width);
                    break;
                case LinkType.ZEBRACROSSING:
                    // A positive stroke width gives 0.85 of it, e.g. the 3.5 default gives 2.975;
                    // otherwise the lane width is used.
                    AddZebra(writer, length, strokeWidth > 0d ? strokeWidth * 0.85 : width);
                    break;
                default:
                    // Fallback for other kinds: the box outline plus an X through it.
                    writer.AddPolyline(true, new[] { Pt(0d, width / 2d), Pt(length, width / 2d), Pt(length, -width / 2d), Pt(0d, -width / 2d) });
                    writer.AddPolyline(false, new[] { Pt(0d, width / 2d), Pt(length, -width / 2d) });
                    writer.AddPolyline(false, new[] { Pt(0d, -width / 2d), Pt(length, width / 2d) });
                    break;
            }
        }
        geometry.Freeze();
        return geometry;
    }

    private static Point Pt(double x, double y)
    {
        return new Point(x, y);
    }

    /// <summary>
    /// An empty set, or one with no left or right, still draws a straight arrow. Example start 0,
    /// end 5, width 3: span 5, headLength min(1.2, 1.5) = 1.2, headWidth 0.3, turnLength 0.6,
    /// turnHeadWidth 0.222, and turnAt is 3.1 when straight, else 5.
    /// </summary>
    private static void AddArrow(GeometryWriter writer, HashSet<string> directions, double start, double end, double width)
    {
        bool left = directions.Contains(RuntimeGuard.Lookup(1924269244));
        bool right = directions.Contains(RuntimeGuard.Lookup(1924269217));
        bool straight = directions.Contains(RuntimeGuard.Lookup(1924518044)) || !left && !right;

        double span = end - start;
        double headLength = Math.Min(1.2, span * 0.3);
        double headWidth = Math.Min(0.3, width / 4d);
        double turnLength = Math.Min(0.6, width * 0.5);
        double turnHeadWidth = turnLength * 0.37;
        double turnAt = straight ? start + span * 0.62 : end;

        Vector diagonal = new Vector(Math.Sqrt(0.5), Math.Sqrt(0.5));
        // Steps back from the turn tip at the lane edge along 45 degrees by turnLength; with the
        // numbers above that is (3.1 - 0.424, 1.5 - 0.424) = (2.676, 1.076), and branchX = 1.6 is
        // where a 45-degree branch from the centre line reaches it.
        Point turnBase = Pt(turnAt - diagonal.X * turnLength, width / 2d - diagonal.Y * turnLength);
        double branchX = turnBase.X - Math.Max(0d, turnBase.Y);
        // The shaft stops at the straight head's base (3.8 above) or, for turn-only arrows, at the
        // branch point.
        double shaftEnd = straight ? end - headLength : left | right ? branchX : end - headLength;

        // Math.Max keeps the shaft from running backward when shaftEnd falls before start.
        writer.AddPolyline(false, new[] { Pt(start, 0d), Pt(Math.Max(start, shaftEnd), 0d) });
        if (straight)
        {
            writer.AddArrowHead(Pt(end, 0d), new Vector(1d, 0d), headLength, headWidth);
        }

        // Left maps to +1, the positive-y half, and right to -1, mirroring the branch and its
        // head; absent sides are 0 and are dropped.
        foreach (int side in new[] { left ? 1 : 0, right ? -1 : 0 }.Where(IsNonZero))
        {
            writer.AddPolyline(false, new[] { Pt(branchX, 0d), Pt(turnBase.X, side * turnBase.Y) });
            writer.AddArrowHead(Pt(turnAt, side * width / 2d), new Vector(diagonal.X, side * diagonal.Y), turnLength, turnHeadWidth);
        }
    }

    /// <summary>
    /// Example length 4, width 3: headWidth 0.3, radius max(0.36, 1.2) = 1.2 and capped at length/2
    /// = 2 so the arc stays inside the lane, headLength 0.9. The path runs from (0,-1.2) to
    /// (2.8,-1.2), round a half circle centred at (2.8,0), and back to (0.9,1.2), where a head
    /// pointing toward x = 0 ends it.
    /// </summary>
    private static void AddUTurn(GeometryWriter writer, double length, double width)
    {
        double headWidth = Math.Min(0.3, width / 4d);
        double radius = Math.Max(headWidth * 1.2, width / 2d - headWidth);
        radius = Math.Min(radius, length / 2d);
        double headLength = Math.Min(0.9, length * 0.3);

        List<Point> points = new List<Point> { Pt(0d, -radius), Pt(length - radius, -radius) };
        for (int step = 1; step <= 16; step++)
        {
            // Angles go from -pi/2 to +pi/2 in 16 steps; step 0 is skipped because it equals the
            // straight segment's end point.
            double angle = -Math.PI / 2d + Math.PI * step / 16d;
            points.Add(Pt(length - radius + radius * Math.Cos(angle), radius * Math.Sin(angle)));
        }
        points.Add(Pt(headLength, radius));

        writer.AddPolyline(false, points);
        writer.AddArrowHead(Pt(0d, radius), new Vector(-1d, 0d), headLength, headWidth);
    }

    /// <summary>
    /// One full sine period over the first 45 percent of the length, with amplitude at most width/8
    /// and never above 0.4; the arrow or stub starts where the wave ends.
    /// </summary>
    private static void AddRoundabout(GeometryWriter writer, HashSet<string> directions, double length, double width)
    {
        double waveLength = length * 0.45;
        double amplitude = Math.Min(width / 8d, 0.4);

        List<Point> wave = new List<Point>();
        for (int step = 0; step <= 24; step++)
        {
            double x = waveLength * step / 24d;
            wave.Add(Pt(x, amplitude * Math.Sin(2d * Math.PI * x / waveLength)));
        }
        writer.AddPolyline(false, wave);

        // Remove changes the set passed in, here the one BuildGeometry parsed, and reports whether
        // the U-turn token was present.
        bool uTurn = directions.Remove(RuntimeGuard.Lookup(1924269266));
        // A U-turn-only set draws a short stub of 0.1 length instead of an arrow; no directions at
        // all still gives AddArrow's straight arrow.
        if (directions.Count > 0 || !uTurn)
        {
            AddArrow(writer, directions, waveLength, length, width);
        }
        else
        {
            writer.AddPolyline(false, new[] { Pt(waveLength, 0d), Pt(waveLength + length * 0.1, 0d) });
        }

        if (uTurn)
        {
            double headWidth = Math.Min(0.3, width / 4d);
            // Example width 3: headWidth 0.3, radius max(0.3, 0.6) = 0.6, so the bend climbs from
            // y = 0 to y = 1.2 before heading back.
            double radius = Math.Max(headWidth, (width / 2d - headWidth) / 2d);
            double bendX = waveLength + length * 0.1;
            double headLength = Math.Min(0.8, length * 0.15);

            List<Point> bend = new List<Point> { Pt(waveLength, 0d), Pt(bendX, 0d) };
            for (int step = 1; step <= 12; step++)
            {
                double angle = -Math.PI / 2d + Math.PI * step / 12d;
                bend.Add(Pt(bendX + radius * Math.Cos(angle), radius + radius * Math.Sin(angle)));
            }
            // Example length 10: waveLength 4.5, bendX 5.5, tip 4.3, headLength min(0.8, 1.5) =
            // 0.8, so the line ends at 5.1 where the head's base sits.
            bend.Add(Pt(bendX - length * 0.12 + headLength, 2d * radius));

            writer.AddPolyline(false, bend);
            writer.AddArrowHead(Pt(bendX - length * 0.12, 2d * radius), new Vector(-1d, 0d), headLength, headWidth);
        }
    }

    /// <summary>
    /// Stripe count is the rounded length, at least 1: length 5.4 gives 5 stripes with pitch 1.08
    /// and width 0.5, the first starting at 0.29; length 0.3 rounds to 0, so one stripe of width
    /// 0.15.
    /// </summary>
    private static void AddZebra(GeometryWriter writer, double length, double width)
    {
        int stripes = Math.Max(1, (int)Math.Round(length));
        double pitch = length / stripes;
        double stripeWidth = Math.Min(0.5, pitch * 0.5);

        for (int stripe = 0; stripe < stripes; stripe++)
        {
            double x = stripe * pitch + (pitch - stripeWidth) / 2d;
            writer.AddPolygon(new[] { Pt(x, width / 2d), Pt(x + stripeWidth, width / 2d), Pt(x + stripeWidth, -width / 2d), Pt(x, -width / 2d) });
        }
    }

    /// <summary>
    /// Empty when there is no data directory or the folder is missing; two file patterns are
    /// joined, sorted by path key ignoring case, then reduced to file keys.
    /// </summary>
    internal static IList<string> ListImageFiles()
    {
        string folder = GetDataDirectory() == null ? null : Path.Combine(GetDataDirectory(), RuntimeGuard.Lookup(1924345360), RuntimeGuard.Lookup(1924287272));
        if (folder == null || !Directory.Exists(folder))
        {
            return new List<string>();
        }

        return Directory.GetFiles(folder, RuntimeGuard.Lookup(1924345345))
            .Concat(Directory.GetFiles(folder, RuntimeGuard.Lookup(1924345461)))
            .OrderBy(file => ToPathKey(file), StringComparer.OrdinalIgnoreCase)
            .Select(file => ToFileKey(file))
            .ToList();
    }

    /// <summary>
    /// Null or blank input gives null. A path with the special prefix drops its first ten
    /// characters and is joined to the data directory, a rooted path is used as is, and a relative
    /// one is joined to baseDirectory. The result is null unless the file exists, and an
    /// ArgumentException from the path calls also gives null.
    /// </summary>
    internal static string ResolveImagePath(string path, string baseDirectory)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        try
        {
            string fullPath;
            if (path.StartsWith(RuntimeGuard.Lookup(1924345465), StringComparison.OrdinalIgnoreCase))
            {
                fullPath = GetDataDirectory() == null ? null : Path.Combine(GetDataDirectory(), path.Substring(10));
            }
            else if (Path.IsPathRooted(path))
            {
                fullPath = path;
            }
            else
            {
                fullPath = string.IsNullOrEmpty(baseDirectory) ? null : Path.Combine(baseDirectory, path);
            }
            return fullPath != null && File.Exists(fullPath) ? fullPath : null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Height divided by width, e.g. 200 wide by 100 high gives 0.5; the result is 0 when nothing
    /// loads or the width is zero.
    /// </summary>
    internal static double GetImageAspectRatio(string path, string baseDirectory)
    {
        BitmapSource bitmap = LoadImage(path, baseDirectory) as BitmapSource;
        return bitmap == null || bitmap.PixelWidth == 0 ? 0d : (double)bitmap.PixelHeight / bitmap.PixelWidth;
    }

    private static bool IsNonZero(int side)
    {
        return side != 0;
    }

    private static string ToPathKey(string file)
    {
        return Path.GetFileName(file);
    }

    /// <summary>
    /// The form a marking stores: the special prefix plus the path below the data directory, which
    /// ResolveImagePath turns back into the full path.
    /// </summary>
    private static string ToFileKey(string file)
    {
        return RuntimeGuard.Lookup(1924345465) + file.Substring(GetDataDirectory().TrimEnd('\\').Length + 1);
    }

    /// <summary>
    /// The folder the program is installed in (where its executable lies), found once; null when
    /// it cannot be told or does not exist.
    /// </summary>
    internal static string GetDataDirectory()
    {
        if (!dataDirectoryResolved)
        {
            string location = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            string folder = string.IsNullOrEmpty(location) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(location);
            dataDirectory = !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : null;
            dataDirectoryResolved = true;
        }
        return dataDirectory;
    }

    /// <summary>
    /// The resolved image, loaded once per full path and frozen; null when the path does not
    /// resolve or the file is not a readable image.
    /// </summary>
    private static ImageSource LoadImage(string path, string baseDirectory)
    {
        string fullPath = ResolveImagePath(path, baseDirectory);
        if (fullPath == null)
        {
            return null;
        }
        if (imageCache.TryGetValue(fullPath, out ImageSource cached))
        {
            return cached;
        }
        ImageSource image;
        try
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(fullPath, UriKind.Absolute);
            bitmap.EndInit();
            bitmap.Freeze();
            image = bitmap;
        }
        catch (Exception e) when (e is IOException || e is NotSupportedException || e is UriFormatException)
        {
            image = null;
        }
        imageCache[fullPath] = image;
        return image;
    }

    private sealed partial class GeometryWriter
    {
        /// <summary>
        /// Wraps the open stream context with the caller's lane-to-screen mapping; it is usable
        /// only inside BuildGeometry's using block.
        /// </summary>
        private readonly StreamGeometryContext context;
        private readonly Func<double, double, Point> toPoint;

        internal GeometryWriter(StreamGeometryContext context, Func<double, double, Point> toPoint)
        {
            this.context = context;
            this.toPoint = toPoint;
        }

        /// <summary>
        /// One figure through the lane-local points; a closed figure is also filled.
        /// </summary>
        internal void AddPolyline(bool closed, IEnumerable<Point> points)
        {
            List<Point> mapped = points.Select(point => toPoint(point.X, point.Y)).ToList();
            if (mapped.Count < 2)
            {
                return;
            }
            context.BeginFigure(mapped[0], closed, closed);
            context.PolyLineTo(mapped.Skip(1).ToList(), true, false);
        }

        internal void AddPolygon(IEnumerable<Point> points)
        {
            AddPolyline(true, points);
        }

        /// <summary>
        /// A filled triangle with its point at tip, its base length back along direction and
        /// reaching halfWidth to each side.
        /// </summary>
        internal void AddArrowHead(Point tip, Vector direction, double length, double halfWidth)
        {
            direction.Normalize();
            Vector normal = new Vector(-direction.Y, direction.X);
            Point basePoint = tip - direction * length;
            AddPolyline(true, new[] { tip, basePoint + normal * halfWidth, basePoint - normal * halfWidth });
        }
    }

    /// <summary>
    /// Primary is read only for arrows and Secondary only for roundabouts; a FixedWidth of zero or
    /// less means the per-kind default.
    /// </summary>
    internal sealed partial class LaneMarkingSpec
    {
        public LinkType Kind;
        public string Primary;
        public string Secondary;
        public string CustomImagePath;
        public string CustomImageName;
        public double FixedWidth;
        public double Spacing;
        public double StrokeWidth = 3.5;
    }
}
