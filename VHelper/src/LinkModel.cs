/*
 * Holds the geometry, demand and evaluation data of one road link and derives display shapes and
 * traffic figures from them. Geometry flows from the centreline polyline. BuildDistanceMaps keys
 * its vertices by cumulative distance, BuildLaneGeometries and BuildLaneDistanceMaps derive
 * per-lane centrelines, and BuildLaneShapes cuts both into pieces at the evaluation segment starts
 * of one interval. Outlines, lane-change lines and lane shapes are built only while their lists
 * are empty, so RebuildShapes empties them to force a rebuild. Demand, result samples and settings
 * are read through the owning network on every call, and most readers fall back to empty values
 * when no network is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using RBush;
using VHelper;
using VHelper.Properties;

/// <summary>
/// VISSIM Link
/// </summary>
public partial class LinkModel : ISpatialData
{
    /// <summary>
    /// Centreline vertices in plane coordinates. Every distance, offset and outline method reads
    /// this list, so it must hold at least one point before they run, and most of them need two.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] List<Point> _PlanePointList;

    /// <summary>
    /// Envelope for the RBush spatial index. Only UpdateBoundingBox writes it, so it keeps its old
    /// value after the polyline changes until that method runs again.
    /// </summary>
    Envelope _Envelope;

    public ref readonly Envelope Envelope => ref _Envelope;

    /// <summary>
    /// Backs GetDisplayWidth and SetDisplayWidth; nothing else in this class reads it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _Curvature;

    /// <summary>
    /// Backs GetNeedsRecalc and SetNeedsRecalc.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _UseCustomEvalInterval;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long _ID;
    /// <summary>
    /// Link returned by GetParentLink; it stays null until SetParentLink is called.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LinkModel _1To1Conn;

    /// <summary>
    /// Point at half the link length, set by ComputeMidpoint; it stays at the origin until then.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Point _FromPoint;

    /// <summary>
    /// Tangent at that midpoint; it is a zero vector until ComputeMidpoint runs.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Vector _FromVector;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _LeftOffset;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _RightOffset;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _Name;
    /// <summary>
    /// Owning network, through which every demand, result, unit and vehicle-class lookup goes.
    /// Members that reach it without the null-conditional operator throw while it is unset.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private VISSIMNetwork _VISSIMNetwork_Obj;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _NumofLanes;
    /// <summary>
    /// Per-lane placeholder objects, created lazily and resized by GetLaneObjects.
    /// </summary>
    private List<object> _LaneObjects;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _ToolTipCreating = false;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long _LastToolTipCreationTicks = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<long> _ToolTipCreationTicks = new List<long>();
    /// <summary>
    /// The single DetectorCollection that GetDemandEntriesForKey and RebuildDemandEntries clear and
    /// refill, so every caller of those methods receives this same instance.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DetectorCollection _LastToolTip = new DetectorCollection();

    /// <summary>
    /// 3D vertices used by GetEndPoint3D, and by GradientPercent when gradients come from z
    /// coordinates.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<Coordinate> _Points3D = new List<Coordinate>();
    /// <summary>
    /// Centreline vertices keyed by cumulative distance from the link start. BuildDistanceMaps
    /// fills it, and AddDistanceMap copies its interior entries.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private SortedList<double, Point> _DistancePoints = new SortedList<double, Point>();
    /// <summary>
    /// One distance map per lane, indexed from 0, built from the lane shapes by
    /// BuildLaneDistanceMaps.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<SortedList<double, Point>> _LaneDistanceMaps = new List<SortedList<double, Point>>();
    /// <summary>
    /// One distance map per evaluation segment of the current interval, rebuilt by BuildLaneShapes.
    /// Its index is the segment index used by TryGetLaneIndex and by ResetStartEndMaps.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<SortedList<double, Point>> _MainDistanceMaps = new List<SortedList<double, Point>>();
    /// <summary>
    /// Indexed first by lane and then by segment; each entry is the point list of one lane piece
    /// between two segment starts.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<List<List<Point>>> _LaneGeometries = new List<List<List<Point>>>();
    /// <summary>
    /// Distance maps indexed by key for volume bands. EnsureDistanceMaps seeds index 0 with the
    /// centreline map instance itself.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<SortedList<double, Point>> _SideDistanceMaps = new List<SortedList<double, Point>>();
    /// <summary>
    /// Centreline of each lane, indexed from 0. With one lane and no LaneGeometry, the single entry
    /// is the polyline instance itself.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<List<Point>> _LaneShapes = new List<List<Point>>();
    /// <summary>
    /// Boundary lines between neighbouring lanes, one fewer than the lane count.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<List<Point>> _LaneChangeLines = new List<List<Point>>();

    /// <summary>
    /// Keyed by boundary number, where 1 lies between the first and second lane. Each pair holds
    /// the two lines drawn beside a boundary on which lane changing is banned in exactly one
    /// direction.
    /// </summary>
    public Dictionary<int, Tuple<List<Point>, List<Point>>> LaneChangeShapes = new Dictionary<int, Tuple<List<Point>, List<Point>>>();

    /// <summary>
    /// Closed ring of the volume band: the left offset line followed by the right offset line
    /// reversed.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<Point> _VolumeBandPoints = new List<Point>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _LinkBehaviorTypeID = 1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<int> _VehicleTypeIds = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float _CostPerKm = 0f;
    /// <summary>
    /// Volume of this link's own demand, kept as one instance and reset through
    /// ResetOwnVolumeVehicleTypes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly VehicleVolumes _OwnVolume = new VehicleVolumes();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Dictionary<int, CapacityByVehicleType> _MapItems = new Dictionary<int, CapacityByVehicleType>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Dictionary<int, int> _TypeIdsByKey = new Dictionary<int, int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Dictionary<int, double> _ValuesByKey = new Dictionary<int, double>();
    /// <summary>
    /// Starts as the same looked-up token that IsValidLaneSpec treats as covering every vehicle
    /// class.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _DesiredDirection = RuntimeGuard.Lookup(1924407306);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<int, Dictionary<int, HashSet<int>>> _RouteSetsByLink = new Dictionary<int, Dictionary<int, HashSet<int>>>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<int, double> _EvalValuesByKey = new Dictionary<int, double>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Dictionary<int, List<PathSegment>> _SegmentsByKey = new Dictionary<int, List<PathSegment>>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly HashSet<int> _VisitedKeys = new HashSet<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _DisplayTypeID = 1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<int, int> _TypeIdMap = new Dictionary<int, int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<int, int> _LaneTypeMap = new Dictionary<int, int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _EmergencyStopDistance = 5d;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _EvalSegmentLength = 10d;
    /// <summary>
    /// Gradient text, which GradientPercent parses with invariant culture as a fraction.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _Gradient = RuntimeGuard.Lookup(1924140189);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _IsEvaluated = true;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _IsLaneChangeDistancePerLane = false;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _IsPedArea = false;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _IsShowLabel = true;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _ShowVehicle = true;
    /// <summary>
    /// Forward lane widths with index 0 first. The offset code places lane 0 on the left side of
    /// the centreline and the following lanes to its right.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<float> _Lanewidths = new List<float>();
    /// <summary>
    /// Backward lane widths in the same order. They are passed to the offset builders only when
    /// useBackwardWidths is set and the two totals differ.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<float> lanewidthsBL = new List<float>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<int> _LaneAttributeIds = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<int> _ClosedLaneIDs = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<int> noLeftLaneChangeLaneIDs = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<int> noRightLaneChangeLaneIDs = new List<int>();
    /// <summary>
    /// Right edge of the link, built by BuildOutlinePoints.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<Point> _RightEdgePoints = new List<Point>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _xmlns = string.Empty;

    /// <summary>
    /// Closed outline polygon tested by IsPointOnLink: the left edge from GetInnerOutline followed
    /// by the right edge reversed.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] List<Point> _OffsetLeftPlanePointList = new List<Point>();
    /// <summary>
    /// Left edge line, exposed as GetInnerOutline. The lane-change boundaries are offset rightwards
    /// from it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] List<Point> _OffsetRightPlanePointList = new List<Point>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] List<VISSIMRouteEndMarker> _RouteEndPoints = new List<VISSIMRouteEndMarker>();
    /// <summary>
    /// Start point per main distance map index, filled by ResetStartEndMaps.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] Dictionary<int, Point> _OffsetPoints = new Dictionary<int, Point>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] Dictionary<int, Vector> _OffsetVectors = new Dictionary<int, Vector>();
    /// <summary>
    /// End points by key; EnsureEndPoints seeds key 0 with the midpoint when the dictionary is
    /// empty.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] Dictionary<int, Point> _OffsetPoints_FromBL = new Dictionary<int, Point>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] Dictionary<int, Vector> _OffsetVectors_FromBL = new Dictionary<int, Vector>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float _Surcharge1 = 0f;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float _Surcharge2 = 0f;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _Thickness = 0d;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<string, string> _UserDefinedAttributes = new Dictionary<string, string>();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public LinkModel()
    {
    }

    /// <summary>
    /// Empty fallbacks returned when no network, demand or results exist. One instance serves every
    /// link, so callers must not cast these to Dictionary and modify them.
    /// </summary>
    static readonly IReadOnlyDictionary<string, LaneSampleRecord> _EMPTY_RESULT = new Dictionary<string, LaneSampleRecord>();
    static readonly IReadOnlyDictionary<int, VehicleVolumes> _EMPTY_DEMAND_MAP = new Dictionary<int, VehicleVolumes>();
    static readonly IReadOnlyDictionary<int, Dictionary<string, double>> _EMPTY_SOURCE_PATTERN_DEMAND = new Dictionary<int, Dictionary<string, double>>();

    public bool IsFlagged()
    {
        return _ToolTipCreating;
    }

    public void SetFlagged(bool value)
    {
        _ToolTipCreating = value;
    }

    public long GetSequenceNumber()
    {
        return _LastToolTipCreationTicks;
    }

    public void SetSequenceNumber(long value)
    {
        _LastToolTipCreationTicks = value;
    }

    public List<long> GetSourceIds()
    {
        return _ToolTipCreationTicks;
    }

    public void SetSourceIds(List<long> value)
    {
        _ToolTipCreationTicks = value;
    }

    public DetectorCollection GetDemandEntries()
    {
        return _LastToolTip;
    }

    public void SetDemandEntries(DetectorCollection value)
    {
        _LastToolTip = value;
    }

    public List<Coordinate> GetPoints3D()
    {
        return _Points3D;
    }

    public void SetPoints3D(List<Coordinate> value)
    {
        _Points3D = value;
    }

    /// <summary>
    /// Returns the stored list itself, not a copy. Shapes already derived from it change only when
    /// their build methods run again.
    /// </summary>
    public List<Point> GetPolyline()
    {
        return _PlanePointList;
    }

    public void SetPolyline(List<Point> value)
    {
        _PlanePointList = value;
    }

    public SortedList<double, Point> GetDistancePoints()
    {
        return _DistancePoints;
    }

    public void SetDistancePoints(SortedList<double, Point> value)
    {
        _DistancePoints = value;
    }

    public List<SortedList<double, Point>> GetLaneDistanceMaps()
    {
        return _LaneDistanceMaps;
    }

    public void SetLaneDistanceMaps(List<SortedList<double, Point>> value)
    {
        _LaneDistanceMaps = value;
    }

    public List<SortedList<double, Point>> GetMainDistanceMaps()
    {
        return _MainDistanceMaps;
    }

    public void SetMainDistanceMaps(List<SortedList<double, Point>> value)
    {
        _MainDistanceMaps = value;
    }

    public List<List<List<Point>>> GetLaneGeometries()
    {
        return _LaneGeometries;
    }

    public void SetLaneGeometries(List<List<List<Point>>> value)
    {
        _LaneGeometries = value;
    }

    public List<SortedList<double, Point>> GetSideDistanceMaps()
    {
        return _SideDistanceMaps;
    }

    public void SetSideDistanceMaps(List<SortedList<double, Point>> value)
    {
        _SideDistanceMaps = value;
    }

    public List<List<Point>> GetLaneShapes()
    {
        return _LaneShapes;
    }

    public void SetLaneShapes(List<List<Point>> value)
    {
        _LaneShapes = value;
    }

    public List<List<Point>> GetLaneChangeShapes()
    {
        return _LaneChangeLines;
    }

    public void SetLaneChangeShapes(List<List<Point>> value)
    {
        _LaneChangeLines = value;
    }

    public List<Point> GetVolumeBandPoints()
    {
        return _VolumeBandPoints;
    }

    public void SetVolumeBandPoints(List<Point> value)
    {
        _VolumeBandPoints = value;
    }

    public int LinkBehaviorTypeID
    {
        get => _LinkBehaviorTypeID;
        set => _LinkBehaviorTypeID = value;
    }

    public List<int> GetVehicleTypeIds()
    {
        return _VehicleTypeIds;
    }

    public void SetVehicleTypeIds(List<int> value)
    {
        _VehicleTypeIds = value;
    }

    public float CostPerKm
    {
        get => _CostPerKm;
        set => _CostPerKm = value;
    }

    /// <summary>
    /// Gets the demand volume of this link by vehicle type, or an empty volume set when no demand is assigned.
    /// </summary>
    public VehicleVolumes DemandVolumeByVehicleType
    {
        get
        {
            // Looked up on every access and never cached, so each call on a link without assigned
            // demand builds a fresh empty volume set.
            var volumes = GetNetwork()?.Demand?.GetVolumeForLink(ID);
            if (volumes == null)
            {
                // The empty set lists the network's vehicle types, or no types when no network is
                // set.
                volumes = VehicleInputData.CreateEmptyVolume(GetNetwork()?.VehicleTypes ?? new List<VISSIMVehicleType>());
            }

            return volumes;
        }
    }

    internal IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>> GetDemandVolumesBySource()
    {
        // Returns null when there is no network or demand, unlike the other demand readers, which
        // fall back to shared empty maps.
        return GetNetwork()?.Demand?.GetCompositions(ID);
    }

    public double? DisplayedDemandSummary
    {
        // Segment-based calculation is requested only when the project setting asks for it;
        // without a network, false is passed.
        get => DemandBuilder2.GetLinkDemandVolume(GetNetwork(), this, GetNetwork()?.ProjectSettings.CalcVolumeBySegment ?? false, false);
    }

    public VehicleVolumes GetOwnVolume()
    {
        return _OwnVolume;
    }

    public FitMetrics GetExtent()
    {
        return RoadGeometry.ComputeBounds(GetPolyline());
    }

    public void UpdateBoundingBox()
    {
        // Builds the spatial-index envelope from four values of the polyline extent. Run it again
        // after the polyline changes.
        _Envelope = new Envelope(GetExtent().GetBias(), GetExtent().GetMeanAbsoluteError(), GetExtent().GetRootMeanSquaredError(), GetExtent().GetCorrelation());
    }

    public Dictionary<int, CapacityByVehicleType> GetMapItems()
    {
        return _MapItems;
    }

    public Dictionary<int, int> GetTypeIdsByKey()
    {
        return _TypeIdsByKey;
    }

    public Dictionary<int, double> GetValuesByKey()
    {
        return _ValuesByKey;
    }

    protected string GetVolumeVehicleTypes()
    {
        // Falls back to a looked-up default when the project setting is missing or empty. The
        // volume methods compare the parsed mode with that same default to choose between counting
        // all vehicle types and counting a listed subset.
        return string.IsNullOrEmpty(GetNetwork()?.ProjectSettings?.VolumeVehicleTypes)
            ? RuntimeGuard.Lookup(1924627199)
            : GetNetwork().ProjectSettings.VolumeVehicleTypes;
    }

    public double GetTotalVolumeOfVehicleTypes()
    {
        var sum = 0d;
        double result;
        // When the mode equals the default token, every vehicle type counts. Otherwise only the
        // listed type IDs present in the demand are summed, and an ID the demand lacks adds
        // nothing. Example: with types 10 and 20 listed and demand of 600 for type 10 and 200 for
        // type 30, the result is 600.
        var mode = FreewayVolumeCalculator.ParseSegmentKey(GetVolumeVehicleTypes());

        if (mode == RuntimeGuard.Lookup(1924627199))
        {
            // Every read of DemandVolumeByVehicleType goes back to the network demand.
            result = DemandVolumeByVehicleType.TotalVolume;
        }
        else
        {
            foreach (var typeId in FreewayVolumeCalculator.ParseRouteIds(GetVolumeVehicleTypes()))
            {
                if (DemandVolumeByVehicleType.ContainsVehicleType(typeId))
                {
                    sum += DemandVolumeByVehicleType[typeId];
                }
            }

            result = sum;
        }

        return result;
    }

    /// <summary>
    /// Applies the same all-types or listed-types rule as GetTotalVolumeOfVehicleTypes, but to this
    /// link's own volume instead of the network demand.
    /// </summary>
    public double GetOwnTotalVolume()
    {
        var sum = 0d;
        double result;
        var mode = FreewayVolumeCalculator.ParseSegmentKey(GetVolumeVehicleTypes());

        if (mode == RuntimeGuard.Lookup(1924627199))
        {
            result = GetOwnVolume().TotalVolume;
        }
        else
        {
            foreach (var typeId in FreewayVolumeCalculator.ParseRouteIds(GetVolumeVehicleTypes()))
            {
                if (GetOwnVolume().ContainsVehicleType(typeId))
                {
                    sum += GetOwnVolume()[typeId];
                }
            }

            result = sum;
        }

        return result;
    }

    /// <summary>
    /// Gets the capacity of all lanes of this link from its driving behavior.
    /// </summary>
    public int GetCapacityForLanes()
    {
        // Needs a network. LinkBehaviorTypeID selects the link behavior, and its GetPosition value
        // is used as the key into the driving behaviors.
        var network = GetNetwork();
        var behaviorId = network.LinkBehaviorTypes[LinkBehaviorTypeID].GetPosition();

        if (!network.DrivingBehaviorTypes.ContainsKey(behaviorId))
        {
            return 0;
        }

        // A null behavior makes the product null, and a null or non-positive result gives 0.
        // Example: a capacity of 1800 on 3 lanes gives 5400.
        var capacity = network.DrivingBehaviorTypes[behaviorId]?.Capacity * NumofLanes;
        return capacity > 0 ? capacity.Value : 0;
    }

    /// <summary>
    /// Volume of one key from GetVolumeByKey under the same all-types or listed-types rule. A key
    /// without volume gives 0.
    /// </summary>
    public double GetVolumeForKey(int key)
    {
        var volume = 0d;
        var mode = FreewayVolumeCalculator.ParseSegmentKey(GetVolumeVehicleTypes());
        var typeIds = FreewayVolumeCalculator.ParseRouteIds(GetVolumeVehicleTypes());

        if (mode == RuntimeGuard.Lookup(1924627199))
        {
            if (GetVolumeByKey().ContainsKey(key))
            {
                volume = GetVolumeByKey()[key].TotalVolume;
            }
        }
        else
        {
            var sum = 0d;
            foreach (var typeId in typeIds)
            {
                if (GetVolumeByKey().ContainsKey(key) && GetVolumeByKey()[key].ContainsVehicleType(typeId))
                {
                    sum += GetVolumeByKey()[key][typeId];
                }
            }

            volume = sum;
        }

        return volume;
    }

    /// <summary>
    /// Largest keyed volume under the same type rule. Because max starts at 0, the result is 0 when
    /// there are no keyed volumes or every sum is negative.
    /// </summary>
    public double GetMaxVolume()
    {
        var max = 0d;
        var mode = FreewayVolumeCalculator.ParseSegmentKey(GetVolumeVehicleTypes());
        var typeIds = FreewayVolumeCalculator.ParseRouteIds(GetVolumeVehicleTypes());

        foreach (var entry in GetVolumeByKey())
        {
            if (mode == RuntimeGuard.Lookup(1924627199))
            {
                if (max < entry.Value.TotalVolume)
                {
                    max = entry.Value.TotalVolume;
                }
            }
            else
            {
                var sum = 0d;
                foreach (var typeId in typeIds)
                {
                    if (entry.Value.ContainsVehicleType(typeId))
                    {
                        sum += entry.Value[typeId];
                    }
                }

                if (max < sum)
                {
                    max = sum;
                }
            }
        }

        return max;
    }

    /// <summary>
    /// When no side maps exist, makes index 0 the centreline distance map instance itself, so
    /// BuildVolumeBand with key 0 follows the centreline.
    /// </summary>
    public virtual void EnsureDistanceMaps()
    {
        if (!CollectionHelpers.HasItems(GetSideDistanceMaps()))
        {
            GetSideDistanceMaps().Add(GetDistancePoints());
        }
    }

    /// <summary>
    /// Seeds key 0 with the stored midpoint and direction when no end points exist. ComputeMidpoint
    /// must run first, or the origin and a zero vector are stored.
    /// </summary>
    public virtual void EnsureEndPoints()
    {
        if (!GetEndPoints().Any())
        {
            GetEndPoints().Add(0, GetMidpoint());
            GetEndVectors().Add(0, GetMidpointDirection());
        }
    }

    /// <summary>
    /// Needs at least one 3D point.
    /// </summary>
    public Point3D GetEndPoint3D()
    {
        var last = GetPoints3D()[GetPoints3D().Count - 1];
        return last.ToPoint3D();
    }

    /// <summary>
    /// Needs a non-empty polyline.
    /// </summary>
    public Point GetEndPoint()
    {
        return GetPolyline()[GetPolyline().Count - 1];
    }

    public bool IsPointOnLink(Point point)
    {
        // SegmentProfile instances smooth the outline only in the older file format, and they
        // always use backward widths. Other links use neither.
        var isSegment = this is SegmentProfile;
        // The outline is built only while it is empty, so the flags of the first build decide the
        // polygon tested by later calls.
        BuildOutlinePoints(isSegment && GetNetwork() != null && !GetNetwork().IsNewXMLFormat, isSegment);
        return RoadGeometry.IsPointInPolygon(point, GetOutlinePoints());
    }

    public string DesiredDirection
    {
        get => _DesiredDirection;
        set => _DesiredDirection = value;
    }

    public void SetDisplayWidth(double value)
    {
        _Curvature = value;
    }

    public double GetDisplayWidth()
    {
        return _Curvature;
    }

    public Dictionary<int, Dictionary<int, HashSet<int>>> GetRouteSetsByLink()
    {
        return _RouteSetsByLink;
    }

    public void SetRouteSetsByLink(Dictionary<int, Dictionary<int, HashSet<int>>> value)
    {
        _RouteSetsByLink = value;
    }

    public Dictionary<int, double> GetEvalValuesByKey()
    {
        return _EvalValuesByKey;
    }

    public void SetEvalValuesByKey(Dictionary<int, double> value)
    {
        _EvalValuesByKey = value;
    }

    public Dictionary<int, List<PathSegment>> GetSegmentsByKey()
    {
        return _SegmentsByKey;
    }

    public HashSet<int> GetVisitedKeys()
    {
        return _VisitedKeys;
    }

    public bool GetNeedsRecalc()
    {
        return _UseCustomEvalInterval;
    }

    public void SetNeedsRecalc(bool value)
    {
        _UseCustomEvalInterval = value;
    }

    public int DisplayTypeID
    {
        get => _DisplayTypeID;
        set => _DisplayTypeID = value;
    }

    public Dictionary<int, int> GetTypeIdMap()
    {
        return _TypeIdMap;
    }

    public void SetTypeIdMap(Dictionary<int, int> value)
    {
        _TypeIdMap = value;
    }

    public Dictionary<int, int> GetLaneTypeMap()
    {
        return _LaneTypeMap;
    }

    public void SetLaneTypeMap(Dictionary<int, int> value)
    {
        _LaneTypeMap = value;
    }

    public double EmergencyStopDistance
    {
        get => _EmergencyStopDistance;
        set => _EmergencyStopDistance = value;
    }

    public double EvalSegmentLength
    {
        get => _EvalSegmentLength;
        set => _EvalSegmentLength = value;
    }

    public string Gradient
    {
        get => _Gradient;
        set => _Gradient = value;
    }

    /// <summary>
    /// Gets the gradient in percent, from the z coordinates of the link or from the gradient value.
    /// </summary>
    public double GradientPercent
    {
        get
        {
            // With z-based gradients, the rise from the first to the last 3D point is divided by
            // the horizontal length summed over all segments. Example: (0,0,0) to (30,40,2) gives
            // 2 / 50 × 100 = 4%. A horizontal length below 0.01, which includes an empty or
            // single-point list, gives 0.
            if (GetNetwork()?.GradientFromZCoordinates ?? false)
            {
                var points = GetPoints3D();
                var planeLength = 0d;

                for (var i = 1; i < points.Count; i++)
                {
                    planeLength += Math.Sqrt(Math.Pow(points[i].X - points[i - 1].X, 2d) + Math.Pow(points[i].GetY() - points[i - 1].GetY(), 2d));
                }

                return planeLength < 0.01
                    ? 0d
                    : (points[points.Count - 1].GetZ() - points[0].GetZ()) / planeLength * 100d;
            }

            double gradient;
            // Otherwise Gradient is read as a fraction with invariant culture, so "0.03" gives 3.
            // Text that doesn't parse gives 0.
            return double.TryParse(Gradient, NumberStyles.Float, CultureInfo.InvariantCulture, out gradient) ? gradient * 100d : 0d;
        }
    }

    public long ID
    {
        get => _ID;
        set => _ID = value;
    }

    internal LinkModel GetParentLink()
    {
        return _1To1Conn;
    }

    internal void SetParentLink(LinkModel value)
    {
        _1To1Conn = value;
    }

    /// <summary>
    /// Gets or sets if to evaluate and analysis for this link or not
    /// </summary>
    public bool IsEvaluated
    {
        get => _IsEvaluated;
        set => _IsEvaluated = value;
    }

    /// <summary>
    /// Gets or sets flag that specify if to calculate LC distance per lane or not
    /// </summary>
    public bool IsLaneChangeDistancePerLane
    {
        get => _IsLaneChangeDistancePerLane;
        set => _IsLaneChangeDistancePerLane = value;
    }

    /// <summary>
    /// Gets or sets if this link is ped zone or not
    /// </summary>
    public bool IsPedArea
    {
        get => _IsPedArea;
        set => _IsPedArea = value;
    }

    /// <summary>
    /// Gets or sets if to display label for this link or not
    /// </summary>
    public bool IsShowLabel
    {
        get => _IsShowLabel;
        set => _IsShowLabel = value;
    }

    /// <summary>
    /// Gets or sets if vehicle can be displayed on this link
    /// </summary>
    public bool ShowVehicle
    {
        get => _ShowVehicle;
        set => _ShowVehicle = value;
    }

    /// <summary>
    /// Sets the midpoint and its direction at half the link length.
    /// </summary>
    public void ComputeMidpoint()
    {
        // Length must already be set, because the midpoint and tangent are taken at Length / 2
        // along the polyline.
        SetMidpoint(RoadGeometry.GetCenterPoint(GetPolyline(), Length / 2));
        SetMidpointDirection(RoadGeometry.GetSafeTangent(GetPolyline(), Length / 2));
    }

    /// <summary>
    /// Gets the mid point of the link
    /// </summary>
    public Point GetMidpoint()
    {
        return _FromPoint;
    }

    /// <summary>
    /// Sets the mid point of the link
    /// </summary>
    /// <param name="p">Coordinate</param>
    public void SetMidpoint(Point p)
    {
        _FromPoint = p;
    }

    /// <summary>
    /// Gets the direction of the link at its mid point
    /// </summary>
    public Vector GetMidpointDirection()
    {
        return _FromVector;
    }

    /// <summary>
    /// Sets the direction of the link at its mid point
    /// </summary>
    /// <param name="v">Vector</param>
    public void SetMidpointDirection(Vector v)
    {
        _FromVector = v;
    }

    /// <summary>
    /// New dictionaries replace the old ones instead of clearing them, so dictionaries handed out
    /// earlier keep their contents. The new ones are then filled from the main distance maps.
    /// </summary>
    public void ResetStartEndMaps()
    {
        SetStartPoints(new Dictionary<int, Point>());
        SetStartVectors(new Dictionary<int, Vector>());

        FillStartEndMaps(GetStartPoints(),
                         GetStartVectors(),
                         GetMainDistanceMaps());
    }

    /// <summary>
    /// Records the center point and the direction of each offset point list.
    /// </summary>
    protected void FillStartEndMaps(Dictionary<int, Point> p, Dictionary<int, Vector> v, List<SortedList<double, Point>> OffsetPointList)
    {
        // Entry i receives the point and tangent that RoadGeometry returns for distance -1 on the
        // points of map i. Existing keys are overwritten, and keys beyond the map count are left
        // as they were.
        var i = 0;

        foreach (var pp in OffsetPointList)
        {
            var ltmp = pp.Values.ToList();

            var offsetPoint = RoadGeometry.GetCenterPoint(ltmp, -1d);

            var offsetVector = RoadGeometry.GetSafeTangent(ltmp, -1d);

            if (!p.ContainsKey(i))
            {
                p.Add(i, offsetPoint);
            }
            else
            {
                p[i] = offsetPoint;
            }

            if (!v.ContainsKey(i))
            {
                v.Add(i, offsetVector);
            }
            else
            {
                v[i] = offsetVector;
            }

            i++;
        }
    }

    public double GetLeftOffset()
    {
        return _LeftOffset;
    }

    public void SetLeftOffset(double value)
    {
        _LeftOffset = value;
    }

    public double GetRightOffset()
    {
        return _RightOffset;
    }

    public void SetRightOffset(double value)
    {
        _RightOffset = value;
    }

    public double LaneChangeDistance { get; set; } = 200d;

    /// <summary>
    /// Gets or sets the link lane change distance distribution ID for calculation.
    /// </summary>
    public int LaneChangeDistanceDistributionID { get; set; } = 0;

    /// <summary>
    /// Gets the lane change distance for calculation.
    /// Note: Connector use Link's value.
    /// </summary>
    public double? ConnectorLaneChangeDistance
    {
        // Only SegmentProfile instances report a value. Assignments are ignored because the setter
        // is empty; the same holds for the two properties below.
        get => this is SegmentProfile ? LaneChangeDistance : null;
        set { }
    }

    public bool? ConnectorLaneChangeDistancePerLane
    {
        get => !(this is SegmentProfile) ? default(bool?) : IsLaneChangeDistancePerLane;
        set { }
    }

    public int? ConnectorLaneChangeDistanceDistributionID
    {
        get => !(this is SegmentProfile) ? default(int?) : LaneChangeDistanceDistributionID;
        set { }
    }

    public LaneClosureSet LaneClosuresClass { get; set; } = new LaneClosureSet();

    public List<float> GetLanewidths()
    {
        return _Lanewidths;
    }

    public void SetLanewidths(List<float> value)
    {
        _Lanewidths = value;
    }

    /// <summary>
    /// Per-lane attribute ids, by lane index, that the network writer puts on lanes of files from
    /// version 1000; an id of 0 or a missing entry writes none. The file loader does not read them
    /// yet, so the list starts empty.
    /// </summary>
    public List<int> GetLaneAttributeIds()
    {
        return _LaneAttributeIds;
    }

    /// <summary>
    /// Gets the total link width in meters from lane width.
    /// </summary>
    public float GetTotalLaneWidth()
    {
        // Sums the forward widths. Example: widths 3.5, 3.5 and 3.25 give 10.25; an empty list
        // gives 0.
        float rtn = 0;

        foreach (var l in GetLanewidths())
        {
            rtn += l;
        }

        return rtn;
    }

    public List<float> GetLanewidthsBL()
    {
        return lanewidthsBL;
    }

    public void SetLanewidthsBL(List<float> value)
    {
        lanewidthsBL = value;
    }

    public float GetTotalLaneWidthBL()
    {
        float rtn = 0;

        foreach (var l in GetLanewidthsBL())
        {
            rtn += l;
        }

        return rtn;
    }

    public List<int> GetClosedLaneIDs()
    {
        return _ClosedLaneIDs;
    }

    public void SetClosedLaneIDs(List<int> value)
    {
        _ClosedLaneIDs = value;
    }

    public List<int> GetNoLeftLaneChangeLaneIDs()
    {
        return noLeftLaneChangeLaneIDs;
    }

    public void SetNoLeftLaneChangeLaneIDs(List<int> value)
    {
        noLeftLaneChangeLaneIDs = value;
    }

    public List<int> GetNoRightLaneChangeLaneIDs()
    {
        return noRightLaneChangeLaneIDs;
    }

    public void SetNoRightLaneChangeLaneIDs(List<int> value)
    {
        noRightLaneChangeLaneIDs = value;
    }

    /// <summary>
    /// per vehicle class rules
    /// </summary>
    public LaneClosureSet NoLeftLaneChangeVehicleClassbyLane { get; set; } = new LaneClosureSet();

    /// <summary>
    /// per vehicle class rules
    /// </summary>
    public LaneClosureSet NoRightLaneChangeVehicleClassbyLane { get; set; } = new LaneClosureSet();

    public Dictionary<int, bool> NoLeftLaneChangeForALLVehTypes { get; set; } = new Dictionary<int, bool>();
    public Dictionary<int, bool> NoRightLaneChangeForALLVehTypes { get; set; } = new Dictionary<int, bool>();
    /// <summary>
    /// Only an explicit true entry counts as a ban, and a missing key counts as allowed. The shape
    /// builders look these up with lane numbers.
    /// </summary>
    internal bool IsNoLeftLaneChange(int VehicleTypeID) =>
        NoLeftLaneChangeForALLVehTypes.TryGetValue(VehicleTypeID, out var noLeftRule) && noLeftRule;
    internal bool IsNoRightLaneChange(int VehicleTypeID) =>
        NoRightLaneChangeForALLVehTypes.TryGetValue(VehicleTypeID, out var noRightRule) && noRightRule;

    public List<Point> GetRightEdgePoints()
    {
        return _RightEdgePoints;
    }

    public void SetRightEdgePoints(List<Point> value)
    {
        _RightEdgePoints = value;
    }

    /// <summary>
    /// Approach sections along the link, keyed by their distance from its start.
    /// </summary>
    private readonly SortedList<double, ApproachDistance> _Approaches = new SortedList<double, ApproachDistance>();

    public SortedList<double, ApproachDistance> GetApproaches()
    {
        return _Approaches;
    }

    /// <summary>
    /// Gets or sets the lane distance of the link.
    /// </summary>
    public virtual double Length { get; set; }

    public string Level { get; set; }

    /// <summary>
    /// Gets the lane evaluation samples of this link
    /// </summary>
    public IReadOnlyDictionary<string, LaneSampleRecord> GetLinkSamples()
    {
        // Samples are keyed by the same formatted string that GetMetricValue builds from interval
        // start, segment index and lane. Without a network, the shared empty map is returned.
        return GetNetwork()?.Results.Links.GetLanes(ID) ?? _EMPTY_RESULT;
    }

    private TrafficState LinkEvalQuadAnalysisCache()
    {
        // Without a network, the undefined state is returned.
        return GetNetwork()?.Results.Links.GetSegmentResult(ID) ?? TrafficState.Undefined;
    }

    private void SetLinkEvalQuadAnalysisCache(double density, double volume, double speed)
    {
        // Needs a network, and always writes a complete state.
        GetNetwork().Results.Links.SetSegmentResult(ID, new TrafficState(density, volume, speed));
    }

    /// <summary>
    /// Gets or sets LinkEval Density of the previous dynamic assignment 
    /// </summary>
    public double LinkEvalDensity0
    {
        get => LinkEvalQuadAnalysisCache().Density;
        // Each setter reads the two other current values and writes all three back, so setting one
        // value never resets the others.
        internal set => SetLinkEvalQuadAnalysisCache(value, LinkEvalVolume0, LinkEvalSpeed0);
    }

    /// <summary>
    /// Gets or sets LinkEval Volume of the previous dynamic assignment 
    /// </summary>
    public double LinkEvalVolume0
    {
        get => LinkEvalQuadAnalysisCache().Volume;
        internal set => SetLinkEvalQuadAnalysisCache(LinkEvalDensity0, value, LinkEvalSpeed0);
    }

    /// <summary>
    /// Gets or sets LinkEval Speed of the previous dynamic assignment 
    /// </summary>
    public double LinkEvalSpeed0
    {
        get => LinkEvalQuadAnalysisCache().Speed;
        internal set => SetLinkEvalQuadAnalysisCache(LinkEvalDensity0, LinkEvalVolume0, value);
    }

    /// <summary>
    /// Splits the link and, when lane samples exist, each lane into pieces at the evaluation segment starts of the given interval.
    /// </summary>
    public void BuildLaneShapes(int startTime)
    {
        var hasLaneSamples = false;
        SetMainDistanceMaps(new List<SortedList<double, Point>>());
        var currentLane = 0;

        // Lane 1 samples in this interval mean per-lane results exist; lane pieces are then built
        // as well, and the lane geometries are reset. Otherwise only the link-level samples stored
        // under lane 0 are used, and the lane geometries keep their old contents.
        if (GetLinkSamples().Values.Any(x => x.StartTime == startTime && x.LaneID == 1))
        {
            currentLane = 1;
            hasLaneSamples = true;
            SetLaneGeometries(new List<List<List<Point>>>());
        }
        else
        {
            currentLane = 0;
        }

        // Every filtered sample shares one lane, so the ordering keeps the samples in their source
        // order.
        var ordered = GetLinkSamples().Values
            .Where(x => x.StartTime == startTime && x.LaneID == currentLane)
            .OrderBy(x => x.LaneID);
        // Segment starts are converted to metres when the network uses imperial short distances,
        // and duplicates are removed. The pieces follow the sample order.
        var distances = ordered
            .Select(x => UnitConverter.ToMetersIfImperial(x.SegStartDistance, GetNetwork().ShortDistanceUnit))
            .Distinct()
            .ToList();
        var count = distances.Count();

        for (var i = 0; i < count; i++)
        {
            var from = distances[i];
            // Each piece runs to the next start, and the last one runs to Length and the polyline
            // end. Example: starts 0, 150 and 300 on a 420 m link give pieces 0–150, 150–300 and
            // 300–420.
            var to = i < count - 1 ? distances[i + 1] : Length;
            var start = GetPointAtDistance(from);
            var end = i < count - 1 ? GetPointAtDistance(to) : GetEndPoint();
            AddDistanceMap(GetMainDistanceMaps(), start, end, from, to);
        }

        if (hasLaneSamples)
        {
            // Lane pieces use indexes 0 to NumofLanes - 1, while samples number lanes from 1.
            // GetLaneShapes and GetLaneDistanceMaps must already hold every lane, as RebuildShapes
            // builds them.
            for (currentLane = 0; currentLane < NumofLanes; currentLane++)
            {
                var geometries = new List<List<Point>>();

                for (var j = 0; j < count; j++)
                {
                    var shape = GetLaneShapes()[currentLane];
                    var from = distances[j];
                    var to = j < count - 1 ? distances[j + 1] : Length;
                    var start = GetLanePoint(from, currentLane);
                    // The last piece ends at the final point of the lane shape instead of a point
                    // looked up by distance.
                    var end = j < count - 1 ? GetLanePoint(to, currentLane) : shape[shape.Count - 1];
                    AddLaneShape(geometries, start, end, from, to, currentLane);
                }

                GetLaneGeometries().Add(geometries);
            }
        }
    }

    /// <summary>
    /// A lane piece is its start, then the lane vertices whose distance lies strictly between from
    /// and to, then its end. Vertices exactly at a bound are left out because start and end already
    /// stand there.
    /// </summary>
    protected void AddLaneShape(List<List<Point>> shapes, Point start, Point end, double from, double to, int lane)
    {
        var points = new List<Point>();
        points.Add(start);

        foreach (var entry in GetLaneDistanceMaps()[lane])
        {
            if (entry.Key > from && entry.Key < to)
            {
                points.Add(entry.Value);
            }
        }

        points.Add(end);
        shapes.Add(points);
    }

    /// <summary>
    /// from and to must differ, because SortedList.Add throws on a duplicate key. Interior vertices
    /// lie strictly between the two bounds, so they can't clash with either.
    /// </summary>
    public void AddDistanceMap(List<SortedList<double, Point>> maps, Point start, Point end, double from, double to)
    {
        var map = new SortedList<double, Point>();
        map.Add(from, start);
        map.Add(to, end);

        foreach (var entry in GetDistancePoints())
        {
            if (entry.Key > from && entry.Key < to)
            {
                map.Add(entry.Key, entry.Value);
            }
        }

        maps.Add(map);
    }

    /// <summary>
    /// Gets density, volume and speed of one lane for the given interval, weighted by segment length.
    /// </summary>
    private List<double> ComputeLaneEval(IEnumerable<LaneSampleRecord> samples, int startTime, int laneId)
    {
        try
        {
            var laneSamples = samples
                .Where(x => x.StartTime == startTime && x.LaneID == laneId)
                .OrderBy(x => x.LaneID)
                .ToList();
            // Segment lengths are the weights, so density and volume become length-weighted means.
            var weights = laneSamples.Select(x => (double)x.SegLength).ToList();
            var densities = laneSamples.Select(x => x.Density);
            var volumes = laneSamples.Select(x => x.Volume);
            var speeds = laneSamples.Select(x => x.Speed);

            var weightedDensity = densities.Select((value, index) => value * weights[index]).Sum();
            var weightedVolume = volumes.Select((value, index) => value * weights[index]).Sum();
            var weightedSpeed = speeds.Select((value, index) => value.GetValueOrDefault() * weights[index]).Sum();
            var speedWeight = speeds.Select((value, index) => value.HasValue ? weights[index] : 0d).Sum();
            var totalWeight = weights.Sum();

            // When this lane has no samples in the interval, or their total length is zero, the
            // result is 0 density, 0 volume and NaN speed.
            if (weights.Count == 0 || totalWeight <= 0d)
            {
                return new List<double> { 0d, 0d, double.NaN };
            }

            var density = weightedDensity / totalWeight;
            var volume = weightedVolume / totalWeight;
            // Speed is volume divided by density when density is positive. Otherwise it is the
            // length-weighted mean of the segments that have a speed, and NaN when none do.
            // Example: segments of 100 and 300 with densities 10 and 20 and volumes 1000 and 1200
            // give density 7000 / 400 = 17.5, volume 460000 / 400 = 1150 and speed 460000 / 7000 ≈
            // 65.7.
            var speed = weightedDensity > 0d
                ? weightedVolume / weightedDensity
                : speedWeight > 0d ? weightedSpeed / speedWeight : double.NaN;

            return new List<double> { density, volume, speed };
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as an InvalidDataException naming the link and lane, with
            // the original exception kept as the inner exception.
            throw new InvalidDataException(string.Format(RuntimeGuard.Lookup(1924140163), ID, laneId, ex.Message), ex);
        }
    }

    public bool TryGetLaneIndex(int index, out int laneDistance)
    {
        laneDistance = 0;

        // Fails for indexes outside the main distance maps, so BuildLaneShapes must have run for
        // the interval.
        if (index < 0 || index >= GetMainDistanceMaps().Count)
        {
            return false;
        }

        laneDistance = GetLaneDistance(index);
        return true;
    }

    public int GetLaneDistance(int index)
    {
        // The first key of a segment's map is its start distance in metres; an empty map gives 0.
        var distance = GetMainDistanceMaps()[index].FirstOrDefault().Key;

        // When the unit is 1, the distance is converted to feet and rounded. The result is then
        // truncated to int. Example: 152.4 m gives 500.
        if (GetNetwork().ShortDistanceUnit == 1)
        {
            distance = Math.Round(UnitConverter.MetersToFeet(distance));
        }

        return (int)distance;
    }

    /// <summary>
    /// Gets the element(Density, Speed, Volume) of the given interval, lane and segment.
    /// </summary>
    public double GetMetricValue(EvalMetric metric, int laneId, int startTime, int segmentIndex)
    {
        // The key combines interval start, segment index and lane in the looked-up format that the
        // result store uses.
        var key = string.Format(RuntimeGuard.Lookup(1924482289), startTime, segmentIndex, laneId);

        if (GetLinkSamples().ContainsKey(key))
        {
            var sample = GetLinkSamples()[key];

            switch (metric)
            {
                case EvalMetric.Density:
                    return sample.Density;
                case EvalMetric.Speed:
                    // A missing speed reads as NaN.
                    return sample.Speed.GetValueOrDefault(double.NaN);
                case EvalMetric.Volume:
                    return sample.Volume;
                default:
                    return 0d;
            }
        }

        // A missing segment other than the first has no fallback and reads as NaN.
        if (segmentIndex > 0)
        {
            return double.NaN;
        }

        // For segment 0, a missing key falls back to all samples of this interval and lane. The
        // query is deferred, so it runs again on each Count and Sum below.
        var samples = GetLinkSamples().Values.Where(x => x.StartTime == startTime && x.LaneID == laneId);

        switch (metric)
        {
            case EvalMetric.Density:
                {
                    if (samples != null && samples.Count() > 0)
                    {
                        // The densities of all matching samples are summed, not averaged.
                        return samples.Select(x => x.Density).Sum();
                    }

                    // With no samples, an issue is recorded on the network and 0 is returned.
                    AppUtilities.AddIssueRecord(GetNetwork(), RuntimeGuard.Lookup(1924140092), string.Format(RuntimeGuard.Lookup(1924140070), startTime), RuntimeGuard.Lookup(1924140037),
                        default(Point), default(RoutingEnums.ZoneType?), default(long?), default(long?), default(long?),
                        null, false, null, default(IssueSeverity), null);
                    return 0d;
                }
            case EvalMetric.Speed:
                {
                    var withSpeed = samples.Where(x => x.Speed.HasValue).ToList();
                    var densitySum = samples.Sum(x => x.Density);
                    var flowSpeedSum = withSpeed.Sum(x => x.Speed.Value * x.Volume);
                    var volumeSum = samples.Sum(x => x.Volume);

                    // Speed is the summed volume over the summed density when density is positive.
                    // Failing that, it is the volume-weighted mean of the known speeds, then
                    // the mean of the raw speeds, and NaN with no samples.
                    // Example: volumes 900 and 700 over densities 12 and 8 give 1600 / 20 = 80.
                    if (densitySum > 0d)
                    {
                        return volumeSum / densitySum;
                    }

                    if (volumeSum > 0d && withSpeed.Count > 0)
                    {
                        return flowSpeedSum / volumeSum;
                    }

                    if (samples != null && samples.Count() > 0)
                    {
                        return samples.Select(x => x.Speed).Average().GetValueOrDefault(double.NaN);
                    }

                    return double.NaN;
                }
            case EvalMetric.Volume:
                {
                    if (samples != null && samples.Count() > 0)
                    {
                        return samples.Select(x => x.Volume).Sum();
                    }

                    AppUtilities.AddIssueRecord(GetNetwork(), RuntimeGuard.Lookup(1924140092), string.Format(RuntimeGuard.Lookup(1924140149), startTime), RuntimeGuard.Lookup(1924140037),
                        default(Point), default(RoutingEnums.ZoneType?), default(long?), default(long?), default(long?),
                        null, false, null, default(IssueSeverity), null);
                    return 0d;
                }
        }

        return 0d;
    }

    public void SetLinkResult(int index, IAnalysisCommand command)
    {
        GetNetwork()?.Results.Links.ComputeConnector(this, index, command);
    }

    /// <summary>
    /// Gets the traffic state of the link for the given interval, summed over the lanes when lane samples exist.
    /// </summary>
    internal TrafficState ComputeLinkEval(IEnumerable<LaneSampleRecord> samples, int startTime)
    {
        // Materialised once, so the scans below don't enumerate the source again.
        var list = samples.ToList();

        // Without any sample of this interval, the state is undefined.
        if (!list.Any(x => x.StartTime == startTime))
        {
            return TrafficState.Undefined;
        }

        // The lane 1 test looks at every interval in the list, not only startTime.
        if (list.Any(x => x.LaneID == 1))
        {
            var densities = new List<double>();
            var volumes = new List<double>();
            var speeds = new List<double>();

            // Lanes 1 to NumofLanes are evaluated one by one, and their densities and volumes are
            // summed across lanes.
            for (var lane = 1; lane <= NumofLanes; lane++)
            {
                var values = ComputeLaneEval(list, startTime, lane);
                densities.Add(values[0]);
                volumes.Add(values[1]);
                speeds.Add(values[2]);
            }

            var totalDensity = densities.Sum();
            var totalVolume = volumes.Sum();
            var weightedSpeed = speeds.Select((value, index) => value * volumes[index]).Sum();
            // Speed across lanes is weighted by lane volume. When no lane carries volume, the
            // lanes' non-NaN speeds are averaged instead.
            var averageSpeed = totalVolume > 0d
                ? weightedSpeed / totalVolume
                : speeds.Select(value => double.IsNaN(value) ? (double?)null : value).Average().GetValueOrDefault(double.NaN);

            // Speed is total volume over total density when density is positive. Example: lanes
            // with densities 12 and 8 and volumes 900 and 700 give density 20, volume 1600 and
            // speed 80.
            return new TrafficState(totalDensity, totalVolume, totalDensity > 0d ? totalVolume / totalDensity : averageSpeed);
        }

        // Without lane samples, the link-level samples under lane 0 give the state.
        var linkValues = ComputeLaneEval(list, startTime, 0);
        return new TrafficState(linkValues[0], linkValues[1], linkValues[2]);
    }

    /// <summary>
    /// Clears the collections in place, so lists already held by callers are emptied as well.
    /// </summary>
    internal void ClearGeometry()
    {
        GetMainDistanceMaps().Clear();
        GetLaneGeometries().Clear();
        GetStartPoints().Clear();
        GetStartVectors().Clear();
    }

    public string Name
    {
        get => _Name;
        set => _Name = value;
    }

    public VISSIMNetwork GetNetwork()
    {
        return _VISSIMNetwork_Obj;
    }

    public void SetNetwork(VISSIMNetwork value)
    {
        _VISSIMNetwork_Obj = value;
    }

    public string GetLinkTypeCode()
    {
        return _xmlns;
    }

    public void SetLinkTypeCode(string value)
    {
        _xmlns = value;
    }

    /// <summary>
    /// Lane loops rely on the width, shape and distance lists holding at least this many entries.
    /// </summary>
    public int NumofLanes
    {
        get => _NumofLanes;
        set => _NumofLanes = value;
    }

    public List<Point> GetOutlinePoints()
    {
        return _OffsetLeftPlanePointList;
    }

    public void SetOutlinePoints(List<Point> value)
    {
        _OffsetLeftPlanePointList = value;
    }

    public List<Point> GetInnerOutline()
    {
        return _OffsetRightPlanePointList;
    }

    public void SetInnerOutline(List<Point> value)
    {
        _OffsetRightPlanePointList = value;
    }

    public List<VISSIMRouteEndMarker> GetRouteEndMarkers()
    {
        return _RouteEndPoints;
    }

    public void SetRouteEndMarkers(List<VISSIMRouteEndMarker> value)
    {
        _RouteEndPoints = value;
    }

    public Dictionary<int, Point> GetStartPoints()
    {
        return _OffsetPoints;
    }

    public void SetStartPoints(Dictionary<int, Point> value)
    {
        _OffsetPoints = value;
    }

    public Dictionary<int, Vector> GetStartVectors()
    {
        return _OffsetVectors;
    }

    public void SetStartVectors(Dictionary<int, Vector> value)
    {
        _OffsetVectors = value;
    }

    public Dictionary<int, Point> GetEndPoints()
    {
        return _OffsetPoints_FromBL;
    }

    public void SetEndPoints(Dictionary<int, Point> value)
    {
        _OffsetPoints_FromBL = value;
    }

    public Dictionary<int, Vector> GetEndVectors()
    {
        return _OffsetVectors_FromBL;
    }

    public void SetEndVectors(Dictionary<int, Vector> value)
    {
        _OffsetVectors_FromBL = value;
    }

    /// <summary>
    /// Gets all vehicle volumes assigned to this link by key
    /// </summary>
    public IReadOnlyDictionary<int, VehicleVolumes> GetVolumeByKey()
    {
        // Keyed volumes from the network demand, or the shared empty map when there is no network
        // or demand.
        return GetNetwork()?.Demand?.GetLaneVolumes(ID) ?? _EMPTY_DEMAND_MAP;
    }

    /// <summary>
    /// Gets the source demand assigned to this link by key
    /// </summary>
    public IReadOnlyDictionary<int, Dictionary<string, double>> GetRouteDemands()
    {
        return GetNetwork()?.Demand?.GetLaneCompositions(ID) ?? _EMPTY_SOURCE_PATTERN_DEMAND;
    }

    public float Surcharge1 { get => _Surcharge1; set => _Surcharge1 = value; }
    public float Surcharge2 { get => _Surcharge2; set => _Surcharge2 = value; }

    public double Thickness { get => _Thickness; set => _Thickness = value; }

    // Values of the legacy text network file that the text reader keeps as read: the label
    // position, the whole record line, the option text after a connector's behaviour type and the
    // closing flag of a link's behaviour line.
    private double _LabelX;
    private double _LabelY;
    private string _RawLine;
    private string _OptionText;
    private bool _TrailingFlag;

    public void SetLabelX(double value) => _LabelX = value;

    public void SetLabelY(double value) => _LabelY = value;

    public void SetRawLine(string value) => _RawLine = value;

    public void SetOptionText(string value) => _OptionText = value;

    public void SetTrailingFlag(bool value) => _TrailingFlag = value;

    /// <summary>
    /// Clears the shared entry collection, then adds each source of this key with its volume and
    /// route name. A missing or null key leaves the collection empty. Every call returns the same
    /// instance.
    /// </summary>
    public DetectorCollection GetDemandEntriesForKey(int key)
    {
        GetDemandEntries().Clear();

        Dictionary<string, double> sources;
        if (!GetRouteDemands().TryGetValue(key, out sources) || sources == null)
        {
            return GetDemandEntries();
        }

        foreach (var source in sources)
        {
            GetDemandEntries().Add(new VolumeSource(source.Key, source.Value, GetRouteNameForSource(source.Key)));
        }

        return GetDemandEntries();
    }

    /// <summary>
    /// Create Demand List
    /// </summary>
    public void RebuildDemandEntries(SignalTimings timings)
    {
        GetDemandEntries().Clear();

        // Per-source demand is used when the network holds valid demand, that demand is not
        // calculated by segment, and compositions exist. Each source's volume is its sum over
        // vehicle types.
        if (GetNetwork().HasValidDemandVolume && !GetNetwork().DemandVolumeCalculatedBySegment && GetDemandVolumesBySource() != null)
        {
            foreach (var source in GetDemandVolumesBySource())
            {
                GetDemandEntries().Add(new VolumeSource(source.Key, source.Value.Values.Sum(), GetRouteNameForSource(source.Key)));
            }
        }
        else
        {
            // Otherwise each vehicle input on this link becomes an entry named by a looked-up
            // prefix and the input ID.
            foreach (var input in GetNetwork().GetVehicleInputs(this, timings))
            {
                GetDemandEntries().Add(new VolumeSource(RuntimeGuard.Lookup(1924140137) + input.ID.ToString(), input.Volume));
            }

            foreach (var marker in GetRouteEndMarkers())
            {
                var routeKey = new RouteKey(RoutingEnums.ZoneType.Static, marker.RouteDecisionID, marker.RouteID);

                // A route end marker adds an entry only for a static route whose decision exists,
                // starts on another link and still carries available volume.
                if (GetNetwork().StaticRoutingDecisions.ContainsKey(marker.RouteDecisionID)
                    && GetNetwork().StaticRoutingDecisions[marker.RouteDecisionID].StartLinkID != ID
                    && marker.AvailableVolumebyVT.TotalVolume > 0d
                    && marker.RoutingType == RoutingEnums.ZoneType.Static)
                {
                    GetDemandEntries().Add(new VolumeSource(routeKey.ToString(), marker.AvailableVolumebyVT.TotalVolume, GetNetwork().GetRouteName(routeKey)));
                }
            }
        }
    }

    private string GetRouteNameForSource(string source)
    {
        RouteKey routeKey;
        // The route name is an empty string when the source text doesn't parse as a route key.
        return RouteKey.TryParseDemandSource(source, out routeKey) ? GetNetwork().GetRouteName(routeKey) : string.Empty;
    }

    public double GetEndAngle()
    {
        var count = GetPolyline().Count;
        // Gives the angle between the first and the last segment direction, in degrees as
        // Vector.AngleBetween returns them, signed within ±180. Indexes are clamped, so a
        // two-point line gives 0.
        var startDirection = GetPointByIndex(1) - GetPointByIndex(0);
        var endDirection = GetPointByIndex(count - 1) - GetPointByIndex(count - 2);
        return Vector.AngleBetween(startDirection, endDirection);
    }

    public void ResetOwnVolumeVehicleTypes(List<VISSIMVehicleType> vehicleTypes)
    {
        GetOwnVolume().ResetToVehicleTypes(vehicleTypes);
    }

    public int GetSegmentIndexAt(double distance, bool fromStart)
    {
        return RoadGeometry.GetSegmentIndexAtDistance(GetPolyline(), distance, fromStart);
    }

    public Point GetPointAtDistance(double distance)
    {
        return RoadGeometry.GetPointAtDistance(GetPolyline(), distance);
    }

    public double GetDistanceToPoint(Point point)
    {
        // Measures along the centreline up to the point's projection on its nearest segment. The
        // result is the length up to that segment plus the distance from its first vertex to the
        // projection. Example: polyline (0,0), (10,0), (10,10) and point (12,4) project to (10,4)
        // on segment 1, giving 10 + 4 = 14.
        var closest = FindClosestSegment(point);
        return GetDistanceAlong(closest.Item1, closest.Item2);
    }

    public double GetDistanceAlong(int segmentIndex, Point point)
    {
        var distance = GetDistanceToSegment(segmentIndex);
        return distance + RoadGeometry.GetDistance(GetPolyline()[segmentIndex], point);
    }

    public double GetDistanceToSegment(int segmentIndex)
    {
        var distance = 0d;

        // Sums the lengths of the segments before segmentIndex; index 0 gives 0.
        for (var i = 0; i < segmentIndex; i++)
        {
            distance += RoadGeometry.GetDistance(GetPolyline()[i], GetPolyline()[i + 1]);
        }

        return distance;
    }

    public Tuple<int, Point, double> FindClosestSegment(Point point)
    {
        // A tie keeps the earlier segment because the comparison is strict. With fewer than two
        // points, the result is index 0, the origin and double.MaxValue.
        var minDistance = double.MaxValue;
        var closestIndex = 0;
        var closestPoint = new Point(0d, 0d);

        for (var i = 0; i < GetPolyline().Count - 1; i++)
        {
            Point projected;
            var distance = RoadGeometry.GetDistanceToSegment(point, GetPolyline()[i], GetPolyline()[i + 1], out projected);

            if (minDistance > distance)
            {
                minDistance = distance;
                closestIndex = i;
                closestPoint = projected;
            }
        }

        return Tuple.Create(closestIndex, closestPoint, minDistance);
    }

    public Point GetLanePoint(double distance, int lane)
    {
        var point = GetPointAtDistance(distance);
        return GetLaneOffsetPoint(point, distance, lane);
    }

    public Point GetPointByIndex(int index)
    {
        // Out-of-range indexes clamp to the first or last vertex, but the polyline still needs at
        // least one point.
        if (index < 0)
        {
            index = 0;
        }
        else if (index > GetPolyline().Count - 1)
        {
            index = GetPolyline().Count - 1;
        }

        return GetPolyline()[index];
    }

    public virtual int GetConnectorIndex(double distance, bool fromStart)
    {
        // Base links answer 0 for every distance; the method is virtual, so subclasses may
        // override it.
        return 0;
    }

    public void BuildDistanceMaps()
    {
        // Appends to the existing map rather than rebuilding it. Example: (0,0), (3,4), (3,10)
        // give keys 0, 5 and 11.
        var distance = 0d;

        for (var i = 0; i < GetPolyline().Count - 1; i++)
        {
            AddDistancePoint(GetDistancePoints(), distance, GetPolyline()[i]);
            distance += RoadGeometry.GetDistance(GetPointByIndex(i), GetPointByIndex(i + 1));
        }

        AddDistancePoint(GetDistancePoints(), distance, GetPointByIndex(GetPolyline().Count - 1));
    }

    private static void AddDistancePoint(SortedList<double, Point> map, double distance, Point point)
    {
        // Skips a distance that is already present, since SortedList.Add would throw on it.
        // Repeated vertices therefore keep their first point.
        if (!map.ContainsKey(distance))
        {
            map.Add(distance, point);
        }
    }

    public void BuildLaneDistanceMaps()
    {
        // Appends one map per lane, so the list must be emptied first, as RebuildShapes does.
        // Every lane must have a shape.
        for (var lane = 0; lane < NumofLanes; lane++)
        {
            var distance = 0d;
            var shape = GetLaneShapes()[lane];
            var map = new SortedList<double, Point>();

            for (var i = 0; i < shape.Count - 1; i++)
            {
                AddDistancePoint(map, distance, shape[i]);
                distance += RoadGeometry.GetDistance(shape[i], shape[i + 1]);
            }

            AddDistancePoint(map, distance, shape[shape.Count - 1]);
            GetLaneDistanceMaps().Add(map);
        }
    }

    public List<double> GetStartLaneDistances(int startTime)
    {
        // Returns the segment start distances in metres for the interval, taken from lane 1 when
        // present and from lane 0 otherwise, and null when neither exists. Unlike BuildLaneShapes,
        // duplicates are kept, so the entries line up with GetSegmentLengths.
        List<double> distances = null;

        if (GetLinkSamples().Values.Any(x => x.StartTime == startTime && x.LaneID == 1))
        {
            distances = GetLinkSamples().Values
                .Where(x => x.StartTime == startTime && x.LaneID == 1)
                .OrderBy(x => x.LaneID)
                .Select(x => UnitConverter.ToMetersIfImperial(x.SegStartDistance, GetNetwork().ShortDistanceUnit))
                .ToList();
        }
        else if (GetLinkSamples().Values.Any(x => x.StartTime == startTime && x.LaneID == 0))
        {
            distances = GetLinkSamples().Values
                .Where(x => x.StartTime == startTime && x.LaneID == 0)
                .OrderBy(x => x.LaneID)
                .Select(x => UnitConverter.ToMetersIfImperial(x.SegStartDistance, GetNetwork().ShortDistanceUnit))
                .ToList();
        }

        return distances;
    }

    public List<double> GetSegmentLengths(int startTime)
    {
        // Same lane choice and metre conversion as GetStartLaneDistances, returning each segment's
        // length instead. It is null when the interval has no samples.
        List<double> lengths = null;

        if (GetLinkSamples().Values.Any(x => x.StartTime == startTime && x.LaneID == 1))
        {
            lengths = GetLinkSamples().Values
                .Where(x => x.StartTime == startTime && x.LaneID == 1)
                .OrderBy(x => x.LaneID)
                .Select(x => UnitConverter.ToMetersIfImperial(x.SegLength, GetNetwork().ShortDistanceUnit))
                .ToList();
        }
        else if (GetLinkSamples().Values.Any(x => x.StartTime == startTime && x.LaneID == 0))
        {
            lengths = GetLinkSamples().Values
                .Where(x => x.StartTime == startTime && x.LaneID == 0)
                .OrderBy(x => x.LaneID)
                .Select(x => UnitConverter.ToMetersIfImperial(x.SegLength, GetNetwork().ShortDistanceUnit))
                .ToList();
        }

        return lengths;
    }

    public void RebuildShapes(bool useBackwardWidths)
    {
        // Emptying the lists forces the build methods, which run only on empty lists, to recreate
        // the lane shapes without smoothing. The lane distance maps are then appended to a fresh
        // list. The outline and lane-change lists are only emptied here and are rebuilt on their
        // next build call.
        GetOutlinePoints().Clear();
        GetRightEdgePoints().Clear();
        GetInnerOutline().Clear();
        SetLaneShapes(new List<List<Point>>());
        SetLaneDistanceMaps(new List<SortedList<double, Point>>());
        SetLaneChangeShapes(new List<List<Point>>());
        BuildLaneGeometries(false, useBackwardWidths);
        BuildLaneDistanceMaps();
    }

    public Vector GetVectorAtIndex(int index)
    {
        return RoadGeometry.GetSegmentTangent(GetPolyline(), index);
    }

    public Vector GetVectorAtDistance(double distance)
    {
        return RoadGeometry.GetTangentAtDistance(GetPolyline(), distance);
    }

    /// <summary>
    /// Gets the point of the given lane beside a point of the centerline.
    /// </summary>
    public Point GetLaneOffsetPoint(Point point, double distance, int lane)
    {
        LaneGeometry geometry;

        // When a LaneGeometry can be made, it answers from the lane index and distance alone, and
        // point is ignored.
        if (lane >= 0 && lane < NumofLanes && LaneGeometry.TryCreate(this, out geometry))
        {
            return geometry.GetPointAtDistance(lane, distance);
        }

        if (NumofLanes == 1)
        {
            return point;
        }

        // Otherwise lane 0 lies left of the centreline by half the total width less half its own
        // width. Lane n lies right of lane 0 by half of lane 0, the full widths between them, and
        // half of lane n. Example: widths 3.5, 3.0 and 3.25 put lane 0 3.125 left, and lane 2
        // 6.375 right of lane 0, which is 3.25 right of the centreline.
        var firstOffset = GetTotalLaneWidth() / 2f - GetLanewidths()[0] / 2f;
        var direction = GetVectorAtDistance(distance);
        var firstLanePoint = RoadGeometry.OffsetPointByMode(point, direction, firstOffset, OffsetSide.Left);

        if (lane == 0)
        {
            return firstLanePoint;
        }

        var offset = GetLanewidths()[0] / 2f;
        for (var i = 1; i < lane; i++)
        {
            offset += GetLanewidths()[i];
        }

        offset += GetLanewidths()[lane] / 2f;
        return RoadGeometry.OffsetPointByMode(firstLanePoint, direction, offset, OffsetSide.Right);
    }

    /// <summary>
    /// Builds the center line of every lane.
    /// </summary>
    public void BuildLaneGeometries(bool smooth, bool useBackwardWidths)
    {
        LaneGeometry geometry;

        // Lane shapes are built only while the list is empty. With a LaneGeometry, each lane's
        // points come from it.
        if (!CollectionHelpers.HasItems(GetLaneShapes()) && LaneGeometry.TryCreate(this, out geometry))
        {
            for (var lane = 0; lane < NumofLanes; lane++)
            {
                GetLaneShapes().Add(geometry.GetLanePoints(lane));
            }
        }
        else if (!CollectionHelpers.HasItems(GetLaneShapes()))
        {
            foreach (var shape in GetLaneShapes())
            {
                shape.Clear();
            }

            GetLaneShapes().Clear();

            // Without a LaneGeometry, a single lane reuses the polyline instance itself, so edits
            // to one show in the other.
            if (NumofLanes == 1)
            {
                GetLaneShapes().Add(GetPolyline());
            }
            else
            {
                var firstLane = new List<Point>();
                double firstOffset = GetTotalLaneWidth() / 2f - GetLanewidths()[0] / 2f;

                // Backward widths are passed only when requested and the forward and backward
                // totals differ; otherwise -1 is passed in their place.
                if (useBackwardWidths && GetTotalLaneWidth() != GetTotalLaneWidthBL())
                {
                    double backwardOffset = GetTotalLaneWidthBL() / 2f - GetLanewidthsBL()[0] / 2f;
                    RoadGeometry.BuildOffsetPolyline(firstLane, GetPolyline(), firstOffset, OffsetSide.Left, smooth, backwardOffset);
                }
                else
                {
                    RoadGeometry.BuildOffsetPolyline(firstLane, GetPolyline(), firstOffset, OffsetSide.Left, smooth, -1d);
                }

                GetLaneShapes().Add(firstLane);

                // Other lanes are offset right from the first lane, using the same width sum as
                // GetLaneOffsetPoint. Outside the backward-width case they are never smoothed.
                for (var lane = 1; lane < NumofLanes; lane++)
                {
                    var offset = GetLanewidths()[0] / 2f;
                    for (var i = 1; i < lane; i++)
                    {
                        offset += GetLanewidths()[i];
                    }

                    offset += GetLanewidths()[lane] / 2f;
                    var lanePoints = new List<Point>();

                    if (useBackwardWidths && GetTotalLaneWidth() != GetTotalLaneWidthBL())
                    {
                        var backwardOffset = GetLanewidthsBL()[0] / 2f;
                        for (var i = 1; i < lane; i++)
                        {
                            backwardOffset += GetLanewidthsBL()[i];
                        }

                        backwardOffset += GetLanewidthsBL()[lane] / 2f;
                        RoadGeometry.BuildOffsetPolyline(lanePoints, firstLane, offset, OffsetSide.Right, smooth, backwardOffset);
                    }
                    else
                    {
                        RoadGeometry.BuildOffsetPolyline(lanePoints, firstLane, offset, OffsetSide.Right, false, -1d);
                    }

                    GetLaneShapes().Add(lanePoints);
                }
            }
        }
    }

    /// <summary>
    /// Builds the band whose width shows the demand volume of the link or of one key.
    /// </summary>
    public void BuildVolumeBand(double scale, bool perKey, int key)
    {
        var volume = 0d;

        // Per key, the band uses that key's volume. Otherwise it uses the link total, or the
        // absolute difference from the own volume when the band mode setting asks for differences.
        if (perKey)
        {
            volume = GetVolumeForKey(key);
        }
        else if (Settings.Default.VolumeBandwidthMode == VolumeBandwidthMode.Difference)
        {
            volume = Math.Abs(GetTotalVolumeOfVehicleTypes() - GetOwnTotalVolume());
        }
        else
        {
            volume = GetTotalVolumeOfVehicleTypes();
        }

        GetVolumeBandPoints().Clear();
        var points = new List<Point>();

        if (perKey)
        {
            // Half of the scaled volume goes to each side, so a volume of 1200 at scale 0.01 gives
            // a band 12 wide, 6 on each side. Per key, the band follows the side distance map of
            // that key, which must exist.
            RoadGeometry.BuildOffsetPolyline(points, GetSideDistanceMaps()[key].Values.ToList(), volume * (float)scale / 2d, OffsetSide.Left, false, -1d);
        }
        else
        {
            RoadGeometry.BuildOffsetPolyline(points, GetPolyline(), volume * (float)scale / 2d, OffsetSide.Left, false, -1d);
        }

        foreach (var point in points)
        {
            GetVolumeBandPoints().Add(point);
        }

        points = new List<Point>();

        if (perKey)
        {
            RoadGeometry.BuildOffsetPolyline(points, GetSideDistanceMaps()[key].Values.ToList(), volume * (float)scale / 2d, OffsetSide.Right, false, -1d);
        }
        else
        {
            RoadGeometry.BuildOffsetPolyline(points, GetPolyline(), volume * (float)scale / 2d, OffsetSide.Right, false, -1d);
        }

        // Reversing the right side makes the left and right lines form one closed ring.
        points.Reverse();

        foreach (var point in points)
        {
            GetVolumeBandPoints().Add(point);
        }
    }

    /// <summary>
    /// Builds the lines between the lanes and the markings of one-sided lane change bans.
    /// </summary>
    public void BuildLaneChangeShapes(bool smooth, bool useBackwardWidths)
    {
        // The marking lines sit 0.4 either side of a boundary.
        var markingOffset = 0.4;
        LaneGeometry geometry;

        // Built only while the boundary list is empty; LaneChangeShapes is cleared before either
        // branch fills it.
        if (!CollectionHelpers.HasItems(GetLaneChangeShapes()) && LaneGeometry.TryCreate(this, out geometry))
        {
            LaneChangeShapes.Clear();

            for (var lane = 1; lane < NumofLanes; lane++)
            {
                GetLaneChangeShapes().Add(geometry.GetOffsetPoints(lane, 0d));
                // Boundary number lane lies between lanes lane and lane + 1, numbered from 1. A
                // marking pair is added only when exactly one direction is banned, either through
                // a class rule or through an all-types rule.
                var noLeft = NoLeftLaneChangeVehicleClassbyLane.HasLane(lane) || IsNoLeftLaneChange(lane);
                var noRight = NoRightLaneChangeVehicleClassbyLane.HasLane(lane + 1) || IsNoRightLaneChange(lane + 1);

                if (noLeft ^ noRight)
                {
                    LaneChangeShapes.Add(lane, Tuple.Create(geometry.GetOffsetPoints(lane, -markingOffset), geometry.GetOffsetPoints(lane, markingOffset)));
                }
            }
        }
        else if (!CollectionHelpers.HasItems(GetLaneChangeShapes()))
        {
            foreach (var shape in GetLaneChangeShapes())
            {
                shape.Clear();
            }

            GetLaneChangeShapes().Clear();
            LaneChangeShapes.Clear();

            // Boundaries need at least two lanes. The left edge list that BuildOutlinePoints also
            // fills is cleared and rebuilt here as the base line for the offsets.
            if (NumofLanes > 1)
            {
                GetInnerOutline().Clear();

                if (useBackwardWidths && GetTotalLaneWidth() != GetTotalLaneWidthBL())
                {
                    RoadGeometry.BuildOffsetPolyline(GetInnerOutline(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Left, smooth, (double)(GetTotalLaneWidthBL() / 2f));
                }
                else
                {
                    RoadGeometry.BuildOffsetPolyline(GetInnerOutline(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Left, smooth, -1d);
                }

                for (var lane = 1; lane < NumofLanes; lane++)
                {
                    var noLeft = NoLeftLaneChangeVehicleClassbyLane.HasLane(lane) || IsNoLeftLaneChange(lane);
                    var noRight = NoRightLaneChangeVehicleClassbyLane.HasLane(lane + 1) || IsNoRightLaneChange(lane + 1);
                    var line = new List<Point>();
                    var leftLine = new List<Point>();
                    var rightLine = new List<Point>();

                    // A boundary's offset from the left edge is the sum of the widths of the lanes
                    // before it. Example: widths 3.5 and 3.0 put boundary 1 at 3.5, with markings
                    // at 3.1 and 3.9.
                    var offset = 0f;
                    for (var i = 0; i < lane; i++)
                    {
                        offset += GetLanewidths()[i];
                    }

                    if (useBackwardWidths && GetTotalLaneWidth() != GetTotalLaneWidthBL())
                    {
                        var backwardOffset = 0f;
                        for (var i = 0; i < lane; i++)
                        {
                            backwardOffset += GetLanewidthsBL()[i];
                        }

                        RoadGeometry.BuildOffsetPolyline(line, GetInnerOutline(), offset, OffsetSide.Right, smooth, backwardOffset);

                        if (noLeft ^ noRight)
                        {
                            RoadGeometry.BuildOffsetPolyline(leftLine, GetInnerOutline(), offset - markingOffset, OffsetSide.Right, smooth, backwardOffset - markingOffset);
                            RoadGeometry.BuildOffsetPolyline(rightLine, GetInnerOutline(), offset + markingOffset, OffsetSide.Right, smooth, backwardOffset + markingOffset);
                            LaneChangeShapes.Add(lane, Tuple.Create(leftLine, rightLine));
                        }
                    }
                    else
                    {
                        RoadGeometry.BuildOffsetPolyline(line, GetInnerOutline(), offset, OffsetSide.Right, false, -1d);

                        if (noLeft ^ noRight)
                        {
                            RoadGeometry.BuildOffsetPolyline(leftLine, GetInnerOutline(), offset - markingOffset, OffsetSide.Right, false, -1d);
                            RoadGeometry.BuildOffsetPolyline(rightLine, GetInnerOutline(), offset + markingOffset, OffsetSide.Right, false, -1d);
                            LaneChangeShapes.Add(lane, Tuple.Create(leftLine, rightLine));
                        }
                    }

                    GetLaneChangeShapes().Add(line);
                }
            }
        }
    }

    /// <summary>
    /// Builds the outline polygon of the link from its two edges.
    /// </summary>
    public void BuildOutlinePoints(bool smooth, bool useBackwardWidths)
    {
        LaneGeometry geometry;

        // Built only while the outline is empty. With a LaneGeometry, half the forward and
        // backward total widths give the right edge and their negatives give the left edge. The
        // outline is then the left edge followed by the right edge reversed.
        if (!CollectionHelpers.HasItems(GetOutlinePoints()) && LaneGeometry.TryCreate(this, out geometry))
        {
            SetRightEdgePoints(geometry.GetPoints((double)(GetTotalLaneWidth() / 2f), (double)(GetTotalLaneWidthBL() / 2f)));
            SetInnerOutline(geometry.GetPoints((double)(-GetTotalLaneWidth() / 2f), (double)(-GetTotalLaneWidthBL() / 2f)));
            GetOutlinePoints().AddRange(GetInnerOutline());
            GetOutlinePoints().AddRange(GetRightEdgePoints().AsEnumerable().Reverse());
        }
        else if (!CollectionHelpers.HasItems(GetOutlinePoints()))
        {
            GetOutlinePoints().Clear();
            GetRightEdgePoints().Clear();
            GetInnerOutline().Clear();

            // Backward widths are used only when requested and the forward and backward totals
            // differ.
            if (useBackwardWidths && GetTotalLaneWidth() != GetTotalLaneWidthBL())
            {
                RoadGeometry.BuildOffsetPolyline(GetInnerOutline(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Left, smooth, (double)(GetTotalLaneWidthBL() / 2f));
                RoadGeometry.BuildOffsetPolyline(GetRightEdgePoints(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Right, smooth, (double)(GetTotalLaneWidthBL() / 2f));
            }
            else
            {
                RoadGeometry.BuildOffsetPolyline(GetInnerOutline(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Left, smooth, -1d);
                RoadGeometry.BuildOffsetPolyline(GetRightEdgePoints(), GetPolyline(), (double)(GetTotalLaneWidth() / 2f), OffsetSide.Right, smooth, -1d);
            }

            foreach (var point in GetInnerOutline())
            {
                GetOutlinePoints().Add(point);
            }

            // Added in reverse, so the outline runs out along one edge and back along the other.
            for (var i = GetRightEdgePoints().Count - 1; i >= 0; i--)
            {
                GetOutlinePoints().Add(GetRightEdgePoints()[i]);
            }
        }
    }

    public Dictionary<string, string> UserDefinedAttributes
    {
        get => _UserDefinedAttributes;
        set => _UserDefinedAttributes = value;
    }

    /// <summary>
    /// Gets one object per lane, keeping the existing ones.
    /// </summary>
    public List<object> GetLaneObjects()
    {
        // Resizes only when the count differs from the lane count. Extra objects are dropped from
        // the end and missing ones are appended as new objects, so existing instances survive.
        // Example: three objects and two lanes keep the first two.
        if (_LaneObjects == null || _LaneObjects.Count != NumofLanes)
        {
            var objects = _LaneObjects == null ? new List<object>() : _LaneObjects.Take(NumofLanes).ToList();

            while (objects.Count < NumofLanes)
            {
                objects.Add(new object());
            }

            _LaneObjects = objects;
        }

        return _LaneObjects;
    }

    public void SetLaneObjects(List<object> value)
    {
        _LaneObjects = value;
    }

    public override string ToString()
    {
        // Joins the main attributes with one looked-up separator.
        return string.Concat(new[]
        {
            ID.ToString(), RuntimeGuard.Lookup(1924639647),
            Name, RuntimeGuard.Lookup(1924639647),
            Length.ToString(), RuntimeGuard.Lookup(1924639647),
            LinkBehaviorTypeID.ToString(), RuntimeGuard.Lookup(1924639647),
            DisplayTypeID.ToString(), RuntimeGuard.Lookup(1924639647),
            Gradient, RuntimeGuard.Lookup(1924639647),
            NumofLanes.ToString(), RuntimeGuard.Lookup(1924639647),
            LaneClosuresClass.LanePropertyString, RuntimeGuard.Lookup(1924639647),
            IsEvaluated.ToString()
        });
    }

    public string GetTypeLabel()
    {
        return RuntimeGuard.Lookup(1924140127);
    }

    /// <summary>
    /// Checks whether every lane of the link is closed for the given vehicle classes.
    /// </summary>
    public bool IsValidLaneSpec(string spec)
    {
        // Splitting with a null separator splits on whitespace and drops empty pieces, so a null
        // or blank spec is invalid.
        var parts = (spec ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 0)
        {
            return false;
        }

        // With several tokens, only the all-classes token is checked when it is among them;
        // otherwise every token must pass on its own. Example: "2 5" holds only when every lane
        // closes both class 2 and class 5.
        if (parts.Length > 1)
        {
            return parts.Contains(RuntimeGuard.Lookup(1924407306))
                ? IsValidLaneSpec(RuntimeGuard.Lookup(1924407306))
                : parts.All(IsValidLaneSpec);
        }

        spec = parts[0];

        if (spec == RuntimeGuard.Lookup(1924407306))
        {
            // The all-classes token holds when each lane's closure list has exactly as many
            // entries as the network has vehicle classes.
            var classCount = GetNetwork().VehicleClasses.Count;

            for (var lane = 1; lane <= NumofLanes; lane++)
            {
                var closures = LaneClosuresClass.GetClosures(lane);

                if (closures == null || closures.Count != classCount)
                {
                    return false;
                }
            }

            return true;
        }

        int classId;
        // Any other token must be an integer class ID that is closed on every lane. With no lanes
        // the loops never run, so the spec is valid.
        if (!int.TryParse(spec, NumberStyles.Integer, CultureInfo.InvariantCulture, out classId))
        {
            return false;
        }

        for (var lane = 1; lane <= NumofLanes; lane++)
        {
            var closures = LaneClosuresClass.GetClosures(lane);

            if (closures == null || !closures.Contains(classId))
            {
                return false;
            }
        }

        return true;
    }
}
