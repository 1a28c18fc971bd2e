/*
 * Provides shared data holders for a traffic study: sortable link positions, study records with
 * UTC-to-local conversion, a workflow context, path segments, 3D coordinates, grid columns and
 * margins. The main logic is in CorridorLinkResolver, which walks demand zones, drops skipped,
 * below-threshold or excluded ones, and resolves each remaining zone to a network link. It then
 * sums the zones' forward and backward volumes into one record per link and returns them sorted by
 * link id. A WPF converter turns cell values into status badges, and a map adapter hands tile
 * loading to a caching tile source. ItemCollection2 totals half-weighted gaps between two
 * percentages.
 */
using System;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Immutable key built from a number plus either an optional start or an open-ended flag; equality,
/// hashing and ordering all use the same three fields, so it can serve as a dictionary key and as a
/// sort key.
/// </summary>
public readonly struct Position2 : System.IEquatable<Position2>, System.IComparable<Position2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly long number;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly int? start;
    /// <summary>
    /// Only the OpenEnded factory sets this to true, so a value with a Start is never open-ended.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly bool openEnded;

    private Position2(long number, int? start, bool openEnded)
    {
        this.number = number;
        this.start = start;
        this.openEnded = openEnded;
    }

    /// <summary>
    /// Builds a value with a start; open-ended is always false on this path.
    /// </summary>
    public Position2(long number, int start) : this(number, new int?(start), false) { }

    /// <summary>
    /// OpenEnded and Closed differ only in the flag; both leave Start null, and default(Position2)
    /// equals Closed(0).
    /// </summary>
    public static Position2 OpenEnded(long number) => new Position2(number, default(int?), true);

    public static Position2 Closed(long number) => new Position2(number, default(int?), false);

    public long Number => number;

    public int? Start => start;

    public bool IsOpenEnded()
    {
        return openEnded;
    }

    public override string ToString()
    {
        var text = Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Start takes priority over the flag in the text form: (5, 3) gives "5/3", OpenEnded(5)
        // gives "5_" and Closed(5) gives "5", all formatted with invariant digits.
        return Start.HasValue ? text + "/" + Start.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : (this.IsOpenEnded() ? text + "_" : text);
    }

    public bool Equals(Position2 other)
    {
        return Number == other.Number && Start == other.Start && this.IsOpenEnded() == other.IsOpenEnded();
    }

    public override bool Equals(object obj)
    {
        var result = obj is Position2 other ? Equals(other) : false;
        return result;
    }

    public override int GetHashCode()
    {
        // A missing Start hashes as -1, so Closed(n) and a value with start -1 share a hash but
        // still differ under Equals. The multiplications by 397 can overflow int, which wraps in
        // the default unchecked context.
        return (((Number.GetHashCode() * 397) ^ Start.GetValueOrDefault(-1)) * 397) ^ (this.IsOpenEnded() ? 1 : 0);
    }

    /// <summary>
    /// Orders first by Number, then puts values without a Start ahead of those with one, then by
    /// Start, then closed before open-ended. Example: Closed(5) &lt; OpenEnded(5) &lt; (5, 0) &lt;
    /// (5, 3) &lt; Closed(6).
    /// </summary>
    public int CompareTo(Position2 other)
    {
        var numberOrder = Number.CompareTo(other.Number);
        int result;
        if (numberOrder != 0) result = numberOrder;
        else if (Start.HasValue != other.Start.HasValue) result = Start.HasValue ? 1 : -1;
        else
        {
            // Reached only when both Starts are set or both are null. With both null,
            // Nullable.Compare returns 0 and the flag decides, since false sorts before true.
            var startOrder = System.Nullable.Compare(Start, other.Start);
            result = startOrder != 0 ? startOrder : this.IsOpenEnded().CompareTo(other.IsOpenEnded());
        }
        return result;
    }

    public static bool operator ==(Position2 left, Position2 right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(Position2 left, Position2 right)
    {
        return !left.Equals(right);
    }
}

