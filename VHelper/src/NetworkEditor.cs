/*
 * Keeps one editor per road network: the constructor rejects a null network and then subscribes
 * OnNetworkChanged to change notifications from the undo history. The copied* and similar fields
 * each hold at most one clipboard slot per kind of object, while the nested data classes carry the
 * copied values with their defaults. Where those classes have a clone method, it gives the copy
 * its own lists, so a copy and its source can be edited apart. ValidationReport gathers the ids,
 * routes and issues that one edit touches and turns them into a title, issue lines, a summary and
 * a warning, all assembled from looked-up text pieces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using VHelper;

/// <summary>
/// 路网编辑器：保存各类对象的复制数据，并记录编辑历史。
/// </summary>
internal sealed partial class NetworkEditor
{
    /// <summary>
    /// Set once in the constructor and never null afterwards, because the constructor throws before
    /// any assignment takes place when it is given null.
    /// </summary>
    private readonly VISSIMNetwork network;

    /// <summary>
    /// Other code can subscribe here to hear about edits, and it receives NotificationArgs values.
    /// </summary>
    public event EventHandler<NotificationArgs> changeHandler;

    private List<LaneSetting> copiedLaneSettings;
    /// <summary>
    /// Nullable, so that a copied lane count of zero can be told apart from there being no lane
    /// count on the clipboard at all.
    /// </summary>
    private int? copiedLaneCount;
    /// <summary>
    /// Id of the object the lane settings were copied from, and it stays 0 until something is
    /// copied.
    /// </summary>
    private long copiedSourceId;
    private RoadSegmentData tableRoute;
    private ParkingLotData laneModel;
    private SignalHeadData conflictData;
    private PriorityRuleData priorityRules;
    private List<LaneSetting> copiedConnectorLanes;
    private SignalHeadSettings signalData;
    private VehicleAttributeData vehicleAttributes;
    /// <summary>
    /// Created together with the editor and never replaced, so every handler registered on it stays
    /// attached for the editor's whole lifetime.
    /// </summary>
    private readonly UndoHistory eventLog = new UndoHistory();
    /// <summary>
    /// Entries in a ConditionalWeakTable do not keep their ChangeTracker key alive, and each entry
    /// is dropped once that key is garbage collected, so this table never grows past the trackers
    /// that are still live.
    /// </summary>
    private readonly ConditionalWeakTable<ChangeTracker, object> nodeCache = new ConditionalWeakTable<ChangeTracker, object>();
    /// <summary>
    /// This table has the same weak-key lifetime as nodeCache but is a separate instance, so an
    /// entry stored here never collides with an entry stored there for the same tracker.
    /// </summary>
    private readonly ConditionalWeakTable<ChangeTracker, object> roadCache = new ConditionalWeakTable<ChangeTracker, object>();
    /// <summary>
    /// Starts at STANDARD, which is also the default type of a newly created DetectorData.
    /// </summary>
    private DetectorType detectorType = DetectorType.STANDARD;

    /// <summary>
    /// 校验输入的路网并注册编辑历史的变更通知。
    /// </summary>
    /// <param name="network">被编辑的路网。</param>
    public NetworkEditor(VISSIMNetwork network)
    {
        // The null check comes first, so a null network throws before any handler is registered
        // and leaves no partly wired editor behind.
        this.network = network ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924518159));
        // Registration has to happen after the network is assigned, because OnNetworkChanged may
        // run as soon as the history reports a change.
        this.GetEventLog().AddChangedHandler(new EventHandler(this.OnNetworkChanged));
    }

    internal UndoHistory GetEventLog()
    {
        return this.eventLog;
    }

    /// <summary>
    /// Hands the history's newest position to the network's edit tracker, so the tracker can tell
    /// whether the network now differs from its saved state.
    /// </summary>
    private void OnNetworkChanged(object sender, EventArgs e)
    {
        this.network.GetEditTracker().SetVersion(this.GetEventLog().Position);
    }

    /// <summary>
    /// The count followed by the singular text when it is 1 and the plural text otherwise.
    /// </summary>
    internal static string FormatCount(int count, string singular, string plural)
    {
        return count.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + (count == 1 ? singular : plural);
    }

    internal static string JoinList(List<string> items)
    {
        return string.Join(RuntimeGuard.Lookup(1924542309), items);
    }

    internal static ScaleSetting CloneScaleSetting(ScaleSetting setting)
    {
        ScaleSetting copy = new ScaleSetting();
        copy.SetScale(setting.GetScale());
        copy.SetSteps(setting.GetSteps());
        return copy;
    }

    internal static RunParameters CloneRunParameters(RunParameters entry)
    {
        RunParameters copy = new RunParameters();
        copy.SetTicks(entry.GetTicks());
        copy.SetEnabled(entry.GetEnabled());
        copy.SetMarked(entry.GetMarked());
        copy.SetWeight(entry.GetWeight());
        copy.SetActive(entry.GetActive());
        copy.SetCount(entry.GetCount());
        copy.SetScale(entry.GetScale());
        return copy;
    }

    internal VISSIMNetwork GetNetwork()
    {
        return this.network;
    }

    /// <summary>
    /// Three rows, each holding two looked-up strings, and code that reads this table can index a
    /// row and then its first or second column.
    /// </summary>
    internal static readonly string[][] routeTable = new string[][]
    {
        new string[] { RuntimeGuard.Lookup(1924518256), RuntimeGuard.Lookup(1924518250) },
        new string[] { RuntimeGuard.Lookup(1924518216), RuntimeGuard.Lookup(1924518562) },
        new string[] { RuntimeGuard.Lookup(1924518528), RuntimeGuard.Lookup(1924518650) },
    };

    /// <summary>
    /// Entry 0 uses the same lookup key as the default fromVehicleSelection and toVehicleSelection
    /// values in PriorityRuleData, so a newly created rule matches the first label.
    /// </summary>
    internal static readonly string[] labelKeys = new string[]
    {
        RuntimeGuard.Lookup(1924469724),
        RuntimeGuard.Lookup(1924518616),
        RuntimeGuard.Lookup(1924518606),
    };

    /// <summary>
    /// Entry 0 uses the same lookup key as the default PriorityRuleData.column, so new rules point
    /// at the first column name.
    /// </summary>
    internal static readonly string[] columnNames = new string[]
    {
        RuntimeGuard.Lookup(1924469698),
        RuntimeGuard.Lookup(1924518451),
        RuntimeGuard.Lookup(1924518437),
        RuntimeGuard.Lookup(1924518441),
        RuntimeGuard.Lookup(1924518430),
        RuntimeGuard.Lookup(1924518410),
        RuntimeGuard.Lookup(1924518502),
    };

    /// <summary>
    /// Entry 0 uses the same lookup key as the default TravelRouteData.mode.
    /// </summary>
    private static readonly string[] detectorKeys = new string[]
    {
        RuntimeGuard.Lookup(1924465128),
        RuntimeGuard.Lookup(1924518504),
        RuntimeGuard.Lookup(1924518489),
        RuntimeGuard.Lookup(1924518478),
        RuntimeGuard.Lookup(1924518847),
        RuntimeGuard.Lookup(1924518828),
        RuntimeGuard.Lookup(1924518813),
        RuntimeGuard.Lookup(1924518786),
    };

    /// <summary>
    /// 路段属性的复制数据。
    /// </summary>
    internal sealed class RoadSegmentData
    {
        public long segmentId;
        public string name = string.Empty;
        /// <summary>
        /// Starts as an empty list rather than null, so code can read the count or add widths
        /// without checking for null first.
        /// </summary>
        public List<float> laneWidths = new List<float>();
        public int behaviorTypeId;
        public int displayTypeId;
        public string level;
        public double laneChangeDistance;
        /// <summary>
        /// Width of the segment in metres, shown read-only by the lane settings dialog.
        /// </summary>
        public double width;
    }

    /// <summary>
    /// 连接器的复制数据。
    /// </summary>
    internal sealed class ConnectorData
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        /// <summary>
        /// Lane numbers in these copied records start at 1, which is why every laneNumber field
        /// defaults to 1 rather than to 0.
        /// </summary>
        public int laneNumber = 1;
        public double position;
        public double offset;
        public double length;
        public List<LaneSetting> lanes = new List<LaneSetting>();
    }

    /// <summary>
    /// 路段上对象的复制数据。
    /// </summary>
    internal sealed class LinkData
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public double length;
    }

    /// <summary>
    /// 行程时间检测的复制数据。
    /// </summary>
    internal sealed class TravelTimeData
    {
        public long id;
        public string name = string.Empty;
        public long startLinkId;
        public double startPosition;
        public long endLinkId;
        public double endPosition;
    }

    /// <summary>
    /// 路径选项。
    /// </summary>
    internal sealed class RouteOptions
    {
        public long id;
        public string name = string.Empty;
        /// <summary>
        /// Options 1, 2, 4 and 5 start switched on and option 3 starts switched off, so new
        /// RouteOptions begin with four of the five options enabled.
        /// </summary>
        public bool option1 = true;
        public bool option2 = true;
        public bool option3;
        public bool option4 = true;
        public bool option5 = true;
    }

    /// <summary>
    /// 检测器的复制数据。
    /// </summary>
    internal sealed class DetectorData
    {
        public long id;
        public string name = string.Empty;
        public int portNumber;
        public int controllerNumber = 1;
        public DetectorType type = DetectorType.STANDARD;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public double length;
    }

    /// <summary>
    /// 车辆属性决策的复制数据。
    /// </summary>
    internal sealed class VehicleAttributeData
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public double length;
        /// <summary>
        /// Holds int.MaxValue in a double field, which works as a very large default ceiling and
        /// converts exactly.
        /// </summary>
        public double maxValue = int.MaxValue;
        public bool allVehicleTypes = true;
        public List<int> vehicleClasses = new List<int>();
        public string attribute = string.Empty;
        public string value = string.Empty;
        public bool isActive;
        public long referenceId;
        public string note = string.Empty;

        /// <summary>
        /// MemberwiseClone copies every field, and vehicleClasses is then swapped for a fresh list,
        /// so adding or removing classes on the copy leaves the original's list unchanged.
        /// </summary>
        internal VehicleAttributeData CloneVehicleAttributes()
        {
            VehicleAttributeData copy = (VehicleAttributeData)MemberwiseClone();
            copy.vehicleClasses = vehicleClasses.ToList();
            return copy;
        }
    }

    /// <summary>
    /// 信号对象的复制数据。
    /// </summary>
    internal sealed class SignalData
    {
        public long id;
        public string name = string.Empty;
        public int laneNumber = 1;
        /// <summary>
        /// Defaults to type code 51.
        /// </summary>
        public int typeCode = 51;
        public double position;
        public double length;
        /// <summary>
        /// Nullable, so that a height that was never set stays null instead of becoming 0.
        /// </summary>
        public double? height;

        /// <summary>
        /// Every field here is either a value type or a string, so a memberwise copy is already
        /// fully independent of its source.
        /// </summary>
        internal SignalData Clone()
        {
            return (SignalData)MemberwiseClone();
        }
    }

    /// <summary>
    /// 车道、检测器和连接器的集合。
    /// </summary>
    internal sealed class CollectionHolder
    {
        /// <summary>
        /// Each tuple pairs a link id (Item1) with a lane number (Item2).
        /// </summary>
        public List<Tuple<long, int>> Lanes { get; } = new List<Tuple<long, int>>();

        /// <summary>
        /// The list properties are get-only, so their references never change, though their
        /// contents can still be changed.
        /// </summary>
        public List<long> DetectorIds { get; } = new List<long>();

        public List<long> ConnectorIds { get; } = new List<long>();

        public bool IsEnabled { get; set; }

        /// <summary>
        /// A separate settable count that none of the code here updates when DetectorIds changes,
        /// so it can differ from DetectorIds.Count.
        /// </summary>
        public int DetectorCount { get; set; }

        public int ConnectorCount { get; set; }
    }

    /// <summary>
    /// 标线的复制数据。
    /// </summary>
    internal sealed class SignalHeadData
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public LinkType markingType = LinkType.ARROW;
        public string direction = RuntimeGuard.Lookup(1924518044);
        public string secondDirection = RuntimeGuard.Lookup(1924518044);
        /// <summary>
        /// Width and size are worked out once, when the object is created, for the ARROW default,
        /// and they are not recalculated if markingType is changed later.
        /// </summary>
        public double markingWidth = RoadMarkingHelper.GetMarkingWidth(LinkType.ARROW);
        public double markingSize = RoadMarkingHelper.GetMarkingSize(LinkType.ARROW);
        public string note = string.Empty;

        /// <summary>
        /// All fields are values or strings, so the shallow copy shares nothing that can be
        /// changed.
        /// </summary>
        internal SignalHeadData CloneSignal()
        {
            return (SignalHeadData)MemberwiseClone();
        }
    }

    /// <summary>
    /// 信号灯头的复制数据。
    /// </summary>
    internal sealed class SignalHeadSettings
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public long signalControllerId;
        public long signalGroupId;
        /// <summary>
        /// Default type and logic mode come from looked-up strings, so new signal-head settings
        /// never start with a null for either value.
        /// </summary>
        public string type = RuntimeGuard.Lookup(1924480627);
        public long secondSignalControllerId;
        public long secondSignalGroupId;
        public string logicMode = RuntimeGuard.Lookup(1924480954);
        public double factor = 1d;
        public bool option1;
        public bool option2;
        public double distance;
        public bool allVehicleTypes = true;
        public List<int> vehicleClasses = new List<int>();
    }

    /// <summary>
    /// 冲突车道的索引。
    /// </summary>
    internal sealed class ConflictIndex
    {
        public ValidationReport report;
        /// <summary>
        /// Maps each link id to the lane numbers on that link that are involved, and a link can
        /// appear only once as a key.
        /// </summary>
        public Dictionary<long, List<int>> lanesByLink = new Dictionary<long, List<int>>();
        public string description;
    }

    /// <summary>
    /// 优先规则的复制数据。
    /// </summary>
    internal sealed class PriorityRuleData
    {
        public long routeLinkId;
        public string routeName = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public string fromVehicleSelection = RuntimeGuard.Lookup(1924469724);
        public bool fromAllVehicleTypes = true;
        public List<int> fromVehicleClasses = new List<int>();
        public long referenceId;
        public long secondaryId;
        public string column = RuntimeGuard.Lookup(1924469698);
        /// <summary>
        /// A value of -1 means that no target marker has been chosen yet.
        /// </summary>
        public int toMarkerIndex = -1;
        public long toLinkId;
        public int toLaneNumber = 1;
        public double toPosition;
        public string toVehicleSelection = RuntimeGuard.Lookup(1924469724);
        public bool toAllVehicleTypes = true;
        public List<int> toVehicleClasses = new List<int>();
        /// <summary>
        /// Defaults are a 3 gap time, a 5 clearance and a 180 maximum speed.
        /// </summary>
        public double minGapTime = 3d;
        public double minClearance = 5d;
        public double maxSpeed = 180d;
        public bool lookBeyondRedSignal;

        /// <summary>
        /// Both vehicle-class lists get new copies, so editing either list on the clone leaves the
        /// source rule unchanged.
        /// </summary>
        internal PriorityRuleData Clone()
        {
            PriorityRuleData copy = (PriorityRuleData)MemberwiseClone();
            copy.fromVehicleClasses = fromVehicleClasses.ToList();
            copy.toVehicleClasses = toVehicleClasses.ToList();
            return copy;
        }
    }

    /// <summary>
    /// 单条车道的设置。
    /// </summary>
    internal sealed class LaneSetting
    {
        public int lane;
        public int value;
        /// <summary>
        /// A new lane setting starts with a width of 2.
        /// </summary>
        public double width = 2d;
    }

    /// <summary>
    /// 停车场的复制数据。
    /// </summary>
    internal sealed class ParkingLotData
    {
        public long parkingLotId;
        public string parkingLotName = string.Empty;
        public ParkingLotType lotType = ParkingLotType.REALPARKINGSPACE;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public double length;
        public double width = 6d;
        /// <summary>
        /// A share of 1 means the whole share by default, and maxDistance and maxFee both start at
        /// 99999, which acts as a practically unlimited bound.
        /// </summary>
        public double share = 1d;
        public int capacity;
        public long zoneId;
        public int initialOccupancy;
        public double desiredSpeed = 50d;
        public int openFrom;
        public int openUntil;
        public int maxDuration;
        public string feeText = string.Empty;
        public int feeType;
        public double entryDelay = 5d;
        public double exitDelay = 5d;
        public double searchTime = 5d;
        public int priority;
        public double attraction;
        public double maxDistance = 99999d;
        public double maxFee = 99999d;
        public double xCoordinate;
        public double yCoordinate;
        public double rotation;
        public double spacing;
    }

    /// <summary>
    /// 车道属性。
    /// </summary>
    private sealed class LaneAttributes
    {
        public object owner;
        public float width;
        public float previousWidth;
        public int minLane;
        public int maxLane;
        /// <summary>
        /// The nullable fields use null to mean that a property was not supplied, which keeps that
        /// case apart from an explicit value such as false or 0.
        /// </summary>
        public int? laneCount;
        public List<int> lanes;
        public List<int> blockedClasses;
        public bool? blockedAll;
        public List<int> closedClasses;
        public bool? closedAll;
        public int? displayTypeId;
        public int? behaviorTypeId;

        /// <summary>
        /// This is a shallow copy, so the lanes, blockedClasses and closedClasses lists are shared
        /// between the clone and the original, and a change through one shows in the other.
        /// </summary>
        public LaneAttributes CloneAttributes()
        {
            return (LaneAttributes)MemberwiseClone();
        }
    }

    /// <summary>
    /// 编辑操作的校验报告。
    /// </summary>
    internal sealed partial class ValidationReport
    {
        /// <summary>
        /// When this is set it takes the place of the computed Title entirely.
        /// </summary>
        public string titleOverride;
        public List<long> activeLinkIds = new List<long>();
        /// <summary>
        /// A HashSet, so checking the same id twice adds it only once.
        /// </summary>
        public HashSet<long> checkedIds = new HashSet<long>();
        public List<long> linkIds = new List<long>();
        public List<long> connectorIds = new List<long>();
        public List<VehicleInput2> affectedDecisions = new List<VehicleInput2>();
        public List<RouteChoice> removedRoutes = new List<RouteChoice>();
        public List<RouteChoice> brokenRoutes = new List<RouteChoice>();
        public List<long> removedIds = new List<long>();
        public List<RouteMarker> issues = new List<RouteMarker>();
        public List<string> summaryLines = new List<string>();
        public bool isValid = true;
        public List<Tuple<long, int>> lanes = new List<Tuple<long, int>>();

        /// <summary>
        /// Compares the number of checked ids with the number of active ids and does not compare
        /// the ids themselves. For example, 3 active links and 3 checked ids count as complete as
        /// long as every issue and route list is empty.
        /// </summary>
        public bool IsComplete()
        {
            return checkedIds.Count == activeLinkIds.Count
                && affectedDecisions.Count == 0
                && removedRoutes.Count == 0
                && brokenRoutes.Count == 0
                && removedIds.Count == 0
                && issues.Count == 0;
        }

        /// <summary>
        /// Falls back to the link of the first lane entry and then to 0, so a report with neither
        /// active links nor lanes returns 0.
        /// </summary>
        public long FirstLinkId()
        {
            return activeLinkIds.Count > 0 ? activeLinkIds[0] : lanes.Count > 0 ? lanes[0].Item1 : 0L;
        }

        public string Title
        {
            get
            {
                if (titleOverride != null)
                {
                    return titleOverride;
                }

                // Any count other than one uses the formatted count text, and that includes zero
                // active links.
                if (activeLinkIds.Count != 1)
                {
                    return string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924518029), activeLinkIds.Count);
                }

                // When there is exactly one active id, the middle piece depends on whether that id
                // is also in connectorIds, which lets the same number be labelled as a connector
                // or as a link.
                return RuntimeGuard.Lookup(1924542103)
                    + (connectorIds.Contains(activeLinkIds[0]) ? RuntimeGuard.Lookup(1924553993) : RuntimeGuard.Lookup(1924553989))
                    + activeLinkIds[0].ToString(CultureInfo.CurrentCulture)
                    + RuntimeGuard.Lookup(1924541588);
            }
        }

        public List<string> BuildIssueLines()
        {
            List<string> lines = new List<string>();
            // Counts only the links that are not themselves active. With linkIds {1, 2, 5} and
            // activeLinkIds {1}, otherLinks is 2.
            int otherLinks = linkIds.Count(id => !activeLinkIds.Contains(id));
            int otherConnectors = connectorIds.Count(id => !activeLinkIds.Contains(id));

            // A line is added only when its count is above zero, so an empty report produces an
            // empty list rather than lines that say zero.
            if (otherLinks > 0)
            {
                lines.Add(NetworkEditor.FormatCount(otherLinks, RuntimeGuard.Lookup(1924545839), RuntimeGuard.Lookup(1924532520)));
            }

            if (otherConnectors > 0)
            {
                lines.Add(NetworkEditor.FormatCount(otherConnectors, RuntimeGuard.Lookup(1924545808), RuntimeGuard.Lookup(1924544551)));
            }

            if (affectedDecisions.Count > 0)
            {
                // This line puts the decision count together with the route total, which is summed
                // over all affected decisions through GetRouteCount.
                lines.Add(NetworkEditor.FormatCount(affectedDecisions.Count, RuntimeGuard.Lookup(1924518103), RuntimeGuard.Lookup(1924552316))
                    + RuntimeGuard.Lookup(1924518092)
                    + NetworkEditor.FormatCount(affectedDecisions.Sum(decision => GetRouteCount(decision)), RuntimeGuard.Lookup(1924541512), RuntimeGuard.Lookup(1924541509)));
            }

            if (removedRoutes.Count > 0)
            {
                lines.Add(NetworkEditor.FormatCount(removedRoutes.Count, RuntimeGuard.Lookup(1924541512), RuntimeGuard.Lookup(1924541509)) + RuntimeGuard.Lookup(1924517944));
            }

            if (removedIds.Count > 0)
            {
                lines.Add(NetworkEditor.FormatCount(removedIds.Count, RuntimeGuard.Lookup(1924541469), RuntimeGuard.Lookup(1924541449)));
            }

            // Issues are grouped by GetIssueGroupKey and the key becomes the first label. The name
            // of the group's first issue becomes the second label, so all issues in a group are
            // expected to share that name.
            foreach (IGrouping<string, RouteMarker> group in issues.GroupBy(issue => GetIssueGroupKey(issue)))
            {
                // Ids that IsListedId rejects are left out, and duplicates are removed before
                // sorting, so three issues on the same id show that id once.
                List<long> ids = group
                    .Select(issue => GetIssueId(issue))
                    .Where(id => IsListedId(id))
                    .Distinct()
                    .OrderBy(id => GetOrderKey(id))
                    .ToList();

                // The count is of issues, not of distinct ids, and the id list in brackets is
                // appended only when at least one id survives the filter.
                lines.Add(NetworkEditor.FormatCount(group.Count(), group.Key, group.First().issueName)
                    + (ids.Count == 0 ? string.Empty : RuntimeGuard.Lookup(1924517908) + string.Join(RuntimeGuard.Lookup(1924542309), ids) + RuntimeGuard.Lookup(1924536465)));
            }

            return lines;
        }

        public string BuildSummary()
        {
            // Works on a copy of summaryLines, so calling this more than once never adds the
            // broken-route line to the stored list twice.
            List<string> lines = new List<string>(summaryLines);
            if (brokenRoutes.Count > 0)
            {
                lines.Add(NetworkEditor.FormatCount(brokenRoutes.Count, RuntimeGuard.Lookup(1924517912), RuntimeGuard.Lookup(1924518005)) + RuntimeGuard.Lookup(1924517991));
            }

            // Returns null rather than an empty string when there is nothing to report, so callers
            // can test for null.
            return lines.Count == 0 ? null : string.Join(Environment.NewLine, lines);
        }

        public string Warning
        {
            get
            {
                // Only the issues that IsWarningIssue accepts take part here, and when none do the
                // property returns null.
                List<RouteMarker> warnings = issues.Where(issue => IsWarningIssue(issue)).ToList();
                if (warnings.Count == 0)
                {
                    return null;
                }

                // Because at least one warning exists by this point, the id list always holds one
                // or more ids, so the single-id branch below never faces an empty list.
                List<long> ids = warnings
                    .Select(issue => GetWarningLinkId(issue))
                    .Distinct()
                    .OrderBy(id => GetWarningOrderKey(id))
                    .ToList();

                // The opening text is picked by the number of warnings and the closing text by the
                // number of distinct ids. Two warnings on the same link therefore use the plural
                // opening but the single-id ending.
                return (warnings.Count == 1 ? RuntimeGuard.Lookup(1924518310) : RuntimeGuard.Lookup(1924518327))
                    + NetworkEditor.JoinList(warnings.Select(issue => GetIssueLabel(issue)).ToList())
                    + (ids.Count == 1
                        ? RuntimeGuard.Lookup(1924518341) + ids[0].ToString() + RuntimeGuard.Lookup(1924518177)
                        : RuntimeGuard.Lookup(1924518294) + NetworkEditor.JoinList(ids.Select(id => FormatWarningId(id)).ToList()) + RuntimeGuard.Lookup(1924518397));
            }
        }

        private static int GetRouteCount(VehicleInput2 decision)
        {
            return decision.Routes.Count;
        }

        private static string GetIssueGroupKey(RouteMarker issue)
        {
            return issue.issueKind;
        }

        private static long GetIssueId(RouteMarker issue)
        {
            return issue.relatedId;
        }

        /// <summary>
        /// Issues that belong to no object carry id 0 and are left out of the id list.
        /// </summary>
        private static bool IsListedId(long id)
        {
            return id > 0L;
        }

        private static long GetOrderKey(long id)
        {
            return id;
        }

        /// <summary>
        /// A warning is an issue that recorded a value.
        /// </summary>
        private static bool IsWarningIssue(RouteMarker issue)
        {
            return !double.IsNaN(issue.issueValue);
        }

        private static long GetWarningLinkId(RouteMarker issue)
        {
            return issue.issueLinkId;
        }

        private static long GetWarningOrderKey(long id)
        {
            return id;
        }

        private static string GetIssueLabel(RouteMarker issue)
        {
            return issue.issueName;
        }

        private static string FormatWarningId(long id)
        {
            return id.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 校验发现的单个问题。
        /// </summary>
        internal sealed class RouteMarker
        {
            public string issueKind;
            public string issueName;
            public long issueLinkId;
            public long relatedId;
            /// <summary>
            /// NaN means no value was recorded, and since every comparison with NaN is false, code
            /// has to test for it with double.IsNaN.
            /// </summary>
            public double issueValue = double.NaN;
            public long secondaryId;
        }
    }

    /// <summary>
    /// 车道横向偏移的计算。
    /// </summary>
    internal sealed class LaneGeometryMath
    {
        public long linkId;
        public double laneCount;
        public double width;
        public long fromLinkId;
        public long toLinkId;

        /// <summary>
        /// Returns a constant 1.5 whatever the fields hold, which is the same value as
        /// GetFirstOffset(2).
        /// </summary>
        public double GetFirstOffset()
        {
            return 1.5;
        }

        /// <summary>
        /// Gives the same result as GetLastOffset(1). With laneCount 4 it returns 2.5.
        /// </summary>
        public double GetLastOffset()
        {
            return laneCount - 1d - 0.5;
        }

        /// <summary>
        /// Half a lane is taken away from the lane number, so lane 1 gives 0.5 and lane 3 gives
        /// 2.5.
        /// </summary>
        public double GetFirstOffset(double lane)
        {
            return lane - 0.5;
        }

        /// <summary>
        /// Counts the lanes that remain beyond the given lane, less half a lane. With laneCount 4
        /// and lane 2, it returns 1.5.
        /// </summary>
        public double GetLastOffset(double lane)
        {
            return laneCount - lane - 0.5;
        }
    }

    /// <summary>
    /// 公交线路的复制数据。
    /// </summary>
    internal sealed partial class TravelRouteData
    {
        public long id;
        public string name = string.Empty;
        public long startLinkId;
        public long endLinkId;
        public double endDistance;
        public int vehicleTypeId;
        public int priority;
        public double weight;
        public int occupancy;
        public double factor = 1d;
        public string mode = RuntimeGuard.Lookup(1924465128);
        public List<ScaleSetting> scaleSettings = new List<ScaleSetting>();
        /// <summary>
        /// Unlike scaleSettings, this list has no initialiser and may be null.
        /// </summary>
        public List<RunParameters> stopEntries;

        /// <summary>
        /// After the memberwise copy, each scale setting is copied one by one. stopEntries stays
        /// null when the source is null, and otherwise each entry is copied through
        /// CloneRunParameters, so the clone shares neither list with its source.
        /// </summary>
        internal TravelRouteData CloneTravelRoute()
        {
            TravelRouteData copy = (TravelRouteData)MemberwiseClone();
            copy.scaleSettings = scaleSettings.Select(setting => CloneScaleSetting(setting)).ToList();
            copy.stopEntries = stopEntries?.Select(entry => NetworkEditor.CloneRunParameters(entry)).ToList();
            return copy;
        }
    }

    /// <summary>
    /// 时间区间对象的复制数据。
    /// </summary>
    internal sealed class TimeIntervalData
    {
        public long id;
        public string name = string.Empty;
        public long linkId;
        public int laneNumber = 1;
        public double position;
        public long startTime;
        public long endTime;
    }

    /// <summary>
    /// The parameters are contravariant, so a delegate built for more general argument types can be
    /// used where more specific ones are expected. The nullable result lets a lookup report that
    /// nothing was found.
    /// </summary>
    private delegate long? RouteLookupDelegate<in TFirst, in TSecond>(ChangeCommand command, TFirst first, TSecond second);
}
