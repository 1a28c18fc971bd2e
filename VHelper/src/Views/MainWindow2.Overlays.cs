/*
 * Drives the main window's map overlays and keeps the object selection, the map and the network
 * host in step. Selection and mode changes flow from NetworkBrowser into NetworkHost through guarded
 * updates. Each update is tied to one of three busy flags (isRoutingUpdatePending,
 * isVehicleInputBusy, isLinkBusy), and the timer handlers and the action table check the same
 * flags. Overlay kinds live in networkSelection. Every toggle or clear is followed by property-change
 * notifications, a command requery and usually a map redraw, so bound buttons and command states
 * re-read the overlay state. After a network refresh, OnNetworkRefreshed re-syncs selection, error
 * state and status text.
 */
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;

    public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        private void UpdateRoutingDecision()
        {
            // Context carries the owner, the selected decision and the route ID into
            // context.Apply, which runs later under the routing guard.
            LinkUpdateContext context = new LinkUpdateContext();
            context.Owner = this;
            // Nothing is pushed while a routing update is already running or when the object mode
            // is not routing decisions.
            bool skip = isRoutingUpdatePending || !(NetworkBrowser.GetMode() == NetworkObjectKind.RoutingDecisions);
            if (skip)
            {
                return;
            }

            context.Decision = NetworkBrowser.GetSelectedRoutingDecision();
            // Only a static routing decision continues; a null decision and any other routing type
            // both return here.
            bool notStatic = context.Decision == null || context.Decision.RoutingType != ZoneType.Static;
            if (notStatic)
            {
                return;
            }

            IList<RouteChoice> routes = NetworkBrowser.GetSelectedRoutes();
            // The route ID is used only when exactly one route is selected and it belongs to this
            // decision, otherwise 0. For example, two selected routes, or one route of decision 7
            // while decision 5 is selected, both give 0.
            context.LinkId = ((routes.Count == 1 && routes[0].RouteDecisionID == context.Decision.ID) ? routes[0].ID : 0);
            // If the host already shows this decision and this route ID, applying again would
            // repeat the same work, so the call stops.
            bool unchanged = context.Decision.ID == NetworkHost.GetRouteStartId() && context.LinkId == NetworkHost.GetRouteEndId();
            if (unchanged)
            {
                return;
            }

            // The flag is passed by reference so RunGuarded works on the field itself; the
            // isRoutingUpdatePending check above skips calls while it is set.
            RunGuarded(ref isRoutingUpdatePending, new Action(context.Apply));
        }

        private void SaveRoutingChanges()
        {
            // NetworkBrowser can be null here, so the reset is done only when it exists.
            bool hasBrowser = NetworkBrowser != null;
            if (hasBrowser)
            {
                NetworkBrowser.ResetRouteSelection();
            }
        }

        private void ApplyVolumeSelection(object sender, SelectionEventArgs e)
        {
            // A null argument carries no selection and is ignored.
            bool empty = e == null;
            if (empty)
            {
                return;
            }

            // A positive ID selects that road in NetworkBrowser and the link in demandVolumeWindow. Zero or a negative ID
            // clears the selection in both instead. demandVolumeWindow is optional and is skipped when null.
            bool hasLink = e.SelectedId() > 0;
            if (hasLink)
            {
                NetworkBrowser.SelectRoadById(e.SelectedId());
                demandVolumeWindow?.SelectLink(e.SelectedId());
            }
            else
            {
                NetworkBrowser.ClearModeSelection();
                demandVolumeWindow?.ClearSelection();
            }
        }

        private void HandleRouteSelection(object sender, PayloadEventArgs2 e)
        {
            // Empty events and node labels are ignored, so clicking a label never changes the
            // selection.
            bool empty = e == null || e.Payload() == null;
            if (empty)
            {
                return;
            }

            bool isLabel = e.Payload() is NodeLabel;
            if (isLabel)
            {
                return;
            }

            // Decisions, route end markers and road references are refreshed through the
            // dispatcher at Background priority, so the refresh runs after the current input and
            // layout work and not inside this handler.
            bool deferred = e.Payload() is RoutingDecision || e.Payload() is VHelper.VISSIMRouteEndMarker || e.Payload() is RoadRef;
            if (deferred)
            {
                RefreshContext context = new RefreshContext();
                context.Owner = this;
                context.Item = e.Payload();
                Dispatcher.BeginInvoke(new Action(context.RefreshAfterChange), DispatcherPriority.Background, Array.Empty<object>());
                return;
            }

            // Any other payload switches the panel to the default tab before selecting it in NetworkBrowser,
            // and then highlights it on the map.
            SelectPanelTab(DataLoadMode.Default);
            NetworkBrowser.SelectItem(e.Payload());
            HighlightSelectedItem(e.Payload());
        }

        private void UpdateConnectorButton()
        {
            if (connectorButton == null)
            {
                return;
            }

            RoadElement road = NetworkBrowser.GetSingleSelectedRoad();
            // The button is enabled only when exactly one road is selected, a network is loaded
            // and that road's ID is a connector in that network.
            connectorButton.IsEnabled = road != null && NetworkHost.GetNetwork2() != null && NetworkHost.GetNetwork2().IsConnector(road.ID);
        }

        private static ShowMode GetDisplayStyle(NetworkObjectKind kind)
        {
            // Reads the display style registered for the object kind in the browser's editor
            // table.
            return NetworkBrowserControl.GetEditor(kind).DisplayMode;
        }

        private void ResetNetworkSelection()
        {
            SetBrowserKindsAside();
            // When no network is loaded, or NetworkBrowser is null, the host gets null instead of a list of
            // objects.
            NetworkHost.SetItems(NetworkHost.GetNetwork2() == null || NetworkBrowser == null ? null : NetworkBrowser.GetNetworkObjects());
        }

        private void OnOverlayButtonClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a calculation is running, and for modes whose editor style
            // is ShowMode.None.
            if (IsCalcBusy())
            {
                return;
            }

            ShowMode mode = GetDisplayStyle(NetworkBrowser.GetMode());
            if (mode == ShowMode.None)
            {
                return;
            }

            ShowNetworkView();
            ImportRequest layer = LayerCatalog.FindLayerByType(NetworkBrowser.GetMode());
            // If a visible layer exists for the current mode, that layer is selected. Otherwise
            // the host switches its editor to the mode's display style.
            if (layer != null && layer.IsVisible)
            {
                NetworkHost.SelectElement(layer);
            }
            else
            {
                NetworkHost.SetEditorMode(mode);
            }
        }

        private void UpdateToolTips()
        {
            string startLabel = null;
            string endLabel = null;
            ToolTipLabelsAside(ref startLabel, ref endLabel);
            // A non-null label is placed between two localized parts with its first letter
            // lowercased, so "Links" becomes "links". A null label uses a separate fixed text.
            primaryToolTipButton.ToolTip = ((startLabel == null) ? LocalizedStrings.GetString(1924509837) : (LocalizedStrings.GetString(1924509871) + char.ToLowerInvariant(startLabel[0]) + startLabel.Substring(1) + LocalizedStrings.GetString(1924509843)));
            secondaryToolTipButton.ToolTip = ((endLabel == null) ? LocalizedStrings.GetString(1924509913) : (LocalizedStrings.GetString(1924509947) + char.ToLowerInvariant(endLabel[0]) + endLabel.Substring(1) + LocalizedStrings.GetString(1924509935)));
        }

        /// <summary>
        /// Builds the table ApplyActionItem and UpdateLinkSelection read. Each entry holds either a
        /// Handler that runs alone, or a ValueGetter/ValueSetter pair whose setter runs only when
        /// the getter returns a value. An entry also holds the Gate that picks the busy flag
        /// guarding the apply step. Entries without an explicit Gate keep the enum's default value.
        /// </summary>
        private static Dictionary<NetworkObjectKind, ActionEntry> BuildActionTable()
        {
            ActionTableBuilder builder = new ActionTableBuilder();
            builder.ObjectSelector = new Func<MainWindow2, object>(DelegateCache.Instance.ReturnArgument);
            Dictionary<NetworkObjectKind, ActionEntry> dictionary = new Dictionary<NetworkObjectKind, ActionEntry>();
            Action<MainWindow2> linkConnectorsReset = null;
            Action<MainWindow2> routingDecisionsReset = null;
            LostActionEntriesAside(ref linkConnectorsReset, ref routingDecisionsReset);
            dictionary[NetworkObjectKind.LinkConnectors] = new ActionEntry
            {
                Gate = ActionGate.None,
                Reset = linkConnectorsReset
            };
            dictionary[NetworkObjectKind.RoutingDecisions] = new ActionEntry
            {
                Gate = ActionGate.routingRun,
                Reset = routingDecisionsReset
            };
            dictionary[NetworkObjectKind.VehicleInputs] = new ActionEntry
            {
                Gate = ActionGate.preloadRun,
                ValueGetter = new Func<MainWindow2, long?>(DelegateCache.Instance.GetVehicleInputId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.ReturnArgument)
            };
            dictionary[NetworkObjectKind.TravelTimeMeasurements] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetTravelTimeId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.IsAnySelected)
            };
            dictionary[NetworkObjectKind.TransitLines] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetRouteId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.SetTransitLineId)
            };
            dictionary[NetworkObjectKind.ConflictAreas] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(DelegateCache.Instance.GetConflictAreaId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.ToIdentifier)
            };
            dictionary[NetworkObjectKind.PriorityRules] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetPriorityRuleId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.SetPriorityRuleId)
            };
            dictionary[NetworkObjectKind.Obstacles] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetZoneId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.SetObstacleId)
            };
            dictionary[NetworkObjectKind.Sections] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetDetectorId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.SetSectionId)
            };
            dictionary[NetworkObjectKind.Nodes] = new ActionEntry
            {
                ValueGetter = new Func<MainWindow2, long?>(builder.GetNodeId),
                ValueSetter = new Action<MainWindow2, long>(DelegateCache.Instance.SetNodeId)
            };
            // Every layer that passes the filter gets an entry keyed by its Origin. The dictionary
            // indexer overwrites, so a layer whose Origin matches a kind set above replaces that
            // entry, and of two layers with the same Origin only the later one is kept.
            foreach (ImportRequest item in LayerCatalog.Layers.Where(new Func<ImportRequest, bool>(DelegateCache.Instance.ReturnArgument)))
            {
                // A new closure per layer captures that layer's Target, so each setter writes to
                // its own target and not to the last one in the loop.
                IntervalSetterClosure setter = new IntervalSetterClosure();
                setter.Target = item.Target;
                dictionary[item.Origin] = new ActionEntry
                {
                    ValueGetter = new Func<MainWindow2, long?>(builder.GetIdOrNull),
                    ValueSetter = new Action<MainWindow2, long>(setter.SetInterval)
                };
            }

            return dictionary;
        }

        private void RunGatedAction(ActionGate gate, Action action)
        {
            // Each gate maps to the busy flag that the matching update path also checks:
            // preloadRun to the vehicle-input flag, loadRun to the link flag, routingRun to the
            // routing flag. Any other gate runs the action directly, with no guard.
            switch (gate)
            {
                case ActionGate.preloadRun:
                    RunGuarded(ref isVehicleInputBusy, action);
                    break;
                case ActionGate.loadRun:
                    RunGuarded(ref isLinkBusy, action);
                    break;
                case ActionGate.routingRun:
                    RunGuarded(ref isRoutingUpdatePending, action);
                    break;
                default:
                    action();
                    break;
            }
        }

        private void ApplyActionItem(object sender, RouteState e)
        {
            ApplyNetworkObjectsClosure closure = new ApplyNetworkObjectsClosure();
            closure.Owner = this;
            // Without a loaded network the request is dropped before any table lookup.
            bool noNetwork = NetworkHost.GetNetwork2() == null;
            if (noNetwork)
            {
                return;
            }

            closure.Request = e.GetRequest();
            // The indexer requires the request's Origin to be a key of actionTable; a missing key throws
            // KeyNotFoundException.
            ActionEntry entry = actionTable[closure.Request.Origin];
            // The request is applied under its gate first, and only then does the entry's handler
            // or setter sync the selection.
            this.RunGatedAction(entry.Gate, new Action(closure.Apply));
            bool hasHandler = entry.Reset != null;
            if (hasHandler)
            {
                entry.Reset(this);
            }
            else if (entry.ValueGetter != null)
            {
                long? id = entry.ValueGetter(this);
                bool hasId = id.HasValue;
                if (hasId)
                {
                    entry.ValueSetter(this, id.Value);
                }
            }

            // A request with no Condition never counts as failed. When the Condition returns
            // false, the Callback runs, the map is redrawn and the request's Hint is shown as
            // status.
            bool failed = closure.Request.Condition != null && !closure.Request.Condition();
            if (failed)
            {
                closure.Request.Callback();
                RefreshNetworkView();
                this.ShowStatusMessage(closure.Request.Hint, 4);
            }
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            this.SelectTarget(new Func<object>(GetActiveWorkingPeriod));
        }

        private void UpdateLinkSelection()
        {
            ContextHolder holder = new ContextHolder();
            holder.Owner = this;
            // TryGetValue writes holder.Accessors even when it returns false. The update runs only
            // when not busy, the mode has an entry gated by loadRun, and a network is loaded.
            bool skip = isLinkBusy || !actionTable.TryGetValue(NetworkBrowser.GetMode(), out holder.Accessors) || holder.Accessors.Gate != ActionGate.loadRun || NetworkHost.GetNetwork2() == null;
            if (!skip)
            {
                RunGuarded(ref isLinkBusy, new Action(holder.ApplyValue));
            }
        }

        private void OnVehicleInputsTick(object sender, EventArgs e)
        {
            IdResetClosure closure = new IdResetClosure();
            closure.Owner = this;
            // An ID of 0 means nothing is selected, so no reset is scheduled.
            closure.Id = NetworkHost.GetSelectedMeasurementId();
            if (!isVehicleInputBusy && closure.Id != 0)
            {
                RunGuarded(ref isVehicleInputBusy, new Action(closure.ResetById));
            }
        }

        private void UpdateVehicleInputs()
        {
            // Only the vehicle-input mode pushes its selection to the model, and not while a
            // previous push is still running.
            bool skip = isVehicleInputBusy || NetworkBrowser.GetMode() != NetworkObjectKind.VehicleInputs;
            if (!skip)
            {
                RunGuarded(ref isVehicleInputBusy, new Action(ApplySelectionToModel));
            }
        }

        private void OnNetworkRefreshed(object sender, NotificationArgs e)
        {
            // The selection is re-synced and the traffic side asked to refresh before the routing
            // changes are saved under the routing guard.
            NetworkBrowser.RefreshSelection();
            TrafficHost.RequestRefresh();
            RunGuarded(ref isRoutingUpdatePending, new Action(SaveNetworkAndRefresh));
            UpdateFilterState(false);
            // On a silent refresh the volume-bandwidth overlay is removed and its bindings
            // notified, because the drawn volumes no longer match the network. A status message
            // follows.
            if (e.IsSilent())
            {
                bool isVolumeBandwidthOverlayVisible = IsVolumeBandwidthOverlayVisible;
                if (isVolumeBandwidthOverlayVisible)
                {
                    networkSelection.TryClearKind(CalcResult.VolumeBandwidth);
                    ClearVolumeDrawings();
                }

                this.ShowStatusMessage(LocalizedStrings.GetString(1924509751), 4);
            }

            RefreshNetworkView();
            // The summary is rebuilt only when the payload includes structure changes, and the
            // grid only when it includes sections.
            if (e.GetPayload().ContainsObject(NetworkFeature.Structure))
            {
                RefreshNetworkSummary();
            }

            if (e.GetPayload().ContainsVehicleType(ConflictMarkerRules.Sections))
            {
                evaluationView?.RefreshDcmGrid();
            }

            VHelper.VISSIMNetwork network = NetworkHost.GetNetwork2();
            // A missing network counts as zero errors.
            int errorCount = 0;
            ErrorCountAside(network, ref errorCount);
            // Comparing with the previous count also refreshes the issue panel when errors drop to
            // zero. For example, 3 then 0 refreshes once, and the next call with 0 and 0 skips it.
            if (errorCount > 0 || lastErrorCount > 0)
            {
                RefreshIssuePanel();
            }

            lastErrorCount = errorCount;
            if (!isRefreshDeferred)
            {
                ScheduleRefresh();
            }

            // Makes WPF re-run CanExecute so the overlay and clear commands reflect the new state.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool IsVolumeBandwidthOverlayVisible => networkSelection.HasKind(CalcResult.VolumeBandwidth);

        public bool IsLaneChangeOverlayVisible => networkSelection.HasKind(CalcResult.LaneChange);

        public bool IsCountStationsOverlayVisible => networkSelection.HasKind(CalcResult.CountStations);

        internal void SetCountStationsOverlay(bool show)
        {
            VHelper.VISSIMNetwork network = NetworkHost?.GetNetwork2();
            List<VHelper.CountStation> countStations = VHelperFile?.CountStations;
            // Asking to show with no network or no count stations leaves the overlay as it is. The
            // change is still raised so bindings re-read the unchanged visibility, and a status
            // message explains why.
            if (show && (network == null || countStations == null || countStations.Count == 0))
            {
                RaisePropertyChanged(LocalizedStrings.GetString(1924509779));
                this.ShowStatusMessage(LocalizedStrings.GetString(1924510143), 4);
                return;
            }

            if (show)
            {
                NetworkBinding2 binding = new NetworkBinding2();
                binding.SetNetwork(network);
                binding.SetCountStations(countStations);
                // The binding gets the working-period start time as a delegate, so the value is
                // read when the binding calls it and not at this point.
                binding.SetCountProvider(new Func<int>(GetWorkingPeriodStartTime));
                networkSelection.SelectSegments(binding);
            }
            else
            {
                networkSelection.TryClearKind(CalcResult.CountStations);
            }

            RaisePropertyChanged(LocalizedStrings.GetString(1924509779));
            CommandManager.InvalidateRequerySuggested();
            // The map is redrawn only when a network exists; hiding with no network still notifies
            // bindings.
            if (network != null)
            {
                RefreshNetworkView();
            }
        }

        private void OnCountStationsToggled(object sender, RoutedEventArgs e)
        {
            SetCountStationsOverlay(!IsCountStationsOverlayVisible);
        }

        public bool IsQueueZonesOverlayVisible => networkSelection.HasKind(CalcResult.QueueZones);

        public string VolumeBandwidthStatusText
        {
            get
            {
                // When the overlay is hidden a fixed localized text is shown; otherwise the saved
                // volume-bandwidth mode name.
                if (!IsVolumeBandwidthOverlayVisible)
                {
                    return LocalizedStrings.GetString(1924554083);
                }

                return VHelper.Properties.Settings.Default.VolumeBandwidthMode.ToString();
            }
        }

        public string VolumeBandwidthToolTip
        {
            get
            {
                VHelper.VISSIMNetwork vISSIMNetwork = NetworkHost?.GetNetwork2();
                // A missing network or invalid demand volume gives a fixed text. Otherwise the
                // tooltip formats the demand start and end times and whether the volume was
                // calculated by segment.
                if (vISSIMNetwork == null || !vISSIMNetwork.HasValidDemandVolume)
                {
                    return LocalizedStrings.GetString(1924510162);
                }

                string basis = (vISSIMNetwork.DemandVolumeCalculatedBySegment ? LocalizedStrings.GetString(1924510339) : LocalizedStrings.GetString(1924510353));
                return string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924510462), LocalizedStrings.GetString(1924510260), vISSIMNetwork.DemandVolumeStartTime.Value, vISSIMNetwork.DemandVolumeEndTime.Value, basis);
            }
        }

        internal void ApplyOverlayConfig(NetworkSource source)
        {
            networkSelection.SelectConnectors(source);
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
        }

        internal void ShowOdmeDifference()
        {
            // SetOverlayState removes the given kind from networkSelection, so this clears the ODME difference
            // overlay and redraws.
            this.SetOverlayState(CalcResult.OdmeDifference, true);
        }

        internal void ApplyOverlayItem(NetworkSelection selection)
        {
            // A null selection removes the selection overlay instead of setting one.
            if (selection == null)
            {
                this.SetOverlayState(CalcResult.Selection, true);
                return;
            }

            networkSelection.SelectDetectors(selection);
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
        }

        internal void AddDroppedFiles(IEnumerable<long> ids)
        {
            VHelper.VISSIMNetwork network = this.NetworkHost?.GetNetwork2();
            // Each overlay setter below does nothing without a loaded network; otherwise it passes
            // the network to networkSelection, requeries commands and redraws.
            if (network == null)
            {
                return;
            }

            networkSelection.SelectRoutes(network, ids);
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
        }

        internal void SetCorridorPathOverlay(bool refresh)
        {
            this.SetOverlayState(CalcResult.CorridorPath, refresh);
        }

        internal void ApplyOverlayLinkPairs(IEnumerable<long> fromIds, IEnumerable<long> toIds)
        {
            VHelper.VISSIMNetwork network = this.NetworkHost?.GetNetwork2();
            if (network == null)
            {
                return;
            }

            networkSelection.SelectLanes(network, fromIds, toIds);
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
        }

        internal bool TrySetRouteReplacement(bool refresh)
        {
            // Returns false when there was no route-replacement overlay to remove.
            return this.SetOverlayState(CalcResult.RouteReplacement, refresh);
        }

        internal bool TrySetShortestPath(bool refresh)
        {
            return this.SetOverlayState(CalcResult.ShortestPath, refresh);
        }

        private void ApplyOverlayLinkSet(IEnumerable<long> ids, bool refresh)
        {
            VHelper.VISSIMNetwork network = this.NetworkHost?.GetNetwork2();
            if (network == null)
            {
                return;
            }

            networkSelection.SelectZones(network, ids);
            CommandManager.InvalidateRequerySuggested();
            // Callers batching several changes can pass false and redraw once later.
            if (refresh)
            {
                RefreshNetworkView();
            }
        }

        private void ShowConnectorDetails(long linkId)
        {
            VHelper.VISSIMNetwork network = this.NetworkHost?.GetNetwork2();
            if (network == null)
            {
                return;
            }

            networkSelection.SelectLink(network, linkId);
            // Notifies the lane-change binding, the same one SetOverlayState raises for
            // CalcResult.LaneChange.
            RaisePropertyChanged(LocalizedStrings.GetString(1924510638));
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
        }

        private void ToggleVolumeBandwidth(bool show)
        {
            VHelper.VISSIMNetwork network = this.NetworkHost?.GetNetwork2();
            if (network == null)
            {
                return;
            }

            if (show)
            {
                // A running calculation or a network without valid demand volume blocks showing.
                // The reason goes to the status bar and nothing else changes.
                string busyMessage = GetVolumeBusyMessage(network, _IsCalcVolumeBusy);
                if (busyMessage != null)
                {
                    ClearVolumeDrawings();
                    this.ShowStatusMessage(busyMessage, 4);
                    return;
                }
            }

            // Showing needs fixed link display and connector label modes. The settings are
            // overwritten and saved only when at least one differed, and these flags later add a
            // note to the status message.
            bool displayModeChanged = show && VHelper.Properties.Settings.Default.LinkDisplayMode != LocalizedStrings.GetString(1924535748);
            bool labelModeChanged = show && VHelper.Properties.Settings.Default.LinkConnectorLabelMode != LocalizedStrings.GetString(1924535688);
            if (displayModeChanged || labelModeChanged)
            {
                VHelper.Properties.Settings.Default.LinkDisplayMode = LocalizedStrings.GetString(1924535748);
                VHelper.Properties.Settings.Default.LinkConnectorLabelMode = LocalizedStrings.GetString(1924535688);
                VHelper.Properties.Settings.Default.Save();
            }

            if (show)
            {
                networkSelection.SelectNodes(network);
            }
            else
            {
                networkSelection.TryClearKind(CalcResult.VolumeBandwidth);
            }

            // Runs for both show and hide, so bindings always re-read the overlay state before the
            // redraw.
            ClearVolumeDrawings();
            RefreshNetworkView();
            // When the demand period differs from the working period the user is told which period
            // the volumes cover. A saved display-mode change adds a note to that message;
            // otherwise it gets its own message.
            if (show && (network.DemandVolumeStartTime != VHelperFile?.WorkingPeriodStartTime || network.DemandVolumeEndTime != VHelperFile?.InputEndTime))
            {
                string message = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924510601), network.DemandVolumeStartTime.Value, network.DemandVolumeEndTime.Value);
                if (displayModeChanged || labelModeChanged)
                {
                    message += LocalizedStrings.GetString(1924510669);
                }

                this.ShowStatusMessage(message, 4);
            }
            else if (displayModeChanged || labelModeChanged)
            {
                this.ShowStatusMessage(LocalizedStrings.GetString(1924510488), 4);
            }
        }

        internal static string GetVolumeBusyMessage(VHelper.VISSIMNetwork network, bool isBusy)
        {
            // A busy calculation takes priority over a missing or invalid demand volume; null
            // means showing may proceed.
            if (isBusy)
            {
                return LocalizedStrings.GetString(1924510543);
            }

            if (network == null || !network.HasValidDemandVolume)
            {
                return LocalizedStrings.GetString(1924510876);
            }

            return null;
        }

        /// <summary>
        /// Despite its name it draws nothing. It raises three property changes and a requery so
        /// volume-related bindings and commands refresh.
        /// </summary>
        private void ClearVolumeDrawings()
        {
            RaisePropertyChanged(LocalizedStrings.GetString(1924630463));
            RaisePropertyChanged(LocalizedStrings.GetString(1924630405));
            RaisePropertyChanged(LocalizedStrings.GetString(1924506635));
            CommandManager.InvalidateRequerySuggested();
        }

        private static bool UseQueueCounterResults()
        {
            // Queue zones need at least one of the two result sources enabled in the settings.
            return VHelper.Properties.Settings.Default.UseQueueCounterResultsForQueueZones || VHelper.Properties.Settings.Default.UseNodeEvaluationResultsForQueueZones;
        }

        private void ToggleQueueZones(bool show)
        {
            VHelper.VISSIMNetwork vISSIMNetwork = NetworkHost?.GetNetwork2();
            if (vISSIMNetwork == null)
            {
                return;
            }

            // Without a result source the zones are not drawn. Bindings are still notified and a
            // status message explains why.
            if (show && !UseQueueCounterResults())
            {
                ClearQueueZones();
                this.ShowStatusMessage(LocalizedStrings.GetString(1924510929), 4);
                return;
            }

            if (show)
            {
                networkSelection.SelectSignals(vISSIMNetwork);
            }
            else
            {
                networkSelection.TryClearKind(CalcResult.QueueZones);
            }

            ClearQueueZones();
            RefreshNetworkView();
        }

        private void ClearQueueZones()
        {
            RaisePropertyChanged(LocalizedStrings.GetString(1924510722));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Removes the given overlay kind. If networkSelection reports nothing was removed it returns false and
        /// sends no notifications. Otherwise it raises the notification for that kind's bindings,
        /// requeries commands and redraws when asked and a network exists.
        /// </summary>
        private bool SetOverlayState(CalcResult kind, bool refresh)
        {
            if (!networkSelection.TryClearKind(kind))
            {
                return false;
            }

            if (kind == CalcResult.VolumeBandwidth)
            {
                ClearVolumeDrawings();
            }

            if (kind == CalcResult.QueueZones)
            {
                ClearQueueZones();
            }

            if (kind == CalcResult.LaneChange)
            {
                RaisePropertyChanged(LocalizedStrings.GetString(1924510638));
            }

            if (kind == CalcResult.CountStations)
            {
                RaisePropertyChanged(LocalizedStrings.GetString(1924509779));
            }

            CommandManager.InvalidateRequerySuggested();
            if (refresh && NetworkHost?.GetNetwork2() != null)
            {
                RefreshNetworkView();
            }

            return true;
        }

        private void OnClearAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The ODME state must be read before ClearAll, because afterwards HasKind would report
            // it gone and the count differences in corridorAnalysisWindow would not be cleared.
            bool isOdmeDifferenceVisible = networkSelection.HasKind(CalcResult.OdmeDifference);
            // When ClearAll reports nothing was cleared, no notifications, redraw or message
            // follow.
            if (!networkSelection.ClearAll())
            {
                return;
            }

            if (isOdmeDifferenceVisible)
            {
                corridorAnalysisWindow?.ClearCountDifferences();
            }

            ClearVolumeDrawings();
            ClearQueueZones();
            RaisePropertyChanged(LocalizedStrings.GetString(1924510638));
            RaisePropertyChanged(LocalizedStrings.GetString(1924509779));
            CommandManager.InvalidateRequerySuggested();
            RefreshNetworkView();
            this.ShowStatusMessage(LocalizedStrings.GetString(1924510829), 4);
        }

        private void OnOverlayCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CalcResult? kind = MapCommandToOverlay(e.Command);
            if (kind.HasValue)
            {
                // Count differences are cleared before the ODME difference overlay is removed.
                if (kind.Value == CalcResult.OdmeDifference)
                {
                    corridorAnalysisWindow?.ClearCountDifferences();
                }

                this.SetOverlayState(kind.Value, true);
            }
        }

        private void OnCanClearAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing all is offered only with a loaded network and at least one overlay present.
            e.CanExecute = NetworkHost?.GetNetwork2() != null && networkSelection.HasSelection();
        }

        private void OnCanExecuteOverlayCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CalcResult? kind = MapCommandToOverlay(e.Command);
            // A clear command is enabled only if it maps to a kind that is currently shown.
            e.CanExecute = NetworkHost?.GetNetwork2() != null && kind.HasValue && networkSelection.HasKind(kind.Value);
        }

        /// <summary>
        /// Compares command instances by reference. Any other command gives null, which disables it
        /// and makes it do nothing when executed.
        /// </summary>
        private static CalcResult? MapCommandToOverlay(ICommand command)
        {
            if (command == VHelper.VHelperCommands.ClearShortestPathDrawingCommand)
            {
                return CalcResult.ShortestPath;
            }

            if (command == VHelper.VHelperCommands.ClearLaneChangeDrawingCommand)
            {
                return CalcResult.LaneChange;
            }

            if (command == VHelper.VHelperCommands.ClearVolumeBandwidthDrawingCommand)
            {
                return CalcResult.VolumeBandwidth;
            }

            if (command == VHelper.VHelperCommands.ClearQueueZonesDrawingCommand)
            {
                return CalcResult.QueueZones;
            }

            if (command == VHelper.VHelperCommands.ClearODMEDifferenceDrawingCommand)
            {
                return CalcResult.OdmeDifference;
            }

            if (command == VHelper.VHelperCommands.ClearCorridorPathDrawingCommand)
            {
                return CalcResult.CorridorPath;
            }

            if (command == VHelper.VHelperCommands.ClearRouteReplacementDrawingCommand)
            {
                return CalcResult.RouteReplacement;
            }

            return null;
        }

        private void AddSectionVisual()
        {
            // The visual is added only when measurementRoutes belongs to the network currently loaded.
            if (measurementRoutes == null || measurementRoutes.GetNetwork() != NetworkHost.GetNetwork2())
            {
                return;
            }

            DrawingVisual drawingVisual = ZoneVisualFactory.CreateZoneVisual(measurementRoutes, VHelper.Properties.Settings.Default.SectionColor);
            // The factory may return null, in which case nothing is added.
            if (drawingVisual != null)
            {
                NetworkHost.hitTester.GetContentVisual().Children.Add(drawingVisual);
            }
        }

        private void OnToggleVolumeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleVolumeBandwidth(!IsVolumeBandwidthOverlayVisible);
        }

        public bool ClearHighlightedPaths()
        {
            // Clears the highlighted-path dictionary first, then removes the shortest-path overlay
            // without redrawing. The result tells whether that overlay was present.
            NetworkHost.GetNetwork2().ClearALLHighlightedPathDict();
            return TrySetShortestPath(false);
        }

        private void OnVolumeModeClick(object sender, RoutedEventArgs e)
        {
            // Before toggling, an empty vehicle-type list is set to a default localized value.
            if (string.IsNullOrEmpty(VHelperFile.VolumeVehicleTypes))
            {
                VHelperFile.VolumeVehicleTypes = LocalizedStrings.GetString(1924627199);
            }

            ToggleVolumeBandwidth(!IsVolumeBandwidthOverlayVisible);
        }

        private void OnQueueZonesClick(object sender, RoutedEventArgs e)
        {
            ToggleQueueZones(!IsQueueZonesOverlayVisible);
        }

        private void OnVolumeModeChanged(object sender, RoutedEventArgs e)
        {
            // A checked volumeDisplayCheck selects bandwidth-only; unchecked or null (GetValueOrDefault gives
            // false) selects volume and bandwidth.
            VHelper.Properties.Settings.Default.VolumeBandwidthMode = ((volumeDisplayCheck.IsChecked.GetValueOrDefault() ? VHelper.VolumeBandwidthMode.BandwidthOnly : VHelper.VolumeBandwidthMode.VolumeBandwidth));
            ClearVolumeDrawings();
            if (IsVolumeBandwidthOverlayVisible)
            {
                RefreshNetworkView();
            }
        }

        private void OnVolumeDragStarted(object sender, DragStartedEventArgs e)
        {
            // isVolumeThumbDragging is true while the slider thumb is dragged, so OnVolumeSliderChanged skips
            // redraws during the drag and one redraw happens on completion.
            isVolumeThumbDragging = true;
        }

        private void OnVolumeDragCompleted(object sender, DragCompletedEventArgs e)
        {
            isVolumeThumbDragging = false;
            if (IsVolumeBandwidthOverlayVisible)
            {
                RefreshNetworkView();
            }
        }

        private void OnVolumeSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsVolumeBandwidthOverlayVisible && !isVolumeThumbDragging)
            {
                RefreshNetworkView();
            }
        }

        private void OnShowConnectorClick(object sender, RoutedEventArgs e)
        {
            // Clicks closer together than the throttle interval are ignored.
            if (ShutdownHelper.IsThrottled(0.1))
            {
                return;
            }

            if (!MessageDialogs.EnsureNetworkLoaded(this, NetworkHost.GetNetwork2()))
            {
                return;
            }

            RoadElement road = NetworkBrowser.GetSingleSelectedRoad();
            // With no single selected road the ID is 0, which fails the check below and shows the
            // info message.
            long linkId = ((road == null) ? 0 : road.ID);
            if (linkId <= 0 || !NetworkHost.GetNetwork2().IsConnector(linkId))
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924510797));
            }
            else
            {
                // The connector ID is stored in AppState before its details overlay is shown.
                AppState.SetTick(linkId);
                this.ShowConnectorDetails(linkId);
            }
        }

        public void SaveNetworkAndRefresh()
        {
            if (NetworkHost.GetNetwork2() != null)
            {
                NetworkBrowser.ShowRoutingDecisions();
                SaveRoutingChanges();
            }
        }

        private void ApplyCategoryChange(NetworkObjectKind kind)
        {
            (NetworkBrowserControl.GetEditor(kind).Mode == ScopeKind.Traffic ? SignalBrowser : NetworkBrowser).SwitchMode(kind);
            if (kind == NetworkObjectKind.DataCollectionPoints)
            {
                evaluationView.RefreshDcmGrid();
            }

            TrafficHost?.RequestRefresh();
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // The three guarded updates run first, so the host matches the selection before the
            // button and highlight states are worked out.
            UpdateRoutingDecision();
            UpdateVehicleInputs();
            UpdateLinkSelection();
            // In link mode with nothing selected, AppState's tick and count are reset to zero.
            if (NetworkBrowser.GetMode() == NetworkObjectKind.LinkConnectors && NetworkBrowser.GetSelectedIdCount() == 0)
            {
                AppState.SetTick(0L);
                AppState.SetCount(0);
            }

            OnScheduleUpdate(sender, e);
            UpdateConnectorButton();
            SaveRoutingChanges();
            // The highlight steps need the hit tester, so without it the handler stops here.
            if (NetworkHost?.hitTester == null)
            {
                return;
            }

            // A selected conflict area is highlighted. With no selected IDs any highlight is
            // removed; otherwise the current highlight is left as it is.
            if (NetworkBrowser.GetSelectedConflictArea() != null)
            {
                HighlightSelectedItem(NetworkBrowser.GetSelectedConflictArea());
            }
            else if (NetworkBrowser.GetSelectedIdCount() == 0)
            {
                NetworkHost.hitTester.ClearSelection();
            }
        }

        private void OnRoutingTick(object sender, EventArgs e)
        {
            // Skips the tick while a routing update is running. The route display is refreshed
            // only in routing-decision mode.
            if (!isRoutingUpdatePending)
            {
                UpdateRoutingDecision();
                if (NetworkBrowser.GetMode() == NetworkObjectKind.RoutingDecisions)
                {
                    UpdateRouteDisplay();
                }
            }
        }

        private void OnOverlayRefresh(object sender, EventArgs e)
        {
            RefreshNetworkView();
        }

        private void OnRecalcClick(object sender, RoutedEventArgs e)
        {
            Recalculate();
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            // Commits changes before NetworkBrowser applies its targets, and the host options are reset
            // last.
            this.CommitChanges(true);
            NetworkBrowser.ApplyTargets();
            NetworkHost.ResetOptions();
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // Settings are saved before the redraw so the view uses the stored values.
            VHelper.Properties.Settings.Default.Save();
            RefreshNetworkView();
        }

        private void OnApplySettings(object sender, EventArgs e)
        {
            VHelper.Properties.Settings.Default.Save();
            NetworkHost.ResetOptions();
            // Render styles are reset after the host options, so the redraw picks up the new
            // settings.
            RenderStyles.Reset();
            RefreshNetworkView();
        }

        private void OnStatusMessage(object sender, string message)
        {
            // Status messages from other parts use 6 where this window's own messages use 4.
            this.ShowStatusMessage(message, 6);
        }
    }
}
