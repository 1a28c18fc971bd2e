/*
 * Decides whether two crossing links truly conflict, and fingerprints the geometry that decision
 * depends on. TryResolveConflict first screens by status and by the file's grade-separated
 * overrides. It then compares the elevation ranges that TryGetZRange interpolates over the given
 * distance spans. Finally it computes crossing points and asks a map source whether every point
 * conflicts. That source is loaded from the file's OSM path at most once per resolver and cached,
 * with the network's TargetInterface as fallback. ComputeConflictHash is static and turns both
 * links' geometry into a SHA-256 digest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using VHelper;

internal sealed class ConflictCrossingResolver
{

    private readonly VHelper.VISSIMNetwork network;
    private readonly VHelper.VHelperFile file;
    private readonly string baseDirectory;
    /// <summary>
    /// Receives the crossing points of each examined conflict, keyed by conflict ID. It defaults to
    /// the network's own aool dictionary, so points written here are visible through the network.
    /// </summary>
    private readonly Dictionary<long, List<Point>> crossingPoints;
    private readonly bool loadOption;
    /// <summary>
    /// Set before the first load attempt, so a missing or failing OSM file is tried only once per
    /// resolver.
    /// </summary>
    private bool osmLoaded;
    private OsmFileSource osmSource;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string lastError;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private OsmFileSource pendingSource;

    internal ConflictCrossingResolver(VISSIMNetwork network, VHelperFile file, string baseDirectory, Dictionary<long, List<Point>> crossingPoints = null, bool loadOption = true)
    {
        this.network = network;
        this.file = file ?? new VHelperFile();
        this.baseDirectory = baseDirectory;
        this.crossingPoints = crossingPoints ?? network.PolylinesById;
        this.loadOption = loadOption;
    }

    internal string GetLastError() =>
        this.lastError;

    private void SetLastError(string value) =>
        this.lastError = value;

    internal OsmFileSource GetPendingIndex() =>
        this.pendingSource;

    private void SetPendingIndex(OsmFileSource value) =>
        this.pendingSource = value;

    /// <summary>
    /// Returns true with a result string when the conflict is settled as grade-separated or
    /// confirmed by the map source. Returns false when the conflict is not applicable, cannot be
    /// decided or is not confirmed. Item1 and Item2 of ranges hold the start and end distances for
    /// the first link, Item3 and Item4 those for the second.
    /// </summary>
    internal bool TryResolveConflict(LinkSettings conflict, LinkModel first, LinkModel second, Tuple<List<double>, List<double>, List<double>, List<double>> ranges, out string result)
    {
        List<Point> engineeringType;
        bool start;
        bool ending;
        List<string> source;
        double firstMin;
        double firstMax;
        double secondMin;
        double secondMax;

        result = null;
        if (conflict.Status != "fc9528ac-d93b-4711-8f30-b399bad6895c")
        {
            return false;
        }

        List<VHelper.ConflictCrossingOverride> overrides = this.file.GradeSeparatedCrossings;
        if ((overrides != null) ? overrides.Any(u => u.ConflictAreaID == conflict.ID) : false)
        {
            result = "87ba915e-12b9-4005-8a7a-b66ab78f3053";
            return true;
        }

        start = this.TryGetZRange(first, ranges.Item1, ranges.Item2, out firstMin, out firstMax);
        ending = this.TryGetZRange(second, ranges.Item3, ranges.Item4, out secondMin, out secondMax);
        // A link with 3D points whose range cannot be computed makes the case undecidable. A link
        // with no 3D points at all goes on to the geometric check.
        if ((!start && (first.GetPoints3D().Count > 0)) || (!ending && (second.GetPoints3D().Count > 0)))
        {
            return false;
        }

        bool olsConflict = start && ending;
        if (olsConflict)
        {
            // Separation is the vertical gap between the two ranges, whichever link is higher, and
            // is negative when they overlap. First 5 to 6 and second 0 to 2 give max(5-2, 0-6) =
            // 3, above the 1.0 threshold, reported with one decimal as 3.0.
            double firstAboveSecond = firstMin - secondMax;
            double secondAboveFirst = secondMin - firstMax;
            double separation = Math.Max(firstAboveSecond, secondAboveFirst);
            if (separation > 1.0)
            {
                result = "8a6603cf-16d4-497d-bdaf-77022e6955ee" + separation.ToString("F1", CultureInfo.InvariantCulture) + "b7a7e6d3-fd4d-428b-bf93-f50e76f8bfab";
                return true;
            }
            // Reached when the gap is at most 1.0 or not a number; a comparison with NaN is false,
            // so non-finite bounds end here instead of counting as overlap.
            bool hasInvalid = new double[] { firstMin, firstMax, secondMin, secondMax }.Any(o => double.IsNaN(o) || double.IsInfinity(o));
            if (hasInvalid)
            {
                return false;
            }
        }

        engineeringType = RoadGeometry.ComputeMiteredOffsetPoints(first.GetPolyline(), second.GetPolyline(), false);
        bool noPoints = engineeringType.Count == 0;
        if (noPoints)
        {
            return false;
        }

        // Stored before any map lookup, so the points stay recorded even if the map check below
        // returns false.
        this.crossingPoints[conflict.ID] = engineeringType.ToList();
        if (!this.osmLoaded)
        {
            this.osmLoaded = true;
            bool hasOsmFile = !string.IsNullOrWhiteSpace(this.file.ConflictCrossingOsmFile);
            if (hasOsmFile)
            {
                try
                {
                    string path = this.file.ConflictCrossingOsmFile;
                    bool isRelative = !Path.IsPathRooted(path);
                    if (isRelative)
                    {
                        // A relative OSM path is resolved against the base directory; a null base
                        // directory leaves the path as given.
                        path = Path.Combine(this.baseDirectory ?? string.Empty, path);
                    }
                    this.osmSource = OsmFileSource.LoadFromFile(this.network, path, this.loadOption);
                    this.SetPendingIndex(this.osmSource);
                }
                catch (Exception exception)
                {
                    // A load failure is kept in lastError instead of propagating, and the fallback
                    // below is then used.
                    this.SetLastError(exception.Message);
                }
            }
        }

        if (this.osmSource == null)
        {
            // Once assigned, this source is kept for all later calls on this resolver.
            this.osmSource = this.network.TargetInterface;
        }
        bool noSource = this.osmSource == null;
        if (noSource)
        {
            return false;
        }
        source = new List<string>();
        foreach (Point point in engineeringType)
        {
            string value;
            // Every crossing point must be confirmed; the first point reported as not conflicting
            // rejects the whole conflict.
            bool notConflicting = !this.osmSource.AreConflicting(first, second, point, out value);
            if (notConflicting)
            {
                return false;
            }
            source.Add(value);
        }

        // Identical descriptions from different points are merged before joining.
        result = string.Join("4a52caf2-9d6c-4f1a-8a42-e302c8d65a63", source.Distinct<string>());
        return true;
    }

    /// <summary>
    /// Finds the lowest and highest elevation of a link over the given distance spans, sampling
    /// each span's ends and every vertex strictly inside it. Returns false when 3D and 2D point
    /// counts differ, the level is unknown, a sample is not finite or no span yields a sample.
    /// </summary>
    private bool TryGetZRange(LinkModel road, IList<double> starts, IList<double> ends, out double minZ, out double maxZ)
    {
        double level;
        minZ = double.PositiveInfinity;
        maxZ = double.NegativeInfinity;
        bool countMismatch = road.GetPoints3D().Count != road.GetPolyline().Count;
        if (countMismatch)
        {
            return false;
        }

        level = 0.0;
        bool hasLevel = !string.IsNullOrEmpty(road.Level);
        if (hasLevel)
        {
            MapLayerItem2 layer;
            bool unknownLevel = !this.network.Levels.TryGetValue(road.Level, out layer);
            if (unknownLevel)
            {
                return false;
            }
            // The level's zCoord is added to every sampled height.
            level = layer.zCoord;
        }

        // Cumulative distance along the polyline: vertices at (0,0), (3,4) and (3,10) give 0, 5
        // and 11.
        List<double> list = new List<double> { 0.0 };

        for (int i = 1; i < road.GetPolyline().Count; i++)
        {
            list.Add((list[i - 1] + (road.GetPolyline()[i] - road.GetPolyline()[i - 1]).Length));
        }

        for (int j = 0; j < starts.Count && j < ends.Count; j++)
        {
            double newc, olc, segmentLength, fraction;
            // Starts and ends pair up by index, and extra entries in the longer list are ignored.
            // Empty or reversed spans are skipped.
            if (!(ends[j] > starts[j]))
            {
                continue;
            }

            // Clamped to the link: a span of -2 to 20 on an 11-long link becomes 0 to 11.
            newc = Math.Max(0.0, starts[j]);
            olc = Math.Min(list.Last<double>(), ends[j]);
            if (olc < newc)
            {
                continue;
            }

            foreach (double distance in list.Where<double>(x => x > newc && x < olc).Concat<double>(new double[] { newc, olc }))
            {
                int index = 1;
                // Finds the first vertex at or beyond the distance, never past the last one, so
                // the sample lies between vertex index-1 and vertex index.
                while (index < list.Count - 1 && list[index] < distance)
                {
                    index += 1;
                }

                segmentLength = list[index] - list[index - 1];
                fraction = segmentLength > 0.0 ? (distance - list[index - 1]) / segmentLength : 0.0;
                // These two lines together give level plus linear interpolation of the segment's
                // end heights. With heights 2 and 4 at distances 0 and 10 and level 0, distance 5
                // has fraction 0.5, start 1 and end 1 + 2 = 3.
                double start = level + road.GetPoints3D()[index - 1].GetZ() * (1.0 - fraction);
                double end = start + road.GetPoints3D()[index].GetZ() * fraction;
                if (double.IsNaN(end) || double.IsInfinity(end))
                {
                    return false;
                }

                minZ = Math.Min(minZ, end);
                maxZ = Math.Max(maxZ, end);
            }
        }

        // Infinity remains only when no sample was taken.
        return !double.IsInfinity(minZ);
    }

    /// <summary>
    /// Returns null when either link is missing or has fewer than two points. Otherwise returns a
    /// Base64 SHA-256 of text listing, per link, its ID, level, lane count, level height, planar
    /// points, heights and both lane-width lists. For a SegmentProfile it also lists ticks, distances,
    /// the from and to lanes, so any change to these gives a different hash.
    /// </summary>
    internal static string ComputeConflictHash(VHelper.VISSIMNetwork network, LinkSettings settings)
    {
        MapLayerItem2 level = default(MapLayerItem2);
        StringBuilder builder = new StringBuilder();
        long[] array = new long[] { settings.Link1, settings.Link2 };
        int index = 0;
        while (index < array.Length)
        {
            long roadId = array[index];
            LinkModel road = network.GetRoad(roadId);
            bool missingGeometry = road?.GetPolyline() == null || road.GetPolyline().Count < 2;

            if (missingGeometry)
            {
                return null;
            }

            builder.Append(roadId).Append('|').Append(road.Level).Append('|').Append(road.NumofLanes).Append('|');
            // level keeps its value from the first link but is appended only when the lookup for
            // this link succeeds.
            bool hasLevel = road.Level != null && network.Levels.TryGetValue(road.Level, out level);
            if (hasLevel)
            {
                // Round-trip format with invariant culture makes the text, and so the hash, the
                // same for the same values on any locale.
                builder.Append(level.zCoord.ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (Point point in road.GetPolyline())
            {
                builder.Append('|').Append(point.X.ToString("R", CultureInfo.InvariantCulture)).Append(',').Append(point.Y.ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (Coordinate coordinate in road.GetPoints3D())
            {
                builder.Append('|').Append(coordinate.GetZ().ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (float value in road.GetLanewidths())
            {
                builder.Append('|').Append(value.ToString("R", CultureInfo.InvariantCulture));
            }

            builder.Append("-1cc59474-034b-41e0-b8eb-53e51259de4f");
            foreach (float value in road.GetLanewidthsBL())
            {
                builder.Append('|').Append(value.ToString("R", CultureInfo.InvariantCulture));
            }
            SegmentProfile profile = road as SegmentProfile;
            bool isProfile = profile != null;
            if (isProfile)
            {
                builder.Append('|').Append(profile.StartTick()).Append('|').Append(profile.EndTick()).Append('|').Append(profile.StartDistance().ToString("R", CultureInfo.InvariantCulture)).Append('|').Append(profile.EndDistance().ToString("R", CultureInfo.InvariantCulture)).Append('|').Append(string.Join("1601b855-4903-4da5-96c8-6fbee9470b2c", profile.GetFromLanes())).Append('|').Append(string.Join("1601b855-4903-4da5-96c8-6fbee9470b2c", profile.GetToLanes()));
            }
            index++;
        }

        SHA256 sha = SHA256.Create();
        string result;
        try
        {
            result = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
        }
        finally
        {
            if (sha != null)
            {
                ((IDisposable)sha).Dispose();
            }
        }
        return result;

    }
}
