/*
 * Handles mouse and keyboard input on the map overlay for three interactions: editing priority
 * rules (hovering, dragging a stop line or conflict marker, deleting), a result panel that waits
 * for confirm or cancel, and drafting a new link by press, drag and release. Priority editing
 * keeps its progress in shared fields (dragPoint, isDragging3, isMarkerDragging, dragPosition,
 * draggedLane, conflictMarkerIndex), and RefreshRenderState copies them into routeState for
 * drawing. OnCanvasMouseDown picks one handler by mode, in a fixed order. A route draft starts
 * there, grows in HandleRouteDrag and HandleRoutePointAdd, and ends in OnCanvasMouseUp or
 * HandleRouteKeyDown, both of which call ResetRouteDraft.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MapControl;
using VHelper;

namespace Views
{
    public sealed partial class NetworkMapView : UserControl
    {
        /// <summary>
        /// Returns false only when priority editing is off or there is no route network, so the
        /// caller can handle the move itself; every other path returns true and consumes it. The
        /// states are checked in a fixed order: choosing a conflict point after a first position
        /// was picked, then a marker drag, then a plain hover.
        /// </summary>
        private bool UpdateHoverOrDrag(MouseEventArgs e)
        {
            if (!IsPriorityEditing() || GetRouteNetwork() == null)
            {
                return false;
            }
            System.Windows.Point position = e.GetPosition(OverlayLayer);
            // Kept in OverlayLayer coordinates, the same space used for the hit tests below.
            lastPointer = position;
            if (HasFirstPosition())
            {
                LanePosition item = FindLanePosition(position, out var laneIndex);
                // A miss leaves pendingConflict and pendingLane at their last hit, so the preview
                // stays on the last lane the pointer touched.
                if (!item.IsEmpty())
                {
                    pendingConflict = item;
                    pendingLane = laneIndex;
                    ruleTooltip = ResourceStrings.GetString(752025943) + DescribeConnectorId(item.GetLink(), 0L) + ResourceStrings.GetString(752114805) + laneIndex.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752027296);
                    RefreshOverlay();
                    RefreshInfoPanel();
                }
                return true;
            }
            // A press only becomes a drag once the pointer has moved at least 5 pixels in MapView
            // coordinates. From (100,100) to (103,104) the distance is exactly 5.0, which counts.
            // Small jitter under the threshold is therefore still treated as a click.
            if (dragPoint.HasValue && (e.GetPosition(MapView) - dragPoint.Value).Length >= 5.0)
            {
                isDragging3 = true;
            }
            if (isMarkerDragging)
            {
                // Before the threshold is crossed nothing is recomputed, so the marker preview
                // does not move on a click.
                if (isDragging3)
                {
                    dragPosition = FindLanePosition(position, out draggedLane);
                    MapView.Cursor = (dragPosition.IsEmpty() ? GetDefaultCursor() : Cursors.SizeAll);
                    // A conflictMarkerIndex below zero means the stop line is being dragged rather
                    // than a conflict marker, matching the branch in RefreshRenderState.
                    string text = ((conflictMarkerIndex < 0) ? ResourceStrings.GetString(752136542) : ResourceStrings.GetString(752136526));
                    ruleTooltip = (dragPosition.IsEmpty() ? ResourceStrings.GetString(752027293) : (ResourceStrings.GetString(752040352) + text + ResourceStrings.GetString(752257559) + DescribeConnectorId(dragPosition.GetLink(), 0L) + FormatLaneText(draggedLane) + ResourceStrings.GetString(752237291)));
                    RefreshOverlay();
                }
                return true;
            }
            // With a button held and no drag running, hover hit-testing is skipped but the move is
            // still consumed.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                return true;
            }
            // FindPriorityRuleAt returns 0 when no rule is hit. A rule hit shows the Hand cursor,
            // a link connector shows Cross, and anything else shows Arrow.
            long num = FindPriorityRuleAt(position, out var markerIndex);
            MapView.Cursor = ((num != 0) ? Cursors.Hand : (FindLinkConnector(position, false).IsEmpty() ? Cursors.Arrow : Cursors.Cross));
            // The tooltip is set to null when nothing is hit, so UpdateStatusPanel falls back to
            // its default detail text.
            ruleTooltip = ((num != 0L) ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(752027382), (markerIndex < 0) ? ResourceStrings.GetString(752136542) : ResourceStrings.GetString(752136526), num) : null);
            RefreshInfoPanel();
            return true;
        }

        /// <summary>
        /// Declines the event under the same conditions as UpdateHoverOrDrag. While a first
        /// position is pending, releases are swallowed so the pick continues.
        /// </summary>
        private bool HandleMouseUp4(MouseButtonEventArgs e)
        {
            if (!IsPriorityEditing() || GetRouteNetwork() == null)
            {
                return false;
            }
            if (HasFirstPosition())
            {
                return true;
            }
            // True when the press never crossed the drag threshold, so this release is treated as
            // a click.
            bool flag = dragPoint.HasValue && !isDragging3;
            dragPoint = null;
            if (isMarkerDragging)
            {
                // These values are copied before CancelMarkerDrag, because that call resets
                // dragPosition to empty.
                LanePosition source = dragPosition;
                int laneIndex = draggedLane;
                CancelMarkerDrag();
                e.Handled = true;
                // A move is committed only after a real drag that ended on a lane. A click or a
                // drop off every lane just ends the drag.
                if (!flag && !source.IsEmpty())
                {
                    // Uses focusedMarkerId and conflictMarkerIndex as they were when the drag
                    // started, so the network moves the marker that was grabbed.
                    ActionResult result = GetRouteNetwork().MoveConflictMarker(focusedMarkerId, conflictMarkerIndex, source.GetLink().ID, laneIndex, source.Distance);
                    PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
                }
            }
            else if (flag)
            {
                // A click on empty space while nothing is being dragged clears the rule selection.
                SelectPriorityRule(0L, -1);
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless a marker drag is running. It releases mouse capture, resets the
        /// cursor and tooltip, redraws so the drag preview disappears, and then updates the
        /// hit-test mode.
        /// </summary>
        private void CancelMarkerDrag()
        {
            if (!isMarkerDragging)
            {
                return;
            }
            isMarkerDragging = false;
            dragPosition = default(LanePosition);
            if (MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }
            MapView.Cursor = Cursors.Arrow;
            ruleTooltip = null;
            RefreshOverlay();
            UpdateHitTestMode();
        }

        private bool HandleEditKeyDown2(KeyEventArgs e)
        {
            // Keys are left alone while InputBox has keyboard focus or any modifier is held, so
            // typing and shortcuts are not taken over.
            if (!IsPriorityEditing() || GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
            {
                return false;
            }
            Key key = e.Key;
            switch (key)
            {
                // Each Escape press undoes one level: first the pending first position, then a
                // marker drag, then the rule selection, and finally priority editing itself.
                case Key.Escape:
                    {
                        if (HasFirstPosition())
                        {
                            ClearFirstPosition();
                        }
                        else if (isMarkerDragging)
                        {
                            CancelMarkerDrag();
                        }
                        else if (focusedMarkerId != 0L)
                        {
                            SelectPriorityRule(0L, -1);
                        }
                        else
                        {
                            StopPriorityEditing();
                        }
                        break;
                    }
                case Key.Delete:
                    {
                        // Delete acts only when a rule is focused; otherwise it returns false so
                        // another handler can use the key.
                        if (focusedMarkerId != 0L)
                        {
                            DeleteSelectedConflict();
                            break;
                        }
                        return false;
                    }
                default:
                    return false;
            }
            e.Handled = true;
            return true;
        }

        /// <summary>
        /// Removes the selected marker or the whole selected rule, then reselects and publishes the
        /// result message.
        /// </summary>
        internal void DeleteSelectedConflict()
        {
            VISSIMPriorityRule rule = GetSelectedRule();
            if (rule != null && GetRouteNetwork() != null)
            {
                // A single marker is deleted only when one is selected and the rule has more than
                // one; otherwise the whole rule goes. A rule with 3 markers and index 1 keeps the
                // rule, and it stays selected with index -1. A rule with 1 marker at index 0 is
                // deleted entirely, and the selection clears.
                bool flag = conflictMarkerIndex >= 0 && rule.ConflictMarkers.Count > 1;
                ActionResult result = ((!flag) ? GetRouteNetwork().DeletePriorityRules(new long[1] { rule.ID }) : GetRouteNetwork().DeleteConflictMarker(rule.ID, conflictMarkerIndex));
                if (result.IsValid())
                {
                    SelectPriorityRule(flag ? rule.ID : 0L, -1);
                }
                PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
            }
        }

        /// <summary>
        /// Does nothing when the rule ID is missing from CurrentNetwork().PriorityRules or when any
        /// needed service is null.
        /// </summary>
        internal void SelectLinkConflict(long ruleId, int markerIndex)
        {
            PriorityRuleContext context = new PriorityRuleContext
            {
                Owner = this,
                Key = ruleId,
                Formatter = GetRouteNetwork()
            };
            if (context.Formatter != null && GetRuleFactory() != null && CurrentNetwork() != null && CurrentNetwork().PriorityRules.TryGetValue(context.Key, out context.Priority))
            {
                // The marker index is clamped to the range 0 to Count-1. For example, -1 becomes
                // 0, and 7 with 3 markers becomes 2. With no markers the upper bound is
                // Max(0,-1)=0, so 0 is passed.
                context.Rule = context.Formatter.ToRecord(context.Priority, Math.Min(Math.Max(0, markerIndex), Math.Max(0, context.Priority.ConflictMarkers.Count - 1)));
                // context.Run is queued on the Dispatcher, so it runs after the current input
                // handler returns rather than inside it.
                base.Dispatcher.BeginInvoke(new Action(context.Run));
            }
        }

        /// <summary>
        /// Rebuilds routeState, which the overlay draws, from the editing fields. Sources are taken
        /// in priority order: a pending first position, then pendingLinkRef, then the selected
        /// rule.
        /// </summary>
        private void RefreshRenderState()
        {
            ConnectorLocator locator = new ConnectorLocator
            {
                Owner = this
            };
            // Everything is cleared first so that stale previews vanish, including when there is
            // no network. SelectedMarkerIndex -2 is kept apart from -1, which is the value used
            // when the stop line is selected.
            routeState.StopLinePosition = default(LanePosition);
            routeState.ConflictMarkers = null;
            routeState.SelectedMarkerIndex = -2;
            if (CurrentNetwork() == null)
            {
                return;
            }
            // Binds the (long, double) overload of Locate so that both link references and rule
            // positions resolve the same way.
            locator.LocateFunc = new Func<long, double, LanePosition>(locator.Locate);
            if (HasFirstPosition())
            {
                routeState.StopLinePosition = firstPosition;
                routeState.StopLineLane = firstLaneIndex;
                RouteState state = routeState;
                List<Tuple<LanePosition, int>> markers;
                // ConflictMarkers stays null until a lane has been hovered, while
                // HasPendingConflict is still set so the overlay knows a pick is in progress.
                if (!pendingConflict.IsEmpty())
                {
                    markers = new List<Tuple<LanePosition, int>>();
                    markers.Add(Tuple.Create(pendingConflict, pendingLane));
                }
                else
                {
                    markers = null;
                }
                state.ConflictMarkers = markers;
                routeState.HasPendingConflict = true;
                return;
            }
            routeState.HasPendingConflict = false;
            if (pendingLinkRef != null)
            {
                routeState.StopLinePosition = locator.LocateFunc(pendingLinkRef.linkId, pendingLinkRef.position);
                routeState.StopLineLane = pendingLinkRef.laneNumber;
                routeState.ConflictMarkers = new List<Tuple<LanePosition, int>> { Tuple.Create(locator.LocateFunc(pendingLinkRef.toLinkId, pendingLinkRef.toPosition), pendingLinkRef.toLaneNumber) };
                return;
            }
            VISSIMPriorityRule rule = GetSelectedRule();
            if (rule != null)
            {
                routeState.StopLinePosition = locator.LocateFunc(rule.LinkID, rule.Position);
                // An all-lanes rule is drawn with lane 0.
                routeState.StopLineLane = (rule.AllLanes ? 0 : rule.LaneID);
                routeState.ConflictMarkers = rule.ConflictMarkers.Select(new Func<VISSIMConflictMarker, Tuple<LanePosition, int>>(locator.Locate)).ToList();
                routeState.SelectedMarkerIndex = conflictMarkerIndex;
                // A live drag overrides the stored geometry. With index below zero the stop line
                // moves, and its lane changes only for rules that are not all-lanes. An in-range
                // marker index replaces that one tuple, using lane 0 for all-lanes markers.
                // Out-of-range indexes are ignored.
                if (isMarkerDragging && !dragPosition.IsEmpty())
                {
                    if (conflictMarkerIndex < 0)
                    {
                        routeState.StopLinePosition = dragPosition;
                        if (!rule.AllLanes)
                        {
                            routeState.StopLineLane = draggedLane;
                        }
                    }
                    else if (conflictMarkerIndex < rule.ConflictMarkers.Count)
                    {
                        routeState.ConflictMarkers[conflictMarkerIndex] = Tuple.Create(dragPosition, rule.ConflictMarkers[conflictMarkerIndex].AllLanes ? 0 : draggedLane);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false outside priority editing so that other panels can fill infoBorder.
        /// </summary>
        private bool UpdateStatusPanel()
        {
            if (!IsPriorityEditing())
            {
                return false;
            }
            infoBorder.Visibility = Visibility.Visible;
            VISSIMPriorityRule rule = GetSelectedRule();
            // The title has three cases: a first position is pending, no rule is selected, or a
            // rule is selected. In the last case the marker number is shown from one, so
            // conflictMarkerIndex 0 is shown as 1, and a negative index uses the stop-line text.
            StatusTitle.Text = ((!HasFirstPosition()) ? ((rule == null) ? ResourceStrings.GetString(752027259) : (ResourceStrings.GetString(752137656) + rule.ID.ToString(CultureInfo.CurrentCulture) + ((conflictMarkerIndex >= 0) ? (ResourceStrings.GetString(752027138) + (conflictMarkerIndex + 1).ToString(CultureInfo.CurrentCulture)) : ResourceStrings.GetString(752027152)))) : ResourceStrings.GetString(752027216));
            // The live hover or drag tooltip wins over the default hint.
            DetailText.Text = ruleTooltip ?? ((rule != null) ? ResourceStrings.GetString(752027208) : ResourceStrings.GetString(752027437));
            return true;
        }

        /// <summary>
        /// A result panel counts as open while activeOverlay is set. OnCanvasMouseDown checks this
        /// before every edit click.
        /// </summary>
        internal bool HasCurrentResult()
        {
            return activeOverlay != null;
        }

        internal void ApplyLinkSelection(IEnumerable<long> ids)
        {
            ApplyLinkSelectionAside(ids);
        }

        internal void ApplyMarkerSelections(IDictionary<long, IList<int>> markers)
        {
            ApplyMarkerSelectionsAside(markers);
        }

        // ShowResultPanel: the report's title override, issue lines and summary (ValidationReport.ome, aeuc, aeud of
        // another version) are titleOverride, BuildIssueLines and BuildSummary, which the sibling control's same
        // panel (RouteEditorControl.ShowDetails) reads at the same places
        private void ShowResultPanel(NetworkEditor.ValidationReport overlay, Func<ActionResult> action)
        {
            // The action is stored here and runs only when ConfirmResult is called, after Return
            // or the confirm button.
            activeOverlay = overlay;
            currentResultProvider = action;
            TooltipTitle.Text = overlay.Title;
            // The button label is that same resource string when titleOverride starts with it
            // ordinally; otherwise another label is used.
            ActionButton.Content = ((overlay.titleOverride != null && overlay.titleOverride.StartsWith(ResourceStrings.GetString(752234195), StringComparison.Ordinal)) ? ResourceStrings.GetString(752234195) : ResourceStrings.GetString(752214226));
            List<string> list = overlay.BuildIssueLines();
            TooltipItems.ItemsSource = list;
            TooltipListLabel.Visibility = (TooltipItems.Visibility = ((list.Count > 0) ? Visibility.Visible : Visibility.Collapsed));
            TooltipDescription.Text = overlay.BuildSummary() ?? string.Empty;
            // BuildSummary is called a second time just to choose visibility; a null summary
            // collapses the description.
            TooltipDescription.Visibility = ((overlay.BuildSummary() == null) ? Visibility.Collapsed : Visibility.Visible);
            string warning = overlay.Warning;
            WarningText.Text = warning ?? string.Empty;
            WarningBorder.Visibility = ((warning == null) ? Visibility.Collapsed : Visibility.Visible);
            TooltipBorder.Visibility = Visibility.Visible;
            PositionTooltip(overlay);
            RefreshOverlay();
            // Focus is taken so that Return and Escape reach HandleResultKey.
            Focus();
        }

        private void ConfirmResult()
        {
            if (activeOverlay == null)
            {
                return;
            }
            // The provider is copied first because ClearResult sets currentResultProvider to null.
            Func<ActionResult> func = currentResultProvider;
            ClearResult();
            ApplyResultAction(func);
        }

        internal void ClearResult()
        {
            // Does nothing when no panel is open. The panel is hidden with Hidden rather than
            // Collapsed.
            if (activeOverlay != null)
            {
                activeOverlay = null;
                currentResultProvider = null;
                TooltipBorder.Visibility = Visibility.Hidden;
                RefreshOverlay();
            }
        }

        private void ApplyResultAction(Func<ActionResult> action)
        {
            ActionResult result = action();
            // After a successful action, if the AppState tick is nonzero and the network no longer
            // has a road with that ID, highlights are cleared and the tick is reset to 0.
            if (result.IsValid() && AppState.GetTick() != 0L && CurrentNetwork().GetRoad(AppState.GetTick()) == null)
            {
                ClearHighlights(null);
                AppState.SetTick(0L);
            }
            PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
        }

        private bool HandleResultKey(KeyEventArgs e)
        {
            // Declines while no panel is open or InputBox is being typed in. Return confirms,
            // Escape cancels, and any other key falls through.
            if (activeOverlay == null || InputBox.IsKeyboardFocusWithin)
            {
                return false;
            }
            Key key = e.Key;
            if (key == Key.Return)
            {
                ConfirmResult();
            }
            else
            {
                if (key != Key.Escape)
                {
                    return false;
                }
                ClearResult();
            }
            e.Handled = true;
            return true;
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            ConfirmResult();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ClearResult();
        }

        // PositionTooltip: the report's anchor link (ValidationReport.aeub of another version) is FirstLinkId, which the
        // sibling control's same placement (RouteEditorControl.PositionDetailsPopup) reads at the same place
        private void PositionTooltip(NetworkEditor.ValidationReport overlay)
        {
            // The panel is measured with unlimited space to get its natural size before it is
            // placed.
            TooltipBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size desiredSize = TooltipBorder.DesiredSize;
            double actualWidth = OverlayCanvas2.ActualWidth;
            double actualHeight = OverlayCanvas2.ActualHeight;
            // These defaults are used when the anchor link is missing or its midpoint lies outside
            // the canvas.
            double num = 16.0;
            double num2 = 60.0;
            VISSIMLinkConnector linkConnector = CurrentNetwork().GetRoad(overlay.FirstLinkId());
            if (linkConnector != null && OverlayLayer.TryTransformToAncestor(linkConnector.GetPointAtDistance(linkConnector.Length / 2.0), out var anchor))
            {
                System.Windows.Point point = OverlayLayer.TranslatePoint(anchor, OverlayCanvas2);
                if (point.X >= 0.0 && point.Y >= 0.0 && point.X <= actualWidth && point.Y <= actualHeight)
                {
                    // The panel sits 24 pixels below and to the right of the link's midpoint, and
                    // flips to the left or above when it would overflow.
                    num = point.X + 24.0;
                    num2 = point.Y + 24.0;
                    if (num + desiredSize.Width > actualWidth)
                    {
                        num = point.X - 24.0 - desiredSize.Width;
                    }
                    if (num2 + desiredSize.Height > actualHeight)
                    {
                        num2 = point.Y - 24.0 - desiredSize.Height;
                    }
                }
            }
            // Finally the panel is clamped to an 8-pixel margin. Canvas width 800, panel width 200
            // and anchor x 700 give 724+200>800, so num=476, and Min(476,592) keeps 476. A panel
            // wider than the canvas is pinned at 8.
            Canvas.SetLeft(TooltipBorder, Math.Max(8.0, Math.Min(num, actualWidth - desiredSize.Width - 8.0)));
            Canvas.SetTop(TooltipBorder, Math.Max(8.0, Math.Min(num2, actualHeight - desiredSize.Height - 8.0)));
        }

        internal bool HasRouteStart()
        {
            return routeStartPoint.HasValue;
        }

        /// <summary>
        /// A lock-free add. The combined delegate is written only if the field still holds the
        /// value that was read, and the loop retries otherwise, so concurrent subscribers are not
        /// lost.
        /// </summary>
        internal void AddConnectorSelected(EventHandler<long> handler)
        {
            EventHandler<long> eventHandler = this.connectorSelected;
            EventHandler<long> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<long> value = (EventHandler<long>)Delegate.Combine(eventHandler2, handler);
                eventHandler = Interlocked.CompareExchange(ref this.connectorSelected, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// The matching lock-free remove, using the same compare-and-retry loop as
        /// AddConnectorSelected.
        /// </summary>
        internal void RemoveConnectorSelected(EventHandler<long> handler)
        {
            EventHandler<long> eventHandler = this.connectorSelected;
            EventHandler<long> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<long> value = (EventHandler<long>)Delegate.Remove(eventHandler2, handler);
                eventHandler = Interlocked.CompareExchange(ref this.connectorSelected, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Reads and clears mouseHandled, so it reports true at most once for each press that a
        /// handler consumed.
        /// </summary>
        internal bool ConsumeSuppressClick()
        {
            bool num = mouseHandled;
            mouseHandled = false;
            return num;
        }

        /// <summary>
        /// Turns a MapView point into latitude and longitude, creates the network's reference
        /// points there, and then repositions the overlay from the new bounding box. Nothing
        /// happens if the point has no location or there is no network.
        /// </summary>
        internal void SetReferencePoint(System.Windows.Point viewPoint)
        {
            Location location = MapView.ViewToLocation(viewPoint);
            if (location != null && CurrentNetwork() != null)
            {
                CurrentNetwork().CreateRefPoints(location.Latitude, location.Longitude);
                BoundingBox boundingBox = CurrentNetwork().GetBoundingBox(null);
                if (boundingBox != null)
                {
                    MapPanel.SetBoundingBox(OverlayLayer, boundingBox);
                }
                // Forces layout now so later coordinate transforms see the new placement.
                MapView.UpdateLayout();
            }
        }

        /// <summary>
        /// Sets the overlay's content bounds from the network, then places the layer on the map
        /// only when a bounding box exists.
        /// </summary>
        internal void RefreshBounds()
        {
            if (CurrentNetwork() != null)
            {
                OverlayLayer.SetContentBounds(CurrentNetwork().Bounds);
                BoundingBox boundingBox = CurrentNetwork().GetBoundingBox(null);
                if (boundingBox != null)
                {
                    MapPanel.SetBoundingBox(OverlayLayer, boundingBox);
                }
            }
        }

        private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared on every press, so ConsumeSuppressClick only reflects this press.
            mouseHandled = false;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                return;
            }
            // A provisional reference point is set before the mode dispatch below, and the
            // dispatch still runs after it.
            if ((IsEditing() || IsEditing2()) && GetRouteNetwork() != null && CurrentNetwork()?.IsRefPointProvisional == true && !HasCurrentResult())
            {
                SetReferencePoint(e.GetPosition(MapView));
            }
            // The first mode that matches wins, and every branch also needs a route network and no
            // open result panel. Each handled branch sets mouseHandled and marks the event
            // handled.
            if (IsBusModeEnabled() && GetRouteNetwork() != null && !HasCurrentResult())
            {
                OnBusMouseDown(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if (IsEditing3() && GetRouteNetwork() != null && !HasCurrentResult())
            {
                HandleEditModeMouseDown(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if (IsPriorityEditing() && GetRouteNetwork() != null && !HasCurrentResult())
            {
                HandlePriorityMouseDown(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if (HasPendingChanges() && GetRouteNetwork() != null && !HasCurrentResult())
            {
                OnLinkMouseDown(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if (IsEditing2() && GetRouteNetwork() != null && !HasCurrentResult())
            {
                HandleMouseDown(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if (RequiresLane(GetEditKind()) && GetRouteNetwork() != null && !HasCurrentResult())
            {
                HandleMousePressed(e);
                mouseHandled = true;
                e.Handled = true;
            }
            else if ((IsViewMode() || HasEditKind() || IsRouteModeActive()) && GetRouteNetwork() != null && !HasCurrentResult())
            {
                System.Windows.Point position = e.GetPosition(OverlayLayer);
                if (IsViewMode())
                {
                    HandleViewDoubleClick(position);
                }
                else if (HasEditKind())
                {
                    SelectAt(position);
                }
                else
                {
                    AddDecisionAt(position);
                }
                mouseHandled = true;
                e.Handled = true;
            }
            else
            {
                // The final fallback starts a route draft only in IsEditing mode, on a network in
                // the new XML format, at a point that maps into layer coordinates.
                if (!IsEditing() || GetRouteNetwork() == null || CurrentNetwork() == null || !CurrentNetwork().IsNewXMLFormat || HasCurrentResult() || !OverlayLayer.TryTransformToLocal(e.GetPosition(OverlayLayer), out System.Windows.Point localPoint))
                {
                    return;
                }
                ResetSelection2();
                // The start is kept in MapView coordinates for the drag threshold, while
                // routePoints hold layer-local coordinates.
                routeStartPoint = e.GetPosition(MapView);
                isRouteModified = false;
                routePoints.Clear();
                routePoints.Add(localPoint);
                lastRoutePoint = localPoint;
                // The connector under the press, which may be empty, becomes the start of the
                // drawn link.
                routeStartConflict = FindLinkConnector(e.GetPosition(OverlayLayer), true);
                // Mouse capture makes sure the release arrives even if it happens outside the map.
                MapView.CaptureMouse();
                Focus();
                e.Handled = true;
            }
        }

        private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Other release handlers get the event first. Only if both decline does a route draft
            // get finished here.
            if (HandleMouseReleased(e) || EndDrag(e))
            {
                return;
            }
            if (!HasRouteStart())
            {
                return;
            }
            // The draft counts as drawn when the pointer passed the drag threshold or extra points
            // were added. Otherwise the press and release are treated as a click.
            bool moved = isRouteModified || routePoints.Count > 1;
            System.Windows.Point position = e.GetPosition(OverlayLayer);
            // The draft is copied before ResetRouteDraft clears routePoints and
            // routeStartConflict.
            List<System.Windows.Point> list = new List<System.Windows.Point>(routePoints);
            LanePosition startLink = routeStartConflict;
            bool flag = OverlayLayer.TryTransformToLocal(position, out var localPoint);
            ResetRouteDraft();
            e.Handled = true;
            mouseHandled = true;
            if (moved && flag)
            {
                CompleteRoute(list, startLink, FindLinkConnector(position, true), localPoint);
                return;
            }
            // For a click, the connector under the pointer is reported. When the point cannot be
            // transformed or nothing is hit, a message is published instead.
            LanePosition source = ((!flag) ? default(LanePosition) : FindLinkConnector(position, false));
            if (!source.IsEmpty())
            {
                ReportConnectorAt(source.GetLink(), localPoint);
            }
            else
            {
                PublishMessage(ResourceStrings.GetString(752026798));
            }
        }

        internal Func<NetworkEditor.RoadSegmentData, Action<IList<float>>, NetworkEditor.RoadSegmentData> GetRouteSolver()
        {
            return routeSolver;
        }

        internal void SetRouteSolver(Func<NetworkEditor.RoadSegmentData, Action<IList<float>>, NetworkEditor.RoadSegmentData> solver)
        {
            routeSolver = solver;
        }

        private void CompleteRoute(List<System.Windows.Point> points, LanePosition start, LanePosition end, System.Windows.Point endPoint)
        {
            CompleteRouteAside(points, start, end, endPoint);
        }

        /// <summary>
        /// connectorSelected is raised only for a valid result whose payload is a link connector,
        /// and it passes that connector's ID.
        /// </summary>
        private void ApplyActionResult(ActionResult result)
        {
            if (result.IsValid() && result.GetPayload() is VISSIMLinkConnector connector)
            {
                PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
                this.connectorSelected?.Invoke(this, connector.ID);
            }
            else
            {
                PublishMessage(result.GetMessage());
            }
        }

        /// <summary>
        /// Declines when no draft is running. routePoints is never empty here, because starting a
        /// draft adds its first point.
        /// </summary>
        private bool HandleRoutePointAdd(MouseButtonEventArgs e)
        {
            if (!HasRouteStart())
            {
                return false;
            }
            // A point within 1 unit of the last one is dropped, so repeated clicks do not add
            // duplicate vertices. The event is consumed either way.
            if (OverlayLayer.TryTransformToLocal(e.GetPosition(OverlayLayer), out var localPoint) && (localPoint - routePoints[routePoints.Count - 1]).Length >= 1.0)
            {
                routePoints.Add(localPoint);
                isRouteModified = true;
                UpdateRoutePreview();
            }
            e.Handled = true;
            return true;
        }

        /// <summary>
        /// While a draft runs, other releases are consumed so they reach no other handler.
        /// </summary>
        private bool SwallowRouteMouseUp(MouseButtonEventArgs e)
        {
            if (!HasRouteStart())
            {
                return false;
            }
            e.Handled = true;
            return true;
        }

        private bool HandleRouteDrag(MouseEventArgs e)
        {
            if (!HasRouteStart())
            {
                return false;
            }
            lastPointer = e.GetPosition(OverlayLayer);
            // The draft becomes a drawn route once the pointer is 6 pixels from the press in
            // MapView space; at 5.9 no preview is drawn yet.
            if ((e.GetPosition(MapView) - routeStartPoint.Value).Length >= 6.0)
            {
                isRouteModified = true;
            }
            if (OverlayLayer.TryTransformToLocal(lastPointer, out var localPoint))
            {
                // lastRoutePoint follows the pointer on every move, but the preview is only
                // redrawn after the threshold is crossed.
                lastRoutePoint = localPoint;
            }
            if (isRouteModified)
            {
                UpdateRoutePreview();
            }
            return true;
        }

        private bool HandleRouteKeyDown(KeyEventArgs e)
        {
            // Only Escape during a draft cancels it; every other key is left to other handlers.
            if (!HasRouteStart() || e.Key != Key.Escape)
            {
                return false;
            }
            ResetRouteDraft();
            PublishMessage(ResourceStrings.GetString(752026663));
            e.Handled = true;
            return true;
        }

        /// <summary>
        /// Does nothing without a draft. isRouteModified is not cleared here; it is reset when the
        /// next draft starts in OnCanvasMouseDown.
        /// </summary>
        private void ResetRouteDraft()
        {
            if (!HasRouteStart())
            {
                return;
            }
            routeStartPoint = null;
            routePoints.Clear();
            routeStartConflict = default(LanePosition);
            defaultText = null;
            routeState.DrawnLinkPoints = null;
            routeState.DrawnLinkStart = default(LanePosition);
            routeState.DrawnLinkEnd = default(LanePosition);
            if (MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }
            // A null cursor lets the map fall back to its inherited cursor.
            MapView.Cursor = null;
            RefreshOverlay();
        }

        private void UpdateRoutePreview()
        {
            UpdateRoutePreviewAside();
        }

        /// <summary>
        /// UpdateDetailsPanelAside writes the return value through the ref argument.
        /// </summary>
        private bool UpdateDetailsPanel()
        {
            bool result = default(bool);
            UpdateDetailsPanelAside(ref result);
            return result;
        }
    }
}
