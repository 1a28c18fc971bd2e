/*
 * Implements the mouse and keyboard editing for outlines of network items on the map: hit-testing
 * vertices and edges, inserting and dragging vertices, drawing polygons click by click, and
 * drawing rectangles or circles by dragging. Input handlers such as OnMapMouseDown,
 * OnMapMouseMove, OnMapMouseUp, OnPrimaryButtonDown and OnKeyDown change shared fields
 * (pendingPoints, agne, agnf, agng, agnm, draggedPolygonVertex, agnp, agnt, agns), and RefreshOverlay and
 * UpdateInfoPanel2 turn those fields into the overlay and status text. Finished geometry goes
 * through SubmitSection, SubmitShape or SubmitPath, which call the NetworkEditor and report its
 * ValidationResult through RaiseMessage. Some submissions run right away; others show the points
 * in agnl and queue the work on the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Views
{
  public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
  {
    /// <summary>
    /// Returns the entry id, the index of the edge's first vertex and the new vertex position for
    /// the outline edge closest to the pointer, or null. Each edge is compared in the pointer's
    /// pixel space. It must lie within 7 pixels, and the foot of the perpendicular must be at least
    /// 7 pixels from both ends so that hits near a vertex are left to FindVertexIndexAt.
    /// </summary>
    private Tuple<long, int, Point> FindSegmentAt(Point a)
    {
      if (this.GetNetwork2() == null)
        return null;
      GroupIndexSelector selector = new GroupIndexSelector();
      selector.linkId = this.GetCurrentId();
      Tuple<long, int, Point> tuple = null;
      // Best distance so far; it starts at the 7 pixel limit and carries across entries, so a
      // later edge wins only when it is at least as close (ties go to the later edge).
      double num1 = 7.0;
      // Entries are visited in the order given by selector.SelectGroupIndex.
      foreach (Tuple<long, List<Point>, string> tuple1 in this.GetCurrentEntries().OrderBy<Tuple<long, List<Point>, string>, int>(new Func<Tuple<long, List<Point>, string>, int>(selector.SelectGroupIndex)))
      {
        List<Point> source = tuple1.Item2;
        // Only outlines with three or more points count; they are treated as closed rings.
        if (source != null && source.Count >= 3)
        {
          for (int index = 0; index < source.Count; ++index)
          {
            Point b = source[index];
            // The modulo adds the closing edge from the last vertex back to the first.
            Point point = source[(index + 1) % source.Count];
            Point p1;
            Point p2;
            if (this.hitTester.TryMapToContentRaw(b, out p1) && this.hitTester.TryMapToContentRaw(point, out p2))
            {
              Point projected;
              double b1 = RoadGeometry.GetDistanceToSegment(a, p1, p2, out projected);
              if (b1 <= num1 && (projected - p1).Length >= 7.0 && (projected - p2).Length >= 7.0)
              {
                // The fraction along the edge is measured in pixels and applied to the stored end
                // points. For example, p1=(0,0), p2=(100,0) and a pointer at (30,4) give distance
                // 4, projected=(30,0), 30 and 70 pixels to the ends, fraction 0.3, and a new point
                // 30% of the way from b to point.
                double num2 = (p2 - p1).Length <= 0.0 ? 0.0 : (projected - p1).Length / (p2 - p1).Length;
                num1 = b1;
                tuple = Tuple.Create<long, int, Point>(tuple1.Item1, index, b + (point - b) * num2);
              }
            }
          }
          // Once the current entry has been scanned and any match exists, even one from an earlier
          // entry, the search stops early.
          if (tuple != null && tuple1.Item1 == selector.linkId)
            return tuple;
        }
      }
      return tuple;
    }

    /// <summary>
    /// Adds the vertex found by FindSegmentAt to its entry and saves the changed outline through
    /// CreateEntry. It selects that entry first.
    /// </summary>
    private void InsertVertexOnSegment(Tuple<long, int, Point> a)
    {
      IdMatcher matcher = new IdMatcher();
      matcher.Target = a;
      Tuple<long, List<Point>, string> tuple = this.GetCurrentEntries().FirstOrDefault<Tuple<long, List<Point>, string>>(new Func<Tuple<long, List<Point>, string>, bool>(matcher.MatchesId));
      if (tuple == null || this.GetNetwork() == null)
        return;
      this.SetCurrentId(a.Item1);
      // The points are copied so the stored entry's list is not changed before CreateEntry
      // validates the new outline.
      List<Point> list = tuple.Item2.ToList<Point>();
      // Inserting after the edge's first vertex puts the point between that edge's two ends. For
      // the closing edge of a 4-point ring (index 3), the point goes at index 4, between the last
      // vertex and the first.
      list.Insert(a.Item2 + 1, a.Item3);
      ValidationResult result = this.CreateEntry(a.Item1, list, LocalizedStrings.GetString(1924187802));
      // Clears the hover marker that OnMapMouseMove set for this edge.
      this.pathHoverPoint = new Point?();
      this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924187895) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924187860) : result.GetMessage());
      this.RefreshView();
    }

    /// <summary>
    /// Returns the index of the first vertex of the current entry that is within 7 pixels of the
    /// pointer position a, or -1 when there is none or no entry is selected.
    /// </summary>
    private int FindVertexIndexAt(Point a)
    {
      Tuple<long, List<Point>, string> tuple = this.GetCurrentEntry();
      if (tuple != null)
      {
        for (int index = 0; index < tuple.Item2.Count; ++index)
        {
          Point p;
          if (this.hitTester.TryMapToContentRaw(tuple.Item2[index], out p) && (p - a).Length <= 7.0)
            return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// With no polygon in progress and no drag under way, a click on an edge inserts a vertex.
    /// Otherwise obstacles in rectangle or circle mode start or finish a drag, and every other case
    /// adds a polygon vertex; a double click with at least three vertices commits them instead.
    /// </summary>
    private void OnPrimaryButtonDown(MouseButtonEventArgs a)
    {
      Point point;
      if (!this.hitTester.TryMapToContent(a.GetPosition(hitTester), out point))
        return;
      if (this.pendingPoints.Count == 0 && !this.sectionStartPoint.HasValue)
      {
        Tuple<long, int, Point> tuple = this.FindSegmentAt(a.GetPosition(hitTester));
        if (tuple != null)
        {
          this.InsertVertexOnSegment(tuple);
          return;
        }
      }
      if (this.IsObstaclesKind() && this.drawMode != DrawMode.Polygon)
      {
        this.BeginDrag(point);
      }
      else
      {
        if (a.ClickCount >= 2 && this.pendingPoints.Count >= 3)
        {
          this.CommitVertices();
        }
        else
        {
          // The first vertex of a new polygon clears the selection, so the drawing is not tied to
          // an existing entry.
          if (this.pendingPoints.Count == 0)
            this.SetCurrentId(0L);
          // Points within 0.01 of the previous vertex are skipped, so the repeated click of a
          // double click does not add a duplicate vertex.
          if (this.pendingPoints.Count == 0 || (point - this.pendingPoints[this.pendingPoints.Count - 1]).Length > 0.01)
            this.pendingPoints.Add(point);
          // agnk is the trailing point that RefreshOverlay joins to the polygon preview; mouse
          // moves update it.
          this.polygonHoverPoint = new Point?(point);
          this.UpdateStatusText();
          this.RefreshView();
          this.Focus();
        }
      }
    }

    private void UpdateStatusText()
    {
      // Below three vertices the message has only the count; from three on, when the polygon can
      // be committed, it also names the current kind.
      this.pathHint = this.pendingPoints.Count < 3 ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924187714), pendingPoints.Count) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924187854), pendingPoints.Count, this.GetCurrentKindName());
    }

    private void CommitVertices()
    {
      // The points are copied before ClearVertices empties pendingPoints; the submit methods
      // receive this copy.
      List<Point> list = new List<Point>(pendingPoints);
      this.ClearVertices();
      if (this.GetKind() == SelectableKind.Sections)
        this.SubmitSection(list);
      else if (this.GetKind() == SelectableKind.Obstacles)
        this.SubmitShape(list);
      else
        this.SubmitPath(list);
    }

    /// <summary>
    /// When agng already holds a second corner, the click completes the shape. Otherwise it records
    /// the start in agne and agnf and captures the mouse on map, so the release is seen even
    /// outside the map.
    /// </summary>
    private void BeginDrag(Point a)
    {
      if (this.sectionEndPoint.HasValue)
      {
        this.CompleteArcAt(a);
      }
      else
      {
        this.SetObstacleId(0L);
        this.sectionStartPoint = new Point?(a);
        this.sectionAnchor = a;
        this.isCapturingDrag = true;
        this.map.CaptureMouse();
        this.pathHint = this.drawMode == DrawMode.Rectangle ? LocalizedStrings.GetString(1924188117) : LocalizedStrings.GetString(1924188056);
        this.RefreshView();
        this.Focus();
      }
    }

    /// <summary>
    /// Returns false when no captured drag is running, so the caller can handle the release itself.
    /// Drags shorter than 5 pixels are cancelled with a message. A circle is finished at once. A
    /// rectangle keeps the release point in agng and waits for a further click that sets its width.
    /// </summary>
    private bool FinishDragGesture(MouseButtonEventArgs a)
    {
      if (!this.isCapturingDrag || !this.sectionStartPoint.HasValue)
        return false;
      this.isCapturingDrag = false;
      if (this.map.IsMouseCaptured)
        this.map.ReleaseMouseCapture();
      a.Handled = true;
      this.isHintVisible = true;
      Point point;
      // When the release point cannot be mapped, the last point from mouse moves is kept in agnf.
      if (this.hitTester.TryMapToContent(a.GetPosition(hitTester), out point))
        this.sectionAnchor = point;
      Point p1;
      Point p2;
      if (!this.hitTester.TryMapToContentRaw(this.sectionStartPoint.Value, out p1) || !this.hitTester.TryMapToContentRaw(this.sectionAnchor, out p2) || (p2 - p1).Length < 5.0)
      {
        this.CancelDrag();
        this.RaiseMessage(this.drawMode == DrawMode.Rectangle ? LocalizedStrings.GetString(1924187987) : LocalizedStrings.GetString(1924187951));
      }
      else if (this.drawMode == DrawMode.Circle)
      {
        this.CompleteArcAt(this.sectionAnchor);
      }
      else
      {
        this.sectionEndPoint = new Point?(this.sectionAnchor);
        this.pathHint = LocalizedStrings.GetString(1924188312);
        this.RefreshView();
        this.RefreshTooltip();
      }
      return true;
    }

    /// <summary>
    /// Builds the preview outline for pointer position a from the drag start agne, or null when no
    /// drag is running. Circles use the distance from the start as radius. Before agng is set it is
    /// a plain line. After that, a is reduced to a signed distance across the first edge.
    /// </summary>
    private List<Point> BuildPreviewPath(Point a)
    {
      if (!this.sectionStartPoint.HasValue)
        return null;
      Point p1 = this.sectionStartPoint.Value;
      if (this.drawMode == DrawMode.Circle)
        return NetworkEditor.BuildCircleOutline(p1, (a - p1).Length);
      if (!this.sectionEndPoint.HasValue)
        return new List<Point>()
        {
          p1,
          a
        };
      Vector p2 = this.sectionEndPoint.Value - p1;
      // A zero-length first edge has no normal; the two points are returned instead, which
      // CompleteArcAt drops because there are fewer than three.
      if (p2.Length < 1E-09)
        return new List<Point>() { p1, this.sectionEndPoint.Value };
      // Unit vector perpendicular to the first edge. With agne=(0,0) and agng=(10,0) the normal is
      // (0,1), and a=(5,4) gives a dot product, and so an offset, of 4.
      Vector normal = new Vector(-p2.Y, p2.X);
      normal.Normalize();
      return NetworkEditor.BuildRectangleOutline(p1, this.sectionEndPoint.Value, Vector.Multiply(a - p1, normal));
    }

    /// <summary>
    /// The preview must be built before CancelDrag, because CancelDrag clears agne and
    /// BuildPreviewPath would then return null.
    /// </summary>
    private void CompleteArcAt(Point a)
    {
      List<Point> point = this.BuildPreviewPath(a);
      this.CancelDrag();
      // Results with fewer than three points are dropped without a message.
      if (point == null || point.Count < 3)
        return;
      this.SubmitShape(point);
    }

    /// <summary>
    /// Does nothing when no drag started, so Escape and repeated calls are harmless. Otherwise it
    /// clears both drag points, any mouse capture, and the drag status text.
    /// </summary>
    private void CancelDrag()
    {
      if (!this.sectionStartPoint.HasValue)
        return;
      this.sectionStartPoint = new Point?();
      this.sectionEndPoint = new Point?();
      if (this.isCapturingDrag && this.map.IsMouseCaptured)
        this.map.ReleaseMouseCapture();
      this.isCapturingDrag = false;
      this.pathHint = null;
      this.RefreshView();
    }

    /// <summary>
    /// Submits an obstacle outline. Networks with SavesAsInp set only get a message. Without a node
    /// builder, the NetworkEditor call runs right away. Otherwise the points are shown as a closed
    /// preview in agnl, and PendingOperation.RunAndApply is queued to run after this handler
    /// returns.
    /// </summary>
    internal void SubmitShape(IList<Point> a)
    {
      PendingOperation operation = new PendingOperation();
      operation.owner = this;
      operation.points = a;
      operation.selector = this.GetNetwork();
      if (operation.selector == null)
        return;
      if (this.GetNetwork2().SavesAsInp)
      {
        this.RaiseMessage(LocalizedStrings.GetString(1924284011));
      }
      else
      {
        this.SelectObstacles();
        // The request value is taken after SelectObstacles and before the work is queued, so the
        // deferred call uses the value from submit time.
        operation.request = operation.selector.CreateObstacle();
        if (this.GetNodeBuilder() == null)
        {
          this.ReportOperationResult(operation.selector.Apply(operation.points, operation.request));
        }
        else
        {
          this.polygonPoints = operation.points.ToList<Point>();
          this.RefreshView();
          this.Dispatcher.BeginInvoke(new Action(operation.RunAndApply), Array.Empty<object>());
        }
      }
    }

    /// <summary>
    /// A valid result whose payload is an ElevatedObstacle selects that obstacle by ID. Every
    /// result's message is shown.
    /// </summary>
    private void ReportOperationResult(ValidationResult a)
    {
      ElevatedObstacle tag;
      if (a.IsValid() && (tag = a.GetPayload() as ElevatedObstacle) != null)
      {
        this.SetObstacleId(tag.ID);
        this.RaiseMessage(a.GetMessage() + LocalizedStrings.GetString(1924430770));
      }
      else
        this.RaiseMessage(a.GetMessage());
    }

    /// <summary>
    /// Queues PolylineApplier.ApplyPolyline for obstacle a. It returns silently when there is no
    /// network, no node builder, or no obstacle with that id in Obstacles.
    /// </summary>
    internal void RefreshObstacle(long a)
    {
      PolylineApplier applier = new PolylineApplier();
      applier.host = this;
      applier.linkId = a;
      applier.selector = this.GetNetwork();
      if (applier.selector == null || this.GetNodeBuilder() == null || this.GetNetwork2() == null || !this.GetNetwork2().Obstacles.TryGetValue(applier.linkId, out applier.polyline))
        return;
      // The request is built now from the current polyline; only applying it is deferred to the
      // Dispatcher.
      applier.request = applier.selector.ToRecord(applier.polyline);
      this.Dispatcher.BeginInvoke(new Action(applier.ApplyPolyline), Array.Empty<object>());
    }

    /// <summary>
    /// Passes the id in agnd to the network's DeleteObstacles call as a one-element list, and clears the
    /// selection through SetObstacleId only when the result is valid.
    /// </summary>
    internal void DeleteSection()
    {
      if (this.selectedObstacleId == 0L || this.GetNetwork() == null)
        return;
      ValidationResult result = this.GetNetwork().DeleteObstacles(new long[1]
      {
        this.selectedObstacleId
      });
      if (result.IsValid())
        this.SetObstacleId(0L);
      this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
    }

    private void UpdateModeToggles()
    {
      // When modePanel is null, the toggles are left as they are.
      if (this.modePanel == null)
        return;
      // The mode buttons are shown only for obstacles, since only that kind uses rectangle and
      // circle drawing in OnPrimaryButtonDown.
      this.modePanel.Visibility = this.IsObstaclesKind() ? Visibility.Visible : Visibility.Collapsed;
      this.labelsToggle.IsChecked = new bool?(this.drawMode == DrawMode.Polygon);
      this.gridToggle.IsChecked = new bool?(this.drawMode == DrawMode.Rectangle);
      this.areaModeToggle.IsChecked = new bool?(this.drawMode == DrawMode.Circle);
    }

    private void OnModeToggleClick(object sender, RoutedEventArgs e)
    {
      // Any sender other than gridToggle or areaModeToggle selects Polygon.
      this.SetActiveWorkspace(sender == gridToggle ? DrawMode.Rectangle : (sender == areaModeToggle ? DrawMode.Circle : DrawMode.Polygon));
      this.Focus();
    }

    /// <summary>
    /// Works like SubmitShape for the remaining kind. It selects nodes, takes the request from
    /// apyu, and checks the section builder to choose between the direct call, with
    /// ReportSectionResult, and a queued RouteRequestContext.Execute.
    /// </summary>
    internal void SubmitPath(IList<Point> a)
    {
        this.SubmitPathAside(a);
    }

    /// <summary>
    /// Sections are always submitted at once, with no builder check, no queued work and no
    /// SavesAsInp check.
    /// </summary>
    internal void SubmitSection(IList<Point> a)
    {
      NetworkEditor network = this.GetNetwork();
      if (network == null)
        return;
      this.SelectSections();
      ValidationResult result = network.AddSection(a);
      MapElement tag;
      if (result.IsValid() && (tag = result.GetPayload() as MapElement) != null)
      {
        this.SetSectionId(tag.ID);
        this.RaiseMessage(result.GetMessage() + LocalizedStrings.GetString(1924188374));
      }
      else
        this.RaiseMessage(result.GetMessage());
    }

    /// <summary>
    /// Turns a single content point into an outline with NetworkEditor.BuildSquareOutline. The second argument is
    /// 30.0 for sections and other kinds and 10.0 for obstacles, and the outline goes to the submit
    /// method for the current kind. Points that cannot be mapped are ignored.
    /// </summary>
    internal void OnMapClicked(Point a)
    {
      Point point;
      if (!this.hitTester.TryMapToContent(a, out point))
        return;
      if (this.IsSectionsKind())
        this.SubmitSection(NetworkEditor.BuildSquareOutline(point, 30.0));
      else if (this.IsObstaclesKind())
        this.SubmitShape(NetworkEditor.BuildSquareOutline(point, 10.0));
      else
        this.SubmitPath(NetworkEditor.BuildSquareOutline(point, 30.0));
    }

    /// <summary>
    /// A valid result whose payload is an Intersection selects it with SetNodeId.
    /// </summary>
    private void ReportSectionResult(ValidationResult a)
    {
      Intersection tag;
      if (a.IsValid() && (tag = a.GetPayload() as Intersection) != null)
      {
        this.SetNodeId(tag.ID);
        this.RaiseMessage(a.GetMessage() + LocalizedStrings.GetString(1924430770));
      }
      else
        this.RaiseMessage(a.GetMessage());
    }

    /// <summary>
    /// Returns early when no vertices are pending, so Escape handling and CommitVertices do not
    /// redraw without need.
    /// </summary>
    private void ClearVertices()
    {
      if (this.pendingPoints.Count == 0)
        return;
      this.pendingPoints.Clear();
      this.polygonHoverPoint = new Point?();
      this.pathHint = null;
      this.RefreshView();
    }

    /// <summary>
    /// Checks are made in priority order: a rectangle waiting for its width is finished; a polygon
    /// in progress only reacts to a double click that commits it; otherwise the press selects a
    /// vertex or an item. A double click on an item refreshes a node or obstacle, and a single
    /// click starts a possible vertex or whole-shape drag.
    /// </summary>
    private bool OnMapMouseDown(MouseButtonEventArgs a)
    {
      if (!this.HasKind() || this.GetNetwork() == null)
        return false;
      this.Focus();
      Point position = a.GetPosition(hitTester);
      if (this.sectionEndPoint.HasValue)
      {
        Point point;
        if (this.hitTester.TryMapToContent(position, out point))
          this.CompleteArcAt(point);
        a.Handled = true;
      }
      else if (this.HasPendingSelection())
      {
        // Single clicks during polygon drawing are left unhandled here and go on to
        // OnPrimaryButtonDown.
        if (a.ClickCount >= 2 && this.pendingPoints.Count >= 3)
        {
          this.CommitVertices();
          a.Handled = true;
        }
      }
      else
      {
        // The press point is stored in map coordinates, so OnMapMouseMove can tell a click from a
        // drag with its 5 pixel threshold.
        this.mouseDownPoint2 = new Point?(a.GetPosition(map));
        this.isPathActive = false;
        int index = this.FindVertexIndexAt(position);
        // A vertex hit keeps the current entry; otherwise the item under the pointer is looked up,
        // and 0 means nothing was hit.
        long node = index >= 0 ? this.GetCurrentId() : this.FindIdAtPoint(position);
        if (node == 0L)
          return true;
        this.SetCurrentId(node);
        a.Handled = true;
        if (a.ClickCount >= 2)
        {
          // Clearing the press point keeps the double click from later counting as a click on
          // empty space in OnMapMouseUp.
          this.mouseDownPoint2 = new Point?();
          if (this.IsNodesKind())
            this.RefreshNode(node);
          else if (this.IsObstaclesKind())
            this.RefreshObstacle(node);
        }
        else
        {
          Point contentPoint;
          // The result is ignored; when mapping fails, contentPoint is the default point, and drag
          // offsets are measured from it.
          this.hitTester.TryMapToContent(position, out contentPoint);
          this.isPolygonClosed = true;
          // draggedPolygonVertex is the vertex being dragged, or -1 when the whole outline moves.
          this.draggedPolygonVertex = index;
          this.vertexDragStart = contentPoint;
          this.pathPoints = null;
          this.map.CaptureMouse();
          this.UpdateSelectionHint();
        }
      }
      return true;
    }

    /// <summary>
    /// Updates whichever gesture is active: the drag end point, the polygon's trailing point, or a
    /// vertex or shape drag once the pointer has moved 5 pixels. With no gesture and no button
    /// held, it sets hover feedback in this order: vertex, edge, item, empty map.
    /// </summary>
    private bool OnMapMouseMove(MouseEventArgs a)
    {
      MouseMoveContext context = new MouseMoveContext();
      context.Owner = this;
      if (!this.HasKind() || this.GetNetwork() == null)
        return false;
      Point position = a.GetPosition(hitTester);
      this.lastMousePosition = position;
      bool flag1 = this.hitTester.TryMapToContent(position, out context.Point);
      if (this.sectionStartPoint.HasValue)
      {
        if (flag1)
        {
          this.sectionAnchor = context.Point;
          this.RefreshView();
        }
      }
      else if (this.HasPendingSelection())
      {
        if (flag1)
        {
          this.polygonHoverPoint = new Point?(context.Point);
          this.RefreshView();
        }
      }
      else
      {
        if (this.mouseDownPoint2.HasValue && (a.GetPosition(map) - this.mouseDownPoint2.Value).Length >= 5.0)
          this.isPathActive = true;
        if (this.isPolygonClosed)
        {
          Tuple<long, List<Point>, string> tuple = this.GetCurrentEntry();
          if (this.isPathActive && tuple != null && flag1)
          {
            DragContext drag = new DragContext();
            // The offset is measured from the press point agno, so each move redraws from the
            // stored entry points and errors do not build up across moves.
            drag.Offset = context.Point - this.vertexDragStart;
            if (this.draggedPolygonVertex >= 0)
              this.pathPoints = tuple.Item2.Select<Point, Point>(new Func<Point, int, Point>(context.AdjustPoint)).ToList<Point>();
            else
              this.pathPoints = tuple.Item2.Select<Point, Point>(new Func<Point, Point>(drag.Translate)).ToList<Point>();
            this.map.Cursor = Cursors.SizeAll;
            this.pathHint = this.draggedPolygonVertex >= 0 ? LocalizedStrings.GetString(1924188207) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924540373) + tuple.Item1.ToString() + LocalizedStrings.GetString(1924545334) : LocalizedStrings.GetString(1924186585) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924540373) + tuple.Item1.ToString() + LocalizedStrings.GetString(1924545334);
            this.RefreshView();
          }
        }
        else if (a.LeftButton != MouseButtonState.Pressed && a.RightButton != MouseButtonState.Pressed)
        {
          // The previous hover point is kept so the view is redrawn only when the edge marker
          // actually changes.
          Point? previous = this.pathHoverPoint;
          this.pathHoverPoint = new Point?();
          if (this.FindVertexIndexAt(position) >= 0)
          {
            this.map.Cursor = Cursors.SizeAll;
            this.pathHint = LocalizedStrings.GetString(1924188277) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924545334);
          }
          else
          {
            Tuple<long, int, Point> tuple;
            if ((tuple = this.FindSegmentAt(position)) != null)
            {
              this.map.Cursor = Cursors.Cross;
              this.pathHoverPoint = new Point?(tuple.Item3);
              this.pathHint = LocalizedStrings.GetString(1924188243) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924540373) + tuple.Item1.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924186556);
            }
            else
            {
              long node = this.FindIdAtPoint(position);
              if (node != 0L)
              {
                this.map.Cursor = Cursors.Hand;
                this.pathHint = LocalizedStrings.GetString(1924186157) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924540373) + node.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924186138) + (this.IsSectionsKind() ? LocalizedStrings.GetString(1924545334) : LocalizedStrings.GetString(1924186239));
              }
              else
              {
                this.map.Cursor = Cursors.Cross;
                this.pathHint = null;
              }
            }
          }
          // Nullable comparison: null against a value, or two different points, counts as a
          // change.
          if (this.pathHoverPoint != previous)
            this.RefreshView();
          this.RefreshTooltip();
        }
      }
      return true;
    }

    /// <summary>
    /// Polygon drawing ignores releases. A click without movement on empty space clears the
    /// selection. When a drag ends, the moved points are saved through CreateEntry, with a
    /// different label for a vertex move and for a whole-shape move.
    /// </summary>
    private bool OnMapMouseUp(MouseButtonEventArgs a)
    {
      if (!this.HasKind() || this.GetNetwork() == null)
        return false;
      if (this.HasPendingSelection())
        return true;
      // True when the button went down here and the pointer never passed the 5 pixel drag
      // threshold.
      bool flag = this.mouseDownPoint2.HasValue && !this.isPathActive;
      this.mouseDownPoint2 = new Point?();
      if (this.isPolygonClosed)
      {
        // agnp and draggedPolygonVertex are copied because EndVertexEdit resets them.
        List<Point> points = this.pathPoints;
        int index = this.draggedPolygonVertex;
        this.EndVertexEdit();
        a.Handled = true;
        // A plain click on an item, or a drag that never produced points, saves nothing.
        if (!flag && points != null)
        {
          ValidationResult result = this.CreateEntry(this.GetCurrentId(), points, index >= 0 ? LocalizedStrings.GetString(1924188601) : LocalizedStrings.GetString(1924277940));
          this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
        }
      }
      else if (flag)
        this.SetCurrentId(0L);
      return true;
    }

    /// <summary>
    /// Does nothing unless a vertex or shape drag is active. Otherwise it throws away the unsaved
    /// drag points, releases the mouse, restores the arrow cursor and clears the status text.
    /// </summary>
    private void EndVertexEdit()
    {
      if (!this.isPolygonClosed)
        return;
      this.isPolygonClosed = false;
      this.pathPoints = null;
      this.draggedPolygonVertex = -1;
      if (this.map.IsMouseCaptured)
        this.map.ReleaseMouseCapture();
      this.map.Cursor = Cursors.Arrow;
      this.pathHint = null;
      this.RefreshView();
      this.UpdateSelectionHint();
    }

    private bool OnKeyDown(KeyEventArgs a)
    {
      // Keys are left alone while searchBox has keyboard focus or any modifier is held, so typing and
      // shortcuts elsewhere still work.
      if (!this.HasKind() || this.GetNetwork() == null || this.searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
        return false;
      switch (a.Key)
      {
        case Key.Back:
          if (this.pendingPoints.Count == 0)
            return false;
          // Backspace removes the last pending vertex; when none remain, the status text is
          // cleared instead of showing a zero count.
          this.pendingPoints.RemoveAt(this.pendingPoints.Count - 1);
          if (this.HasPendingSelection())
            this.UpdateStatusText();
          else
            this.pathHint = null;
          this.RefreshView();
          break;
        case Key.Return:
          // Enter, like a double click, commits only with three or more vertices.
          if (this.pendingPoints.Count < 3)
            return false;
          this.CommitVertices();
          break;
        case Key.Delete:
          // Delete needs a selected entry and calls a different delete method for each kind.
          if (this.GetCurrentId() == 0L)
            return false;
          if (this.IsSectionsKind())
            this.DeleteObstacle();
          else if (this.IsObstaclesKind())
            this.DeleteSection();
          else
            this.DeleteNode();
          break;
        case Key.Escape:
          // Escape undoes one layer at a time: a drag, then a polygon in progress, then a vertex
          // drag, then the selection, and finally ApplyCurrentOption.
          if (this.sectionStartPoint.HasValue)
            this.CancelDrag();
          else if (this.HasPendingSelection())
            this.ClearVertices();
          else if (this.isPolygonClosed)
            this.EndVertexEdit();
          else if (this.GetCurrentId() != 0L)
            this.SetCurrentId(0L);
          else
            this.ApplyCurrentOption();
          break;
        default:
          return false;
      }
      a.Handled = true;
      return true;
    }

    /// <summary>
    /// Deletes the node id in agnb through the network's DeleteNodes call and clears it only when the
    /// result is valid.
    /// </summary>
    internal void DeleteNode()
    {
      if (this.selectedNodeId == 0L || this.GetNetwork() == null)
        return;
      ValidationResult result = this.GetNetwork().DeleteNodes(new long[1]
      {
        this.selectedNodeId
      });
      if (result.IsValid())
        this.SetNodeId(0L);
      this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
    }

    /// <summary>
    /// Deletes the id in agnc through the network's DeleteSections call and clears it with SetSectionId only
    /// when the result is valid.
    /// </summary>
    internal void DeleteObstacle()
    {
      if (this.selectedSectionId == 0L || this.GetNetwork() == null)
        return;
      ValidationResult result = this.GetNetwork().DeleteSections(new long[1]
      {
        this.selectedSectionId
      });
      if (result.IsValid())
        this.SetSectionId(0L);
      this.RaiseMessage(result.IsValid() ? result.GetMessage() + LocalizedStrings.GetString(1924430770) : result.GetMessage());
    }

    /// <summary>
    /// Returns 0 when no kind is active, the same value FindIdAtPoint uses for no hit.
    /// </summary>
    internal long GetNodeIdAt(Point a) => !this.HasKind() ? 0L : this.FindIdAtPoint(a);

    internal void RefreshNode(long a)
    {
        this.RefreshNodeAside(a);
    }

    /// <summary>
    /// Fills editState from the current gesture. The edge hover marker is hidden while drawing or
    /// dragging. The drag preview is used before pending polygon points, and those before the agnl
    /// submit preview. The drag outline is closed for circles and for rectangles once the second
    /// corner is set.
    /// </summary>
    private void RefreshOverlay()
    {
      if (!this.HasKind() || this.HasPendingSelection() || this.isPolygonClosed)
        this.editState.lastPoint = new Point?();
      else
        this.editState.lastPoint = this.pathHoverPoint;
      Intersection node;
      // With a kind active, the selected entry's points are used; otherwise the points of node
      // agnb are looked up, and null is used when it is missing.
      List<Point> points = this.HasKind() ? this.GetCurrentEntry()?.Item2 : (this.selectedNodeId != 0L && this.GetNetwork2() != null && this.GetNetwork2().Nodes.TryGetValue(this.selectedNodeId, out node) ? node.Points : null);
      // Points from a drag in progress replace the stored outline, so the preview follows the
      // pointer.
      this.editState.points = this.pathPoints ?? points;
      if (this.sectionStartPoint.HasValue)
      {
        this.editState.controlPoints = this.BuildPreviewPath(this.sectionAnchor);
        this.editState.isClosed = this.drawMode == DrawMode.Circle || this.sectionEndPoint.HasValue;
      }
      else if (this.pendingPoints.Count > 0)
      {
        List<Point> others = this.pendingPoints.ToList<Point>();
        // The trailing point is added only when it differs from the last vertex by more than 0.01,
        // so no zero-length edge is drawn.
        if (this.polygonHoverPoint.HasValue && (this.polygonHoverPoint.Value - others[others.Count - 1]).Length > 0.01)
          others.Add(this.polygonHoverPoint.Value);
        this.editState.controlPoints = others;
        this.editState.isClosed = false;
      }
      else
      {
        this.editState.controlPoints = this.polygonPoints;
        this.editState.isClosed = true;
      }
    }

    /// <summary>
    /// Returns false, changing nothing, when no kind is active. Otherwise the title shows drawing
    /// progress, no selection, or the entry's id with its name when that is not blank. The subtitle
    /// shows agns when set, or a hint chosen by selection, kind and draw mode.
    /// </summary>
    private bool UpdateInfoPanel2()
    {
      if (!this.HasKind())
        return false;
      this.statusBorder.Visibility = Visibility.Visible;
      Tuple<long, List<Point>, string> tuple = this.GetCurrentEntry();
      string objPath = this.GetCurrentKindLabel();
      this.tooltipTitle.Text = this.HasPendingSelection() ? LocalizedStrings.GetString(1924188565) + this.GetCurrentKindName() : (tuple == null ? objPath + LocalizedStrings.GetString(1924535211) : (string.IsNullOrWhiteSpace(tuple.Item3) ? objPath + LocalizedStrings.GetString(1924540373) + tuple.Item1.ToString(CultureInfo.CurrentCulture) : objPath + LocalizedStrings.GetString(1924540373) + tuple.Item1.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924562068) + tuple.Item3));
      string str = !this.IsObstaclesKind() || this.drawMode == DrawMode.Polygon ? LocalizedStrings.GetString(1924188416) + this.GetCurrentKindName() + LocalizedStrings.GetString(1924188524) : (this.drawMode == DrawMode.Rectangle ? LocalizedStrings.GetString(1924188650) : LocalizedStrings.GetString(1924188574));
      this.NodeSubtitleText.Text = this.pathHint ?? (tuple == null ? str + LocalizedStrings.GetString(1924188767) : (this.IsSectionsKind() ? LocalizedStrings.GetString(1924188868) : LocalizedStrings.GetString(1924188490)));
      return true;
    }

    internal PolygonDrawer GetUiScheduler() => this.uiScheduler;

    internal bool IsLoading() => this.isLoading;

    /// <summary>
    /// Stores the flag that IsLoading returns and redraws the overlay right away.
    /// </summary>
    internal void SetRefreshPaused(bool a)
    {
      this.isLoading = a;
      this.RedrawOverlay();
    }

    /// <summary>
    /// Registers RefreshMapState with the ui scheduler, OnMapCanvasResized for size changes of
    /// map, and OnExportClicked for Unloaded. Calling it twice adds each handler twice.
    /// </summary>
    private void SubscribeEvents2()
    {
      this.GetUiScheduler().AddChangedHandler(new Action(this.RefreshMapState));
      this.map.SizeChanged += new SizeChangedEventHandler(this.OnMapCanvasResized);
      this.Unloaded += new RoutedEventHandler(this.OnExportClicked);
    }
  }
}
