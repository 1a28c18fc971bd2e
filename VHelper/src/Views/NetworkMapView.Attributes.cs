/*
 * Handles pointer input on the network map for placing and inspecting lane-based objects, and runs
 * the separate polygon edit modes for nodes, sections and obstacles. A press on a lane stores the
 * pressed link, lane, distance and screen point. Drags past a small threshold stretch a preview
 * span, and the release hands the final span to ShowSectionInfoAtDistance, which resolves it
 * through the kind's descriptor. Hover, drag and handle previews all write the shared routeState
 * hover fields and statusText, which ShowSelectionDetails and ShowSelectionHeader then read.
 * EnterEditMode shuts down every other tool before it switches mode, and each mode keeps its own
 * selected id with its own change and start events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SelectableShape = System.Tuple<long, System.Collections.Generic.List<System.Windows.Point>, string>;

namespace Views {
    public sealed partial class NetworkMapView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        /// <summary>
        /// Single-point variant: the end distance equals the start distance, so the resolved span
        /// has zero length. An empty position passes 0, but the callee then returns at its guard
        /// anyway.
        /// </summary>
        internal void ShowSectionInfo(EditKind kind, LanePosition position, int lane) {
            ShowSectionInfoAtDistance(kind, position, lane, position.IsEmpty() ? 0d : position.Distance);
        }

        // ShowSectionInfoAtDistance: its kind label (GetKindLabel, standing nowhere) is GetKindTitle, the only
        // kind text beside GetKindName, as the sibling control's GetKindLabel stands beside its GetKindName
        internal void ShowSectionInfoAtDistance(EditKind kind, LanePosition position, int lane, double distance) {
            // The context carries the owner, the kind and, later, the resolved closure. Its Run is
            // what gets queued when the descriptor returns a fallback.
            LinkSelectionContext context = new LinkSelectionContext();
            context.Owner = this;
            context.Item = kind;
            if (GetRouteNetwork() == null || position.IsEmpty() || context.Item == EditKind.None) {
                return;
            }
            // Networks not in the new XML format only get a message: the title's first character
            // is upper-cased (e.g. "abc" becomes "Abc") and the method returns before
            // BeginEditKind, so no edit state is started.
            if (!CurrentNetwork().IsNewXMLFormat) {
                PublishMessage(char.ToUpperInvariant(GetKindTitle(context.Item)[0]).ToString() + GetKindTitle(context.Item).Substring(1) + ResourceStrings.Get(752037926));
                return;
            }
            BeginEditKind(context.Item);
            // Resolve receives the link, the lane, the pressed distance and the end distance. With
            // no FallbackFactory the shape is built and reported at once. Otherwise the closure's
            // OffsetX and OffsetY are previewed as start and length before Run is deferred.
            context.Closure = GetKindDescriptor(context.Item).Resolve(position.GetLink(), lane, position.Distance, distance);
            if (context.Closure.FallbackFactory == null) {
                ShowObjectInfo(context.Item, context.Closure.ShapeFactory());
            } else {
                routeState.HoverPosition = new LanePosition(position.GetLink(), context.Closure.OffsetX, 0d);
                routeState.HoverLane = lane;
                routeState.HoverLength = context.Closure.OffsetY;
                RefreshOverlay();
                // BeginInvoke queues Run on the dispatcher, so it executes after this handler
                // returns instead of inline.
                Dispatcher.BeginInvoke(new Action(context.Run));
            }
        }

        /// <summary>
        /// The id is found by testing the result item against each known object type in turn. The
        /// first match supplies its ID, and a null item or an unlisted type yields 0.
        /// </summary>
        private void ShowObjectInfo(EditKind kind, ActionResult result) {
            long id = (result.GetItem() as VHelper.VISSIMStopSign)?.ID
                ?? (result.GetItem() as VHelper.VISSIMSignalHead)?.ID
                ?? (result.GetItem() as ReducedSpeedArea2)?.ID
                ?? (result.GetItem() as DesiredSpeedDecision)?.ID
                ?? (result.GetItem() as Detector)?.ID
                ?? (result.GetItem() as ReducedSpeedArea)?.ID
                ?? (result.GetItem() as DecisionPoint)?.ID
                ?? (result.GetItem() as VHelper.VISSIMParkingLot)?.ID
                ?? (result.GetItem() as BusStop)?.ID
                ?? (result.GetItem() as PavementMarking)?.ID
                ?? (result.GetItem() as VHelper.VISSIMVehicleAttributeDecision)?.ID
                ?? 0L;
            // Selection only changes on success with a nonzero id. A failure, or a success whose
            // item type is not listed above, only publishes the result message.
            if (result.IsSuccess() && id != 0L) {
                SetSelection(kind, id);
                PublishMessage(result.GetMessage() + ResourceStrings.Get(752337108));
            } else {
                PublishMessage(result.GetMessage());
            }
        }

        /// <summary>
        /// The descriptor's Source turns the id into a result. A null descriptor or a null result
        /// stops here silently; otherwise Apply is deferred through the dispatcher.
        /// </summary>
        internal void ShowSectionItem(EditKind kind, long id) {
            ResultApplier applier = new ResultApplier();
            applier.Owner = this;
            applier.Target = kind;
            if (GetRouteNetwork() == null || CurrentNetwork() == null) {
                return;
            }
            applier.ResultSource = GetKindDescriptor(applier.Target)?.Source.Invoke(id);
            if (applier.ResultSource == null) {
                return;
            }
            Dispatcher.BeginInvoke(new Action(applier.Apply));
        }

        /// <summary>
        /// Returns false, with a hint naming the current kind, when the press is not on a lane. On
        /// success it captures the mouse so later moves and the release reach MapView even off the
        /// map.
        /// </summary>
        private bool HandleMousePressed(MouseButtonEventArgs e) {
            int lane;
            LanePosition position = FindLanePosition(e.GetPosition(OverlayLayer), out lane);
            if (position.IsEmpty()) {
                PublishMessage(ResourceStrings.Get(752037899) + GetKindName(GetEditKind()) + ResourceStrings.Get(752038122));
                return false;
            }
            // Ends any leftover press before the new one is stored. EndDrag2 resets
            // pressedLocation and releases capture, so calling it after the assignments would wipe
            // them.
            EndDrag2();
            pressedLinkId = GetEditKind();
            pressedLocation = position;
            pressedLane = lane;
            // Stored in MapView coordinates for the drag threshold. Its HasValue is the flag that
            // EndDrag2 and HandleMouseReleased check to tell whether a press is active.
            pressedPoint = e.GetPosition(MapView);
            isDragging = false;
            MapView.CaptureMouse();
            Focus();
            // Called with the press distance itself, so a zero-length preview and status text
            // appear before any movement.
            ApplyDragDistance(position.Distance);
            return true;
        }

        private void HandleMouseDrag(MouseEventArgs e, Point point) {
            // Requires an active press, since pressedPoint.Value is read. Dragging starts once the
            // pointer is 5 units from the press point, e.g. a move of (3,4) has length 5, and it
            // stays on until the next press.
            if (!isDragging && (e.GetPosition(MapView) - pressedPoint.Value).Length >= 5d) {
                isDragging = true;
            }
            Point local;
            if (isDragging && OverlayLayer.TryTransformToLocal(point, out local)) {
                // The point is projected onto the pressed link, not the link under the cursor, so
                // the span stays on one link. Points that give an empty position are ignored and
                // the last distance is kept.
                LanePosition position = LanePosition.FromPoint(pressedLocation.GetLink(), local);
                if (!position.IsEmpty()) {
                    ApplyDragDistance(position.Distance);
                }
            }
        }

        /// <summary>
        /// The span runs from the smaller distance, with the absolute difference as its length, so
        /// dragging backwards works. For a press at 40, dragging to 25 gives start 25 and length
        /// 15, and dragging to 60 gives start 40 and length 20.
        /// </summary>
        private void ApplyDragDistance(double distance) {
            double start = Math.Min(pressedLocation.Distance, distance);
            routeState.HoverPosition = new LanePosition(pressedLocation.GetLink(), start, 0d);
            routeState.HoverLane = pressedLane;
            routeState.HoverLength = Math.Abs(distance - pressedLocation.Distance);
            // The raw end distance is kept so the release can pass it on; the start and length
            // above are derived for display only.
            draggedDistance = distance;
            statusText = ResourceStrings.Get(752037964) + GetKindName(pressedLinkId) + ResourceStrings.Get(752038308) + DescribeConnectorId(pressedLocation.GetLink(), 0L) + ResourceStrings.Get(752114805) + pressedLane.ToString(CultureInfo.CurrentCulture) + ResourceStrings.Get(752237291);
            RefreshOverlay();
        }

        /// <summary>
        /// Returns false when no press is active. The press values are copied to locals first
        /// because EndDrag2 clears pressedLocation. A release that never crossed the drag threshold
        /// uses the press distance, which gives a zero-length span.
        /// </summary>
        private bool HandleMouseReleased(MouseButtonEventArgs e) {
            if (!pressedPoint.HasValue) {
                return false;
            }
            LanePosition position = pressedLocation;
            int lane = pressedLane;
            double distance = isDragging ? draggedDistance : position.Distance;
            EndDrag2();
            e.Handled = true;
            mouseHandled = true;
            ShowSectionInfoAtDistance(pressedLinkId, position, lane, distance);
            return true;
        }

        /// <summary>
        /// Does nothing without an active press. isDragging is left as is here; HandleMousePressed
        /// resets it on the next press.
        /// </summary>
        private void EndDrag2() {
            if (!pressedPoint.HasValue) {
                return;
            }
            pressedPoint = null;
            pressedLocation = default(LanePosition);
            if (MapView.IsMouseCaptured) {
                MapView.ReleaseMouseCapture();
            }
            ClearHoverInfo();
            RefreshOverlay();
        }

        /// <summary>
        /// An existing object under the pointer takes priority over the lane beneath it. The hover
        /// position is cleared first so no stale lane marker stays while over an object.
        /// </summary>
        private void UpdateHoverCursor(Point point) {
            long id = HitTestObject(point);
            routeState.HoverPosition = default(LanePosition);
            string kindName = GetKindName(GetEditKind());
            if (id != 0L) {
                MapView.Cursor = Cursors.Hand;
                statusText = ResourceStrings.Get(752038319) + kindName + ResourceStrings.Get(752231562) + id.ToString(CultureInfo.CurrentCulture) + ResourceStrings.Get(752038278);
            } else {
                int lane;
                LanePosition position = FindLanePosition(point, out lane);
                if (position.IsEmpty()) {
                    MapView.Cursor = Cursors.Arrow;
                    statusText = null;
                } else {
                    MapView.Cursor = Cursors.Cross;
                    routeState.HoverPosition = position;
                    routeState.HoverLane = lane;
                    // Plain hover shows a zero-length marker; only a drag or handle preview gives
                    // a nonzero length.
                    routeState.HoverLength = 0d;
                    // The status hint depends on whether the current kind requires a lane.
                    statusText = DescribeConnectorId(position.GetLink(), 0L) + FormatLaneText(lane) + (RequiresLane(GetEditKind()) ? ResourceStrings.Get(752038182) + kindName + ResourceStrings.Get(752237291) : ResourceStrings.Get(752038355) + kindName + ResourceStrings.Get(752038193));
                }
            }
            RefreshOverlay();
        }

        /// <summary>
        /// Previews moving the active entry: the marker keeps the entry's length and follows the
        /// pointer on whatever link is under it. HoverMissing records that the pointer is off every
        /// lane.
        /// </summary>
        private void UpdateHandleCursor(Point point) {
            int lane;
            LanePosition position = FindLanePosition(point, out lane);
            routeState.HoverMissing = position.IsEmpty();
            ConnectionInfo? entry = FindConnectionInfo(GetEditKind(), activeConnectionId);
            double length = entry.HasValue ? entry.GetValueOrDefault().Length : 0d;
            // The start is pointer distance minus trimLength, clamped to [0, link length minus
            // entry length]. For example, with link 100, entry 30 and trim 5, a pointer at 90
            // gives min(85,70) = 70, and a pointer at 2 gives max(0,-3) = 0. A link shorter than
            // the entry also gives 0.
            routeState.HoverPosition = position.IsEmpty() || length <= 0d ? position : new LanePosition(position.GetLink(), Math.Max(0d, Math.Min(position.Distance - trimLength, position.GetLink().Length - length)), 0d);
            routeState.HoverLane = lane;
            // The length is capped at the link length so the preview never runs past the link end.
            routeState.HoverLength = position.IsEmpty() ? 0d : Math.Min(length, position.GetLink().Length);
            string label = GetKindName(GetEditKind()) + ResourceStrings.Get(752231562) + activeConnectionId.ToString(CultureInfo.CurrentCulture);
            if (position.IsEmpty()) {
                MapView.Cursor = Cursors.Arrow;
                statusText = ResourceStrings.Get(752038267) + label + ResourceStrings.Get(752237291);
            } else {
                MapView.Cursor = Cursors.SizeAll;
                statusText = ResourceStrings.Get(752038236) + label + ResourceStrings.Get(752257559) + DescribeConnectorId(position.GetLink(), 0L) + FormatLaneText(lane) + ResourceStrings.Get(752237291);
            }
            RefreshOverlay();
        }

        /// <summary>
        /// Lane numbers below 1 mean no particular lane and produce no text.
        /// </summary>
        private static string FormatLaneText(int lane) {
            return lane < 1 ? string.Empty : ResourceStrings.Get(752114805) + lane.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Resets every hover field that the previews write, including HoverMissing and statusText.
        /// EndDrag2 relies on this to remove the drag preview.
        /// </summary>
        private void ClearHoverInfo() {
            routeState.HoverPosition = default(LanePosition);
            routeState.HoverLane = 0;
            routeState.HoverLength = 0d;
            routeState.HoverMissing = false;
            statusText = null;
        }

        /// <summary>
        /// When the selected entry can no longer be found, for example after it was deleted, the
        /// selection of that kind is reset to id 0.
        /// </summary>
        private void ClearStaleSelection() {
            if (activeConnectionId != 0L && !FindConnectionInfo(activeLinkId, activeConnectionId).HasValue) {
                SetSelection(activeLinkId, 0L);
            }
        }

        /// <summary>
        /// The entry's Start is looked up as a road to anchor the marker. If the entry or the road
        /// is missing the position is empty, while lane and length still come from the entry
        /// whenever it exists.
        /// </summary>
        private void RefreshConnectorSelection() {
            ConnectionInfo? entry = activeConnectionId != 0L ? FindConnectionInfo(activeLinkId, activeConnectionId) : null;
            VISSIMLinkConnector connector = entry.HasValue ? CurrentNetwork().GetRoad(entry.Value.Start) : null;
            routeState.SelectedPosition = connector != null ? new LanePosition(connector, entry.Value.Offset, 0d) : default(LanePosition);
            routeState.SelectedLane = entry.HasValue ? entry.GetValueOrDefault().Lane : 0;
            routeState.SelectedLength = entry.HasValue ? entry.GetValueOrDefault().Length : 0d;
            // The current edit kind's brush is used when one is active, otherwise the brush of the
            // selected kind.
            routeState.SelectedBrush = GetKindBrush(HasEditKind() ? GetEditKind() : activeLinkId);
        }

        /// <summary>
        /// Returns false only when no edit kind is active. It returns true even when it collapses
        /// the panel for an empty hover position, so the caller still treats the panel as handled.
        /// </summary>
        private bool ShowSelectionDetails() {
            if (!HasEditKind()) {
                return false;
            }
            LanePosition position = routeState.HoverPosition;
            if (position.IsEmpty() || GetRouteNetwork() == null) {
                DetailsPanel.Visibility = Visibility.Collapsed;
                return true;
            }
            string kindName = GetKindName(GetEditKind());
            DetailsConflictText.Text = showObjectIds ? ResourceStrings.Get(752133320) + kindName + ResourceStrings.Get(752231562) + activeConnectionId.ToString(CultureInfo.CurrentCulture) : ResourceStrings.Get(752105153) + kindName;
            // A length line is added only for a nonzero span, i.e. during a drag or handle
            // preview.
            if (routeState.HoverLength > 0d) {
                DetailsConflictText.Text = DetailsConflictText.Text
                    + ResourceStrings.Get(752226830)
                    + UnitConverter.FromMetersIfImperial(routeState.HoverLength, CurrentNetwork()?.ShortDistanceUnit == 1 ? 1 : 0).ToString(ResourceStrings.Get(752257827), CultureInfo.CurrentCulture)
                    + ResourceStrings.Get(752231562)
                    + UnitConverter.ShortDistanceLabel(CurrentNetwork()?.ShortDistanceUnit == 1 ? 1 : 0)
                    + ResourceStrings.Get(752038219);
            }
            typeText.Text = position.GetLink() is VISSIMConnector ? ResourceStrings.Get(752036425) : ResourceStrings.Get(752036442);
            idText.Text = !string.IsNullOrWhiteSpace(position.GetLink().Name)
                ? position.GetLink().ID.ToString(CultureInfo.CurrentCulture) + ResourceStrings.Get(752235934) + position.GetLink().Name
                : position.GetLink().ID.ToString(CultureInfo.CurrentCulture);
            DetailsLabelText.Text = ResourceStrings.Get(752269748);
            // A ShortDistanceUnit of exactly 1 selects unit 1. Any other value, or a null network,
            // selects 0, and the distance is converted from meters accordingly.
            int unit = CurrentNetwork()?.ShortDistanceUnit == 1 ? 1 : 0;
            distanceText.Text = UnitConverter.FromMetersIfImperial(position.Distance, unit).ToString(ResourceStrings.Get(752257827), CultureInfo.CurrentCulture) + ResourceStrings.Get(752231562) + UnitConverter.ShortDistanceLabel(unit);
            DetailsNoteText.Visibility = Visibility.Visible;
            DetailsDistanceText.Visibility = Visibility.Visible;
            DetailsNoteText.Text = ResourceStrings.Get(752039615);
            // With a lane of 1 or more this shows that lane against the link's lane count;
            // otherwise it shows a text with the count alone.
            DetailsDistanceText.Text = routeState.HoverLane >= 1
                ? routeState.HoverLane.ToString(CultureInfo.CurrentCulture) + ResourceStrings.Get(752225921) + position.GetLink().NumofLanes.ToString(CultureInfo.CurrentCulture)
                : ResourceStrings.Get(752039587) + position.GetLink().NumofLanes.ToString(CultureInfo.CurrentCulture);
            DetailsPanel.Visibility = Visibility.Visible;
            PositionInfoPanel();
            return true;
        }

        // ShowSelectionHeader: the same kind label (GetKindTitle)
        private bool ShowSelectionHeader() {
            if (!HasEditKind()) {
                return false;
            }
            infoBorder.Visibility = Visibility.Visible;
            string kindName = GetKindName(GetEditKind());
            // The entry is only looked up when the selected kind matches the current edit kind and
            // the id is nonzero. A selection of another kind falls back to the plain title.
            ConnectionInfo? entry = activeLinkId != GetEditKind() || activeConnectionId == 0L ? null : FindConnectionInfo(GetEditKind(), activeConnectionId);
            if (entry.HasValue) {
                // Format arguments: the kind's upper-cased first character, the rest of the kind
                // name, the entry id, its start road id and an optional lane suffix.
                StatusTitle.Text = string.Format(CultureInfo.CurrentCulture, ResourceStrings.Get(752039574),
                    char.ToUpperInvariant(kindName[0]),
                    kindName.Substring(1),
                    entry.Value.Id,
                    entry.Value.Start,
                    entry.Value.Lane >= 1 ? ResourceStrings.Get(752228610) + entry.Value.Lane.ToString(CultureInfo.CurrentCulture) : string.Empty);
            } else {
                StatusTitle.Text = char.ToUpperInvariant(GetKindTitle(GetEditKind())[0]).ToString() + GetKindTitle(GetEditKind()).Substring(1);
            }
            // Live hover or drag text takes precedence. Otherwise the hint depends on whether an
            // entry is selected and whether the kind requires a lane.
            DetailText.Text = statusText ?? (entry.HasValue
                ? ResourceStrings.Get(752039561)
                : (RequiresLane(GetEditKind()) ? ResourceStrings.Get(752037899) + kindName + ResourceStrings.Get(752039460) : ResourceStrings.Get(752038031) + kindName + ResourceStrings.Get(752039460)) + ResourceStrings.Get(752039431));
            return true;
        }

        internal EditMode GetEditMode() {
            return editMode;
        }

        private void SetEditMode(EditMode mode) {
            editMode = mode;
        }

        internal bool IsNodeMode() {
            return GetEditMode() == EditMode.Node;
        }

        internal bool IsSectionMode() {
            return GetEditMode() == EditMode.Section;
        }

        internal bool IsObstacleMode() {
            return GetEditMode() == EditMode.Obstacle;
        }

        /// <summary>
        /// True in any of the three edit modes.
        /// </summary>
        internal bool IsEditing2() {
            return GetEditMode() != EditMode.None;
        }

        internal DrawMode GetActiveNetwork() {
            return activeNetwork;
        }

        /// <summary>
        /// Switching to the same mode is a no-op. Otherwise the drawing is cleared and any drag
        /// cancelled before the switch, so nothing half-drawn carries over.
        /// </summary>
        internal void SetActiveNetwork(DrawMode mode) {
            if (activeNetwork == mode) {
                return;
            }
            ClearDrawing();
            CancelDrag2();
            activeNetwork = mode;
            UpdateToolButtons();
            RefreshInfoPanel();
        }

        internal long GetSelectedObstacleId() {
            return endRouteId;
        }

        internal long GetSelectedNodeId() {
            return focusedNodeId;
        }

        internal long GetSelectedSectionId() {
            return endDecisionId;
        }

        /// <summary>
        /// Reports in-progress drawing, meaning drawn points or a pending dragStart2, not the
        /// selected ids.
        /// </summary>
        internal bool HasSelection() {
            return drawnPoints.Count > 0 || dragStart2.HasValue;
        }

        /// <summary>
        /// Lock-free subscription: it reads the delegate, swaps in the combined one with
        /// CompareExchange, and retries if another thread changed the field in between. The
        /// remaining add and remove pairs follow the same loop.
        /// </summary>
        internal void AddNodeSelectionChanged(EventHandler handler) {
            EventHandler current = NodeSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref NodeSelectionChanged, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveNodeSelectionChanged(EventHandler handler) {
            EventHandler current = NodeSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                // Delegate.Remove returns null once the last handler is removed, so the raise
                // sites check for null with ?.Invoke.
                current = Interlocked.CompareExchange(ref NodeSelectionChanged, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void AddNodeEditStarted(EventHandler handler) {
            EventHandler current = NodeEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref NodeEditStarted, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveNodeEditStarted(EventHandler handler) {
            EventHandler current = NodeEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref NodeEditStarted, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void AddSectionSelectionChanged(EventHandler handler) {
            EventHandler current = SectionSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref SectionSelectionChanged, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveSectionSelectionChanged(EventHandler handler) {
            EventHandler current = SectionSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref SectionSelectionChanged, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void AddSectionEditStarted(EventHandler handler) {
            EventHandler current = SectionEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref SectionEditStarted, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveSectionEditStarted(EventHandler handler) {
            EventHandler current = SectionEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref SectionEditStarted, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void AddObstacleSelectionChanged(EventHandler handler) {
            EventHandler current = ObstacleSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref ObstacleSelectionChanged, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveObstacleSelectionChanged(EventHandler handler) {
            EventHandler current = ObstacleSelectionChanged;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref ObstacleSelectionChanged, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void AddObstacleEditStarted(EventHandler handler) {
            EventHandler current = ObstacleEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref ObstacleEditStarted, (EventHandler)Delegate.Combine(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal void RemoveObstacleEditStarted(EventHandler handler) {
            EventHandler current = ObstacleEditStarted;
            EventHandler previous;
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref ObstacleEditStarted, (EventHandler)Delegate.Remove(previous, handler), previous);
            } while (!ReferenceEquals(current, previous));
        }

        internal Func<ConflictRule, NodeInfo, IList<Point>, ConflictRule> GetGeometryFactory() {
            return geometryFactory;
        }

        /// <summary>
        /// The two overloads differ only by delegate type; the argument's type picks which factory
        /// field is set.
        /// </summary>
        internal void ApplyResultAction(Func<ConflictRule, NodeInfo, IList<Point>, ConflictRule> factory) {
            geometryFactory = factory;
        }

        internal Func<NodeShape, Intersection, NodeShape> GetNodeFactory() {
            return nodeFactory;
        }

        internal void ApplyResultAction(Func<NodeShape, Intersection, NodeShape> factory) {
            nodeFactory = factory;
        }

        internal void BeginNodeEdit() {
            EnterEditMode(EditMode.Node);
        }

        internal void BeginSectionEdit() {
            EnterEditMode(EditMode.Section);
        }

        internal void BeginObstacleEdit() {
            EnterEditMode(EditMode.Obstacle);
        }

        /// <summary>
        /// Ignores None, the mode already active and a missing network. Every other tool is shut
        /// down before the mode is set, so only one interaction mode owns the input.
        /// </summary>
        private void EnterEditMode(EditMode mode) {
            if (mode == EditMode.None || GetEditMode() == mode || GetRouteNetwork() == null) {
                return;
            }
            // Runs while the old mode is still set, so moving directly between edit modes clears
            // the previous mode's drawing and drag. When no mode is active it returns at once.
            ExitEditMode();
            EndEditMode();
            StopEditing();
            StopViewMode();
            CancelEditKind();
            DeactivateLinkMode();
            StopPriorityEditing();
            StopEditing2();
            DeactivateBusMode();
            HideSelectionOverlay();
            DistanceMeasurementToolDeactivate();
            GetListGuard().CancelDrawing();
            SetEditMode(mode);
            // Mouse handling on the overlay is suppressed while editing; ExitEditMode turns it
            // back on.
            OverlayLayer.SetMouseSuppressed(true);
            ClearHighlights(null);
            RefreshOverlay();
            RefreshToolChecks();
            UpdateToolButtons();
            EventHandler handler;
            switch (mode) {
            case EditMode.Section:
                handler = SectionEditStarted;
                break;
            case EditMode.Obstacle:
                handler = ObstacleEditStarted;
                break;
            // The default branch means Node, because the guard above has already excluded None.
            default:
                handler = NodeEditStarted;
                break;
            }
            handler?.Invoke(this, EventArgs.Empty);
            Focus();
        }

        /// <summary>
        /// Undoes what EnterEditMode set: overlay mouse handling, cursor and hover message. This
        /// method does not reset the three selected ids itself.
        /// </summary>
        internal void ExitEditMode() {
            if (!IsEditing2()) {
                return;
            }
            ClearDrawing();
            CancelDrag2();
            StopDragging();
            SetEditMode(EditMode.None);
            UpdateToolButtons();
            OverlayLayer.SetMouseSuppressed(false);
            MapView.Cursor = null;
            hoverMessage = null;
            RefreshOverlay();
            RefreshToolChecks();
        }

        /// <summary>
        /// Changes only on a new id. The overlay is refreshed before the event is raised, and the
        /// section and obstacle setters below keep the same order.
        /// </summary>
        internal void SetSelectedNodeId(long id) {
            if (id == focusedNodeId) {
                return;
            }
            focusedNodeId = id;
            RefreshOverlay();
            NodeSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetSelectedSectionId(long id) {
            if (id == endDecisionId) {
                return;
            }
            endDecisionId = id;
            RefreshOverlay();
            SectionSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetSelectedObstacleId(long id) {
            if (id == endRouteId) {
                return;
            }
            endRouteId = id;
            RefreshOverlay();
            ObstacleSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private string GetModeLabel() {
            return GetEditMode() == EditMode.Section ? ResourceStrings.Get(752323236) : GetEditMode() == EditMode.Obstacle ? ResourceStrings.Get(752322783) : ResourceStrings.Get(752321744);
        }

        private string GetModeHint() {
            return GetEditMode() == EditMode.Section ? ResourceStrings.Get(752105007) : GetEditMode() == EditMode.Obstacle ? ResourceStrings.Get(752105016) : ResourceStrings.Get(752231464);
        }

        /// <summary>
        /// With no edit mode active this falls through to the node id, as the label, hint and
        /// setter methods do.
        /// </summary>
        private long GetSelectedId2() {
            return GetEditMode() == EditMode.Section ? endDecisionId : GetEditMode() == EditMode.Obstacle ? endRouteId : focusedNodeId;
        }

        private void SetSelectedId(long id) {
            if (GetEditMode() == EditMode.Section) {
                SetSelectedSectionId(id);
            } else if (GetEditMode() == EditMode.Obstacle) {
                SetSelectedObstacleId(id);
            } else {
                SetSelectedNodeId(id);
            }
        }

        /// <summary>
        /// Yields (id, points, name) tuples in the dictionary's enumeration order, or nothing
        /// without a network. The Select is lazy, so it reads the dictionary when it is enumerated.
        /// </summary>
        private IEnumerable<SelectableShape> GetSelectableItems() {
            if (CurrentNetwork() == null) {
                return Enumerable.Empty<SelectableShape>();
            }
            return GetEditMode() == EditMode.Section
                ? CurrentNetwork().Sections.Values.Select(section => Tuple.Create<long, List<Point>, string>(section.ID, section.Points, section.Name))
                : GetEditMode() == EditMode.Obstacle
                    ? CurrentNetwork().Obstacles.Values.Select(obstacle => Tuple.Create<long, List<Point>, string>(obstacle.ID, obstacle.Points, obstacle.Name))
                    : CurrentNetwork().Nodes.Values.Select(node => Tuple.Create<long, List<Point>, string>(node.ID, node.Points, node.Name));
        }

        /// <summary>
        /// Returns null for id 0, for a missing network, or when the id is no longer in the current
        /// mode's dictionary.
        /// </summary>
        private SelectableShape GetSelectedItem() {
            long id = GetSelectedId2();
            if (id == 0L || CurrentNetwork() == null) {
                return null;
            }
            if (GetEditMode() == EditMode.Section) {
                MapElement section;
                return CurrentNetwork().Sections.TryGetValue(id, out section) ? Tuple.Create<long, List<Point>, string>(section.ID, section.Points, section.Name) : null;
            }
            if (GetEditMode() == EditMode.Obstacle) {
                NodeInfo obstacle;
                return CurrentNetwork().Obstacles.TryGetValue(id, out obstacle) ? Tuple.Create<long, List<Point>, string>(obstacle.ID, obstacle.Points, obstacle.Name) : null;
            }
            Intersection node;
            return CurrentNetwork().Nodes.TryGetValue(id, out node) ? Tuple.Create<long, List<Point>, string>(node.ID, node.Points, node.Name) : null;
        }

        /// <summary>
        /// Sends the save to the network method that matches the current mode and returns its
        /// result unchanged.
        /// </summary>
        private ActionResult CreateModeItem(long id, IList<Point> points, string name) {
            return GetEditMode() == EditMode.Section ? GetRouteNetwork().SaveSection(id, points, name) : GetEditMode() == EditMode.Obstacle ? GetRouteNetwork().SaveObstacle(id, points, name) : GetRouteNetwork().SaveNode(id, points, name);
        }

        /// <summary>
        /// Returns 0 when there is no network or the point cannot be mapped to overlay coordinates.
        /// </summary>
        private long FindItemIdAt(Point point) {
            HitTestContext context = new HitTestContext();
            if (CurrentNetwork() == null || !OverlayLayer.TryTransformToLocal(point, out context.Point)) {
                return 0L;
            }
            SelectableShape selected = GetSelectedItem();
            // The current selection is checked first, provided it is a polygon of at least 3
            // points, so it wins over shapes that overlap it.
            if (selected != null && selected.Item2.Count >= 3 && GeometryHelper.IsPointInPolygon(context.Point, selected.Item2)) {
                return selected.Item1;
            }
            // Otherwise the last item containing the point wins, and LastOrDefault gives 0 when
            // none matches.
            return GetSelectableItems().Where(context.ContainsPoint).Select(item => item.Item1).LastOrDefault();
        }
    }
}
