/*
 * Keeps the corridor demand window in step with the loaded file and its corridor definitions.
 * LoadFile swaps in a new file, clears the matrix, flow and connection grids and rebuilds vehicle
 * classes and corridors. RebuildODMatrix turns the zones of the selected class and the StreetLight
 * OD rows for the chosen day type and day part into a square origin-destination matrix before
 * handing it to ApplyOdmeAssignment. NormalizeCorridor repairs ID collisions, dangling path
 * references and path types in place and reports whether anything changed. The add and delete
 * handlers edit the Corridors collection and re-run the same refresh and notification steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        private void UpdateViewState()
        {
            // A detached window skips every refresh step below, including the overlay redraw.
            if (isDetached)
            {
                return;
            }

            RebuildArterialIntersectionRows();
            RefreshDayOptions();
            ApplyCorridorAssignments();
            UpdateZoneMappingStatus();
            UpdateDemandMappingStatus();
            this.UpdateArterialStatuses();
            // Any null link in the host, paths or canvas chain gives a null visual, which can
            // never count as the same visual below.
            Visual currentVisual = networkHost?.Paths?.zoomableCanvas?.GetVisual();
            this.RestoreCorridorViewState(currentVisual);

            // Because && binds tighter than ||, this is true for the corridor overlay mode, or for
            // an arterial corridor in any of the three arterial modes.
            bool overlayMode = analysisMode == AnalysisMode.CorridorOverlay
                || SelectedCorridor?.CorridorType == CorridorType.Arterial
                && (analysisMode == AnalysisMode.ArterialTurns || analysisMode == AnalysisMode.ArterialApproaches || analysisMode == AnalysisMode.ArterialVolumes);
            // The view state is restored first, so this compares the visual just captured with
            // lastVisual; only a matching visual in overlay mode marks a pending refresh and saves
            // the view state before the overlay is redrawn.
            bool sameVisual = currentVisual != null && currentVisual == lastVisual && overlayMode;
            if (sameVisual)
            {
                hasPendingRefresh = true;
                SaveCorridorViewState();
            }

            RefreshCorridorOverlay();
        }

        private void LoadVehicleClasses()
        {
            VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            // The list is cleared even when no network is available, so a missing network leaves
            // it empty, not stale.
            VehicleClasses.Clear();
            if (network?.VehicleClasses != null)
            {
                // Null entries are skipped and classes are added in ascending ID order, whatever
                // order the dictionary holds them in.
                foreach (VehicleClass2 item in network.VehicleClasses.Values.Where(itemX => itemX != null).OrderBy(itemX => itemX.ID))
                {
                    VehicleClasses.Add(item);
                }
            }

            // The demand class is reset only after the list is rebuilt, so the reset sees the new
            // classes.
            ResetDemandClass();
        }

        public void LoadFile(VHelperFile a)
        {
            // A null file is ignored and the current file and all window state stay as they are.
            if (a == null)
            {
                return;
            }

            ClearObservedFlowSnapshot();
            if (VHelperFile != null)
            {
                // The handler is detached from the old file before the swap, so changes to a file
                // no longer shown do not reach this window, and reloading the same file does not
                // attach the handler twice.
                VHelperFile.PropertyChanged -= new PropertyChangedEventHandler(this.OnVHelperFilePropertyChanged);
            }

            ClearRouteVisuals();
            ResetNetworkView();
            UnsubscribeAllCorridors();
            VHelperFile = a;
            OnPropertyChanged(StringTable.Lookup(114337762));
            routeFinder = null;
            corridorName = null;
            corridorVisual = null;
            selectedCorridorId = null;
            hasCorridorSelection = false;
            isConnectorSelectionValid = false;
            this.ChangeStickDiagramMode(AnalysisMode.None);
            ResetMatrixState();
            ResetFlowState();
            ResetConnectionState();

            FeasibilityMatrixStatus = StringTable.Lookup(114349539);
            ODMEResultMatrixStatus = StringTable.Lookup(114349347);
            ODMEStatus = StringTable.Lookup(114353080);
            ODMEProgress = 0;
            IsODMERunning = false;
            LoadVehicleClasses();
            ReloadCorridors();
            // The handler is attached only after vehicle classes and corridors are reloaded, so
            // changes raised on the new file during those steps do not reach
            // OnVHelperFilePropertyChanged.
            VHelperFile.PropertyChanged += new PropertyChangedEventHandler(OnVHelperFilePropertyChanged);
            UpdateAnalysisPeriodSummary();
            UpdateDisplayPeriodSummary();
            RefreshDayOptions();
            ApplyCorridorAssignments();
            UpdateZoneMappingStatus();
            WindowStatus = StringTable.Lookup(114337776);
        }

        private void RebuildODMatrix()
        {
            int destinationIndex = default;
            List<ZoneRecord> zones;
            double[,] matrix;
            int i;
            List<string> zoneNames;
            double?[] originVolumes, destinationVolumes;
            Dictionary<string, List<int>> zoneIndexesById;
            int matchedRows;
            string zoneId;
            Dictionary<string, int> firstIndexById;
            int ambiguousZoneIds;
            List<ZoneRecord> eligibleZones;
            List<int> indexes;

            bool arterialSelected = this.IsArterialCorridorSelected();
            // Arterial corridors get no OD matrix; the matrix state is cleared and the zone filter
            // is still refreshed so it matches the selection.
            if (arterialSelected)
            {
                ResetMatrixState();
                ODMatrixStatus = StringTable.Lookup(114337598);
                RefreshZoneFilter(false);
                return;
            }

            bool zonesAvailable = RefreshZoneFilter(false);
            // When the filter reports no zones, an empty list is used so the count check below
            // handles both cases.
            zones = zonesAvailable ? GetZonesForSelectedClass(false) : new List<ZoneRecord>();
            if (zones.Count == 0)
            {
                ResetMatrixState();
                ODMatrixStatus = StringTable.Lookup(114337657);
                return;
            }

            zoneNames = zones.Select(itemX => itemX.Name).ToList();
            matrix = new double[zones.Count, zones.Count];
            originVolumes = new double?[zones.Count];
            destinationVolumes = new double?[zones.Count];
            // Zones that are neither origin nor destination keep null volumes; a zone that is both
            // gets its Elevation() value in both arrays.
            for (i = 0; i < zones.Count; ++i)
            {
                ZoneRecord zone = zones[i];
                if (zone.IsOrigin())
                {
                    originVolumes[i] = zone.Elevation();
                }

                if (zone.IsDestination())
                {
                    destinationVolumes[i] = zone.Elevation();
                }
            }

            var streetLightData = VHelperFile != null ? VHelperFile.StreetLightODData : null;
            // A file without StreetLight data, or with data summing to zero, still gets an
            // all-zero matrix of the right size passed to ApplyOdmeAssignment, so the grids show
            // the zones with no demand.
            bool hasNoData = streetLightData == null || streetLightData.SumValues() == 0;
            if (hasNoData)
            {
                ApplyOdmeAssignment(zoneNames, matrix, null, originVolumes, destinationVolumes, true);
                ODMatrixStatus = StringTable.Lookup(114333929);
                AdjustCorridorDemand();
                if (IntersectionDataGrid != null)
                {
                    IntersectionDataGrid.Items.Refresh();
                }

                return;
            }

            bool dayNotSelected = string.IsNullOrWhiteSpace(SelectedStreetLightODDayType) || string.IsNullOrWhiteSpace(SelectedStreetLightODDayPart);
            // Without both a day type and a day part no row can be matched, so the all-zero matrix
            // is applied with its own status text.
            if (dayNotSelected)
            {
                ApplyOdmeAssignment(zoneNames, matrix, null, originVolumes, destinationVolumes, true);
                ODMatrixStatus = StringTable.Lookup(114333805);
                AdjustCorridorDemand();
                if (IntersectionDataGrid != null)
                {
                    IntersectionDataGrid.Items.Refresh();
                }
            }
            else
            {
                var streetLightRows = streetLightData.Outcomes().Where(itemX => itemX != null).ToList();
                // IDs are trimmed and compared case-insensitively, and zones with a blank
                // StreetLight ID never enter the map; several zones may share one ID.
                zoneIndexesById = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
                for (i = 0; i < zones.Count; i++)
                {
                    zoneId = NormalizeId(zones[i].StreetLightZoneId);
                    if (string.IsNullOrWhiteSpace(zoneId))
                    {
                        continue;
                    }

                    if (!zoneIndexesById.TryGetValue(zoneId, out indexes))
                    {
                        indexes = new List<int>();
                        zoneIndexesById[zoneId] = indexes;
                    }

                    indexes.Add(i);
                }

                // When zones share an ID, only the first zone in list order receives that ID's
                // flows; for example zones at indexes 2 and 5 both with ID " z7" and "Z7" map to
                // index 2, and the ID is counted once as ambiguous.
                firstIndexById = zoneIndexesById.Where(itemX => itemX.Value.Count > 0).ToDictionary(itemX => itemX.Key, itemX => itemX.Value[0], StringComparer.OrdinalIgnoreCase);
                ambiguousZoneIds = zoneIndexesById.Count(itemX => itemX.Value.Count > 1);
                matchedRows = 0;
                foreach (var row in streetLightRows)
                {
                    // Each row's category must match the day type and its notes must match the day
                    // part, both ignoring case.
                    bool otherDay = !string.Equals(row.GetCategory(), SelectedStreetLightODDayType, StringComparison.OrdinalIgnoreCase) || !string.Equals(row.GetNotes(), SelectedStreetLightODDayPart, StringComparison.OrdinalIgnoreCase);
                    if (otherDay)
                    {
                        continue;
                    }

                    // The row name is read as the origin ID and the code as the destination ID;
                    // NormalizeId turns null into an empty string, so the lookups never get a null
                    // key.
                    string origin = NormalizeId(row.GetName());
                    string destination = NormalizeId(row.GetCode());
                    bool unmatched = !firstIndexById.TryGetValue(origin, out int originIndex) || !firstIndexById.TryGetValue(destination, out destinationIndex);
                    if (unmatched)
                    {
                        continue;
                    }

                    // Negative amounts are clamped to zero and repeated rows for one pair add up;
                    // rows of 5 and -2 for the same pair give 5.
                    matrix[originIndex, destinationIndex] += Math.Max(0.0, row.GetAmount());
                    matchedRows++;
                }

                ApplyOdmeAssignment(zoneNames, matrix, null, originVolumes, destinationVolumes, true);
                // The status text is filled with the day type, day part, zone count, count of
                // zones with a StreetLight ID, matched row count and the matrix total.
                ODMatrixStatus = string.Format(StringTable.Lookup(114334179), SelectedStreetLightODDayType, SelectedStreetLightODDayPart, zoneNames.Count, zones.Count(itemX => !string.IsNullOrWhiteSpace(itemX.StreetLightZoneId)), matchedRows, SumMatrix(matrix));
                eligibleZones = GetSortedEligibleZones();
                if (eligibleZones.Count > 0)
                {
                    ODMatrixStatus += string.Format(StringTable.Lookup(114334362), eligibleZones.Count);
                }

                if (ambiguousZoneIds > 0)
                {
                    ODMatrixStatus += string.Format(StringTable.Lookup(114334633), ambiguousZoneIds);
                }

                AdjustCorridorDemand();
                if (IntersectionDataGrid != null)
                {
                    IntersectionDataGrid.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Clears the demand grid and its backing data, and also drops corridorName, so LoadFile
        /// and the arterial and empty-zone paths of RebuildODMatrix all leave no corridor name
        /// behind.
        /// </summary>
        private void ResetMatrixState()
        {
            demandData = null;
            DemandGrid.Columns.Clear();
            DemandGrid.ItemsSource = null;
            arterialRowsPrimary.Clear();
            columnIndexes.Clear();
            demandTotalRow = null;
            departureMatrix = null;
            corridorName = null;
        }

        /// <summary>
        /// Clears the feasibility grid together with the zone names and demand matrix that fill it.
        /// </summary>
        private void ResetFlowState()
        {
            zoneNames = null;
            demandMatrix = null;
            feasibilityTotalRow = null;
            FeasibilityGrid.Columns.Clear();
            FeasibilityGrid.ItemsSource = null;
            arterialRowsSecondary.Clear();
        }

        /// <summary>
        /// Clears the ODME result grid and the rows it is built from.
        /// </summary>
        private void ResetConnectionState()
        {
            meResultMatrixData = null;
            odmeTotalRow = null;
            odmeTargetRow = null;
            OdmeResultGrid.Columns.Clear();
            OdmeResultGrid.ItemsSource = null;
            arterialRowsTertiary.Clear();
        }

        /// <summary>
        /// Trims each value, drops blanks and keeps the first spelling of case-insensitive
        /// duplicates in input order; " A", "a", "" and "B" give "A" and "B".
        /// </summary>
        private static List<string> DistinctZoneIds(IEnumerable<string> values)
        {
            List<string> ordered = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string value in values)
            {
                string normalized = NormalizeId(value);
                bool result = String.IsNullOrWhiteSpace(normalized) || !seen.Add(normalized);
                if (result)
                {
                    continue;
                }

                ordered.Add(normalized);
            }

            return ordered;
        }

        /// <summary>
        /// Null becomes an empty string, so callers need only a blank check and never pass null as
        /// a dictionary key.
        /// </summary>
        private static string NormalizeId(string value)
        {
            return value != null ? value.Trim() : string.Empty;
        }

        /// <summary>
        /// Returns null for null input; otherwise each element is copied into a new nullable array
        /// of the same length.
        /// </summary>
        private static double?[] ToNullableArray(double[] values)
        {
            if (values == null)
            {
                return null;
            }

            double?[] result = new double?[values.Length];
            for (int index = 0; index < values.Length; index++)
            {
                result[index] = values[index];
            }

            return result;
        }

        private static void ReplaceItems(ObservableCollection<string> target, IEnumerable<string> items)
        {
            // The target is cleared and refilled item by item, so every add raises its own
            // collection change on the same instance that bindings already hold.
            target.Clear();
            foreach (string item in items)
            {
                target.Add(item);
            }
        }

        private static void ReplaceItems<TItem>(ObservableCollection<TItem> target, IEnumerable<TItem> items)
        {
            target.Clear();
            foreach (TItem item in items)
            {
                target.Add(item);
            }
        }

        private static bool ContainsId(IEnumerable<string> values, string id)
        {
            // Matches ignoring case but without trimming, so " A" does not match "A".
            return values.Any(itemX => string.Equals(itemX, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds every cell over both dimensions; a 0 by 0 matrix gives 0.
        /// </summary>
        private static double SumMatrix(double[,] value)
        {
            double result = 0;
            for (int row = 0; row < value.GetLength(0); row++)
            {
                for (int column = 0; column < value.GetLength(1); column++)
                {
                    result += value[row, column];
                }
            }

            return result;
        }

        public bool[,] GetZoneMask()
        {
            // Returns null when no demand data has been built.
            return demandData != null ? demandData.CloneAdjacency() : null;
        }

        private void OnFilePropertyChanged(object sender, RoutedEventArgs e)
        {
            RefreshNetworkSummary();
            // When the file has no corridors, a default one is created, subscribed and selected,
            // so the list is never left empty after this event.
            bool noCorridors = Corridors.Count == 0;
            if (noCorridors)
            {
                FreewayCorridorDefinition item = CreateCorridor(StringTable.Lookup(114334486));
                Corridors.Add(item);
                SubscribeCorridorEvents(item);
                SelectedCorridor = item;
                NotifyCorridorsChanged();
            }
        }

        private void OnPathPropertyChanged(object sender, EventArgs e)
        {
            RefreshNetworkSummary();
        }

        private FreewayCorridorDefinition CreateCorridor(string name)
        {
            // Every new corridor starts with a single general-purpose path with ID 1, no parent
            // and empty link-connector sequences.
            int id = NextCorridorId();

            FreewayCorridorDefinition corridor = new FreewayCorridorDefinition
            {
                Id = id,
                Name = name,
                DisplayOrientation = StringTable.Lookup(114319184)
            };

            corridor.Paths.Add(new FreewayPathDefinition
            {
                Id = 1,
                Name = StringTable.Lookup(114334563),
                PathType = FreewayPathType.GeneralPurpose,
                ParentPathId = null,
                UserEnteredLinkConnectorSequence = string.Empty,
                LinkConnectorSequence = string.Empty
            });

            return corridor;
        }

        private int NextCorridorId()
        {
            // New IDs are one above the current maximum and gaps are not reused; existing IDs 1
            // and 4 give 5.
            return Corridors.Count == 0
                ? 1
                : Corridors.Max(itemX => itemX.Id) + 1;
        }

        private static int NextPathId(FreewayCorridorDefinition corridor)
        {
            int result;
            // Null paths and IDs of zero or below are ignored, and a corridor with none left
            // starts at 1.
            if (corridor?.Paths == null || !corridor.Paths.Any(itemX => itemX != null && itemX.Id > 0))
            {
                result = 1;
            }
            else
            {
                result = corridor.Paths.Where(itemX => itemX != null && itemX.Id > 0).Max(itemX => itemX.Id) + 1;
            }

            return result;
        }

        private static int NextConnectionId(FreewayCorridorDefinition corridor)
        {
            int result;
            // Uses the same rule as NextPathId, applied to path connections.
            if (corridor?.PathConnections == null || !corridor.PathConnections.Any(itemX => itemX != null && itemX.Id > 0))
            {
                result = 1;
            }
            else
            {
                result = corridor.PathConnections.Where(itemX => itemX != null && itemX.Id > 0).Max(itemX => itemX.Id) + 1;
            }

            return result;
        }

        private bool NormalizeCorridor(FreewayCorridorDefinition corridor)
        {
            if (corridor == null)
            {
                return false;
            }

            bool anyChanges = false;

            // Works on a snapshot of the non-null paths, while NextPathId reads the live
            // collection, so a renumbered path gets one above the highest positive ID anywhere in
            // the corridor; IDs 1, 1 and 3 become 1, 4 and 3.
            List<FreewayPathDefinition> paths = corridor.Paths.Where(itemY => itemY != null).ToList();

            HashSet<int> usedPathIds = new HashSet<int>();
            foreach (FreewayPathDefinition path in paths)
            {
                bool invalidId = false;

                if (path.Id <= 0)
                {
                    invalidId = true;
                }
                else if (usedPathIds.Contains(path.Id))
                {
                    invalidId = true;
                }

                if (invalidId)
                {
                    path.Id = NextPathId(corridor);
                    anyChanges = true;
                }

                usedPathIds.Add(path.Id);
            }

            // Connections are checked against the IDs that remain after renumbering, so a
            // connection that still names an old duplicate ID keeps it only if that ID is now used
            // by another path.
            bool pathReferencesChanged = FixPathConnections(corridor, usedPathIds);

            if (pathReferencesChanged)
            {
                anyChanges = true;
            }

            bool arterialModelChanged = FixArterialFlows(corridor);

            if (arterialModelChanged)
            {
                anyChanges = true;
            }

            // With no paths every connection reference above was cleared, and a default
            // general-purpose path is added; the method then returns true without the type and
            // parent checks.
            if (paths.Count == 0)
            {
                corridor.Paths.Add(new FreewayPathDefinition
                {
                    Id = 1,
                    Name = StringTable.Lookup(114334563),
                    PathType = FreewayPathType.GeneralPurpose,
                    ParentPathId = null,
                    UserEnteredLinkConnectorSequence = string.Empty,
                    LinkConnectorSequence = string.Empty
                });

                return true;
            }

            foreach (FreewayPathDefinition path in paths)
            {
                // Any path type value outside the enum falls back to CD.
                bool invalidPathType = !Enum.IsDefined(typeof(FreewayPathType), path.PathType);

                if (invalidPathType)
                {
                    path.PathType = FreewayPathType.CD;
                    anyChanges = true;
                }
            }

            // Arterial corridors skip the general-purpose and parent rules below.
            if (corridor.CorridorType == CorridorType.Arterial)
            {
                return anyChanges;
            }

            FreewayPathDefinition generalPurposePath =
                paths.FirstOrDefault(itemX => itemX.PathType == FreewayPathType.GeneralPurpose);

            bool generalPurposeMissing = generalPurposePath == null;

            // Without a general-purpose path, the first non-null path in collection order takes
            // that role.
            if (generalPurposeMissing)
            {
                generalPurposePath = paths[0];
                generalPurposePath.PathType = FreewayPathType.GeneralPurpose;
                anyChanges = true;
            }

            // The general-purpose path is the root, so it may not have a parent.
            if (generalPurposePath.ParentPathId != null)
            {
                generalPurposePath.ParentPathId = null;
                anyChanges = true;
            }

            // Only one general-purpose path may remain; any other path marked that way is turned
            // into CD.
            foreach (FreewayPathDefinition path in paths)
            {
                bool isGeneralPurposePath = path == generalPurposePath;

                if (isGeneralPurposePath)
                {
                    continue;
                }

                bool needsGeneralPurposeMarking =
                    path.PathType == FreewayPathType.GeneralPurpose;

                if (!needsGeneralPurposeMarking)
                {
                    continue;
                }

                path.PathType = FreewayPathType.CD;
                anyChanges = true;
            }

            foreach (FreewayPathDefinition path in paths)
            {
                bool isGeneralPurposePath = path == generalPurposePath;

                if (isGeneralPurposePath)
                {
                    continue;
                }

                // When the cycle check on the path's current parent returns true the path is left
                // as it is; every other path is given the general-purpose path as parent and
                // counted as a change, even if that was already its parent.
                bool isGpDescendant =
                    WouldCreateParentCycle(corridor, path, path.ParentPathId);

                if (isGpDescendant)
                {
                    continue;
                }

                path.ParentPathId = generalPurposePath.Id;
                anyChanges = true;
            }

            return anyChanges;
        }

        private static bool FixPathConnections(FreewayCorridorDefinition corridor, HashSet<int> validPathIds)
        {
            bool changed;
            if (corridor == null || corridor.PathConnections == null)
            {
                changed = false;
            }
            else
            {
                changed = false;
                // Null connections are removed first, so the loop below and NextConnectionId work
                // only on real entries.
                List<FreewayPathConnectionDefinition> malformedConnections = corridor.PathConnections.Where(itemX => itemX == null).ToList();
                foreach (FreewayPathConnectionDefinition malformedConnection in malformedConnections)
                {
                    corridor.PathConnections.Remove(malformedConnection);
                    changed = true;
                }

                HashSet<int> seenConnectionIds = new HashSet<int>();
                foreach (FreewayPathConnectionDefinition connection in corridor.PathConnections)
                {
                    if (connection == null)
                    {
                        continue;
                    }

                    // An ID of zero or below, or one already seen earlier in the list, is replaced
                    // with one above the current maximum.
                    bool invalidId = connection.Id <= 0 || seenConnectionIds.Contains(connection.Id);
                    if (invalidId)
                    {
                        connection.Id = NextConnectionId(corridor);
                        changed = true;
                    }

                    seenConnectionIds.Add(connection.Id);
                    // A reference to a path ID outside the valid set, or any reference when no set
                    // is given, is cleared to null, not removed with the connection.
                    bool fromMissingPath = connection.FromPathId != null && (validPathIds == null || !validPathIds.Contains(connection.FromPathId.Value));
                    if (fromMissingPath)
                    {
                        connection.FromPathId = null;
                        changed = true;
                    }

                    bool toMissingPath = connection.ToPathId != null && (validPathIds == null || !validPathIds.Contains(connection.ToPathId.Value));
                    if (toMissingPath)
                    {
                        connection.ToPathId = null;
                        changed = true;
                    }

                    // A connection from a path to itself keeps its source and loses its target.
                    bool sameReference = connection.FromPathId != null && connection.ToPathId != null && connection.FromPathId.Value == connection.ToPathId.Value;
                    if (sameReference)
                    {
                        connection.ToPathId = null;
                        changed = true;
                    }
                }
            }

            return changed;
        }

        private static bool FixArterialFlows(FreewayCorridorDefinition corridor)
        {
            if (corridor?.ArterialObservedFlows == null)
            {
                return false;
            }

            bool changed = false;
            // Null flows are removed before the loop because the Max call below reads every
            // entry's Id.
            foreach (ArterialObservedFlowDefinition observedFlow in corridor.ArterialObservedFlows.Where(itemX => itemX == null).ToList())
            {
                corridor.ArterialObservedFlows.Remove(observedFlow);
                changed = true;
            }

            HashSet<int> seenObservedFlowIds = new HashSet<int>();
            foreach (ArterialObservedFlowDefinition observedFlow in corridor.ArterialObservedFlows)
            {
                bool invalidId = observedFlow.Id <= 0 || seenObservedFlowIds.Contains(observedFlow.Id);
                if (invalidId)
                {
                    // Math.Max keeps the new ID at 1 or above even if every ID is zero or
                    // negative; IDs 0 and 2 turn the 0 into 3.
                    observedFlow.Id = Math.Max(0, corridor.ArterialObservedFlows.Max(itemX => itemX.Id)) + 1;
                    changed = true;
                }

                seenObservedFlowIds.Add(observedFlow.Id);

                // Any element type outside the enum falls back to Link.
                bool invalidElementType = !Enum.IsDefined(typeof(ArterialObservedElementType), observedFlow.ElementType);
                if (invalidElementType)
                {
                    observedFlow.ElementType = ArterialObservedElementType.Link;
                    changed = true;
                }
            }

            return changed;
        }

        private void AddCorridor(object sender, RoutedEventArgs e)
        {
            string name;
            int number = 1;
            bool nameTaken;
            // Tries suffixes 1, 2, 3 and so on until a name is free; with names ending in 1 and 2
            // taken, the new corridor ends in 3. The comparison is ordinal and case-sensitive.
            do
            {
                name = StringTable.Lookup(114341992) + number.ToString();
                number++;
                nameTaken = Corridors.Any(itemX => itemX.Name == name);
            }
            while (nameTaken);

            FreewayCorridorDefinition corridor = CreateCorridor(name);
            Corridors.Add(corridor);
            SubscribeCorridorEvents(corridor);
            SelectedCorridor = corridor;
            CorridorListBox.ScrollIntoView(corridor);
            NotifyCorridorsChanged();
        }

        private void DeleteCorridor(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null)
            {
                return;
            }

            MessageBoxResult answer = MessageBox.Show(this, StringTable.Lookup(114334535), StringTable.Lookup(114334888), MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            int id = SelectedCorridor.Id;
            // When saving the selected corridor ID fails, the corridor is kept and nothing below
            // runs.
            if (!this.SaveSelectedCorridorId(new int?(id), StringTable.Lookup(114334856)))
            {
                return;
            }

            // The corridor's ODME results are removed from the file before the corridor leaves the
            // list.
            VHelperFile.RemoveCorridorODMEResults(id);

            // The index is taken before removal so the next selection is the corridor that moves
            // into that slot, or the new last one; deleting index 2 of 3 selects index 1.
            int number = Corridors.IndexOf(SelectedCorridor);
            UnsubscribeCorridorEvents(SelectedCorridor);
            Corridors.Remove(SelectedCorridor);
            SelectedCorridor = Corridors.Count == 0 ? null : Corridors[Math.Min(number, Corridors.Count - 1)];
            NotifyCorridorsChanged();
        }

        private void AddPath(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null)
            {
                return;
            }

            // An arterial corridor holds at most two paths; a third is refused with a message.
            bool arterialFull = SelectedCorridor.CorridorType == CorridorType.Arterial && SelectedCorridor.Paths.Count >= 2;
            if (arterialFull)
            {
                MessageBox.Show(this, StringTable.Lookup(114334946), StringTable.Lookup(114334774), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int id = NextPathId(SelectedCorridor);

            string name;
            if (SelectedCorridor.CorridorType == CorridorType.Arterial)
            {
                // The first arterial path and the second one get different looked-up names.
                name = SelectedCorridor.Paths.Count == 0 ? StringTable.Lookup(114334826) : StringTable.Lookup(114334728);
            }
            else
            {
                name = StringTable.Lookup(114334727);
            }

            int? parentPathId;
            if (SelectedCorridor.CorridorType != CorridorType.Arterial)
            {
                // Freeway paths are placed under the general-purpose path, or get no parent when
                // the corridor has none; arterial paths never get a parent.
                parentPathId = SelectedCorridor.GetGeneralPurposePath()?.Id;
            }
            else
            {
                parentPathId = null;
            }

            FreewayPathDefinition newPath = new FreewayPathDefinition
            {
                Id = id,
                Name = name,
                PathType = FreewayPathType.CD,
                ParentPathId = parentPathId,
                UserEnteredLinkConnectorSequence = string.Empty,
                LinkConnectorSequence = string.Empty
            };
            SelectedCorridor.Paths.Add(newPath);
            // The new path is subscribed here directly, so edits to it refresh the network
            // summary.
            newPath.PropertyChanged += new PropertyChangedEventHandler(this.OnPathPropertyChanged);
            SelectedPath = newPath;
            CorridorsGrid.ScrollIntoView(newPath);
            NotifyCorridorsChanged();
            RebuildParentPathOptions();
            RebuildPathConnectionOptions();
            // Results and feasibility data computed for the old path set are discarded, and the
            // observed flow snapshot is cleared, since they no longer match the corridor.
            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            ClearObservedFlowSnapshot();
            ResetDemandClass();
            RebuildArterialIntersectionRows();
        }
    }
}
