/*
 * Builds the corridor demand model: AddCorridorLinks fills the network's link list with one record
 * per origin, entry path, corridor route, exit path and destination chain, and the other Add
 * methods then attach target descriptors that point at those records by their position in that
 * list. Each Add method scans the link list when it runs, so links must be added before any
 * targets, and the list must not be reordered afterwards. Matrix lookups use demandData through an
 * int?[] that maps zone positions to its rows and columns. TryBuildDemandMatrix separately builds
 * the origin–destination value matrix with locked and feasible cells, and ApplyDemandToSegments
 * writes per-zone totals back onto the zones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// For each entry path, keeps the origin records its filter accepts; for each exit path,
        /// keeps the destination records its filter accepts. It then routes between the two
        /// corridor zones and adds one link record per surviving origin and destination
        /// combination. An entry or exit path with no matching records, a pair with no route, or an
        /// excluded corridor pair adds nothing.
        /// </summary>
        private void AddCorridorLinks(IList<RouteNode> zones, IList<RoutePathBuilder> entryPaths, IList<RoutePathBuilder> exitPaths, IList<DemandRecord> originRecords, IList<DemandRecord> destinationRecords, int?[] matrixIndices, CorridorNetwork network)
        {
            HashSet<long> excludedLinks = routeFinder.GetBlockedLinkIds();
            // Express-lane links are added to the blocked set so that corridor routes are found
            // without them.
            excludedLinks.UnionWith(GetExpressLaneLinkIds());

            foreach (RoutePathBuilder entryPath in entryPaths)
            {
                ZoneConnectorFilter entryFilter = new ZoneConnectorFilter();
                entryFilter.path = entryPath;
                List<DemandRecord> origins = originRecords.Where(entryFilter.Matches).ToList();
                if (origins.Count == 0)
                {
                    continue;
                }

                foreach (RoutePathBuilder exitPath in exitPaths)
                {
                    SegmentFilter exitFilter = new SegmentFilter();
                    exitFilter.zoneSet = exitPath;
                    List<DemandRecord> destinations = destinationRecords.Where(exitFilter.Matches).ToList();
                    if (destinations.Count == 0)
                    {
                        continue;
                    }

                    // A fresh copy is made for each pair, so the path links added below do not
                    // carry over into the next entry and exit combination.
                    HashSet<long> blockedLinks = new HashSet<long>(excludedLinks);
                    blockedLinks.UnionWith(entryPath.GetLinkIds());
                    blockedLinks.UnionWith(exitPath.GetLinkIds());
                    // Item1 holds the route's link ids and Item2 its cost; an empty id list means
                    // no route exists while these links are blocked.
                    Tuple<List<long>, double> route = routeFinder.FindRoute(zones[entryPath.GetCorridorZoneIndex()], zones[exitPath.GetCorridorZoneIndex()], blockedLinks);
                    if (route.Item1.Count == 0)
                    {
                        continue;
                    }

                    // Scales the fallback seed down as route cost grows: a cost of 3000 gives 1 /
                    // (1 + 3) = 0.25, and a cost of 0 or any negative cost gives 1.
                    double distanceFactor = 1d / (1d + Math.Max(0d, route.Item2) / 1000d);
                    double pairValue = GetPairValue(zones, entryPath.GetCorridorZoneIndex(), exitPath.GetCorridorZoneIndex(), matrixIndices);
                    // Exclusion is always checked against the HOT class here, whatever class is
                    // selected elsewhere in the window.
                    if (IsPairExcluded(zones, entryPath.GetCorridorZoneIndex(), exitPath.GetCorridorZoneIndex(), VHelper.CorridorDemandClass.HOT))
                    {
                        continue;
                    }

                    foreach (DemandRecord origin in origins)
                    {
                        foreach (DemandRecord destination in destinations)
                        {
                            // Checks the two access legs, origin zone to entry zone and exit zone
                            // to destination zone; if either leg is excluded, the combination is
                            // skipped.
                            bool excluded = IsPairExcluded(zones, origin.GetZoneIndex(), entryPath.GetZoneIndex(), VHelper.CorridorDemandClass.HOT)
                                || IsPairExcluded(zones, exitPath.GetZoneIndex(), destination.GetZoneIndex(), VHelper.CorridorDemandClass.HOT);
                            if (excluded)
                            {
                                continue;
                            }

                            // The new record's position in this list is the index that connector,
                            // allocation and OD-pair targets store later.
                            List<TimingStats> links = network.GetLinks();
                            TimingStats link = new TimingStats();
                            link.SetOrigin(origin.GetZoneIndex());
                            link.SetEntryZone(entryPath.GetZoneIndex());
                            link.SetCorridorEntry(entryPath.GetCorridorZoneIndex());
                            link.SetCorridorExit(exitPath.GetCorridorZoneIndex());
                            link.SetExitZone(exitPath.GetZoneIndex());
                            link.SetDestination(destination.GetZoneIndex());
                            link.SetEntryPathId(entryPath.GetPathId());
                            link.SetExitPathId(exitPath.GetPathId());
                            link.SetLinkIds(route.Item1.ToList());
                            // A positive pair value seeds every record of this corridor pair
                            // alike; otherwise the seed is the geometric mean of the two record
                            // weights times the distance factor. For example, weights 400 and 100
                            // with factor 0.25 give sqrt(40000) * 0.25 = 50. Each weight and the
                            // result are floored at 1e-06, so the seed stays positive.
                            link.SetSeedValue(pairValue > 0d
                                ? pairValue
                                : Math.Max(1e-06, Math.Sqrt(Math.Max(1e-06, origin.GetWeight()) * Math.Max(1e-06, destination.GetWeight())) * distanceFactor));
                            links.Add(link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one volume target per entry or exit path that has a volume, linked to the records
        /// built from that path. It then adds one target per express-lane link that no path covers,
        /// the route finder knows, and has a volume, linked to every record whose route passes over
        /// it.
        /// </summary>
        private void AddZoneConnectors(VHelper.VISSIMNetwork network, int interval, IList<RoutePathBuilder> entryPaths, IList<RoutePathBuilder> exitPaths, CorridorNetwork corridorNetwork)
        {
            foreach (RoutePathBuilder path in entryPaths.Concat(exitPaths))
            {
                if (!path.GetVolume().HasValue)
                {
                    continue;
                }

                // A negative zone index marks the path as unzoned; otherwise the path's direction
                // decides between the entry and exit connector kinds.
                TransferKind kind = path.GetZoneIndex() < 0
                    ? TransferKind.UnzonedConnector
                    : path.IsEntry() ? TransferKind.EntryConnector : TransferKind.ExitConnector;
                TargetDescriptor target = new TargetDescriptor(path.Name, kind, path.GetVolume().Value, path.GetLinkId(), false);
                for (int index = 0; index < corridorNetwork.GetLinks().Count; index++)
                {
                    TimingStats link = corridorNetwork.GetLinks()[index];
                    // Because && binds tighter than ||, entry paths match on the record's entry
                    // path id and exit paths match on its exit path id.
                    bool matches = path.IsEntry() && link.GetEntryPathId() == path.GetPathId()
                        || !path.IsEntry() && link.GetExitPathId() == path.GetPathId();
                    if (matches)
                    {
                        target.GetIndices().Add(index);
                    }
                }
                corridorNetwork.GetTargets().Add(target);
            }

            HashSet<long> expressLinks = GetExpressLaneLinkIds();
            // A link counts as covered if it is any path's own link id (only when positive) or is
            // in that path's link list; covered links already have connector targets.
            HashSet<long> coveredLinks = new HashSet<long>();
            foreach (RoutePathBuilder path in entryPaths.Concat(exitPaths))
            {
                if (path.GetLinkId() > 0L)
                {
                    coveredLinks.Add(path.GetLinkId());
                }
                coveredLinks.UnionWith(path.GetLinkIds());
            }

            // Ordering by this key makes the express targets come out in a fixed order, not in the
            // hash set's enumeration order.
            foreach (long linkId in expressLinks.OrderBy<long, long>(DelegateCache.DelegateFactory.SelfKey))
            {
                if (coveredLinks.Contains(linkId) || !routeFinder.ContainsLink(linkId))
                {
                    continue;
                }

                int volume;
                // If no express volume is found for the interval, the link gets no target at all.
                if (!TryFindLinkVolume(network, linkId, interval, VehicleClass.Express, true, out volume))
                {
                    continue;
                }

                // A negative volume is clamped to 0 before it becomes the target value.
                TargetDescriptor target = new TargetDescriptor(StringTable.Lookup(114328954) + linkId.ToString(), TransferKind.ExpressSegment, Math.Max(0, volume), linkId, false);
                for (int index = 0; index < corridorNetwork.GetLinks().Count; index++)
                {
                    if (corridorNetwork.GetLinks()[index].GetLinkIds().Contains(linkId))
                    {
                        target.GetIndices().Add(index);
                    }
                }
                corridorNetwork.GetTargets().Add(target);
            }
        }

        /// <summary>
        /// Adds one allocation target per origin record that has an approach volume and one per
        /// destination record that has a departure volume. Each target's indices are the link
        /// records that share both the record's path id and its zone. ToDictionary throws on
        /// duplicate path keys.
        /// </summary>
        private static void AddAllocationLinks(IList<RouteNode> zones, IList<RoutePathBuilder> entryPaths, IList<RoutePathBuilder> exitPaths, IEnumerable<DemandRecord> originRecords, IEnumerable<DemandRecord> destinationRecords, CorridorNetwork network)
        {
            Dictionary<int, RoutePathBuilder> entryById = entryPaths.ToDictionary<RoutePathBuilder, int>(DelegateCache.DelegateFactory.EntryPathKey);
            foreach (DemandRecord origin in originRecords.Where(DelegateCache.DelegateFactory.HasApproachVolume))
            {
                // The indexer throws KeyNotFoundException if an origin record names a path id that
                // no entry path has.
                RoutePathBuilder entryPath = entryById[origin.GetPathId()];
                string name = StringTable.Lookup(114328926)
                    + zones[origin.GetZoneIndex()].ZoneId.ToString()
                    + StringTable.Lookup(114353052)
                    + zones[entryPath.GetZoneIndex()].ZoneId.ToString()
                    + StringTable.Lookup(114311908)
                    + origin.GetLabel()
                    + StringTable.Lookup(114329262)
                    + origin.GetWeight().ToString(StringTable.Lookup(114353264), CultureInfo.InvariantCulture)
                    + StringTable.Lookup(114314079);
                TargetDescriptor target = new TargetDescriptor(name, TransferKind.ApproachAllocation, origin.GetVolume().Value, 0L, false);
                for (int index = 0; index < network.GetLinks().Count; index++)
                {
                    TimingStats link = network.GetLinks()[index];
                    // A record belongs to this target only if it came through the same entry path
                    // and from the same origin zone.
                    if (link.GetEntryPathId() == origin.GetPathId() && link.GetOrigin() == origin.GetZoneIndex())
                    {
                        target.GetIndices().Add(index);
                    }
                }
                network.GetTargets().Add(target);
            }

            Dictionary<int, RoutePathBuilder> exitById = exitPaths.ToDictionary<RoutePathBuilder, int>(DelegateCache.DelegateFactory.ExitPathKey);
            foreach (DemandRecord destination in destinationRecords.Where(DelegateCache.DelegateFactory.HasDepartureVolume))
            {
                // As for origins, a destination path id missing from the exit paths throws here.
                RoutePathBuilder exitPath = exitById[destination.GetPathId()];
                string name = StringTable.Lookup(114329279)
                    + zones[exitPath.GetZoneIndex()].ZoneId.ToString()
                    + StringTable.Lookup(114353052)
                    + zones[destination.GetZoneIndex()].ZoneId.ToString()
                    + StringTable.Lookup(114311908)
                    + destination.GetLabel()
                    + StringTable.Lookup(114329262)
                    + destination.GetWeight().ToString(StringTable.Lookup(114353264), CultureInfo.InvariantCulture)
                    + StringTable.Lookup(114314079);
                TargetDescriptor target = new TargetDescriptor(name, TransferKind.DepartureAllocation, destination.GetVolume().Value, 0L, false);
                for (int index = 0; index < network.GetLinks().Count; index++)
                {
                    TimingStats link = network.GetLinks()[index];
                    // Matches records on both the exit path id and the destination zone, mirroring
                    // the origin case.
                    if (link.GetExitPathId() == destination.GetPathId() && link.GetDestination() == destination.GetZoneIndex())
                    {
                        target.GetIndices().Add(index);
                    }
                }
                network.GetTargets().Add(target);
            }
        }

        /// <summary>
        /// Adds locked OD-pair targets in two passes over one index from zone pairs to link
        /// records. The first pass covers pairs whose demand-matrix cell is adjacent, with the cell
        /// value as target. The second covers fixed-value HOT rules, with the rule value as target.
        /// A null network returns without changes.
        /// </summary>
        private void AddODPairRules(CorridorNetwork network, int?[] matrixIndices)
        {
            NetworkBuildState state = new NetworkBuildState();
            state.zones = network;
            if (state.zones == null)
            {
                return;
            }

            // Each record is indexed under up to three pairs: origin to entry zone, corridor entry
            // to corridor exit, and exit zone to destination. If two legs share a pair, the same
            // index is listed twice, which is why Distinct is applied below.
            Dictionary<Tuple<int, int>, List<int>> pairIndex = new Dictionary<Tuple<int, int>, List<int>>();
            List<RouteNode> zones = GetZonesForDemandClass(VHelper.CorridorDemandClass.HOT, true);
            for (int index = 0; index < state.zones.GetLinks().Count; index++)
            {
                TimingStats link = state.zones.GetLinks()[index];
                AddToPairIndex(pairIndex, link.GetOrigin(), link.GetEntryZone(), index);
                AddToPairIndex(pairIndex, link.GetCorridorEntry(), link.GetCorridorExit(), index);
                AddToPairIndex(pairIndex, link.GetExitZone(), link.GetDestination(), index);
            }

            foreach (KeyValuePair<Tuple<int, int>, List<int>> pair in pairIndex)
            {
                int origin = pair.Key.Item1;
                int destination = pair.Key.Item2;
                // Short-circuit order guarantees every array index used below is in range and
                // mapped to a matrix row or column.
                bool outOfRange = demandData == null || matrixIndices == null || origin < 0 || destination < 0
                    || origin >= matrixIndices.Length || destination >= matrixIndices.Length
                    || origin >= zones.Count || destination >= zones.Count
                    || !matrixIndices[origin].HasValue || !matrixIndices[destination].HasValue;
                if (outOfRange)
                {
                    continue;
                }

                // Pairs with a fixed-value rule are left to the second loop, so they do not get a
                // target from the matrix as well.
                if (FindRule(zones[origin], zones[destination], VHelper.CorridorDemandClass.HOT)?.Mode == VHelper.CorridorODPairRuleMode.FixedValue)
                {
                    continue;
                }

                int row = matrixIndices[origin].Value;
                int column = matrixIndices[destination].Value;
                // Only adjacent matrix cells become locked targets; other pairs stay free.
                if (!demandData.IsAdjacent(row, column))
                {
                    continue;
                }

                TargetDescriptor target = new TargetDescriptor(
                    StringTable.Lookup(114329230) + state.zones.GetZoneNames()[origin] + StringTable.Lookup(114353052) + state.zones.GetZoneNames()[destination],
                    TransferKind.LockedODPair,
                    Math.Max(0d, demandData.GetDistance(row, column)),
                    0L,
                    true);
                target.GetIndices().AddRange(pair.Value.Distinct());
                state.zones.GetTargets().Add(target);
            }

            // Maps each zone key to its position in the HOT zone list, keeping only zones that
            // state.IncludesZone accepts; a duplicate key would make ToDictionary throw.
            Dictionary<string, int> zoneIndexByKey = zones
                .Select<RouteNode, IndexedSegment<RouteNode, int>>(DelegateCache.DelegateFactory.IndexZone)
                .Where(state.IncludesZone)
                .ToDictionary<IndexedSegment<RouteNode, int>, string, int>(DelegateCache.DelegateFactory.IndexedZoneKey, DelegateCache.DelegateFactory.IndexedZoneIndex);
            foreach (VHelper.CorridorODPairRule rule in GetRulesForClass(VHelper.CorridorDemandClass.HOT).Where(DelegateCache.DelegateFactory.IsFixedValueRule))
            {
                int originIndex;
                int destinationIndex;
                // Null rule keys are replaced because Dictionary.TryGetValue throws on a null key;
                // a rule whose zones cannot be resolved is skipped.
                if (!zoneIndexByKey.TryGetValue(rule.OriginZoneKey ?? string.Empty, out originIndex)
                    || !zoneIndexByKey.TryGetValue(rule.DestinationZoneKey ?? string.Empty, out destinationIndex))
                {
                    continue;
                }

                TargetDescriptor target = new TargetDescriptor(
                    StringTable.Lookup(114342893) + state.zones.GetZoneNames()[originIndex] + StringTable.Lookup(114353052) + state.zones.GetZoneNames()[destinationIndex],
                    TransferKind.LockedODPair,
                    rule.FixedValue,
                    0L,
                    true);
                List<int> linkIndices;
                // A fixed rule whose pair has no link records is still added, as a target with no
                // indices.
                if (pairIndex.TryGetValue(Tuple.Create(originIndex, destinationIndex), out linkIndices))
                {
                    target.GetIndices().AddRange(linkIndices.Distinct());
                }
                state.zones.GetTargets().Add(target);
            }
        }

        /// <summary>
        /// Appends a link index to the list for an origin and destination pair, creating the list
        /// on first use; a negative zone on either side is ignored.
        /// </summary>
        private static void AddToPairIndex(IDictionary<Tuple<int, int>, List<int>> pairIndex, int origin, int destination, int linkIndex)
        {
            if (pairIndex == null || origin < 0 || destination < 0)
            {
                return;
            }

            Tuple<int, int> key = Tuple.Create(origin, destination);
            List<int> indices;
            if (!pairIndex.TryGetValue(key, out indices))
            {
                indices = new List<int>();
                pairIndex[key] = indices;
            }
            indices.Add(linkIndex);
        }

        /// <summary>
        /// Returns the clamped matrix value for two zone positions, or 0 when demand data is
        /// missing or either zone has no row or column.
        /// </summary>
        private double GetPairCost(int origin, int destination, int?[] matrixIndices)
        {
            bool outOfRange = demandData == null || matrixIndices == null || origin < 0 || destination < 0
                || origin >= matrixIndices.Length || destination >= matrixIndices.Length
                || !matrixIndices[origin].HasValue || !matrixIndices[destination].HasValue;
            if (outOfRange)
            {
                return 0d;
            }

            return Math.Max(0d, demandData.GetDistance(matrixIndices[origin].Value, matrixIndices[destination].Value));
        }

        /// <summary>
        /// Mirrors the range checks of GetPairCost, so adjacency is only read for mapped zones;
        /// every failed check gives false.
        /// </summary>
        private bool IsPairConnected(int origin, int destination, int?[] matrixIndices)
        {
            return demandData != null && matrixIndices != null && origin >= 0 && destination >= 0
                && origin < matrixIndices.Length && destination < matrixIndices.Length
                && matrixIndices[origin].HasValue && matrixIndices[destination].HasValue
                && demandData.IsAdjacent(matrixIndices[origin].Value, matrixIndices[destination].Value);
        }

        /// <summary>
        /// A positive Cost wins, then a positive Speed, then 1; for example, Cost 0 and Speed 50
        /// give 50, and a null zone gives 1.
        /// </summary>
        private static double GetSegmentWeight(RouteNode zone)
        {
            if (zone == null)
            {
                return 1d;
            }

            if (zone.Cost.HasValue && zone.Cost.Value > 0d)
            {
                return zone.Cost.Value;
            }

            if (zone.Speed.HasValue && zone.Speed.Value > 0d)
            {
                return zone.Speed.Value;
            }

            return 1d;
        }

        /// <summary>
        /// Uses the same priority as GetSegmentWeight, so the label names whichever value that
        /// method returns; the two must change together.
        /// </summary>
        private static string GetSegmentModeLabel(RouteNode zone)
        {
            if (zone != null && zone.Cost.HasValue && zone.Cost.Value > 0d)
            {
                return StringTable.Lookup(114329240);
            }

            if (zone != null && zone.Speed.HasValue && zone.Speed.Value > 0d)
            {
                return StringTable.Lookup(114329334);
            }

            return StringTable.Lookup(114329287);
        }

        /// <summary>
        /// Rewrites each zone's weight from totals stored at the same position as the zone in the
        /// list. Internal transfers and express-lane zones that already have a weight keep it. Any
        /// other zone gets the sum of its origin and destination totals; for example, 120 + 80
        /// gives 200 for a zone that is both origin and destination.
        /// </summary>
        private void ApplyDemandToSegments(IList<RouteNode> zones, ConnectionCache totals)
        {
            if (zones == null || totals == null || totals.GetOriginTotals() == null || totals.GetDestinationTotals() == null)
            {
                return;
            }

            for (int index = 0; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];
                if (zone == null)
                {
                    continue;
                }

                // Kept zones are refreshed and skipped, so the totals never overwrite them.
                bool keepWeight = zone.Weight.HasValue && (zone.IsInternalTransfer() || zone.PathType == VHelper.FreewayPathType.ExpressLanes);
                if (keepWeight)
                {
                    zone.SetDisplayWeight(zone.Weight);
                    zone.Direction(StringTable.Lookup(114329296));
                    RefreshZoneOutput(zone);
                    continue;
                }

                double total = 0d;
                if (zone.IsOrigin() && index < totals.GetOriginTotals().Length)
                {
                    total += totals.GetOriginTotals()[index];
                }
                if (zone.IsDestination() && index < totals.GetDestinationTotals().Length)
                {
                    total += totals.GetDestinationTotals()[index];
                }

                // A zero sum clears the weight to null instead of storing 0, and the label below
                // follows that choice.
                zone.Weight = total > 0d ? total : (double?)null;
                zone.SetDisplayWeight(zone.Weight);
                zone.Direction(zone.Weight.HasValue ? StringTable.Lookup(114329117) : StringTable.Lookup(114329136));
                RefreshZoneOutput(zone);
            }

            // The grid is refreshed once after all zones change, then the summary is rebuilt.
            if (IntersectionDataGrid != null)
            {
                IntersectionDataGrid.Items.Refresh();
            }
            RefreshSummary();
        }

        /// <summary>
        /// Builds the value matrix for the selected demand class from the loaded demand data, the
        /// zone totals and the OD rules. It returns false with an error when the corridor is
        /// invalid, no zones exist, no route finder exists, or managed-lane zones appear without
        /// count targets. A fixed rule on a pair that cannot pair also fails. Outputs start empty,
        /// so a failed call leaves matrix and feasible null.
        /// </summary>
        private bool TryBuildDemandMatrix(out LabeledMatrix matrix, out bool[,] feasible, out int freePairCount, out string summary, out string error)
        {
            matrix = null;
            feasible = null;
            freePairCount = 0;
            summary = string.Empty;
            error = string.Empty;
            // The OD matrix is rebuilt before any check runs, so it is refreshed even when this
            // method returns false.
            RebuildODMatrix();

            if (!HasValidCorridor(false))
            {
                error = StringTable.Lookup(114328351);
                return false;
            }

            List<RouteNode> zones = GetZonesForSelectedClass(true);
            if (zones.Count == 0)
            {
                error = StringTable.Lookup(114329213);
                return false;
            }

            if (routeFinder == null)
            {
                error = StringTable.Lookup(114329507);
                return false;
            }

            // When count targets cannot be used, any zone that requires managed-lane demand makes
            // the build fail.
            bool useCountTargets = VehicleClassRules2.IsManagedLaneClass(SelectedCorridorDemandClass) && CanUseHotDemand();
            if (!useCountTargets)
            {
                List<RouteNode> blockedZones = zones.Where(DelegateCache.DelegateFactory.RequiresManagedLaneDemand).ToList();
                if (blockedZones.Count > 0)
                {
                    error = StringTable.Lookup(114329501) + DescribeZones(blockedZones, 5) + StringTable.Lookup(114315568);
                    return false;
                }
            }

            LabeledMatrix source = demandData;
            // Name matching ignores case; if the source repeats a name, the later index wins.
            Dictionary<string, int> indexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (source != null)
            {
                for (int nameIndex = 0; nameIndex < source.NameCount(); nameIndex++)
                {
                    indexByName[source.GetNames()[nameIndex]] = nameIndex;
                }
            }

            int count = zones.Count;
            double[,] values = new double[count, count];
            bool[,] locked = new bool[count, count];
            feasible = new bool[count, count];
            double[] originTotals = new double[count];
            double[] destinationTotals = new double[count];
            // Holds each zone's row or column in the source matrix, or null when its key is not
            // found there.
            int?[] matrixIndices = new int?[count];
            double[,] feasibility = new double[count, count];
            List<string> names = zones.Select<RouteNode, string>(DelegateCache.DelegateFactory.ZoneKey).ToList();

            for (int index = 0; index < count; index++)
            {
                RouteNode zone = zones[index];
                int sourceIndex;
                if (indexByName.TryGetValue(names[index], out sourceIndex))
                {
                    matrixIndices[index] = sourceIndex;
                }
                if (zone.IsOrigin())
                {
                    // Zone totals come from Elevation, with a missing value read as 0; a zone that
                    // is not an origin or not a destination keeps 0 on that side.
                    originTotals[index] = zone.Elevation().HasValue ? zone.Elevation().Value : 0d;
                }
                if (zone.IsDestination())
                {
                    destinationTotals[index] = zone.Elevation().HasValue ? zone.Elevation().Value : 0d;
                }
            }

            if (useCountTargets)
            {
                summary = BuildCorridorSummary(zones, source, matrixIndices, originTotals, destinationTotals, SelectedCountTargetType, true);
            }

            for (int origin = 0; origin < count; origin++)
            {
                RouteNode originZone = zones[origin];
                for (int destination = 0; destination < count; destination++)
                {
                    RouteNode destinationZone = zones[destination];
                    // A pair can carry demand only from an origin zone to a destination zone with
                    // a different ZoneId that CanPairZones accepts.
                    bool pairable = originZone.IsOrigin() && destinationZone.IsDestination()
                        && originZone.ZoneId != destinationZone.ZoneId
                        && CanPairZones(originZone, destinationZone);
                    VHelper.CorridorODPairRule rule = FindRule(originZone, destinationZone, SelectedCorridorDemandClass);
                    // A fixed value on a pair that cannot carry demand stops the whole build,
                    // since the value would have nowhere to go.
                    if (rule?.Mode == VHelper.CorridorODPairRuleMode.FixedValue && !pairable)
                    {
                        error = StringTable.Lookup(114342893) + originZone.ZoneId.ToString()
                            + StringTable.Lookup(114353156) + destinationZone.ZoneId.ToString()
                            + StringTable.Lookup(114329406);
                        return false;
                    }

                    // An Excluded rule makes the pair infeasible; any other rule, or no rule,
                    // leaves feasibility to pairable alone.
                    feasible[origin, destination] = pairable && (rule == null || rule.Mode != VHelper.CorridorODPairRuleMode.Excluded);
                    feasibility[origin, destination] = feasible[origin, destination] ? 1 : 0;

                    // Unmapped zones keep value 0 and stay unlocked unless a rule below sets them.
                    if (source != null && matrixIndices[origin].HasValue && matrixIndices[destination].HasValue)
                    {
                        int row = matrixIndices[origin].Value;
                        int column = matrixIndices[destination].Value;
                        double value = source.GetDistance(row, column);
                        values[origin, destination] = value;
                        locked[origin, destination] = source.IsAdjacent(row, column);
                        // Counts cells left for the solver: feasible, with no rule, with positive
                        // totals on both sides and a positive source value.
                        if (feasible[origin, destination] && rule == null && originTotals[origin] > 0d && destinationTotals[destination] > 0d && value > 0d)
                        {
                            freePairCount = freePairCount + 1;
                        }
                    }

                    // Rules override the source cell: Excluded forces 0 and a fixed rule forces
                    // its value, and either way the cell is locked.
                    if (rule?.Mode == VHelper.CorridorODPairRuleMode.Excluded)
                    {
                        values[origin, destination] = 0d;
                        locked[origin, destination] = true;
                    }
                    else if (rule?.Mode == VHelper.CorridorODPairRuleMode.FixedValue)
                    {
                        values[origin, destination] = rule.FixedValue;
                        locked[origin, destination] = true;
                    }
                }
            }

            // The feasibility mask is passed as 1 and 0 doubles, row and column ordered like
            // names.
            SetZoneMatrix(names, feasibility);
            matrix = new LabeledMatrix(names, values, locked, ToNullableArray(originTotals), ToNullableArray(destinationTotals), true);
            return true;
        }
    }
}