/// <summary>
/// Mutable record for one study. Its lists are readonly fields handed out by reference through the
/// getters, so callers fill them in place and can never swap them for a new list.
/// </summary>
public sealed class ServiceRecord
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string filePath;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string id;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RoutingEnums.StudyType kind;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.DateTime created;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? utcOffsetMinutes;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? run;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double? scale;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private LinkMetrics2 delay;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? lane;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.DateTime? start;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.DateTime? end;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string summary = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string detail = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string notes = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<TrackPoint> steps = new System.Collections.Generic.List<TrackPoint>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<ChartMarker> segments = new System.Collections.Generic.List<ChartMarker>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string direction = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Starts at 25.0 until SetDefaultSpeed replaces it.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double defaultSpeed = 25.0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<CountSnapshot> lanes = new System.Collections.Generic.List<CountSnapshot>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<TimedState> events = new System.Collections.Generic.List<TimedState>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string code = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string reference = string.Empty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Collections.Generic.List<KeyEntry> sections = new System.Collections.Generic.List<KeyEntry>();

    public ServiceRecord() { }

    public string FilePath
    {
        get => filePath;
        set => filePath = value;
    }

    public string Id
    {
        get => id;
        set => id = value;
    }

    public RoutingEnums.StudyType Kind
    {
        get => kind;
        set => kind = value;
    }

    public string GetSummary() => summary;

    public void SetSummary(string value) => summary = value;

    public string GetDetail() => detail;

    public void SetDetail(string value) => detail = value;

    public string Notes
    {
        get => notes;
        set => notes = value;
    }

    public System.DateTime GetCreated() => created;

    public void SetCreated(System.DateTime value) => created = value;

    public int? GetUtcOffsetMinutes() => utcOffsetMinutes;

    public void SetUtcOffsetMinutes(int? value) => utcOffsetMinutes = value;

    public System.Collections.Generic.List<TrackPoint> GetSteps() => steps;

    public System.Collections.Generic.List<ChartMarker> GetSegments() => segments;

    public string Direction
    {
        get => direction;
        set => direction = value;
    }

    public int? Run
    {
        get => run;
        set => run = value;
    }

    public double? GetScale() => scale;

    public void SetScale(double? value) => scale = value;

    public System.Collections.Generic.List<string> GetTags() => tags;

    public double GetDefaultSpeed() => defaultSpeed;

    public void SetDefaultSpeed(double value) => defaultSpeed = value;

    public System.Collections.Generic.List<CountSnapshot> GetLanes() => lanes;

    public LinkMetrics2 Delay
    {
        get => delay;
        set => delay = value;
    }

    public System.Collections.Generic.List<int> GetIds() => ids;

    public int? GetLane() => lane;

    public void SetLane(int? value) => lane = value;

    public System.Collections.Generic.List<TimedState> GetEvents() => events;

    public System.DateTime? GetStart() => start;

    public void SetStart(System.DateTime? value) => start = value;

    public System.DateTime? GetEnd() => end;

    public void SetEnd(System.DateTime? value) => end = value;

    public string GetCode() => code;

    public void SetCode(string value) => code = value;

    public string GetReference() => reference;

    public void SetReference(string value) => reference = value;

    public System.Collections.Generic.List<KeyEntry> GetSections() => sections;

    public string KindName() => StudyJsonLoader.KindName(Kind);

    /// <summary>
    /// An empty or null summary yields only the kind name. Otherwise the result is "summary-kind",
    /// for example "AM" with kind name "Queue" gives "AM-Queue".
    /// </summary>
    public string Title => string.IsNullOrEmpty(GetSummary()) ? KindName() : GetSummary() + "-" + KindName();

    /// <summary>
    /// Treats the input as UTC whatever its Kind, then shifts it by the stored offset if one is
    /// set, else by the machine's time zone. The result is marked Unspecified.
    /// </summary>
    public System.DateTime ToLocalTime(System.DateTime value)
    {
        // SpecifyKind changes only the Kind tag and not the ticks. This stops ToLocalTime below
        // from reading a Local-kind value as already local and skipping the shift.
        value = System.DateTime.SpecifyKind(value, System.DateTimeKind.Utc);
        // With an offset of -300 minutes, 12:00 UTC becomes 07:00. Without an offset, the same
        // input follows the host time zone's rules, including daylight saving.
        return GetUtcOffsetMinutes().HasValue ? System.DateTime.SpecifyKind(value.AddMinutes(GetUtcOffsetMinutes().Value), System.DateTimeKind.Unspecified) : System.DateTime.SpecifyKind(value.ToLocalTime(), System.DateTimeKind.Unspecified);
    }
}

