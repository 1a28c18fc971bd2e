/*
 * Builds a catalog of network object groups. Each entry pairs a label with a query that turns a
 * Vissim network into NetworkObject items, and a parallel table pairs labels with functions that
 * count objects per group. The typed entries share EnumerateObjects: it sorts the provider's items
 * by number and creates each object with rounded coordinates from its link position. It then
 * writes the link, lane and position attributes before the type-specific ones. Queries run lazily,
 * so nothing is read from the network until a result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using VHelper;
using VHelper.Api;

/// <summary>
/// 网络对象目录：每一项给出标签及从 Vissim 网络读取对象的查询；另附各类对象的计数。
/// </summary>
internal static partial class NetworkFilterCatalog
{
    /// <summary>
    /// The array order is the order GetCatalogNames reports. The first two entries set IsExpanded,
    /// the third sets neither flag, and every later entry, typed ones included, sets IsDefault.
    /// </summary>
    private static readonly CatalogEntry[] Entries =
    {
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924532520), Query = EnumerateFirstGroup, IsExpanded = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924544551), Query = EnumerateSecondGroup, IsExpanded = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924532931), Query = EnumerateThirdGroup },
        CreateTypedEntry<VISSIMSignalHead>(RuntimeGuard.Lookup(1924544714), ConflictMarkerRules.SignalHeads, AddSignalHeadAttributes),
        CreateTypedEntry<Detector>(RuntimeGuard.Lookup(1924544534), ConflictMarkerRules.Detectors, AddDetectorAttributes),
        CreateTypedEntry<LaneSpeedRecord>(RuntimeGuard.Lookup(1924533132), ConflictMarkerRules.VehicleTypes, AddLaneSpeedAttributes),
        CreateTypedEntry<LaneSegment>(RuntimeGuard.Lookup(1924533218), ConflictMarkerRules.Zones, AddLaneSegmentAttributes),
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924544621), Query = EnumerateDefaultGroupA, IsDefault = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924533188), Query = EnumerateDefaultGroupB, IsDefault = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924533029), Query = EnumerateDefaultGroupC, IsDefault = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924532997), Query = EnumerateDefaultGroupD, IsDefault = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924533105), Query = EnumerateDefaultGroupE, IsDefault = true },
        new CatalogEntry { Label = RuntimeGuard.Lookup(1924532830), Query = EnumerateLastGroup, IsDefault = true }
    };

    /// <summary>
    /// Counters built by CreateCounter count items through a captured rule, while the group
    /// counters use their own methods; each function is evaluated against whatever network is
    /// passed at call time.
    /// </summary>
    private static readonly (string Label, Func<VISSIMNetwork, int> Count)[] Counters =
    {
        (RuntimeGuard.Lookup(1924533100), CreateCounter(ConflictMarkerRules.Streets)),
        (RuntimeGuard.Lookup(1924533072), CountGroupA),
        (RuntimeGuard.Lookup(1924533068), CountGroupB),
        (RuntimeGuard.Lookup(1924533409), CountGroupC),
        (RuntimeGuard.Lookup(1924533377), CreateCounter(ConflictMarkerRules.TravelTimeMeasurements)),
        (RuntimeGuard.Lookup(1924533478), CreateCounter(ConflictMarkerRules.Sections)),
        (RuntimeGuard.Lookup(1924533445), CreateCounter(ConflictMarkerRules.Links)),
        (RuntimeGuard.Lookup(1924533296), CreateCounter(ConflictMarkerRules.DrivingBehaviors)),
        (RuntimeGuard.Lookup(1924533281), CreateCounter(ConflictMarkerRules.Routes)),
        (RuntimeGuard.Lookup(1924533270), CreateCounter(ConflictMarkerRules.ParkingLots)),
        (RuntimeGuard.Lookup(1924533251), CreateCounter(ConflictMarkerRules.PriorityRules)),
        (RuntimeGuard.Lookup(1924533374), CreateCounter(ConflictMarkerRules.StopSigns))
    };

    /// <summary>
    /// Only labels are read, so no query runs; each call returns a new list.
    /// </summary>
    internal static IReadOnlyList<string> GetCatalogNames()
    {
        return Entries.Select(entry => entry.Label).ToList();
    }

    /// <summary>
    /// Opens the network with its project read-only and reports its version, units, periods and
    /// the number of objects of each counted type.
    /// </summary>
    internal static NetworkSummary Summarize(NetworkRequest request, Action<string> progress, CancellationToken cancellation)
    {
        string path = InputHelpers.ValidateFilePath(request.NetworkPath);
        var messages = new List<OptionEntry>();
        NetworkImportSettings app = VHelperFileLoader.LoadProject(path, progress, messages);
        cancellation.ThrowIfCancellationRequested();
        VISSIMNetwork network = app.network;
        var summary = new NetworkSummary
        {
            NetworkPath = path,
            VissimVersion = network.VissimVersion + " / " + network.NetworkVersion,
            ProjectSettingsFound = app.overwrite,
            SimulationPeriod = network.VISSIMSimuSetting.SimPeriod,
            WorkingPeriodStart = app.vhelperFile.WorkingPeriodStartTime,
            DisplayUnits = ResultProcessor.BuildUnitLabels(network),
            VehicleInputIntervals = network.VehicleInputs.Values.Select(input => input.StartTime).Distinct().OrderBy(time => time).ToList(),
            StaticRoutingIntervals = network.StaticRoutingStartTimes.Distinct().OrderBy(time => time).ToList()
        };
        foreach (var counter in Counters)
            summary.Counts[counter.Label] = counter.Count(network);
        summary.Warnings.AddRange(messages.Select(entry => entry.name));
        return summary;
    }

    /// <summary>
    /// Lists the objects of one catalog type, narrowed by ids and by link, then paged; Total is the
    /// count before paging. An unknown type is an argument error naming the known ones.
    /// </summary>
    internal static ListObjectsResult List(ListObjectsRequest request, Action<string> progress, CancellationToken cancellation)
    {
        string path = InputHelpers.ValidateFilePath(request.NetworkPath);
        CatalogEntry entry = Entries.FirstOrDefault(item => string.Equals(item.Label, request.Type?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (entry == null)
            throw new ArgumentException("Unknown object type '" + request.Type + "'. Types: " + string.Join(", ", GetCatalogNames()) + ".");
        var messages = new List<OptionEntry>();
        NetworkImportSettings app = VHelperFileLoader.LoadProject(path, progress, messages);
        cancellation.ThrowIfCancellationRequested();
        IEnumerable<NetworkObject> objects = entry.Query(app.network);
        if (request.Ids != null && request.Ids.Count > 0)
        {
            var ids = new HashSet<string>(request.Ids);
            objects = objects.Where(networkObject => ids.Contains(networkObject.Id));
        }
        if (request.LinkId.HasValue)
            objects = objects.Where(networkObject => MatchesLink(networkObject, request.LinkId.Value));
        List<NetworkObject> all = objects.ToList();
        var result = new ListObjectsResult
        {
            NetworkPath = path,
            Type = entry.Label,
            Total = all.Count,
            Offset = request.Offset,
            Objects = all.Skip(request.Offset).Take(request.Limit).ToList()
        };
        result.Warnings.AddRange(messages.Select(item => item.name));
        return result;
    }

    // The untyped groups are the exporter's: links, connectors and signal controllers first, then
    // conflict areas, the static and partial routing decisions and routes, and vehicle inputs.
    private static IEnumerable<NetworkObject> EnumerateFirstGroup(VISSIMNetwork network) => NetworkObjectExporter.ExportLinks(network);
    private static IEnumerable<NetworkObject> EnumerateSecondGroup(VISSIMNetwork network) => NetworkObjectExporter.ExportConnectors(network);
    private static IEnumerable<NetworkObject> EnumerateThirdGroup(VISSIMNetwork network) => NetworkObjectExporter.ExportSignalControllers(network);
    private static IEnumerable<NetworkObject> EnumerateDefaultGroupA(VISSIMNetwork network) => NetworkObjectExporter.ExportConflictAreas(network);
    private static IEnumerable<NetworkObject> EnumerateDefaultGroupB(VISSIMNetwork network) => NetworkObjectExporter.ExportRoutingDecisions(network, network.StaticRoutingDecisions, "static_");
    private static IEnumerable<NetworkObject> EnumerateDefaultGroupC(VISSIMNetwork network) => NetworkObjectExporter.ExportRoutingDecisions(network, network.PartialRoutingDecisions, "partial_");
    private static IEnumerable<NetworkObject> EnumerateDefaultGroupD(VISSIMNetwork network) => NetworkObjectExporter.ExportRoutes(network, network.StaticRoutingDecisions, "static_");
    private static IEnumerable<NetworkObject> EnumerateDefaultGroupE(VISSIMNetwork network) => NetworkObjectExporter.ExportRoutes(network, network.PartialRoutingDecisions, "partial_");
    private static IEnumerable<NetworkObject> EnumerateLastGroup(VISSIMNetwork network) => NetworkObjectExporter.ExportVehicleInputs(network);

    /// <summary>
    /// The closure captures the rule, so every call counts again through CountRuleItems on the
    /// network given at that call.
    /// </summary>
    private static Func<VISSIMNetwork, int> CreateCounter(RuleBase rule)
    {
        return network => CountRuleItems(rule, network);
    }

    private static int CountRuleItems(RuleBase rule, VISSIMNetwork network)
    {
        return rule.GetItems(network).Count();
    }

    // The groups without a rule: links, connectors and signal controllers, as the catalog's first
    // three entries list them.
    private static int CountGroupA(VISSIMNetwork network) => network.Links.Count;

    private static int CountGroupB(VISSIMNetwork network) => network.Connectors.Count;

    private static int CountGroupC(VISSIMNetwork network) => network.SignalControllers.Count;

    // The type-specific attributes of the typed entries, under the exporter's keys; link, lane and
    // position are written before these by CreateTypedEntry.
    private static void AddSignalHeadAttributes(VISSIMSignalHead head, Dictionary<string, object> attributes)
    {
        attributes[ResourceStrings.GetString(752228275)] = head.SignalGroup ?? string.Empty;
        attributes[ResourceStrings.GetString(752228270)] = head.OrSignalGroup ?? string.Empty;
        attributes[ResourceStrings.GetString(752227860)] = head.Type ?? string.Empty;
    }

    private static void AddDetectorAttributes(Detector detector, Dictionary<string, object> attributes)
    {
        attributes[ResourceStrings.GetString(752225596)] = RoundPosition(detector.Length);
        attributes[ResourceStrings.GetString(752226781)] = detector.SCID;
        attributes[ResourceStrings.GetString(752226613)] = detector.PortNumber;
        attributes[ResourceStrings.GetString(752226616)] = detector.DetectorType.ToString();
    }

    private static void AddLaneSpeedAttributes(LaneSpeedRecord decision, Dictionary<string, object> attributes)
    {
        attributes[ResourceStrings.GetString(752226969)] = decision.StartTime;
        attributes[ResourceStrings.GetString(752226692)] = decision.EndTime;
        attributes[ResourceStrings.GetString(752226699)] = ToStringKeys(decision.SpeedDistributionDict);
    }

    private static void AddLaneSegmentAttributes(LaneSegment area, Dictionary<string, object> attributes)
    {
        attributes[ResourceStrings.GetString(752225596)] = RoundPosition(area.Length);
        attributes[ResourceStrings.GetString(752226969)] = area.StartTime;
        attributes[ResourceStrings.GetString(752226692)] = area.EndTime;
        attributes[ResourceStrings.GetString(752226699)] = ToStringKeys(area.GetVehicleClassCounts());
    }

    /// <summary>
    /// Each of the four keys matches only if its value is boxed as long and equals linkNumber, so
    /// {key: 5L} matches 5 but an int 5 does not. The last key is tried as a collection of link
    /// numbers.
    /// </summary>
    private static bool MatchesLink(NetworkObject networkObject, long linkNumber)
    {
        foreach (string key in new[] { RuntimeGuard.Lookup(1924545839), RuntimeGuard.Lookup(1924532231), RuntimeGuard.Lookup(1924532235), RuntimeGuard.Lookup(1924532927) })
        {
            if (networkObject.Attributes.TryGetValue(key, out object value) && value is long number && number == linkNumber)
                return true;
        }

        return networkObject.Attributes.TryGetValue(RuntimeGuard.Lookup(1924532520), out object links)
               && links is IEnumerable<long> linkNumbers
               && linkNumbers.Contains(linkNumber);
    }

    /// <summary>
    /// When ToRoundedCoordinates returns null, both X and Y stay null; otherwise they take elements
    /// 0 and 1. A null name becomes an empty string.
    /// </summary>
    internal static NetworkObject CreateObject(VISSIMNetwork network, string type, string id, string name, Point point)
    {
        double[] coordinates = InputHelpers.ToRoundedCoordinates(network, point);
        var networkObject = new NetworkObject { Type = type, Id = id };
        networkObject.Name = name ?? string.Empty;
        networkObject.X = coordinates == null ? null : coordinates[0];
        networkObject.Y = coordinates == null ? null : coordinates[1];
        return networkObject;
    }

    /// <summary>
    /// The invariant culture keeps the id text, such as the sign of a negative number, independent
    /// of the current culture's number format.
    /// </summary>
    internal static string FormatId(long number)
    {
        return number.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An unknown link number gives a default Point, which still goes through coordinate conversion
    /// rather than yielding null coordinates.
    /// </summary>
    internal static Point GetPoint(VISSIMNetwork network, long linkNumber, double position)
    {
        LinkModel link = network.GetRoad(linkNumber);
        return link != null ? link.GetPointAtDistance(position) : default(Point);
    }

    /// <summary>
    /// Rounds to three decimals, for example 12.34567 becomes 12.346; exact midpoints use
    /// Math.Round's default to-even rule.
    /// </summary>
    internal static double RoundPosition(double value)
    {
        return Math.Round(value, 3);
    }

    /// <summary>
    /// Distinct int keys map to distinct invariant strings, so {3: 7} becomes {"3": 7} and
    /// ToDictionary cannot hit a duplicate key.
    /// </summary>
    private static Dictionary<string, int> ToStringKeys(Dictionary<int, int> values)
    {
        return values.ToDictionary(pair => pair.Key.ToString(CultureInfo.InvariantCulture), pair => pair.Value);
    }

    /// <summary>
    /// This is a deferred iterator, but OrderBy buffers every item before the first yield.
    /// resolvePoint runs before addAttributes for each item, and both run only as the caller
    /// enumerates.
    /// </summary>
    private static IEnumerable<NetworkObject> EnumerateObjects<T>(
        VISSIMNetwork network,
        string typeName,
        NetworkElementProvider<T> provider,
        Func<T, Point> resolvePoint,
        Action<T, Dictionary<string, object>> addAttributes)
        where T : class, INumberedItem
    {
        foreach (T item in provider.GetItems(network).OrderBy(item => item.Number))
        {
            NetworkObject networkObject = CreateObject(network, typeName, FormatId(item.Number), item.Name, resolvePoint(item));
            addAttributes(item, networkObject.Attributes);
            yield return networkObject;
        }
    }

    /// <summary>
    /// The constraint does not include ILinkPosition, yet the lambdas cast to it, so at runtime T
    /// must also implement ILinkPosition or the cast throws. The label is reused as each object's
    /// Type.
    /// </summary>
    private static CatalogEntry CreateTypedEntry<T>(
        string name,
        NetworkElementProvider<T> provider,
        Action<T, Dictionary<string, object>> addAttributes)
        where T : class, INumberedItem, ILaneReference
    {
        return new CatalogEntry
        {
            Label = name,
            IsDefault = true,
            Query = network => EnumerateObjects(
                network,
                name,
                provider,
                item => GetPoint(network, item.LinkID, item.Position),
                (item, attributes) =>
                {
                    // The shared keys are written before addAttributes runs, so a type-specific
                    // callback that uses the same key overwrites them.
                    attributes[RuntimeGuard.Lookup(1924545839)] = item.LinkID;
                    attributes[RuntimeGuard.Lookup(1924531688)] = item.LaneID;
                    // The stored position is rounded, while GetPoint above uses the unrounded
                    // position.
                    attributes[RuntimeGuard.Lookup(1924531677)] = RoundPosition(item.Position);
                    addAttributes(item, attributes);
                })
        };
    }

    /// <summary>
    /// Holds the mutable fields of one catalog row; Query is called with the network to enumerate.
    /// </summary>
    private sealed class CatalogEntry
    {
        internal string Label;
        internal Func<VISSIMNetwork, IEnumerable<NetworkObject>> Query;
        internal bool IsDefault;
        internal bool IsExpanded;
    }
}
