/*
 * Maintains three editing aids on the network map: a bus route preview, a conflict-area editing
 * mode and a priority-rule editing mode. Starting either edit mode first shuts down every other
 * tool, including the other edit mode, so only one of them reacts to the mouse at a time. Mouse
 * handlers return false outside their own mode and otherwise hit-test the pointer. Conflict areas
 * are hit-tested against link geometry, and rule markers are hit-tested against short segments
 * drawn across the lane. Priority rules are created with two clicks, and the first click is kept
 * in firstPosition until the second arrives. Event subscription uses lock-free CompareExchange
 * loops.
 */
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using MapControl;
    using MapUiTools;
    using VHelper;
    using System.Windows.Media;

    public sealed partial class NetworkMapView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Recomputes the route preview in routeState. The start and end come from the first source
        /// that is present: the bus anchors, then a pending bus route, then the selected bus line.
        /// If none of these is present, the method returns and leaves the route empty.
        /// </summary>
        private void RebuildEditResult()
        {
            // The state is cleared first so that every early return below leaves no stale route
            // behind. RouteBrush and HasRoute are not reset here.
            routeState.StartPosition = default(LanePosition);
            routeState.EndPosition = default(LanePosition);
            routeState.LinkIds = null;
            routeState.StopTuples = null;
            if (GetRouteNetwork() == null || CurrentNetwork() == null) return;
            long link, end_link;
            string offsetPropName = null;
            double end_dist;
            if (IsBusAnchorSet())
            {
                link = busAnchorStart.GetConnector().ID;
                // With no end anchor, the route ends on the start link at distance 0.
                end_link = busAnchorEnd.IsEmpty() ? link : busAnchorEnd.GetConnector().ID;
                end_dist = busAnchorEnd.IsEmpty() ? 0 : busAnchorEnd.Distance;
            }
            else if (pendingBusRoute != null)
            {
                link = pendingBusRoute.startLinkId;
                end_link = pendingBusRoute.endLinkId;
                end_dist = pendingBusRoute.endDistance;
                ReadTravelRouteColor(pendingBusRoute, ref offsetPropName);
            }
            else if (GetSelectedBusLine() != null)
            {
                var traj = GetSelectedBusLine();
                link = traj.StartLinkID; end_link = traj.EndLinkID;
                end_dist = traj.EndDistance;
                ReadBusLineColor(traj, ref offsetPropName);
                // While an anchor of the selected line is being dragged, the dragged anchor's link
                // takes the place of the stored start link, or of the stored end link and
                // distance.
                if (isDraggingBusAnchor && !dragBusAnchor.IsEmpty())
                {
                    // Only the link is swapped at the start, because the start distance used below
                    // is always 0.
                    if (dragAtStartBusAnchor)
                        link = dragBusAnchor.GetConnector().ID;
                    else
                    {
                        end_link = dragBusAnchor.GetConnector().ID;
                        end_dist = dragBusAnchor.Distance;
                    }
                }
            }
            else
                return;

            var sc = CurrentNetwork().GetRoad(link);
            var ec = CurrentNetwork().GetRoad(end_link);
            // If either link is missing from the current network, the method returns with both
            // positions already cleared.
            if (sc == null || ec == null) return;

            // The route always starts at distance 0 with lateral offset 0. Only the end uses a
            // distance along its link.
            routeState.StartPosition = new LanePosition(sc, 0, 0);
            routeState.EndPosition = new LanePosition(ec, end_dist, 0);
            routeState.RouteBrush = CreateColorBrush(offsetPropName);

            List<long> points = null;
            // A null points list after this call is taken as "no route found", and HasRoute
            // records exactly that.
            FindBusRoute(link, end_link, end_dist, ref points);
            routeState.HasRoute = points != null;
            if(points != null)
            {
                // Lane positions that CreateLinkTuple maps to null are dropped, so StopTuples can
                // hold fewer entries than the positions returned.
                routeState.StopTuples =  GetRouteNetwork().GetLanePositions(points, end_dist).Select(CreateLinkTuple).Where(x => x != null).ToList();
            }
            // The status text is only rewritten in anchor mode. In the other modes busStatusText
            // keeps whatever value it already had.
            if (IsBusAnchorSet())
                busStatusText = points == null ? ResourceStrings.GetString(752041422) : string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752041346), FormatStopCount(routeState.StopTuples?.Count ?? 0));
        }

        /// <summary>
        /// Uses the singular resource string only for 1. Any other count, including 0, becomes the
        /// number plus a suffix string, so 3 gives "3" followed by that suffix.
        /// </summary>
        private static string FormatStopCount(int count)
        {
            return count == 1 ? ResourceStrings.GetString(752041317) : (count.ToString(System.Globalization.CultureInfo.CurrentCulture) + ResourceStrings.GetString(752041328));
        }
        /// <summary>
        /// Parses colorText as hexadecimal RGB after trimming it. Null, blank or unparsable text
        /// falls back to 0xFFC00000.
        /// </summary>
        internal static System.Windows.Media.Brush CreateColorBrush(string colorText)
        {
            uint hex;
            if (string.IsNullOrWhiteSpace(colorText) || !uint.TryParse(colorText.Trim(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out hex))
                hex = 0xFFC00000;
            // Alpha is always 255, and the byte casts keep only the low 24 bits. With the
            // fallback, hex >> 16 is 0xFFC0, which becomes byte 0xC0, so the colour is R=0xC0,
            // G=0, B=0. Text such as "00FF00" gives pure green.
            var br = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(255, (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex));
            // Freezing makes the brush immutable, which in WPF lets one instance be shared,
            // including across threads.
            br.Freeze();
            return br;
        }


        /// <summary>
        /// Returns false without touching the panel when bus mode is off. Otherwise it shows the
        /// panel and returns true.
        /// </summary>
        private bool UpdateInfoPanel3()
        {
            if (!IsBusModeEnabled()) return false;
            infoBorder.Visibility = System.Windows.Visibility.Visible;
            var traj = GetSelectedBusLine();
            // The title has three cases. An anchor edit gets a fixed title, no selected line gets
            // another, and a selected line gets a prefix plus its ID, with the name appended only
            // when it is not blank.
            StatusTitle.Text = IsBusAnchorSet() ? ResourceStrings.GetString(752041295) : (traj == null ? ResourceStrings.GetString(752041322) : ResourceStrings.GetString(752261622) + traj.ID.ToString(System.Globalization.CultureInfo.CurrentCulture) + (string.IsNullOrWhiteSpace(traj.Name) ? string.Empty : ResourceStrings.GetString(752235934) + traj.Name));
            // A non-null bus status text always wins over the default hint.
            DetailText.Text = busStatusText ?? (traj == null ? ResourceStrings.GetString(752026172) : ResourceStrings.GetString(752026287));
            return true;
        }

        /// <summary>
        /// isActive is the conflict-editing flag. StartEditing2 sets it and StopEditing2 clears it.
        /// </summary>
        internal bool IsEditing3()
        {
            return this.isActive;
        }

        private void SetEditing3(bool value)
        {
            this.isActive = value;
        }

        internal long GetSelectedConflictId()
        {
            return this.focusedConflictAreaId;
        }

        /// <summary>
        /// Subscribes without a lock. The loop builds the combined delegate from the value it read,
        /// and CompareExchange stores it only if the field still holds that value; otherwise the
        /// loop retries with the newer value.
        /// </summary>
        internal void AddSelectedConflictChangedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.SelectedConflictChanged;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.SelectedConflictChanged, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same retry loop using Delegate.Remove, which drops the last matching entry of the
        /// invocation list. A handler that is not subscribed leaves the list unchanged.
        /// </summary>
        internal void RemoveSelectedConflictChangedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.SelectedConflictChanged;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.SelectedConflictChanged, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same lock-free combine loop as above, applied to EditingStarted.
        /// </summary>
        internal void AddConflictEditStartedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.EditingStarted;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.EditingStarted, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same lock-free remove loop as above, applied to EditingStarted.
        /// </summary>
        internal void RemoveConflictEditStartedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.EditingStarted;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.EditingStarted, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Does nothing if conflict editing is already on or there is no route network.
        /// </summary>
        internal void StartEditing2()
        {
            if (IsEditing3() || GetRouteNetwork() == null) return;

            // Every other tool is shut down before the flag is set, including priority editing, so
            // the handlers of only one mode ever see the mouse.
            EndEditMode(); StopEditing(); StopViewMode(); CancelEditKind(); ExitEditMode(); DeactivateLinkMode(); StopPriorityEditing(); DeactivateBusMode(); HideSelectionOverlay(); DistanceMeasurementToolDeactivate(); GetListGuard().CancelDrawing();
            this.SetEditing3(true);
            // Suppresses the overlay's own mouse handling while this mode owns pointer input.
            this.OverlayLayer.SetMouseSuppressed(true);
            this.ClearHighlights(null);
            this.ShowEditedRoads();
            this.RefreshOverlay();
            this.RefreshToolChecks();
            EditingStarted?.Invoke(this, EventArgs.Empty);
            // Takes keyboard focus so that key presses reach this control while the mode is
            // active.
            Focus();
        }

        /// <summary>
        /// Reverses StartEditing2: it re-enables overlay mouse handling, resets the cursor and
        /// drops the hover tooltip. The selected conflict id is kept.
        /// </summary>
        internal void StopEditing2()
        {
            if (!this.IsEditing3()) return;

            this.SetEditing3(false);
            this.OverlayLayer.SetMouseSuppressed(false);
            this.MapView.Cursor = null;
            this.conflictTooltip = null;
            this.RefreshOverlay();
            this.RefreshToolChecks();
        }

        /// <summary>
        /// Id 0 means no selection. The equality guard avoids a redundant redraw and keeps the
        /// event from firing when nothing changed.
        /// </summary>
        internal void SetSelectedConflictId(long id)
        {
            if (id == this.focusedConflictAreaId) return;
            this.focusedConflictAreaId = id;
            this.RefreshOverlay();
            this.SelectedConflictChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ShowEditedRoads()
        {
            ShowEditedRoadsAside();
        }

        private void ClearConflictCache()
        {
            conflictAreaCache = null;
        }

        /// <summary>
        /// The Aside call fills the fresh result in place. Bounds, connectors and segments are all
        /// read from it by FindConflictAreaAt.
        /// </summary>
        private ConflictAreaInfo GetConflictAreaInfo(LinkSettings area)
        {
            ConflictAreaInfo result = new ConflictAreaInfo();
            GetConflictAreaInfoAside(area, ref result);
            return result;
        }

        /// <summary>
        /// Returns the id of the first conflict area under the point, or 0 when there is no
        /// network, the point cannot be transformed, or nothing is hit.
        /// </summary>
        private long FindConflictAreaAt(System.Windows.Point point)
        {
            if (CurrentNetwork() == null || !OverlayLayer.TryTransformToLocal(point, out var pos)) return 0;
            var showPassive = VHelper.Properties.Settings.Default.ShowPassiveConflictArea;
            // Areas are visited in GetLinkIndex order, and the first hit wins, so overlapping
            // areas resolve in that order.
            foreach (var area in CurrentNetwork().ConflictAreas.Values.OrderBy(GetLinkIndex))
            {
                // Areas whose status equals this resource string are skipped unless the
                // ShowPassiveConflictArea setting is on.
                if (!showPassive && area.Status == ResourceStrings.GetString(752243717)) continue;
                var rectI = GetConflictAreaInfo(area);
                // The cheap bounds test runs first. After that, the point must lie on a
                // conflicting segment of either of the two links.
                if (rectI.Bounds.IsEmpty || !rectI.Bounds.Contains(pos)
                    || (!IsOnConflictSegment(rectI.FirstConnector, rectI.FirstSegments, pos) && !IsOnConflictSegment(rectI.SecondConnector, rectI.SecondSegments, pos))) continue;
                return area.ID;
            }
            return 0;
        }

        /// <summary>
        /// Checks whether the point lies on one of the listed segments of the connector. An empty
        /// segment list returns false before any projection is done.
        /// </summary>
        private static bool IsOnConflictSegment(VISSIMLinkConnector connector, System.Collections.Generic.List<System.Tuple<int, double, double>> segments, System.Windows.Point point)
        {
            var matcher = new DistanceMatcher();
            if (segments.Count == 0) return false;
            matcher.Position = LanePosition.FromPoint(connector, point);
            // Rejects points beyond half the total lane width plus 0.3 from the link. For example,
            // two lanes of 3.5 give a limit of 3.5 + 0.3 = 3.8.
            if (matcher.Position.IsEmpty() || matcher.Position.GetLateralOffset() > connector.GetTotalLaneWidth() / 2f + 0.3) return false; // outside link
            // The lane index at the projected distance, together with that distance, is what
            // IsWithinRange compares against each segment.
            matcher.Index = SimulationService.GetLaneAt(connector, matcher.Position.Distance, point);
            return segments.Any(matcher.IsWithinRange);
        }

        private void HandleConflictClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            HandleConflictClickAside(e);
        }

        /// <summary>
        /// Returns false when conflict editing is off, so the event is treated as not handled here.
        /// </summary>
        private bool HandleConflictMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsEditing3() || GetRouteNetwork() == null) return false;

            this.Focus();
            // The press point is stored in MapView coordinates so that HandleConflictMouseUp can
            // tell a click from a drag.
            this.dragStartPoint = new Point?(e.GetPosition(this.MapView));

            long areaId = this.FindConflictAreaAt(e.GetPosition(OverlayLayer));
            // Only a hit marks the event handled. A press on empty map stays unhandled, yet the
            // method still returns true.
            if (areaId != 0L)
            {
                this.SetSelectedConflictId(areaId);
                e.Handled = true;
            }
            return true;
        }

        private bool HandleConflictMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (!this.IsEditing3() || GetRouteNetwork() == null) return false;
            // The last pointer position is recorded even while a button is held.
            var loc = e.GetPosition(this.OverlayLayer); lastPointer = loc;
            // With a button pressed, the hover update is skipped, so the cursor and tooltip keep
            // their values during a drag.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                return true;
            UpdateConflictHover(loc);
            return true;
        }

        /// <summary>
        /// Sets a hand cursor and a tooltip for the area under the point, or an arrow and no
        /// tooltip when there is none, then refreshes the info panel.
        /// </summary>
        private void UpdateConflictHover(System.Windows.Point point)
        {
            var m = FindConflictAreaAt(point);
            if (m != 0 && CurrentNetwork().ConflictAreas.TryGetValue(m, out var ca))
            {
                MapView.Cursor = Cursors.Hand;
                // The tooltip shows the area id, a description of each of its two links and the
                // status in lower case.
                conflictTooltip = string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752026562),
                        m, DescribeConnectorId(CurrentNetwork().GetRoad(ca.Link1), 0), DescribeConnectorId(CurrentNetwork().GetRoad(ca.Link2), 0), ca.StatusDisplayName.ToLowerInvariant());
            }
            else
            {
                MapView.Cursor = Cursors.Arrow;
                conflictTooltip = null;
            }

            RefreshInfoPanel();
        }

        private bool HandleConflictMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsEditing3() || GetRouteNetwork() == null) return false;

            // A release counts as a click when it lies less than 5 units from the press in MapView
            // coordinates. For example, a press at (100,100) and a release at (103,104) differ by
            // exactly 5.0, which is not a click.
            bool isClick = this.dragStartPoint.HasValue && (e.GetPosition(this.MapView) - this.dragStartPoint.Value).Length < 5.0;
            this.dragStartPoint = null;
            // A click on empty map clears the selection. A click on an area was already selected
            // on mouse down.
            if (isClick && this.FindConflictAreaAt(e.GetPosition(this.OverlayLayer)) == 0L)
                this.SetSelectedConflictId(0L);
            return true;
        }

        private bool HandleConflictKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            bool result = default(bool);
            HandleConflictKeyDownAside(e, ref result);
            return result;
        }

        private void BuildHighlightData()
        {
            BuildHighlightDataAside();
        }

        /// <summary>
        /// Fills the panel only in conflict editing. The title shows the selected area's id and
        /// status, or a default, and the detail shows the hover tooltip or a hint.
        /// </summary>
        private bool UpdateConflictPanel()
        {
            if (!this.IsEditing3()) return false;

            this.infoBorder.Visibility = System.Windows.Visibility.Visible;
            LinkSettings selectedArea = this.focusedConflictAreaId != 0 && CurrentNetwork() != null && CurrentNetwork().ConflictAreas.TryGetValue(focusedConflictAreaId, out var ca) ? ca : null;
            this.StatusTitle.Text = selectedArea == null ? ResourceStrings.GetString(752025657) : (string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(752025796), selectedArea.ID, selectedArea.StatusDisplayName));
            this.DetailText.Text = conflictTooltip ?? ResourceStrings.GetString(752025622);
            return true;
        }

        internal bool IsPriorityEditing()
        {
            return this.isPriorityEditing;
        }

        private void SetPriorityEditing(bool value)
        {
            this.isPriorityEditing = value;
        }

        internal long GetSelectedRuleId()
        {
            return this.focusedMarkerId;
        }

        /// <summary>
        /// True while the first click of a two-click rule creation is pending.
        /// </summary>
        internal bool HasFirstPosition()
        {
            return !this.firstPosition.IsEmpty();
        }

        /// <summary>
        /// Same lock-free combine loop, applied to PriorityRuleChanged.
        /// </summary>
        internal void AddPriorityRuleChangedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.PriorityRuleChanged;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.PriorityRuleChanged, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same lock-free remove loop, applied to PriorityRuleChanged.
        /// </summary>
        internal void RemovePriorityRuleChangedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.PriorityRuleChanged;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.PriorityRuleChanged, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same lock-free combine loop, applied to PriorityEditStarted.
        /// </summary>
        internal void AddPriorityEditStartedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.PriorityEditStarted;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.PriorityEditStarted, value, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same lock-free remove loop, applied to PriorityEditStarted.
        /// </summary>
        internal void RemovePriorityEditStartedHandler(System.EventHandler handler)
        {
            System.EventHandler original;
            System.EventHandler current = this.PriorityEditStarted;
            do
            {
                original = current;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.PriorityEditStarted, value, original);
            }
            while (current != original);
        }

        internal System.Func<NetworkEditor.PriorityRuleData, VHelper.VISSIMPriorityRule, NetworkEditor.PriorityRuleData> GetRuleFactory()
        {
            return this.ruleFactory;
        }

        /// <summary>
        /// Stores the rule factory. While it is non-null, CreatePriorityRule defers applying a new
        /// rule to a PriorityRuleCommand instead of applying it at once.
        /// </summary>
        internal void ApplyResultAction(System.Func<NetworkEditor.PriorityRuleData, VHelper.VISSIMPriorityRule, NetworkEditor.PriorityRuleData> factory)
        {
            this.ruleFactory = factory;
        }

        /// <summary>
        /// Mirrors StartEditing2 for priority rules. It stops conflict editing through
        /// StopEditing2, just as StartEditing2 stops this mode.
        /// </summary>
        internal void StartPriorityEditing()
        {
            if (IsPriorityEditing() || GetRouteNetwork() == null) return;

            EndEditMode(); StopEditing(); StopViewMode(); CancelEditKind(); ExitEditMode(); DeactivateLinkMode(); StopEditing2(); DeactivateBusMode(); HideSelectionOverlay(); DistanceMeasurementToolDeactivate(); GetListGuard().CancelDrawing();
            SetPriorityEditing(true);
            this.OverlayLayer.SetMouseSuppressed(true);
            this.ClearHighlights(null);
            this.RefreshOverlay();
            this.RefreshToolChecks();
            this.PriorityEditStarted?.Invoke(this, EventArgs.Empty);
            Focus();
        }

        /// <summary>
        /// The pending first click and any marker drag are cancelled before the flag is cleared and
        /// normal mouse handling is restored.
        /// </summary>
        internal void StopPriorityEditing()
        {
            if (!IsPriorityEditing()) return;
            ClearFirstPosition();
            CancelMarkerDrag();
            SetPriorityEditing(false);
            this.OverlayLayer.SetMouseSuppressed(false);
            this.MapView.Cursor = null;
            ruleTooltip = null;
            this.RefreshOverlay();
            this.RefreshToolChecks();
        }

        /// <summary>
        /// Marker index -1 means the rule's own position rather than one of its conflict markers.
        /// Selecting rule 0 always forces the index to -1.
        /// </summary>
        internal void SelectPriorityRule(long ruleId, int markerIndex)
        {
            if (ruleId == focusedMarkerId && markerIndex == conflictMarkerIndex) return;
            // PriorityRuleChanged fires only when the rule id changes. A change of marker index
            // within the same rule only redraws.
            bool changed = !(ruleId == focusedMarkerId);
            focusedMarkerId = ruleId; conflictMarkerIndex = ruleId == 0L ? -1 : markerIndex;
            this.RefreshOverlay();
            if(changed) PriorityRuleChanged?.Invoke(this, EventArgs.Empty);
        }

        private VHelper.VISSIMPriorityRule GetSelectedRule()
        {
            return focusedMarkerId != 0L && CurrentNetwork() != null && CurrentNetwork().PriorityRules.TryGetValue(focusedMarkerId, out var mark) ? mark : null;
        }

        /// <summary>
        /// Gives lane 0 and an empty position when no link is under the point or the point cannot
        /// be transformed.
        /// </summary>
        private LanePosition FindLanePosition(System.Windows.Point point, out int lane)
        {
            lane = 0;
            var pos = this.FindLinkConnector(point, false);
            if(pos.IsEmpty() || !OverlayLayer.TryTransformToLocal(point, out Point pos1))
                return default(LanePosition);
            lane = SimulationService.GetLaneAt(pos.GetLink(), pos.Distance, pos1);
            return pos;
        }

        /// <summary>
        /// Finds the rule whose stop line or conflict marker is nearest to the point, within 8
        /// units. Because the comparison uses &lt;=, a later candidate at equal distance replaces
        /// an earlier one.
        /// </summary>
        private long FindPriorityRuleAt(System.Windows.Point point, out int markerIndex)
        {
            markerIndex = -1;
            long rule = 0;
            double dist = 8.0;
            foreach (var i in CurrentNetwork()?.PriorityRules.Values ?? Enumerable.Empty<VHelper.VISSIMPriorityRule>())
            {
                // j = -1 stands for the rule's own link and position. Each j from 0 upward is one
                // of its conflict markers.
                for (int j = -1; j < i.ConflictMarkers.Count; j++)
                {
                    long linkID = j < 0 ? i.LinkID : i.ConflictMarkers[j].LinkID;
                    // All-lanes entries use lane 0, which stands for the whole link width.
                    int lane = j < 0 ? (i.AllLanes ? 0 : i.LaneID) : (i.ConflictMarkers[j].AllLanes ? 0 : i.ConflictMarkers[j].LaneID);
                    double onLink = j < 0 ? i.Position : i.ConflictMarkers[j].Position;
                    var conn = CurrentNetwork().GetRoad(linkID);
                    // Entries are skipped when the link has fewer than 2 distance points or the
                    // lane number exceeds the link's lane count.
                    if (conn?.GetDistancePoints() == null || conn.GetDistancePoints().Count < 2 || lane > conn.GetLanewidths().Count)
                        continue;
                    var info = LanePosition.GetPoint(conn, onLink, out var perPt);
                    var onLane = lane < 1 ? info : SimulationService.GetLanePoint(conn, onLink, new[] { lane });
                    // dir is perPt turned a quarter turn, scaled to half the lane width, or half
                    // the total width for lane 0. onLane ± dir therefore spans the lane across the
                    // link.
                    var dir = new Vector(-perPt.Y, perPt.X) * (lane < 1 ? conn.GetTotalLaneWidth() / 2 : conn.GetLanewidths()[lane - 1] / 2);
                    if (!OverlayLayer.TryTransformToAncestor(onLane - dir, out Point p1) || !OverlayLayer.TryTransformToAncestor(onLane + dir, out Point p2))
                        continue;
                    var d1 = GeometryHelper.GetDistanceToSegment(point, p1, p2, out Point p3);
                    if (d1 <= dist)
                    { dist = d1; rule = i.ID; markerIndex = j; }
                }
            }
            return rule;
        }

        /// <summary>
        /// Handles a click in two steps. The first click stores a position, and the second creates
        /// a rule from that stored position to the clicked one.
        /// </summary>
        private void HandlePriorityClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            var pos = this.FindLanePosition(e.GetPosition(OverlayLayer), out int lane);
            // With no link under the pointer, the message shown depends on whether a first click
            // is pending.
            if (pos.IsEmpty())
            { PublishMessage(this.HasFirstPosition() ? ResourceStrings.GetString(752026088) : ResourceStrings.GetString(752025988)); return; }

            if (this.HasFirstPosition())
            {
                // The start is copied to locals because ClearFirstPosition resets firstPosition
                // before the rule is created.
                var start = firstPosition;
                var startLane = firstLaneIndex;
                ClearFirstPosition();
                this.CreatePriorityRule(start, startLane, pos, lane);
            }
            else
            {
                // Shift-click with a rule selected adds a conflict marker to that rule instead of
                // starting a new one.
                if (GetSelectedRule() != null && Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var errs = GetRouteNetwork().AddConflictMarker(focusedMarkerId, pos.GetConnector().ID, lane, pos.Distance);
                    // On success, the marker at the last index of the rule's list is selected.
                    if (errs.IsSuccess()) this.SelectPriorityRule(focusedMarkerId, GetSelectedRule().ConflictMarkers.Count - 1);
                    PublishMessage(errs.IsSuccess() ? (errs.GetMessage() + ResourceStrings.GetString(752337108)) : errs.GetMessage());
                    return;
                }
                // Clears the rule selection before the new first click is recorded.
                this.SelectPriorityRule(0L, -1);

                firstPosition = pos; firstLaneIndex = lane; pendingConflict = pos; pendingLane = lane;
                ruleTooltip = ResourceStrings.GetString(752025914) + DescribeConnectorId(pos.GetConnector(), 0) + ResourceStrings.GetString(752114805) + lane.ToString(System.Globalization.CultureInfo.CurrentCulture) + ResourceStrings.GetString(752025878);
                this.RefreshOverlay();
                Focus();
            }
        }

        /// <summary>
        /// Creation needs a route network, both positions and the new XML format. The older format
        /// only produces a message.
        /// </summary>
        internal void CreatePriorityRule(LanePosition from, int fromLane, LanePosition to, int toLane)
        {
            var vissim = GetRouteNetwork();
            if (vissim == null || from.IsEmpty() || to.IsEmpty()) return;
            if(!CurrentNetwork().IsNewXMLFormat)
                PublishMessage(ResourceStrings.GetString(752136589));
            else
            {
                // Switches priority editing on if it is off. This is a no-op when the mode is
                // already active.
                this.StartPriorityEditing();
                var linkRef = vissim.CreatePriorityRule(from.GetConnector().ID, fromLane, from.Distance, to.GetConnector().ID, toLane, to.Distance);

                // Without a factory the rule is applied at once. With a factory, the link
                // reference is kept and the command is queued on the dispatcher, so it runs after
                // the current input handling finishes.
                if(GetRuleFactory() == null)
                    ApplyPriorityResult(vissim.Apply(linkRef));
                else
                {
                    pendingLinkRef = linkRef;
                    this.RefreshOverlay();
                    PriorityRuleCommand command = new PriorityRuleCommand { Owner = this, PendingLink = linkRef, Service = vissim };
                    this.Dispatcher.BeginInvoke(new System.Action(command.LoadPriorityRule));
                }
            }
        }

        /// <summary>
        /// Selects the created rule only when the result succeeded and carries a rule. Otherwise it
        /// just shows the result's message.
        /// </summary>
        private void ApplyPriorityResult(ActionResult result)
        {
            if (result.IsSuccess() && result.GetResult() is VHelper.VISSIMPriorityRule w)
            {
                this.SelectPriorityRule(w.ID, -1);
                PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
            }
            else
                PublishMessage(result.GetMessage());
        }

        /// <summary>
        /// Does nothing when no first click is pending. firstLaneIndex and pendingLane are left as
        /// they are.
        /// </summary>
        private void ClearFirstPosition()
        {
            if (!this.HasFirstPosition()) return;

            firstPosition = default(LanePosition);
            pendingConflict = default(LanePosition);
            ruleTooltip = null;
            this.RefreshOverlay();
        }

        private bool HandlePriorityMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsPriorityEditing() || GetRouteNetwork() == null) return false;
            this.Focus();
            // While waiting for the second click, the method returns true without hit-testing and
            // leaves the event unhandled.
            if (this.HasFirstPosition()) return true;

            dragPoint = new Point?(e.GetPosition(this.MapView));
            isDragging3 = false;
            long ruleId = this.FindPriorityRuleAt(e.GetPosition(this.OverlayLayer), out int markerIndex);
            if (ruleId == 0L) return true;

            this.SelectPriorityRule(ruleId, markerIndex);

            e.Handled = true;
            // A double-click opens the conflict selection for the rule. The marker index is
            // clamped to 0, so the rule's own line (-1) maps to marker 0.
            if (e.ClickCount >= 2) { dragPoint = null; this.SelectLinkConflict(ruleId, Math.Max(0, markerIndex)); return true; }

            // Otherwise a marker drag starts. Capturing the mouse keeps move and up events
            // arriving even when the pointer leaves the map.
            isMarkerDragging = true; dragPosition = default(LanePosition); this.MapView.CaptureMouse();
            UpdateHitTestMode(); return true;
        }
    }
}
