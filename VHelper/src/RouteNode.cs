/*
 * Holds the attributes of a route node and derives a few answers from them. Most values are
 * nullable and sit behind getter methods with same-named setter overloads, or behind plain
 * properties. Routing eligibility comes from Kind and the blocked flag, and endpoint role comes
 * from Type. DisplayName picks a label from the enabled flag, the elevation and the direction
 * text, using strings fetched from StringTable by numeric id. Fields keep their default until set,
 * except isEnabled, which starts true.
 */
using System;
using VHelper;

public sealed partial class RouteNode
{
    private string? label;
    private int? priority;
    private long? nodeId;
    private string? tag;
    private bool isHidden;
    private bool isBlocked;
    private int? rank;
    private string? code;
    private int? capacity;
    private int? lanes;
    private string? sign;
    private int? phase;
    private long? stamp;
    private string? name;
    private string? address;
    private int zoneId;
    private string? description;
    private ConnectorEnums.EndpointRole role;
    private ConnectorEnums.ConnectionScope kind;
    private long linkId;
    private long span;
    private long? duration;
    private RampType? ramp;
    private int? ordinal;
    private int? grade;
    private string? note;
    private LinkDirection group;
    private FreewayPathType pathType;
    private string? streetLightZoneId;
    private double? elevation;
    private string? direction;
    private double? cost;
    private double? speed;
    private double? weight;
    /// <summary>
    /// Starts true so a new node is enabled; DisplayName returns a fixed looked-up string while
    /// this is false.
    /// </summary>
    private bool isEnabled = true;

    public bool IsEnabled
    {
        get => this.isEnabled;
        set => this.isEnabled = value;
    }

    #region API-VISSIM VHelper
    public string? Label() => this.label;
    public void Label(string? a) => this.label = a;

    /// <summary>
    /// A node can route only when its Kind is not InternalTransfer and it is not blocked; IsActive
    /// tests the same condition.
    /// </summary>
    public bool CanRoute
    {
        get
        {
            return !IsInternalTransfer() && !IsBlocked();
        }
    }

    /// <summary>
    /// The checks run in order and the first match wins: disabled, then near-zero elevation, then
    /// direction text starting with the looked-up prefix, and otherwise the raw direction.
    /// </summary>
    public string? DisplayName
    {
        get
        {
            if (!IsEnabled)
            {
                return StringTable.Lookup(114303201);
            }

            // Elevation must have a value, which is compared with 0 through
            // NumericExtensions.IsWithinTolerance using a tolerance of 1e-06; a null elevation
            // skips this case.
            if (Elevation().HasValue && NumericExtensions.IsWithinTolerance(Elevation().Value, 0d, 1e-06, false))
            {
                return StringTable.Lookup(114303224);
            }

            // The prefix test ignores case. A matching direction loses any trailing dots before
            // the looked-up suffix is appended, so direction text ending in dots and the same text
            // without them give the same label.
            if (!string.IsNullOrWhiteSpace(Direction()) && Direction().StartsWith(StringTable.Lookup(114303026), StringComparison.OrdinalIgnoreCase))
            {
                return Direction().TrimEnd('.') + StringTable.Lookup(114302984);
            }
            // Reached for null, blank or non-matching direction text, which is returned as is and
            // may be null.
            return Direction();
        }
    }

    public int? Priority() => this.priority;
    public void Priority(int? a) => this.priority = a;

    public long? NodeId { get => this.nodeId; set => this.nodeId = value; }
    public string? Tag() => this.tag;
    public void Tag(string? a) => this.tag = a;
    public bool IsHidden() => this.isHidden;
    public void IsHidden(bool a) => this.isHidden = a;
    public bool IsBlocked() => this.isBlocked;
    public void IsBlocked(bool a) => this.isBlocked = a;
    public int? Rank() => this.rank;
    public void Rank(int? a) => this.rank = a;
    public string? Code() => this.code;
    public void Code(string? a) => this.code = a;
    public int? Capacity() => this.capacity;
    public void Capacity(int? a) => this.capacity = a;
    public int? Lanes() => this.lanes;
    public void Lanes(int? a) => this.lanes = a;
    public string? Sign() => this.sign;
    public void Sign(string? a) => this.sign = a;
    public int? Phase() => this.phase;
    public void Phase(int? a) => this.phase = a;
    public long? Stamp() => this.stamp;
    public void Stamp(long? a) => this.stamp = a;
    public string? Name { get => this.name; set => this.name = value; }
    public string? Address { get => this.address; set => this.address = value; }
    public int ZoneId { get => this.zoneId; set => this.zoneId = value; }
    public string? Description { get => this.description; set => this.description = value; }
    /// <summary>
    /// Type is backed by the role field, and both IsOrigin and IsDestination read it.
    /// </summary>
    public ConnectorEnums.EndpointRole Type { get => this.role; set => this.role = value; }
    public ConnectorEnums.ConnectionScope Kind { get => this.kind; set => this.kind = value; }
    public long LinkId { get => this.linkId; set => this.linkId = value; }
    public long Span() => this.span;
    public void Span(long a) => this.span = a;
    public long? Duration() => this.duration;
    public void Duration(long? a) => this.duration = a;
    public RampType? Ramp() => this.ramp;
    public void Ramp(RampType? a) => this.ramp = a;
    public int? Ordinal() => this.ordinal;
    public void Ordinal(int? a) => this.ordinal = a;
    public int? Grade() => this.grade;
    public void Grade(int? a) => this.grade = a;
    public string? Note() => this.note;
    public void Note(string? a) => this.note = a;
    public LinkDirection Group() => this.group;
    public void Group(LinkDirection a) => this.group = a;
    public FreewayPathType PathType { get => this.pathType; set => this.pathType = value; }
    public string? StreetLightZoneId { get => this.streetLightZoneId; set => this.streetLightZoneId = value; }

    public double? Elevation() => this.elevation;
    public void Elevation(double? a) => this.elevation = a;

    public string? Direction() => this.direction;
    public void Direction(string? a) => this.direction = a;

    public double? Cost { get => this.cost; set => this.cost = value; }
    public double? Speed { get => this.speed; set => this.speed = value; }
    public double? Weight { get => this.weight; set => this.weight = value; }

    /// <summary>
    /// The role Both counts as origin and also as destination, so a node of Type Both returns true
    /// here and in IsDestination.
    /// </summary>
    public bool IsOrigin()
    {
        return
            Type == ConnectorEnums.EndpointRole.Origin ||
            Type == ConnectorEnums.EndpointRole.Both;
    }
    public bool IsDestination()
    {
        return
            Type == ConnectorEnums.EndpointRole.Destination ||
            Type == ConnectorEnums.EndpointRole.Both;
    }
    /// <summary>
    /// Only the InternalTransfer scope counts; any other Kind value returns false.
    /// </summary>
    public bool IsInternalTransfer()
    {
        return
            Kind == ConnectorEnums.ConnectionScope.InternalTransfer;
    }
    /// <summary>
    /// Repeats the CanRoute test as a method, so both always agree.
    /// </summary>
    public bool IsActive()
    {
        return
            !IsInternalTransfer() && !IsBlocked();
    }

    #endregion
}
