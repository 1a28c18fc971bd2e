/*
 * Runs the map's connector-editing mode and its vehicle-input view mode. Mouse and key handlers
 * decide whether a press grabs a polyline vertex, drags a whole connector, or selects an input.
 * They keep that gesture in routeState and a few fields until mouse-up, then hand a snapshot to
 * the publishing helpers. Entering either mode first shuts down the other tools it calls, and
 * leaving releases capture, cursor and drag state. Most state changes end by redrawing the overlay
 * and RefreshInfoPanel, which picks the panel's title and detail from the current drag, mode and
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Views
{
    public sealed partial class NetworkMapView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private void SetStatusText(string a)
        {
            // Only the first character is upper-cased, using the current culture, so "moved"
            // becomes "Moved". Null or empty text is stored unchanged.
            this.pendingNote = string.IsNullOrEmpty(a) ? a : System.Char.ToUpper(a[0], System.Globalization.CultureInfo.CurrentCulture).ToString() + a.Substring(1);
            this.RefreshInfoPanel();
        }
        /// <summary>
        /// Picks one source for the info panel in priority order: a grabbed vertex, then the helper
        /// chain, then editing mode, then route or decision selection.
        /// </summary>
        private void RefreshInfoPanel()
        {
            if (this.infoBorder == null) { return; }
            // The out values are read before any early return but are used only in the last
            // branch.
            this.TryGetSelectedDecision(out var a, out var b);
            if (this.HasSelectedPoint())
            {
                this.infoBorder.Visibility = System.Windows.Visibility.Visible;
                this.StatusTitle.Text = ResourceStrings.GetString(752036753);
                this.DetailText.Text = this.pendingNote ?? string.Empty;
                return;
            }
            // The || chain short-circuits, so the first helper that returns true owns the panel
            // and the later ones do not run. Reordering the chain changes which panel wins.
            if (this.UpdateInputStatus() || this.ShowSelectionHeader() || this.UpdateInfoPanel() || this.UpdateInfoPanel2() || this.UpdateStatusPanel() || this.UpdateConflictPanel() || this.UpdateInfoPanel3())
            {
                return;
            }
            if (this.IsEditing())
            {
                var x = this.GetSelectedConnector();
                this.infoBorder.Visibility = System.Windows.Visibility.Visible;
                // With no connector selected a placeholder title is shown. Otherwise a prefix that
                // depends on whether the connector is a VISSIMConnector is followed by its ID.
                this.StatusTitle.Text = x == null ? ResourceStrings.GetString(752235653) : ((x is VISSIMConnector ? ResourceStrings.GetString(752285956) : ResourceStrings.GetString(752228448)) + x.ID.ToString(System.Globalization.CultureInfo.CurrentCulture));
                // A non-null defaultText overrides both connector-dependent hints.
                this.DetailText.Text = (this.defaultText ?? (x == null ? ResourceStrings.GetString(752036616) : ResourceStrings.GetString(752036750)));
            }
            else
            {
                // The panel stays visible outside editing only in route mode or while a routing
                // decision is selected. Otherwise it collapses and nothing else is written.
                var z = this.IsRouteModeActive() || (a != null);
                this.infoBorder.Visibility = z ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (!z) { return; }
                // There are three titles. A selected link end shows the decision ID, the end ID
                // and the end link's description. A decision alone shows its start link and route
                // count, with a separate singular string when Routes.Count is exactly 1. With
                // neither, a generic title is shown.
                this.StatusTitle.Text = b != null ? string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752035848), a.ID, b.ID, DescribeConnectorId(this.CurrentNetwork().GetRoad(b.EndLinkID), b.EndLinkID)) : a != null ? string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752035894), a.ID, a.StartLinkID, a.Routes.Count == 1 ? ResourceStrings.GetString(752035866) : (a.Routes.Count.ToString() + ResourceStrings.GetString(752313940))) : ResourceStrings.GetString(752036050);
                // A pending note from a drag or message takes precedence over the state hint.
                this.DetailText.Text = (this.pendingNote ?? this.DescribeLinkState(a, b));
            }
        }
        private string DescribeLinkState(RoutingDecision a, LinkEnd b)
        {
            // Outside route mode there is one fixed hint. In route mode the most specific
            // selection wins: link end, then decision, then nothing.
            return this.IsRouteModeActive() ? (b != null ? ResourceStrings.GetString(752035939) : (a != null ? ResourceStrings.GetString(752036330) : ResourceStrings.GetString(752036217))) : ResourceStrings.GetString(752037605);
        }
        private string DescribeNearestLink(LinkLocation a)
        {
            // The link description is followed by a separator and then the distance.
            var lxl = DescribeConnectorId(a.GetLink(), 0L) + ResourceStrings.GetString(752037385);
            // The network's own formatter is preferred. When no route network exists, the raw
            // number is formatted with the resource format string.
            string result = this.GetRouteNetwork()?.FormatDistance(a.Distance);
            return lxl + (result ?? a.Distance.ToString(ResourceStrings.GetString(752311845), System.Globalization.CultureInfo.CurrentCulture));
        }
        private static string DescribeConnectorId(VISSIMLinkConnector a, long b)
        {
            // When a is null, b supplies the ID and the non-VISSIMConnector prefix is used,
            // because null fails the type test. For example, (null, 42) gives that prefix followed
            // by "42".
            return (a is VISSIMConnector ? ResourceStrings.GetString(752117425) : ResourceStrings.GetString(752116045)) + (a?.ID ?? b).ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        private void PublishMessage(string a)
        {
            // Empty messages are not raised, but the panel is still refreshed so it reflects the
            // current state.
            if (!string.IsNullOrEmpty(a)) { this.messageRaised?.Invoke(this, a); }
            this.RefreshInfoPanel();
        }
        private void WireEventHandlers()
        {
            // Subscribes to app-state changes and to load and unload, where the unload handler can
            // detach what the load handler attached.
            AppState.AddChangedHandler(new System.EventHandler(this.OnHostReset)); this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoadedSubscribe); this.Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloadedUnsubscribe);
        }
        private void OnHostReset(object sender, System.EventArgs e)
        {
            // An app-state change can invalidate the selected connector, so any drag and vertex
            // hover are dropped before redrawing.
            this.ResetSelection2();
            this.routeState.HoveredVertexIndex = -1;
            this.RefreshOverlay();
        }

        internal bool IsEditing()
        {
            return this.isEditing;
        }
        private void SetEditing(bool a)
        {
            this.isEditing = a;
        }
        internal void AddEditingStartedHandler(System.EventHandler a)
        {
            // Lock-free add: the loop reads the current delegate and builds the combined list. It
            // swaps that list in only if the field still holds the value that was read, and
            // otherwise retries with the newer value so concurrent adds are not lost.
            var b = this.editingStarted;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Combine(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.editingStarted, d, x);
            } while (b != x);
        }
        internal void RemoveEditingStartedHandler(System.EventHandler a)
        {
            // Same compare-and-swap loop as the add, using Delegate.Remove. Removing a handler
            // that is not present leaves the list unchanged.
            var b = this.editingStarted;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Remove(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.editingStarted, d, x);
            } while (b != x);
        }
        internal void StartEditing()
        {
            // Does nothing if editing is already on or no route network is loaded.
            if (this.IsEditing() || this.GetRouteNetwork() == null) { return; }
            // Every other tool, view mode included, is shut down before the flag is set so their
            // leftover state cannot compete with editing input.
            this.EndEditMode();
            this.StopViewMode();
            this.CancelEditKind();
            this.ExitEditMode();
            this.DeactivateLinkMode();
            this.StopPriorityEditing();
            this.StopEditing2();
            this.DeactivateBusMode();
            this.HideSelectionOverlay();
            this.DistanceMeasurementToolDeactivate();
            this.GetListGuard().CancelDrawing();
            this.SetEditing(true);
            this.RefreshOverlay();
            this.RefreshToolChecks();
            // The event is raised only after the overlay and tool checks are refreshed, so
            // listeners see the new state.
            this.editingStarted?.Invoke(this, System.EventArgs.Empty);
            // Focus is taken so keyboard input such as Delete and Escape reaches this control.
            this.Focus();
        }
        internal void StopEditing()
        {
            if (!this.IsEditing()) { return; }
            // Drags and the route draft are cleared before the flag drops, while editing state is
            // still consistent.
            this.ResetSelection2();
            this.ResetRouteDraft();
            this.SetEditing(false);
            this.routeState.HoveredVertexIndex = -1;
            // A null cursor lets the map fall back to its inherited cursor.
            this.MapView.Cursor = null;
            this.RefreshOverlay();
            this.RefreshToolChecks();
        }

        private VISSIMLinkConnector GetSelectedConnector()
        {
            var a = AppState.GetTick();
            // The selected connector is the road whose ID equals AppState.GetTick(). It is
            // returned only when that ID is non-zero, the info view is hidden and editing is on,
            // and it is null if there is no current network.
            return (a != 0L && !this.IsInfoVisible() && this.IsEditing()) ? this.CurrentNetwork()?.GetRoad(a) : null;
        }
        private bool HasSelectedPoint()
        {
            // DraggedVertexIndex is -1 whenever no vertex is grabbed, and ResetSelection2 restores
            // that value.
            return this.routeState.DraggedVertexIndex >= 0;
        }
        private int FindNearestCenterPoint(System.Windows.Point a)
        {
            // -1 means no center point is near enough. The helper overwrites result only on a hit.
            int result = -1;
            FindNearestCenterPointAside(a, ref result);
            return result;
        }
        private bool HandleMouseDown2(System.Windows.Input.MouseButtonEventArgs a)
        {
            // A vertex hit takes priority over starting a whole-connector drag.
            var x = this.FindNearestCenterPoint(a.GetPosition(this.OverlayLayer)); if (x < 0) { return this.TrySelectConnector(a); }
            this.Focus();
            // The vertex's original position is saved at press time so mouse-up can report where
            // it came from.
            this.routeState.DraggedVertexIndex = x; this.routeState.DraggedVertexPosition = this.GetSelectedConnector().GetPolyline()[x];
            this.dragStart = a.GetPosition(this.MapView); this.hasDragged = false;
            // The mouse is captured so moves and the release still arrive if the pointer leaves
            // the map.
            this.MapView.CaptureMouse();
            a.Handled = true;
            this.UpdateStatusInfo(); this.RefreshOverlay();
            return true;
        }
        private bool HandleMouseMove(System.Windows.Input.MouseEventArgs a)
        {
            // There are three states in order: a whole-connector drag, a vertex drag, and plain
            // hover.
            var b = a.GetPosition(this.OverlayLayer); if (this.draggedConnector != null) { this.DragConnector(a, b); return true; }
            if (this.HasSelectedPoint())
            {
                // Drag starts after 5 units of travel from the press. Pressing at (100,100) and
                // moving to (103,104) gives length 5 and starts a drag, while (102,103) gives
                // about 3.6 and still counts as a click. Once set, hasDragged stays true until
                // reset.
                if (this.dragStart.HasValue && (a.GetPosition(this.MapView) - this.dragStart.Value).Length >= 5) { this.hasDragged = true; }
                if (this.hasDragged && this.OverlayLayer.TryTransformToLocal(b, out var x))
                {
                    this.SnapDraggedPointAside(b, x);
                    this.UpdateStatusInfo(); this.RefreshOverlay();
                }
                return true;
            }
            // Hover is skipped while the left button is held or when no connector is selected.
            // Returning false lets other handlers process the move.
            if (a.LeftButton == System.Windows.Input.MouseButtonState.Pressed || this.GetSelectedConnector() == null) { return false; }
            var d = this.FindNearestCenterPoint(b);
            // The overlay is redrawn only when the hovered vertex changes, including the change to
            // -1.
            if (d != this.routeState.HoveredVertexIndex) { this.routeState.HoveredVertexIndex = d; this.RefreshOverlay(); }
            if (d < 0) { return false; }
            this.MapView.Cursor = System.Windows.Input.Cursors.SizeAll;
            return true;
        }
        /// <summary>
        /// The drag values are copied into locals before ResetSelection2, because it sets the
        /// indices back to -1 and clears hasDragged.
        /// </summary>
        private bool HandleMouseUp(System.Windows.Input.MouseButtonEventArgs a)
        {
            if (this.draggedConnector != null) { this.CompleteConnectorDrag(a); return true; }
            if (!this.HasSelectedPoint()) { return false; }
            var b = this.hasDragged;
            var x = this.GetSelectedConnector();
            var d = this.routeState.DraggedVertexIndex;
            var i = this.routeState.DragTargetIndex;
            var j = this.routeState.DraggedVertexPosition;
            this.ResetSelection2();
            a.Handled = true;
            // hasDragged is passed along so the helper can tell a plain click from a real move.
            this.PublishPointMoveAside(b, x, d, i, j);
            return true;
        }
        private bool TrySelectConnector(System.Windows.Input.MouseButtonEventArgs a)
        {
            // Connector dragging needs editing mode, a route network, a current network in the new
            // XML format, and a single click. Double clicks fall through.
            if (!this.IsEditing() || this.GetRouteNetwork() == null || this.CurrentNetwork() == null || !this.CurrentNetwork().IsNewXMLFormat || a.ClickCount > 1) { return false; }
            var b = a.GetPosition(this.OverlayLayer);
            var x = this.FindLinkConnector(b, false);
            // Links that are VISSIMConnector instances cannot be dragged. The overlay-local press
            // point becomes the anchor that later offsets are measured from.
            if (x.IsEmpty() || x.GetLink() is VISSIMConnector || !this.OverlayLayer.TryTransformToLocal(b, out var @do)) { return false; }
            this.Focus();
            // Selects the link only if it is not already the selected one, so repeated presses do
            // not re-run the selection.
            if (AppState.GetTick() != x.GetLink().ID) { this.ShowLinkIdAsync(x.GetLink().ID); }
            this.draggedConnector = x.GetLink();
            this.dragOffset = @do;
            this.dragStart = a.GetPosition(this.MapView);
            this.hasDragged = false;
            this.MapView.CaptureMouse();
            a.Handled = true;
            return true;
        }
        private void DragConnector(System.Windows.Input.MouseEventArgs a, System.Windows.Point b)
        {
            if (this.dragStart.HasValue && (a.GetPosition(this.MapView) - this.dragStart.Value).Length >= 5) { this.hasDragged = true; }
            if (!this.hasDragged || !this.OverlayLayer.TryTransformToLocal(b, out var x)) { return; }
            // The offset is the current local point minus the press point. Pressing at (10,10) and
            // moving to (13,14) gives (3,4), and its length 5 is shown through FormatDistance.
            var d = x - this.dragOffset;
            // The offset is stored in routeState, where the overlay draws the moved connector
            // preview.
            this.routeState.ConnectorDragOffset = d;
            this.MapView.Cursor = System.Windows.Input.Cursors.SizeAll;

            this.pendingNote = string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752037500), this.draggedConnector.ID, this.FormatDistance(d.Length));
            this.RefreshOverlay(); this.RefreshInfoPanel();
        }
        private void CompleteConnectorDrag(System.Windows.Input.MouseButtonEventArgs a)
        {
            var b = this.draggedConnector;
            var x = this.hasDragged;
            // Defaults to a zero vector when the drag never passed the threshold and no offset was
            // stored.
            var d = this.routeState.ConnectorDragOffset.GetValueOrDefault();
            // The state is cleared before publishing, so the publish helper sees a finished drag.
            this.CancelConnectorDrag();
            a.Handled = true;
            this.PublishConnectorMoveAside(x, b, d);
        }
        private void CancelConnectorDrag()
        {
            // Returns early when no connector drag is active, so it can be called unconditionally.
            if (this.draggedConnector == null) { return; }
            this.draggedConnector = null;
            this.routeState.ConnectorDragOffset = null;
            this.dragStart = null;
            this.hasDragged = false;
            if (this.MapView.IsMouseCaptured) { this.MapView.ReleaseMouseCapture(); }
            this.MapView.Cursor = null;

            // Clears the distance note set by DragConnector.
            this.pendingNote = null;
            this.RefreshOverlay();
        }
        private void ResetSelection2()
        {
            // Any connector drag is cancelled first. The vertex state is reset only if a vertex is
            // actually grabbed.
            this.CancelConnectorDrag();
            if (!this.HasSelectedPoint()) { return; }
            this.routeState.DraggedVertexIndex = -1;
            this.routeState.DragTargetIndex = -1;
            this.dragStart = null;
            this.hasDragged = false;
            if (this.MapView.IsMouseCaptured) { this.MapView.ReleaseMouseCapture(); }

            this.pendingNote = null;
            this.RefreshOverlay();
        }
        private bool HandleEditKeyDown(System.Windows.Input.KeyEventArgs a)
        {
            //删除
            if (a.Key == System.Windows.Input.Key.Delete && this.IsEditing() && System.Windows.Input.Keyboard.Modifiers == default && !this.InputBox.IsKeyboardFocusWithin && !this.HasSelectedPoint() && this.draggedConnector == null)
            {
                // Delete acts only with no modifiers, when the input box does not have focus, and
                // when no drag is in progress.
                this.DeleteSelectedConnector(); a.Handled = true; return true;
            }
            if (a.Key != System.Windows.Input.Key.Escape || !this.IsEditing()) { return false; }
            // Escape works in layers: the first press cancels a drag, and a press with no drag
            // leaves editing.
            if (this.HasSelectedPoint() || this.draggedConnector != null) { this.ResetSelection2(); } else { this.StopEditing(); }
            a.Handled = true; return true;
        }
        internal void DeleteSelectedConnector()
        {
            // A tick of 0 means nothing is selected, so a message is shown instead of deleting.
            var a = AppState.GetTick(); if (a == 0L || this.GetRouteNetwork() == null) { this.PublishMessage(ResourceStrings.GetString(752037775)); return; }
            this.ApplyLinkSelection(new[] { a });
        }
        internal void ShowLinkDialog(LinkGeometry a, System.Windows.Point b)
        {
            ShowLinkDialogAside(a, b);
        }
        internal void HandleConnectorClick(VISSIMLinkConnector a, System.Windows.Point b)
        {
            // The screen point is converted to overlay-local coordinates. If the transform fails
            // the click is ignored.
            if (this.OverlayLayer.TryTransformToLocal(b, out var x)) { this.ReportConnectorAt(a, x); }

        }
        internal void ReportConnectorAt(VISSIMLinkConnector a, System.Windows.Point b)
        {
            ReportConnectorAtAside(a, b);
        }
        internal void ShowLinkIdAsync(long a)
        {
            // The tick and count are set at once so GetSelectedConnector sees the new link
            // immediately. The rest is deferred to ContextIdle so it runs after pending input and
            // layout work.
            AppState.SetTick(a); AppState.SetCount(0); this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.ShowLinkIdAsyncAside(a);
                this.ApplyLinkSelection(new[] { a });
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        private void UpdateStatusInfo()
        {
            UpdateStatusInfoAside();
        }
        private string FormatDistance(double a)
        {
            string result = this.GetRouteNetwork()?.FormatDistance(a);
            // Without a route network, the fallback adds a unit suffix after the formatted number.
            return result ?? (a.ToString(ResourceStrings.GetString(752311845), System.Globalization.CultureInfo.CurrentCulture) + ResourceStrings.GetString(752128433));
        }

        internal bool IsViewMode()
        {
            return this.isViewMode;
        }
        private void SetViewMode(bool a)
        {
            this.isViewMode = a;
        }
        internal long GetSelectedInputId()
        {
            return this.focusedDecisionId;
        }
        internal void AddSelectionChangedHandler2(System.EventHandler a)
        {
            var b = this.selectionChanged2;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Combine(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.selectionChanged2, d, x);
            } while (b != x);
        }
        internal void RemoveSelectionChangedHandler2(System.EventHandler a)
        {
            var b = this.selectionChanged2;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Remove(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.selectionChanged2, d, x);
            } while (b != x);
        }
        internal void AddModeEnteredHandler(System.EventHandler a)
        {
            var b = this.modeEntered;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Combine(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.modeEntered, d, x);
            } while (b != x);
        }
        internal void RemoveModeEnteredHandler(System.EventHandler a)
        {
            var b = this.modeEntered;
            System.EventHandler x;
            do
            {
                x = b;
                var d = (System.EventHandler)System.Delegate.Remove(x, a);
                b = System.Threading.Interlocked.CompareExchange(ref this.modeEntered, d, x);
            } while (b != x);
        }
        internal void StartViewMode()
        {
            // Mirrors StartEditing but stops editing instead of view mode.
            if (this.IsViewMode() || this.GetRouteNetwork() == null) { return; }
            this.EndEditMode();
            this.StopEditing();
            this.CancelEditKind();
            this.ExitEditMode();
            this.DeactivateLinkMode();
            this.StopPriorityEditing();
            this.StopEditing2();
            this.DeactivateBusMode();
            this.HideSelectionOverlay();
            this.DistanceMeasurementToolDeactivate();
            this.GetListGuard().CancelDrawing();
            this.SetViewMode(true);
            // Overlay mouse handling is suppressed and highlights and hover are cleared, so
            // edit-time feedback does not linger.
            this.OverlayLayer.SetMouseSuppressed(true);
            this.ClearHighlights(null);
            this.ClearLinkHover();
            this.RefreshOverlay();
            this.RefreshToolChecks();
            this.modeEntered?.Invoke(this, System.EventArgs.Empty);
            this.Focus();
        }
        internal void StopViewMode()
        {
            if (!this.IsViewMode()) { return; }
            // Any captured gesture is ended first so capture is released before the flag drops.
            this.EndViewPan();
            this.SetViewMode(false);
            this.OverlayLayer.SetMouseSuppressed(false);
            this.MapView.Cursor = null;
            this.ClearLinkHover();
            this.RefreshOverlay();
            this.RefreshToolChecks();
        }
        internal void SetSelectedInputId(long a)
        {
            // Returns when the ID is unchanged, so the event fires only on a real change. 0 means
            // no input is selected.
            if (a == this.focusedDecisionId) { return; }
            this.focusedDecisionId = a;
            this.RefreshOverlay();
            this.selectionChanged2?.Invoke(this, System.EventArgs.Empty);
        }
        private VISSIMLinkConnector FindVehicleInputLink(long a, out VehicleInput b)
        {
            // An ID of 0 or a missing network yields null for both out and return. Otherwise the
            // first input with a matching ID is used.
            b = a == 0L || this.CurrentNetwork() == null ? null : this.CurrentNetwork().VehicleInputs.Values.FirstOrDefault(v => v.ID == a);
            return b == null ? null : this.CurrentNetwork().GetRoad(b.LinkID);
        }
        /// <summary>
        /// Hit-tests vehicle inputs against a short segment drawn across each input link's start.
        /// Returns the closest input ID within 8 units, or 0 when none is that close.
        /// </summary>
        private long FindInputAtPoint(System.Windows.Point a)
        {
            if (this.CurrentNetwork() == null) { return 0L; }
            var b = 0L;
            var d = 8.0;
            // Inputs are grouped by ID, and the first of each group gives the link.
            foreach (var x in this.CurrentNetwork().VehicleInputs.Values.GroupBy(v => v.ID))
            {
                var i = this.CurrentNetwork().GetRoad(x.First().LinkID);
                // Links with fewer than two distance points have no direction and are skipped.
                if (i?.GetDistancePoints() == null || i.GetDistancePoints().Count < 2) { continue; }
                var j = LinkLocation.GetPoint(i, 0.0, out var n);
                // The vector is n rotated by 90 degrees and scaled to half the total lane width. A
                // lane width of 7 therefore gives a 7-unit segment centred on the start point.
                var y = new System.Windows.Vector(-n.Y, n.X) * (i.GetTotalLaneWidth() / 2f);
                if (!this.OverlayLayer.TryTransformToAncestor(j - y, out var z) || !this.OverlayLayer.TryTransformToAncestor(j + y, out var w)) { continue; }
                var k = GeometryHelper.GetDistanceToSegment(a, z, w, out _);
                // Because of <=, a later input at exactly the same distance replaces an earlier
                // one. Each hit also tightens the limit for the inputs that follow.
                if (k <= d)
                {
                    d = k; b = x.Key;
                }
            }
            return b;
        }
        private long FindFirstInputForLink(long a)
        {
            var b = this.CurrentNetwork();
            // Returns the smallest input ID on the link, or 0 when the link has none, because
            // FirstOrDefault on long yields 0.
            return b == null ? 0L : b.VehicleInputs.Values.Where(v => v.LinkID == a).Select(v => v.ID).OrderBy(v => v).FirstOrDefault();
        }
        private bool HandleViewMouseDown(System.Windows.Input.MouseButtonEventArgs a)
        {
            if (!this.IsViewMode() || this.GetRouteNetwork() == null) { return false; }
            this.Focus();
            this.pressPosition = a.GetPosition(this.MapView);
            this.hasMoved = false;
            // A press on an input selects it and begins a captured gesture. A press elsewhere only
            // records the position for click detection.
            var b = this.FindInputAtPoint(a.GetPosition(this.OverlayLayer));
            if (b != 0L)
            {
                this.SetSelectedInputId(b);
                this.isPanning = true;
                this.MapView.CaptureMouse();
                a.Handled = true;
                this.UpdateHitTestMode();
            }
            // Returns true in view mode even when nothing was hit, without marking the event
            // handled.
            return true;
        }
        private bool HandleViewMouseMove(System.Windows.Input.MouseEventArgs a)
        {
            if (!this.IsViewMode() || this.GetRouteNetwork() == null) { return false; }
            var b = a.GetPosition(this.OverlayLayer);
            // The last pointer position is kept for other view-mode code to use.
            this.lastPointer = b;
            // Uses the same 5-unit threshold as the editing drags to separate clicks from moves.
            if (this.pressPosition.HasValue && (a.GetPosition(this.MapView) - this.pressPosition.Value).Length >= 5) { this.hasMoved = true; }
            if (this.isPanning)
            {
                if (this.hasMoved) { this.UpdateLinkHover(b); }
                return true;
            }
            if (a.LeftButton == System.Windows.Input.MouseButtonState.Pressed || a.RightButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // A button held without a captured gesture only clears the link hover once the
                // pointer moves.
                if (this.hasMoved) { this.ClearLinkHover(); }
                return true;
            }
            this.UpdateViewCursor(b);
            return true;
        }
        private bool HandleViewMouseUp(System.Windows.Input.MouseButtonEventArgs a)
        {
            if (!this.IsViewMode() || this.GetRouteNetwork() == null) { return false; }
            // b is true for a click with no movement. pressPosition is then cleared so the next
            // gesture starts fresh.
            var b = this.pressPosition.HasValue && !this.hasMoved;
            this.pressPosition = null;
            var x = a.GetPosition(this.OverlayLayer);
            if (this.isPanning)
            {
                this.EndViewPan();
                a.Handled = true;
                // A captured gesture that moved activates the input at the release point. A plain
                // click only keeps the selection made on mouse-down.
                if (!b) { this.ActivateInputAt(x); }
                return true;
            }
            // Outside a captured gesture, only clicks change the selection.
            if (!b) { return true; }
            var d = this.FindLinkConnector(x, false);
            if (d.IsEmpty()) { this.SetSelectedInputId(0L); return true; }
            // Only LinkGeometry links can carry inputs. Any other link counts as having none.
            var i = d.GetLink() is LinkGeometry ? this.FindFirstInputForLink(d.GetLink().ID) : 0L;
            if (i != 0L) { this.SetSelectedInputId(i); }
            else
            {
                this.SetSelectedInputId(0L);
                this.PublishMessage(ResourceStrings.GetString(752037057));
            }
            this.UpdateViewCursor(x);
            return true;
        }
        private void ActivateInputAt(System.Windows.Point a)
        {
            ActivateInputAtAside(a);
        }
        private void EndViewPan()
        {
            // Returns early unless a captured gesture is active, so Escape and StopViewMode can
            // call it freely.
            if (!this.isPanning) { return; }
            this.isPanning = false;
            if (this.MapView.IsMouseCaptured) { this.MapView.ReleaseMouseCapture(); }
            this.ClearLinkHover();
            this.RefreshOverlay();
        }
        private bool HandleViewKeyDown(System.Windows.Input.KeyEventArgs a)
        {
            // View-mode keys are ignored while typing in the input box or when any modifier is
            // held.
            if (!this.IsViewMode() || this.GetRouteNetwork() == null || this.InputBox.IsKeyboardFocusWithin || System.Windows.Input.Keyboard.Modifiers != default) { return false; }
            switch (a.Key)
            {
                // Escape works in layers: first end the gesture, then clear the selection, then
                // leave view mode.
                case System.Windows.Input.Key.Escape:
                    if (this.isPanning) { this.EndViewPan(); }
                    else if (this.focusedDecisionId != 0L) { this.SetSelectedInputId(0L); }
                    else { this.StopViewMode(); }
                    break;
                case System.Windows.Input.Key.Delete:
                    // With nothing selected Delete returns false, so other handlers can use the
                    // key.
                    if (this.focusedDecisionId == 0L) { return false; }
                    this.DeleteSelectedInput();
                    break;
                default:
                    return false;
            }
            a.Handled = true; return true;
        }
        internal void DeleteSelectedInput()
        {
            DeleteSelectedInputAside();
        }
        internal long GetInputAtPoint(System.Windows.Point a)
        {
            return this.IsViewMode() ? this.FindInputAtPoint(a) : 0L;
        }
        internal void HandleViewDoubleClick(System.Windows.Point a)
        {
            HandleViewDoubleClickAside(a);
        }
        private void UpdateViewCursor(System.Windows.Point a)
        {
            var b = this.FindInputAtPoint(a);
            // The new-input preview is cleared on every call, so a stale placement marker
            // disappears when the pointer moves off an empty link.
            this.routeState.NewInputLocation = default(LinkLocation);
            this.routeState.leh = true;
            // An input hit gives a Hand cursor. Otherwise the link under the pointer decides: none
            // gives Arrow, a non-LinkGeometry gives the default cursor, a link with an input gives
            // Hand, and an empty link gives Cross.
            if (b != 0L)
            {
                this.MapView.Cursor = System.Windows.Input.Cursors.Hand;
                this.hoverText = ResourceStrings.GetString(752037295) + b.ToString() + ResourceStrings.GetString(752037364);
            }
            else
            {
                var d = this.FindLinkConnector(a, false);
                if (d.IsEmpty())
                {
                    this.MapView.Cursor = System.Windows.Input.Cursors.Arrow;
                    this.hoverText = null;
                }
                else if (!(d.GetLink() is LinkGeometry))
                {
                    this.MapView.Cursor = GetDefaultCursor();
                    this.hoverText = ResourceStrings.GetString(752124032);
                }
                else
                {
                    var i = this.FindFirstInputForLink(d.GetLink().ID);
                    if (i != 0L)
                    {
                        this.MapView.Cursor = System.Windows.Input.Cursors.Hand;
                        this.hoverText = string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752037336), d.GetLink().ID, i);
                    }
                    else
                    {
                        this.MapView.Cursor = System.Windows.Input.Cursors.Cross;
                        // A Cross cursor previews a new input at the empty link's start, with
                        // offset and distance 0.
                        this.routeState.NewInputLocation = new LinkLocation(d.GetLink(), 0.0, 0.0);
                        this.hoverText = DescribeConnectorId(d.GetLink(), 0L) + ResourceStrings.GetString(752037138);
                    }
                }
            }
            this.RefreshOverlay();
        }
    }
}
