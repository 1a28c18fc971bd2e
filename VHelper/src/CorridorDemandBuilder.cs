/*
 * Turns a list of demand zones into a ScenarioData set for fitting origin–destination demand to
 * counts, and writes fitted values back onto zones. TryBuild runs a fixed pipeline with these
 * steps. Ramp and express-lane criteria are numbered by one shared counter. General-purpose zones
 * become candidate allocations on those criteria, and each criterion's count is split across its
 * allocations by weight. Every origin/destination criterion pair becomes route states. Constraint
 * rows then refer to those states by position, and locked and fixed-value pair rows come last
 * before input validation. Zone positions in the input list are the common key tying criteria,
 * allocations, states, names and calibration slots together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed partial class CorridorDemandBuilder
{
    partial void FindDetailZones(System.Collections.Generic.IList<NetworkElement> zoneList, ref System.Collections.Generic.List<NetworkElement> detailZones);

    private readonly VHelper.VISSIMNetwork network;
    private readonly VHelper.FreewayCorridorDefinition corridor;
    /// <summary>
    /// Supplies the general-purpose routes with their cost, the routes that avoid given link ids,
    /// the blocked-id set and per-link blocked checks. Every route state and every express-segment
    /// row depends on it.
    /// </summary>
    private readonly CorridorRouter router;
    /// <summary>
    /// Time interval handed to every count resolver, so all thresholds and express rows use the
    /// same interval.
    /// </summary>
    private readonly int interval;
    /// <summary>
    /// Calibrated matrix read for demand values and locks. It may be null, and then every
    /// calibrated demand is 0 and no pair counts as locked.
    /// </summary>
    private readonly CalibrationResult calibration;
    /// <summary>
    /// Zone list read only by BuildLockedPairs. Its positions must line up with the list given to
    /// TryBuild, because route states store positions from that list.
    /// </summary>
    private readonly System.Collections.Generic.IList<NetworkElement> zones;

    internal CorridorDemandBuilder(VHelper.VISSIMNetwork network, VHelper.FreewayCorridorDefinition corridor, CorridorRouter router, int interval, CalibrationResult calibration, System.Collections.Generic.IList<NetworkElement> zones)
    {
        this.network = network;
        this.corridor = corridor;
        this.router = router;
        this.interval = interval;
        this.calibration = calibration;
        // A null list becomes empty. BuildLockedPairs then finds no zone in range and adds no
        // calibration-locked or fixed-value rows.
        this.zones = zones ?? new System.Collections.Generic.List<NetworkElement>();
    }

    /// <summary>
    /// Returns false with a message in three cases: zones are DemandZoneDetail objects, either
    /// criterion list ends up empty, or validation fails. data stays null only in the first case;
    /// after that it holds whatever was built before the failure. The steps must run in this order,
    /// because each one reads what the one before wrote.
    /// </summary>
    internal bool TryBuild(System.Collections.Generic.IList<NetworkElement> zoneList, out ScenarioData data, out string error)
    {
        data = null;
        error = string.Empty;
        // DemandZoneDetail entries are refused before anything is built, and the message names
        // them through CorridorZoneBuilder.JoinConnectorNames.
        System.Collections.Generic.List<NetworkElement> detailZones = new System.Collections.Generic.List<NetworkElement>();
        FindDetailZones(zoneList, ref detailZones);
        bool hasDetailZones = detailZones.Count > 0;

        if (hasDetailZones)
        {
            error = "Input includes DemandZoneDetail as demand zones: " + CorridorZoneBuilder.JoinConnectorNames(detailZones, 5) + ". V-Helper-created DemandZone objects must not be passed into data-matrix creation.";
            return false;
        }

        // Names are taken in list order, so positions in data equal positions in zoneList.
        // BuildLockedPairs relies on this when it names rows.
        System.Collections.Generic.List<string> names = zoneList.Select(zone => zone.GetName()).ToList();
        data = new ScenarioData(names);
        // Used below as a lookup from ZoneId to the zone's position in zoneList. ToDictionary
        // throws on a repeated ZoneId, so zone ids must be unique.
        System.Collections.Generic.Dictionary<int, int> indexByZoneId = zoneList.Select((zone, index) => new ZoneIndexKey<int, int>(zone.ZoneId, index)).ToDictionary(pair => pair.SortKey, pair => pair.DisplayNumber);
        VHelper.VISSIMNetwork vissimNetwork = network;
        int timeInterval = interval;
        // Calibration slot per zone position, or null where the calibration has no matching key.
        System.Nullable<int>[] calibrationIndices = MapZoneIndices(zoneList, calibration);
        System.Collections.Generic.List<SelectionCriteria> originCriteria = new System.Collections.Generic.List<SelectionCriteria>();
        System.Collections.Generic.List<SelectionCriteria> destinationCriteria = new System.Collections.Generic.List<SelectionCriteria>();
        bool missingCriteria, invalid;
        // One counter, starting at 1, is shared by all three collectors, so every criterion gets
        // an index unique across both lists. Allocations and states refer to criteria by this
        // number. MergeAllocations ignores counts of 0 or less, which is why the counter starts at
        // 1.
        int nextIndex = 1;
        // Ramp origins come first, then ramp destinations, then express zones, so ramp criteria
        // get the lower indices.
        this.CollectRampCriteria(zoneList, indexByZoneId, vissimNetwork, timeInterval, true, ref nextIndex, originCriteria);
        this.CollectRampCriteria(zoneList, indexByZoneId, vissimNetwork, timeInterval, false, ref nextIndex, destinationCriteria);
        this.CollectExpressCriteria(zoneList, vissimNetwork, timeInterval, ref nextIndex, originCriteria, destinationCriteria);
        // Both sides need at least one criterion, since every route state joins an origin
        // criterion with a destination criterion.
        missingCriteria = originCriteria.Count == 0 || destinationCriteria.Count == 0;

        if (missingCriteria)
        {
            error = "Numbered DZs were provided, but no valid VISSIM-supported corridor segment/link/connector context existed for all selected zone connectors.";
            return false;
        }

        // The origin builder uses only enabled criteria and the destination builder only disabled
        // ones. The enabled flag is true for every origin criterion and false for every
        // destination criterion.
        System.Collections.Generic.List<DisplayOptions> originAllocations = this.BuildOriginAllocations(zoneList, originCriteria, calibrationIndices, data);
        System.Collections.Generic.List<DisplayOptions> destinationAllocations = BuildDestinationAllocations(zoneList, destinationCriteria, calibrationIndices, data);
        // Limits must be set here before AddAllocationRows reads them as row targets.
        DistributeThresholds(originCriteria, originAllocations);
        DistributeThresholds(destinationCriteria, destinationAllocations);
        // States must exist before any rows are added, because rows store the positions of the
        // states they cover.
        this.BuildSearchStates(zoneList, originCriteria, destinationCriteria, originAllocations, destinationAllocations, calibrationIndices, data);
        this.AddCriteriaRows(vissimNetwork, timeInterval, originCriteria, destinationCriteria, data);
        AddAllocationRows(zoneList, originCriteria, destinationCriteria, originAllocations, destinationAllocations, data);
        // Locked and fixed-value rows go last and reuse the state positions already in data.
        this.BuildLockedPairs(data, calibrationIndices);
        AnalysisResult validation = CountFitBridge.ValidateInput(data, null);
        invalid = !validation.IsValid;

        if (invalid)
        {
            // Validation errors are joined one per line into the error text.
            error = string.Join(System.Environment.NewLine, validation.GetErrors());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns an array as long as zoneList that holds, for each zone, the position of its ZoneId
    /// among the calibration's zone keys. The entry is null when there is no match, when the zone
    /// is null, or when either input is null. Keys are compared without regard to case, and ZoneId
    /// is formatted with the invariant culture, so ZoneId 12 matches key "12".
    /// </summary>
    internal static System.Nullable<int>[] MapZoneIndices(System.Collections.Generic.IList<NetworkElement> zoneList, CalibrationResult result)
    {
        int keyIndex, zoneIndex;
        int count = zoneList != null ? zoneList.Count : 0;
        System.Nullable<int>[] indices = new System.Nullable<int>[count];
        bool missingInput = zoneList == null || result == null;

        if (missingInput)
        {
            return indices;
        }

        // If a key occurs twice, the later position wins because the dictionary entry is
        // overwritten.
        System.Collections.Generic.Dictionary<string, int> indexByKey = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        keyIndex = 0;

        while (keyIndex < result.NameCount())
        {
            indexByKey[result.GetNames()[keyIndex]] = keyIndex;
            keyIndex = keyIndex + 1;
        }

        zoneIndex = 0;

        while (zoneIndex < count)
        {
            NetworkElement zone = zoneList[zoneIndex];
            bool missingZone = zone == null;

            if (missingZone)
            {
                zoneIndex++;
                continue;
            }

            string key = zone.ZoneId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int calibrationIndex;
            bool found = indexByKey.TryGetValue(key, out calibrationIndex);

            if (found)
            {
                indices[zoneIndex] = calibrationIndex;
            }

            zoneIndex++;
        }

        return indices;
    }

    /// <summary>
    /// Writes fitted demand back onto each element by list position: weight i and offset i belong
    /// to element i. Positions beyond either array's length simply contribute nothing. Every
    /// element that is not null, whether preserved or recomputed, is then synced through
    /// DemandFlowHelper.SyncPathDemand.
    /// </summary>
    internal static void ApplyLinkDemand(System.Collections.Generic.IList<NetworkElement> elements, AnalysisResult result, bool applyToNetwork, System.Collections.Generic.HashSet<long> linkIds)
    {
        bool missingInput = elements == null || result == null || result.GetWeights() == null || result.GetOffsets() == null;

        if (missingInput)
        {
            return;
        }

        int index = 0;

        while (index < elements.Count)
        {
            NetworkElement element = elements[index];
            bool missingElement = element == null;

            if (missingElement)
            {
                index++;
                continue;
            }

            System.Nullable<double> current = element.MaxSpeed;
            // Internal transfers and express-lane elements that already carry MaxSpeed keep that
            // value and are marked as preserved. Such elements without a value are recomputed like
            // any other.
            bool preserve = current.HasValue && (element.IsInternalTransfer() || element.PathType == VHelper.FreewayPathType.ExpressLanes);

            if (preserve)
            {
                element.SetOrder(element.MaxSpeed);
                element.SetComment("PHourMissingExpressPreserved");
                DemandFlowHelper.SyncPathDemand(element, applyToNetwork, linkIds);
                index++;
                continue;
            }

            double demand = 0d;
            // The weight counts when the element accepts origins and the offset when it accepts
            // destinations. Weight 120 and offset 40 on an element that accepts both gives 160.
            bool hasOrigin = element.AcceptsOrigin() && index < result.GetWeights().Length;

            if (hasOrigin)
            {
                demand = demand + result.GetWeights()[index];
            }

            bool hasDestination = element.AcceptsDestination() && index < result.GetOffsets().Length;

            if (hasDestination)
            {
                demand = demand + result.GetOffsets()[index];
            }

            // A sum of 0 or less clears MaxSpeed to null, and the comment then marks the element
            // as having no row.
            element.MaxSpeed = demand > 0d ? demand : null;
            element.SetOrder(element.MaxSpeed);
            element.SetComment(element.MaxSpeed.HasValue ? "PHourCalculated" : "PHourMissingNoLiveEnforcementRow");
            DemandFlowHelper.SyncPathDemand(element, applyToNetwork, linkIds);
            index++;
        }
    }

    /// <summary>
    /// Builds one criterion per internal-transfer, express-lane zone on the requested side whose
    /// GetLanes value names another zone id in the list. The criterion stores the paired zone's
    /// position as minimum, the ramp zone's position as maximum, the connector link id and a
    /// threshold. isOrigin also becomes the enabled flag, which later steps use to tell origin
    /// criteria from destination criteria.
    /// </summary>
    private void CollectRampCriteria(System.Collections.Generic.IList<NetworkElement> zoneList, System.Collections.Generic.Dictionary<int, int> indexByZoneId, VHelper.VISSIMNetwork vissimNetwork, int timeInterval, bool isOrigin, ref int nextIndex, System.Collections.Generic.List<SelectionCriteria> criteria)
    {
        foreach (NetworkElement zone in zoneList)
        {
            bool skip = zone == null || !zone.IsInternalTransfer() || !(isOrigin ? zone.AcceptsOrigin() : zone.AcceptsDestination()) || !(zone.PathType == VHelper.FreewayPathType.ExpressLanes) || !zone.GetLanes().HasValue;

            if (skip)
            {
                continue;
            }

            int pairedIndex;
            int zoneIndex = indexByZoneId[zone.ZoneId];
            // GetLanes holds the paired zone's id. Pairs whose id is not in the list, or whose
            // partner is itself express-lane, are dropped.
            bool invalidPair = !indexByZoneId.TryGetValue(zone.GetLanes().Value, out pairedIndex) || zoneList[pairedIndex].PathType == VHelper.FreewayPathType.ExpressLanes;

            if (invalidPair)
            {
                continue;
            }

            // A zone whose connector link is missing from the network's connector table, or maps
            // to null, yields no criterion.
            long linkId = CorridorZoneBuilder.GetConnectorLinkId(zone);
            SegmentProfile connector;
            bool missingConnector = !vissimNetwork.Connectors.TryGetValue(linkId, out connector) || connector == null;

            if (missingConnector)
            {
                continue;
            }

            // The threshold comes from the two zones' own values first. Only when none exists is
            // it resolved from the network for the express vehicle class.
            System.Nullable<double> demand = GetRepresentativeDemand(zone, zoneList[pairedIndex]);
            bool missingDemand = !demand.HasValue;

            if (missingDemand)
            {
                bool found;
                int resolved;
                found = DemandFlowHelper.TryResolveConnectorPath(vissimNetwork, zone, connector, timeInterval, RoutingEnums.VehicleClass.Express, CorridorLinkCollector.CollectExpressLaneLinks(corridor), isOrigin, out resolved, CorridorBuilder.CollectLinkIds(corridor));

                if (found)
                {
                    // A negative resolved value is clamped to 0. If resolving fails, the threshold
                    // stays null, and the criterion later gets no criterion row and distributes no
                    // limits.
                    demand = System.Math.Max(0, resolved);
                }
            }

            SelectionCriteria criterion = new SelectionCriteria();
            criterion.SetIndex(nextIndex++);
            criterion.SetEnabled(isOrigin);
            criterion.SetMinimum(pairedIndex);
            criterion.SetMaximum(zoneIndex);
            criterion.SetIdentifier(linkId);
            criterion.SetThreshold(demand);
            // Names read in travel direction. For an origin, paired zone 5 and ramp zone 9 give
            // DZ5-RW-DZ9; for a destination the ramp zone comes first.
            criterion.Name = isOrigin ? "DZ" + zoneList[pairedIndex].ZoneId + "-RW-DZ" + zone.ZoneId : "DZ" + zone.ZoneId + "-RW-DZ" + zoneList[pairedIndex].ZoneId;

            CorridorLinkCollector.ApplyPathConnectionLinks(corridor, criterion, zone);
            criteria.Add(criterion);
        }
    }

    /// <summary>
    /// Collects MaxSpeed and GetSpeed of both zones, keeping those that
    /// DemandFlowHelper.AddIfNonNegative accepts, and returns the smallest.
    /// </summary>
    private static System.Nullable<double> GetRepresentativeDemand(NetworkElement zone, NetworkElement pairedZone)
    {
        System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();

        if (zone != null)
        {
            DemandFlowHelper.AddIfNonNegative(values, zone.MaxSpeed);
            DemandFlowHelper.AddIfNonNegative(values, zone.GetSpeed());
        }

        if (pairedZone != null)
        {
            DemandFlowHelper.AddIfNonNegative(values, pairedZone.MaxSpeed);
            DemandFlowHelper.AddIfNonNegative(values, pairedZone.GetSpeed());
        }

        // No accepted value gives null. For example, MaxSpeed 300 with no speed on the zone, and
        // 250 and 400 on the paired zone, gives 250.
        return values.Count > 0 ? values.Min() : null;
    }

    /// <summary>
    /// Adds criteria for express-lane zones that are not internal transfers. A zone gets an origin
    /// criterion if it accepts origins and a destination criterion if it accepts destinations. Both
    /// are keyed by the zone's link number, with the zone position as maximum. Unlike ramp
    /// criteria, no minimum is set.
    /// </summary>
    private void CollectExpressCriteria(System.Collections.Generic.IList<NetworkElement> zoneList, VHelper.VISSIMNetwork vissimNetwork, int timeInterval, ref int nextIndex, System.Collections.Generic.ICollection<SelectionCriteria> originCriteria, System.Collections.Generic.ICollection<SelectionCriteria> destinationCriteria)
    {
        System.Collections.Generic.HashSet<long> expressLinks = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
        int index = 0;

        while (index < zoneList.Count)
        {
            NetworkElement zone = zoneList[index];
            int resolved;
            bool skip = zone == null || zone.IsInternalTransfer() || !(zone.PathType == VHelper.FreewayPathType.ExpressLanes);

            if (skip)
            {
                index++;
                continue;
            }

            // One network count per zone serves as the threshold on both sides. It is clamped to
            // 0, or left null when resolving fails.
            bool found = DemandFlowHelper.TryResolvePathValue(vissimNetwork, zone, timeInterval, RoutingEnums.VehicleClass.Express, expressLinks, out resolved, CorridorBuilder.CollectLinkIds(corridor));
            bool isOrigin = zone.AcceptsOrigin();

            if (isOrigin)
            {
                SelectionCriteria criterion = new SelectionCriteria();
                criterion.SetIndex(nextIndex++);
                criterion.SetEnabled(true);
                criterion.SetMaximum(index);
                criterion.SetIdentifier(zone.GetLinkNumber());
                criterion.SetThreshold(found ? System.Math.Max(0, resolved) : null);
                criterion.Name = "DZ" + zone.ZoneId;
                originCriteria.Add(criterion);
            }

            bool isDestination = zone.AcceptsDestination();

            if (isDestination)
            {
                SelectionCriteria criterion = new SelectionCriteria();
                criterion.SetIndex(nextIndex++);
                criterion.SetEnabled(false);
                criterion.SetMaximum(index);
                criterion.SetIdentifier(zone.GetLinkNumber());
                criterion.SetThreshold(found ? System.Math.Max(0, resolved) : null);
                criterion.Name = "RW-DZ" + zone.ZoneId;
                destinationCriteria.Add(criterion);
            }

            index++;
        }
    }

    /// <summary>
    /// Builds allocations for every enabled criterion. Each criterion first gets one placeholder.
    /// Then every general-purpose origin zone gets one candidate per criterion, provided the zone
    /// has a general-purpose route to the criterion's paired zone and no HOT rule excludes the
    /// pair. A candidate's rank is the zone position, its count is the criterion index and its
    /// threshold is the route cost.
    /// </summary>
    private System.Collections.Generic.List<DisplayOptions> BuildOriginAllocations(System.Collections.Generic.IList<NetworkElement> zoneList, System.Collections.Generic.IList<SelectionCriteria> criteria, System.Nullable<int>[] calibrationIndices, ScenarioData data)
    {
        int zoneIndex;
        System.Collections.Generic.List<DisplayOptions> allocations = new System.Collections.Generic.List<DisplayOptions>();

        // The placeholder has rank -1, weight 1 and threshold 0. It gives each criterion at least
        // one allocation, so BuildSearchStates always has an origin match for it.
        foreach (SelectionCriteria criterion in criteria.Where(item => item.IsEnabled()))
        {
            DisplayOptions placeholder = new DisplayOptions();
            placeholder.SetRank(-1);
            placeholder.SetCount(criterion.GetIndex());
            placeholder.SetWeight(1d);
            placeholder.SetThreshold(0d);
            allocations.Add(placeholder);
        }

        zoneIndex = 0;

        while (zoneIndex < zoneList.Count)
        {
            NetworkElement zone = zoneList[zoneIndex];
            bool skip = zone == null || zone.IsInternalTransfer() || !zone.AcceptsOrigin() || zone.PathType == VHelper.FreewayPathType.ExpressLanes;

            if (skip)
            {
                zoneIndex++;
                continue;
            }

            var candidates = new System.Collections.Generic.List<DisplayOptions>();

            foreach (SelectionCriteria criterion in criteria.Where(item => item.IsEnabled() && item.GetMinimum() >= 0))
            {
                // The route goes from the zone to the criterion's paired zone, stored as its
                // minimum. An empty link list means the pair is unreachable.
                System.Tuple<System.Collections.Generic.List<long>, double> route = router.RouteBetweenZones(zone, zoneList[criterion.GetMinimum()], VHelper.CorridorDemandClass.GeneralPurpose);
                bool noRoute = route.Item1.Count == 0;

                if (noRoute)
                {
                    continue;
                }

                bool excluded = CorridorRuleLookup.IsPairExcluded(corridor, zoneList, zoneIndex, criterion.GetMinimum(), VHelper.CorridorDemandClass.HOT);

                if (excluded)
                {
                    continue;
                }

                // Demand is a HOT fixed value when a fixed-value rule exists, otherwise the
                // calibrated demand.
                double demand = this.GetPairDemand(zoneList, zoneIndex, criterion.GetMinimum(), calibrationIndices);
                bool fixedRule = CorridorRuleLookup.FindPairRule(corridor, zone, zoneList[criterion.GetMinimum()], VHelper.CorridorDemandClass.HOT)?.Mode == VHelper.CorridorODPairRuleMode.FixedValue;

                DisplayOptions candidate = new DisplayOptions();
                candidate.SetRank(zoneIndex);
                candidate.SetCount(criterion.GetIndex());
                candidate.SetThreshold(route.Item2);
                candidate.SetEnabled(demand > 0d && !fixedRule);
                // Fixed-value pairs are never enabled but always locked. A lock in the calibration
                // also locks the candidate.
                candidate.SetLocked(fixedRule || IsCalibratedPair(zoneIndex, criterion.GetMinimum(), calibrationIndices));
                candidate.SetLabel(fixedRule ? "HOTFixedInteriorDemand" : (demand > 0d ? "StandardizedPHourDemand" : GetFallbackSource(zone)));
                // Without positive demand the weight falls back to the zone's own value, and the
                // label names that source. GetFallbackDemand and GetFallbackSource must therefore
                // stay in step.
                candidate.SetWeight(demand > 0d ? demand : GetFallbackDemand(zone));
                candidates.Add(candidate);
            }

            MergeAllocations(candidates, allocations, data);
            zoneIndex++;
        }

        return allocations;
    }

    /// <summary>
    /// Mirror of the origin builder for disabled, that is destination, criteria. Here the route
    /// runs from the criterion's paired zone to the zone. The exclusion, rule and demand lookups
    /// take the paired zone as origin and the zone as destination.
    /// </summary>
    private System.Collections.Generic.List<DisplayOptions> BuildDestinationAllocations(System.Collections.Generic.IList<NetworkElement> zoneList, System.Collections.Generic.IList<SelectionCriteria> criteria, System.Nullable<int>[] calibrationIndices, ScenarioData data)
    {
        int zoneIndex;
        System.Collections.Generic.List<DisplayOptions> allocations = new System.Collections.Generic.List<DisplayOptions>();

        foreach (SelectionCriteria criterion in criteria.Where(item => !item.IsEnabled()))
        {
            DisplayOptions placeholder = new DisplayOptions();
            placeholder.SetRank(-1);
            placeholder.SetCount(criterion.GetIndex());
            placeholder.SetWeight(1d);
            placeholder.SetThreshold(0d);
            allocations.Add(placeholder);
        }

        zoneIndex = 0;

        while (zoneIndex < zoneList.Count)
        {
            NetworkElement zone = zoneList[zoneIndex];
            bool skip = zone == null || zone.IsInternalTransfer() || !zone.AcceptsDestination() || zone.PathType == VHelper.FreewayPathType.ExpressLanes;

            if (skip)
            {
                zoneIndex++;
                continue;
            }

            var candidates = new System.Collections.Generic.List<DisplayOptions>();

            foreach (SelectionCriteria criterion in criteria.Where(item => !item.IsEnabled() && item.GetMinimum() >= 0))
            {
                // Route direction is reversed compared with the origin builder: paired zone first,
                // then the destination zone.
                System.Tuple<System.Collections.Generic.List<long>, double> route = router.RouteBetweenZones(zoneList[criterion.GetMinimum()], zone, VHelper.CorridorDemandClass.GeneralPurpose);
                bool noRoute = route.Item1.Count == 0;

                if (noRoute)
                {
                    continue;
                }

                bool excluded = CorridorRuleLookup.IsPairExcluded(corridor, zoneList, criterion.GetMinimum(), zoneIndex, VHelper.CorridorDemandClass.HOT);

                if (excluded)
                {
                    continue;
                }

                double demand = this.GetPairDemand(zoneList, criterion.GetMinimum(), zoneIndex, calibrationIndices);
                bool fixedRule = CorridorRuleLookup.FindPairRule(corridor, zoneList[criterion.GetMinimum()], zone, VHelper.CorridorDemandClass.HOT)?.Mode == VHelper.CorridorODPairRuleMode.FixedValue;

                DisplayOptions candidate = new DisplayOptions();
                candidate.SetRank(zoneIndex);
                candidate.SetCount(criterion.GetIndex());
                candidate.SetThreshold(route.Item2);
                candidate.SetEnabled(demand > 0d && !fixedRule);
                candidate.SetLocked(fixedRule || IsCalibratedPair(criterion.GetMinimum(), zoneIndex, calibrationIndices));
                candidate.SetLabel(fixedRule ? "HOTFixedInteriorDemand" : (demand > 0d ? "StandardizedPHourDemand" : GetFallbackSource(zone)));
                candidate.SetWeight(demand > 0d ? demand : GetFallbackDemand(zone));
                candidates.Add(candidate);
            }

            MergeAllocations(candidates, allocations, data);
            zoneIndex++;
        }

        return allocations;
    }

    /// <summary>
    /// Adds each candidate with a rank of 0 or more and a positive count, unless the allocation
    /// list already contains it according to Contains.
    /// </summary>
    private static void MergeAllocations(System.Collections.Generic.IList<DisplayOptions> candidates, System.Collections.Generic.ICollection<DisplayOptions> allocations, ScenarioData data)
    {
        foreach (DisplayOptions candidate in candidates.Where(item => item.GetRank() >= 0 && item.GetCount() > 0))
        {
            bool missing = !allocations.Contains(candidate);

            if (missing)
            {
                allocations.Add(candidate);
            }
        }

        // If any candidate has a negative rank and a positive count, those are added too. The
        // scenario count in data rises by one for each such candidate, and the method returns at
        // once.
        System.Collections.Generic.List<DisplayOptions> unranked = candidates.Where(item => item.GetRank() < 0 && item.GetCount() > 0).ToList();
        bool hasUnranked = unranked.Count > 0;

        if (hasUnranked)
        {
            foreach (DisplayOptions candidate in unranked)
            {
                bool missing = !allocations.Contains(candidate);

                if (missing)
                {
                    allocations.Add(candidate);
                }

                data.SetCount(data.GetCount() + 1);
            }

            return;
        }

        // Otherwise the lowest-weight candidate is added if absent, whatever its rank or count. An
        // empty candidate list adds nothing.
        DisplayOptions first = candidates.OrderBy(item => item.GetWeight()).FirstOrDefault();
        bool hasFirst = first != null;

        if (hasFirst)
        {
            bool missing = !allocations.Contains(first);

            if (missing)
            {
                allocations.Add(first);
            }
        }
    }

    /// <summary>
    /// Splits each criterion's threshold over all allocations carrying its index, in proportion to
    /// weight, and stores each share as that allocation's limit. For example, a threshold of 600
    /// over the placeholder (weight 1) and candidates of weight 100 and 199 gives a total of 300
    /// and limits of 2, 200 and 398.
    /// </summary>
    private static void DistributeThresholds(System.Collections.Generic.IEnumerable<SelectionCriteria> criteria, System.Collections.Generic.IList<DisplayOptions> allocations)
    {
        foreach (SelectionCriteria criterion in criteria)
        {
            // Criteria with no threshold or a negative minimum are passed over, so their
            // allocations get no limit from here.
            bool skip = !criterion.GetThreshold().HasValue || criterion.GetMinimum() < 0;

            if (skip)
            {
                continue;
            }

            System.Collections.Generic.List<DisplayOptions> matches = allocations.Where(item => item.GetCount() == criterion.GetIndex()).ToList();
            bool noMatches = matches.Count == 0;

            if (noMatches)
            {
                continue;
            }

            double total = matches.Sum(item => item.GetWeight());

            foreach (DisplayOptions match in matches)
            {
                // A negative weight gets a share of 0. A total of 0 or less falls back to equal
                // shares.
                double share = total > 0d ? System.Math.Max(0d, match.GetWeight()) / total : 1d / matches.Count;
                match.SetLimit(criterion.GetThreshold().Value * share);
            }
        }
    }

    /// <summary>
    /// Creates one route state for each combination of origin criterion, destination criterion,
    /// origin allocation and destination allocation. A state is made only when both criteria have
    /// allocations, a route exists between the two ramp zones and no HOT exclusion applies.
    /// </summary>
    private void BuildSearchStates(System.Collections.Generic.IList<NetworkElement> zoneList, System.Collections.Generic.IList<SelectionCriteria> originCriteria, System.Collections.Generic.IList<SelectionCriteria> destinationCriteria, System.Collections.Generic.IList<DisplayOptions> originAllocations, System.Collections.Generic.IList<DisplayOptions> destinationAllocations, System.Nullable<int>[] calibrationIndices, ScenarioData data)
    {
        System.Collections.Generic.HashSet<long> blockedIds = router.GetBlockedIds();
        // Express-lane links are added to the router's blocked ids, so the connecting route is
        // searched without them.
        blockedIds.UnionWith(CorridorLinkCollector.CollectExpressLaneLinks(corridor));

        foreach (SelectionCriteria origin in originCriteria)
        {
            System.Collections.Generic.List<DisplayOptions> originMatches = originAllocations.Where(item => item.GetCount() == origin.GetIndex()).ToList();

            if (originMatches.Count == 0)
            {
                continue;
            }

            foreach (SelectionCriteria destination in destinationCriteria)
            {
                System.Collections.Generic.List<DisplayOptions> destinationMatches = destinationAllocations.Where(item => item.GetCount() == destination.GetIndex()).ToList();
                bool noMatches = destinationMatches.Count == 0;

                if (noMatches)
                {
                    continue;
                }

                var avoidIds = new System.Collections.Generic.HashSet<long>(blockedIds);
                avoidIds.UnionWith(origin.GetSelectedIds());
                avoidIds.UnionWith(destination.GetSelectedIds());
                // The route runs between the two criteria's maximum zones and avoids both
                // criteria's selected ids as well. Every state for one criterion pair therefore
                // shares the same link list.
                System.Tuple<System.Collections.Generic.List<long>, double> route = router.RouteAvoiding(zoneList[origin.GetMaximum()], zoneList[destination.GetMaximum()], avoidIds);
                bool noRoute = route.Item1.Count == 0;

                if (noRoute)
                {
                    continue;
                }

                // Route cost shrinks the fallback seed. A cost of 500 gives 1 / (1 + 0.5) ≈ 0.667,
                // and a cost of 0 or less gives 1.
                double costFactor = 1d / (1d + System.Math.Max(0d, route.Item2) / 1000d);
                double pairDemand = this.GetPairDemand(zoneList, origin.GetMaximum(), destination.GetMaximum(), calibrationIndices);
                bool excludedPair = CorridorRuleLookup.IsPairExcluded(corridor, zoneList, origin.GetMaximum(), destination.GetMaximum(), VHelper.CorridorDemandClass.HOT);

                if (excludedPair)
                {
                    continue;
                }

                bool excluded;
                System.Collections.Generic.List<SearchState> states;

                foreach (DisplayOptions originMatch in originMatches)
                {
                    foreach (DisplayOptions destinationMatch in destinationMatches)
                    {
                        // A state is skipped when either outer leg is a HOT-excluded pair. The
                        // outer legs run from the origin allocation's zone to the origin paired
                        // zone, and from the destination paired zone to the destination
                        // allocation's zone.
                        excluded = CorridorRuleLookup.IsPairExcluded(corridor, zoneList, originMatch.GetRank(), origin.GetMinimum(), VHelper.CorridorDemandClass.HOT) || CorridorRuleLookup.IsPairExcluded(corridor, zoneList, destination.GetMinimum(), destinationMatch.GetRank(), VHelper.CorridorDemandClass.HOT);

                        if (excluded)
                        {
                            continue;
                        }

                        states = data.GetRoutes();
                        SearchState state = new SearchState();
                        // A state records three legs as zone positions. Start/end runs from the
                        // allocation zone to the origin paired zone, min/max from the origin ramp
                        // zone to the destination ramp zone, and left/right from the destination
                        // paired zone to the allocation zone. Placeholders put -1 into start or
                        // right. Width and height hold the two criterion indices that rows match
                        // on later.
                        state.SetStartIndex(originMatch.GetRank());
                        state.SetEndIndex(origin.GetMinimum());
                        state.SetMinIndex(origin.GetMaximum());
                        state.SetMaxIndex(destination.GetMaximum());
                        state.SetLeftIndex(destination.GetMinimum());
                        state.SetRightIndex(destinationMatch.GetRank());
                        state.SetWidth(origin.GetIndex());
                        state.SetHeight(destination.GetIndex());
                        state.SetIndices(route.Item1.ToList());
                        // The seed is the demand between the two ramp zones when it is positive.
                        // Otherwise it is the geometric mean of the two allocation weights times
                        // the cost factor, with a floor of 1e-06. Weights 100 and 400 at cost 500
                        // give √40000 × 0.667 ≈ 133.3.
                        state.Seed = pairDemand > 0d ? pairDemand : System.Math.Max(1e-06, System.Math.Sqrt(System.Math.Max(1e-06, originMatch.GetWeight()) * System.Math.Max(1e-06, destinationMatch.GetWeight())) * costFactor);
                        states.Add(state);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one count row per criterion that has a threshold, then one row per uncovered, blocked
    /// express link that has a resolvable count. Each row lists the positions of the states it
    /// constrains, not link ids.
    /// </summary>
    private void AddCriteriaRows(VHelper.VISSIMNetwork vissimNetwork, int timeInterval, System.Collections.Generic.IList<SelectionCriteria> originCriteria, System.Collections.Generic.IList<SelectionCriteria> destinationCriteria, ScenarioData data)
    {
        int stateIndex, pathIndex;

        foreach (SelectionCriteria criterion in originCriteria.Concat(destinationCriteria))
        {
            bool missingThreshold = !criterion.GetThreshold().HasValue;

            if (missingThreshold)
            {
                continue;
            }

            // The row kind comes from the criterion. A negative minimum (an express zone, no paired
            // zone) gives ExpressBoundary; otherwise an enabled criterion (an entering transfer
            // ramp) gives EntryTransfer and a disabled one (a leaving transfer ramp) ExitTransfer.
            var row = new LinkInfo(criterion.Name, criterion.GetMinimum() < 0 ? ConstraintKind.ExpressBoundary : (criterion.IsEnabled() ? ConstraintKind.EntryTransfer : ConstraintKind.ExitTransfer), criterion.GetThreshold().Value, criterion.GetIdentifier(), false);
            stateIndex = 0;

            while (stateIndex < data.GetRoutes().Count)
            {
                SearchState state = data.GetRoutes()[stateIndex];
                // Origin criteria match states by width and destination criteria by height. &&
                // binds before ||, so each side is tested together with its own flag.
                bool matches = criterion.IsEnabled() && state.GetWidth() == criterion.GetIndex() || !criterion.IsEnabled() && state.GetHeight() == criterion.GetIndex();

                if (matches)
                {
                    row.GetConnectorIds().Add(stateIndex);
                }

                stateIndex++;
            }

            data.GetRows().Add(row);
        }

        System.Collections.Generic.HashSet<long> expressLinks = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
        System.Collections.Generic.HashSet<long> coveredIds = new System.Collections.Generic.HashSet<long>();

        // Links already counted through a criterion's identifier or selected ids are recorded so
        // that they get no second row. Identifiers of 0 or less are not recorded.
        foreach (SelectionCriteria criterion in originCriteria.Concat(destinationCriteria))
        {
            bool hasIdentifier = criterion.GetIdentifier() > 0L;

            if (hasIdentifier)
            {
                coveredIds.Add(criterion.GetIdentifier());
            }

            coveredIds.UnionWith(criterion.GetSelectedIds());
        }

        // Links are taken in ascending id order, so rows come out in a stable order. Only links
        // that the router reports as blocked get a row.
        foreach (long linkId in expressLinks.OrderBy(id => id))
        {
            bool skip = coveredIds.Contains(linkId) || !router.IsBlocked(linkId);
            bool unresolved, containsLink;
            int resolved;

            if (skip)
            {
                continue;
            }

            // A link whose count cannot be resolved for the express class gets no row.
            unresolved = !DemandFlowHelper.TryResolveNetworkValue(vissimNetwork, linkId, timeInterval, RoutingEnums.VehicleClass.Express, true, out resolved);

            if (unresolved)
            {
                continue;
            }

            // Resolved counts below 0 become 0. The row covers every state whose route contains
            // the link.
            var row = new LinkInfo("SCSPath-" + linkId, ConstraintKind.ExpressSegment, System.Math.Max(0, resolved), linkId, false);
            pathIndex = 0;

            while (pathIndex < data.GetRoutes().Count)
            {
                containsLink = data.GetRoutes()[pathIndex].GetIndices().Contains(linkId);

                if (containsLink)
                {
                    row.GetConnectorIds().Add(pathIndex);
                }

                pathIndex++;
            }

            data.GetRows().Add(row);
        }
    }

    /// <summary>
    /// Adds one row per ranked allocation that has a limit, with the limit set by
    /// DistributeThresholds as its target. Origin rows cover the states that start at the allocation's zone through that
    /// criterion; destination rows cover the states that end there. Placeholders, with rank -1, get
    /// no row. Criterion lookups are keyed by criterion index, which is unique because one counter
    /// numbered all criteria.
    /// </summary>
    private static void AddAllocationRows(System.Collections.Generic.IList<NetworkElement> zoneList, System.Collections.Generic.IList<SelectionCriteria> originCriteria, System.Collections.Generic.IList<SelectionCriteria> destinationCriteria, System.Collections.Generic.IEnumerable<DisplayOptions> originAllocations, System.Collections.Generic.IEnumerable<DisplayOptions> destinationAllocations, ScenarioData data)
    {
        System.Collections.Generic.Dictionary<int, SelectionCriteria> originByIndex = originCriteria.ToDictionary(item => item.GetIndex());
        System.Collections.Generic.Dictionary<int, SelectionCriteria> destinationByIndex;
        int originState, destinationState;

        foreach (DisplayOptions allocation in originAllocations.Where(item => item.GetRank() >= 0 && item.GetLimit().HasValue))
        {
            SelectionCriteria criterion = originByIndex[allocation.GetCount()];
            // The name joins both zone ids, the allocation label and its weight with up to three
            // decimals in the invariant culture, for example DZ12-RW-DZ-7:StandardizedPHourDemand
            // 150.25 demand.
            var row = new LinkInfo("DZ" + zoneList[allocation.GetRank()].ZoneId + "-RW-DZ-" + zoneList[criterion.GetMinimum()].ZoneId + ":" + allocation.GetLabel() + " " + allocation.GetWeight().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " demand", ConstraintKind.ApproachAllocation, allocation.GetLimit().Value, 0L, false);
            originState = 0;

            while (originState < data.GetRoutes().Count)
            {
                SearchState state = data.GetRoutes()[originState];
                bool matches = state.GetWidth() == allocation.GetCount() && state.GetStartIndex() == allocation.GetRank();

                if (matches)
                {
                    row.GetConnectorIds().Add(originState);
                }

                originState++;
            }

            data.GetRows().Add(row);
        }

        destinationByIndex = destinationCriteria.ToDictionary(item => item.GetIndex());

        foreach (DisplayOptions allocation in destinationAllocations.Where(item => item.GetRank() >= 0 && item.GetLimit().HasValue))
        {
            SelectionCriteria criterion = destinationByIndex[allocation.GetCount()];
            var row = new LinkInfo("DZ" + zoneList[criterion.GetMinimum()].ZoneId + "-RW-DZ-" + zoneList[allocation.GetRank()].ZoneId + ":" + allocation.GetLabel() + " " + allocation.GetWeight().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " demand", ConstraintKind.DepartureAllocation, allocation.GetLimit().Value, 0L, false);
            destinationState = 0;

            while (destinationState < data.GetRoutes().Count)
            {
                SearchState state = data.GetRoutes()[destinationState];
                bool matches = state.GetHeight() == allocation.GetCount() && state.GetRightIndex() == allocation.GetRank();

                if (matches)
                {
                    row.GetConnectorIds().Add(destinationState);
                }

                destinationState++;
            }

            data.GetRows().Add(row);
        }
    }

    /// <summary>
    /// Adds rows built with the final flag set to true, unlike the other rows, for zone pairs held
    /// at a given demand. Calibration-locked pairs with no HOT fixed-value rule get a row at their
    /// calibrated demand. Every HOT pair rule whose two zones are found gets a row at its fixed
    /// value. The rule's row covers that pair's states, or none if no state uses the pair.
    /// </summary>
    internal void BuildLockedPairs(ScenarioData data, System.Nullable<int>[] calibrationIndices)
    {
        bool missingData = data == null;

        if (missingData)
        {
            return;
        }

        var pairs = new System.Collections.Generic.Dictionary<System.Tuple<int, int>, System.Collections.Generic.List<int>>();
        // Positions come from the constructor's zone list, while calibrationIndices and the names
        // come from the list given to TryBuild. Both lists must therefore be in the same order.
        var zoneList = zones;
        int stateIndex, origin, destination;
        int originSlot, destinationSlot;

        // Each state contributes all three of its legs, so a pair is tied to every state that
        // passes through it in any role.
        for (stateIndex = 0; stateIndex < data.GetRoutes().Count; stateIndex++)
        {
            SearchState state = data.GetRoutes()[stateIndex];
            RegisterPair(pairs, state.GetStartIndex(), state.GetEndIndex(), stateIndex);
            RegisterPair(pairs, state.GetMinIndex(), state.GetMaxIndex(), stateIndex);
            RegisterPair(pairs, state.GetLeftIndex(), state.GetRightIndex(), stateIndex);
        }

        foreach (var pair in pairs)
        {
            origin = pair.Key.Item1;
            destination = pair.Key.Item2;
            // Pairs with a position out of range or without a calibration slot get no locked row.
            bool skip = calibration == null || calibrationIndices == null || origin < 0 || destination < 0 || origin >= calibrationIndices.Length || destination >= calibrationIndices.Length || origin >= zoneList.Count || destination >= zoneList.Count || !calibrationIndices[origin].HasValue || !calibrationIndices[destination].HasValue;

            if (skip)
            {
                continue;
            }

            bool fixedRule = CorridorRuleLookup.FindPairRule(corridor, zoneList[origin], zoneList[destination], VHelper.CorridorDemandClass.HOT)?.Mode == VHelper.CorridorODPairRuleMode.FixedValue;

            if (fixedRule)
            {
                continue;
            }

            originSlot = calibrationIndices[origin].Value;
            destinationSlot = calibrationIndices[destination].Value;
            bool notLocked = !calibration.IsAdjacent(originSlot, destinationSlot);

            if (notLocked)
            {
                continue;
            }

            // The target is the calibrated demand clamped at 0.
            LinkInfo lockedRow = new LinkInfo("LockedDZ-" + data.GetNames()[origin] + "-RW-DZ-" + data.GetNames()[destination], ConstraintKind.LockedODPair, System.Math.Max(0d, calibration.GetDistance(originSlot, destinationSlot)), 0L, true);
            // Distinct keeps a state only once when two of its legs share the same pair.
            lockedRow.GetConnectorIds().AddRange(pair.Value.Distinct());
            data.GetRows().Add(lockedRow);
        }

        // Keys come from CorridorRuleLookup.ZoneKeyOf, and only zones that have a name position
        // are kept. ToDictionary throws if two zones share a key.
        System.Collections.Generic.Dictionary<string, int> zoneIndexByKey = zoneList
            .Select((zone, index) => new ValuePair<NetworkElement, int>(zone, index))
            .Where(entry => entry.GetLeft() != null && entry.GetRight() < data.GetNames().Count)
            .ToDictionary(entry => CorridorRuleLookup.ZoneKeyOf(entry.GetLeft()), entry => entry.GetRight());
        int ruleOrigin;
        int ruleDestination = 0;

        foreach (VHelper.CorridorODPairRule rule in CorridorRuleLookup.GetPairRulesForClass(corridor, VHelper.CorridorDemandClass.HOT).Where(item => item.OriginZoneKey != null))
        {
            // Rules whose zone keys are not in the list are skipped. A null destination key is
            // looked up as an empty string.
            bool unknownZone = !zoneIndexByKey.TryGetValue(rule.OriginZoneKey ?? string.Empty, out ruleOrigin) || !zoneIndexByKey.TryGetValue(rule.DestinationZoneKey ?? string.Empty, out ruleDestination);

            if (unknownZone)
            {
                continue;
            }

            // Every HOT rule returned by GetPairRulesForClass with both zones found gets a row at
            // its FixedValue.
            LinkInfo fixedRow = new LinkInfo("HOT-" + data.GetNames()[ruleOrigin] + "-RW-DZ-" + data.GetNames()[ruleDestination], ConstraintKind.LockedODPair, rule.FixedValue, 0L, true);
            System.Collections.Generic.List<int> stateIndices;
            bool hasStates = pairs.TryGetValue(System.Tuple.Create<int, int>(ruleOrigin, ruleDestination), out stateIndices);

            if (hasStates)
            {
                fixedRow.GetConnectorIds().AddRange(stateIndices.Distinct());
            }

            data.GetRows().Add(fixedRow);
        }
    }

    /// <summary>
    /// Appends the state position to the pair's list, creating the list on first use. Pairs with a
    /// negative position, such as a placeholder's -1, are ignored.
    /// </summary>
    private static void RegisterPair(System.Collections.Generic.IDictionary<System.Tuple<int, int>, System.Collections.Generic.List<int>> pairs, int origin, int destination, int stateIndex)
    {
        System.Tuple<int, int> key;
        System.Collections.Generic.List<int> stateIndices;

        bool invalid = pairs == null || origin < 0 || destination < 0;

        if (invalid)
        {
            return;
        }

        key = System.Tuple.Create<int, int>(origin, destination);
        bool missing = !pairs.TryGetValue(key, out stateIndices);

        if (missing)
        {
            stateIndices = new System.Collections.Generic.List<int>();
            pairs[key] = stateIndices;
        }

        stateIndices.Add(stateIndex);
    }

    /// <summary>
    /// Returns the value of a HOT fixed-value rule for the pair when one exists, otherwise the
    /// calibrated demand. The rule is looked up only when both positions fall inside zoneList.
    /// </summary>
    private double GetPairDemand(System.Collections.Generic.IList<NetworkElement> zoneList, int origin, int destination, System.Nullable<int>[] calibrationIndices)
    {
        VHelper.CorridorODPairRule rule = origin >= 0 && destination >= 0 && origin < zoneList.Count && destination < zoneList.Count ? CorridorRuleLookup.FindPairRule(corridor, zoneList[origin], zoneList[destination], VHelper.CorridorDemandClass.HOT) : null;

        return rule?.Mode == VHelper.CorridorODPairRuleMode.FixedValue
            ? rule.FixedValue
            : this.GetCalibratedDemand(origin, destination, calibrationIndices);
    }

    /// <summary>
    /// Returns the calibration demand for the two zones' slots, clamped at 0. It returns 0 when
    /// there is no calibration or either zone has no slot.
    /// </summary>
    private double GetCalibratedDemand(int origin, int destination, System.Nullable<int>[] calibrationIndices)
    {
        bool unavailable = calibration == null || calibrationIndices == null || origin < 0 || destination < 0 || origin >= calibrationIndices.Length || destination >= calibrationIndices.Length || !calibrationIndices[origin].HasValue || !calibrationIndices[destination].HasValue;

        return unavailable ? 0d : System.Math.Max(0d, calibration.GetDistance(calibrationIndices[origin].Value, calibrationIndices[destination].Value));
    }

    /// <summary>
    /// True only when both zones have calibration slots and the calibration reports that cell as
    /// locked.
    /// </summary>
    private bool IsCalibratedPair(int origin, int destination, System.Nullable<int>[] calibrationIndices)
    {
        return calibration != null && calibrationIndices != null && origin >= 0 && destination >= 0 && origin < calibrationIndices.Length && destination < calibrationIndices.Length && calibrationIndices[origin].HasValue && calibrationIndices[destination].HasValue && calibration.IsAdjacent(calibrationIndices[origin].Value, calibrationIndices[destination].Value);
    }

    /// <summary>
    /// Demand used when a pair has no positive demand: GetSpeed if above 0, else MinSpeed if above
    /// 0, else 1. A null zone also gives 1. For example, no speed with MinSpeed 80 gives 80.
    /// </summary>
    private static double GetFallbackDemand(NetworkElement zone)
    {
        bool missingZone = zone == null;

        return missingZone
            ? 1d
            : zone.GetSpeed().HasValue && zone.GetSpeed().Value > 0d
                ? zone.GetSpeed().Value
                : zone.MinSpeed.HasValue && zone.MinSpeed.Value > 0d
                    ? zone.MinSpeed.Value
                    : 1d;
    }

    /// <summary>
    /// Labels the value that GetFallbackDemand picks, using the same tests in the same order, so
    /// the two must change together.
    /// </summary>
    private static string GetFallbackSource(NetworkElement zone)
    {
        bool hasSpeed = zone != null && zone.GetSpeed().HasValue && zone.GetSpeed().Value > 0d;
        string source;

        if (hasSpeed)
        {
            source = "ApproachPHourCarryThrough";
        }
        else
        {
            bool hasMinimum = zone != null && zone.MinSpeed.HasValue && zone.MinSpeed.Value > 0d;

            if (hasMinimum)
            {
                source = "AccDecPHourCarryThrough";
            }
            else
            {
                source = "FallbackScalarDemand";
            }
        }

        return source;
    }
}
