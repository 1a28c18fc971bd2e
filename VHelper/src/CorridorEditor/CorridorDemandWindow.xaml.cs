/*
 * Runs the corridor demand window's state for the selected freeway corridor, and stores and
 * reloads ODME matrix results for it. Selecting a corridor resets paths, zones, stored matrices
 * and the per-zone demand snapshot, then rebuilds options and overlays for the new corridor. A
 * saved result is keyed by corridor, demand class and time window. It is applied only after its
 * rule signature, network hash, arterial source and zone-set fingerprint still match the current
 * state. When HOT demand can be used, the stored HOT row and column targets are first turned into
 * zone weights. Only then is the result for the selected class loaded. Handler lists for the
 * window's notifications are changed through compare-and-swap loops, so an add or remove that
 * races with another is retried rather than lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MapControl;
using Microsoft.Win32;
using OsmSharp;
using VHelper;
using MapPoint = MapControl.Location;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backed by isOdmeRunning. A real change raises the notification and then rebuilds the
        /// feasibility matrix, but only once the window is loaded and zoneNames exists. Setting the
        /// current value again does nothing.
        /// </summary>
        public bool ShowEligibleFeasibilityZonesOnly
        {
            get
            {
                return isOdmeRunning;
            }
            set
            {
                if (isOdmeRunning == value)
                {
                    return;
                }

                isOdmeRunning = value;
                OnPropertyChanged(nameof(ShowEligibleFeasibilityZonesOnly));

                if (IsLoaded && zoneNames != null)
                {
                    RebuildFeasibilityMatrix();
                }
            }
        }

        /// <summary>
        /// The collection the OD zone view and all zone loops below read. The setter is private, so
        /// callers can only change its contents.
        /// </summary>
        public ObservableCollection<RouteNode> CorridorODZones
        {
            get { return odZoneItems; }
            private set { odZoneItems = value; }
        }

        /// <summary>
        /// Returns the view of OdZoneViewSource, so any sorting or filtering set on that source
        /// applies to what binds here.
        /// </summary>
        public ICollectionView CorridorODZonesView
        {
            get
            {
                return OdZoneViewSource.View;
            }
        }

        public ObservableCollection<string> CongestionScenarios
        {
            get { return dayPartItems; }
            private set { dayPartItems = value; }
        }

        public ObservableCollection<PathOption> ParentPathOptions
        {
            get { return parentPathItems; }
            private set { parentPathItems = value; }
        }

        public ObservableCollection<PathOption> PathConnectionPathOptions
        {
            get { return connectionPathItems; }
            private set { connectionPathItems = value; }
        }

        public FreewayCorridorDefinition SelectedCorridor
        {
            get { return draftCorridor; }
            // Casting both sides to object compares references, so a corridor that is merely equal
            // to the current one still counts as a new selection.
            set
            {
                if ((object)draftCorridor == (object)value)
                {
                    return;
                }

                // The order matters here. Count locations are cleared before anything switches,
                // and the old corridor's demand class is saved under the old corridor before
                // draftCorridor is replaced.
                ClearCountLocations();

                if (draftCorridor != null)
                {
                    corridorDemandClasses[draftCorridor] = demandClass;
                }

                // Everything derived from the previous corridor is dropped before the new one is
                // assigned: the route finder, the OD zones, both matrix stores and the
                // observed-flow snapshot.
                routeFinder = null;

                CorridorODZones?.Clear();

                draftCorridor = value;

                OdmeResultStore = null;
                FeasibilityMatrixStore = null;
                ClearObservedFlowSnapshot();

                // The selections are cleared through their properties so their own notifications
                // and highlight logic run, and a path from the old corridor never stays selected.
                SelectedPath = null;
                SelectedPathConnection = null;
                SelectedArterialObservedFlow = null;

                OnPropertyChanged(nameof(SelectedCorridor));
                OnPropertyChanged(nameof(SelectedPath));

                OnPropertyChanged(nameof(SelectedArterialObservedFlow));
                // The visibility, the parent-path and connection options and the demand class are
                // rebuilt only after draftCorridor holds the new value, because they read from it.
                ApplyCorridorTypeVisibility();
                RebuildParentPathOptions();
                RebuildPathConnectionOptions();

                ResetDemandClass();

                networkFolder = null;
                outputFolder = null;
                RefreshPairList();

                // The workspace id is synced only outside a calculation. A cleared selection
                // writes 0, and the id is written only when it differs.
                if (!isCalculating
                    && VHelperFile != null)
                {
                    int corridorId;

                    corridorId =
                        draftCorridor != null
                            ? draftCorridor.Id
                            : 0;

                    if (VHelperFile.SelectedFreewayCorridorId != corridorId)
                    {
                        VHelperFile.SelectedFreewayCorridorId = corridorId;
                    }
                }

                // Listeners added through the first AddCompletedHandler overload are told after
                // the new corridor's state is in place.
                statusChangedHandler?.Invoke(this, EventArgs.Empty);

                RefreshCorridorOverlay();

                // The OD zone state is refreshed now only when the corridor tab is showing.
                if (IsCorridorTabSelected())
                {
                    UpdateCorridorOdZoneState(false);
                    RefreshCorridorOdZones();
                }
            }
        }

        /// <summary>
        /// Null when no corridor is selected, otherwise the selected corridor's own Paths
        /// collection.
        /// </summary>
        public ObservableCollection<FreewayPathDefinition> SelectedCorridorPaths
        {
            get
            {
                ObservableCollection<FreewayPathDefinition> paths;

                paths =
                    SelectedCorridor != null
                        ? SelectedCorridor.Paths
                        : null;

                return paths;
            }
        }

        public FreewayPathDefinition SelectedPath
        {
            get { return draftPath; }
            set
            {
                // Reference comparison as in SelectedCorridor. The path highlight is skipped while
                // isCalculating is set.
                if ((object)draftPath == (object)value)
                {
                    return;
                }

                draftPath = value;
                OnPropertyChanged(nameof(SelectedPath));

                if (!isCalculating)
                {
                    HighlightSelectedPath();
                }
            }
        }

        public FreewayPathConnectionDefinition SelectedPathConnection
        {
            get { return draftPathConnection; }
            set
            {
                // Same pattern as SelectedPath: the value and notification always update, but the
                // highlight waits while a calculation runs.
                if ((object)draftPathConnection == (object)value)
                {
                    return;
                }

                draftPathConnection = value;
                OnPropertyChanged(nameof(SelectedPathConnection));

                if (!isCalculating)
                {
                    HighlightSelectedPathConnection();
                }
            }
        }

        public ArterialObservedFlowDefinition SelectedArterialObservedFlow
        {
            get { return draftObservedFlow; }
            set
            {
                if ((object)draftObservedFlow == (object)value)
                {
                    return;
                }

                draftObservedFlow = value;
                OnPropertyChanged(nameof(SelectedArterialObservedFlow));
            }
        }

        public string AnalysisPeriodSummary
        {
            get { return pathName; }
            private set
            {
                // Ordinal comparison, so a change in case alone counts as a change and raises the
                // notification.
                if (string.Equals(pathName, value, StringComparison.Ordinal))
                {
                    return;
                }

                pathName = value;
                OnPropertyChanged(nameof(AnalysisPeriodSummary));
            }
        }

        public string SelectedDisplayPeriodSummary
        {
            get { return connectionName; }
            private set
            {
                if (string.Equals(connectionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                connectionName = value;

                OnPropertyChanged(nameof(SelectedDisplayPeriodSummary));
            }
        }

        public string ODMEStatus
        {
            get { return flowName; }
            // Unlike the summaries above, these status setters raise a notification even when the
            // text is unchanged.
            private set
            {
                flowName = value;
                OnPropertyChanged(nameof(ODMEStatus));
            }
        }

        public string ODMatrixStatus
        {
            get { return zoneName; }
            private set
            {
                zoneName = value;
                OnPropertyChanged(nameof(ODMatrixStatus));
            }
        }

        public string FeasibilityMatrixStatus
        {
            get
            {
                return vehicleClassName;
            }
            private set
            {
                vehicleClassName = value;
                OnPropertyChanged(nameof(FeasibilityMatrixStatus));
            }
        }

        public string CorridorODZoneMappingStatus
        {
            get { return demandName; }
            private set
            {
                demandName = value;
                OnPropertyChanged(nameof(CorridorODZoneMappingStatus));
            }
        }

        public string ODMEResultMatrixStatus
        {
            get { return odmeStatusText; }
            private set
            {
                odmeStatusText = value;
                OnPropertyChanged(nameof(ODMEResultMatrixStatus));
            }
        }

        public string SelectedStreetLightODDayType
        {
            get { return matrixStatusText; }
            // Changing the day type rebuilds the OD matrix at once unless isRefreshing is set.
            // This lets a refresh assign the day type and day part without a rebuild after each
            // one.
            set
            {
                if (string.Equals(matrixStatusText, value, StringComparison.Ordinal))
                {
                    return;
                }

                matrixStatusText = value;
                OnPropertyChanged(nameof(SelectedStreetLightODDayType));

                if (!isRefreshing)
                {
                    RebuildODMatrix();
                }
            }
        }

        public string SelectedStreetLightODDayPart
        {
            get { return feasibilityStatusText; }
            // Same rule as the day type: an ordinal change rebuilds the OD matrix unless
            // isRefreshing is set.
            set
            {
                if (string.Equals(feasibilityStatusText, value, StringComparison.Ordinal))
                {
                    return;
                }

                feasibilityStatusText = value;
                OnPropertyChanged(nameof(SelectedStreetLightODDayPart));

                if (!isRefreshing)
                {
                    RebuildODMatrix();
                }
            }
        }

        public int ODMEProgress
        {
            get { return progressPercent; }
            private set
            {
                // Clamps to 0–100, so 130 is stored as 100 and -5 as 0. The notification is raised
                // even if the clamped value is unchanged.
                progressPercent = Math.Max(0, Math.Min(100, value));
                OnPropertyChanged(nameof(ODMEProgress));
            }
        }

        public bool IsODMERunning
        {
            get
            {
                return isPathEditable;
            }
            private set
            {
                if (isPathEditable == value)
                {
                    return;
                }

                isPathEditable = value;
                OnPropertyChanged(nameof(IsODMERunning));
                // ODMEProgressVisibility is computed from IsODMERunning, so its change must be
                // raised here for the bound progress display to show or collapse.
                OnPropertyChanged(nameof(ODMEProgressVisibility));
            }
        }

        public Visibility ODMEProgressVisibility
        {
            get { return IsODMERunning ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowCorridorODZonesOnStickDiagram
        {
            get
            {
                return isConnectionEditable;
            }
            set
            {
                if (isConnectionEditable == value)
                {
                    return;
                }

                isConnectionEditable = value;
                OnPropertyChanged(nameof(ShowCorridorODZonesOnStickDiagram));
            }
        }

        public bool ShowInternalCorridorODZonesOnStickDiagram
        {
            get
            {
                return isFlowEditable;
            }
            set
            {
                if (isFlowEditable == value)
                {
                    return;
                }

                isFlowEditable = value;
                OnPropertyChanged(nameof(ShowInternalCorridorODZonesOnStickDiagram));
            }
        }

        public string DemandStatus
        {
            get { return lastExportPath; }
            private set
            {
                lastExportPath = value;
                OnPropertyChanged(nameof(DemandStatus));
            }
        }

        public string CongestionStatus
        {
            get { return lastImportPath; }
            private set
            {
                lastImportPath = value;
                OnPropertyChanged(nameof(CongestionStatus));
            }
        }

        public string SelectedCongestionScenario
        {
            // No equality check: every assignment, even of the same scenario, raises the
            // notification.
            get { return lastErrorText; }
            set
            {
                lastErrorText = value;
                OnPropertyChanged(nameof(SelectedCongestionScenario));
            }
        }

        public string WindowStatus
        {
            get { return lastInfoText; }
            private set
            {
                lastInfoText = value;
                OnPropertyChanged(nameof(WindowStatus));
            }
        }

        /// <summary>
        /// Each add and remove below reads the current delegate, builds the combined or reduced
        /// list, and swaps it in only if no other thread replaced it first. Otherwise it retries
        /// with the newer list.
        /// </summary>
        public void AddCompletedHandler(EventHandler handler) { EventHandler current = statusChangedHandler, expected, updated; do { expected = current; updated = (EventHandler)System.Delegate.Combine(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref statusChangedHandler, updated, expected); } while ((object)current != (object)expected); }

        public void RemoveCompletedHandler(EventHandler handler) { EventHandler current = statusChangedHandler, expected, updated; do { expected = current; updated = (EventHandler)System.Delegate.Remove(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref statusChangedHandler, updated, expected); } while ((object)current != (object)expected); }


        /// <summary>
        /// Same compare-and-swap loop, over the corridorsChanged list.
        /// </summary>
        public void AddWorkspaceChangedHandler(EventHandler handler) { EventHandler current = corridorsChanged, expected, updated; do { expected = current; updated = (EventHandler)System.Delegate.Combine(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref corridorsChanged, updated, expected); } while ((object)current != (object)expected); }

        public void RemoveWorkspaceChangedHandler(EventHandler handler) { EventHandler current = corridorsChanged, expected, updated; do { expected = current; updated = (EventHandler)System.Delegate.Remove(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref corridorsChanged, updated, expected); } while ((object)current != (object)expected); }


        /// <summary>
        /// Overload for CellChangedEventArgs handlers, stored in cellValueChanged.
        /// </summary>
        public void AddCompletedHandler(EventHandler<CellChangedEventArgs> handler) { EventHandler<CellChangedEventArgs> current = cellValueChanged, expected, updated; do { expected = current; updated = (EventHandler<CellChangedEventArgs>)System.Delegate.Combine(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref cellValueChanged, updated, expected); } while ((object)current != (object)expected); }

        public void RemoveCompletedHandler(EventHandler<CellChangedEventArgs> handler) { EventHandler<CellChangedEventArgs> current = cellValueChanged, expected, updated; do { expected = current; updated = (EventHandler<CellChangedEventArgs>)System.Delegate.Remove(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref cellValueChanged, updated, expected); } while ((object)current != (object)expected); }


        /// <summary>
        /// Internal overload for MessageEventArgs handlers, stored in statusEventHandler.
        /// </summary>
        internal void AddCompletedHandler(EventHandler<MessageEventArgs> handler) { EventHandler<MessageEventArgs> current = statusEventHandler, expected, updated; do { expected = current; updated = (EventHandler<MessageEventArgs>)System.Delegate.Combine(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref statusEventHandler, updated, expected); } while ((object)current != (object)expected); }

        internal void RemoveCompletedHandler(EventHandler<MessageEventArgs> handler) { EventHandler<MessageEventArgs> current = statusEventHandler, expected, updated; do { expected = current; updated = (EventHandler<MessageEventArgs>)System.Delegate.Remove(expected, handler); current = System.Threading.Interlocked.CompareExchange(ref statusEventHandler, updated, expected); } while ((object)current != (object)expected); }



        /// <summary>
        /// The snapshot counts only for the corridor and working period it was taken for.
        /// startIndex holds the corridor id and endIndex holds WorkingPeriodStartTime. A change to
        /// either makes it stale without clearing it.
        /// </summary>
        private bool IsObservedFlowSnapshotValid()
        {
            bool isValid;

            isValid =
                demandByZone != null
                && startIndex.HasValue
                && SelectedCorridor != null
                && startIndex.Value == SelectedCorridor.Id
                && endIndex.HasValue
                && VHelperFile != null
                && endIndex.Value == VHelperFile.WorkingPeriodStartTime;

            return isValid;
        }

        private void CaptureObservedFlowSnapshot(
            IEnumerable<RouteNode> zones
        )
        {
            // Any missing input clears the snapshot rather than leaving one from a previous
            // corridor.
            if (SelectedCorridor == null || VHelperFile == null || zones == null)
            {
                ClearObservedFlowSnapshot();
                return;
            }

            // Only selected, non-internal-transfer zones count. Zones that share a key are summed
            // after negatives are clamped to 0, so two zones keyed "A" with 120 and -5 give A =
            // 120.
            demandByZone =
                zones
                .Where(zone => zone != null && !zone.IsInternalTransfer() && zone.Selected)
                .GroupBy(zone => ZoneKeyOf(zone), StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Sum(zone => System.Math.Max(0d, zone.EstimatedHourlyODDemand)));

            // Stamps the snapshot so IsObservedFlowSnapshotValid can reject it later.
            startIndex = SelectedCorridor.Id;
            endIndex = VHelperFile.WorkingPeriodStartTime;
        }

        /// <summary>
        /// Copies the snapshot back onto the zones as weights. This does nothing unless the
        /// snapshot matches the current corridor and working period.
        /// </summary>
        private void ApplyObservedFlowToZones()
        {
            if (!IsObservedFlowSnapshotValid())
            {
                return;
            }

            foreach (RouteNode item in CorridorODZones)
            {
                // Internal transfers, express-lane zones and zones that are neither origin nor
                // destination keep their weight. These are the same zones
                // RecomputeObservedFlowTargets skips when it builds targets.
                if (item == null
                    || item.IsInternalTransfer()
                    || item.PathType == FreewayPathType.ExpressLanes
                    || (
                        !item.IsOrigin()
                        && !item.IsDestination()
                    )
                    )
                {
                    continue;
                }

                // A zone with no entry in the snapshot keeps its current weight rather than
                // dropping to zero.
                if (!demandByZone.TryGetValue(ZoneKeyOf(item), out double demand))
                {
                    continue;
                }

                // The weight is clamped to 0 or more, and the zone's output is refreshed straight
                // away.
                item.Weight = Math.Max(0d, demand);
                RefreshZoneOutput(item);
            }

            // The grid is refreshed once after the loop rather than once per zone.
            if (IntersectionDataGrid != null)
            {
                IntersectionDataGrid.Items.Refresh();
            }

            RefreshSummary();
        }

        private void ClearObservedFlowSnapshot()
        {
            demandByZone = null;
            startIndex = null;
            endIndex = null;
        }

        /// <summary>
        /// Ends the analysis window 3600 after the working period start, so a start of 25200 gives
        /// 28800. Without a workspace the result is 3600.
        /// </summary>
        private int GetAnalysisEndTime()
        {
            int endTime;

            endTime =
                VHelperFile != null
                    ? VHelperFile.WorkingPeriodStartTime + 3600
                    : 3600;

            return endTime;
        }

        /// <summary>
        /// Finds the saved result for this corridor, class and window. Returns null when none
        /// exists or when its rule signature differs from the class's current rules; a null
        /// signature counts as empty.
        /// </summary>
        private CorridorODMEResultRecord FindStoredMatrixResult(
            CorridorDemandClass requestedClass
        )
        {
            if (VHelperFile == null
                || SelectedCorridor == null
                )
            {
                return null;
            }

            // The fingerprint is built from every zone of the class (the true flag). A zone set
            // that changes therefore finds no stored record.
            List<string> zoneKeys =
                this
                .GetZonesForDemandClass(requestedClass, true)
                .Select(ZoneKeyOf)
                .ToList();

            // With no zones the fingerprint argument is null rather than an empty joined string.
            CorridorODMEResultRecord storedResult = VHelperFile.GetCorridorODMEResult(
                SelectedCorridor.Id,
                requestedClass,
                VHelperFile.WorkingPeriodStartTime,
                GetAnalysisEndTime(),
                zoneKeys.Count == 0
                    ? null
                    : CaptureObservedFlowSnapshot(zoneKeys)
            );

            CorridorODMEResultRecord result;

            if (storedResult == null
                || !string.Equals(storedResult.ODPairRuleSignature ?? string.Empty, SerializeRules(requestedClass), StringComparison.Ordinal)
                )
            {
                result = null;
            }
            else
            {
                result = storedResult;
            }

            return result;
        }

        /// <summary>
        /// Stores one ODME run. values is n×n and the targets have length n, all in the order of
        /// zoneIds. Missing inputs return silently, while a size mismatch or a zone id with no
        /// matching labelled zone throws before anything is stored.
        /// </summary>
        private void SaveMatrixResult(
            IList<string> zoneIds
            , double[,] values
            , double[] rowTargets
            , double[] columnTargets
            , bool converged
            , int iterations
            , double maximumRowError
            , double maximumColumnError
            , double maximumRelativeError
            , string status
            )
        {
            if (VHelperFile == null
                || SelectedCorridor == null
                || zoneIds == null
                || values == null
                || rowTargets == null
                || columnTargets == null
                )
            {
                return;
            }

            int zoneCount = zoneIds.Count;

            // n is zoneIds.Count. For example, 4 zones need a 4×4 matrix and 4 row and 4 column
            // targets.
            if (values.GetLength(0) != zoneCount
                || values.GetLength(1) != zoneCount
                || rowTargets.Length != zoneCount
                || columnTargets.Length != zoneCount
                )
            {
                throw new InvalidOperationException("ODME result dimensions are inconsistent.");
            }

            // The record holds the signatures that IsStoredResultCurrent later compares: the
            // network hash, the arterial source (set only for arterial corridors) and the rule
            // signature of the selected class.
            CorridorODMEResultRecord record =
                new CorridorODMEResultRecord
                {
                    CorridorId = SelectedCorridor.Id
                    ,
                    CorridorName = SelectedCorridor.Name ?? string.Empty
                    ,
                    DemandClass = SelectedCorridorDemandClass
                    ,
                    StartTime = VHelperFile.WorkingPeriodStartTime
                    ,
                    EndTime = GetAnalysisEndTime()
                    ,
                    VehicleClassId = SelectedVehicleClass != null ? SelectedVehicleClass.ID : 0
                    ,
                    VehicleClassName = SelectedVehicleClass?.Name ?? string.Empty
                    ,
                    EstimatedAtUtc = DateTime.UtcNow
                    ,
                    NetworkDefinitionSignature = ComputeNetworkHash()
                    ,
                    ArterialSourceSignature = IsArterialCorridorSelected() ? corridorSearchText : null
                    ,
                    ODPairRuleSignature = SerializeRules(SelectedCorridorDemandClass)
                    ,
                    Converged = converged
                    ,
                    Iterations = iterations
                    ,
                    MaximumRowError = maximumRowError
                    ,
                    MaximumColumnError = maximumColumnError
                    ,
                    MaximumRelativeError = maximumRelativeError
                    ,
                    Status = status ?? string.Empty
                    ,
                    ZoneIds = zoneIds.ToList()
                    ,
                    RowTargets = rowTargets.ToList()
                    ,
                    ColumnTargets = columnTargets.ToList()
                };

            // Labels are matched ignoring case, and when two zones share a label the first one
            // wins.
            Dictionary<string, RouteNode> zonesByLabel =
                this
                .GetZonesForDemandClass(SelectedCorridorDemandClass, false)
                .GroupBy(zone => zone.Label(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            foreach (string zoneId in zoneIds)
            {
                // ZoneKeys and StreetLightZoneIdsAtRun are filled in zoneIds order, so index i in
                // each list refers to the same zone as ZoneIds[i] and the row and column i of the
                // matrix.
                if (!zonesByLabel.TryGetValue(zoneId, out RouteNode zone) || string.IsNullOrWhiteSpace(zone.Label()))
                {
                    throw new InvalidOperationException("ODME result zone set does not match the current corridor mapping.");
                }

                record.ZoneKeys.Add(zone.Label());
                record.StreetLightZoneIdsAtRun.Add(zone.StreetLightZoneId ?? string.Empty);
            }

            // The fingerprint comes from the resolved labels, so it agrees with what
            // FindStoredMatrixResult builds from current zone keys.
            record.ZoneSetFingerprint = CaptureObservedFlowSnapshot(record.ZoneKeys);

            // Flattens row by row: cell (row, column) goes to row*n+column. With n = 3, cell (1,2)
            // lands at index 5. TryExpandValuesToMatrix reverses this.
            for (int row = 0; row < zoneCount; row++)
            {
                for (int column = 0; column < zoneCount; column++)
                {
                    record.Values.Add(values[row, column]);
                }
            }

            // The in-memory workspace is updated first. A file error below is logged and shown as
            // a warning, but the upserted record stays in memory.
            VHelperFile.UpsertCorridorODMEResult(record);

            try
            {
                NetworkDatabase.SaveProjectRecord(networkHost.CurrentFilePath, record);
            }
            catch (FileAccessException ex)
            {
                DiagnosticReporter.AppLog.Error(ex, "Failed to persist ODME result.");

                MessageBox.Show(
                    this,
                    ex.Message,
                    "VHelper - Intelligent Freeway ITS Evaluation Tool",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
            }
        }

        /// <summary>
        /// Writes the corridor id to the project file and returns true. On FileAccessException it
        /// logs, shows a stop box with the given caption and returns false, so the caller can
        /// decide whether to go on.
        /// </summary>
        private bool SaveSelectedCorridorId(
            int? corridorId
            , string caption
            )
        {
            try
            {
                NetworkDatabase.SaveSelectedCorridorId(networkHost.CurrentFilePath, corridorId);
                return true;
            }
            catch (FileAccessException ex)
            {
                DiagnosticReporter.AppLog.Error(ex, "Failed to verify stored ODME convergence.");

                MessageBox.Show(
                    this
                    , ex.Message
                    , caption
                    , MessageBoxButton.OK
                    , MessageBoxImage.Stop
                    );

                return false;
            }
        }


        /// <summary>
        /// Loads and plots the saved ODME matrix for the selected class, or resets the connection
        /// state and explains in the status why nothing was plotted.
        /// </summary>
        private void LoadStoredMatrixResult()
        {
            if (VHelperFile == null
                || SelectedCorridor == null
                )
            {
                return;
            }

            // The workspace is validated and initialised before any lookup, since the lookups read
            // its working period and stored results.
            VHelperFile.ValidateAndInitializeAfterLoad();

            // HOT targets are applied to zone weights before the selected class is looked up,
            // because zone selection and weights feed the zone set and fingerprint.
            if (CanUseHotDemand())
            {
                RecomputeObservedFlowTargets();
            }

            CorridorODMEResultRecord storedResult =
                FindStoredMatrixResult(SelectedCorridorDemandClass);

            if (storedResult == null)
            {
                ResetConnectionState();

                ODMEResultMatrixStatus =
                    $"{DemandClassLabel(SelectedCorridorDemandClass)} ODME: No {VHelperFile.WorkingPeriodStartTime}-{GetAnalysisEndTime()} result is saved for the current zone set, rules, or network.";

                return;
            }

            // The full zone set is checked here (true), while HOT target use checks with false.
            if (!this.IsStoredResultCurrent(storedResult, true))
            {
                ResetConnectionState();

                ODMEResultMatrixStatus =
                    $"{DemandClassLabel(storedResult.DemandClass)} ODME: Saved result requires ODME convergence before plotting. Saved time window is {storedResult.StartTime}-{storedResult.EndTime}.";

                return;
            }

            // A record whose sizes do not match cannot be plotted. Its error text becomes the
            // status.
            if (!TryExpandValuesToMatrix(storedResult, out double[,] matrix, out string error))
            {
                ResetConnectionState();
                ODMEResultMatrixStatus = error;
                return;
            }

            // The stored targets are copied into arrays, so later changes to the lists do not
            // reach the applied matrix.
            this.ApplyOdmeResultMatrix(storedResult.ZoneIds, matrix, storedResult.RowTargets.ToArray(), storedResult.ColumnTargets.ToArray());

            // The timestamp uses the u format, and the saved status text is added in parentheses
            // only when it is not blank.
            ODMEResultMatrixStatus =
                $"{DemandClassLabel(storedResult.DemandClass)} ODME for {storedResult.StartTime}-{storedResult.EndTime} from {storedResult.EstimatedAtUtc:u}" +
                (string.IsNullOrWhiteSpace(storedResult.Status) ? string.Empty : " (" + storedResult.Status + ")") +
                ".";
        }


        /// <summary>
        /// Turns the stored HOT run's row and column targets into per-zone demand, writes it into
        /// the snapshot and applies it to the zones.
        /// </summary>
        private void RecomputeObservedFlowTargets()
        {
            CorridorODMEResultRecord hotResult =
                FindStoredMatrixResult(CorridorDemandClass.HOT);

            // Any missing, mis-sized or stale HOT result leaves the zones untouched. A non-null
            // result also implies that both the workspace and the corridor are set, which the
            // stamping below depends on.
            if (hotResult == null
                || hotResult.ZoneIds == null
                || hotResult.RowTargets == null
                || hotResult.ColumnTargets == null
                || hotResult.RowTargets.Count != hotResult.ZoneIds.Count
                || hotResult.ColumnTargets.Count != hotResult.ZoneIds.Count
                || !this.IsStoredResultCurrent(hotResult, false)
                )
            {
                return;
            }

            // Zones are matched by stored key when ZoneKeys is complete, and otherwise by the
            // invariant text of ZoneId.
            bool useZoneKeys =
                hotResult.ZoneKeys != null
                && hotResult.ZoneKeys.Count == hotResult.ZoneIds.Count;

            IList<string> keys =
                useZoneKeys
                    ? hotResult.ZoneKeys
                    : hotResult.ZoneIds;

            // Blank keys are skipped. Keys are compared ignoring case, and when a key repeats the
            // first index is kept.
            Dictionary<string, int> indexByKey =
                keys
                .Select((key, index) => new { Key = key, Index = index })
                .Where(entry => !string.IsNullOrWhiteSpace(entry.Key))
                .GroupBy(entry => entry.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Index, StringComparer.OrdinalIgnoreCase);

            Dictionary<string, double> targets = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (RouteNode item in CorridorODZones)
            {
                if (item == null
                    || item.IsInternalTransfer()
                    || item.PathType == FreewayPathType.ExpressLanes
                    || (
                        !item.IsOrigin()
                        && !item.IsDestination()
                    )
                    )
                {
                    continue;
                }

                // The lookup key follows the stored format, but targets are always saved under
                // ZoneKeyOf, which is the key ApplyObservedFlowToZones looks up.
                string key =
                    useZoneKeys
                    ? ZoneKeyOf(item)
                    : item.ZoneId.ToString(CultureInfo.InvariantCulture);

                if (!indexByKey.TryGetValue(key, out int index))
                {
                    continue;
                }

                // An origin adds its row target and a destination adds its column target, each
                // clamped at 0. A zone that is both, with 300 and 250, gets 550. An origin-only
                // zone with -10 gets 0.
                double target = 0d;

                if (item.IsOrigin())
                {
                    target +=
                        System.Math.Max(
                            0d
                            , hotResult.RowTargets[index]
                        );
                }

                if (item.IsDestination())
                {
                    target +=
                        System.Math.Max(
                            0d
                            , hotResult.ColumnTargets[index]
                        );
                }

                targets[ZoneKeyOf(item)] = target;
            }
            // The snapshot is replaced and stamped directly, so the validity check passes and
            // ApplyObservedFlowToZones writes these targets as weights.
            demandByZone = targets;

            startIndex = SelectedCorridor.Id;
            endIndex = VHelperFile.WorkingPeriodStartTime;
            ApplyObservedFlowToZones();

            // After the weights change, the volumes for the selected class are re-applied,
            // followed by both mapping statuses.
            if (SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose)
            {
                ApplyGeneralPurposeVolumes();
            }
            else if (SelectedCorridorDemandClass == CorridorDemandClass.HOT)
            {
                ApplyExpressVolumes();
            }

            UpdateDemandMappingStatus();
            UpdateZoneMappingStatus();
        }

        /// <summary>
        /// Decides whether a saved record still matches the current rules, network and zones.
        /// includeAllZones picks which zones of the record's class make up the current set.
        /// </summary>
        private bool IsStoredResultCurrent(
            CorridorODMEResultRecord record
            , bool includeAllZones
            )
        {
            if (record?.ZoneIds == null)
            {
                return false;
            }

            // A change to the class's OD-pair rules makes any earlier run stale.
            bool rulesChanged =
                !string.Equals(record.ODPairRuleSignature ?? string.Empty, SerializeRules(record.DemandClass), StringComparison.Ordinal);

            if (rulesChanged)
            {
                return false;
            }

            // For arterial corridors the demands are recomputed first, then the network hash and
            // the arterial source text are compared. An InvalidOperationException from this work
            // counts as not current.
            if (this.IsArterialCorridorSelected())
            {
                try
                {
                    ComputeCorridorDemands();

                    if (record.NetworkDefinitionSignature != ComputeNetworkHash()
                        || record.ArterialSourceSignature != corridorSearchText)
                    {
                        return false;
                    }

                    // A GP+HOT result depends on the HOT run, so it is stale when no HOT result
                    // exists, when the HOT result is newer or when it came from another arterial
                    // source. When this runs for a HOT record the branch is skipped, so
                    // FindStoredMatrixResult does not loop back here.
                    if (record.DemandClass == CorridorDemandClass.GeneralPurpose && CanUseHotDemand())
                    {
                        CorridorODMEResultRecord hotResult =
                            FindStoredMatrixResult(CorridorDemandClass.HOT);

                        if (hotResult == null
                            || hotResult.EstimatedAtUtc > record.EstimatedAtUtc
                            || hotResult.ArterialSourceSignature != record.ArterialSourceSignature)
                        {
                            return false;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }

            // Stored keys are used only when there is one non-blank key per zone id; otherwise the
            // ids are compared.
            bool hasZoneKeys =
                record.ZoneKeys != null
                && record.ZoneKeys.Count == record.ZoneIds.Count
                && record.ZoneKeys.All(key => !string.IsNullOrWhiteSpace(key));

            IList<string> storedKeys =
                hasZoneKeys
                    ? record.ZoneKeys
                    : record.ZoneIds;

            HashSet<string> storedSet = new HashSet<string>(storedKeys, StringComparer.OrdinalIgnoreCase);

            HashSet<string> currentSet =
                new HashSet<string>(
                    this.GetZonesForDemandClass(record.DemandClass, includeAllZones).Select(zone => ZoneKeyOf(zone))
                    , StringComparer.OrdinalIgnoreCase
                    );

            // Case-insensitive duplicates in the stored list make it unequal to its set, so the
            // record fails. The fingerprint compare is ordinal, so a label that changes only in
            // case still fails when keys exist.
            return
                storedSet.Count == storedKeys.Count
                && storedSet.SetEquals(currentSet)
                && (
                    !hasZoneKeys
                    || string.Equals(record.ZoneSetFingerprint, CaptureObservedFlowSnapshot(record.ZoneKeys), StringComparison.Ordinal)
                );
        }

        /// <summary>
        /// Uses the zone's label, or "ZONE:" plus its ZoneId when the label is blank, so zone 7
        /// without a label becomes "ZONE:7". A null zone gives "ZONE:0".
        /// </summary>
        private static string ZoneKeyOf(RouteNode zone)
        {
            return
                string.IsNullOrWhiteSpace(zone?.Label())
                    ? "ZONE:" + (zone?.ZoneId ?? 0).ToString(CultureInfo.InvariantCulture)
                    : zone.Label();
        }

        /// <summary>
        /// Drops blank keys, sorts ordinally and joins with the unit separator, so order of input
        /// does not matter. "b", "A" and " " give "A", then "b".
        /// </summary>
        private static string CaptureObservedFlowSnapshot(IEnumerable<string> keys)
        {
            return
                string.Join(
                    "\u001f"
                    , (keys ?? Enumerable.Empty<string>())
                        .Where(key => !string.IsNullOrWhiteSpace(key))
                        .OrderBy(key => key, StringComparer.Ordinal)
                    );
        }

        /// <summary>
        /// Rebuilds the n×n matrix from the record's row-major values after checking every size. On
        /// failure matrix is null and error explains why.
        /// </summary>
        private static bool TryExpandValuesToMatrix(
            CorridorODMEResultRecord record
            , out double[,] matrix
            , out string error
            )
        {
            matrix = null;
            error = string.Empty;

            int zoneCount =
                record?.ZoneIds != null
                    ? record.ZoneIds.Count
                    : 0;

            // A record with no zones is rejected too. For n = 2 it needs exactly 4 values and 2 of
            // each target.
            if (zoneCount == 0
                || record.Values == null
                || record.Values.Count != zoneCount * zoneCount
                || record.RowTargets == null
                || record.RowTargets.Count != zoneCount
                || record.ColumnTargets == null
                || record.ColumnTargets.Count != zoneCount
                )
            {
                error = "Stored ODME matrix dimensions are invalid.";
                return false;
            }

            matrix = new double[zoneCount, zoneCount];

            for (int row = 0; row < zoneCount; row++)
            {
                for (int column = 0; column < zoneCount; column++)
                {
                    // With values [a, b, c, d] and n = 2, row 0 is (a, b) and row 1 is (c, d).
                    matrix[row, column] = record.Values[(row * zoneCount) + column];
                }
            }

            return true;
        }

        /// <summary>
        /// Only HOT is labelled "HOT". Every other class is shown as "GP+HOT".
        /// </summary>
        private static string DemandClassLabel(
            CorridorDemandClass requestedClass
        )
        {
            return
                (requestedClass == CorridorDemandClass.HOT)
                    ? "HOT"
                    : "GP+HOT";
        }
    }
}
