/*
 * Splits the demand on express-lane entry and exit connectors across ordinary zones, and derives
 * zone weights and displayed speeds from link volumes. For entries, BuildCorridorSummary takes
 * connector records from CollectCandidates in ascending sequence order, and for exits in
 * descending order. For each record it picks eligible zones with SelectZonesByDirection and
 * allocates the record's target into caller-owned origin or destination arrays. Each pass keeps a
 * set of zones already allocated, so a zone serves at most one record per pass.
 * AdjustCorridorDemand clears and rebuilds every zone's Weight from paired costs or link volumes.
 * RefreshZoneOutput then turns Cost and Weight into Speed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Appends one report block for a single connector record. Candidate zones on the record's
        /// side are chosen from the record's sequence index. Target is split across them in
        /// proportion to a weight map, and the zones that receive a positive share are added to
        /// usedZoneIndices. That set belongs to the caller and is consulted by later calls, so the
        /// order in which records are reported changes which zones each record can still claim.
        /// </summary>
        private void AppendCorridorReport(StringBuilder exportLines, ConnectorRecord record, IList<RouteNode> zones, VISSIMNetwork network, LabeledMatrix matrix, int?[] zoneIndices, int startTime, HashSet<long> excludedLinkIds, Dictionary<long, int> pathIndexMap, HashSet<int> usedZoneIndices, bool forward)
        {
            // A missing builder, record or zone ends the call silently, with nothing appended and
            // usedZoneIndices left unchanged.
            bool noParse = exportLines == null || record == null || record.GetZone() == null;
            if (noParse)
            {
                return;
            }

            RouteNode anchorZone = record.GetZone();
            // IndexOf returns -1 when the anchor is not in the list. In that case FormatZoneLabel
            // yields an empty label and both travel-time helpers return 0 rather than failing.
            int anchorIndex = zones.IndexOf(anchorZone);
            RoadSegment relationConnector = FindConnector(network, anchorZone);
            // This is 0 when there is no connector or when the connector does not cross the
            // excluded-link set in the direction being reported. An attached link of 0 is printed
            // as an empty cell further down.
            long attachedLinkId = PickLinkId(relationConnector, excludedLinkIds, forward);
            // Forward selects origin zones at or before the record's sequence index, and backward
            // selects destination zones at or after it. Zones already in usedZoneIndices are left
            // out.
            List<int> laneWeightIndices = forward
                ? SelectZonesForward(zones, network, excludedLinkIds, pathIndexMap, record.GetSequenceIndex(), usedZoneIndices)
                : SelectZonesBackward(zones, network, excludedLinkIds, pathIndexMap, record.GetSequenceIndex(), usedZoneIndices);
            Dictionary<int, double> laneWeightFlowMap = BuildLinkFlowMap(laneWeightIndices, matrix, zoneIndices, anchorIndex, forward);
            Dictionary<int, double> laneWeightFallbackMap = BuildLinkDemandMap(laneWeightIndices, zones, startTime, excludedLinkIds);

            // The weight map falls back in three steps: matrix flows first, then link demand if
            // the flows sum to zero or less, then equal weights of 1 per candidate.
            // allocationBasis records which step was used so the report can show it.
            Dictionary<int, double> laneWeightMap = laneWeightFlowMap;
            string allocationBasis = StringTable.Lookup(114392611);
            bool useFallbackMap = laneWeightMap.Values.Sum() <= 0d;
            if (useFallbackMap)
            {
                laneWeightMap = laneWeightFallbackMap;
                allocationBasis = StringTable.Lookup(114392577);
            }
            // This re-checks whichever map is current. If the flow map was already positive it
            // stays in use, and the equal-weight fallback applies only when both earlier maps sum
            // to zero or less.
            useFallbackMap = laneWeightMap.Values.Sum() <= 0d;
            if (useFallbackMap)
            {
                // With three candidates and a Target of 300, each candidate gets weight 1, the
                // total is 3, and each row is allocated 100. With no candidates this map is empty,
                // the total stays 0 and no rows are written.
                laneWeightMap = laneWeightIndices.ToDictionary(index => index, index => 1d);
                allocationBasis = StringTable.Lookup(114392600);
            }

            double totalLinkValue = laneWeightMap.Values.Sum();
            exportLines.AppendLine();
            exportLines.AppendLine(forward ? StringTable.Lookup(114392652) : StringTable.Lookup(114392694));
            exportLines.AppendLine(StringTable.Lookup(114392993) + FormatZoneLabel(anchorIndex) + StringTable.Lookup(114393017) + anchorZone.ZoneId.ToString(CultureInfo.InvariantCulture));
            exportLines.AppendLine(StringTable.Lookup(114392983) + anchorZone.Type.ToString() + StringTable.Lookup(114393070) + anchorZone.Kind.ToString());

            // When the anchor has no connector, the connector cell takes a table text and the
            // from, to and attached-link cells are left empty.
            string connectorIdText = relationConnector == null ? StringTable.Lookup(114392787) : relationConnector.ID.ToString(CultureInfo.InvariantCulture);
            string fromLinkText = relationConnector == null ? string.Empty : relationConnector.GetLinkId().ToString(CultureInfo.InvariantCulture);
            string toLinkText = relationConnector == null ? string.Empty : relationConnector.GetSourceId().ToString(CultureInfo.InvariantCulture);
            string attachedLinkText = attachedLinkId > 0L ? attachedLinkId.ToString(CultureInfo.InvariantCulture) : string.Empty;
            exportLines.AppendLine(string.Concat(new string[] { StringTable.Lookup(114393087), connectorIdText, StringTable.Lookup(114393032), fromLinkText, StringTable.Lookup(114392868), toLinkText, StringTable.Lookup(114392882), attachedLinkText }));
            // A Target of zero or less is replaced by a table text instead of the number.
            exportLines.AppendLine(StringTable.Lookup(114392846) + (record.Target > 0d ? FormatDouble(record.Target) : StringTable.Lookup(114392931)) + StringTable.Lookup(114392957) + record.GetSequenceIndex().ToString(CultureInfo.InvariantCulture));
            exportLines.AppendLine(string.Concat(new string[] { StringTable.Lookup(114392916), laneWeightIndices.Count.ToString(CultureInfo.InvariantCulture), StringTable.Lookup(114389162), allocationBasis, StringTable.Lookup(114389120), FormatDouble(totalLinkValue) }));
            exportLines.AppendLine(StringTable.Lookup(114389146));

            // Only rows that receive a positive share are remembered. They are merged into the
            // shared used set after every row has been written.
            List<int> allocatedIndices = new List<int>();
            foreach (int relationIndex in laneWeightIndices)
            {
                RouteNode exportZone = zones[relationIndex];
                double pairTime = SumTravelTimePair(matrix, zoneIndices, relationIndex, anchorIndex, forward);
                double zoneTime = SumTravelTimeToZone(matrix, zoneIndices, relationIndex, forward);
                double relationValue;
                // A candidate missing from the map leaves relationValue at 0, so its row shows a
                // weight and allocation of 0.
                laneWeightMap.TryGetValue(relationIndex, out relationValue);
                // This is a proportional split. For example, Target 600 with weights 2 and 4
                // (total 6) gives 200 and 400. A non-positive total or weight yields 0, and a
                // negative Target yields a negative value, which is written but not counted as
                // allocated.
                double allocatedValue = totalLinkValue > 0d && relationValue > 0d ? record.Target * relationValue / totalLinkValue : 0d;
                bool hasPositiveAllocatedValue = allocatedValue > 0d;
                if (hasPositiveAllocatedValue)
                {
                    allocatedIndices.Add(relationIndex);
                }

                // Column order after the row prefix is: 1-based zone label, ZoneId, zone link id,
                // Cost, pair travel time, zone travel-time total, weight, allocated share, Weight.
                // A Cost or Weight with no value prints as an empty cell.
                string separator = StringTable.Lookup(114325387);
                exportLines.AppendLine(string.Concat(new string[]
                {
                    StringTable.Lookup(114392465), FormatZoneLabel(relationIndex),
                    separator, exportZone.ZoneId.ToString(CultureInfo.InvariantCulture),
                    separator, GetZoneLinkId(exportZone).ToString(CultureInfo.InvariantCulture),
                    separator, FormatNullableBool(exportZone.Cost),
                    separator, FormatDouble(pairTime),
                    separator, FormatDouble(zoneTime),
                    separator, FormatDouble(relationValue),
                    separator, FormatDouble(allocatedValue),
                    separator, FormatNullableBool(exportZone.Weight)
                }));
            }

            // Each zone that received a positive share joins the caller's set. Later records
            // processed with the same set then exclude it from their candidates.
            foreach (int allocatedIndex in allocatedIndices)
            {
                bool notUsed = !usedZoneIndices.Contains(allocatedIndex);
                if (notUsed)
                {
                    usedZoneIndices.Add(allocatedIndex);
                }
            }
        }

        /// <summary>
        /// Looks up the network's connector dictionary by the zone's link id. The result is null
        /// when the network, its connector dictionary or the zone is null, or when no entry has
        /// that key.
        /// </summary>
        private static RoadSegment FindConnector(VISSIMNetwork network, RouteNode zone)
        {
            RoadSegment resultConnector;
            bool unnecessaryConnector = network?.Connectors == null || zone == null;
            if (unnecessaryConnector)
            {
                resultConnector = null;
            }
            else
            {
                RoadSegment parsedConnector;
                bool matchedConnector = network.Connectors.TryGetValue(GetZoneLinkId(zone), out parsedConnector);
                if (matchedConnector)
                {
                    resultConnector = parsedConnector;
                }
                else
                {
                    resultConnector = null;
                }
            }

            return resultConnector;
        }

        /// <summary>
        /// Reads a single matrix cell. Forward uses the zone's matrix row and the anchor's column,
        /// and backward swaps them. Any index that is negative, out of range or unmapped gives 0
        /// instead of a lookup.
        /// </summary>
        private static double SumTravelTimePair(LabeledMatrix matrix, int?[] zoneIndices, int zoneIndex, int anchorIndex, bool forward)
        {
            double travelTime;
            bool invalid = matrix == null || zoneIndices == null || zoneIndex < 0 || anchorIndex < 0 || zoneIndex >= zoneIndices.Length || anchorIndex >= zoneIndices.Length || !zoneIndices[zoneIndex].HasValue || !zoneIndices[anchorIndex].HasValue;
            if (invalid)
            {
                travelTime = 0d;
            }
            else
            {
                int zoneMatrixIndex = zoneIndices[zoneIndex].Value;
                int anchorMatrixIndex = zoneIndices[anchorIndex].Value;
                travelTime = forward ? matrix.GetDistance(zoneMatrixIndex, anchorMatrixIndex) : matrix.GetDistance(anchorMatrixIndex, zoneMatrixIndex);
            }

            return travelTime;
        }

        /// <summary>
        /// Adds up the zone's whole matrix row (forward) or column (backward) over every mapped
        /// zone, skipping null entries. The zone's own diagonal cell is included. For example, if
        /// the zone maps to 0 and another zone maps to 2, forward gives d(0,0)+d(0,2).
        /// </summary>
        private static double SumTravelTimeToZone(LabeledMatrix matrix, int?[] zoneIndices, int zoneIndex, bool forward)
        {
            double travelTime;
            bool invalid = matrix == null || zoneIndices == null || zoneIndex < 0 || zoneIndex >= zoneIndices.Length || !zoneIndices[zoneIndex].HasValue;
            if (invalid)
            {
                travelTime = 0d;
            }
            else
            {
                int zoneMatrixIndex = zoneIndices[zoneIndex].Value;
                double total = 0d;
                int index = 0;
                for (; index < zoneIndices.Length; index++)
                {
                    bool noValue = !zoneIndices[index].HasValue;
                    if (noValue)
                    {
                        continue;
                    }

                    int otherMatrixIndex = zoneIndices[index].Value;
                    total += forward ? matrix.GetDistance(zoneMatrixIndex, otherMatrixIndex) : matrix.GetDistance(otherMatrixIndex, zoneMatrixIndex);
                }

                travelTime = total;
            }

            return travelTime;
        }

        /// <summary>
        /// Turns a zero-based list position into a 1-based label, so 0 becomes "1". The -1 returned
        /// by a failed IndexOf becomes an empty string.
        /// </summary>
        private static string FormatZoneLabel(int index)
        {
            string label;
            if (index < 0)
            {
                label = string.Empty;
            }
            else
            {
                label = (index + 1).ToString(CultureInfo.InvariantCulture);
            }

            return label;
        }

        /// <summary>
        /// A missing value becomes an empty string, so absent Cost or Weight values leave blank
        /// cells in the report rows.
        /// </summary>
        private static string FormatNullableBool(double? value)
        {
            return value.HasValue ? FormatDouble(value.Value) : string.Empty;
        }

        /// <summary>
        /// Uses the invariant culture so the decimal separator in the export does not depend on the
        /// user's regional settings.
        /// </summary>
        private static string FormatDouble(double value)
        {
            return value.ToString(StringTable.Lookup(114353264), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Recomputes every zone's Weight for the selected class. It first saves the old weights
        /// and clears all of them. Zones linked by Grade to an internal-transfer partner then
        /// receive a shared pair cost, the remaining zones receive their own link cost, and
        /// observed flows are applied last when allowed.
        /// </summary>
        private void AdjustCorridorDemand()
        {
            List<RouteNode> zones = GetZonesForSelectedClass(false);
            VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            HashSet<long> excludedLinkIds = GetExcludedLinkIds();
            int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
            // The old weights are saved before clearing because ComputePairCost uses them as
            // candidates. ToDictionary throws on a duplicate key, so ZoneIds must be distinct
            // here.
            Dictionary<int, double?> previousWeights = zones.ToDictionary(zone => zone.ZoneId, zone => zone.Weight);
            // Clearing happens before the guard below. When adjustment cannot proceed, every zone
            // still ends with a null Weight, and its output is refreshed to match.
            foreach (RouteNode zone in zones)
            {
                bool hasZone = zone != null;
                if (hasZone)
                {
                    zone.Weight = null;
                    RefreshZoneOutput(zone);
                }
            }

            bool cannotAdjust = zones.Count == 0 || network == null || !CanUseHotDemand();
            if (cannotAdjust)
            {
                return;
            }

            Dictionary<int, RouteNode> zonesById = zones.ToDictionary(zone => zone.ZoneId);
            HashSet<int> handledZoneIds = new HashSet<int>();
            // Only zones whose Grade has a value take part, and that value is looked up as a
            // partner ZoneId. Both partners are marked handled, so a partner whose own Grade
            // points back is skipped later instead of being paired twice.
            foreach (RouteNode zone in zones.Where(item => item != null && item.Grade().HasValue))
            {
                bool handled = handledZoneIds.Contains(zone.ZoneId);
                if (handled)
                {
                    continue;
                }

                RouteNode pairedZone;
                // A zone whose partner is missing, null or not an internal transfer is left
                // unhandled. It then falls through to the per-zone link-cost pass below.
                bool noPairedZone = !zonesById.TryGetValue(zone.Grade().Value, out pairedZone) || pairedZone == null || !pairedZone.IsInternalTransfer();
                if (noPairedZone)
                {
                    continue;
                }

                // Both partners receive the same value. When no candidate exists the result is
                // null, so both keep a null Weight.
                double? pairCost = ComputePairCost(zone, pairedZone, previousWeights, network, startTime, excludedLinkIds);
                bool hasPairCost = pairCost.HasValue;
                if (hasPairCost)
                {
                    zone.Weight = pairCost;
                    pairedZone.Weight = pairCost;
                }

                // The pair is marked handled even when no cost was found. This keeps both zones
                // out of the per-zone pass, so their Weight stays null.
                handledZoneIds.Add(zone.ZoneId);
                handledZoneIds.Add(pairedZone.ZoneId);
            }

            int index = 0;
            for (; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];
                bool skipZone = zone == null || handledZoneIds.Contains(zone.ZoneId);
                if (skipZone)
                {
                    continue;
                }

                // Unpaired zones take their own link cost, but only when it is positive. Otherwise
                // their Weight stays null from the clearing step.
                double linkCost = GetLinkCost(zone, network, startTime, excludedLinkIds);
                bool hasLinkCost = linkCost > 0d;
                if (hasLinkCost)
                {
                    zone.Weight = linkCost;
                }

                RefreshZoneOutput(zone);
            }

            // Paired zones are refreshed only after every pair has been assigned, so both members'
            // Speed reflects the final shared Weight.
            foreach (RouteNode zone in zones.Where(item => item != null && handledZoneIds.Contains(item.ZoneId)))
            {
                RefreshZoneOutput(zone);
            }

            // Observed flows are not applied while ODME runs for the HOT class, or when the
            // snapshot is not valid. When they are applied, the class decides which volume routine
            // follows.
            bool odmeRunningForHot = IsODMERunning && SelectedCorridorDemandClass == CorridorDemandClass.HOT;
            bool applyObservedFlow = !odmeRunningForHot && IsObservedFlowSnapshotValid();
            if (applyObservedFlow)
            {
                ApplyObservedFlowToZones();
                bool generalPurpose = SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose;
                if (generalPurpose)
                {
                    ApplyGeneralPurposeVolumes();
                }
                else
                {
                    ApplyExpressVolumes();
                }
            }
        }

        /// <summary>
        /// Collects every usable cost for a pair of zones and returns the smallest one. The
        /// candidates are: both Cost values and both saved weights when zero or more, and both link
        /// costs when positive. For example, with Costs 120 and none, saved weights 80 and 90, and
        /// link costs 0 and 150, the candidates are {120, 80, 90, 150} and the result is 80. With
        /// no candidates the result is null.
        /// </summary>
        private static double? ComputePairCost(RouteNode zone, RouteNode pairedZone, IDictionary<int, double?> previousWeights, VISSIMNetwork network, int startTime, HashSet<long> excludedLinkIds)
        {
            List<double> candidates = new List<double>();
            AddNonNegativeValue(candidates, zone.Cost);
            AddNonNegativeValue(candidates, pairedZone.Cost);
            double? previousWeight;
            // A saved entry may exist and still hold null. AddNonNegativeValue drops that case, as
            // well as negative values.
            bool hasZoneWeight = previousWeights.TryGetValue(zone.ZoneId, out previousWeight);
            if (hasZoneWeight)
            {
                AddNonNegativeValue(candidates, previousWeight);
            }
            bool hasPairedWeight = previousWeights.TryGetValue(pairedZone.ZoneId, out previousWeight);
            if (hasPairedWeight)
            {
                AddNonNegativeValue(candidates, previousWeight);
            }

            double zoneLinkCost = GetLinkCost(zone, network, startTime, excludedLinkIds);
            double pairedLinkCost = GetLinkCost(pairedZone, network, startTime, excludedLinkIds);
            bool hasZoneLinkCost = zoneLinkCost > 0d;
            if (hasZoneLinkCost)
            {
                candidates.Add(zoneLinkCost);
            }
            bool hasPairedLinkCost = pairedLinkCost > 0d;
            if (hasPairedLinkCost)
            {
                candidates.Add(pairedLinkCost);
            }

            double? pairCost;
            if (candidates.Count <= 0)
            {
                pairCost = null;
            }
            else
            {
                pairCost = candidates.Min();
            }

            return pairCost;
        }

        private static void AddNonNegativeValue(ICollection<double> values, double? value)
        {
            bool usable = values != null && value.HasValue && value.Value >= 0d;
            if (usable)
            {
                values.Add(value.Value);
            }
        }

        /// <summary>
        /// Builds an array parallel to zones, where each entry holds the matrix position whose name
        /// equals the zone's ZoneId written in invariant text, compared case-insensitively. For
        /// example, names ["10","20"] and zones with ids 20 and 30 give [1, null]. Null zones,
        /// unmatched ids, and null arguments leave entries null.
        /// </summary>
        private static int?[] MapZoneIndices(IList<RouteNode> zones, LabeledMatrix matrix)
        {
            int count = zones != null ? zones.Count : 0;
            int?[] indices = new int?[count];
            bool invalid = zones == null || matrix == null;
            if (!invalid)
            {
                Dictionary<string, int> indexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                int nameIndex = 0;
                for (; nameIndex < matrix.NameCount(); nameIndex++)
                {
                    // When the matrix contains the same name twice, the later position overwrites
                    // the earlier one.
                    indexByName[matrix.GetNames()[nameIndex]] = nameIndex;
                }

                int zoneIndex = 0;
                for (; zoneIndex < count; zoneIndex++)
                {
                    RouteNode zone = zones[zoneIndex];
                    bool noZone = zone == null;
                    if (noZone)
                    {
                        continue;
                    }

                    string zoneName = zone.ZoneId.ToString(CultureInfo.InvariantCulture);
                    int matrixIndex;
                    bool found = indexByName.TryGetValue(zoneName, out matrixIndex);
                    if (found)
                    {
                        indices[zoneIndex] = matrixIndex;
                    }
                }
            }

            return indices;
        }

        /// <summary>
        /// Fills the caller's originVolumes and destinationVolumes arrays in place, indexed by zone
        /// position, so each must have at least zones.Count entries. Volume slots of non-express
        /// zones are zeroed first. Then entry and exit connector demand is allocated into them, the
        /// zones are optionally updated, and an allocation summary text is returned. The result is
        /// empty when there are no records.
        /// </summary>
        private string BuildCorridorSummary(IList<RouteNode> zones, LabeledMatrix matrix, int?[] zoneIndices, double[] originVolumes, double[] destinationVolumes, VehicleClass vehicleClass, bool updateZones)
        {
            string summary;
            VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            bool invalid = network == null || zones == null || originVolumes == null || destinationVolumes == null;
            if (invalid)
            {
                summary = string.Empty;
            }
            else
            {
                HashSet<long> excludedLinkIds = GetExcludedLinkIds();
                Dictionary<long, int> pathIndexMap = BuildPathIndexMap();
                int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
                int index = 0;
                for (; index < zones.Count; index++)
                {
                    RouteNode zone = zones[index];
                    bool noZone = zone == null;
                    if (noZone)
                    {
                        continue;
                    }

                    // Internal-transfer zones never count as express-lane zones. The effect is
                    // that only origins and destinations that are not internal transfers and have
                    // an express lane selected keep their incoming volume.
                    bool expressLane = !zone.IsInternalTransfer() && IsExpressLaneSelected(zone, excludedLinkIds);
                    bool clearOrigin = zone.IsOrigin() && (!expressLane || zone.IsInternalTransfer());
                    if (clearOrigin)
                    {
                        originVolumes[index] = 0d;
                    }
                    bool clearDestination = zone.IsDestination() && (!expressLane || zone.IsInternalTransfer());
                    if (clearDestination)
                    {
                        destinationVolumes[index] = 0d;
                    }
                }

                // Passing false for unmatched connectors means only connectors with a positive
                // volume become records.
                List<ConnectorRecord> entryRecords = CollectCandidates(zones, network, startTime, pathIndexMap, true, vehicleClass, false);
                List<ConnectorRecord> exitRecords = CollectCandidates(zones, network, startTime, pathIndexMap, false, vehicleClass, false);

                double entryAllocated = 0d;
                double entryUnallocated = 0d;
                HashSet<int> usedEntryZones = new HashSet<int>();
                // Entries run in ascending sequence order with forward selection. Zones allocated
                // by an earlier entry are in usedEntryZones, so later entries cannot receive them.
                foreach (ConnectorRecord record in entryRecords.OrderBy(item => item.GetSequenceIndex()))
                {
                    List<int> candidateIndices = SelectZonesForward(zones, network, excludedLinkIds, pathIndexMap, record.GetSequenceIndex(), usedEntryZones);
                    List<int> allocatedZones;
                    double allocated = AllocateDemandShare(record.Target, zones.IndexOf(record.GetZone()), candidateIndices, zones, matrix, zoneIndices, originVolumes, startTime, excludedLinkIds, true, out allocatedZones);
                    bool hasAllocation = allocated > 0d;
                    if (hasAllocation)
                    {
                        entryAllocated += allocated;
                        foreach (int allocatedZone in allocatedZones)
                        {
                            usedEntryZones.Add(allocatedZone);
                        }
                    }
                    else
                    {
                        // When nothing could be allocated, the record's whole Target counts toward
                        // the unallocated total reported below.
                        entryUnallocated += record.Target;
                    }
                }

                double exitAllocated = 0d;
                double exitUnallocated = 0d;
                HashSet<int> usedExitZones = new HashSet<int>();
                // Exits mirror the entry pass: they run in descending sequence order, use backward
                // selection and destination volumes, and keep their own used set.
                foreach (ConnectorRecord record in exitRecords.OrderByDescending(item => item.GetSequenceIndex()))
                {
                    List<int> candidateIndices = SelectZonesBackward(zones, network, excludedLinkIds, pathIndexMap, record.GetSequenceIndex(), usedExitZones);
                    List<int> allocatedZones;
                    double allocated = AllocateDemandShare(record.Target, zones.IndexOf(record.GetZone()), candidateIndices, zones, matrix, zoneIndices, destinationVolumes, startTime, excludedLinkIds, false, out allocatedZones);
                    bool hasAllocation = allocated > 0d;
                    if (hasAllocation)
                    {
                        exitAllocated += allocated;
                        foreach (int allocatedZone in allocatedZones)
                        {
                            usedExitZones.Add(allocatedZone);
                        }
                    }
                    else
                    {
                        exitUnallocated += record.Target;
                    }
                }

                if (updateZones)
                {
                    // Zone weights are written back only on request, so callers can compute a
                    // summary without changing the zones.
                    UpdateZoneVolumes(zones, originVolumes, destinationVolumes);
                }

                // The volume arrays have already been changed at this point, even when the
                // returned summary is empty.
                bool noRecords = entryRecords.Count == 0 && exitRecords.Count == 0;
                if (noRecords)
                {
                    summary = string.Empty;
                }
                else
                {
                    StringBuilder summaryLines = new StringBuilder();
                    // The format arguments are, in order, the entry record count, the exit record
                    // count, the entry allocated total and the exit allocated total.
                    summaryLines.AppendFormat(StringTable.Lookup(114389015), entryRecords.Count, exitRecords.Count, entryAllocated, exitAllocated);
                    bool hasUnallocated = entryUnallocated > 0d || exitUnallocated > 0d;
                    if (hasUnallocated)
                    {
                        summaryLines.AppendFormat(StringTable.Lookup(114389478), entryUnallocated, exitUnallocated);
                    }
                    summary = summaryLines.ToString();
                }
            }

            return summary;
        }

        /// <summary>
        /// Sets each zone's Weight to the sum of its origin and destination volumes, each counted
        /// only if the zone has that role and the index is within the array. Negatives are clamped
        /// to 0. For example, origin 50 and destination -10 give 50, and a total of 0 becomes null.
        /// The summary is refreshed once after all zones.
        /// </summary>
        private void UpdateZoneVolumes(IList<RouteNode> zones, double[] originVolumes, double[] destinationVolumes)
        {
            bool invalid = zones == null || originVolumes == null || destinationVolumes == null;
            if (invalid)
            {
                return;
            }

            int index = 0;
            for (; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];
                bool noZone = zone == null;
                if (noZone)
                {
                    continue;
                }

                double volume = 0d;
                bool hasOrigin = zone.IsOrigin() && index < originVolumes.Length;
                if (hasOrigin)
                {
                    volume += Math.Max(0d, originVolumes[index]);
                }
                bool hasDestination = zone.IsDestination() && index < destinationVolumes.Length;
                if (hasDestination)
                {
                    volume += Math.Max(0d, destinationVolumes[index]);
                }

                zone.Weight = volume > 0d ? volume : (double?)null;
                RefreshZoneOutput(zone);
            }

            RefreshSummary();
        }

        /// <summary>
        /// Returns an express-class volume for a zone. For an internal-transfer zone whose
        /// connector crosses the excluded-link set in exactly one direction, it first tries a route
        /// volume. Otherwise, or if no route is found, it uses the zone link volume, but only when
        /// an express lane is selected for the zone. Any other case gives 0, and found volumes are
        /// clamped to 0 or more.
        /// </summary>
        private static double GetLinkCost(RouteNode zone, VISSIMNetwork network, int startTime, HashSet<long> excludedLinkIds)
        {
            RoadSegment connector = null;
            int volume = 0;
            bool invalid = zone == null || network == null;
            if (invalid)
            {
                return 0d;
            }

            bool hasConnector = zone.IsInternalTransfer() && network.Connectors != null && network.Connectors.TryGetValue(GetZoneLinkId(zone), out connector) && connector != null;
            if (hasConnector)
            {
                bool fromExcluded = ContainsLinkId(connector.GetLinkId(), excludedLinkIds);
                bool toExcluded = ContainsLinkId(connector.GetSourceId(), excludedLinkIds);
                // Entering means the connector's link id is outside the set and its source id is
                // inside. Leaving is the reverse. A connector lying wholly inside or wholly
                // outside the set is never looked up as a route.
                bool entering = !fromExcluded && toExcluded;
                bool leaving = fromExcluded && !toExcluded;
                bool routeFound = (entering || leaving) && TryFindRoute(network, zone, connector, startTime, VehicleClass.Express, excludedLinkIds, entering, out volume);
                if (routeFound)
                {
                    return Math.Max(0, volume);
                }
            }

            double linkCost;
            bool zoneFound = IsExpressLaneSelected(zone, excludedLinkIds) && TryFindZoneLinkVolume(network, zone, startTime, VehicleClass.Express, excludedLinkIds, out volume);
            if (zoneFound)
            {
                linkCost = Math.Max(0, volume);
            }
            else
            {
                linkCost = 0d;
            }

            return linkCost;
        }

        /// <summary>
        /// Derives the displayed Speed. Without HOT demand, Speed equals Cost. With HOT demand,
        /// Speed is Cost minus Weight, clamped at 0. For example, Cost 500 and Weight 120 give 380,
        /// and Weight 600 gives 0.
        /// </summary>
        private void RefreshZoneOutput(RouteNode zone)
        {
            bool noZone = zone == null;
            if (noZone)
            {
                return;
            }

            bool hasCost = zone.Cost.HasValue;
            if (hasCost)
            {
                bool noHotDemand = !CanUseHotDemand();
                if (noHotDemand)
                {
                    zone.Speed = zone.Cost.Value;
                }
                else
                {
                    double weight = zone.Weight.HasValue ? zone.Weight.Value : 0d;
                    zone.Speed = Math.Max(0d, zone.Cost.Value - weight);
                }
            }
            else
            {
                // With no Cost, Speed changes only when it is unset and a Weight exists, in which
                // case it becomes 0. Every other case leaves Speed as it was.
                bool resetSpeed = !zone.Speed.HasValue && zone.Weight.HasValue;
                if (resetSpeed)
                {
                    zone.Speed = 0d;
                }
            }
        }

        /// <summary>
        /// Maps each link id in the selected corridor's general-purpose link sequence to the
        /// position where it first appears. For example, [5,7,5] gives {5:0, 7:1}. The map is empty
        /// when there is no corridor or path, or when the sequence does not parse. An empty map
        /// changes how SelectZonesByDirection falls back.
        /// </summary>
        private Dictionary<long, int> BuildPathIndexMap()
        {
            List<long> linkIds = null;
            Dictionary<long, int> indexByLinkId = new Dictionary<long, int>();
            FreewayPathDefinition path = SelectedCorridor?.GetGeneralPurposePath();
            bool noPath = path == null || !TryParseLinkIds(path.LinkConnectorSequence, out linkIds);
            if (!noPath)
            {
                int index = 0;
                for (; index < linkIds.Count; index++)
                {
                    bool firstOccurrence = !indexByLinkId.ContainsKey(linkIds[index]);
                    if (firstOccurrence)
                    {
                        indexByLinkId[linkIds[index]] = index;
                    }
                }
            }

            return indexByLinkId;
        }

        /// <summary>
        /// Builds one record for each internal-transfer zone on the requested side whose connector
        /// crosses the express-lane link set the right way. Each record holds the found volume and
        /// the connector's position in path order. Unmatched connectors are dropped unless
        /// includeUnmatched is set, in which case their volume is 0.
        /// </summary>
        private List<ConnectorRecord> CollectCandidates(IList<RouteNode> zones, VISSIMNetwork network, int startTime, Dictionary<long, int> pathIndexMap, bool forward, VehicleClass vehicleClass, bool includeUnmatched)
        {
            List<ConnectorRecord> records = new List<ConnectorRecord>();
            bool invalid = zones == null || network?.Connectors == null;
            if (invalid)
            {
                return records;
            }

            HashSet<long> expressLinkIds = GetExpressLaneLinkIds();
            int index = 0;
            for (; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];
                bool skipZone = zone == null || !zone.IsInternalTransfer() || (forward ? !zone.IsOrigin() : !zone.IsDestination());
                if (skipZone)
                {
                    continue;
                }

                RoadSegment connector;
                bool noConnector = !network.Connectors.TryGetValue(GetZoneLinkId(zone), out connector) || connector == null;
                if (noConnector)
                {
                    continue;
                }

                bool fromExpress = ContainsLinkId(connector.GetLinkId(), expressLinkIds);
                bool toExpress = ContainsLinkId(connector.GetSourceId(), expressLinkIds);
                // Forward keeps connectors whose link id is outside the express set and whose
                // source id is inside it. Backward keeps the reverse. Connectors lying wholly
                // inside or outside the set are skipped.
                bool wrongDirection = forward ? fromExpress || !toExpress : !fromExpress || toExpress;
                if (wrongDirection)
                {
                    continue;
                }

                int volume;
                // A lookup that succeeds with a volume of zero or less is treated the same as no
                // match.
                bool matched = TryFindRoute(network, zone, connector, startTime, vehicleClass, expressLinkIds, forward, out volume) && volume > 0;
                bool skipUnmatched = !matched && !includeUnmatched;
                if (skipUnmatched)
                {
                    continue;
                }
                if (!matched)
                {
                    volume = 0;
                }

                int nodeIndex = ResolveConnectorNode(connector, pathIndexMap, forward);
                records.Add(new ConnectorRecord(zone, volume, nodeIndex));
            }

            return records;
        }

        /// <summary>
        /// Tries three links in order and stops at the first lookup that succeeds: the connector's
        /// own id, then the zone's link id if it is positive and differs from the connector id,
        /// then the link chosen by PickLinkId. The result is false when the network or connector is
        /// null.
        /// </summary>
        private static bool TryFindRoute(VISSIMNetwork network, RouteNode zone, RoadSegment connector, int startTime, VehicleClass vehicleClass, HashSet<long> expressLinkIds, bool forward, out int volume)
        {
            volume = 0;
            bool found;
            bool invalid = network == null || connector == null;
            if (invalid)
            {
                found = false;
            }
            else
            {
                bool connectorFound = TryFindLinkVolume(network, connector.ID, startTime, vehicleClass, true, out volume);
                if (connectorFound)
                {
                    found = true;
                }
                else
                {
                    long zoneLinkId = GetZoneLinkId(zone);
                    bool zoneLinkFound = zoneLinkId > 0L && zoneLinkId != connector.ID && TryFindLinkVolume(network, zoneLinkId, startTime, vehicleClass, true, out volume);
                    if (zoneLinkFound)
                    {
                        found = true;
                    }
                    else
                    {
                        long linkId = PickLinkId(connector, expressLinkIds, forward);
                        found = linkId > 0L && TryFindLinkVolume(network, linkId, startTime, vehicleClass, true, out volume);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Returns whichever end of the connector lies outside the given set, as long as the
        /// connector crosses it in the requested direction. Forward returns the link id when only
        /// the source id is in the set. Backward returns the source id when only the link id is in
        /// the set. All other cases return 0.
        /// </summary>
        private static long PickLinkId(RoadSegment connector, HashSet<long> linkIds, bool forward)
        {
            long linkId;
            bool noConnector = connector == null;
            if (noConnector)
            {
                linkId = 0L;
            }
            else
            {
                bool fromContained = ContainsLinkId(connector.GetLinkId(), linkIds);
                bool toContained = ContainsLinkId(connector.GetSourceId(), linkIds);
                bool useFromLink = forward && !fromContained && toContained;
                if (useFromLink)
                {
                    linkId = connector.GetLinkId();
                }
                else
                {
                    bool useToLink = !forward && fromContained && !toContained;
                    if (useToLink)
                    {
                        linkId = connector.GetSourceId();
                    }
                    else
                    {
                        linkId = 0L;
                    }
                }
            }

            return linkId;
        }

        /// <summary>
        /// Forward and backward selection are thin wrappers that fix the direction flag of the
        /// shared selection routine.
        /// </summary>
        private List<int> SelectZonesForward(IList<RouteNode> zones, VISSIMNetwork network, HashSet<long> excludedLinkIds, Dictionary<long, int> pathIndexMap, int sequenceIndex, HashSet<int> usedZoneIndices)
        {
            return this.SelectZonesByDirection(zones, network, excludedLinkIds, pathIndexMap, sequenceIndex, usedZoneIndices, true);
        }

        private List<int> SelectZonesBackward(IList<RouteNode> zones, VISSIMNetwork network, HashSet<long> excludedLinkIds, Dictionary<long, int> pathIndexMap, int sequenceIndex, HashSet<int> usedZoneIndices)
        {
            return this.SelectZonesByDirection(zones, network, excludedLinkIds, pathIndexMap, sequenceIndex, usedZoneIndices, false);
        }

        /// <summary>
        /// Picks zone positions that can take a connector's demand. A zone qualifies if it is not
        /// null, not an internal transfer, not already used and not express-lane-selected, and it
        /// is an origin (forward) or a destination (backward). Its resolved sequence must also be
        /// at or before (forward) or at or after (backward) the given index.
        /// </summary>
        private List<int> SelectZonesByDirection(IList<RouteNode> zones, VISSIMNetwork network, HashSet<long> excludedLinkIds, Dictionary<long, int> pathIndexMap, int sequenceIndex, HashSet<int> usedZoneIndices, bool forward)
        {
            List<int> indices = new List<int>();
            int index = 0;
            for (; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];
                bool skipZone = zone == null || zone.IsInternalTransfer() || usedZoneIndices.Contains(index) || IsExpressLaneSelected(zone, excludedLinkIds);
                if (skipZone)
                {
                    continue;
                }

                bool wrongSide = forward ? !zone.IsOrigin() : !zone.IsDestination();
                if (wrongSide)
                {
                    continue;
                }

                int zoneSequence = this.ResolveEntryConnector(zone, network, pathIndexMap, forward);
                // The comparison includes equality, so a zone at the same sequence position as the
                // connector is selected in both directions.
                bool inRange = forward ? zoneSequence <= sequenceIndex : zoneSequence >= sequenceIndex;
                if (inRange)
                {
                    indices.Add(index);
                }
            }

            // The sequence-free fallback runs only when nothing was selected and the path map is
            // empty. If a path exists but no zone is in range, the result stays empty and the
            // caller's share goes unallocated.
            bool hasSelection = indices.Count > 0 || pathIndexMap.Count > 0;
            if (!hasSelection)
            {
                int fallbackIndex = 0;
                for (; fallbackIndex < zones.Count; fallbackIndex++)
                {
                    RouteNode zone = zones[fallbackIndex];
                    bool skipZone = zone == null || zone.IsInternalTransfer() || usedZoneIndices.Contains(fallbackIndex) || IsExpressLaneSelected(zone, excludedLinkIds);
                    if (skipZone)
                    {
                        continue;
                    }

                    // In the fallback every eligible zone on the correct side is taken, without
                    // regard to its sequence position.
                    bool matchesSide = forward && zone.IsOrigin() || !forward && zone.IsDestination();
                    if (matchesSide)
                    {
                        indices.Add(fallbackIndex);
                    }
                }
            }

            return indices;
        }
    }
}
