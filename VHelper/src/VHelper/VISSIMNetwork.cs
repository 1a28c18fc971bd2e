/*
 * Holds the whole traffic network model and turns its simulation and evaluation settings into
 * display rows and a plain-text report. GetSimulationSummary, GetEvaluationSettings,
 * GetEvaluationObjects and GetEvaluationDefinitions each build a fresh list of rows.
 * EvaluationConfigurationAsTable calls all four and joins their rows into one string. Each
 * evaluation window is checked against the simulation period, and any warning is added to that
 * row's notes. When no simulation setting or evaluation object is loaded, every reader falls back
 * to a newly constructed default, so the rows can still be built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using QuickGraph;
using RBush;
namespace VHelper;
/// <summary>This class includes all the VISSIM network data</summary>
public partial class VISSIMNetwork
{
	/// <summary>
	/// Readonly, so the list instance is fixed for the network's lifetime and callers add to or
	/// clear it in place.
	/// </summary>
	internal readonly List<GradeSeparatedConflictFinding> GradeSeparatedFindings = new List<GradeSeparatedConflictFinding>();


	internal readonly Dictionary<long, List<Point>> PolylinesById = new Dictionary<long, List<Point>>();

	public List<SSAMConflict> SSAMConflicts = new List<SSAMConflict>();
	private NetworkSource NetworkDataSource;
	private MercatorViewport LinkGeometry;
	private Func<Point, Point> CoordinateTransform;
	private Dictionary<long, double> NodeOffsets;
	private bool HasChanges;
	private bool IsLoading;
	internal OsmFileSource SourceInterface;
	internal OsmFileSource TargetInterface;
	internal List<CompressedPackage> StoredPackages;
	private BaseDataFileReferences BaseDataReferences;
	private int ImportedFileCount;
	private string ProjectPath;
	private bool IsImported;
	private string ProjectName;
	private int ZoneCount;
	private int LinkCount;
	private int ConnectorCount;
	private List<TravelTimeMeasurement> TravelTimeBuffer;
	private InrixSpeedHeatmapData SpeedHeatmap;
	private readonly NetworkData NetworkBuilderInstance;
	/// <summary>
	/// Starts as true, so automatic refresh is on until it is switched off.
	/// </summary>
	private bool AutoRefresh = true;
	/// <summary>
	/// Nullable start and end times; null means no bound has been set for the speed display window.
	/// </summary>
	private int? SpeedDisplayStartTime;
	private int? SpeedDisplayEndTime;
	private string SpeedDisplayVehicleTypes;
	private NetworkStateTracker PathFinderInstance;
	/// <summary>
	/// Routing graph over road nodes; IsGraphBuilt and IsGraphDirty track whether it exists and
	/// whether it must be rebuilt after the network changes.
	/// </summary>
	private AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> navigationGraph;
	private bool IsGraphBuilt;
	/// <summary>
	/// A bidirectional incidence view of road nodes and tagged edges, which lets both incoming and
	/// outgoing edges of a node be queried.
	/// </summary>
	private IBidirectionalIncidenceGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> RoadGraphView;
	private bool IsGraphDirty;
	/// <summary>
	/// Set once EnsureNodeBoundaryPointsBuilt has grouped every node's boundary points, and once
	/// EnsureNodePathElementEntryIndexBuilt has filled its index; InvalidateNodeCaches clears both.
	/// </summary>
	private bool nodeBoundaryGroupsBuilt;
	private bool nodePathIndexBuilt;
	private VHelperFile ProjectFile = new VHelperFile();
	/// <summary>
	/// One full turn of the map's x axis in projected units; RoundToScale moves an x by whole turns.
	/// </summary>
	private static readonly double CoordinateScale = 40030173.60414157;
	private readonly List<string> LogMessages = new List<string>();
	private VISSIMEval EvaluationCache = new VISSIMEval();
	private VISSIMSimulationSetting SimulationSettingCache = new VISSIMSimulationSetting();
	private Dictionary<int, VISSIMDrivingBehavior> DrivingBehaviorsById = new Dictionary<int, VISSIMDrivingBehavior>();
	private Dictionary<long, LinkRecord> LinksById = new Dictionary<long, LinkRecord>();
	private Dictionary<long, VISSIMStopSign> StopSignsById = new Dictionary<long, VISSIMStopSign>();
	private Dictionary<long, VISSIMVehicleAttributeDecision> VehicleAttributeDecisionsById = new Dictionary<long, VISSIMVehicleAttributeDecision>();
	private Dictionary<long, VISSIMPriorityRule> PriorityRulesById = new Dictionary<long, VISSIMPriorityRule>();
	private List<VISSIMSignalHead> SignalHeads = new List<VISSIMSignalHead>();
	private Dictionary<long, LaneSegment> SegmentsById = new Dictionary<long, LaneSegment>();
	private Dictionary<int, LegendStyle> LegendStylesById = new Dictionary<int, LegendStyle>();
	private Dictionary<long, VehicleInput2> ConnectorSignalsById = new Dictionary<long, VehicleInput2>();
	private Dictionary<long, VISSIMSignalController> SignalControllersById = new Dictionary<long, VISSIMSignalController>();
	private Dictionary<int, SpeedProfile> ScenarioTimesById = new Dictionary<int, SpeedProfile>();
	private Dictionary<int, NamedItemGroup> LaneGroupsById = new Dictionary<int, NamedItemGroup>();
	private Dictionary<int, IdNamePair> PlatoonsById = new Dictionary<int, IdNamePair>();
	private Dictionary<int, RouteGroup> ParkingSpacesById = new Dictionary<int, RouteGroup>();
	private Dictionary<int, DetectorGroup> BusRoutesById = new Dictionary<int, DetectorGroup>();
	private Dictionary<int, TimingProfile> SurveyPointsById = new Dictionary<int, TimingProfile>();
	private List<int> RemovedLinkIds = new List<int>();
	private List<int> RemovedNodeIds = new List<int>();
	private List<int> RemovedZoneIds = new List<int>();
	public List<VISSIMUserDefinedAttribute> UserDefinedAttributes = new List<VISSIMUserDefinedAttribute>();
	public Dictionary<long, ElevatedObstacle> Obstacles = new Dictionary<long, ElevatedObstacle>();
	public Dictionary<int, LaneMarkingRecord> LaneMarkingTypes = new Dictionary<int, LaneMarkingRecord>();
	public Dictionary<int, PavementMarkingRecord> PavementMarkings = new Dictionary<int, PavementMarkingRecord>();
	private readonly HashSet<long> VisitedNodeIds = new HashSet<long>();
	private readonly Dictionary<object, object> ExtraMetadata = new Dictionary<object, object>();
	private readonly HashSet<RouteKey> UniqueRoutes = new HashSet<RouteKey>();
	public Dictionary<long, LinkSettings> ConflictAreas = new Dictionary<long, LinkSettings>();
	private Dictionary<long, List<ConnectorCrossing>> ConflictsByNodeId = new Dictionary<long, List<ConnectorCrossing>>();
	/// <summary>
	/// The node and link indexes are backed by hash dictionaries, while the conflict index below
	/// uses a SortedDictionary, so its entries stay in ascending id order.
	/// </summary>
	private readonly MutableEntityMap<LinkGeometry> NodeIndex = new MutableEntityMap<LinkGeometry>(new Dictionary<long, LinkGeometry>());
	private readonly MutableEntityMap<SegmentProfile> LinkIndex = new MutableEntityMap<SegmentProfile>(new Dictionary<long, SegmentProfile>());
	private readonly MutableEntityMap<LinkModel> SortedConflictIndex = new MutableEntityMap<LinkModel>(new SortedDictionary<long, LinkModel>());

	private VISSIMDiagnosticIssues DiagnosticIssueLog = new VISSIMDiagnosticIssues();


	private Dictionary<long, TravelTimeMeasurement> TravelTimeMeasurementsById = new Dictionary<long, TravelTimeMeasurement>();
	private readonly HashSet<long> ProcessedLinkIds = new HashSet<long>();
	private readonly HashSet<long> ProcessedNodeIds = new HashSet<long>();
	private Dictionary<long, List<long>> ConnectedLinkIds = new Dictionary<long, List<long>>();
	private List<int> PendingIds = new List<int>();
	private List<RouteKey> RouteKeyList = new List<RouteKey>();
	private List<long> OrphanNodeIds = new List<long>();
	private List<long> OrphanLinkIds = new List<long>();
	private List<string> WarningMessages = new List<string>();
	private Dictionary<long, VISSIMParkingLot> ParkingLotsById = new Dictionary<long, VISSIMParkingLot>();
	private List<VISSIMZone> ZoneList = new List<VISSIMZone>();
	private Dictionary<long, Detector> DetectorsById = new Dictionary<long, Detector>();
	private Dictionary<string, NamedItem> NamedItemsByKey = new Dictionary<string, NamedItem>();

	/// <summary>
	/// Creates the builder once and passes it this network, so the builder works on this instance;
	/// the field is readonly and cannot be replaced later.
	/// </summary>
	public VISSIMNetwork()
	{
		NetworkBuilderInstance = new NetworkData(this, true);
	}

	/// <summary>
	/// Returns the evaluation configuration as a text table.
	/// </summary>
	/// <returns>The evaluation configuration.</returns>
	public string EvaluationConfigurationAsTable()
	{
		// Builds four sections in a fixed order: simulation settings, evaluation windows,
		// evaluation object counts and definition settings. Each section starts with a looked-up
		// header, ends with a blank line, and uses the same looked-up separator between cells.
		StringBuilder stringBuilder = new StringBuilder(ResourceStrings.Lookup(1924141017));
		stringBuilder.AppendLine();
		foreach (EvaluationItem item in GetSimulationSummary())
		{
			stringBuilder.AppendLine(item.Label + ResourceStrings.Lookup(1924639647) + item.Value);
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.Lookup(1924140854));
		foreach (EvaluationSetting setting in GetEvaluationSettings())
		{
			// Writes six cells per evaluation. For a disabled evaluation the three time cells are
			// empty strings, so every row keeps the same column count. The raw second values are
			// written in invariant culture, not the formatted From/To text.
			stringBuilder.AppendLine(string.Join(ResourceStrings.Lookup(1924639647), new string[6]
			{
				setting.Name,
				setting.Status,
				setting.IsEnabled ? setting.GetFromSeconds().ToString(CultureInfo.InvariantCulture) : string.Empty,
				setting.IsEnabled ? setting.GetToSeconds().ToString(CultureInfo.InvariantCulture) : string.Empty,
				setting.IsEnabled ? setting.GetIntervalSeconds().ToString(CultureInfo.InvariantCulture) : string.Empty,
				setting.Notes
			}));
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.Lookup(1924140811));
		foreach (EvaluationItem item2 in GetEvaluationObjects())
		{
			stringBuilder.AppendLine(item2.Label + ResourceStrings.Lookup(1924639647) + item2.Value);
		}
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(ResourceStrings.Lookup(1924140904));
		foreach (EvaluationItem item3 in GetEvaluationDefinitions())
		{
			// string.Join treats a null Warning as an empty string, so rows without a warning
			// still end with an empty third cell.
			stringBuilder.AppendLine(string.Join(ResourceStrings.Lookup(1924639647), new string[3] { item3.Label, item3.Value, item3.Warning }));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns a warning text, or null when there is nothing to report. It only checks enabled
	/// windows, and only when a simulation period greater than zero is known.
	/// </summary>
	private string BuildSimPeriodWarning(bool isEnabled, int fromSeconds, int toSeconds)
	{
		int simPeriod = VISSIMSimuSetting?.SimPeriod ?? 0;
		string result;
		if (isEnabled && simPeriod > 0)
		{
			// Example with SimPeriod 3600: a start of 3600 or later gets the first warning. Start
			// 0 with end 4000 gets the second. Start 0 with end 99999 gets none, because ends of
			// 99999 or more are never compared.
			if (fromSeconds >= simPeriod)
			{
				result = string.Format(CultureInfo.CurrentCulture, ResourceStrings.Lookup(1924141247), simPeriod);
			}
			else if (toSeconds < 99999 && toSeconds > simPeriod)
			{
				result = string.Format(CultureInfo.CurrentCulture, ResourceStrings.Lookup(1924141278), simPeriod);
			}
			else
			{
				result = null;
			}
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The simulation settings (.Sim) as label/value rows.
	/// </summary>
	public List<EvaluationItem> GetSimulationSummary()
	{
		// A missing setting is replaced by a default instance, so the rows still build and show
		// that instance's default values.
		VISSIMSimulationSetting vISSIMSimulationSetting = VISSIMSimuSetting ?? new VISSIMSimulationSetting();
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		// Rows are built in a fixed order, and EvaluationConfigurationAsTable prints them in that
		// order. A blank comment shows a placeholder text. A SimBreakAt of zero or less shows the
		// same text used for a false RetroSync.
		return new List<EvaluationItem>
		{
			BuildEvaluationItem(ResourceStrings.Lookup(1924141177), string.IsNullOrWhiteSpace(vISSIMSimulationSetting.Comment) ? ResourceStrings.Lookup(1924416239) : vISSIMSimulationSetting.Comment, null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924285111), vISSIMSimulationSetting.SimPeriod.ToString(ResourceStrings.Lookup(1924548024), currentCulture) + ResourceStrings.Lookup(1924544811), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141167), vISSIMSimulationSetting.StartTimeText, null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141150), vISSIMSimulationSetting.SimRes.ToString(currentCulture) + ResourceStrings.Lookup(1924141490), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141480), vISSIMSimulationSetting.RandSeed.ToString(currentCulture), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141466), vISSIMSimulationSetting.NumRuns.ToString(currentCulture), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141553), vISSIMSimulationSetting.RandSeedIncr.ToString(currentCulture), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141525), vISSIMSimulationSetting.VolumeIncrDynAssign.ToString(ResourceStrings.Lookup(1924573067), currentCulture) + ResourceStrings.Lookup(1924406900), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141375), vISSIMSimulationSetting.UseMaxSimSpeed ? ResourceStrings.Lookup(1924405234) : (ResourceStrings.Lookup(1924141332) + vISSIMSimulationSetting.SimSpeed.ToString(ResourceStrings.Lookup(1924566194), currentCulture)), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141338), vISSIMSimulationSetting.RetroSync ? ResourceStrings.Lookup(1924554104) : ResourceStrings.Lookup(1924554083), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141414), (vISSIMSimulationSetting.SimBreakAt > 0) ? (vISSIMSimulationSetting.SimBreakAt.ToString(ResourceStrings.Lookup(1924548024), currentCulture) + ResourceStrings.Lookup(1924544811)) : ResourceStrings.Lookup(1924554083), null),
			BuildEvaluationItem(ResourceStrings.Lookup(1924141399), vISSIMSimulationSetting.UseAllCores ? ResourceStrings.Lookup(1924141389) : vISSIMSimulationSetting.NumCores.ToString(currentCulture), null)
		};
	}

	/// <summary>
	/// Produces one evaluation row. Any period warning is added to the caller's notes, using a
	/// separator when notes already exist. The formatted From/To/Interval strings are filled only
	/// when the evaluation is enabled, but the raw seconds are always stored through the setters.
	/// </summary>
	private EvaluationSetting BuildEvaluationSetting(string name, bool isEnabled, int fromSeconds, int toSeconds, int intervalSeconds, string notes)
	{
		string text = BuildSimPeriodWarning(isEnabled, fromSeconds, toSeconds);
		if (text != null)
		{
			// Example: notes "per lane" plus a warning gives "per lane", the separator, then the
			// warning. With null or empty notes the row holds just the warning.
			notes = (string.IsNullOrEmpty(notes) ? text : (notes + ResourceStrings.Lookup(1924560001) + text));
		}
		EvaluationSetting result = new EvaluationSetting
		{
			Name = name,
			IsEnabled = isEnabled,
			From = (isEnabled ? FormatSimTime(fromSeconds) : string.Empty),
			To = (isEnabled ? FormatSimTime(toSeconds) : string.Empty),
			Interval = (isEnabled ? (intervalSeconds.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture) + ResourceStrings.Lookup(1924544811)) : string.Empty),
			Notes = notes
		};
		result.SetFromSeconds(fromSeconds);
		result.SetToSeconds(toSeconds);
		result.SetIntervalSeconds(intervalSeconds);
		return result;
	}

	/// <summary>
	/// The .evaluation settings - one row per configurable evaluation.
	/// </summary>
	public List<EvaluationSetting> GetEvaluationSettings()
	{
		VISSIMEval obj = VISSIMEval ?? new VISSIMEval();
		// Five evaluations in a fixed order. Only the link evaluation row can carry a starting
		// note, shown when its results are per lane.
		return new List<EvaluationSetting>
		{
			BuildEvaluationSetting(ResourceStrings.Lookup(1924540278), obj.LinkEvalEnabled, obj.LinkEvalStartTime, obj.LinkEvalEndTime, obj.LinkEvalInterval, obj.LinkEvalResultsIsPerLane ? ResourceStrings.Lookup(1924140338) : null),
			BuildEvaluationSetting(ResourceStrings.Lookup(1924140323), obj.DataCollectionEnabled, obj.DataCollectionStartTime, obj.DataCollectionEndTime, obj.DataCollectionInterval, null),
			BuildEvaluationSetting(ResourceStrings.Lookup(1924540283), obj.NodeEvalEnabled, obj.NodeEvalStartTime, obj.NodeEvalEndTime, obj.NodeEvalInterval, null),
			BuildEvaluationSetting(ResourceStrings.Lookup(1924356037), obj.TravelTimeEnabled, obj.TravelTimeStartTime, obj.TravelTimeEndTime, obj.TravelTimeInterval, null),
			BuildEvaluationSetting(ResourceStrings.Lookup(1924484474), obj.QueueEnabled, obj.QueueStartTime, obj.QueueEndTime, obj.QueueInterval, null)
		};
	}

	/// <summary>
	/// Gives a three-way answer. It returns null when no evaluation settings are loaded or the kind
	/// is not one of the five handled, so callers can tell "unknown" apart from "disabled".
	/// </summary>
	internal bool? IsEvaluationEnabled(EvaluationKind kind)
	{
		return VISSIMEval switch
		{
			null => default(bool?), 
			VISSIMEval vISSIMEval => kind switch
			{
				EvaluationKind.DataCollection => vISSIMEval.DataCollectionEnabled, 
				EvaluationKind.Queue => vISSIMEval.QueueEnabled, 
				EvaluationKind.TravelTime => vISSIMEval.TravelTimeEnabled, 
				EvaluationKind.LinkEvaluation => vISSIMEval.LinkEvalEnabled, 
				EvaluationKind.NodeEvaluation => vISSIMEval.NodeEvalEnabled, 
				_ => default(bool?), 
			}, 
		};
	}

	/// <summary>
	/// The per-evaluation definition settings from the .evaluation file.
	/// </summary>
	public List<EvaluationItem> GetEvaluationDefinitions()
	{
		List<EvaluationItem> list = new List<EvaluationItem>();
		// Reads from a default instance when no evaluation settings are loaded, so the rows show
		// that instance's values and not an error.
		VISSIMEval obj = VISSIMEval ?? new VISSIMEval();
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140313), FormatSpeed(obj.QueueBeginSpeedKmh), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140415), FormatSpeed(obj.QueueEndSpeedKmh), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140371), FormatDistanceOrEmpty(obj.QueueMaxClearanceMeters), null));
		// The warning column is filled only when HasQueueMaxLengthLimit is true. That check reads
		// the loaded settings directly, so with no settings loaded it is false and the row has no
		// warning.
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140721), FormatDistanceOrEmpty(obj.QueueMaxLengthMeters), HasQueueMaxLengthLimit() ? ResourceStrings.Lookup(1924140714) : null));
		// QueueConsiderAdjacentLanes is nullable, and each of its three states (true, false,
		// unset) gets its own text.
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140579), obj.QueueConsiderAdjacentLanes.HasValue ? (obj.QueueConsiderAdjacentLanes.Value ? ResourceStrings.Lookup(1924536570) : ResourceStrings.Lookup(1924536563)) : ResourceStrings.Lookup(1924547126), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924140545), FormatDistanceOrEmpty(obj.NodeDelaySegmentStartMeters), HasNodeDelaySegmentStart() ? ResourceStrings.Lookup(1924140627) : null));
		return list;
	}

	/// <summary>
	/// False when no settings are loaded or the value is unset. Otherwise it asks
	/// FloatingPointExtensions.IsNearInclusive whether the value lies near 500.0, with a tolerance argument
	/// of 0.001.
	/// </summary>
	internal bool HasQueueMaxLengthLimit()
	{
		double? num = VISSIMEval?.QueueMaxLengthMeters;
		return num.HasValue && FloatingPointExtensions.IsNearInclusive(num.Value, 500.0, 0.001, false);
	}

	/// <summary>
	/// Same pattern as the queue check, but it compares the node-delay segment start against 100.0.
	/// </summary>
	internal bool HasNodeDelaySegmentStart()
	{
		double? num = VISSIMEval?.NodeDelaySegmentStartMeters;
		return num.HasValue && FloatingPointExtensions.IsNearInclusive(num.Value, 100.0, 0.001, false);
	}

	/// <summary>
	/// Counts are read when the method is called, so the rows reflect the collections as they are
	/// at that moment. They are formatted with the same looked-up number format used for the other
	/// integer values.
	/// </summary>
	public List<EvaluationItem> GetEvaluationObjects()
	{
		List<EvaluationItem> list = new List<EvaluationItem>();
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924610764), DCPsDictionary.Count.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924466624), DCMsDictionary.Count.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924543303), Nodes.Count.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924610799), TravelTimeMeasurements.Count.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture), null));
		list.Add(BuildEvaluationItem(ResourceStrings.Lookup(1924610595), QueueCounters.Count.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture), null));
		return list;
	}

	/// <summary>
	/// Returns seconds followed by a clock time of day. Values of 99999 or more get a fixed
	/// looked-up text instead.
	/// </summary>
	private string FormatSimTime(int seconds)
	{
		string result;
		if (seconds >= 99999)
		{
			result = ResourceStrings.Lookup(1924141753);
		}
		else
		{
			int startTm = VISSIMSimuSetting?.StartTm ?? 0;
			// Adds the simulation start to the offset and wraps at 86400 seconds, one day.
			// Example: start 86000, seconds 1000 gives 87000 % 86400 = 600, which is hours 0,
			// minutes 10, seconds 0.
			int num = (startTm + seconds) % VISSIMSimulationSetting.SecondsPerDay;
			result = seconds.ToString(ResourceStrings.Lookup(1924548024), CultureInfo.CurrentCulture) + string.Format(CultureInfo.InvariantCulture, ResourceStrings.Lookup(1924141713), num / 3600, num % 3600 / 60, num % 60);
		}
		return result;
	}

	private static EvaluationItem BuildEvaluationItem(string label, string value, string warning)
	{
		return new EvaluationItem
		{
			Label = label,
			Value = value,
			Warning = warning
		};
	}

	/// <summary>
	/// Static, so one empty map is shared by every network instance, and it is only exposed through
	/// a read-only interface.
	/// </summary>
	private static readonly IReadOnlyDictionary<RouteKey, VehicleVolumes> RouteDefinitionsByKey = new Dictionary<RouteKey, VehicleVolumes>();

	internal NetworkSource GetNetworkSource()
	{
		return NetworkDataSource;
	}

	/// <summary>
	/// Replaces the source without any check, so null is stored as given and returned by
	/// GetNetworkSource.
	/// </summary>
	internal void SetNetworkSource(NetworkSource source)
	{
		NetworkDataSource = source;
	}
}
