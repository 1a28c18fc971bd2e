/*
 * Holds a four-value composite key for lane starts and the private state types of RouteBuilder3,
 * which builds vehicle routes from imported files. LaneStartKey compares and hashes its four
 * values component by component, so equal tuples land on the same dictionary or set entry.
 * RouteBuilder3 requires a network and a project file at construction. Its nested classes carry
 * values shared between build steps, such as loaded entries, lane filters and route-class data.
 * FileLoader picks the primary or secondary loader per file and gives each load a reporter from
 * ProgressTracker, which weighs files by GetFileWeight and publishes a PathDescriptor through
 * IProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Immutable once built: all four values are readonly and are set only by the constructor.
/// </summary>
internal sealed class LaneStartKey<T0, T1, T2, T3>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 linkId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 laneId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T2 startTime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T3 segStartDistance;

    [System.Diagnostics.DebuggerHidden]
    public LaneStartKey(T0 linkId, T1 laneId, T2 startTime, T3 segStartDistance)
    {
        this.linkId = linkId;
        this.laneId = laneId;
        this.startTime = startTime;
        this.segStartDistance = segStartDistance;
    }

    public T0 LinkID => linkId;

    public T1 LaneID => laneId;

    public T2 StartTime => startTime;

    public T3 SegStartDistance => segStartDistance;

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        LaneStartKey<T0, T1, T2, T3> other = obj as LaneStartKey<T0, T1, T2, T3>;
        // Reference equality short-circuits. Otherwise obj must be the same closed generic type
        // and every component must match under EqualityComparer<T>.Default, so a null or
        // differently typed obj returns false, while null components compare equal to each other.
        return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.linkId, other.linkId) && EqualityComparer<T1>.Default.Equals(this.laneId, other.laneId) && EqualityComparer<T2>.Default.Equals(this.startTime, other.startTime) && EqualityComparer<T3>.Default.Equals(this.segStartDistance, other.segStartDistance));
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Each step multiplies the running hash by a constant and adds the next component's hash,
        // so value order matters and the products wrap past the int range in an unchecked context.
        // Null components hash to 0 through the default comparer, and keys that are equal under
        // Equals always hash equal.
        return (((1188239053 + EqualityComparer<T0>.Default.GetHashCode(this.linkId)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.laneId)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.startTime)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.segStartDistance);
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        string format = "A 双拆点交集计算句柄。";
        object[] values = new object[4];
        values[0] = this.linkId?.ToString();
        values[1] = this.laneId?.ToString();
        values[2] = this.startTime?.ToString();
        values[3] = this.segStartDistance?.ToString();
        return string.Format(null, format, values);
    }
}

internal sealed partial class RouteBuilder3
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly VHelper.VISSIMNetwork network;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly VHelper.VHelperFile projectFile;

    /// <summary>
    /// Both dependencies are required; a null for either throws ArgumentNullException, so no
    /// instance is created.
    /// </summary>
    internal RouteBuilder3(VHelper.VISSIMNetwork network, VHelper.VHelperFile projectFile)
    {
        this.network = network ?? throw new ArgumentNullException(nameof(network));
        this.projectFile = projectFile ?? throw new ArgumentNullException(nameof(projectFile));
    }

    private sealed class EntryLoadContext
    {
        public List<SpreadsheetSource> entries;
        public CancellationToken cancellation;
        public RouteBuilder3 builder;
    }

    private sealed class BuildState
    {
        /// <summary>
        /// Starts empty; each name maps to a list of link ids, so several links can share one name.
        /// </summary>
        public Dictionary<string, List<long>> linksByName = new Dictionary<string, List<long>>();

        public LaneFilter laneFilter;

        public string linkName;

        public RouteClassData connectorData;

        /// <summary>
        /// lastLaneIndex and lastLinkIndex start at -1, below any list index, and step starts at 1.
        /// </summary>
        public int lastLaneIndex = -1;

        public int lastLinkIndex = -1;

        public int step = 1;

        /// <summary>
        /// hasValue is set to true while startIndex and endIndex stay 0, unlike CreateDefault,
        /// which leaves hasValue false.
        /// </summary>
        public LaneRange range = new LaneRange
        {
            hasValue = true
        };
    }

    private sealed class RouteMatchState
    {
        public VehicleInput2 vehicleRoute;

        public long endLinkId;

        public List<long> componentLinks;

        internal bool Matches(RouteChoice route)
        {
            // All four checks must hold: start link, end link, the connector sequence compared
            // element by element in order, and an ordinal comparison of the class string. The end
            // link comes from endLinkId rather than from vehicleRoute. A null componentLinks or
            // null route connectors make SequenceEqual throw.
            return route.StartLinkID == this.vehicleRoute.StartLinkID && route.EndLinkID == this.endLinkId && Enumerable.SequenceEqual<long>(route.ComponentLinkConnector, this.componentLinks) && route.VehicleClass == this.vehicleRoute.VehicleClassString;
        }
    }

    private sealed class LinkEntry
    {
        public long linkId;

        public string name;

        public ConnectorOptions options;
    }

    private sealed class LaneFilter
    {
        public string label = "9";

        public List<int> laneIndices;

        public List<int> secondaryIndices;

        public int maxLanes;

        public int limit = 99999;
    }

    private sealed class ConnectorOptions
    {
        /// <summary>
        /// The arrays and lists start empty rather than null, so readers can iterate them without
        /// null checks; maxCount defaults to 99999, the same as LaneFilter.limit.
        /// </summary>
        public string[] names = new string[0];

        public string[] values = new string[0];

        public string text = string.Empty;

        public List<int> indices = new List<int>();

        public List<int> counts = new List<int>();

        public List<long> linkIds = new List<long>();

        public int lineNumber;

        public int maxCount = 99999;
    }

    private sealed class RouteLink
    {
        public VehicleInput2 input;

        public long linkId;

        public string vehicleClass;
    }

    private sealed class LinkDefinition
    {
        public long id;

        public string name = string.Empty;

        public bool enabled = true;

        public double scale = 1.0;
    }

    private sealed class PathFilter
    {
        public RouteChoice path;

        public Func<string, bool> classFilter;
    }

    private sealed class RouteClassData
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string vehicleClass = "9";

        /// <summary>
        /// GetConnectors and GetRouteConnectors return these fields themselves, so a caller that
        /// adds to them changes this RouteClassData.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TimePeriodRoutes routes = new TimePeriodRoutes();

        /// <summary>
        /// A HashSet keeps each VehicleInput2 only once, under its own equality.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly HashSet<VehicleInput2> inputs = new HashSet<VehicleInput2>();

        public string VehicleClass
        {
            get
            {
                return this.vehicleClass;
            }
            set
            {
                this.vehicleClass = value;
            }
        }

        public TimePeriodRoutes GetConnectors()
        {
            return this.routes;
        }

        public HashSet<VehicleInput2> GetRouteConnectors()
        {
            return this.inputs;
        }
    }

    [Serializable]
    private sealed class DelegateCache
    {
        public static Func<SpreadsheetSource, bool> filterEntries;
        public static Func<SpreadsheetSource, string> entryName;
        public static Func<KeyValuePair<long, VehicleInput2>, VehicleInput2> selectRouteValue;
        public static Func<string, bool> matchesClass;
        public static Func<string, string> trimString;
        public static Func<string, bool> isNonEmpty;
        public static Func<KeyValuePair<long, VehicleInput2>, VehicleInput2> selectRouteByKey;
        public static Func<RouteClassData, IEnumerable<int>> selectLaneIds;
        public static Func<RouteClassData, string> selectClass;
        public static Func<RouteClassData, int> selectCount;
        public static Func<int, int> identityInt;
        public static Func<RouteClassData, IEnumerable<VehicleInput2>> selectConnectors;
        public static Func<RouteClassData, TimePeriodRoutes> selectConnectorSet;
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private struct LaneRange
    {
        public bool hasValue;

        public int startIndex;

        public int endIndex;

        public static LaneRange CreateDefault()
        {
            // default(LaneRange) has hasValue false and both indices 0.
            return default(LaneRange);
        }
    }

    private sealed class LinkSpan
    {
        public long startLinkId;

        public long endLinkId;
    }

    private sealed class RouteEndInfo
    {
        public VehicleInput2 route;

        public List<RouteChoice> paths;

        public VHelper.VISSIMRouteEndMarker endMarker;
    }

    private sealed class FileNameHolder
    {
        public string fileName;
    }

    private sealed partial class ProgressTracker
    {
        private readonly List<string> fileNames;

        private readonly List<int> sizes;

        private readonly int totalSize;

        private readonly string pathType;

        private readonly IProgress<PathDescriptor> progress;

        private int completed;

        private int lastIndex = -1;

        private int lastPercent = -1;

        internal ProgressTracker(List<string> fileNames, string pathType, IProgress<PathDescriptor> progress)
        {
            this.fileNames = fileNames;
            this.pathType = pathType;
            this.progress = progress;
            // Weights are computed once here with GetFileWeight, one per file and in the same
            // order as fileNames, then summed into totalSize; fileNames must not be null.
            this.sizes = fileNames.Select<string, int>(GetFileWeight).ToList();
            this.totalSize = this.sizes.Sum();
        }

        internal Action<int> CreateReporter(int index)
        {
            // Captures the file's name and weight in a ReportContext, so the returned callback
            // reports for that one file; index must be within fileNames.
            ReportContext context = new ReportContext();
            context.tracker = this;
            context.index = index;
            context.fileName = this.fileNames[context.index];
            context.size = this.sizes[context.index];
            return context.Report;
        }

        internal void ReportProgress()
        {
            // Does nothing without an IProgress. Every value comes from the last file, with an
            // empty name and zeros when there are no files. E.g. three files weighing 5, 8 and 2
            // give file index 3, file count 3, and record index and record count 2, while the
            // percent is always 100.
            int last = this.fileNames.Count - 1;
            IProgress<PathDescriptor> reporter = this.progress;
            if (reporter != null)
            {
                PathDescriptor descriptor = new PathDescriptor();
                descriptor.PathType = this.pathType;
                descriptor.FileName = ((last < 0) ? string.Empty : System.IO.Path.GetFileName(this.fileNames[last]));
                descriptor.FileIndex = this.fileNames.Count;
                descriptor.FileCount = this.fileNames.Count;
                descriptor.RecordIndex = (last < 0) ? 0 : this.sizes[last];
                descriptor.RecordCount = (last < 0) ? 0 : this.sizes[last];
                descriptor.Percent = 100;
                reporter.Report(descriptor);
            }
        }

        internal sealed partial class ReportContext
        {
            public string fileName;

            public int size;

            public ProgressTracker tracker;

            public int index;
        }
    }

    private sealed class ClassFilterContext
    {
        public long linkId;

        public string vehicleClass;

        internal bool MatchesLinkAndClass(KeyValuePair<long, VehicleInput2> entry)
        {
            // Contains is a substring test, so a class filter of "1" also matches "10"; a null
            // vehicleClass makes Contains throw ArgumentNullException.
            return entry.Value.StartLinkID == this.linkId && entry.Value.VehicleClass.Contains(this.vehicleClass);
        }
    }
}
