/*
 * Lays out the map's top toolbar and wires its tool buttons to the network view's editing modes.
 * RelayoutPanels fits the toolbar between the info panel and the legend, collapsing layer groups
 * into compact panels from the last one back until the natural toolbar width fits, then places the
 * legend and the info card. Tool clicks from radios, layer popups and option buttons all go
 * through OnToolSelected, which toggles one mode and then has RefreshToolChecks redraw every
 * radio, layer group and the info card from the current mode state. The rest are
 * event-subscription helpers, map layer and viewport syncing, and thin wrappers that return a ref
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views {
    // The map's option list items are the option view model (the global OptionItem is another class).
    using OptionItem = global::OptionViewModel;
    public sealed partial class NetworkMapView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Reflows the toolbar, legend and info card for the current size; returns at once before
        /// the layer list exists, before the control is loaded, or while a layout pass is already
        /// running.
        /// </summary>
        private void RelayoutPanels() {
            if (layerEntries == null || isLayingOutPanels || !this.IsLoaded) {
                return;
            }

            // Measuring the toolbar and setting margins happen inside this block, so the flag
            // makes any nested call return instead of starting a second pass; finally clears it
            // even if a step throws.
            isLayingOutPanels = true;
            try {
                // The toolbar's left edge is the info panel's full outer width, and its right
                // inset matches the legend's right margin, so the toolbar spans the strip between
                // them.
                double leftWidth = infoPanel.ActualWidth + infoPanel.Margin.Left + infoPanel.Margin.Right;
                double rightMargin = legendPanel.Margin.Right;
                FitLayersToWidth(this.ActualWidth - leftWidth - rightMargin);
                ToolbarPanel.Margin = new Thickness(leftWidth, 8, rightMargin, 0);
                // With the toolbar shown the legend sits 8 + toolbar height + 6 from the top, e.g.
                // 8 + 40 + 6 = 54; with it hidden or collapsed the legend keeps a plain 8.
                double topMargin = ToolbarBorder.Visibility == System.Windows.Visibility.Visible ? 8 + MeasureToolbarHeight() + 6 : 8;
                legendPanel.Margin = new Thickness(legendPanel.Margin.Left, topMargin, rightMargin, 0);
                LayoutDropdown();
                // Collapsing layers can turn the active layer's panel back into its overlay, so
                // the group popup anchored to that panel is closed rather than left pointing at a
                // hidden element.
                if (activeLayerEntry != null && activeLayerEntry.Panel.Visibility != System.Windows.Visibility.Visible) {
                    groupPopup.IsOpen = false;
                }
            } finally {
                isLayingOutPanels = false;
            }
        }
        /// <summary>
        /// Sizes and places the info card; all widths come from the toolbar margins and legend set
        /// in RelayoutPanels.
        /// </summary>
        private void LayoutDropdown() {
            double centerWidth = System.Math.Max(0, ActualWidth - ToolbarPanel.Margin.Left - ToolbarPanel.Margin.Right);
            // With a visible legend the room is twice the gap from the strip's midpoint to the
            // legend's left edge, less 16: width 1200, margins 300 and 10, legend 200 gives
            // centerWidth 890, midpoint 745, legend edge 990, so 2 * 245 - 16 = 474.
            double availableRightSideWidth = legendPanel.IsVisible && legendPanel.ActualWidth > 0 ? 2 * (ActualWidth - ToolbarPanel.Margin.Right - legendPanel.ActualWidth - (ToolbarPanel.Margin.Left + centerWidth / 2)) - 16 : centerWidth;
            // At 474 or any width of 320 or more the card keeps the top 6 and a MaxWidth of that
            // width capped at 720; below 320 it takes the whole strip width (also capped at 720)
            // and drops below the legend by its height plus 6.
            bool canFitBelowTime = availableRightSideWidth >= 320;
            InfoCard.MaxWidth = System.Math.Min(720, canFitBelowTime ? availableRightSideWidth : centerWidth);
            InfoCard.Margin = new Thickness(0, canFitBelowTime ? 6 : 6 + legendPanel.ActualHeight + 6, 0, 0);
        }
        private double MeasureToolbarHeight() {
            // Measuring with infinite space yields the toolbar's natural size, not the size it was
            // last arranged to, which is what the fit test needs.
            ToolbarBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return ToolbarBorder.DesiredSize.Height;
        }
        /// <summary>
        /// Returns whether the toolbar fits maximumOutlookBarWidth. Each group starts expanded; if
        /// the items panel is not visible that already counts as fitting.
        /// </summary>
        private bool FitLayersToWidth(double maximumOutlookBarWidth) {
            foreach (LayerEntry item in layerEntries) {
                SetLayerVisibility(item, false);
            }

            if (itemsPanel.Visibility != System.Windows.Visibility.Visible) {
                return true;
            }

            // Walks the groups from last to first, checking the width before each collapse, so the
            // leading groups stay expanded longest and no group collapses once the toolbar fits.
            foreach (LayerEntry item in System.Linq.Enumerable.Reverse(layerEntries)) {
                if (MeasureToolbarWidth() <= maximumOutlookBarWidth) {
                    return true;
                }

                SetLayerVisibility(item, true);
            }

            // Every group has collapsed by here, so the result is false when even the most compact
            // toolbar is still too wide.
            return MeasureToolbarWidth() <= maximumOutlookBarWidth;
        }
        private double MeasureToolbarWidth() {
            ToolbarBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return ToolbarBorder.DesiredSize.Width;
        }
        /// <summary>
        /// Passing true collapses the group's overlay and shows its compact panel; false does the
        /// reverse.
        /// </summary>
        private void SetLayerVisibility(LayerEntry item, bool value) {
            item.Overlay.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            item.Panel.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Invalidates measure from the overlay up to ToolbarBorder so the next Measure
            // re-measures instead of returning a cached size; if the overlay is not under
            // ToolbarBorder the walk goes on to the tree root.
            for (System.Windows.DependencyObject property = item.Overlay; property != null; property = System.Windows.Media.VisualTreeHelper.GetParent(property)) {
                (property as System.Windows.UIElement)?.InvalidateMeasure();
                if (property == ToolbarBorder) {
                    break;
                }
            }
        }
        private void OnLayerItemClicked(object sender, System.Windows.RoutedEventArgs e) {
            // The sender is the group's current lead radio; routing it through OnToolSelected
            // toggles that tool as if the radio itself was clicked.
            LayerEntry item = System.Linq.Enumerable.FirstOrDefault(layerEntries, entry => ReferenceEquals(entry.FirstRadio, sender));
            if (item != null) {
                OnToolSelected(item.FirstRadio, e);
            }
        }
        private void OnLayerRadioChecked(object sender, System.Windows.RoutedEventArgs e) {
            // Here the sender is the group's compact panel rather than a radio.
            LayerEntry item = System.Linq.Enumerable.FirstOrDefault(layerEntries, entry => ReferenceEquals(entry.Panel, sender));
            if (item == null) {
                return;
            }

            // Clicking the active group again within 250 ms of lastLayerToggleReset only unchecks
            // the toggle, so the popup is not reopened straight after it closed.
            if (ReferenceEquals(activeLayerEntry, item) && (System.DateTime.UtcNow - lastLayerToggleReset).TotalMilliseconds < 250) {
                item.SecondToggle.IsChecked = false;
                return;
            }

            // Options are refreshed before the popup is refilled with the chosen group's title and
            // items and anchored to its panel.
            ClearExpandedOptions();
            activeLayerEntry = item;
            InfoPopupTitle.Text = item.Filter;
            InfoPopupItems.ItemsSource = item.Items;
            groupPopup.PlacementTarget = item.Panel;
            groupPopup.IsOpen = true;
            item.SecondToggle.IsChecked = true;
        }
        private void OnOptionButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Works only for buttons whose DataContext is an option item; anything else is
            // ignored.
            if (!((sender as FrameworkElement)?.DataContext is OptionItem tool)) {
                return;
            }

            // FirstOrDefault over the radio-to-option pairs yields a default pair with a null Key
            // when no radio has this option, hence the null check.
            RadioButton choice = System.Linq.Enumerable.FirstOrDefault(toolRadios, item => ReferenceEquals(item.Value, tool)).Key;
            if (choice == null) {
                return;
            }

            // Both popups close before the tool toggles, so the mode starts with no menu over the
            // map.
            itemsPopup.IsOpen = false;
            groupPopup.IsOpen = false;
            OnToolSelected(choice, e);
        }
        /// <summary>
        /// Asks every option in the tools list to raise change notices for all its properties; a
        /// null or differently typed ItemsSource gives nothing to refresh.
        /// </summary>
        internal void ClearExpandedOptions() {
            foreach (OptionItem item in (itemsList.ItemsSource as IEnumerable<OptionItem>) ?? Enumerable.Empty<OptionItem>()) {
                item.Option.NotifyAllProperties();
            }
        }
        /// <summary>
        /// The menu opens only when the tools toggle is visible, and the toggle is checked to
        /// match.
        /// </summary>
        internal void ShowToolsMenu() {
            if (ToolsToggle.Visibility != System.Windows.Visibility.Visible) {
                return;
            }

            itemsPopup.IsOpen = true;
            ToolsToggle.IsChecked = true;
        }
        private void OnToolsToggleClick(object sender, System.Windows.RoutedEventArgs e) {
            // Same 250 ms guard as the layer toggles, keyed on lastToolsToggleReset: a click right
            // after a reset only unchecks the toggle.
            if ((System.DateTime.UtcNow - lastToolsToggleReset).TotalMilliseconds < 250) {
                ToolsToggle.IsChecked = false;
                return;
            }

            // Otherwise the click flips the menu and the toggle mirrors its new state.
            itemsPopup.IsOpen = !itemsPopup.IsOpen;
            ToolsToggle.IsChecked = itemsPopup.IsOpen;
        }
        private void OnGroupExpanderClick(object sender, System.Windows.RoutedEventArgs e) {
            // Flips the expanded state of the group item bound to the clicked element; other
            // senders are ignored.
            if ((sender as FrameworkElement)?.DataContext is OptionItem group) {
                group.IsExpanded = !group.IsExpanded;
            }
        }
        /// <summary>
        /// Closes the tools menu as well and raises filterPopupClosed for any subscriber.
        /// </summary>
        private void OnFilterPopupClosed(object sender, System.Windows.RoutedEventArgs e) {
            itemsPopup.IsOpen = false;
            filterPopupClosed?.Invoke(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Closes the tools menu as well and raises mapPopupClosed for any subscriber.
        /// </summary>
        private void OnMapPopupClosed(object sender, System.Windows.RoutedEventArgs e) {
            itemsPopup.IsOpen = false;
            mapPopupClosed?.Invoke(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Toggles the mode bound to the sender radio: if that mode is on it ends, otherwise it
        /// starts. A sender matching no tool ends every mode, hides the selection overlay and stops
        /// distance measuring.
        /// </summary>
        private void OnToolSelected(object sender, System.Windows.RoutedEventArgs e) {
            if (ReferenceEquals(sender, routingDecisionsRadio)) {
                // This radio counts as on only while route mode is active in the Element mode; in
                // any other route mode a click starts Element mode instead of ending.
                if (IsRouteModeActive() && GetCurrentMode() == EditMode2.Element) {
                    EndEditMode();
                } else {
                    BeginEditMode(EditMode2.Element);
                }
            } else if (ReferenceEquals(sender, linkConnectorsRadio)) {
                if (IsEditing()) {
                    StopEditing();
                } else {
                    StartEditing();
                }
            } else if (ReferenceEquals(sender, vehicleInputsRadio)) {
                if (IsViewMode()) {
                    StopViewMode();
                } else {
                    StartViewMode();
                }
            } else if (GetModeForButton(sender) is EditKind mode && mode != EditKind.None) {
                if (GetEditKind() == mode) {
                    CancelEditKind();
                } else {
                    BeginEditKind(mode);
                }
            } else if (ReferenceEquals(sender, transitLinesRadio)) {
                if (IsBusModeEnabled()) {
                    DeactivateBusMode();
                } else {
                    ActivateBusMode();
                }
            } else if (ReferenceEquals(sender, conflictAreasRadio)) {
                if (IsEditing3()) {
                    StopEditing2();
                } else {
                    StartEditing2();
                }
            } else if (ReferenceEquals(sender, priorityRulesRadio)) {
                if (IsPriorityEditing()) {
                    StopPriorityEditing();
                } else {
                    StartPriorityEditing();
                }
            } else if (ReferenceEquals(sender, travelTimeRadio)) {
                if (HasPendingChanges()) {
                    DeactivateLinkMode();
                } else {
                    ActivateLinkMode();
                }
            } else if (ReferenceEquals(sender, nodesRadio)) {
                // Nodes, obstacles and sections share ExitEditMode to leave their mode, so each
                // can only be told apart by its own Is check.
                if (IsNodeMode()) {
                    ExitEditMode();
                } else {
                    BeginNodeEdit();
                }
            } else if (ReferenceEquals(sender, obstaclesRadio)) {
                if (IsObstacleMode()) {
                    ExitEditMode();
                } else {
                    BeginObstacleEdit();
                }
            } else if (ReferenceEquals(sender, sectionsRadio)) {
                if (IsSectionMode()) {
                    ExitEditMode();
                } else {
                    BeginSectionEdit();
                }
            } else {
                ResetToolChecks();
                HideSelectionOverlay();
                DistanceMeasurementToolDeactivate();
            }
            // Radios are recomputed from the real mode state, not left as clicked, so a mode that
            // failed to start shows unchecked; focus then returns to the view.
            RefreshToolChecks();
            Focus();
        }
        /// <summary>
        /// Ends every mode a toolbar radio can start, including the shared ExitEditMode for nodes,
        /// obstacles and sections.
        /// </summary>
        private void ResetToolChecks() {
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            ExitEditMode();
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();
        }
        /// <summary>
        /// Clears results, drafts, selection, any drag, overlay, measuring and drawing before
        /// ending the modes.
        /// </summary>
        internal void ResetAllState() {
            ClearResult();
            ResetRouteDraft();
            ResetSelection2();
            CancelDrag();
            HideSelectionOverlay();
            DistanceMeasurementToolDeactivate();
            GetListGuard().CancelDrawing();
            ResetToolChecks();
        }
        /// <summary>
        /// Passing true clears results, ends all modes, closes the group popup and disables the
        /// tool panel; false only enables the panel again. The radios are refreshed in both cases.
        /// </summary>
        internal void SetEnabledState(bool value) {
            if (value) {
                ClearResult();
                ResetToolChecks();
                groupPopup.IsOpen = false;
            }

            itemsPanel.IsEnabled = !value;
            RefreshToolChecks();
        }
        private void RefreshToolChecks() {
            // Returns while ToolbarRadio1 is null, so no radio is touched before the elements
            // exist.
            if (ToolbarRadio1 == null) {
                return;
            }

            // The default radio is checked only when no mode, busy state or measurement is active.
            ToolbarRadio1.IsChecked = !(IsRouteModeActive() || IsEditing() || IsViewMode() || HasEditKind() || IsEditing2() || HasPendingChanges() || IsPriorityEditing() || IsEditing3() || IsBusModeEnabled() || IsBusy() || IsMeasuring);
            routingDecisionsRadio.IsChecked = IsRouteModeActive() && GetCurrentMode() == EditMode2.Element;
            vehicleInputsRadio.IsChecked = IsViewMode();
            // The radio-to-kind pairs here must match GetModeForButton, or a clicked tool would
            // show the wrong radio checked.
            signalHeadsRadio.IsChecked = GetEditKind() == EditKind.a;
            stopSignsRadio.IsChecked = GetEditKind() == EditKind.b;
            desiredSpeedRadio.IsChecked = GetEditKind() == EditKind.d;
            reducedSpeedRadio.IsChecked = GetEditKind() == EditKind.c;
            detectorsRadio.IsChecked = GetEditKind() == EditKind.e;
            queueCountersRadio.IsChecked = GetEditKind() == EditKind.f;
            dataCollectionRadio.IsChecked = GetEditKind() == EditKind.g;
            parkingLotsRadio.IsChecked = GetEditKind() == EditKind.h;
            busStopsRadio.IsChecked = GetEditKind() == EditKind.i;
            vehicleAttributesRadio.IsChecked = GetEditKind() == EditKind.k;
            pavementMarkingsRadio.IsChecked = GetEditKind() == EditKind.j;
            nodesRadio.IsChecked = IsNodeMode();
            sectionsRadio.IsChecked = IsSectionMode();
            obstaclesRadio.IsChecked = IsObstacleMode();
            travelTimeRadio.IsChecked = HasPendingChanges();
            priorityRulesRadio.IsChecked = IsPriorityEditing();
            conflictAreasRadio.IsChecked = IsEditing3();
            transitLinesRadio.IsChecked = IsBusModeEnabled();
            linkConnectorsRadio.IsChecked = IsEditing();
            // Must run after the radios are set: layer groups and the info card both read the
            // IsChecked values just written.
            RefreshLayerItems();
            RefreshInfoPanel2();
        }
        private void RefreshInfoPanel2() {
            if (InfoCard == null) {
                return;
            }

            string text = null;
            string valueHDL = null;
            System.Windows.Media.ImageSource image = null;
            // The card describes the first checked radio found among the summary keys; when none
            // is checked, a busy view gets its own text and image, and otherwise the card is
            // collapsed.
            RadioButton choice = System.Linq.Enumerable.FirstOrDefault(toolTipSummaries.Keys.OfType<RadioButton>(), button => button.IsChecked == true);
            if (choice != null) {
                text = toolTipSummaries[choice].Key;
                valueHDL = toolTipSummaries[choice].Value;
                image = (choice.Content as Image)?.Source;
            } else if (IsBusy()) {
                text = ResourceStrings.GetString(752051516);
                valueHDL = ResourceStrings.GetString(752051503);
                image = TryFindResource(ResourceStrings.GetString(752051561)) as System.Windows.Media.ImageSource;
            }

            InfoCard.Visibility = text == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (text == null) {
                return;
            }

            // Showing the card reruns its sizing, since the legend may have changed since the last
            // layout pass.
            LayoutDropdown();
            InfoCardImage.Source = image;
            InfoCardTitle.Inlines.Clear();
            // The title is a semibold run followed by a grey run holding the separator and the
            // description, with one substring of the description replaced.
            InfoCardTitle.Inlines.Add(new System.Windows.Documents.Run(text) { FontWeight = System.Windows.FontWeights.SemiBold });
            InfoCardTitle.Inlines.Add(new System.Windows.Documents.Run(ResourceStrings.GetString(752349556) + valueHDL.Replace(ResourceStrings.GetString(752247415), ResourceStrings.GetString(752051524))) { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 107, 125)) });
        }
        /// <summary>
        /// Syncs each layer group with its radios, then flags which options have a tool radio.
        /// </summary>
        private void RefreshLayerItems() {
            if (layerEntries == null) {
                return;
            }

            foreach (LayerEntry item in layerEntries) {
                RadioButton choice = System.Linq.Enumerable.FirstOrDefault(item.RadioButtons, radio => radio.IsChecked == true);
                if (choice != null) {
                    // With no checked radio the group keeps its last lead radio, so its icon still
                    // shows the most recently used tool.
                    item.FirstRadio = choice;
                }

                item.Toggle.IsChecked = choice != null;
                item.Icon.Source = (item.FirstRadio.Content as Image)?.Source;
                // SecondRadio records the radio whose tooltip was last copied, so the tooltip is
                // reassigned only when the lead radio changes; it then shows for 30000 ms, i.e. 30
                // seconds.
                if (!ReferenceEquals(item.SecondRadio, item.FirstRadio) && GetToolTip(item.FirstRadio) is ToolTip toolTip) {
                    item.Toggle.ToolTip = toolTip;
                    ToolTipService.SetShowDuration(item.Toggle, 30000);
                    item.SecondRadio = item.FirstRadio;
                }
            }

            foreach (OptionItem item in optionItems) {
                // True when any radio pair has this option as its value, whatever that radio's
                // checked state.
                item.IsToolActive = System.Linq.Enumerable.Any(toolRadios, option => ReferenceEquals(option.Value, item));
            }
        }
        /// <summary>
        /// Maps a tool radio to its edit kind, returning None for any other sender; the pairs must
        /// agree with RefreshToolChecks.
        /// </summary>
        private EditKind GetModeForButton(object sender) {
            if (ReferenceEquals(sender, signalHeadsRadio)) {
                return EditKind.a;
            }

            if (ReferenceEquals(sender, stopSignsRadio)) {
                return EditKind.b;
            }

            if (ReferenceEquals(sender, desiredSpeedRadio)) {
                return EditKind.d;
            }

            if (ReferenceEquals(sender, reducedSpeedRadio)) {
                return EditKind.c;
            }

            if (ReferenceEquals(sender, detectorsRadio)) {
                return EditKind.e;
            }

            if (ReferenceEquals(sender, queueCountersRadio)) {
                return EditKind.f;
            }

            if (ReferenceEquals(sender, dataCollectionRadio)) {
                return EditKind.g;
            }

            if (ReferenceEquals(sender, parkingLotsRadio)) {
                return EditKind.h;
            }

            if (ReferenceEquals(sender, busStopsRadio)) {
                return EditKind.i;
            }

            if (ReferenceEquals(sender, vehicleAttributesRadio)) {
                return EditKind.k;
            }

            return ReferenceEquals(sender, pavementMarkingsRadio) ? EditKind.j : EditKind.None;
        }
        internal static bool HasGeoapifyKey() {
            // A missing or whitespace-only key counts as absent.
            return !string.IsNullOrWhiteSpace(VHelper.Properties.Settings.Default.GeoapifyMapsKey);
        }
        internal bool IsLegendVisible() {
            return legendVisible;
        }
        private void SetLegendVisible(bool value) {
            legendVisible = value;
        }
        internal bool IsInfoVisible() {
            return infoVisible;
        }
        private void SetInfoVisible(bool value) {
            infoVisible = value;
        }
        /// <summary>
        /// Lock-free add: if another thread changes refreshRequested between the read and the
        /// CompareExchange, the loop retries with the newer list so no handler is lost.
        /// </summary>
        internal void AddRefreshRequested(System.EventHandler handler) {
            System.EventHandler handler2 = refreshRequested;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref refreshRequested, value, handler3);
            } while (handler2 != handler3);
        }
        /// <summary>
        /// Same retry loop as the add, using Delegate.Remove; removing a handler that is not
        /// subscribed leaves the list unchanged.
        /// </summary>
        internal void RemoveRefreshRequested(System.EventHandler handler) {
            System.EventHandler handler2 = refreshRequested;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref refreshRequested, value, handler3);
            }
            while (handler2 != handler3);
        }
        /// <summary>
        /// Hidden rather than Collapsed keeps each panel's layout space while nothing is drawn; the
        /// map layer is cleared too.
        /// </summary>
        internal void ResetViews() {
            SetLegendVisible(false);
            SetInfoVisible(true);
            legendPanel.Visibility = System.Windows.Visibility.Hidden;
            infoPanel.Visibility = System.Windows.Visibility.Hidden;
            ToolbarBorder.Visibility = System.Windows.Visibility.Hidden;
            ZoomPanel.Visibility = System.Windows.Visibility.Hidden;
            ApplyMapLayer(null);
        }
        /// <summary>
        /// Chooses the map layer whose Text equals mapLayer; null or empty means no layer.
        /// </summary>
        internal void ApplyMapLayer(string mapLayer) {
            // This particular layer needs a Geoapify key, so without one the map falls back to no
            // layer.
            if (mapLayer == ResourceStrings.GetString(752051529) && !HasGeoapifyKey()) {
                mapLayer = null;
            }
            // First throws InvalidOperationException if no menu layer has the given Text.
            MapView.MapLayer = string.IsNullOrEmpty(mapLayer) ? null : System.Linq.Enumerable.First(LayersMenu.MapLayers, layer => mapLayer == layer.Text).Layer;
            if (MapView.MapLayer != null) {
                MapView.MapLayer.Visibility = System.Windows.Visibility.Visible;
            }
            // The stored background brush is reapplied whatever layer was chosen.
            MapView.Background = mapBackground;
        }
        /// <summary>
        /// Copies centre, zoom and heading from another view, assigning only values that differ;
        /// suppressViewportChanged stays raised for the whole copy and is cleared in finally even
        /// if a setter throws.
        /// </summary>
        internal void SyncMapViewFrom(NetworkMapView source) {
            suppressViewportChanged = true;
            try {
                if (MapView.Center.Latitude != source.MapView.Center.Latitude || MapView.Center.Longitude != source.MapView.Center.Longitude) {
                    // A new Location is built from the source's coordinates rather than reusing
                    // the source's Center object.
                    MapView.Center = new MapControl.Location(source.MapView.Center.Latitude, source.MapView.Center.Longitude);
                }

                if (MapView.ZoomLevel != source.MapView.ZoomLevel) {
                    MapView.ZoomLevel = source.MapView.ZoomLevel;
                }

                if (MapView.Heading != source.MapView.Heading) {
                    MapView.Heading = source.MapView.Heading;
                }
            } finally {
                suppressViewportChanged = false;
            }
        }
        public bool IsBusy() {
            return isBusy;
        }
        private void SetBusyFlag(bool value) {
            isBusy = value;
        }
        /// <summary>
        /// Lock-free add to visibilityChanged, retrying until no other thread changed the list
        /// mid-update.
        /// </summary>
        public void AddStateChanged2(System.EventHandler handler) {
            System.EventHandler handler2 = visibilityChanged;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, value, handler3);
            }
            while (handler2 != handler3);
        }
        /// <summary>
        /// Lock-free removal from visibilityChanged with the same retry loop.
        /// </summary>
        public void RemoveStateChanged(System.EventHandler handler) {
            System.EventHandler handler2 = visibilityChanged;
            System.EventHandler handler3;
            do {
                handler3 = handler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(handler3, handler);
                handler2 = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, value, handler3);
            }
            while (handler2 != handler3);
        }
        public VHelper.VISSIMNetwork CurrentNetwork() {
            // Null when no visual builder has been set.
            return Builder()?.Network;
        }
        public VHelper.VISSIMVisualBuilder Builder() {
            return visualBuilder;
        }
        public void SetVisualBuilder(VHelper.VISSIMVisualBuilder value) {
            visualBuilder = value;
        }
        public void ClearSearchText() {
            SubDetailText.Text = string.Empty;
        }
        /// <summary>
        /// Wraps a ref-based call; the result starts as null and stays null unless
        /// GetBehaviorValueAside assigns it.
        /// </summary>
        private object GetBehaviorValue(object attribute) {
            object result = default(object);
            GetBehaviorValueAside(attribute, ref result);
            return result;
        }
        /// <summary>
        /// The visual starts as null and stays null unless BuildBehaviorVisualAside assigns one.
        /// </summary>
        private System.Windows.Media.DrawingVisual BuildBehaviorVisual(double renderResolution) {
            System.Windows.Media.DrawingVisual result = default(System.Windows.Media.DrawingVisual);
            BuildBehaviorVisualAside(renderResolution, ref result);
            return result;
        }


        /// <summary>
        /// A new brush is made and assigned only when the saved color differs, so repeated calls
        /// with no change leave the map alone.
        /// </summary>
        public void UpdateBackground() {
            if (mapBackground.Color != VHelper.Properties.Settings.Default.NetworkBackgroundColor) {
                mapBackground = new System.Windows.Media.SolidColorBrush(VHelper.Properties.Settings.Default.NetworkBackgroundColor);
                MapView.Background = mapBackground;
            }
        }
        /// <summary>
        /// The visual starts as null and stays null unless BuildMainVisualAside assigns one.
        /// </summary>
        public System.Windows.Media.DrawingVisual BuildMainVisual(VHelper.VISSIMNetwork network, ViewOptions options, VHelper.VHelperFile file, bool suppressSelectionPathHighlights) {
            System.Windows.Media.DrawingVisual result = default(System.Windows.Media.DrawingVisual);
            BuildMainVisualAside(network, options, file, suppressSelectionPathHighlights, ref result);
            return result;
        }

        internal void RebuildLegend(VHelper.VISSIMNetwork network) {
            RebuildLegendAside(network);
        }
    }
}
