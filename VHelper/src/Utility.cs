/*
 * Keeps two lists of model file paths and a set of per-path usage counts in the current user's
 * registry hive, and merges them into display entries. It also caches whether network paths can be
 * reached, rechecking them in the background. Every change goes through ApplyChange, which runs
 * the change, prunes usage counts that neither list still backs, and raises Changed only if
 * nothing threw. The same file holds time and path formatters, a report container, a per-link lane
 * record cache that recomputes each link's TrafficState after rows load, and a holder for a matrix
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;

internal static partial class RecentFilesStore
{
    /// <summary>
    /// Raised with a null sender after each ApplyChange that completes without throwing; callers
    /// subscribe only through AddChangeListener and RemoveChangeListener.
    /// </summary>
    private static event EventHandler Changed;

    /// <summary>
    /// How old a cached network-path answer must be before IsPathReachable queues another check;
    /// younger answers are returned without touching the disk.
    /// </summary>
    private static readonly TimeSpan RecheckInterval = TimeSpan.FromSeconds(30d);

    /// <summary>
    /// Reachability cache keyed by path with case ignored, so differently capitalised forms of one
    /// path share an entry; the shown code locks this dictionary before every lookup or write.
    /// </summary>
    private static readonly Dictionary<string, CacheEntry> availability = new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

    public static void AddChangeListener(EventHandler handler)
    {
        Changed += handler;
    }

    public static void RemoveChangeListener(EventHandler handler)
    {
        Changed -= handler;
    }

    /// <summary>
    /// Recent paths come first in their stored order, followed by second-list paths that
    /// snapshot.IsNotRecent keeps; any failure is logged and gives an empty list instead of
    /// throwing.
    /// </summary>
    public static List<SourceFile> GetRecentEntries()
    {
        try
        {
            RegistrySnapshot snapshot = new RegistrySnapshot();
            snapshot.RecentPaths = ReadList(RuntimeGuard.Lookup(1924357880));
            List<string> otherPaths = ReadList(RuntimeGuard.Lookup(1924357806));
            snapshot.UsageCounts = ReadUsageCounts();
            return snapshot.RecentPaths.Select(snapshot.CreateEntry)
                .Concat(otherPaths.Where(snapshot.IsNotRecent).Select(snapshot.CreateSecondaryEntry))
                .ToList();
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924357632));
            return new List<SourceFile>();
        }
    }

    /// <summary>
    /// Blank or whitespace paths are ignored entirely: no cache entry, no list change and no
    /// Changed event.
    /// </summary>
    public static void MarkPathValid(string path)
    {
        PathAddContext context = new PathAddContext();
        context.Path = path;
        if (string.IsNullOrWhiteSpace(context.Path))
        {
            return;
        }
        lock (availability)
        {
            // Replaces any existing entry with a fresh 'exists' answer, so IsPathReachable trusts
            // it for the next 30 seconds without a background check.
            availability[context.Path] = new CacheEntry { Exists = true, CheckedAt = DateTime.UtcNow };
        }
        ApplyChange(context.AddToRecent);
    }

    public static void SetPathFlag(string path, bool flag)
    {
        NotifyContext context = new NotifyContext();
        context.Path = path;
        context.Flag = flag;
        ApplyChange(context.ApplyFlag);
    }

    public static void RemovePath(string path)
    {
        PathRemovalContext context = new PathRemovalContext();
        context.Path = path;
        ApplyChange(context.RemoveFromLists);
    }

    public static void ClearCaches()
    {
        // The clear delegate is built once and kept in ActionCache.ClearAction, so later calls
        // reuse the same instance.
        ApplyChange(ActionCache.ClearAction ?? (ActionCache.ClearAction = ActionCache.Instance.ClearAll));
    }

    /// <summary>
    /// The change runs first, then usage counts are pruned against the lists as they now stand. If
    /// either step throws, the error is logged and listeners are not told, so Changed means both
    /// steps finished.
    /// </summary>
    private static void ApplyChange(Action change)
    {
        try
        {
            change();
            PruneUsageCounts();
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924357738));
            return;
        }
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Reads value names from FormatIndex(0) upward and stops at the first missing or empty value,
    /// so a gap hides every later entry. Duplicates that differ only in case are dropped, keeping
    /// the first. A missing key gives an empty list.
    /// </summary>
    private static List<string> ReadList(string keyName)
    {
        List<string> paths = new List<string>();
        using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyName))
        {
            if (registryKey == null)
            {
                return paths;
            }
            for (int index = 0; ; index++)
            {
                string value = registryKey.GetValue(FormatIndex(index)) as string;
                if (string.IsNullOrEmpty(value))
                {
                    break;
                }
                if (!ContainsPath(paths, value))
                {
                    paths.Add(value);
                }
            }
        }
        return paths;
    }

    /// <summary>
    /// Overwrites slots 0 to Count-1, then deletes the following slots up to the first absent one,
    /// so a shorter list leaves no stale tail. Example: rewriting three stored paths with two sets
    /// slots 0 and 1 and deletes slot 2.
    /// </summary>
    private static void WriteList(string keyName, List<string> paths)
    {
        using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(keyName))
        {
            for (int index = 0; index < paths.Count; index++)
            {
                registryKey.SetValue(FormatIndex(index), paths[index]);
            }
            for (int index = paths.Count; registryKey.GetValue(FormatIndex(index)) != null; index++)
            {
                registryKey.DeleteValue(FormatIndex(index), false);
            }
        }
    }

    /// <summary>
    /// Only values stored as 64-bit integers greater than zero are kept; other value kinds and
    /// counts of zero or below are skipped.
    /// </summary>
    private static Dictionary<string, long> ReadUsageCounts()
    {
        Dictionary<string, long> counts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RuntimeGuard.Lookup(1924357684)))
        {
            if (registryKey == null)
            {
                return counts;
            }
            foreach (string name in registryKey.GetValueNames())
            {
                object value = registryKey.GetValue(name);
                if (value is long count && count > 0L)
                {
                    counts[name] = count;
                }
            }
        }
        return counts;
    }

    /// <summary>
    /// Deletes each usage-count value whose name appears in neither list, ignoring case, so counts
    /// do not outlive their paths. If the key does not exist, nothing is done.
    /// </summary>
    private static void PruneUsageCounts()
    {
        List<string> knownPaths = ReadList(RuntimeGuard.Lookup(1924357806)).Concat(ReadList(RuntimeGuard.Lookup(1924357880))).ToList();
        using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RuntimeGuard.Lookup(1924357684), true))
        {
            if (registryKey == null)
            {
                return;
            }
            foreach (string name in registryKey.GetValueNames())
            {
                if (!ContainsPath(knownPaths, name))
                {
                    registryKey.DeleteValue(name, false);
                }
            }
        }
    }

    private static bool PathEquals(string first, string second)
    {
        return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Both the duplicate check in ReadList and the membership check in PruneUsageCounts go through
    /// this method.
    /// </summary>
    private static bool ContainsPath(List<string> paths, string value)
    {
        ValueMatchContext context = new ValueMatchContext();
        context.Value = value;
        return paths.Any(context.Matches);
    }

    /// <summary>
    /// ReadList and WriteList use the same format string, so the value names they read and write
    /// match.
    /// </summary>
    private static string FormatIndex(int index)
    {
        return index.ToString(RuntimeGuard.Lookup(1924358076));
    }

    /// <summary>
    /// Checks run from newest to oldest: under a minute, under an hour as minutes, earlier today
    /// with the time, yesterday by calendar date, under seven days as days, and otherwise a
    /// formatted date. Example: a time 30 hours ago on the previous calendar day reaches the
    /// yesterday branch. DateTime.Now is used, so a local time is expected.
    /// </summary>
    public static string FormatRelativeTime(DateTime? time)
    {
        if (!time.HasValue)
        {
            return string.Empty;
        }
        DateTime now = DateTime.Now;
        TimeSpan age = now - time.Value;
        if (age.TotalMinutes < 1d)
        {
            return RuntimeGuard.Lookup(1924358055);
        }
        if (age.TotalMinutes < 60d)
        {
            // The cast truncates rather than rounds, so 59.9 minutes shows as 59.
            return ((int)age.TotalMinutes).ToString() + RuntimeGuard.Lookup(1924358036);
        }
        if (time.Value.Date == now.Date)
        {
            return RuntimeGuard.Lookup(1924358021) + time.Value.ToString(RuntimeGuard.Lookup(1924613605), CultureInfo.CurrentUICulture);
        }
        if (time.Value.Date == now.Date.AddDays(-1d))
        {
            return RuntimeGuard.Lookup(1924358024);
        }
        if (age.TotalDays < 7d)
        {
            // Example: 3.8 days ago shows as 3, since the cast truncates.
            return ((int)age.TotalDays).ToString() + RuntimeGuard.Lookup(1924358136);
        }
        return time.Value.ToString(RuntimeGuard.Lookup(1924280426), CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Keeps the last maxLength-2 characters, then cuts forward to the first directory separator in
    /// that tail, so the result starts at a folder boundary after a fixed prefix. Example: a
    /// 50-character path with maxLength 20 keeps 18 characters; with a separator at offset 5, 13 of
    /// them remain. A null path returns empty.
    /// </summary>
    public static string ShortenPath(string path, int maxLength)
    {
        if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
        {
            return path ?? string.Empty;
        }
        string tail = path.Substring(path.Length - maxLength + 2);
        int separatorIndex = tail.IndexOf(Path.DirectorySeparatorChar);
        return RuntimeGuard.Lookup(1924530588) + (separatorIndex >= 0 ? tail.Substring(separatorIndex) : tail);
    }

    public static bool IsEntryAvailable(SourceFile entry)
    {
        return IsPathReachable(entry.Path);
    }

    /// <summary>
    /// Local paths are checked directly with File.Exists. Network paths never block: the cached
    /// answer is returned at once, and if it is older than RecheckInterval and no check is pending,
    /// a background refresh is queued. A path seen for the first time is reported as existing, and
    /// its CheckedAt of MinValue makes the refresh start immediately.
    /// </summary>
    internal static bool IsPathReachable(string path)
    {
        PathCheckContext context = new PathCheckContext();
        context.Path = path;
        if (!IsNetworkPath(context.Path))
        {
            return File.Exists(context.Path);
        }
        lock (availability)
        {
            if (!availability.TryGetValue(context.Path, out context.Entry))
            {
                context.Entry = new CacheEntry { Exists = true, CheckedAt = DateTime.MinValue };
                availability.Add(context.Path, context.Entry);
            }
            if (context.Entry.CheckQueued || DateTime.UtcNow - context.Entry.CheckedAt < RecheckInterval)
            {
                return context.Entry.Exists;
            }
            // Set inside the lock so concurrent callers see that a check is pending and do not
            // queue a second one.
            context.Entry.CheckQueued = true;
        }
        Task.Run(new Action(context.RefreshAvailability));
        return context.Entry.Exists;
    }

    /// <summary>
    /// A path with the fixed prefix counts as network without any disk query. Otherwise only
    /// drive-letter roots are inspected. Network and unknown drive types count as network, and so
    /// does any failure to query the drive, which sends such paths through the cached background
    /// check.
    /// </summary>
    internal static bool IsNetworkPath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        if (path.StartsWith(RuntimeGuard.Lookup(1924477671), StringComparison.Ordinal))
        {
            return true;
        }
        try
        {
            string root = Path.GetPathRoot(path);
            // Roots without a letter followed by a colon, such as relative paths, are treated as
            // local.
            if (string.IsNullOrEmpty(root) || root.Length < 2 || root[1] != ':')
            {
                return false;
            }
            DriveType driveType = new DriveInfo(root).DriveType;
            return driveType == DriveType.Network || driveType == DriveType.Unknown;
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// The last-opened time kept for a path, stored as local ticks; a path without one has none.
    /// </summary>
    private static DateTime? GetLastOpened(Dictionary<string, long> usageCounts, string path)
    {
        return usageCounts.TryGetValue(path, out long ticks) ? new DateTime(ticks) : null;
    }

    private sealed partial class PathRemovalContext
    {
        public string Path;

        public Predicate<string> MatchPredicate;

        public Predicate<string> SecondaryMatch;

        /// <summary>
        /// Takes the path out of both lists; its usage count goes with the pruning that follows.
        /// </summary>
        internal void RemoveFromLists()
        {
            MatchPredicate = item => PathEquals(item, Path);
            SecondaryMatch = item => PathEquals(item, Path);
            List<string> pinned = ReadList(RuntimeGuard.Lookup(1924357880));
            pinned.RemoveAll(MatchPredicate);
            WriteList(RuntimeGuard.Lookup(1924357880), pinned);
            List<string> recent = ReadList(RuntimeGuard.Lookup(1924357806));
            recent.RemoveAll(SecondaryMatch);
            WriteList(RuntimeGuard.Lookup(1924357806), recent);
        }
    }

    private sealed partial class ValueMatchContext
    {
        public string Value;

        internal bool Matches(string item)
        {
            return PathEquals(item, Value);
        }
    }

    private sealed partial class PathCheckContext
    {
        public string Path;

        public CacheEntry Entry;

        /// <summary>
        /// Runs in the background: asks the disk, stores the answer with its time and clears the
        /// pending mark, and tells listeners when the answer changed.
        /// </summary>
        internal void RefreshAvailability()
        {
            bool exists;
            try
            {
                exists = File.Exists(Path);
            }
            catch (Exception)
            {
                exists = false;
            }
            bool changed;
            lock (availability)
            {
                changed = Entry.Exists != exists;
                Entry.Exists = exists;
                Entry.CheckedAt = DateTime.UtcNow;
                Entry.CheckQueued = false;
            }
            if (changed)
            {
                Changed?.Invoke(null, EventArgs.Empty);
            }
        }
    }

    private sealed partial class PathAddContext
    {
        public string Path;

        public Predicate<string> Filter;

        /// <summary>
        /// Moves the path to the front of the recent list and records now as its last-opened time.
        /// </summary>
        internal void AddToRecent()
        {
            Filter = item => PathEquals(item, Path);
            List<string> recent = ReadList(RuntimeGuard.Lookup(1924357806));
            recent.RemoveAll(Filter);
            recent.Insert(0, Path);
            WriteList(RuntimeGuard.Lookup(1924357806), recent);
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RuntimeGuard.Lookup(1924357684)))
            {
                registryKey.SetValue(Path, DateTime.Now.Ticks, RegistryValueKind.QWord);
            }
        }
    }

    private sealed partial class ActionCache
    {
        public static Action ClearAction;

        public static readonly ActionCache Instance = new ActionCache();

        /// <summary>
        /// Empties the recent list; pinned paths stay.
        /// </summary>
        internal void ClearAll()
        {
            WriteList(RuntimeGuard.Lookup(1924357806), new List<string>());
        }
    }

    /// <summary>
    /// Exists is the last known answer, CheckedAt is the UTC time it was recorded, and CheckQueued
    /// shows whether a background refresh is pending.
    /// </summary>
    private sealed class CacheEntry
    {
        public bool Exists;

        public DateTime CheckedAt;

        public bool CheckQueued;
    }

    private sealed partial class RegistrySnapshot
    {
        public Dictionary<string, long> UsageCounts;

        public List<string> RecentPaths;

        /// <summary>
        /// Entries of the first list are the pinned ones.
        /// </summary>
        internal SourceFile CreateEntry(string path)
        {
            return new SourceFile(path, true, GetLastOpened(UsageCounts, path));
        }

        internal bool IsNotRecent(string path)
        {
            return !ContainsPath(RecentPaths, path);
        }

        internal SourceFile CreateSecondaryEntry(string path)
        {
            return new SourceFile(path, false, GetLastOpened(UsageCounts, path));
        }
    }

    private sealed partial class NotifyContext
    {
        public string Path;

        public bool Flag;

        public Predicate<string> Matcher;

        /// <summary>
        /// Pins the path (adds it to the end of the pinned list once) or unpins it.
        /// </summary>
        internal void ApplyFlag()
        {
            Matcher = item => PathEquals(item, Path);
            List<string> pinned = ReadList(RuntimeGuard.Lookup(1924357880));
            pinned.RemoveAll(Matcher);
            if (Flag)
            {
                pinned.Add(Path);
            }
            WriteList(RuntimeGuard.Lookup(1924357880), pinned);
        }
    }
}
/// <summary>
/// Holds a title, footer, sections and vehicle items; IsEnabledAndEmpty is true only when the
/// document is enabled and has no items.
/// </summary>
public sealed class ReportDocument
{
    private string title;

    private bool isEnabled;

    private string footer;

    private readonly List<Playlist> sections = [];

    /// <summary>
    /// Replaceable through the Items setter; HasItems and IsEnabledAndEmpty both read its Count.
    /// </summary>
    private List<VehicleRecord> items = [];

    public string GetTitle() => title;

    public void SetTitle(string value)
    {
        title = value;
    }

    public List<Playlist> Sections => sections;

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
        }
    }

    public List<VehicleRecord> Items
    {
        get
        {
            return items;
        }
        set
        {
            items = value;
        }
    }

    public bool HasItems => Items.Count > 0;

    public bool IsEnabledAndEmpty
    {
        get
        {
            if (IsEnabled)
            {
                return Items.Count == 0;
            }
            return false;
        }
    }

    public string GetFooter() => footer;

    public void SetFooter(string value)
    {
        footer = value;
    }
}
public sealed partial class LaneRecordCache : FilteredRowList<LaneSampleRecord>
{
    /// <summary>
    /// Non-null only while LoadConnectors runs, and cleared in finally even if loading throws;
    /// OnRowsLoaded passes it to ComputeConnector.
    /// </summary>
    private IAnalysisCommand currentCommand;

    /// <summary>
    /// For each link, lane records keyed by BuildKey(start time, lane, segment start), so a later
    /// record with the same three values replaces the earlier one.
    /// </summary>
    private Dictionary<long, Dictionary<string, LaneSampleRecord>> lanesByLink = [];

    /// <summary>
    /// The last computed TrafficState for each link id; links never computed read as Undefined
    /// through GetSegmentResult.
    /// </summary>
    private readonly Dictionary<long, TrafficState> segmentResults = [];

    private int version;

    /// <summary>
    /// A shared empty result for unknown links, so GetLanes never returns null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, LaneSampleRecord> EmptyLanes = new Dictionary<string, LaneSampleRecord>();

    internal LaneRecordCache(NetworkData networkData)
        : base(networkData, KeySelectorCache.keySelector ?? (KeySelectorCache.keySelector = KeySelectorCache.Instance.GetKey), new Func<IEnumerable<LaneSampleRecord>, List<LaneSampleRecord>>(LinkEvalIterators.SaveNetwork))
    {
    }

    public int GetVersion()
    {
        return version;
    }

    private void SetVersion(int value)
    {
        version = value;
    }

    internal static string BuildKey(int startTime, int laneId, int segmentStart)
    {
        return string.Format(RuntimeGuard.Lookup(1924482289), startTime, laneId, segmentStart);
    }

    /// <summary>
    /// The version is set before loading so that OnRowsLoaded computes results and builds lane
    /// shapes with it.
    /// </summary>
    internal void LoadConnectors(IEnumerable<LaneSampleRecord> records, int newVersion, IAnalysisCommand command)
    {
        SetVersion(newVersion);
        currentCommand = command;
        try
        {
            LoadRows(records);
        }
        finally
        {
            currentCommand = null;
        }
    }

    public IReadOnlyDictionary<string, LaneSampleRecord> GetLanes(long linkId)
    {
        if (!lanesByLink.TryGetValue(linkId, out var value))
        {
            return EmptyLanes;
        }
        return value;
    }

    public TrafficState GetSegmentResult(long linkId)
    {
        if (!segmentResults.TryGetValue(linkId, out var value))
        {
            return TrafficState.Undefined;
        }
        return value;
    }

    /// <summary>
    /// Recomputes every link from the lanes already cached. When the owner owns the network, each
    /// link's geometry is cleared before its lane shapes are rebuilt for newVersion.
    /// </summary>
    public void UpdateAll(int newVersion, IAnalysisCommand command)
    {
        SetVersion(newVersion);
        foreach (LinkModel link in GetNetwork().LinkConnectorsDict.Values)
        {
            ComputeConnector(link, newVersion, command);
            if (GetOwner().OwnsNetwork())
            {
                link.ClearGeometry();
                link.BuildLaneShapes(newVersion);
                link.ResetStartEndMaps();
            }
        }
    }

    /// <summary>
    /// A failed evaluation is logged through the service resolved for the command and leaves the
    /// link's previous result unchanged, so one bad link does not stop the loop over all links.
    /// </summary>
    internal void ComputeConnector(LinkModel link, int currentVersion, IAnalysisCommand command)
    {
        try
        {
            segmentResults[link.ID] = link.ComputeLinkEval(GetLanes(link.ID).Values, currentVersion);
        }
        catch (Exception ex)
        {
            ServiceLocator.ResolveOrDefault(command).LogError(RuntimeGuard.Lookup(1924482275), ex);
        }
    }

    internal void SetSegmentResult(long linkId, TrafficState state)
    {
        segmentResults[linkId] = state;
    }

    internal void AddLane(LaneSampleRecord record)
    {
        if (!lanesByLink.TryGetValue(record.LinkID, out var value))
        {
            lanesByLink.Add(record.LinkID, value = new Dictionary<string, LaneSampleRecord>());
        }
        value[BuildKey(record.StartTime, record.LaneID, record.SegStartDistance)] = record;
    }

    internal void RemoveLane(long linkId, string key)
    {
        if (lanesByLink.TryGetValue(linkId, out var value))
        {
            value.Remove(key);
        }
    }

    /// <summary>
    /// Records for links missing from the network are reported and skipped. The rest are merged
    /// into lanesByLink before any link is recomputed, so each link sees all its lanes. Then every
    /// link is recomputed with the current version, including links that got no new rows.
    /// </summary>
    protected override void OnRowsLoaded(List<LaneSampleRecord> rows)
    {
        foreach (LaneSampleRecord record in rows)
        {
            if (!GetNetwork().LinkConnectorsDict.ContainsKey(record.LinkID))
            {
                GetOwner().ReportIssue(RuntimeGuard.Lookup(1924482104), string.Format(RuntimeGuard.Lookup(1924482078), record.LinkID));
                continue;
            }
            if (!lanesByLink.TryGetValue(record.LinkID, out var value))
            {
                lanesByLink.Add(record.LinkID, value = new Dictionary<string, LaneSampleRecord>());
            }
            value[BuildKey(record.StartTime, record.LaneID, record.SegStartDistance)] = record;
        }
        foreach (LinkModel link in GetNetwork().LinkConnectorsDict.Values)
        {
            ComputeConnector(link, GetVersion(), currentCommand);
            if (GetOwner().OwnsNetwork())
            {
                // Unlike UpdateAll, this path does not clear geometry before building lane shapes.
                link.BuildLaneShapes(GetVersion());
                link.ResetStartEndMaps();
            }
        }
    }

    /// <summary>
    /// Drops all lanes and results, so GetLanes returns the empty map and GetSegmentResult returns
    /// Undefined until rows load again.
    /// </summary>
    protected override void OnRowsReset()
    {
        lanesByLink = new Dictionary<long, Dictionary<string, LaneSampleRecord>>();
        segmentResults.Clear();
        if (!GetOwner().OwnsNetwork())
        {
            return;
        }
        foreach (LinkModel link in GetNetwork().LinkConnectorsDict.Values)
        {
            link.ClearGeometry();
        }
    }

    private sealed partial class KeySelectorCache
    {
        public static Func<LaneSampleRecord, string> keySelector;

        public static readonly KeySelectorCache Instance = new KeySelectorCache();

        /// <summary>
        /// A lane sample is known by its run, link, start time, lane and segment start.
        /// </summary>
        internal string GetKey(LaneSampleRecord record)
        {
            return record.SimRun + "#" + record.LinkID.ToString(CultureInfo.InvariantCulture) + "#" + BuildKey(record.StartTime, record.LaneID, record.SegStartDistance);
        }
    }
}
/// <summary>
/// Pairs a value matrix with the network elements it relates to; both are stored and returned by
/// reference.
/// </summary>
internal sealed class MatrixResult
{
    private readonly double[,] matrix;

    private readonly List<NetworkElement> items;

    internal MatrixResult(double[,] matrix, List<NetworkElement> items)
    {
        this.matrix = matrix;
        this.items = items;
    }

    internal double[,] GetMatrix()
    {
        return matrix;
    }

    internal List<NetworkElement> GetItems()
    {
        return items;
    }
}