/// <summary>
/// Event payload pairing a source item with optional notification context.
/// </summary>
internal sealed class ItemEventArgs : System.EventArgs
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly SourceItem source;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NotificationArgs context;

    /// <summary>
    /// context may be omitted and then stays null, so handlers must check GetContext before use.
    /// </summary>
    internal ItemEventArgs(SourceItem source, NotificationArgs context = null)
    {
        this.source = source;
        this.context = context;
    }

    internal SourceItem GetSource() => source;

    internal NotificationArgs GetContext() => context;
}

/// <summary>
/// Mutable bag of inputs and flags passed along one analysis run. Nothing here checks that setters
/// are called before getters, so unset references read as null.
/// </summary>
internal sealed class AnalysisContext2
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VISSIMNetwork network;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelperFile file;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private FreewayCorridorDefinition corridor;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.IList<int> zoneIds;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.IList<MeasurementSegment> links;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private InrixHeatmapState parameters;

    /// <summary>
    /// Null means no iteration limit was supplied.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? maxIterations;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private QueueModel reporter;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private SignalSettings origin;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private SignalSettings destination;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private CalibrationResult selection;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Func<int, string> formatter;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isComplete;

    /// <summary>
    /// Left unset, this is default(CancellationToken), which equals CancellationToken.None and
    /// never signals cancellation.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Threading.CancellationToken cancelToken;

    /// <summary>
    /// isEnabled and isActive start true while isComplete starts false, so a fresh context counts
    /// as enabled, active and unfinished.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isEnabled = true;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isActive = true;

    public AnalysisContext2() { }

    internal VISSIMNetwork GetNetwork() => network;

    internal void SetNetwork(VISSIMNetwork value) => network = value;

    internal VHelperFile GetFile() => file;

    internal void SetFile(VHelperFile value) => file = value;

    internal FreewayCorridorDefinition GetCorridor() => corridor;

    internal void SetCorridor(FreewayCorridorDefinition value) => corridor = value;

    internal System.Collections.Generic.IList<int> GetZoneIds() => zoneIds;

    internal void SetLinks(System.Collections.Generic.IList<int> value) => zoneIds = value;

    internal System.Collections.Generic.IList<MeasurementSegment> GetLinks() => links;

    internal void SetLinks(System.Collections.Generic.IList<MeasurementSegment> value) => links = value;

    internal InrixHeatmapState GetParameters() => parameters;

    internal void SetParameters(InrixHeatmapState value) => parameters = value;

    internal int? GetMaxIterations() => maxIterations;

    internal void SetMaxIterations(int? value) => maxIterations = value;

    internal QueueModel GetReporter() => reporter;

    internal void SetReporter(QueueModel value) => reporter = value;

    internal SignalSettings GetOrigin() => origin;

    internal void SetOrigin(SignalSettings value) => origin = value;

    internal SignalSettings GetDestination() => destination;

    internal void SetDestination(SignalSettings value) => destination = value;

    internal CalibrationResult GetSelection() => selection;

    internal void SetSelection(CalibrationResult value) => selection = value;

    internal System.Func<int, string> GetFormatter() => formatter;

    internal void SetFormatter(System.Func<int, string> value) => formatter = value;

    internal bool GetIsEnabled() => isEnabled;

    internal void SetIsEnabled(bool value) => isEnabled = value;

    internal bool GetIsActive() => isActive;

    internal void SetIsActive(bool value) => isActive = value;

    internal bool GetIsComplete() => isComplete;

    internal void SetIsComplete(bool value) => isComplete = value;

    internal System.Threading.CancellationToken GetCancelToken() => cancelToken;

    internal void SetCancelToken(System.Threading.CancellationToken value) => cancelToken = value;
}

/// <summary>
/// Immutable record of a start distance, duration and speed; nothing checks the values' ranges.
/// </summary>
public sealed class PathSegment
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly double startDistance;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly double duration;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly double speed;

    public PathSegment(double startDistance, double duration, double speed)
    {
        this.startDistance = startDistance;
        this.duration = duration;
        this.speed = speed;
    }

    public double StartDistance => startDistance;

    public double GetDuration() => duration;

    public double Speed => speed;
}

