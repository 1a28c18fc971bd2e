/*
 * A partial WPF user control that browses the loaded network's objects by kind, keeps track of
 * which link connectors and routes are picked, and lets other code select, query and reload those
 * objects. LoadNetwork is the entry point: it stores the network and helper file, clears every
 * cached view, filter and grid source, then rebuilds the tab items and columns. The selection
 * methods switch the active tab through OnSelectionChanged, change grid selection while
 * isRefreshing is raised, defer ScrollIntoView to the dispatcher, and then raise the selection
 * events. Most reload methods rebuild the tab items every time but refresh the grid only when
 * their kind is the current tab; while IsBusy is true they set isEditing instead of refreshing.
 * The state shared across these paths is selectedIds for connectors, linkItems for routes, and
 * currentKind, which decides which grid selection counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class DataBrowserControl : UserControl
    {
        /// <summary>
        /// The events below use explicit accessors, so subscribers are stored in the private
        /// delegate fields declared after them; ContentChanged, for example, adds to and removes
        /// from refreshHandler.
        /// </summary>
        public event EventHandler ContentChanged
        {
            add { refreshHandler += value; }
            remove { refreshHandler -= value; }
        }

        public event EventHandler SelectionRefreshed
        {
            add { closeHandler += value; }
            remove { closeHandler -= value; }
        }

        public event EventHandler ValidationFailed
        {
            add { selectHandler += value; }
            remove { selectHandler -= value; }
        }

        public event EventHandler ItemsReloaded
        {
            add { editHandler += value; }
            remove { editHandler -= value; }
        }

        public event EventHandler DataLoaded
        {
            add { applyHandler += value; }
            remove { applyHandler -= value; }
        }

        /// <summary>
        /// The two routed events keep their subscribers in saveHandler and cancelHandler, typed as
        /// RoutedEventHandler rather than EventHandler.
        /// </summary>
        public event RoutedEventHandler ItemActivated
        {
            add { saveHandler += value; }
            remove { saveHandler -= value; }
        }

        public event RoutedEventHandler ItemDeactivated
        {
            add { cancelHandler += value; }
            remove { cancelHandler -= value; }
        }

        private EventHandler refreshHandler;
        private EventHandler closeHandler;
        private EventHandler selectHandler;
        private EventHandler editHandler;
        private EventHandler applyHandler;
        private RoutedEventHandler saveHandler;
        private RoutedEventHandler cancelHandler;
        /// <summary>
        /// This flag backs IsBusy and SetBusy. While it is true, the refresh and reload methods
        /// record a pending refresh in isEditing instead of touching the grids.
        /// </summary>
        private bool isLoaded;

        public bool IsBusy() {return isLoaded;}
        private void SetBusy(bool busy){isLoaded = busy;}
        /// <summary>
        /// Assigning the value the filter already holds does nothing. A new value rebuilds the
        /// items, columns, current data and buttons, but only once ItemList exists; before that,
        /// only the stored mode changes.
        /// </summary>
        public ExportScope CurrentFilter
        {
            get{return networkObjectMode;}
            set
            {
                if ((networkObjectMode == value))
                {
                    return;
                }

                networkObjectMode = value;
                if ((ItemList != null))
                {
                    BuildItems();
                    ResetColumns();
                    RefreshSelectedDataKind();
                    UpdateButtonVisibility();
                }
            }
        }
        
        /// <summary>
        /// This value is backed by the IndexProperty dependency property, so it can be bound and
        /// styled like any other WPF property.
        /// </summary>
        public int WorkingPeriodStartTime
        {
            get
            {
                return ((int)(this.GetValue(IndexProperty)));
            }
            set
            {
                this.SetValue(IndexProperty, value);
            }
        }
        /// <summary>
        /// This value is backed by LengthProperty and has a private setter; outside code changes it
        /// only through IncrementDataVersion.
        /// </summary>
        public int CountDataVersion
        {
            get
            {
                return ((int)(this.GetValue(LengthProperty)));
            }
            private set
            {
                this.SetValue(LengthProperty, value);
            }
        }

        public NetworkObjectKind GetCurrentTarget(){return currentKind;}

        /// <summary>
        /// BuildItems runs first so the lookup sees the current tab list. If no tab has the
        /// requested kind, FirstOrDefault passes null to OnSelectionChanged.
        /// </summary>
        public void SetCurrentTarget(NetworkObjectKind kind)
        {
            BuildItems();
            this.OnSelectionChanged(displayItems.FirstOrDefault(x => (x.Type == kind)));
        }

        /// <summary>
        /// Returns without doing anything before BuildItems has created displayItems; otherwise
        /// each item gets its dxd call.
        /// </summary>
        public void ResetItems()
        {
            if ((displayItems == null))
            {
                return;
            }

            foreach (DisplayItem i in displayItems)
            {
                i.dxd();
            }
        }

        /// <summary>
        /// Returns "0" while no routing kind has been chosen; otherwise returns the enum name of
        /// decisionKind.
        /// </summary>
        public string GetRoutingTypeText()
        {
            return ((decisionKind == null) ? "0" : decisionKind.ToString());
        }

        /// <summary>
        /// Both text getters trim surrounding white space, so an input of only spaces comes back as
        /// an empty string.
        /// </summary>
        public string GetFilterText()
        {
            return ((TextBox)DistanceMinBox).Text.Trim();
        }

        public string GetSearchText()
        {
            return ((TextBox)DistanceMaxBox).Text.Trim();
        }

        /// <summary>
        /// The three getters below return null when their grid has nothing selected or the selected
        /// row is of a different type.
        /// </summary>
        public VHelper.VISSIMSignalController GetSelectedController()
        {
            return (nodeGrid.SelectedItem as VHelper.VISSIMSignalController);
        }

        public DecisionItem GetSelectedEntry()
        {
            return (signalGrid.SelectedItem as DecisionItem);
        }

        private RouteGroup GetSelectedLayer()
        {
            return (compositionsGrid.SelectedItem as RouteGroup);
        }
        internal RbcControllerView GetStatusOverlay(){ return objectFilter;}
        /// <summary>
        /// Replaces the overlay with the hint text. For example, "timeout" yields "Error loading
        /// network: timeout.", while a null or blank message yields the generic "Error loading
        /// network.".
        /// </summary>
        internal void ShowMessage(string message)
        {
            objectFilter.ClearSelection();
            objectFilter.Visibility = Visibility.Collapsed;
            signalHintText.Text = (string.IsNullOrWhiteSpace(message) ? "Error loading network." : ("Error loading network: " + message + "."));
            signalHintText.Visibility = Visibility.Visible;
        }

        public int GetSelectedCount(){return selectedIds.Count;}

        /// <summary>
        /// Returns a copy, so callers can change the list without altering selectedIds.
        /// </summary>
        public IList<long> GetSelectedLinkIds(){return selectedIds.ToList();}

        /// <summary>
        /// A connector is returned only when a network is loaded and exactly one id is selected;
        /// zero or several selected ids give null.
        /// </summary>
        public LinkModel GetSingleLinkConnector()
        {
            if (((network == null) || (selectedIds.Count != 1)))
            {
                return null;
            }
            LinkModel connector;
            return (network.LinkConnectorsDict.TryGetValue(selectedIds[0], out connector) ? connector : null);
        }

        /// <summary>
        /// Returns a copy of linkItems, the routes picked for display, which is separate from the
        /// grid's own selection.
        /// </summary>
        public IList<Route> GetSelectedRoutes(){return linkItems.ToList();}

        public IList<RouteSegment2> GetSelectedObjects(){return DataGrid.SelectedItems.OfType<RouteSegment2>().ToList();}

        /// <summary>
        /// Works only on the Sections tab and only when exactly one section row is selected; every
        /// other case gives null.
        /// </summary>
        public NetworkShape GetSingleSection()
        {
            if ((currentKind != NetworkObjectKind.Sections))
            {
                return null;
            }

            IList<NetworkShape> lane_change_proxies = DataGrid.SelectedItems.OfType<NetworkShape>().ToList();
            return ((lane_change_proxies.Count == 1) ? lane_change_proxies[0] : null);
        }

        public bool IsOptionOneChecked() {return optionOneCheck.IsChecked == true;}

        public bool IsOptionTwoChecked() {return signalEnabledCheck.IsChecked == true;}

        /// <summary>
        /// These tab-specific getters return a new empty list when another tab is active, so
        /// callers never receive null.
        /// </summary>
        public IList<BusLine> GetSelectedTransitLines()
        {
            return ((currentKind == NetworkObjectKind.TransitLines) ? DataGrid.SelectedItems.OfType<BusLine>().ToList() : new List<BusLine>());
        }

        public IList<DcpRecord> GetSelectedDataPoints()
        {
            return ((currentKind == NetworkObjectKind.DataCollectionPoints) ? DataGrid.SelectedItems.OfType<DcpRecord>().ToList() : new List<DcpRecord>());
        }

        public bool IsOptionThreeChecked() {return optionThreeCheck.IsChecked == true;}

        public IList<PathRecord> GetSelectedDtaPaths()
        {
            return ((currentKind == NetworkObjectKind.DTAPaths) ? DataGrid.SelectedItems.OfType<PathRecord>().ToList() : new List<PathRecord>());
        }

        /// <summary>
        /// Flattens the Routes dictionary values of every decision that GetDecisions supplies,
        /// giving an empty list when no network is loaded.
        /// </summary>
        public IList<Route> GetAllRoutes()
        {
            return ((network == null) ? new List<Route>() : GetDecisions().SelectMany(x => x.Routes.Values).ToList());
        }

        public ConflictArea GetSelectedConflictArea()
        {
            return ((currentKind == NetworkObjectKind.ConflictAreas) ? (DataGrid.SelectedItem as ConflictArea) : null);
        }

        /// <summary>
        /// Routes are filtered only when the filter box text matches lastSearch exactly, meaning
        /// the typed text is the filter that was last applied. Blank text, the "&lt;...&gt;"
        /// placeholder or an unapplied edit give an empty list; for example, with "12" typed but
        /// lastSearch "1", nothing is returned.
        /// </summary>
        public IList<Route> GetFilteredRoutes()
        {
            string selected_parameter_name = GetFilterText();
            bool is_user_defined = string.IsNullOrWhiteSpace(selected_parameter_name) || selected_parameter_name.Contains("<...>") || !string.Equals(selected_parameter_name, lastSearch, StringComparison.Ordinal);
            return is_user_defined ? new List<Route>() : GetAllRoutes().Where(x => MatchesSearchText(x, selected_parameter_name)).ToList();
        }

        public int CountRoutes(){return GetAllRoutes().Count;}

        /// <summary>
        /// Returns false without changing anything when no network is loaded or the id is not a
        /// known connector.
        /// </summary>
        public bool SelectConnector(long connectorId)
        {
            LinkModel connector;
            if (((network == null) || !network.LinkConnectorsDict.TryGetValue(connectorId, out connector)))
            {
                return false;
            }
            // The stored selection is replaced by this single id before the tab check, so the id
            // stays recorded even when the grid is not showing connectors.
            selectedIds.Clear();
            selectedIds.Add(connectorId);
            if ((currentKind != NetworkObjectKind.LinkConnectors))
            {
                // On the ConflictAreas tab the grid selection is cleared so it no longer conflicts
                // with the new connector choice; other tabs keep their rows.
                if ((currentKind == NetworkObjectKind.ConflictAreas))
                {
                    ClearGridSelection();
                }
                RaiseSelectionChanged();
                return true;
            }

            // isRefreshing is raised while the grid selection is set in code and is reset in
            // finally, even if the grid throws.
            isRefreshing = true;
            try
            {
                // If the current search has filtered the connector out of the view, the search is
                // cleared and reapplied so the row exists before it is selected.
                if (((mainItemsView != null) && (mainItemsView.View != null) && !mainItemsView.View.Contains(connector)))
                {
                    SearchBox.Clear();
                    ApplyDataFilter();
                }
                DataGrid.SelectedItems.Clear();
                DataGrid.SelectedItem = connector;
            }
            finally
            {
                isRefreshing = false;
            }
            // Scrolling is queued at Loaded priority so it runs after layout has generated the row
            // for the new selection.
            this.Dispatcher.BeginInvoke(new Action(() => DataGrid.ScrollIntoView(connector)), System.Windows.Threading.DispatcherPriority.Loaded);
            RaiseSelectionChanged();
            return true;
        }

        /// <summary>
        /// Duplicate ids are removed and unknown ids are dropped. The call fails when none remain
        /// or when no connector tab exists.
        /// </summary>
        public bool SelectConnectors(IEnumerable<long> ids)
        {
            if (((network == null) || (displayItems == null)))
            {
                return false;
            }

            IList<LinkModel> nodes = ids.Distinct().Select(x =>
            {
                LinkModel connector;
                return (network.LinkConnectorsDict.TryGetValue(x, out connector) ? connector : null);
            }).Where(x => (x != null)).ToList();
            if ((nodes.Count == 0))
            {
                return false;
            }

            DisplayItem node_tab = displayItems.FirstOrDefault(x => (x.Type == NetworkObjectKind.LinkConnectors));
            if ((node_tab == null))
            {
                return false;
            }
            selectedIds.Clear();
            // selectedIds is filled before OnSelectionChanged switches to the connector tab, so
            // the tab change sees the new selection.
            selectedIds.AddRange(nodes.Select(x => x.ID));
            OnSelectionChanged(node_tab);

            isRefreshing = true;
            try
            {
                DataGrid.UnselectAll();
                foreach (LinkModel i in nodes)
                {
                    DataGrid.SelectedItems.Add(i);
                }
            }
            finally
            {
                isRefreshing = false;
            }
            // Only the first connector, in the order of the distinct input, is scrolled into view.
            this.Dispatcher.BeginInvoke(new Action(() => DataGrid.ScrollIntoView(nodes[0])), System.Windows.Threading.DispatcherPriority.Loaded);
            RaiseSelectionChanged();
            return true;
        }

        /// <summary>
        /// Routing decisions and route end markers go to the route-selection paths. Any other
        /// object must map to a tab through TryGetTargetKind.
        /// </summary>
        public bool SelectItem(object item)
        {
            if (((network == null) || (item == null) || (displayItems == null)))
            {
                return false;
            }

            RoutingDecision decision = (item as RoutingDecision);
            if ((decision != null))
            {
                return this.SelectRouteEntry(decision, null);
            }

            RouteEndMarker row_value = (item as RouteEndMarker);
            if ((row_value != null))
            {
                // The final true forces the decisions tab to be shown for a route end marker.
                return this.SelectRoute(row_value.RouteDecisionID, row_value.RouteID, row_value.RoutingType, true);
            }

            NetworkObjectKind target_tab;
            if (!TryGetTargetKind(item, out target_tab))
            {
                return false;
            }

            DisplayItem target_tab_item = displayItems.FirstOrDefault(x => (x.Type == target_tab));
            if ((target_tab_item == null))
            {
                return false;
            }
            selectedIds.Clear();
            OnSelectionChanged(target_tab_item);

            // If the item is not in the view and a search is active, the search is cleared once
            // and the lookup is retried. If it is still missing, the call fails after the tab has
            // already been switched.
            object selected_item = FindViewItem(item);
            if (((selected_item == null) && !string.IsNullOrWhiteSpace(SearchBox.Text)))
            {
                SearchBox.Clear();
                ApplyDataFilter();
                selected_item = FindViewItem(item);
            }
            if ((selected_item == null))
            {
                return false;
            }

            isRefreshing = true;
            try
            {
                DataGrid.UnselectAll();
                DataGrid.SelectedItem = selected_item;
            }
            finally
            {
                isRefreshing = false;
            }
            this.Dispatcher.BeginInvoke(new Action(() => DataGrid.ScrollIntoView(selected_item)), System.Windows.Threading.DispatcherPriority.Loaded);
            RaiseSelectionChanged();
            return true;
        }

        private object FindViewItem(object item)
        {
            // The match uses reference equality on object, so an equal but separate instance is
            // not found.
            return ((mainItemsView == null) || (mainItemsView.View == null)) ? null : mainItemsView.View.Cast<object>().FirstOrDefault(x => (x == item));
        }

        /// <summary>
        /// The type checks run in order and the first match wins. An unmatched object sets kind to
        /// LinkConnectors and returns false, and callers ignore kind in that case.
        /// </summary>
        private static bool TryGetTargetKind(object item, out NetworkObjectKind kind)
        {
            if ((item is VHelper.VISSIMSignalHead)){kind = NetworkObjectKind.SignalHeads;return true;}
            if ((item is Detector)){kind = NetworkObjectKind.Detectors;return true;}
            if ((item is DcpRecord)){kind = NetworkObjectKind.DataCollectionPoints;return true;}
            if ((item is QueueSummary)){kind = NetworkObjectKind.QueueCounters;return true;}
            if ((item is DesiredSpeedDecision)){kind = NetworkObjectKind.DesiredSpeedDecisions;return true;}
            if ((item is SegmentRecord)){kind = NetworkObjectKind.ReducedSpeedAreas;return true;}
            if ((item is ConflictArea)){kind = NetworkObjectKind.ConflictAreas;return true;}
            if ((item is LaneSegment)){kind = NetworkObjectKind.PavementMarkings;return true;}
            if ((item is BusStop)){kind = NetworkObjectKind.BusStops;return true;}
            if ((item is VHelper.VISSIMParkingLot)){kind = NetworkObjectKind.ParkingLots;return true;}
            if ((item is NetworkNode)){kind = NetworkObjectKind.Nodes;return true;}
            if ((item is NetworkShape)){kind = NetworkObjectKind.Sections;return true;}
            if ((item is Obstacle)){kind = NetworkObjectKind.Obstacles;return true;}
            kind = NetworkObjectKind.LinkConnectors;
            return false;
        }
        /// <summary>
        /// The grid selection is cleared only on the connector and conflict-area tabs; on other
        /// tabs only the stored connector ids are dropped.
        /// </summary>
        public void ClearSelection()
        {
            selectedIds.Clear();
            if (((currentKind == NetworkObjectKind.LinkConnectors) || (currentKind == NetworkObjectKind.ConflictAreas)))
            {
                ClearGridSelection();
            }
            RaiseSelectionChanged();
        }

        private void ClearGridSelection()
        {
            // The previous isRefreshing value is restored rather than forced to false, so calling
            // this inside another suppressed block does not end that block's suppression early.
            bool was_suppressed = isRefreshing;
            isRefreshing = true;
            try
            {
                DataGrid.UnselectAll();
            }
            finally
            {
                isRefreshing = was_suppressed;
            }
        }

        /// <summary>
        /// Clears the picked routes and the route grid, then updates the route buttons.
        /// RoutesChanged is raised before SelectionChanged.
        /// </summary>
        public void ResetRouteSelection()
        {
            linkItems.Clear();
            isRefreshing = true;
            try
            {
                RouteGrid.UnselectAll();
            }
            finally
            {
                isRefreshing = false;
            }
            UpdateRouteButtons();
            RaiseRoutesChanged();
            RaiseSelectionChanged();
        }

        /// <summary>
        /// The decision must match both the id and the routing type. A missing decision or a route
        /// id that is not among its routes gives false.
        /// </summary>
        public bool SelectRoute(long decisionId, long routeId, ParkingKind routingType, bool showDecision)
        {
            RoutingDecision decision = GetRoutingDecisions().FirstOrDefault(x => ((x.ID == decisionId) && (x.RoutingType == routingType)));
            Route route;
            if (((decision == null) || !decision.Routes.TryGetValue(routeId, out route)))
            {
                return false;
            }
            // When showDecision is true or the decisions tab is already active, the decisions grid
            // is used. Otherwise the route is only recorded in linkItems and the current tab is
            // left as it is.
            if ((showDecision || (currentKind == NetworkObjectKind.RoutingDecisions)))
            {
                return this.SelectRouteEntry(decision, route);
            }
            decisionKind = routingType;
            // isInitializing is raised while the combo is set, marking the change as coming from
            // this method. First throws if no connector option has this routing type.
            isInitializing = true;
            connectorTypeCombo.SelectedItem = connectorOptions.First(x => (x.RoutingType == routingType));
            isInitializing = false;
            linkItems.Clear();
            linkItems.Add(route);
            RaiseRoutesChanged();
            RaiseSelectionChanged();
            return true;
        }

        private bool SelectRouteEntry(RoutingDecision decision, Route route)
        {
            if (((network == null) || (displayItems == null) || (decision == null)))
            {
                return false;
            }

            // Selecting through the decisions tab requires that tab to exist in displayItems;
            // otherwise nothing changes.
            DisplayItem decisions_tab = displayItems.FirstOrDefault(x => (x.Type == NetworkObjectKind.RoutingDecisions));
            if ((decisions_tab == null))
            {
                return false;
            }
            selectedIds.Clear();
            OnSelectionChanged(decisions_tab);
            decisionKind = decision.RoutingType;
            isInitializing = true;
            try
            {
                connectorTypeCombo.SelectedItem = connectorOptions.First(x => (x.RoutingType == decision.RoutingType));
            }
            finally
            {
                isInitializing = false;
            }

            // The route filter is cleared only if it would hide the target: the given route, or
            // every route of the decision when no route is given. The filter text box and
            // lastSearch are cleared with it.
            bool availability_uses_full_fields =
                linkFilter != null &&
                (route != null ?
                    !linkFilter(route) :
                    !decision.Routes.Values.Any(x => linkFilter(x)));
            if (availability_uses_full_fields)
            {
                linkFilter = null;
                lastSearch = string.Empty;
                ((TextBox)DistanceMinBox).Clear();
            }
            // After the reload, the result is checked against the grids. If the decision is not
            // the selected row, or the route is not among the selected routes, the method returns
            // false.
            ReloadDecisions(false, decision, route);
            if ((DecisionGrid.SelectedItem != decision) || ((route != null) && !RouteGrid.SelectedItems.Contains(route)))
            {
                return false;
            }

            // Both scroll calls are queued at Loaded priority so the newly bound rows exist when
            // they run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DecisionGrid.ScrollIntoView(decision);
                if ((route != null))
                {
                    RouteGrid.ScrollIntoView(route);
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
            return true;
        }

        public void ReloadRoutes() {UpdateButtons();}

        /// <summary>
        /// While busy, only isEditing is set to mark a pending refresh. Vehicle inputs and
        /// compositions reload fully; other tabs just re-run the view's filter and sort.
        /// </summary>
        public void RefreshView()
        {
            if (IsBusy())
            {
                isEditing = true;
                return;
            }
            if ((currentKind == NetworkObjectKind.VehicleInputs))
            {
                LoadVehicleInputs(true);
                isEditing = false;
                return;
            }
            if ((currentKind == NetworkObjectKind.TrafficCompositions))
            {
                LoadTrafficCompositions(true);
                isEditing = false;
                return;
            }
            if ((mainItemsView != null) && (mainItemsView.View != null))
            {
                mainItemsView.View.Refresh();
            }
            isEditing = false;
        }

        /// <summary>
        /// The two reload methods on this line rebuild the tab items every time and reload their
        /// grid only when their tab is active. While busy they leave isEditing set instead.
        /// </summary>
        public void ReloadVehicleInputs(){BuildItems();if ((currentKind == NetworkObjectKind.VehicleInputs)){if (IsBusy()){isEditing = true;return;}LoadVehicleInputs(true);isEditing = false;}}

        public void ReloadCompositions(){BuildItems();if ((currentKind == NetworkObjectKind.TrafficCompositions)){if (IsBusy()){isEditing = true;return;}LoadTrafficCompositions(true);isEditing = false;}}

        /// <summary>
        /// Unlike the data-point, detector and path reloads, this method returns early while busy
        /// without raising SelectionChanged.
        /// </summary>
        public void ReloadTravelTimes()
        {
            BuildItems();
            if ((currentKind == NetworkObjectKind.TravelTimeMeasurements))
            {
                if (IsBusy()){isEditing = true;return;}
                ResetColumns();
                RefreshSelectedDataKind();
                UpdateTravelTimeButtons();
                RaiseSelectionChanged();
            }
        }
        /// <summary>
        /// SelectionChanged is raised even while busy, when the refresh itself has only been marked
        /// as pending in isEditing.
        /// </summary>
        public void ReloadDataPoints()
        {
            BuildItems();
            if ((currentKind == NetworkObjectKind.DataCollectionPoints))
            {
                if (IsBusy()){isEditing = true;}
                else
                {
                    ResetColumns();
                    RefreshSelectedDataKind();
                    UpdateDetectorButtons();
                }
                RaiseSelectionChanged();
            }
        }
        public void ReloadDetectors(){BuildItems();if ((currentKind == NetworkObjectKind.Detectors)){if (IsBusy()){isEditing = true;}else{ResetColumns();RefreshSelectedDataKind();}RaiseSelectionChanged();}}
        /// <summary>
        /// Raises DtaPathsChanged as well as SelectionChanged whenever the paths tab is active,
        /// whether busy or not.
        /// </summary>
        public void ReloadDtaPaths(){BuildItems();if ((currentKind == NetworkObjectKind.DTAPaths)){if (IsBusy()){isEditing = true;}else{ResetColumns();RefreshSelectedDataKind();UpdateDtaPathFilterState();}RaiseDtaPathsChanged();RaiseSelectionChanged();}}

        /// <summary>
        /// The increment goes through the dependency property setter, so bindings on
        /// CountDataVersion see every change.
        /// </summary>
        public void IncrementDataVersion() {CountDataVersion++;}

        /// <summary>
        /// A null file keeps the previously stored helper file, and the tab items are still
        /// rebuilt. Only the three imported-data tabs refresh their grids.
        /// </summary>
        public void LoadHelperFile(VHelper.VHelperFile file)
        {
            if ((file != null))
            {
                helperFile = file;
            }
            BuildItems();
            if (((currentKind == NetworkObjectKind.ImportedLinkCounts) || (currentKind == NetworkObjectKind.ImportedTurningCounts) || (currentKind == NetworkObjectKind.ImportedStreetLightOD)))
            {
                if (IsBusy()){isEditing = true;return;}
                ResetColumns();
                RefreshSelectedDataKind();
            }
        }

        /// <summary>
        /// On the decisions tab the decisions are reloaded without a target. On other tabs the
        /// picked routes are pruned to those that still exist.
        /// </summary>
        public void RefreshRoutingDecisions()
        {
            BuildItems();
            if ((currentKind == NetworkObjectKind.RoutingDecisions))
            {
                if (IsBusy()){isEditing = true;return;}
                this.ReloadDecisions(true, null, null);
                isEditing = false;
                return;
            }
            if ((linkItems.Count == 0))
            {
                return;
            }

            HashSet<Route> displayed_routes = new HashSet<Route>(GetDecisions().SelectMany(x => x.Routes.Values));
            // RemoveAll returns how many routes were dropped. For example, if 3 routes were picked
            // and 1 has been deleted, it returns 1 and both events fire; if none were dropped, no
            // event is raised.
            bool has_removed_routes = linkItems.RemoveAll(x => !displayed_routes.Contains(x)) > 0;
            if (has_removed_routes)
            {
                RaiseRoutesChanged();
                RaiseSelectionChanged();
            }
        }
        public void ReloadSignalControllers(){BuildItems();if ((currentKind == NetworkObjectKind.SignalControllers)){if (IsBusy()){isEditing = true;return;}this.LoadSignalControllers(true, false);isEditing = false;}}

        public void SetPanelVisible(bool visible)
        {
            speedApplyButton.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The new network replaces every cached view, filter, search text, matrix state and grid
        /// source, so nothing from the previous network survives the load.
        /// </summary>
        public void LoadNetwork(VHelper.VISSIMNetwork loadedNetwork, VHelper.VHelperFile file)
        {
            network = loadedNetwork;
            helperFile = file;
            selectedIds.Clear();
            linkItems.Clear();
            linkFilter = null;
            mainItemsView = null;
            decisionSource = null;
            connectorSource = null;
            nodeSource = null;
            compositionsView = null;
            groupSource = null;
            signalFilter = null;
            signalSearchText = string.Empty;
            ((TextBox)speedBox).Clear();
            zoneFilter = null;
            volumeSearchText = string.Empty;
            ((TextBox)minSpeedBox).Clear();
            currentMatrix = null;
            grandTotal = 0;
            matrixRows.Clear();
            columnIndices.Clear();
            matrixCombo.ItemsSource = null;
            connectorGrid.Columns.Clear();
            matrixSource = null;
            vehicleInputEntriesView = null;
            SearchBox.Clear();
            ClearItemSources();
            // isEditing is set before rebuilding, the same pending-refresh mark the reload methods
            // use. RefreshSelectedDataKind runs only when the control is not busy.
            isEditing = true;
            BuildItems();
            ResetColumns();
            if (!IsBusy())
            {
                RefreshSelectedDataKind();
            }
            UpdateButtonVisibility();
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Clears every grid source while isRefreshing is raised, so selection-change handling
        /// triggered by the unbinding is suppressed; the previous flag value is restored
        /// afterwards.
        /// </summary>
        private void ClearItemSources()
        {
            bool was_suppressed = isRefreshing;
            isRefreshing = true;
            try
            {
                DataGrid.ItemsSource = null;
                DecisionGrid.ItemsSource = null;
                RouteGrid.ItemsSource = null;
                signalGrid.ItemsSource = null;
                vehicleEntriesGrid.ItemsSource = null;
                compositionsGrid.ItemsSource = null;
                GroupGrid.ItemsSource = null;
                nodeGrid.ItemsSource = null;
                objectGrid.ItemsSource = null;
                nodeGridLabel.Text = "No rows selected";
                connectorGrid.ItemsSource = null;
            }
            finally
            {
                isRefreshing = was_suppressed;
            }
        }
    }
}
