/*
 * Turns points of selected conflict areas into grid cells of 0.005 units per side and writes the
 * cells as a geometry file. CollectConflictCellKeys gathers conflict ids, drops areas that fail
 * the status or link checks, and maps each stored point into the network frame and then to a cell
 * key. Cells already covered by the given packages are skipped unless a full scan is asked for.
 * SaveCellsToFileAsync dedups and orders the keys, builds the geometry with BuildCellGeometry, and
 * hands it to the writer, which by default fetches the map data for it into a temporary file. It
 * then wraps that file as a package named by a checksum of the key list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using VHelper;

internal static partial class GridCellHelper
{
    internal static string GridCellKey(Point point)
    {
        // Y gives the first index and X the second. For X = 13.4012 and Y = 52.5201, Y / 0.005 =
        // 10504.02 and X / 0.005 = 2680.24, which floor to 10504 and 2680. Floor rounds negative
        // values down, so Y = -0.001 lands in cell -1.
        return Math.Floor(point.Y / 0.005).ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924536965) + Math.Floor(point.X / 0.005).ToString(CultureInfo.InvariantCulture);
    }

    internal static string BuildCellGeometry(IEnumerable<string> cellKeys)
    {
        List<string> cells = new List<string>();
        // Duplicate keys are removed first, so each cell appears once in the output.
        foreach (string cellKey in Enumerable.Distinct<string>(cellKeys))
        {
            int[] indices;
            double south, west;
            // Each key is split on commas and must hold at least two integer parts, with the first
            // part giving south.
            indices = Enumerable.ToArray<int>(Enumerable.Select<string, int>(cellKey.Split(new char[] { ',' }), GridDelegateCache.ParseCellIndex ?? (GridDelegateCache.ParseCellIndex = new Func<string, int>(GridDelegateCache.Instance.ParseIndex))));
            south = indices[0] * 0.005;
            west = indices[1] * 0.005;
            // The cell is widened by 0.001 on every side and clamped to the valid ranges. Row
            // 10504 gives south 52.52, so the bounds run from 52.519 to 52.526. Arguments go in
            // the order south, west, north, east.
            string bounds = NetworkGeoService.FormatBoundingBox(Math.Max(-90d, south - 0.001), Math.Max(-180d, west - 0.001), Math.Min(90d, south + 0.005 + 0.001), Math.Min(180d, west + 0.005 + 0.001));
            cells.Add(RuntimeGuard.Lookup(1924322323) + bounds + RuntimeGuard.Lookup(1924322319));
        }

        bool isEmpty = cells.Count == 0;
        if (isEmpty)
        {
            // An empty key list cannot form a geometry, so it is rejected here.
            throw new ArgumentException(RuntimeGuard.Lookup(1924322422));
        }

        return RuntimeGuard.Lookup(1924322369) + string.Join(string.Empty, cells) + RuntimeGuard.Lookup(1924322726);
    }

    internal static List<string> CollectConflictCellKeys(VISSIMNetwork network, IEnumerable<CompressedPackage> packages, bool fullScan)
    {
        LinkModel firstLink;
        HashSet<string> cellKeys;
        LinkSettings area;
        LinkModel secondLink;
        string cellKey;
        // A full scan starts with no known cells. Otherwise the cell keys of every existing
        // package are loaded, and packages is enumerated only in that case.
        HashSet<string> existing = new HashSet<string>(fullScan ? Enumerable.Empty<string>() : Enumerable.SelectMany<CompressedPackage, string>(packages, GridDelegateCache.SelectLinkIds ?? (GridDelegateCache.SelectLinkIds = new Func<CompressedPackage, IEnumerable<string>>(GridDelegateCache.Instance.GetPackageCellKeys))));
        cellKeys = new HashSet<string>();
        // A full scan takes ids from grade-separated findings and from error messages that pass
        // one filter. An incremental run takes only error messages passing a different filter.
        IEnumerable<long> conflictIds = fullScan ? Enumerable.Concat<long>(Enumerable.Select<GradeSeparatedConflictFinding, long>(network.GradeSeparatedFindings, GridDelegateCache.FindingIdSelector ?? (GridDelegateCache.FindingIdSelector = new Func<GradeSeparatedConflictFinding, long>(GridDelegateCache.Instance.GetFindingConflictAreaId))), Enumerable.Select<ReviewIssue, long>(Enumerable.Where<ReviewIssue>(network.ErrorMessages, GridDelegateCache.HasLongIdFilter ?? (GridDelegateCache.HasLongIdFilter = new Func<ReviewIssue, bool>(GridDelegateCache.Instance.HasConflictAreaId))), GridDelegateCache.ErrorIdSelector ?? (GridDelegateCache.ErrorIdSelector = new Func<ReviewIssue, long>(GridDelegateCache.Instance.GetScanConflictAreaId)))) : Enumerable.Select<ReviewIssue, long>(Enumerable.Where<ReviewIssue>(network.ErrorMessages, GridDelegateCache.ReviewIssueFilter ?? (GridDelegateCache.ReviewIssueFilter = new Func<ReviewIssue, bool>(GridDelegateCache.Instance.IsIncrementalIssue))), GridDelegateCache.ReviewIssueIdSelector ?? (GridDelegateCache.ReviewIssueIdSelector = new Func<ReviewIssue, long>(GridDelegateCache.Instance.GetIncrementalConflictAreaId)));
        foreach (long conflictId in Enumerable.Distinct<long>(conflictIds))
        {
            // Ids with no conflict area, or whose area status differs from one fixed value, add no
            // cells.
            bool skip = !network.ConflictAreas.TryGetValue(conflictId, out area) || area.Status != RuntimeGuard.Lookup(1924632252);
            if (skip)
            {
                continue;
            }

            firstLink = network.GetRoad(area.Link1);
            secondLink = network.GetRoad(area.Link2);
            // An area is skipped when either of its links is missing or when the connector check
            // on the two links holds.
            bool ignore = firstLink == null || secondLink == null || ConnectorSignalIndex.ShareLinkLanes(firstLink, secondLink);
            if (ignore)
            {
                continue;
            }

            bool noPoints;
            Point framePoint;
            bool isNew;
            List<Point> points;
            noPoints = !network.PolylinesById.TryGetValue(conflictId, out points);
            if (noPoints)
            {
                continue;
            }

            foreach (Point point in points)
            {
                // The frame transform depends on the first link's flag, so both links of an area
                // map through the first link's setting.
                framePoint = network.Frame.ToAbsolutePoint(point, firstLink.IsFlagged());
                cellKey = GridCellKey(framePoint);
                // New cells go into a set, so a cell reached by several points or areas is kept
                // once.
                isNew = !existing.Contains(cellKey);
                if (isNew)
                {
                    cellKeys.Add(cellKey);
                }
            }
        }

        // Ordinal ordering makes the result the same on every run for the same cells.
        return Enumerable.ToList<string>(Enumerable.OrderBy<string, string>(cellKeys, GridDelegateCache.SortKeySelector ?? (GridDelegateCache.SortKeySelector = new Func<string, string>(GridDelegateCache.Instance.GetSortKey)), StringComparer.Ordinal));
    }

    internal static async Task<CompressedPackage> SaveCellsToFileAsync(IEnumerable<string> cellKeys, Func<string, string, Task> writeFile)
    {
        // Keys are deduped and ordered ordinally before joining, so the same key set always gives
        // the same text and checksum.
        string keyList = string.Join(RuntimeGuard.Lookup(1924536341), Enumerable.OrderBy<string, string>(Enumerable.Distinct<string>(cellKeys), GridDelegateCache.NormalizeKey ?? (GridDelegateCache.NormalizeKey = new Func<string, string>(GridDelegateCache.Instance.GetKeyAsIs)), StringComparer.Ordinal));
        // The joined text is split on ';' again to rebuild the key list for the geometry.
        string geometry = BuildCellGeometry(keyList.Split(new char[] { ';' }));
        // A new Guid in the name keeps concurrent saves from writing the same temporary file.
        string tempPath = Path.Combine(Path.GetTempPath(), RuntimeGuard.Lookup(1924322532) + Guid.NewGuid().ToString(RuntimeGuard.Lookup(1924406796)) + RuntimeGuard.Lookup(1924487081));
        try
        {
            // When writeFile is null, the cached default writer is used. Its arguments are the
            // content first and the path second. ConfigureAwait(false) lets the rest run off the
            // captured WPF context.
            await (writeFile ?? GridDelegateCache.WriteFileDelegate ?? (GridDelegateCache.WriteFileDelegate = new Func<string, string, Task>(GridDelegateCache.Instance.WriteFileAsync))).Invoke(geometry, tempPath).ConfigureAwait(continueOnCapturedContext: false);
            NetworkGeoService.CheckXmlResponse(tempPath);
            // The package is created from the file before the finally block removes it. Its name
            // carries the checksum of the UTF-8 bytes of the key list.
            return CompressedPackage.FromFile(tempPath, RuntimeGuard.Lookup(1924322524) + CompressedPackage.ComputeChecksum(Encoding.UTF8.GetBytes(keyList)), RuntimeGuard.Lookup(1924322509), keyList);
        }
        finally
        {
            // The temporary file is deleted whether the write and packaging succeed or throw.
            bool exists = File.Exists(tempPath);
            if (exists)
            {
                File.Delete(tempPath);
            }
        }
    }

    [Serializable]
    private sealed partial class GridDelegateCache
    {
        /// <summary>
        /// Each delegate is created on first use and shared by all later calls.
        /// </summary>
        public static Func<string, int> ParseCellIndex;
        public static Func<CompressedPackage, IEnumerable<string>> SelectLinkIds;
        public static Func<GradeSeparatedConflictFinding, long> FindingIdSelector;
        public static Func<ReviewIssue, bool> HasLongIdFilter;
        public static Func<ReviewIssue, long> ErrorIdSelector;
        public static Func<ReviewIssue, bool> ReviewIssueFilter;
        public static Func<ReviewIssue, long> ReviewIssueIdSelector;
        public static Func<string, string> SortKeySelector;
        public static Func<string, string> NormalizeKey;
        public static Func<string, string, Task> WriteFileDelegate;
        public static readonly GridDelegateCache Instance = new GridDelegateCache();

        public GridDelegateCache() { }

        /// <summary>
        /// One part of a cell key, written by GridCellKey with the invariant culture.
        /// </summary>
        internal int ParseIndex(string part)
        {
            return int.Parse(part, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The cell keys a package covers: SaveCellsToFileAsync stores its key list as the
        /// package's offsets.
        /// </summary>
        internal IEnumerable<string> GetPackageCellKeys(CompressedPackage package)
        {
            return package.GetOffsetEntries();
        }

        internal long GetFindingConflictAreaId(GradeSeparatedConflictFinding finding)
        {
            return finding.ConflictAreaID;
        }

        /// <summary>
        /// A full scan takes the error messages that carry a conflict-area id.
        /// </summary>
        internal bool HasConflictAreaId(ReviewIssue issue)
        {
            return issue.GetConflictAreaId().HasValue;
        }

        /// <summary>
        /// The conflict-area id of a full-scan error message (the filter before it keeps only those
        /// that have one); it is looked up in the network's conflict areas.
        /// </summary>
        internal long GetScanConflictAreaId(ReviewIssue issue)
        {
            return issue.GetConflictAreaId().Value;
        }

        /// <summary>
        /// The conflict-area id of an error message that the incremental filter keeps.
        /// </summary>
        internal long GetIncrementalConflictAreaId(ReviewIssue issue)
        {
            return issue.GetConflictAreaId().Value;
        }

        /// <summary>
        /// The keys are ordered by themselves (ordinally, by the caller's comparer).
        /// </summary>
        internal string GetSortKey(string key)
        {
            return key;
        }

        internal string GetKeyAsIs(string key)
        {
            return key;
        }

        /// <summary>
        /// The default writer: the cell query first, the path second. The query goes to the map
        /// service and its answer is saved at the path, which is then checked as map XML before
        /// it is packed.
        /// </summary>
        internal Task WriteFileAsync(string content, string path)
        {
            return NetworkGeoService.PostFormAsync(content, path, null);
        }
    }
}