/// <summary>
/// Mutable value type holding a position, heading, unit labels and an arbitrary key. As a struct it
/// is copied on assignment, so setters called on a copy do not change the original.
/// </summary>
public struct Coordinate
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double x;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double y;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double z;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double heading;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string yUnit;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string zUnit;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private object key;

    public Coordinate(double x, double y, double z)
    {
        // Before C# 11, a struct constructor had to assign every field before calling instance
        // members such as SetY. Zeroing the whole value first meets that rule and leaves heading
        // at 0 and Key null.
        this = default;
        X = x;
        SetY(y);
        SetZ(z);
        // The constructor sets the units to empty strings, but default(Coordinate) leaves them
        // null, so readers should handle both.
        SetYUnit("");
        SetZUnit("");
    }

    public double X
    {
        get => x;
        set => x = value;
    }

    public double GetY() => y;

    public void SetY(double value) => y = value;

    public double GetZ() => z;

    public void SetZ(double value) => z = value;

    public double GetHeading() => heading;

    public void SetHeading(double value) => heading = value;

    public string GetYUnit() => yUnit;

    public void SetYUnit(string value) => yUnit = value;

    public string GetZUnit() => zUnit;

    public void SetZUnit(string value) => zUnit = value;

    public object Key
    {
        get => key;
        set => key = value;
    }

    public System.Windows.Media.Media3D.Point3D ToPoint3D()
    {
        return new System.Windows.Media.Media3D.Point3D(X, GetY(), GetZ());
    }

    /// <summary>
    /// Drops Z and keeps only the X/Y plane.
    /// </summary>
    public System.Windows.Point ToPoint()
    {
        return new System.Windows.Point(X, GetY());
    }
}

/// <summary>
/// Grid whose columns show four timing and distance properties of each RBCTransitGlobal row.
/// </summary>
public sealed class RbcTransitGlobalGrid : GridBase<RBCTransitGlobal>
{
    public RbcTransitGlobalGrid(string name) : base(name) { }

    protected override void PopulateCellValueProviderMap()
    {
        // Each call pairs a header text, with its unit in brackets, with a lambda that reads the
        // matching row property.
        AddCellValueProvider("Minimum Green (s)", row => row.MinimumGreen);
        AddCellValueProvider("Maximum Green (s)", row => row.MaximumGreen);
        AddCellValueProvider("Yellow/Red (s)", row => row.YellowRed);
        AddCellValueProvider("Demand distance (Check-In) (ft)", row => row.DemandDistanceCheckIn);
    }
}

/// <summary>
/// Four integer margins that can be read publicly but set only within the same assembly.
/// </summary>
public sealed class Margins : ResettableBase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int left;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int top;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int right;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int bottom;

    /// <summary>
    /// Assigns zero through the setters, matching the int defaults.
    /// </summary>
    public Margins()
    {
        SetLeft(0);
        SetTop(0);
        SetRight(0);
        SetBottom(0);
    }

    public int GetLeft() => left;

    internal void SetLeft(int value) => left = value;

    public int GetTop() => top;

    internal void SetTop(int value) => top = value;

    public int GetRight() => right;

    internal void SetRight(int value) => right = value;

    public int GetBottom() => bottom;

    internal void SetBottom(int value) => bottom = value;
}

/// <summary>
/// Resolves demand zones to network links and sums their volumes per link for the volume-weighted
/// queue delay workflow.
/// </summary>
internal static class CorridorLinkResolver
{
    internal static bool TryBuildLinkVolumes(VISSIMNetwork network, FreewayCorridorDefinition corridor, 
        System.Collections.Generic.IEnumerable<NetworkElement> zones, 
        System.Collections.Generic.IDictionary<int, double> forwardVolumes, 
        System.Collections.Generic.IDictionary<int, double> backwardVolumes, 
        System.Collections.Generic.ISet<int> profiledLinkIds, double minimumVolume, 
        out System.Collections.Generic.List<LinkRecord3> records, out string error)
    {
        // Convenience form with no profiled names, no exclusions and no empty result allowed. With
        // profiledNames null, the freeway branch of IsSkippedZone never skips a zone.
        return TryBuildLinkVolumesCore(network, corridor, zones, forwardVolumes, backwardVolumes, profiledLinkIds, null, false, minimumVolume, out records, out error, null);
    }

