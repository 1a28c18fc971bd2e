/*
 * Counts, per category of network element, how often each element id is referenced and by what,
 * and renders that usage as readable text. BuildTallies first walks the objects relevant to the
 * chosen category and feeds each referenced id, with a label naming its referrer, into a
 * TallyCollector. It then gives every element defined for that category a tally and attaches
 * per-source counts from the network's file-based reference data. Each ReferenceTally keeps two
 * count maps, label to count, which Description renders as separate sections. LookupTally fetches
 * a tally by any id object and falls back to an empty one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using VHelper;
// ReSharper disable All

public sealed partial class ReferenceTally {
    /// <summary>
    /// Primary map from source label to count. GetPrimaryCounts returns this live dictionary, not a
    /// copy, so changes made through it show in the sums and in Description.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<string, int> _avgSim = new Dictionary<string, int>();

    /// <summary>
    /// Secondary map. It is replaced as a whole by SetSecondaryCounts rather than edited. It starts
    /// empty, so sums and Description work on a tally that never received file-based counts.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IReadOnlyDictionary<string, int> _count = new Dictionary<string, int>();

    public Dictionary<string, int> GetPrimaryCounts() {
        return _avgSim;
    }

    public IReadOnlyDictionary<string, int> GetSecondaryCounts() {
        return _count;
    }

    private void SetSecondaryCounts(IReadOnlyDictionary<string, int> counts) {
        _count = counts;
    }

    public int SumPrimaryCounts() => GetPrimaryCounts().Values.Sum();
    public int SumSecondaryCounts() => GetSecondaryCounts().Values.Sum();
    /// <summary>
    /// Both sums are recomputed on every call. A total of zero is what makes Description report no
    /// use.
    /// </summary>
    public int TotalCount() => SumPrimaryCounts() + SumSecondaryCounts();
    public string Description {
        get {
            bool isZero = TotalCount() == 0;
            if (isZero)
                return "Not used in any place";

            List<string> sections = new List<string>();

            if (GetPrimaryCounts().Count > 0)
                sections.Add("AvgSim(" + string.Join(", ", GetPrimaryCounts().OrderByDescending(x => x.Value).Select(Format)) + ")");

            if (GetSecondaryCounts().Count > 0)
                sections.Add("Count(" + string.Join(", ", GetSecondaryCounts().OrderByDescending(x => x.Value).Select(Format)) + ")");

            // When both maps hold entries, the AvgSim section always comes before the Count
            // section, separated by a semicolon.
            return string.Join("; ", sections);
        }
    }
    /// <summary>
    /// Counts use the N0 pattern of the current culture, so 1234 becomes "1,234x" under an English
    /// culture, followed by the label.
    /// </summary>
    private static string Format(KeyValuePair<string, int> item) {
        return item.Value.ToString("N0", CultureInfo.CurrentCulture) + "x " + item.Key;
    }

    /// <summary>
    /// True only when a network is given and its file-based reference data exists. A null network
    /// gives false instead of throwing.
    /// </summary>
    public static bool HasFileReferences(VISSIMNetwork network) {
        return network?.FileBaseDataReferences != null;
    }

    /// <summary>
    /// Order matters here: implicit references are collected first, so the second pass reuses their
    /// tallies and only attaches secondary counts. Every id defined for the category ends with a
    /// tally, even an unreferenced one, whose Description then reads "Not used in any place". Ids
    /// that were referenced but are not defined in the network keep what the collector gave them
    /// and receive no file-based counts.
    /// </summary>
    public static Dictionary<string, ReferenceTally> BuildTallies(VISSIMNetwork network, AttributeCategory dataCollectionType) {
        TallyCollector collector = new TallyCollector();

        if (network != null)
            AppendNetworkImplicitReferences(network, dataCollectionType, collector);

        Dictionary<string, ReferenceTally> accumulators = collector.GetTallies();

        foreach (string keyId in EnumerateTransmitterUsageIds(network, dataCollectionType)) {
            bool hasAccumulator = accumulators.TryGetValue(keyId, out ReferenceTally accumulator);
            if (!hasAccumulator) {
                accumulators[keyId] = accumulator = new ReferenceTally();
            }

            // The secondary map is replaced, not merged. Without file-based reference data an
            // empty map is set, so the tally's total comes from its primary counts alone.
            accumulator.SetSecondaryCounts(network?.FileBaseDataReferences?.SourcesOf(dataCollectionType, keyId) ?? new Dictionary<string, int>());
        }

        return accumulators;
    }

    public static ReferenceTally LookupTally(Dictionary<string, ReferenceTally> usage, object keyId) {
        // The key is converted with the invariant culture to match the keys built by
        // CopyKeysAsStrings, so an int 5 finds the tally stored under "5".
        string keyIdText = Convert.ToString(keyId, CultureInfo.InvariantCulture);
        ReferenceTally resolvedUsage;
        // A missing key or a null dictionary yields a new empty tally, never null, so callers can
        // read Description directly.
        return keyIdText != null && usage != null && usage.TryGetValue(keyIdText, out resolvedUsage) ? resolvedUsage : new ReferenceTally();
    }

    /// <summary>
    /// Lists the id of every element the network defines for the category, as strings. A null
    /// network, or a category outside the switch, gives an empty sequence, so no tallies are added.
    /// </summary>
    private static IEnumerable<string> EnumerateTransmitterUsageIds(VISSIMNetwork network, AttributeCategory dataCollectionType) {
        bool isMissing = network == null;
        IEnumerable<string> result;
        if (isMissing) {
            result = Enumerable.Empty<string>();
        } else {
            switch (dataCollectionType) {
                case AttributeCategory.DisplayTypes:
                    result = CopyKeysAsStrings(network.DisplayTypes.Keys);
                    break;
                case AttributeCategory.Levels:
                    // Level keys are used as they are, without conversion, unlike the
                    // integer-keyed collections in the other cases.
                    result = network.Levels.Keys;
                    break;
                case AttributeCategory.VehicleTypes:
                    // Vehicle types are taken from each type's ID rather than from
                    // dictionary keys.
                    result = CopyKeysAsStrings(network.VehicleTypes.Select(vehType => vehType.ID));
                    break;
                case AttributeCategory.VehicleClasses:
                    result = CopyKeysAsStrings(network.VehicleClasses.Keys);
                    break;
                case AttributeCategory.SpeedDistributions:
                    result = CopyKeysAsStrings(network.SpeedDistributions.Keys);
                    break;
                case AttributeCategory.TimeDistributions:
                    result = CopyKeysAsStrings(network.TimeDistributions.Keys);
                    break;
                case AttributeCategory.DistanceDistributions:
                    result = CopyKeysAsStrings(network.DistanceDistributions.Keys);
                    break;
                case AttributeCategory.ColorDistributions:
                    result = CopyKeysAsStrings(network.ColorDistributions.Keys);
                    break;
                case AttributeCategory.Model2D3DDistributions:
                    result = CopyKeysAsStrings(network.Model2D3DDistributions.Keys);
                    break;
                case AttributeCategory.Models2D3D:
                    result = CopyKeysAsStrings(network.Models2D3D.Keys);
                    break;
                case AttributeCategory.LinkBehaviorTypes:
                    result = CopyKeysAsStrings(network.LinkBehaviorTypes.Keys);
                    break;
                case AttributeCategory.DrivingBehaviorTypes:
                    result = CopyKeysAsStrings(network.DrivingBehaviorTypes.Keys);
                    break;
                default:
                    result = Enumerable.Empty<string>();
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// The projection is lazy: the network's collection is read when the caller enumerates the
    /// result, not here.
    /// </summary>
    private static IEnumerable<string> CopyKeysAsStrings(IEnumerable<int> keys) {
        return keys.Select(x => x.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Each case walks only the objects that can refer to elements of that category. For every
    /// reference it calls Add with the referenced id and a label naming the referrer: a link or
    /// connector key for per-link references, or a fixed phrase otherwise. Categories without a
    /// case add nothing.
    /// </summary>
    private static void AppendNetworkImplicitReferences(VISSIMNetwork network, AttributeCategory dataCollectionType, TallyCollector accumulators) {
        BuildContext context = new BuildContext {
            Network = network,
            Collector = accumulators
        };
        // Links and connectors are handled as one list, links first, so both kinds of LinkModel go
        // through the same loops.
        List<LinkModel> linksAndConnectors = network.Links.Values.Cast<LinkModel>().Concat<LinkModel>(network.Connectors.Values).ToList();
        Func<LinkModel, string> keyOf = x => x.ID.ToString(CultureInfo.InvariantCulture);
        // The delegate is only invoked for the speed, time, distance, color and 2D/3D-distribution
        // categories, after each of them has added its own references.
        Action addLaneListReferences = context.AddSharedReferences;

        switch (dataCollectionType) {
            case AttributeCategory.DisplayTypes:
                foreach (LinkModel item in linksAndConnectors) {
                    accumulators.Add(item.DisplayTypeID, keyOf(item));

                    // Distinct collapses an id used on several lanes of one link into one entry,
                    // and non-positive ids are dropped. A map such as {1:4, 2:4, 3:0} therefore
                    // adds 4 once.
                    foreach (int laneListId in item.GetTypeIdMap().Values.Distinct().Where(laneListId => laneListId > 0))
                        accumulators.Add(laneListId, "Lane changes by " + keyOf(item));
                }

                foreach (MapElement section in network.Sections.Values)
                    accumulators.Add(section.DisplayTypeID, "Lanes used by sections");

                foreach (ElevatedObstacle obstacle in network.Obstacles.Values)
                    accumulators.Add(obstacle.DisplayTypeID, "Lanes used by Static Obstacles");

                break;
            case AttributeCategory.Levels:
                AddFlaggedLinkLevels(linksAndConnectors, keyOf, accumulators);

                foreach (MapElement section in network.Sections.Values)
                    accumulators.Add(section.Level, "Lanes used by sections");

                foreach (ElevatedObstacle obstacle in network.Obstacles.Values)
                    accumulators.Add(obstacle.Level, "Lanes used by Static Obstacles");

                break;
            case AttributeCategory.VehicleTypes:
                foreach (SignalSettings vehicleClass in network.VehicleClasses.Values) {
                    foreach (int vehicleType in vehicleClass.AllowedIds.Distinct())
                        accumulators.Add(vehicleType, "Vehicle counts by vehicle class");
                }

                foreach (ItemInfo composition in network.VehicleCompositions.Values) {
                    // Union merges the keys of both maps without duplicates, so a type present in
                    // both counts once per composition.
                    foreach (int vehicleType in composition.GetWeights().Keys.Union(composition.GetCounts().Keys))
                        accumulators.Add(vehicleType, "Vehicle counts by vehicle composition");
                }

                foreach (VehicleRoute busLine in network.BusLineDictionary.Values)
                    accumulators.Add(busLine.VehicleType, "Vehicle counts by bus line");

                break;
            case AttributeCategory.VehicleClasses:
                foreach (VehicleTypeMix linkBehaviorType in network.LinkBehaviorTypes.Values) {
                    foreach (int vehicleClassId in linkBehaviorType.GetShares().Keys)
                        accumulators.Add(vehicleClassId, "Vehicle count per vehicle class per link");
                }

                foreach (VISSIMDrivingBehavior driving in network.DrivingBehaviorTypes.Values) {
                    foreach (int vehicleClassId in driving.VehClassFollowing.Select(x => x.VehClass).Distinct())
                        accumulators.Add(vehicleClassId, "Car follow model parameters per vehicle class");
                }

                foreach (LinkModel item in linksAndConnectors) {
                    // A set per link means a class named by several sources, such as the link's
                    // own list and a lane closure, is counted once for that link.
                    HashSet<int> vehicleClassIds = new HashSet<int>(item.GetVehicleTypeIds());
                    foreach (LaneClosureSet lanesClass in new LaneClosureSet[] { item.LaneClosuresClass, item.NoLeftLaneChangeVehicleClassbyLane, item.NoRightLaneChangeVehicleClassbyLane }) {
                        // A missing closure set, or one whose closure map is null, is passed over.
                        if (lanesClass?.LaneClosures != null) {
                            vehicleClassIds.UnionWith(lanesClass.LaneClosures.Values.SelectMany(x => x));
                        }
                    }

                    // Only links that are SegmentProfile instances also add the keys of their
                    // Counts map.
                    if (item is SegmentProfile connector) {
                        vehicleClassIds.UnionWith(connector.Counts().Keys);
                    }

                    foreach (int vehicleClassId in vehicleClassIds) {
                        accumulators.Add(vehicleClassId, keyOf(item));
                    }
                }

                foreach (LaneSpeedRecord decision in network.DesiredSpeedDecisions.Values) {
                    foreach (int vehicleClassId in decision.SpeedDistributionDict.Keys)
                        accumulators.Add(vehicleClassId, "Desired speed decision per vehicle class");
                }

                foreach (LaneSegment rsa in network.RSAs.Values) {
                    foreach (int vehicleClassId in rsa.GetVehicleClassCounts().Keys.Union(rsa.GetClassValues().Keys))
                        accumulators.Add(vehicleClassId, "Routing considers vehicles");
                }

                // Static, partial and parking routing decisions are scanned in one pass. Their
                // VehicleClass entries are strings and go through the string form of Add.
                foreach (VehicleInput2 routing in network.StaticRoutingDecisions.Values.Concat<VehicleInput2>(network.PartialRoutingDecisions.Values).Concat<VehicleInput2>(network.ParkingRoutingDecisions.Values)) {
                    foreach (string vehicleClassId in routing.VehicleClass.Distinct())
                        accumulators.Add(vehicleClassId, "Routing decisions control vehicle class");
                }

                foreach (VISSIMSignalHead signalHead in network.AllSignalHeads) {
                    foreach (int vehicleClassId in signalHead.VehicleClasses.Distinct())
                        accumulators.Add(vehicleClassId, "Signal heads respond to vehicle class");
                }

                foreach (VISSIMPriorityRule priorityRule in network.PriorityRules.Values) {
                    foreach (int vehicleClassId in priorityRule.VehicleClasses.Distinct())
                        accumulators.Add(vehicleClassId, "Priority rules respond to vehicle class");

                    // Conflict markers sit inside priority rules, so each marker adds its classes
                    // under its own label in addition to its rule's.
                    foreach (VISSIMConflictMarker conflictMarker in priorityRule.ConflictMarkers) {
                        foreach (int vehicleClassId in conflictMarker.VehicleClasses.Distinct())
                            accumulators.Add(vehicleClassId, "Conflict markers respond to vehicle class");
                    }
                }

                foreach (VISSIMVehicleAttributeDecision attributeDecision in network.VehicleAttributeDecisions.Values) {
                    foreach (int vehicleClassId in attributeDecision.VehicleClasses.Distinct())
                        accumulators.Add(vehicleClassId, "Vehicle attribute decisions respond to vehicle class");
                }

                foreach (Detector detector in network.Detectors.Values) {
                    foreach (int vehicleClassId in detector.IncludedVehicleTypes.Distinct())
                        accumulators.Add(vehicleClassId, "Vehicle detectors filter vehicle class");
                }

                break;
            case AttributeCategory.SpeedDistributions:
                foreach (ItemInfo composition in network.VehicleCompositions.Values) {
                    // Here the values of GetCounts, not its keys, are taken as speed distribution
                    // ids, with one Add per entry and no Distinct.
                    foreach (int speedDistributionId in composition.GetCounts().Values)
                        accumulators.Add(speedDistributionId, "Each vehicle type uses a specified speed distribution for desired speed upon initialization");
                }

                foreach (LaneSpeedRecord decision in network.DesiredSpeedDecisions.Values) {
                    foreach (int speedDistributionId in decision.SpeedDistributionDict.Values.Distinct()) {
                        accumulators.Add(speedDistributionId, "Desired speed decision per vehicle class");
                    }
                }

                foreach (LaneSegment rsa in network.RSAs.Values) {
                    foreach (int speedDistributionId in rsa.GetVehicleClassCounts().Values.Distinct())
                        accumulators.Add(speedDistributionId, "Routing considers vehicles");
                }

                foreach (VehicleRoute busLine in network.BusLineDictionary.Values)
                    accumulators.Add(busLine.Priority, "Vehicle counts by bus line");

                foreach (VISSIMParkingLot parkingLot in network.ParkingLots.Values)
                    accumulators.Add(parkingLot.DefaultDesiredSpeed, "Each parking lot uses a specific speed distribution as a default for its parking vehicles");

                addLaneListReferences();

                break;
            case AttributeCategory.TimeDistributions:
                foreach (VISSIMDrivingBehavior driving in network.DrivingBehaviorTypes.Values) {
                    // The set joins the per-class w99cc1Distr values with the behaviour's own
                    // w99cc1Distr. It adds zipperOvtTmDistr only when that has a value, so each id
                    // counts once per behaviour.
                    HashSet<int> timeDistributionIds = new HashSet<int>(driving.VehClassFollowing.Select(x => x.w99cc1Distr)) {
                        driving.w99cc1Distr
                    };

                    if (driving.zipperOvtTmDistr.HasValue)
                        timeDistributionIds.Add(driving.zipperOvtTmDistr.Value);

                    foreach (int timeDistributionId in timeDistributionIds)
                        accumulators.Add(timeDistributionId, "Car follow model parameters per vehicle class");
                }

                foreach (VISSIMParkingLot parkingLot in network.ParkingLots.Values) {
                    // Distinct stops a lot that uses one id for both distributions from counting
                    // it twice.
                    foreach (int timeDistributionId in new[] { parkingLot.BlockingTimeDistribution, parkingLot.DirectionChangeDistribution }.Distinct())
                        accumulators.Add(timeDistributionId, "Each parking lot uses a specific speed distribution as a default for its parking vehicles");
                }

                foreach (VehicleInput2 parkingRouting in network.ParkingRoutingDecisions.Values) {
                    foreach (int timeDistributionId in parkingRouting.GetCounts().Values.Distinct())
                        accumulators.Add(timeDistributionId, "Parking zones assign specific times for parking");
                }

                foreach (VehicleRoute busLine in network.BusLineDictionary.Values) {
                    // Each bus line adds the id returned by Kind, then each distinct time
                    // distribution of its stops.
                    accumulators.Add(busLine.Kind, "Vehicle counts by bus line");

                    foreach (int timeDistributionId in busLine.Stops.Select(x => x.GetCount()).Distinct())
                        accumulators.Add(timeDistributionId, "Each bus stop uses a specific time distribution for its blocking time");
                }

                addLaneListReferences();

                break;
            case AttributeCategory.DistanceDistributions:
                foreach (LinkModel item in linksAndConnectors) {
                    // Every link or connector adds its lane change distance distribution.
                    // SegmentProfile links also add their Counts values, and the set keeps each id
                    // once per link.
                    HashSet<int> distanceDistributionIds = new HashSet<int>() { item.LaneChangeDistanceDistributionID };
                    if (item is SegmentProfile link) {
                        distanceDistributionIds.UnionWith(link.Counts().Values);
                    }

                    foreach (int distanceDistributionId in distanceDistributionIds)
                        accumulators.Add(distanceDistributionId, keyOf(item));
                }

                addLaneListReferences();

                break;
            case AttributeCategory.ColorDistributions:
                // Vehicle types whose ColorDistributionID is null are filtered out before Value is
                // read, so Value never throws here.
                foreach (VISSIMVehicleType vehicleType in network.VehicleTypes.Where(x => x.ColorDistributionID != null)) {
                    accumulators.Add(vehicleType.ColorDistributionID.Value, "Each vehicle type has a color distribution in the 1D 2D 3D models");
                }

                addLaneListReferences();

                break;
            case AttributeCategory.Model2D3DDistributions:
                foreach (VISSIMVehicleType vehicleType in network.VehicleTypes.Where(x => x.Model2D3DDistributionID != null)) {
                    accumulators.Add(vehicleType.Model2D3DDistributionID.Value, "Each vehicle type has a color distribution in the 1D 2D 3D models");
                }

                addLaneListReferences();

                break;
            case AttributeCategory.Models2D3D:
                foreach (RouteGroup distribution in network.Model2D3DDistributions.Values) {
                    // Each model id counts once per distribution, however many entries use it.
                    foreach (int modelId in distribution.GetEntries().Select(x => x.GetIndex()).Distinct())
                        accumulators.Add(modelId, "2D 3D model distribution use vehicle models");
                }

                break;
            case AttributeCategory.LinkBehaviorTypes:
                foreach (LinkModel item in linksAndConnectors) {
                    // A link's LinkBehaviorTypeID is merged with its per-lane values, so a lane
                    // that repeats the link's own type adds nothing extra.
                    HashSet<int> linkBehaviorTypeIds = new HashSet<int>(item.GetLaneTypeMap().Values) {
                        item.LinkBehaviorTypeID
                    };
                    foreach (int linkBehaviorTypeId in linkBehaviorTypeIds)
                        accumulators.Add(linkBehaviorTypeId, keyOf(item));
                }

                break;
            case AttributeCategory.DrivingBehaviorTypes:
                foreach (VehicleTypeMix linkBehaviorType in network.LinkBehaviorTypes.Values) {
                    // The set holds the driving behaviour ids from the share values plus the one
                    // from GetPosition, each counted once per link behaviour type.
                    HashSet<int> drivingBehaviorTypeIds = new HashSet<int>(linkBehaviorType.GetShares().Values) {
                        linkBehaviorType.GetPosition()
                    };

                    foreach (int drivingBehaviorTypeId in drivingBehaviorTypeIds)
                        accumulators.Add(drivingBehaviorTypeId, "Vehicle count per vehicle class per link");
                }

                break;
        }
    }

    private sealed partial class TallyCollector {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, ReferenceTally> _tallies = new Dictionary<string, ReferenceTally>();
    }

    private sealed partial class BuildContext {
        /// <summary>
        /// Filled by the object initializer in AppendNetworkImplicitReferences before its
        /// AddSharedReferences delegate is created.
        /// </summary>
        public VISSIMNetwork Network;
        public TallyCollector Collector;
    }
}
