/*
 * Handles mouse and keyboard input on the map overlay for editing polygon items. It inserts points
 * on edges, drags single vertices or whole shapes, draws new polygons point by point, and in
 * obstacle mode drags out circles in one step or rectangles in two. Screen positions become world
 * points through OverlayLayer.TryTransformToLocal, and world points go back through
 * TryTransformToAncestor, so hit tests use pixel distances (7 px to grab, 5 px to count as a
 * drag). The gesture in progress lives in shared fields (drawnPoints, dragStart2, dragPivot,
 * dragCurrent, isVertexDragging, vertexDragPoints, highlightPoint, hoverMessage).
 * UpdateRenderState and UpdateInfoPanel turn these fields into drawing state and text. Finished
 * shapes go to CommitRoute, CommitPoints or SubmitPoints according to the edit mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    public sealed partial class NetworkMapView : UserControl
    {
        /// <summary>
        /// Finds where a click or hover would insert a new vertex on an item's edge and returns
        /// (item id, index of the edge's start vertex, world point), or null. Distances are
        /// measured in screen pixels, but the returned point is placed on the world-space edge. It
        /// returns null when no network is loaded or no edge qualifies.
        /// </summary>
        private Tuple<long, int, Point> FindClosestSegmentPoint(Point position)
        {
            Tuple<long, int, Point> result = null;
            if (CurrentNetwork() == null)
            {
                return null;
            }
            Tuple<long, int, Point> best = null;
            // Pixel tolerance, which also serves as the best distance so far. It shrinks with
            // every accepted hit and is not reset between items, so a later item must be at least
            // as close to win.
            double bestDistance = 7d;
            long selectedId = GetSelectedId2();
            // Sort key 0 for the selected item and 1 for the others, so the selected item is
            // tested first. OrderBy is stable, so the other items keep their order.
            foreach (Tuple<long, List<Point>, string> item in GetSelectableItems().OrderBy(delegate (Tuple<long, List<Point>, string> candidate)
            {
                if (candidate.Item1 != selectedId)
                {
                    return 1;
                }
                return 0;
            }))
            {
                List<Point> points = item.Item2;
                // Items with fewer than three points are not polygons and have no edges to split.
                if (points == null || points.Count < 3)
                {
                    continue;
                }
                for (int index = 0; index < points.Count; index++)
                {
                    Point start = points[index];
                    // The modulo wraps the last vertex to the first, so the closing edge is
                    // included. With 4 points, index 3 pairs points[3] with points[0].
                    Point end = points[(index + 1) % points.Count];
                    if (!OverlayLayer.TryTransformToAncestor(start, out var screenStart) || !OverlayLayer.TryTransformToAncestor(end, out var screenEnd))
                    {
                        continue;
                    }
                    double distance = GeometryHelper.GetDistanceToSegment(position, screenStart, screenEnd, out var projected);
                    // A hit is rejected if its projection falls within 7 px of either end of the
                    // edge. Near a vertex, the press belongs to FindVertexIndexNear (vertex drag)
                    // instead of inserting a point.
                    if (distance <= bestDistance && !((projected - screenStart).Length < 7d) && !((projected - screenEnd).Length < 7d))
                    {
                        // Relative position of the projection along the screen edge, with 0 for a
                        // zero-length edge. Example: a screen edge 100 px long with the projection
                        // 25 px from its start gives 0.25, so the world point lies a quarter of
                        // the way from start to end.
                        double fraction = ((!((screenEnd - screenStart).Length > 0.0)) ? 0.0 : ((projected - screenStart).Length / (screenEnd - screenStart).Length));
                        bestDistance = distance;
                        best = Tuple.Create(item.Item1, index, start + (end - start) * fraction);
                    }
                }
                // The selected item is sorted first, so a hit found here came from it. That hit
                // wins even if another item has a closer edge, and the search stops.
                if (best != null && item.Item1 == selectedId)
                {
                    result = best;
                    break;
                }
                result = best;
            }
            return result;
        }

        /// <summary>
        /// Splits the edge found by FindClosestSegmentPoint. It works on a copy of the item's
        /// points, and nothing happens if the item is gone or no route network is available.
        /// </summary>
        private void InsertPointOnSegment(Tuple<long, int, Point> target)
        {
            Tuple<long, List<Point>, string> item = GetSelectableItems().FirstOrDefault((Tuple<long, List<Point>, string> candidate) => candidate.Item1 == target.Item1);
            if (item != null && GetRouteNetwork() != null)
            {
                SetSelectedId(target.Item1);
                List<Point> points = item.Item2.ToList();
                // Inserting at edge index + 1 puts the point between the edge's two vertices. For
                // the closing edge (index = Count - 1) it is appended, which places it between the
                // last and first vertex.
                points.Insert(target.Item2 + 1, target.Item3);
                ActionResult result = CreateModeItem(target.Item1, points, ResourceStrings.GetString(752039518));
                // Clears the hover marker, because that edge point has just become a real vertex.
                highlightPoint = null;
                PublishMessage(result.IsValid() ? result.GetMessage() + ResourceStrings.GetString(752039497) + GetModeLabel() + ResourceStrings.GetString(752039848) : result.GetMessage());
                RefreshOverlay();
            }
        }

        /// <summary>
        /// Returns the index of the first vertex of the selected item that lies within 7 screen
        /// pixels of the position. Returns -1 when nothing is selected or no vertex is that close;
        /// vertices whose transform fails are skipped.
        /// </summary>
        private int FindVertexIndexNear(Point position)
        {
            Tuple<long, List<Point>, string> selected = GetSelectedItem();
            if (selected == null)
            {
                return -1;
            }
            for (int index = 0; index < selected.Item2.Count; index++)
            {
                if (OverlayLayer.TryTransformToAncestor(selected.Item2[index], out var screen) && (screen - position).Length <= 7.0)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Press handler for drawing. The order matters: splitting an edge comes first, then shape
        /// dragging, then finishing with a double-click, and otherwise the press adds a point.
        /// </summary>
        private void HandleMouseDown(MouseButtonEventArgs e)
        {
            if (!OverlayLayer.TryTransformToLocal(e.GetPosition(OverlayLayer), out var world))
            {
                return;
            }
            // Edge insertion is offered only when no polygon is being drawn and no shape drag has
            // started, so clicks while drawing always add points.
            if (drawnPoints.Count == 0 && !dragStart2.HasValue)
            {
                Tuple<long, int, Point> segmentPoint = FindClosestSegmentPoint(e.GetPosition(OverlayLayer));
                if (segmentPoint != null)
                {
                    InsertPointOnSegment(segmentPoint);
                    return;
                }
            }
            if (IsObstacleMode() && activeNetwork != 0)
            {
                BeginDrag(world);
            }
            else if (e.ClickCount >= 2 && drawnPoints.Count >= 3)
            {
                FinishDrawing();
            }
            else
            {
                if (drawnPoints.Count == 0)
                {
                    // The first point of a new polygon clears the current selection.
                    SetSelectedId(0L);
                }
                // Skips a point within 0.01 world units of the previous one, for example the
                // second press of a double-click that lands on the same spot.
                if (drawnPoints.Count == 0 || (world - drawnPoints[drawnPoints.Count - 1]).Length > 0.01)
                {
                    drawnPoints.Add(world);
                }
                hoverPoint = world;
                UpdateStatusText();
                RefreshOverlay();
                Focus();
            }
        }

        private void UpdateStatusText()
        {
            // Uses one message template while fewer than three points exist (the shape cannot be
            // finished yet) and another, which also names the mode, once it can be finished.
            hoverMessage = ((drawnPoints.Count < 3) ? string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(752039686), drawnPoints.Count) : string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(752039810), drawnPoints.Count, GetModeLabel()));
        }

        private void FinishDrawing()
        {
            // Copies the points first, because ClearDrawing empties drawnPoints.
            List<Point> worldPoints = new List<Point>(drawnPoints);
            ClearDrawing();
            if (GetEditMode() == EditMode.Section)
            {
                CommitRoute(worldPoints);
            }
            else if (GetEditMode() == EditMode.Obstacle)
            {
                CommitPoints(worldPoints);
            }
            else
            {
                SubmitPoints(worldPoints);
            }
        }

        /// <summary>
        /// A press in obstacle shape mode either starts a new drag or, when a rectangle's first
        /// edge (dragPivot) is already fixed, commits the rectangle at this point.
        /// </summary>
        private void BeginDrag(Point point)
        {
            if (dragPivot.HasValue)
            {
                CommitPreview(point);
                return;
            }
            SetSelectedObstacleId(0L);
            dragStart2 = point;
            dragCurrent = point;
            isDragging2 = true;
            MapView.CaptureMouse();
            // Mouse capture keeps move and release events coming to MapView even when the pointer
            // leaves the control during the drag.
            hoverMessage = ((activeNetwork == DrawMode.Rectangle) ? ResourceStrings.GetString(752039087) : ResourceStrings.GetString(752039772));
            RefreshOverlay();
            Focus();
        }

        /// <summary>
        /// Returns false when no shape drag is active, so the caller can handle the release another
        /// way. Otherwise it claims the event and decides whether the drag was long enough to use.
        /// </summary>
        private bool EndDrag(MouseButtonEventArgs e)
        {
            if (!isDragging2 || !dragStart2.HasValue)
            {
                return false;
            }
            isDragging2 = false;
            if (MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }
            e.Handled = true;
            mouseHandled = true;
            if (OverlayLayer.TryTransformToLocal(e.GetPosition(OverlayLayer), out var world))
            {
                dragCurrent = world;
            }
            // Cancels drags shorter than 5 screen pixels, or with an endpoint that cannot be
            // transformed, and reports a mode-specific message instead of making a tiny shape.
            if (!OverlayLayer.TryTransformToAncestor(dragStart2.Value, out var screenStart) || !OverlayLayer.TryTransformToAncestor(dragCurrent, out var screenEnd) || !((screenEnd - screenStart).Length >= 5.0))
            {
                CancelDrag2();
                PublishMessage((activeNetwork == DrawMode.Rectangle) ? ResourceStrings.GetString(752038933) : ResourceStrings.GetString(752039137));
                return true;
            }
            // A circle is complete on release, with its center at the drag start and its radius
            // set by the release point.
            if (activeNetwork == DrawMode.Circle)
            {
                CommitPreview(dragCurrent);
                return true;
            }
            // For a rectangle, the release fixes the first side (start to pivot). The next click
            // then sets the width, through BeginDrag or HandleMouseLeftButtonDown.
            dragPivot = dragCurrent;
            hoverMessage = ResourceStrings.GetString(752039004);
            RefreshOverlay();
            RefreshInfoPanel();
            return true;
        }

        // BuildPreviewPoints: the circle and the arc outline (NetworkEditor.mqi, mqh of another version) are NetworkEditor.BuildCircleOutline
        // and BuildRectangleOutline(start, end, offset), which the sibling control's same preview (RouteEditorControl.BuildPreviewPath) calls at the same places
        private List<Point> BuildPreviewPoints(Point point)
        {
            if (!dragStart2.HasValue)
            {
                return null;
            }
            Point start = dragStart2.Value;
            if (activeNetwork == DrawMode.Circle)
            {
                return EditedItemsProvider.BuildCircleOutline(start, (point - start).Length);
            }
            if (!dragPivot.HasValue)
            {
                return new List<Point> { start, point };
            }
            // A side shorter than 1e-9 cannot be normalized, so the preview stays a two-point
            // segment. CommitPreview later discards it.
            Vector side = dragPivot.Value - start;
            if (side.Length < 1E-09)
            {
                return new List<Point> { start, dragPivot.Value };
            }
            // Unit normal to the first side. The rectangle's width is the dot product
            // (Vector.Multiply of two vectors) of start-to-pointer with this normal, so it is
            // signed and picks the side. Example: start (0,0), pivot (10,0), pointer (4,3) gives
            // normal (0,1) and offset 3.
            Vector normal = new Vector(0.0 - side.Y, side.X);
            normal.Normalize();
            return EditedItemsProvider.BuildRectangleOutline(start, dragPivot.Value, Vector.Multiply(point - start, normal));
        }

        /// <summary>
        /// Builds the outline before CancelDrag2, because cancelling clears dragStart2, which
        /// BuildPreviewPoints needs. Outlines with fewer than three points are dropped without a
        /// message.
        /// </summary>
        private void CommitPreview(Point point)
        {
            List<Point> list = BuildPreviewPoints(point);
            CancelDrag2();
            if (list != null && list.Count >= 3)
            {
                CommitPoints(list);
            }
        }

        /// <summary>
        /// Resets all shape-drag state. It does nothing when no drag has started, and it releases
        /// capture only while the button is still held (isDragging2).
        /// </summary>
        private void CancelDrag2()
        {
            if (!dragStart2.HasValue)
            {
                return;
            }
            dragStart2 = null;
            dragPivot = null;
            if (isDragging2 && MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }
            isDragging2 = false;
            hoverMessage = null;
            RefreshOverlay();
        }

        /// <summary>
        /// Creates an obstacle from a closed outline. It requires a route network and the new XML
        /// network format, and reports a message otherwise.
        /// </summary>
        internal void CommitPoints(IList<Point> points)
        {
            CommitPointsState state = new CommitPointsState();
            state.Owner = this;
            state.Points = points;
            state.Service = GetRouteNetwork();
            if (state.Service == null)
            {
                return;
            }
            if (!CurrentNetwork().IsNewXMLFormat)
            {
                PublishMessage(ResourceStrings.GetString(752135918));
                return;
            }
            BeginObstacleEdit();
            state.Rule = state.Service.CreateObstacle();
            // Without a geometry factory, the obstacle is applied at once. Otherwise the work is
            // queued on the dispatcher through state.RunSearch.
            if (GetGeometryFactory() == null)
            {
                ApplyResult(state.Service.Apply(state.Points, state.Rule));
                return;
            }
            // Stored so UpdateRenderState keeps drawing the outline as a closed polygon while the
            // queued work is pending.
            committedPoints = state.Points.ToList();
            RefreshOverlay();
            Dispatcher.BeginInvoke(new Action(state.RunSearch));
        }

        /// <summary>
        /// When the result carries a NodeInfo, the new obstacle becomes the selected one before the
        /// message is published.
        /// </summary>
        private void ApplyResult(ActionResult result)
        {
            if (result.IsValid() && result.GetPayload() is NodeInfo info)
            {
                SetSelectedObstacleId(info.ID);
                PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
            }
            else
            {
                PublishMessage(result.GetMessage());
            }
        }

        /// <summary>
        /// Queues context.Run on the dispatcher for an existing obstacle. It needs a formatter, a
        /// geometry factory, a loaded network and an obstacle with this id, and silently returns if
        /// any is missing.
        /// </summary>
        internal void RefreshObstacle(long id)
        {
            ConflictRuleContext context = new ConflictRuleContext();
            context.Owner = this;
            context.Key = id;
            context.Formatter = GetRouteNetwork();
            if (context.Formatter == null || GetGeometryFactory() == null || CurrentNetwork() == null || !CurrentNetwork().Obstacles.TryGetValue(context.Key, out context.Item))
            {
                return;
            }
            context.Rule = context.Formatter.ToRecord(context.Item);
            Dispatcher.BeginInvoke(new Action(context.Run));
        }

        /// <summary>
        /// Deletes the obstacle held in endRouteId. The selection is cleared only when the deletion
        /// succeeds, and the message is published either way.
        /// </summary>
        internal void DeleteSelectedNode()
        {
            if (endRouteId == 0L || GetRouteNetwork() == null)
            {
                return;
            }
            ActionResult result = GetRouteNetwork().DeleteObstacles(new long[] { endRouteId });
            if (result.IsValid())
            {
                SetSelectedObstacleId(0L);
            }
            PublishMessage(result.IsValid() ? (result.GetMessage() + ResourceStrings.GetString(752337108)) : result.GetMessage());
        }

        /// <summary>
        /// Shows the shape tools only in obstacle mode and checks the button that matches
        /// activeNetwork. The panel may be null, in which case nothing happens.
        /// </summary>
        private void UpdateToolButtons()
        {
            if (!(toolPanel == null))
            {
                toolPanel.Visibility = (IsObstacleMode() ? Visibility.Visible : Visibility.Collapsed);
                selectModeButton.IsChecked = activeNetwork == DrawMode.Polygon;
                polygonModeButton.IsChecked = activeNetwork == DrawMode.Rectangle;
                lineModeButton.IsChecked = activeNetwork == DrawMode.Circle;
            }
        }

        private void OnToolChecked(object sender, RoutedEventArgs e)
        {
            // polygonModeButton selects Rectangle, lineModeButton selects Circle, and any other
            // sender selects Polygon.
            SetActiveNetwork((sender == polygonModeButton) ? DrawMode.Rectangle : ((sender != lineModeButton) ? DrawMode.Polygon : DrawMode.Circle));
            Focus();
        }

        internal void SubmitPoints(IList<Point> points)
        {
            SubmitPointsAside(points);
        }

        internal void CommitRoute(IList<Point> points)
        {
            CommitRouteAside(points);
        }

        // HandleCanvasClick: the square around the click (NetworkEditor.mqh(point, size) of another version) is NetworkEditor.BuildSquareOutline(point, size),
        // which the sibling control's same click (RouteEditorControl.OnMapClicked) calls with the same sizes for the same three kinds
        internal void HandleCanvasClick(Point point)
        {
            if (!OverlayLayer.TryTransformToLocal(point, out var world))
            {
                return;
            }
            if (IsSectionMode())
            {
                CommitRoute(EditedItemsProvider.BuildSquareOutline(world, 30.0));
            }
            else if (IsObstacleMode())
            {
                CommitPoints(EditedItemsProvider.BuildSquareOutline(world, 10.0));
            }
            else
            {
                SubmitPoints(EditedItemsProvider.BuildSquareOutline(world, 30.0));
            }
        }

        /// <summary>
        /// When the result carries an Intersection, that record is selected before the message is
        /// published.
        /// </summary>
        private void ShowResult(ActionResult result)
        {
            if (result.IsValid() && result.GetPayload() is Intersection record)
            {
                SetSelectedNodeId(record.ID);
                PublishMessage(result.GetMessage() + ResourceStrings.GetString(752337108));
            }
            else
            {
                PublishMessage(result.GetMessage());
            }
        }

        /// <summary>
        /// Refreshes the overlay only when there were points to remove, so calls with nothing drawn
        /// cost nothing.
        /// </summary>
        private void ClearDrawing()
        {
            if (drawnPoints.Count != 0)
            {
                drawnPoints.Clear();
                hoverPoint = null;
                hoverMessage = null;
                RefreshOverlay();
            }
        }

        /// <summary>
        /// Returns false when not editing or when no route network exists, leaving the press to
        /// other handlers. The checks run in a fixed order: pending rectangle width, drawing in
        /// progress, then selecting or dragging an item.
        /// </summary>
        private bool HandleMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsEditing2() || GetRouteNetwork() == null)
            {
                return false;
            }
            Focus();
            Point position = e.GetPosition(OverlayLayer);
            if (dragPivot.HasValue)
            {
                if (OverlayLayer.TryTransformToLocal(position, out var world))
                {
                    CommitPreview(world);
                }
                e.Handled = true;
                return true;
            }
            // While HasSelection() is true, the press is claimed without starting a drag. Only a
            // double-click with three or more points finishes the shape.
            if (HasSelection())
            {
                if (e.ClickCount >= 2 && drawnPoints.Count >= 3)
                {
                    FinishDrawing();
                    e.Handled = true;
                }
                return true;
            }
            // Records the press in MapView coordinates. HandleMouseMove3 compares against it to
            // tell a click from a drag.
            pressPoint2 = e.GetPosition(MapView);
            pressMoved = false;
            int vertexIndex = FindVertexIndexNear(position);
            // A hit on a vertex of the selected item keeps that item. Otherwise any item under the
            // pointer is hit-tested, and 0 means empty space, where the press is claimed but
            // nothing is selected.
            long id = ((vertexIndex >= 0) ? GetSelectedId2() : FindItemIdAt(position));
            if (id == 0L)
            {
                return true;
            }
            SetSelectedId(id);
            e.Handled = true;
            if (e.ClickCount >= 2)
            {
                // A double-click opens the item instead of dragging. Clearing pressPoint2 stops
                // the release from being treated as a click that clears the selection.
                pressPoint2 = null;
                if (IsNodeMode())
                {
                    EditNodeById(id);
                }
                else if (IsObstacleMode())
                {
                    RefreshObstacle(id);
                }
                return true;
            }
            // The return value is ignored. If the transform fails, origin stays the default point.
            OverlayLayer.TryTransformToLocal(position, out var origin);
            isVertexDragging = true;
            // An index of -1 means the whole shape is moved rather than a single vertex.
            draggedVertexIndex = vertexIndex;
            vertexDragOrigin = origin;
            vertexDragPoints = null;
            MapView.CaptureMouse();
            UpdateHitTestMode();
            return true;
        }

        /// <summary>
        /// Move handler. Its checks run in a fixed order: a shape drag in progress, then drawing,
        /// then a vertex or shape drag, then hover feedback (only when no button is held).
        /// </summary>
        private bool HandleMouseMove3(MouseEventArgs e)
        {
            MouseMoveState state = new MouseMoveState();
            state.Owner = this;
            if (!IsEditing2() || GetRouteNetwork() == null)
            {
                return false;
            }
            Point position = e.GetPosition(OverlayLayer);
            lastPointer = position;
            bool hasWorld = OverlayLayer.TryTransformToLocal(position, out state.Anchor);
            if (dragStart2.HasValue)
            {
                if (hasWorld)
                {
                    dragCurrent = state.Anchor;
                    RefreshOverlay();
                }
                return true;
            }
            if (HasSelection())
            {
                if (hasWorld)
                {
                    hoverPoint = state.Anchor;
                    RefreshOverlay();
                }
                return true;
            }
            // The pointer counts as moved once it is 5 px or more from the press point. Until
            // then, a vertex drag builds no new points.
            if (pressPoint2.HasValue && (e.GetPosition(MapView) - pressPoint2.Value).Length >= 5.0)
            {
                pressMoved = true;
            }
            if (isVertexDragging)
            {
                Tuple<long, List<Point>, string> selected = GetSelectedItem();
                if (pressMoved && selected != null && hasWorld)
                {
                    DragState drag = new DragState();
                    drag.Offset = state.Anchor - vertexDragOrigin;
                    // With a vertex index, the points are mapped through state.SelectPoint, which
                    // holds the pointer's world position. Otherwise every point is mapped through
                    // drag.Translate, which holds the offset from the press position.
                    vertexDragPoints = ((draggedVertexIndex >= 0) ? selected.Item2.Select(state.SelectPoint).ToList() : selected.Item2.Select(drag.Translate).ToList());
                    MapView.Cursor = Cursors.SizeAll;
                    hoverMessage = ((draggedVertexIndex >= 0) ? (ResourceStrings.GetString(752039393) + GetModeLabel() + ResourceStrings.GetString(752231562) + selected.Item1 + ResourceStrings.GetString(752237291)) : (ResourceStrings.GetString(752038236) + GetModeLabel() + ResourceStrings.GetString(752231562) + selected.Item1 + ResourceStrings.GetString(752237291)));
                    RefreshOverlay();
                }
                return true;
            }
            // Hover feedback is skipped while a button is held, for example during panning.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                return true;
            }
            Point? previous = highlightPoint;
            highlightPoint = null;
            // Hover priority is vertex first, then a splittable edge (which sets highlightPoint),
            // then any item, then empty space.
            if (FindVertexIndexNear(position) >= 0)
            {
                MapView.Cursor = Cursors.SizeAll;
                hoverMessage = ResourceStrings.GetString(752039375) + GetModeLabel() + ResourceStrings.GetString(752237291);
            }
            else if (FindClosestSegmentPoint(position) is Tuple<long, int, Point> segmentPoint)
            {
                MapView.Cursor = Cursors.Cross;
                highlightPoint = segmentPoint.Item3;
                hoverMessage = ResourceStrings.GetString(752039189) + GetModeLabel() + ResourceStrings.GetString(752231562) + segmentPoint.Item1.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752038193);
            }
            else
            {
                long id = FindItemIdAt(position);
                if (id != 0L)
                {
                    MapView.Cursor = Cursors.Hand;
                    hoverMessage = ResourceStrings.GetString(752038319) + GetModeLabel() + ResourceStrings.GetString(752231562) + id.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752039283) + (IsSectionMode() ? ResourceStrings.GetString(752237291) : ResourceStrings.GetString(752039254));
                }
                else
                {
                    MapView.Cursor = Cursors.Cross;
                    hoverMessage = null;
                }
            }
            Point? left = highlightPoint;
            Point? right = previous;
            // Redraws only when highlightPoint changed: one is null and the other is not, or both
            // have values that differ. Plain pointer moves therefore do not redraw the overlay.
            if (((left.HasValue == right.HasValue) ? (left.HasValue ? (left.GetValueOrDefault() != right.GetValueOrDefault()) : false) : true) ? true : false)
            {
                RefreshOverlay();
            }
            RefreshInfoPanel();
            return true;
        }

        /// <summary>
        /// Release handler. It ends a vertex or shape drag and commits the moved points, or treats
        /// a click on empty space as clearing the selection.
        /// </summary>
        private bool HandleMouseUp3(MouseButtonEventArgs e)
        {
            if (!IsEditing2() || GetRouteNetwork() == null)
            {
                return false;
            }
            if (HasSelection())
            {
                return true;
            }
            // True when the button went down on this control and the pointer never moved 5 px,
            // meaning a click rather than a drag.
            bool flag = pressPoint2.HasValue && !pressMoved;
            pressPoint2 = null;
            if (isVertexDragging)
            {
                // Reads the drag fields before StopDragging resets them.
                List<Point> item = vertexDragPoints;
                int index = draggedVertexIndex;
                StopDragging();
                e.Handled = true;
                // A click without movement, or a drag that never produced points, leaves the item
                // unchanged.
                if (!flag && item != null)
                {
                    ActionResult result = CreateModeItem(GetSelectedId2(), item, (index >= 0) ? ResourceStrings.GetString(752040631) : ResourceStrings.GetString(752113814));
                    PublishMessage(result.IsValid() ? result.GetMessage() + ResourceStrings.GetString(752337108) : result.GetMessage());
                }
            }
            else if (flag)
            {
                // Reached after a press on empty space, where HandleMouseLeftButtonDown set
                // pressPoint2 but did not start a drag.
                SetSelectedId(0L);
            }
            return true;
        }

        /// <summary>
        /// Resets vertex-drag state and the cursor. Resetting the index to -1 matches the
        /// whole-shape value, so no vertex stays marked as dragged.
        /// </summary>
        private void StopDragging()
        {
            if (!isVertexDragging)
            {
                return;
            }
            isVertexDragging = false;
            vertexDragPoints = null;
            draggedVertexIndex = -1;
            if (MapView.IsMouseCaptured)
            {
                MapView.ReleaseMouseCapture();
            }
            MapView.Cursor = Cursors.Arrow;
            hoverMessage = null;
            RefreshOverlay();
            UpdateHitTestMode();
        }

        /// <summary>
        /// Ignores keys while the text input has focus or any modifier is held. Unhandled keys
        /// return false and do not set e.Handled.
        /// </summary>
        private bool HandleKeyDown2(KeyEventArgs e)
        {
            if (!IsEditing2() || GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != 0)
            {
                return false;
            }
            switch (e.Key)
            {
                // Each Escape undoes one layer: first a shape drag, then point drawing, then a
                // vertex drag, then the selection. Only after all of those does it leave edit
                // mode.
                case Key.Escape:
                    if (dragStart2.HasValue)
                    {
                        CancelDrag2();
                        break;
                    }
                    if (HasSelection())
                    {
                        ClearDrawing();
                        break;
                    }
                    if (isVertexDragging)
                    {
                        StopDragging();
                        break;
                    }
                    if (GetSelectedId2() != 0)
                    {
                        SetSelectedId(0L);
                        break;
                    }
                    ExitEditMode();
                    break;
                case Key.Return:
                    // Return finishes only a shape with at least three points. Otherwise the key
                    // is passed on.
                    if (drawnPoints.Count < 3)
                    {
                        return false;
                    }
                    FinishDrawing();
                    break;
                case Key.Back:
                    if (drawnPoints.Count == 0)
                    {
                        return false;
                    }
                    drawnPoints.RemoveAt(drawnPoints.Count - 1);
                    // Updates the point-count message if drawing continues; otherwise the stale
                    // message is dropped.
                    if (HasSelection())
                    {
                        UpdateStatusText();
                    }
                    else
                    {
                        hoverMessage = null;
                    }
                    RefreshOverlay();
                    break;
                case Key.Delete:
                    if (GetSelectedId2() == 0L)
                    {
                        return false;
                    }
                    // Delete acts on the selection according to the mode: sections, obstacles, or
                    // the default kind.
                    if (IsSectionMode())
                    {
                        RemoveNextNode();
                    }
                    else if (IsObstacleMode())
                    {
                        DeleteSelectedNode();
                    }
                    else
                    {
                        RemovePreviousNode();
                    }
                    break;
                default:
                    return false;
            }
            e.Handled = true;
            return true;
        }

        internal void RemovePreviousNode()
        {
            RemovePreviousNodeAside();
        }

        internal void RemoveNextNode()
        {
            RemoveNextNodeAside();
        }

        /// <summary>
        /// Returns 0 when not editing, so callers find no item.
        /// </summary>
        internal long GetObstacleIdAt(Point point)
        {
            if (!IsEditing2())
            {
                return 0L;
            }
            return FindItemIdAt(point);
        }

        internal void EditNodeById(long id)
        {
            EditNodeByIdAside(id);
        }

        /// <summary>
        /// Copies the edit state into routeState for drawing. The highlight is hidden while drawing
        /// or dragging, so it cannot compete with those previews.
        /// </summary>
        private void UpdateRenderState()
        {
            RouteState state = routeState;
            Point? highlight;
            if (!IsEditing2() || HasSelection() || isVertexDragging)
            {
                highlight = null;
            }
            else
            {
                highlight = highlightPoint;
            }
            state.HighlightedVertex = highlight;
            // The edited outline comes from the live drag points if any. Otherwise, when not
            // editing, it is the focused node's points; when editing, it is the selected item's
            // points. It is null when none applies.
            routeState.EditedPolygon = vertexDragPoints ?? ((!IsEditing2()) ? ((focusedNodeId == 0L || CurrentNetwork() == null || !CurrentNetwork().Nodes.TryGetValue(focusedNodeId, out var node)) ? null : node.Points) : GetSelectedItem()?.Item2);
            if (dragStart2.HasValue)
            {
                routeState.DrawnPolygon = BuildPreviewPoints(dragCurrent);
                // A shape preview counts as closed for circles, and for rectangles once the first
                // side is fixed. Before that it is an open segment.
                routeState.IsPolygonClosed = activeNetwork == DrawMode.Circle || dragPivot.HasValue;
            }
            else if (drawnPoints.Count > 0)
            {
                List<Point> list = new List<Point>(drawnPoints);
                // Adds the pointer as a trailing rubber-band point unless it is within 0.01 units
                // of the last point.
                if (hoverPoint.HasValue && (hoverPoint.Value - list[list.Count - 1]).Length > 0.01)
                {
                    list.Add(hoverPoint.Value);
                }
                routeState.DrawnPolygon = list;
                routeState.IsPolygonClosed = false;
            }
            else
            {
                // With nothing being drawn, this shows an obstacle queued by CommitPoints, or
                // stays null.
                routeState.DrawnPolygon = committedPoints;
                routeState.IsPolygonClosed = true;
            }
        }

        /// <summary>
        /// Returns false when not editing. Otherwise it shows the panel and fills in the title and
        /// detail text.
        /// </summary>
        private bool UpdateInfoPanel()
        {
            if (!IsEditing2())
            {
                return false;
            }
            infoBorder.Visibility = Visibility.Visible;
            Tuple<long, List<Point>, string> selected = GetSelectedItem();
            string hint = GetModeHint();
            // While drawing, the title names the mode. Otherwise it shows the hint, plus the
            // selected item's id and its name when the name is not blank.
            StatusTitle.Text = ((!HasSelection()) ? ((selected == null) ? (hint + ResourceStrings.GetString(752266922)) : (string.IsNullOrWhiteSpace(selected.Item3) ? (hint + ResourceStrings.GetString(752231562) + selected.Item1.ToString(CultureInfo.CurrentCulture)) : (hint + ResourceStrings.GetString(752231562) + selected.Item1.ToString(CultureInfo.CurrentCulture) + ResourceStrings.GetString(752235934) + selected.Item3))) : (ResourceStrings.GetString(752040611) + GetModeLabel()));
            string prompt = ((!IsObstacleMode() || activeNetwork == DrawMode.Polygon) ? (ResourceStrings.GetString(752040472) + GetModeLabel() + ResourceStrings.GetString(752040548)) : ((activeNetwork == DrawMode.Rectangle) ? ResourceStrings.GetString(752040674) : ResourceStrings.GetString(752040598)));
            // A pending hoverMessage always takes priority over the default detail text.
            DetailText.Text = hoverMessage ?? ((selected == null) ? (prompt + ResourceStrings.GetString(752040789)) : (IsSectionMode() ? ResourceStrings.GetString(752040924) : ResourceStrings.GetString(752040514)));
            return true;
        }

        internal bool HasPendingChanges()
        {
            return hasPendingChanges;
        }

        private void SetPendingChanges(bool value)
        {
            hasPendingChanges = value;
        }

        internal long GetSelectedId3()
        {
            return currentSelectionId;
        }

        internal bool HasLoadedMap()
        {
            // A map counts as loaded when dataStore is not empty.
            return !dataStore.IsEmpty();
        }

        /// <summary>
        /// Adds the handler without a lock. It combines it with the current delegate and swaps the
        /// result in with CompareExchange, retrying if another thread changed linkSelectionChanged
        /// in between, so no concurrent subscription is lost.
        /// </summary>
        internal void AddStateChanged(EventHandler handler)
        {
            EventHandler current = linkSelectionChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref linkSelectionChanged, combined, previous);
            }
            while (current != previous);
        }
    }
}