    /// <summary>
    /// Returns false with a message on the first bad zone, otherwise true with one record per link.
    /// Zones that are filtered out, skipped, at or below minimumVolume, or excluded add nothing.
    /// </summary>
    internal static bool TryBuildLinkVolumesCore(VISSIMNetwork network, FreewayCorridorDefinition corridor, 
        System.Collections.Generic.IEnumerable<NetworkElement> zones, 
        System.Collections.Generic.IDictionary<int, double> forwardVolumes, 
        System.Collections.Generic.IDictionary<int, double> backwardVolumes, 
        System.Collections.Generic.ISet<int> profiledLinkIds, 
        System.Collections.Generic.ISet<string> profiledNames, bool allowEmpty, double minimumVolume, 
        out System.Collections.Generic.List<LinkRecord3> records, 
        out string error, System.Collections.Generic.ISet<long> excludedLinkIds)
    {
        // Assigned first so that every early return leaves records as an empty list, never null,
        // and error empty unless a failure sets it.
        records = new System.Collections.Generic.List<LinkRecord3>();
        error = string.Empty;
        // Both inputs are needed by every later step; zones may be null and are treated as empty
        // instead.
        var hasData = network != null && corridor != null;
        if (!hasData)
        {
            error = "The RBC Volume Weighted Queue Delay workflow requires usable VISSIM network data and a persisted Corridor Definition.";
            return false;
        }
        var byLink = new System.Collections.Generic.Dictionary<long, LinkRecord3>();
        // Only enabled zones are considered; a null zone sequence yields no iterations.
        foreach (var zone in (zones ?? System.Linq.Enumerable.Empty<NetworkElement>()).Where(item => item.IsEnabled))
        {
            // A skip takes priority over any error. IsSkippedZone never returns true together with
            // an error, so checking the error second is enough.
            var skip = IsSkippedZone(corridor, zone, profiledLinkIds, profiledNames, out error);
            if (skip)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }
            // A zone missing from either dictionary, or a null dictionary, contributes 0 in that
            // direction.
            var forward = GetVolume(forwardVolumes, zone.ZoneId);
            var backward = GetVolume(backwardVolumes, zone.ZoneId);
            // The test is inclusive: with minimumVolume 0, a zone with forward 0 and backward 0 is
            // dropped, while forward 0.5 and backward 0 is kept.
            var belowMinimum = forward + backward <= minimumVolume;
            if (belowMinimum)
            {
                continue;
            }
            // A zone that passed the filters but cannot be mapped to a link stops the whole run,
            // not just that zone.
            var resolved = TryResolveLinkId(network, corridor, zone, out var linkId, out error);
            if (!resolved)
            {
                return false;
            }
            // Exclusions apply only to arterial corridors and are checked after resolution, so an
            // excluded link id can still fail resolution first.
            var excluded = corridor.CorridorType == CorridorType.Arterial && excludedLinkIds != null && excludedLinkIds.Contains(linkId);
            if (excluded)
            {
                continue;
            }
            // Several zones can resolve to the same link. Their volumes are added to one record,
            // so zones A (100/50) and B (30/0) on link 7 give forward 130 and backward 50.
            var isNew = !byLink.TryGetValue(linkId, out var record);
            if (isNew)
            {
                record = new LinkRecord3
                {
                    LinkId = linkId
                };
                byLink.Add(linkId, record);
            }
            record.SetForwardVolume(record.GetForwardVolume() + forward);
            record.SetBackwardVolume(record.GetBackwardVolume() + backward);
            // Records which zones fed this link; a zone id is added once per contributing zone.
            record.GetNodeIds().Add(zone.ZoneId);
            // Checked after each addition because the sum grows as zones merge. Anything above
            // float.MaxValue could not be stored in a single-precision volume column.
            var outOfRange = record.Volume > float.MaxValue;
            if (outOfRange)
            {
                error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "VISSIM link {0} exceeds the Queue Delay Volume column range.", linkId);
                return false;
            }
        }
        // Sorting by LinkId makes the output order independent of zone order and dictionary
        // enumeration.
        records = byLink.Values.OrderBy(item => item.LinkId).ToList();
        // An empty result is a failure unless the caller set allowEmpty, for example when every
        // zone was skipped or below the minimum.
        var empty = records.Count == 0 && !allowEmpty;
        if (empty)
        {
            error = "No profiled links were matched to zone volumes for the RBC Volume Weighted Queue Delay workflow.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Decides whether a zone is left out. For arterial corridors it may also set error and return
    /// false when a connector-based zone lacks the value it needs.
    /// </summary>
    private static bool IsSkippedZone(FreewayCorridorDefinition corridor, NetworkElement zone, System.Collections.Generic.ISet<int> profiledLinkIds, System.Collections.Generic.ISet<string> profiledNames, out string error)
    {
        error = string.Empty;
        var isFreeway = corridor.CorridorType == CorridorType.Freeway;
        bool skip;
        if (isFreeway)
        {
            var mode = zone.GetPathMode();
            // A freeway zone is skipped only when all of these hold: its path mode is set and
            // passes SignalStateChecks.IsOn, it has a non-blank name, and that name is in
            // profiledNames.
            skip = mode.HasValue && SignalStateChecks.IsOn(mode.Value) && !string.IsNullOrWhiteSpace(zone.GetName()) && profiledNames != null && profiledNames.Contains(zone.GetName());
        }
        else
        {
            // An arterial zone without a start node id is never skipped here; it is later resolved
            // like any other zone.
            var noConnector = !zone.GetStartNodeId().HasValue;
            if (noConnector)
            {
                skip = false;
            }
            else
            {
                var noProfiledLink = !zone.GetLaneCount().HasValue;
                if (noProfiledLink)
                {
                    error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "RBC Volume Weighted Queue Delay requires an arterial profiled link ID for zone {0}.", zone.ZoneId);
                    skip = false;
                }
                else
                {
                    // The value from GetLaneCount is matched against profiledLinkIds. A null set
                    // means nothing is skipped.
                    skip = profiledLinkIds != null && profiledLinkIds.Contains(zone.GetLaneCount().Value);
                }
            }
        }
        return skip;
    }

    /// <summary>
    /// Finds the link for a zone that was not skipped. On failure it returns false with linkId 0
    /// and a message naming the zone.
    /// </summary>
    private static bool TryResolveLinkId(VISSIMNetwork network, FreewayCorridorDefinition corridor, 
        NetworkElement zone, out long linkId, out string error)
    {
        linkId = 0L;
        error = string.Empty;
        bool resolved;
        SegmentProfile connector = default;
        // Only arterial zones with a start node id go through the connector; freeway zones and
        // other arterial zones use TryGetZoneLinkId.
        var useConnector = corridor.CorridorType == CorridorType.Arterial && zone.GetStartNodeId().HasValue;
        if (useConnector)
        {
            // Fails if the connector table is missing, has no entry for the start node id, holds a
            // null entry, or if the connector's EndTick is not a known link.
            var missing = network.Connectors == null || !network.Connectors.TryGetValue(zone.GetStartNodeId().Value, out connector) || connector == null || network.Links == null || !network.Links.ContainsKey(connector.EndTick());
            if (missing)
            {
                error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Zone {0} references profiled connector {1}, but that connector is missing from VISSIM.", zone.ZoneId, zone.GetStartNodeId().Value);
                resolved = false;
            }
            else
            {
                // For this path the link comes from the connector's EndTick, while
                // TryGetZoneLinkId's connector path uses StartTick.
                linkId = connector.EndTick();
                resolved = true;
            }
        }
        else
        {
            // The fallback gives no detail about why it failed, so one general message covers all
            // its cases.
            var found = TryGetZoneLinkId(network, zone, out linkId);
            if (found)
            {
                resolved = true;
            }
            else
            {
                error = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unable to resolve the VISSIM link associated with zone {0}.", zone.ZoneId);
                resolved = false;
            }
        }
        return resolved;
    }

    /// <summary>
    /// Tries three lookups in a fixed order and stops at the first link that exists in
    /// network.Links. linkId stays 0 when all fail.
    /// </summary>
    internal static bool TryGetZoneLinkId(VISSIMNetwork network, NetworkElement zone, out long linkId)
    {
        linkId = 0L;
        SegmentProfile connector = default;
        // Null inputs, internal-transfer zones and a missing link table all fail at once, without
        // an exception.
        var unusable = network == null || zone == null || zone.IsInternalTransfer() || network.Links == null;
        bool found;
        if (unusable)
        {
            found = false;
        }
        else
        {
            // Zero or negative ids count as not set, so they never reach the dictionary lookup.
            var direct = zone.LinkId > 0L && network.Links.ContainsKey(zone.LinkId);
            if (direct)
            {
                linkId = zone.LinkId;
                found = true;
            }
            else
            {
                // GetLinkNumber is tried first as a connector key, then below as a link key. If
                // both tables hold that number, the connector's StartTick wins.
                var viaConnector = zone.GetLinkNumber() > 0L && network.Connectors != null && network.Connectors.TryGetValue(zone.GetLinkNumber(), out connector) && connector != null && network.Links != null && network.Links.ContainsKey(connector.StartTick());
                if (viaConnector)
                {
                    linkId = connector.StartTick();
                    found = true;
                }
                else
                {
                    // Plain link-number match, used only when the connector route found nothing.
                    var byNumber = network.Links != null && zone.GetLinkNumber() > 0L && network.Links.ContainsKey(zone.GetLinkNumber());
                    if (byNumber)
                    {
                        linkId = zone.GetLinkNumber();
                        found = true;
                    }
                    else
                    {
                        found = false;
                    }
                }
            }
        }
        return found;
    }

    private static double GetVolume(System.Collections.Generic.IDictionary<int, double> volumes, int zoneId)
    {
        // Returns 0.0 for a null dictionary or a missing zone id, so an absent direction adds
        // nothing.
        var volume = (volumes != null && volumes.TryGetValue(zoneId, out var value)) ? value : 0.0;
        return volume;
    }
}

