/*
 * Builds the tool bar's groups of mode radio buttons and keeps them, the option popups and the
 * details panel in step with whichever mode handler is active. WireEvents creates the group
 * records and hooks size, visibility and popup events, which lead to ArrangeLayout; it collapses
 * groups from the end until the bar fits the width. Clicks go through SelectOption, which
 * activates or deactivates a ComponentBinder, then RefreshChecks pushes the new state back into
 * every radio, group button, option node and the details text. The rest tracks one selected id
 * each for nodes, sections and obstacles, raises a change event per kind, and finds the shape
 * under the pointer among the entries of the current kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Views
{
    public sealed partial class RouteEditorControl : UserControl
    {
        /// <summary>
        /// Must run before any layout or refresh, since ArrangeLayout and RefreshToolState return
        /// early while groups is null. The list order matters: FitGroupsWithin collapses groups
        /// starting from the last one, so the final group is the first to fold.
        /// </summary>
        private void WireEvents()
        {
            groups = new List<LayerMenuState>
            {
                CreateGroup(RuntimeGuard.Lookup(1924187452), speedGroupItems, nodeGroupContent, nodeGroupToggle, nodeGroupIcon, nodeGroupRadio),
                CreateGroup(RuntimeGuard.Lookup(1924187412), routeGroupItems, sectionGroupContent, sectionGroupToggle, sectionGroupIcon, sectionGroupRadio),
                CreateGroup(RuntimeGuard.Lookup(1924300238), obstacleGroupPanel, obstacleGroupContent, obstacleGroupToggle, obstacleGroupIcon, obstacleGroupRadio),
                CreateGroup(RuntimeGuard.Lookup(1924552872), layerGroupPanel, layerGroupContent, layerGroupToggle, layerGroupIcon, layerGroupRadio)
            };
            // The closing RefreshChecks syncs radios, group icons and details with the starting
            // state before the first click.
            AddEditingChanged(OnRefreshTick);
            groupsPopup.Closed += OnMenuHoverExpired;
            optionPopup.Closed += OnLayerHoverExpired;
            SizeChanged += OnLayoutSizeChanged;
            mapToolsPanel.SizeChanged += OnOverlaySizeChanged;
            searchBorder.SizeChanged += OnPanelSizeChanged;
            searchBorder.IsVisibleChanged += OnDependencyChanged;
            modePanel.IsVisibleChanged += OnLayerPropertyChanged;
            Loaded += OnRoutedRefresh;
            RefreshChecks();
        }

        /// <summary>
        /// Collects only the RadioButtons that are direct children of root; the panel must hold at
        /// least one, because radios[0] throws on an empty list. That first radio becomes the
        /// option the group button selects until RefreshToolState replaces it with a checked one.
        /// </summary>
        private static LayerMenuState CreateGroup(string name, Panel root, FrameworkElement host, ToggleButton toggle, Image icon, ToggleButton check)
        {
            List<RadioButton> radios = root.Children.OfType<RadioButton>().ToList();
            return new LayerMenuState
            {
                LayerName = name,
                LayerRoot = root,
                LayerHost = host,
                LayerToggle = toggle,
                LayerIcon = icon,
                LayerCheck = check,
                LayerOptions = radios,
                DefaultOption = radios[0]
            };
        }

        /// <summary>
        /// A null sequence counts as empty and null items are dropped. The full list fills groupsList.
        /// Each group gets its own node list holding only items whose Type is handled by a mode
        /// whose radio lives in that group.
        /// </summary>
        internal void SetItems(IEnumerable<ObjectPanel> items)
        {
            List<ObjectPanel> accepted = (items ?? Enumerable.Empty<ObjectPanel>()).Where(item => item != null).ToList();
            optionNodes.Clear();
            List<OptionViewModel> nodes = accepted.Select((item, index) => CreateNodeWithFilter(item, index)).ToList();
            AttachItemHandlers(nodes);
            groupsList.ItemsSource = nodes;

            foreach (LayerMenuState group in groups)
            {
                // Example: if a group holds the radios of two modes whose kinds are A and B, only
                // items of type A or B go into that group's Nodes.
                var allowedTypes = new HashSet<NetworkObjectKind>(options
                    .Where(mode => group.LayerOptions.Contains(mode.GetRadioButton()))
                    .Select(mode => mode.Mode.Origin));
                group.Nodes = accepted
                    .Where(item => allowedTypes.Contains(item.Type))
                    .Select(item => CreateNode(item))
                    .ToList();
                // Each list gets its own accordion handler, so expanding a node in one group never
                // collapses nodes in another list.
                AttachItemHandlers(group.Nodes);
            }

            // The groups toggle and linkGroupPanel show only when there are items and the map layer is
            // hidden. With no items, both popups close so none stays open over an empty list.
            bool showGroups = nodes.Count > 0 && !IsMapLayerVisible();
            groupsToggle.Visibility = showGroups ? Visibility.Visible : Visibility.Collapsed;
            linkGroupPanel.Visibility = showGroups ? Visibility.Visible : Visibility.Collapsed;
            if (nodes.Count == 0)
            {
                groupsPopup.IsOpen = false;
                optionPopup.IsOpen = false;
            }
            RefreshChecks();
            // Runs last because toggle visibility changes the bar width that FitGroupsWithin must
            // fit.
            ArrangeLayout();
        }

        /// <summary>
        /// The third argument is true when some mode handles this option's type. Registering the
        /// node in optionNodes lets RefreshToolState update its IsToolActive flag later.
        /// </summary>
        private OptionViewModel CreateOptionNode(ObjectPanel option, bool isNested)
        {
            var node = new OptionViewModel(option, isNested,
                options.Any(mode => mode.Mode.Origin == option.Type));
            optionNodes.Add(node);
            return node;
        }

        /// <summary>
        /// Makes each list behave as an accordion: expanding one item collapses the rest of the
        /// same list. Setting the others to false re-enters the handler, but it returns at once
        /// because those items are no longer expanded, so there is no recursion.
        /// </summary>
        private static void AttachItemHandlers(List<OptionViewModel> items)
        {
            EventHandler collapseOthers = (sender, e) =>
            {
                var source = sender as OptionViewModel;
                if (source == null || !source.IsExpanded)
                    return;
                foreach (OptionViewModel other in items)
                {
                    if (other != source)
                        other.IsExpanded = false;
                }
            };
            foreach (OptionViewModel item in items)
            {
                item.AddExpandedHandler(collapseOthers);
            }
        }

        /// <summary>
        /// Skips work before WireEvents and before the control is loaded. agna is set for the whole
        /// pass, so a nested call caused by the margin and visibility changes made here returns at
        /// once.
        /// </summary>
        private void ArrangeLayout()
        {
            if (groups == null || isGroupOpen || !IsLoaded)
                return;

            isGroupOpen = true;
            try
            {
                // left is the full width of mapToolsPanel including its margins. The groups must fit
                // between it and the right margin of detailsPanel.
                double left = mapToolsPanel.ActualWidth + mapToolsPanel.Margin.Left + mapToolsPanel.Margin.Right;
                double right = detailsPanel.Margin.Right;
                FitGroupsWithin(ActualWidth - left - right);
                toolbarPanel.Margin = new Thickness(left, 8d, right, 0d);
                // With toolbarBorder shown, the details panel sits below it: 8 above, plus the icon row
                // height, plus a 6 gap. Otherwise it starts at 8.
                double top = toolbarBorder.Visibility == Visibility.Visible ? 8d + MeasureIconHeight() + 6d : 8d;
                detailsPanel.Margin = new Thickness(detailsPanel.Margin.Left, top, right, 0d);
                ArrangeMenuWidth();
                // A popup anchored to a group host that is now hidden would float at a stale spot,
                // so it is closed.
                if (activeGroup != null && activeGroup.LayerHost.Visibility != Visibility.Visible)
                    optionPopup.IsOpen = false;
            }
            finally
            {
                isGroupOpen = false;
            }
        }

        /// <summary>
        /// Sizes detailsBorder. besideDetails is twice the distance from the midpoint of the available span
        /// to the details panel's left edge, less a 16 gap. Example: width 1000, left 60, right 10,
        /// details width 200 gives available 930 and besideDetails 2*(790-525)-16 = 514, which is
        /// at least 320, so MaxWidth becomes 514. Below 320 it takes the full width, capped at 720,
        /// and drops below the details panel instead.
        /// </summary>
        private void ArrangeMenuWidth()
        {
            double left = toolbarPanel.Margin.Left;
            double right = toolbarPanel.Margin.Right;
            double available = Math.Max(0d, ActualWidth - left - right);
            double besideDetails = detailsPanel.IsVisible && detailsPanel.ActualWidth > 0d
                ? 2d * (ActualWidth - right - detailsPanel.ActualWidth - (left + available / 2d)) - 16d
                : available;
            bool fitsBeside = besideDetails >= 320d;
            detailsBorder.MaxWidth = Math.Min(720d, fitsBeside ? besideDetails : available);
            detailsBorder.Margin = new Thickness(0d, fitsBeside ? 6d : 6d + detailsPanel.ActualHeight + 6d, 0d, 0d);
        }

        /// <summary>
        /// Measuring with infinite space gives the natural size of toolbarBorder, not the size it was last
        /// arranged to.
        /// </summary>
        private double MeasureIconHeight()
        {
            toolbarBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return toolbarBorder.DesiredSize.Height;
        }

        /// <summary>
        /// Expands every group first, then collapses groups from the last backwards, measuring toolbarBorder
        /// before each step, until it fits. Example: if all four expanded measure 500 against a
        /// width of 400, the fourth folds, then the third, and so on. It returns false only when
        /// even all groups collapsed are too wide. When linkGroupPanel is hidden, nothing is measured.
        /// </summary>
        private bool FitGroupsWithin(double width)
        {
            foreach (LayerMenuState group in groups)
            {
                SetGroupState(group, false);
            }

            if (linkGroupPanel.Visibility != Visibility.Visible)
                return true;

            foreach (LayerMenuState group in Enumerable.Reverse(groups))
            {
                if (MeasureIconWidth() <= width)
                    return true;
                SetGroupState(group, true);
            }
            return MeasureIconWidth() <= width;
        }

        private double MeasureIconWidth()
        {
            toolbarBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return toolbarBorder.DesiredSize.Width;
        }

        /// <summary>
        /// A collapsed group hides its full option panel and shows its compact host; expanding does
        /// the reverse.
        /// </summary>
        private void SetGroupState(LayerMenuState group, bool collapsed)
        {
            group.LayerRoot.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
            group.LayerHost.Visibility = collapsed ? Visibility.Visible : Visibility.Collapsed;

            // Invalidates every element from the group root up to toolbarBorder. Without this, a WPF
            // Measure call with an unchanged constraint can return the cached DesiredSize, and
            // FitGroupsWithin would read a stale width.
            DependencyObject current = group.LayerRoot;
            while (current != null)
            {
                (current as UIElement)?.InvalidateMeasure();
                if (current == toolbarBorder)
                    break;
                current = VisualTreeHelper.GetParent(current);
            }
        }

        /// <summary>
        /// Clicking a group button selects that group's remembered option, the last one checked or
        /// else its first radio.
        /// </summary>
        private void OnGroupSelected(object sender, RoutedEventArgs e)
        {
            LayerMenuState group = groups.FirstOrDefault(g => g.LayerToggle == sender);
            if (group != null)
                SelectOption(group.DefaultOption, e);
        }

        /// <summary>
        /// Opens the option popup for the group whose check button sent the event. A repeat on the
        /// already active group within 250 ms of the time in agmy only unchecks the button and
        /// leaves the popup closed.
        /// </summary>
        private void OnGroupPopupClosed(object sender, RoutedEventArgs e)
        {
            LayerMenuState group = groups.FirstOrDefault(g => g.LayerCheck == sender);
            if (group == null)
                return;

            if (activeGroup == group && (DateTime.UtcNow - lastGroupTime).TotalMilliseconds < 250d)
            {
                group.LayerCheck.IsChecked = false;
                return;
            }

            // ResetOptions refreshes the option bindings before the group's node list is shown in
            // the popup.
            ResetOptions();
            activeGroup = group;
            optionPopupTitle.Text = group.LayerName;
            optionList.ItemsSource = group.Nodes;
            optionPopup.PlacementTarget = group.LayerHost;
            optionPopup.IsOpen = true;
            group.LayerCheck.IsChecked = true;
        }

        /// <summary>
        /// The clicked element's DataContext must be an OptionViewModel whose type is handled by a
        /// mode. Otherwise nothing happens; if it is, both popups close and that mode's radio is
        /// selected.
        /// </summary>
        private void OnOptionPopupClosed(object sender, RoutedEventArgs e)
        {
            var option = (sender as FrameworkElement)?.DataContext as OptionViewModel;
            if (option == null)
                return;

            RadioButton radio = options.FirstOrDefault(mode => mode.Mode.Origin == option.Option.Type)?.GetRadioButton();
            if (radio == null)
                return;

            groupsPopup.IsOpen = false;
            optionPopup.IsOpen = false;
            SelectOption(radio, e);
        }

        /// <summary>
        /// Makes every option in the groupsList list re-raise all its property notifications, so bound
        /// views re-read current values.
        /// </summary>
        internal void ResetOptions()
        {
            foreach (OptionViewModel node in groupsList.ItemsSource as IEnumerable<OptionViewModel> ?? Enumerable.Empty<OptionViewModel>())
            {
                node.Option.NotifyAllProperties();
            }
        }

        /// <summary>
        /// Does nothing while the toggle is hidden, which SetItems does when there are no items or
        /// the map layer is visible.
        /// </summary>
        internal void OpenGroupsPopup()
        {
            if (groupsToggle.Visibility != Visibility.Visible)
                return;

            groupsPopup.IsOpen = true;
            groupsToggle.IsChecked = true;
        }

        private void OnGroupsToggleClicked(object sender, RoutedEventArgs e)
        {
            // Within 250 ms of lastToggleTime the click only unchecks the toggle; otherwise it
            // flips the popup and mirrors its state in the toggle.
            if ((DateTime.UtcNow - lastToggleTime).TotalMilliseconds < 250d)
            {
                groupsToggle.IsChecked = false;
            }
            else
            {
                groupsPopup.IsOpen = !groupsPopup.IsOpen;
                groupsToggle.IsChecked = groupsPopup.IsOpen;
            }
        }

        /// <summary>
        /// Flipping IsExpanded also collapses the node's siblings through the handler added in
        /// AttachItemHandlers.
        /// </summary>
        private void OnExpanderClicked(object sender, RoutedEventArgs e)
        {
            var node = (sender as FrameworkElement)?.DataContext as OptionViewModel;
            if (node != null)
                node.IsExpanded = !node.IsExpanded;
        }

        /// <summary>
        /// The popup closes before the event is raised, so handlers see it already closed;
        /// OnConfirmClicked works the same way.
        /// </summary>
        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            groupsPopup.IsOpen = false;
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        private void OnConfirmClicked(object sender, RoutedEventArgs e)
        {
            groupsPopup.IsOpen = false;
            Confirmed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A sender that matches no mode, such as the none option, ends the current mode, stops the
        /// simulation and clears highlights. Clicking the active mode's radio deactivates it, so
        /// each radio works as a toggle. Afterwards the radios are re-synced from the handler
        /// state, and focus returns to the control.
        /// </summary>
        private void SelectOption(object sender, RoutedEventArgs e)
        {
            ComponentBinder mode = options.FirstOrDefault(o => o.GetRadioButton() == sender);
            if (mode == null)
            {
                DeactivateCurrent();
                StopSimulation();
                ClearHighlights();
            }
            else if (activeModeHandler == mode)
            {
                mode.Deactivate();
            }
            else
            {
                mode.Activate();
            }
            RefreshChecks();
            Focus();
        }

        /// <summary>
        /// Ends editing first, then the link being drawn, drags, pointer capture, simulation,
        /// highlights and queued UI work, and leaves no mode active.
        /// </summary>
        internal void ResetAll()
        {
            CancelEditing();
            CancelLinkDrawing();
            ClearAllDrags();
            ReleaseDragCapture();
            StopSimulation();
            ClearHighlights();
            GetUiScheduler().CancelDrawing();
            DeactivateCurrent();
        }

        /// <summary>
        /// While busy, any edit is cancelled, the mode ends and the option popup closes; linkGroupPanel is
        /// disabled until SetBusy(false).
        /// </summary>
        internal void SetBusy(bool busy)
        {
            if (busy)
            {
                CancelEditing();
                DeactivateCurrent();
                optionPopup.IsOpen = false;
            }
            linkGroupPanel.IsEnabled = !busy;
            RefreshChecks();
        }

        /// <summary>
        /// Radio check states are always rebuilt from activeModeHandler rather than kept from
        /// clicks. The none option is checked only when no mode is active and nothing is playing or
        /// replaying.
        /// </summary>
        private void RefreshChecks()
        {
            if (noneOption == null)
                return;

            noneOption.IsChecked = activeModeHandler == null && !IsPlaying() && !IsMeasuring();
            foreach (ComponentBinder mode in options)
            {
                mode.GetRadioButton().IsChecked = activeModeHandler == mode;
            }
            RefreshToolState();
            RefreshDetails();
            UpdateModeToggles();
        }

        /// <summary>
        /// Shows the active mode's title, description and radio icon, or the playback text while
        /// playing; with neither, detailsBorder is collapsed. The title goes in semibold, followed by the
        /// description in a grey-blue brush.
        /// </summary>
        private void RefreshDetails()
        {
            if (detailsBorder == null)
                return;

            string title = null;
            string description = null;
            ImageSource icon = null;
            if (activeModeHandler != null)
            {
                title = activeModeHandler.Mode.Title;
                description = activeModeHandler.Description;
                icon = (activeModeHandler.GetRadioButton().Content as Image)?.Source;
            }
            else if (IsPlaying())
            {
                title = RuntimeGuard.Lookup(1924187407);
                description = RuntimeGuard.Lookup(1924187512);
                icon = TryFindResource(RuntimeGuard.Lookup(1924187834)) as ImageSource;
            }

            detailsBorder.Visibility = title == null ? Visibility.Collapsed : Visibility.Visible;
            if (title == null)
                return;

            ArrangeMenuWidth();
            detailsIcon.Source = icon;
            detailsText.Inlines.Clear();
            detailsText.Inlines.Add(new Run(title) { FontWeight = FontWeights.SemiBold });
            detailsText.Inlines.Add(new Run(RuntimeGuard.Lookup(1924588305) + description.Replace(RuntimeGuard.Lookup(1924561271), RuntimeGuard.Lookup(1924187799)))
            {
                Foreground = new SolidColorBrush(Color.FromRgb(91, 107, 125))
            });
        }

        /// <summary>
        /// DefaultOption follows the checked radio in each group, so the group button shows its
        /// icon and reselects it next time. AlternateOption records which option the tooltip was
        /// built for, so the tooltip is rebuilt only when the default changes. When GetTooltip
        /// returns null, AlternateOption stays as it was and the next refresh tries again. Tooltips
        /// stay up for 30000 ms.
        /// </summary>
        private void RefreshToolState()
        {
            if (groups == null)
                return;

            foreach (LayerMenuState group in groups)
            {
                RadioButton selected = group.LayerOptions.FirstOrDefault(radio => radio.IsChecked == true);
                if (selected != null)
                    group.DefaultOption = selected;
                group.LayerToggle.IsChecked = selected != null;
                group.LayerIcon.Source = (group.DefaultOption.Content as Image)?.Source;
                if (group.AlternateOption != group.DefaultOption)
                {
                    ToolTip tooltip = GetTooltip(group.DefaultOption);
                    if (tooltip != null)
                    {
                        group.LayerToggle.ToolTip = tooltip;
                        ToolTipService.SetShowDuration(group.LayerToggle, 30000);
                        group.AlternateOption = group.DefaultOption;
                    }
                }
            }

            // A node is marked active only when its type equals the kind of the active mode; with
            // no mode, activeKind is null and none match.
            foreach (OptionViewModel node in optionNodes)
            {
                NetworkObjectKind? activeKind = activeModeHandler?.Mode.Origin;
                node.IsToolActive = activeKind == node.Option.Type;
            }
        }

        /// <summary>
        /// Any active handler that is not a SectionsOrObstaclesMode, or no handler, counts as
        /// SelectableKind.None.
        /// </summary>
        internal SelectableKind GetKind()
        {
            return (activeModeHandler as SectionsOrObstaclesMode)?.Kind ?? SelectableKind.None;
        }

        internal bool IsNodesKind()
        {
            return GetKind() == SelectableKind.Nodes;
        }

        internal bool IsSectionsKind()
        {
            return GetKind() == SelectableKind.Sections;
        }

        internal bool IsObstaclesKind()
        {
            return GetKind() == SelectableKind.Obstacles;
        }

        internal bool HasKind()
        {
            return GetKind() != SelectableKind.None;
        }

        internal DrawMode GetActiveWorkspace()
        {
            return drawMode;
        }

        /// <summary>
        /// Setting the same mode is a no-op. Otherwise pending vertices and drags are dropped
        /// before the switch, so half-drawn input never carries into the new mode.
        /// </summary>
        internal void SetActiveWorkspace(DrawMode mode)
        {
            if (drawMode == mode)
                return;

            ClearVertices();
            CancelDrag();
            drawMode = mode;
            UpdateModeToggles();
            RefreshTooltip();
        }

        internal long GetObstacleId()
        {
            return selectedObstacleId;
        }

        internal long GetNodeId()
        {
            return selectedNodeId;
        }

        internal long GetSectionId()
        {
            return selectedSectionId;
        }

        /// <summary>
        /// True while points are collected or agne holds a value.
        /// </summary>
        internal bool HasPendingSelection()
        {
            return pendingPoints.Count > 0 || sectionStartPoint.HasValue;
        }

        internal void AddNodesChanged(EventHandler handler)
        {
            NodesChanged += handler;
        }

        internal void RemoveNodesChanged(EventHandler handler)
        {
            NodesChanged -= handler;
        }

        internal void AddSectionsChanged(EventHandler handler)
        {
            SectionsChanged += handler;
        }

        internal void RemoveSectionsChanged(EventHandler handler)
        {
            SectionsChanged -= handler;
        }

        internal void AddObstaclesChanged(EventHandler handler)
        {
            ObstaclesChanged += handler;
        }

        internal void RemoveObstaclesChanged(EventHandler handler)
        {
            ObstaclesChanged -= handler;
        }

        /// <summary>
        /// The node builder and the section builder are each stored by a SetBusLineResolver
        /// overload, told apart only by their delegate types.
        /// </summary>
        internal Func<NetworkEditor.SignalData, ElevatedObstacle, IList<Point>, NetworkEditor.SignalData> GetNodeBuilder()
        {
            return nodeBuilder;
        }

        internal void SetBusLineResolver(Func<NetworkEditor.SignalData, ElevatedObstacle, IList<Point>, NetworkEditor.SignalData> builder)
        {
            nodeBuilder = builder;
        }

        internal Func<NetworkEditor.RouteOptions, Intersection, NetworkEditor.RouteOptions> GetSectionBuilder()
        {
            return routeOptionsCombiner;
        }

        internal void SetBusLineResolver(Func<NetworkEditor.RouteOptions, Intersection, NetworkEditor.RouteOptions> builder)
        {
            routeOptionsCombiner = builder;
        }

        internal void SelectNodes()
        {
            SelectKind(SelectableKind.Nodes);
        }

        internal void SelectSections()
        {
            SelectKind(SelectableKind.Sections);
        }

        internal void SelectObstacles()
        {
            SelectKind(SelectableKind.Obstacles);
        }

        /// <summary>
        /// A kind with no entry in kindLookup is ignored; otherwise its mode is activated.
        /// </summary>
        private void SelectKind(SelectableKind kind)
        {
            SectionsOrObstaclesMode mode;
            if (kindLookup.TryGetValue(kind, out mode))
                mode.Activate();
        }

        /// <summary>
        /// Deactivates the active handler only when it is a SectionsOrObstaclesMode; other modes
        /// are left running.
        /// </summary>
        internal void ApplyCurrentOption()
        {
            (activeModeHandler as SectionsOrObstaclesMode)?.Deactivate();
        }

        /// <summary>
        /// An unchanged id returns without an event, so NodesChanged fires only on a real change,
        /// after RefreshView. The section and obstacle setters follow the same rule.
        /// </summary>
        internal void SetNodeId(long id)
        {
            if (id == selectedNodeId)
                return;

            selectedNodeId = id;
            RefreshView();
            NodesChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetSectionId(long id)
        {
            if (id == selectedSectionId)
                return;

            selectedSectionId = id;
            RefreshView();
            SectionsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetObstacleId(long id)
        {
            if (id == selectedObstacleId)
                return;

            selectedObstacleId = id;
            RefreshView();
            ObstaclesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// When no layer matches the current kind, including None, the node layer's info is used.
        /// </summary>
        private ImportRequest GetCurrentKindInfo()
        {
            return LayerCatalog.FindLayerByNodeKind(GetKind()) ?? LayerCatalog.FindLayerByNodeKind(SelectableKind.Nodes);
        }

        private string GetCurrentKindName()
        {
            return GetCurrentKindInfo().KindName;
        }

        private string GetCurrentKindLabel()
        {
            return GetCurrentKindInfo().Caption;
        }

        /// <summary>
        /// Sections and obstacles use their own ids; every other kind, None included, uses the node
        /// id agnb. SetCurrentId routes the same way.
        /// </summary>
        private long GetCurrentId()
        {
            return GetKind() == SelectableKind.Sections ? selectedSectionId : GetKind() == SelectableKind.Obstacles ? selectedObstacleId : selectedNodeId;
        }

        private void SetCurrentId(long id)
        {
            if (GetKind() == SelectableKind.Sections)
                SetSectionId(id);
            else if (GetKind() == SelectableKind.Obstacles)
                SetObstacleId(id);
            else
                SetNodeId(id);
        }

        /// <summary>
        /// Returns each entry as a tuple of id, outline points and name. The Select is deferred, so
        /// the network is read again each time the result is enumerated.
        /// </summary>
        private IEnumerable<Tuple<long, List<Point>, string>> GetCurrentEntries()
        {
            if (GetNetwork2() == null)
                return Enumerable.Empty<Tuple<long, List<Point>, string>>();

            if (GetKind() == SelectableKind.Sections)
                return GetNetwork2().Sections.Values.Select(section => Tuple.Create<long, List<Point>, string>(section.ID, section.Points, section.Name));
            if (GetKind() == SelectableKind.Obstacles)
                return GetNetwork2().Obstacles.Values.Select(obstacle => Tuple.Create<long, List<Point>, string>(obstacle.ID, obstacle.Points, obstacle.Name));
            return GetNetwork2().Nodes.Values.Select(node => Tuple.Create<long, List<Point>, string>(node.ID, node.Points, node.Name));
        }

        /// <summary>
        /// An id of 0 means nothing is selected and gives null, as does an id missing from the
        /// current kind's dictionary.
        /// </summary>
        private Tuple<long, List<Point>, string> GetCurrentEntry()
        {
            long id = GetCurrentId();
            if (id == 0L || GetNetwork2() == null)
                return null;

            if (GetKind() == SelectableKind.Sections)
            {
                MapElement section;
                return GetNetwork2().Sections.TryGetValue(id, out section)
                    ? Tuple.Create<long, List<Point>, string>(section.ID, section.Points, section.Name)
                    : null;
            }
            if (GetKind() == SelectableKind.Obstacles)
            {
                ElevatedObstacle obstacle;
                return GetNetwork2().Obstacles.TryGetValue(id, out obstacle)
                    ? Tuple.Create<long, List<Point>, string>(obstacle.ID, obstacle.Points, obstacle.Name)
                    : null;
            }
            Intersection node;
            return GetNetwork2().Nodes.TryGetValue(id, out node)
                ? Tuple.Create<long, List<Point>, string>(node.ID, node.Points, node.Name)
                : null;
        }

        /// <summary>
        /// Saves through the section, obstacle or node call that matches the current kind, with
        /// None treated as nodes.
        /// </summary>
        private ValidationResult CreateEntry(long id, IList<Point> points, string name)
        {
            return GetKind() == SelectableKind.Sections
                ? GetNetwork().SaveSection(id, points, name)
                : GetKind() == SelectableKind.Obstacles
                    ? GetNetwork().SaveObstacle(id, points, name)
                    : GetNetwork().SaveNode(id, points, name);
        }

        /// <summary>
        /// Returns 0 when there is no network or the position cannot be mapped into content
        /// coordinates. Outlines with fewer than 3 points are never hit.
        /// </summary>
        private long FindIdAtPoint(Point position)
        {
            Point point;
            if (GetNetwork2() == null || !hitTester.TryMapToContent(position, out point))
                return 0L;

            // The selected entry is tested first, so it wins wherever it overlaps other shapes.
            Tuple<long, List<Point>, string> current = GetCurrentEntry();
            if (current != null && current.Item2.Count >= 3 && RoadGeometry.IsPointInPolygon(point, current.Item2))
                return current.Item1;

            // Otherwise the last hit in the dictionary's enumeration order wins. With no hit,
            // LastOrDefault yields 0.
            return GetCurrentEntries()
                .Where(entry => entry.Item2.Count >= 3 && RoadGeometry.IsPointInPolygon(point, entry.Item2))
                .Select(entry => entry.Item1)
                .LastOrDefault();
        }
    }
}