/// <summary>
/// One-way WPF converter that wraps a cell value in a badge whose tone the given column picks from
/// the value's text.
/// </summary>
internal sealed class BadgeValueConverter : System.Windows.Data.IValueConverter
{
    private readonly BadgeColumn column;

    public BadgeValueConverter(BadgeColumn column)
    {
        this.column = column;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The value is formatted with the binding culture; the null fallback means ToneOf always
        // receives a string.
        var text = System.Convert.ToString(value, culture) ?? string.Empty;
        return new StatusBadgeValue
        {
            Text = text,
            Tone = column.ToneOf(text)
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Binding.DoNothing tells WPF to leave the source unchanged, so edits on the badge never
        // write back.
        return System.Windows.Data.Binding.DoNothing;
    }
}

/// <summary>
/// MapControl tile loader that routes every tile source through CachingTileSource before loading.
/// </summary>
internal sealed class TileLoaderAdapter : MapControl.ITileImageLoader
{
    private readonly MapControl.TileImageLoader loader = new MapControl.TileImageLoader();

    public TileLoaderAdapter() { }

    public System.Threading.Tasks.Task LoadTilesAsync(
        System.Collections.Generic.IEnumerable<MapControl.Tile> tiles, 
        MapControl.TileSource tileSource, 
        string cacheName, System.IProgress<double> progress)
    {
        // A null tile source passes through as null rather than being wrapped. The tiles and
        // progress reporter go to the inner loader unchanged.
        return loader.LoadTilesAsync(tiles, tileSource is null ? null : new CachingTileSource(tileSource), null, progress);
    }
}

/// <summary>
/// List of volume entries with a total of volume-weighted zone distances.
/// </summary>
public sealed class ItemCollection2
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.List<VolumeEntry> items;

    public ItemCollection2()
    {
        // The list is created here and its setter is private, so GetItems never returns null,
        // though callers can change its contents.
        SetItems(new System.Collections.Generic.List<VolumeEntry>());
    }

    public System.Collections.Generic.List<VolumeEntry> GetItems() => items;

    private void SetItems(System.Collections.Generic.List<VolumeEntry> value) => items = value;

    public double ComputeTotal()
    {
        // Each entry adds its volume times the straight-line distance between the anchors of its
        // two zones, for example 120 over 50 adds 6000. An empty list totals 0.
        return GetItems().Sum(entry => entry.Volume * (entry.GetUpper().GetAnchor() - entry.GetLower().GetAnchor()).Length);
    }
}
