/*
 * Handles two map interaction modes: drawing polygons, whose points live in the object returned by
 * GetListGuard and are painted onto OverlayCanvas by RedrawOverlay, and editing route decisions
 * through the engine that GetRouteNetwork builds lazily. OnMapMouseDown offers each mouse release
 * to a fixed chain of handlers and passes it to CompleteClick only when every handler declines it.
 * Route editing keeps its selection in selectedDecisionId and selectedRouteId, and selection
 * changes go through SelectRoute, which redraws the overlay and raises selectionChanged. The
 * view's events are subscribed through compare-exchange retry loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using MapControl;
using VHelper;

namespace Views
{
	public sealed partial class NetworkMapView : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Keeps the local editing flag in step with the guard's drawing state. It returns early
		/// when the two already match, so the saved hit-test flag and cursor are not overwritten by
		/// the cross cursor a second time.
		/// </summary>
		private void ToggleEditMode()
		{
			bool unchanged = editing == GetListGuard().IsDrawing();
			if (unchanged)
			{
				return;
			}
			editing = GetListGuard().IsDrawing();
			// Clearing both points stops a press or pointer position from before the switch from
			// becoming a click or a preview segment afterwards.
			pressPoint = null;
			cursorPoint = null;
			if (editing)
			{
				// EndEditMode may reset MapView.Cursor to null before it is saved. The value saved
				// below is therefore what the map shows once route mode is off.
				DistanceMeasurementToolDeactivate();
				EndEditMode();
				savedHitTest = OverlayLayer.IsHitTestVisible;
				savedCursor = MapView.Cursor;
				// With overlay hit testing off, clicks reach the map rather than overlay items
				// while a polygon is being drawn.
				OverlayLayer.IsHitTestVisible = false;
				MapView.Cursor = Cursors.Cross;
				Focus();
			}
			else
			{
				OverlayLayer.IsHitTestVisible = savedHitTest;
				MapView.Cursor = savedCursor;
			}
		}

		private void OnCanvasMouseDown(MouseButtonEventArgs e)
		{
			bool handled = TryHandleDoubleClick(e.GetPosition(MapView), e.ClickCount);
			if (handled)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Returns true only for a double click during drawing, which closes the polygon. A single
		/// click records the press position and clears the drag flag, so CompleteClick can later
		/// tell a click from a pan. Outside drawing it returns false and records nothing.
		/// </summary>
		internal bool TryHandleDoubleClick(Point point, int clickCount)
		{
			if (!GetListGuard().IsDrawing())
			{
				return false;
			}
			if (clickCount == 2)
			{
				GetListGuard().FinishPolygon();
				pressPoint = null;
				return true;
			}
			pressPoint = point;
			dragged = false;
			return false;
		}

		/// <summary>
		/// Handlers are tried in this order, and the first one that reports the event as consumed
		/// ends the chain. Adding a polygon point comes last, so reordering changes which mode wins
		/// a click.
		/// </summary>
		private void OnMapMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (SwallowRouteMouseUp(e))
			{
				return;
			}
			Point point = e.GetPosition(MapView);
			if (HandleMouseUp(e))
			{
				return;
			}
			if (HandleViewMouseUp(e))
			{
				return;
			}
			if (HandleEditMouseUp(e))
			{
				return;
			}
			if (HandleMouseUp3(e))
			{
				return;
			}
			if (EndLinkPress(e))
			{
				return;
			}
			if (HandleMouseUp4(e))
			{
				return;
			}
			if (HandleConflictMouseUp(e))
			{
				return;
			}
			if (EndBusPress(e))
			{
				return;
			}
			if (FinishMouseUp(e))
			{
				return;
			}
			CompleteClick(point);
		}

		/// <summary>
		/// A release counts as a click only if no drag was flagged and it lies less than 5 pixels
		/// from the press. pressPoint is cleared either way, so one press yields at most one point.
		/// Example: a press at (100,100) and a release at (103,104) are exactly 5 apart, so that
		/// release is not a click.
		/// </summary>
		internal void CompleteClick(Point point)
		{
			bool isClick;
			Location location;
			if (!GetListGuard().IsDrawing() || !pressPoint.HasValue)
			{
				return;
			}
			isClick = !dragged && (point - pressPoint.Value).Length < 5.0;
			pressPoint = null;
			if (!isClick)
			{
				return;
			}
			// Once at least three points exist, a click within 8 pixels of the first vertex closes
			// the ring instead of adding a near-duplicate point.
			if (GetListGuard().GetPoints().Count >= 3 && (point - ToScreenPoint(GetListGuard().GetPoints()[0])).Length < 8.0)
			{
				GetListGuard().FinishPolygon();
			}
			else
			{
				// A click that ViewToLocation cannot map returns null and is ignored. Stored
				// points hold normalized longitude in X and latitude in Y, which ToScreenPoint
				// reverses.
				location = MapView.ViewToLocation(point);
				if (location != null)
				{
					GetListGuard().AddPoint(new Point(global::MapControl.Location.NormalizeLongitude(location.Longitude), location.Latitude));
				}
			}
		}

		internal void UpdateCursorPoint(Point point)
		{
			if (!GetListGuard().IsDrawing())
			{
				return;
			}
			// Moving 5 pixels or more from the press marks a drag, and CompleteClick then rejects
			// the release. The flag stays set until the next press clears it.
			if (pressPoint.HasValue && (point - pressPoint.Value).Length >= 5.0)
			{
				dragged = true;
			}
			Location location = MapView.ViewToLocation(point);
			// cursorPoint becomes null when the pointer is off the map, which removes the dashed
			// preview segment.
			cursorPoint = ((location != null) ? new Point?(new Point(global::MapControl.Location.NormalizeLongitude(location.Longitude), location.Latitude)) : null);
			RedrawOverlay();
		}

		/// <summary>
		/// Drawing keys are taken only without modifiers and while InputBox lacks keyboard focus,
		/// so typing in the box is left alone. Other keys return false and fall through to later
		/// key handlers.
		/// </summary>
		private bool HandleEditKey(KeyEventArgs e)
		{
			if (!GetListGuard().IsDrawing() || Keyboard.Modifiers != ModifierKeys.None || InputBox.IsKeyboardFocusWithin)
			{
				return false;
			}
			switch (e.Key)
			{
			case Key.Return:
				GetListGuard().FinishPolygon();
				break;
			case Key.Escape:
				GetListGuard().CancelDrawing();
				break;
			case Key.Back:
				GetListGuard().RemoveLastPoint();
				break;
			default:
				return false;
			}
			e.Handled = true;
			return true;
		}

		/// <summary>
		/// Converts a stored (longitude, latitude) point to view coordinates. Points that cannot be
		/// projected come back as NaN, so callers can skip the whole shape through IsFinitePoint.
		/// </summary>
		private Point ToScreenPoint(Point point)
		{
			Point? viewPoint = MapView.LocationToView(new MapControl.Location(point.Y, point.X));
			if (viewPoint.HasValue)
			{
				return viewPoint.GetValueOrDefault();
			}
			return new Point(double.NaN, double.NaN);
		}

		private static bool IsFinitePoint(Point point)
		{
			if (!double.IsNaN(point.X) && !double.IsNaN(point.Y) && !double.IsInfinity(point.X))
			{
				return !double.IsInfinity(point.Y);
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the overlay from scratch on every call. The canvas is shown only while a route
		/// is selected or a polygon is being drawn, and nothing is drawn before the map has a
		/// width. Finished polygons are added first, so the in-progress outline is drawn on top of
		/// them.
		/// </summary>
		internal void RedrawOverlay()
		{
			if (OverlayCanvas == null || MapView == null)
			{
				return;
			}
			OverlayCanvas.Children.Clear();
			OverlayCanvas.Visibility = ((GetSelectedRouteId() != 0L || GetListGuard().IsDrawing()) ? Visibility.Visible : Visibility.Collapsed);
			if (OverlayCanvas.Visibility != Visibility.Visible || MapView.ActualWidth <= 0.0)
			{
				return;
			}
			PointCollection pointCollection;
			foreach (OsmDownloadPolygon item in GetListGuard().GetPolygons())
			{
				// A polygon is skipped if ListGuard.ValidateRing returns anything non-null for it
				// or if any vertex cannot be projected. Skipping one bad polygon does not stop the
				// others from being drawn.
				if (ListGuard.ValidateRing(item?.Points) != null)
				{
					continue;
				}
				PointCollection points = new PointCollection(item.Points.Select(ToScreenPoint));
				if (points.Any((Point point) => !IsFinitePoint(point)))
				{
					continue;
				}
				OverlayCanvas.Children.Add(new Polygon
				{
					Points = points,
					Stroke = Brushes.DodgerBlue,
					StrokeThickness = 2.0,
					Fill = new SolidColorBrush(Color.FromArgb(45, 30, 144, byte.MaxValue))
				});
				Border label = new Border
				{
					Background = Brushes.White,
					CornerRadius = new CornerRadius(3.0),
					Padding = new Thickness(4.0, 2.0, 4.0, 2.0),
					Child = new TextBlock
					{
						Text = ResourceStrings.Get(752164418) + item.ID,
						Foreground = Brushes.DarkBlue,
						FontWeight = FontWeights.SemiBold
					}
				};
				// Places the ID label 8 pixels right of and below the first vertex.
				Canvas.SetLeft(label, points[0].X + 8.0);
				Canvas.SetTop(label, points[0].Y + 8.0);
				OverlayCanvas.Children.Add(label);
			}
			if (!GetListGuard().IsDrawing() || GetListGuard().GetPoints().Count == 0)
			{
				return;
			}
			// The in-progress outline is an open polyline. If any of its vertices cannot be
			// projected, neither the outline nor its vertex markers are drawn.
			pointCollection = new PointCollection(GetListGuard().GetPoints().Select(ToScreenPoint));
			if (!pointCollection.Any((Point point) => !IsFinitePoint(point)))
			{
				OverlayCanvas.Children.Add(new Polyline
				{
					Points = pointCollection,
					Stroke = Brushes.DarkOrange,
					StrokeThickness = 2.0
				});
				// The dashed preview runs from the last vertex to the cursor and back to the first
				// vertex. It shows how the ring would close if the cursor position were added.
				if (cursorPoint.HasValue && IsFinitePoint(ToScreenPoint(cursorPoint.Value)))
				{
					OverlayCanvas.Children.Add(new Polyline
					{
						Points = new PointCollection
						{
							pointCollection[pointCollection.Count - 1],
							ToScreenPoint(cursorPoint.Value),
							pointCollection[0]
						},
						Stroke = Brushes.DarkOrange,
						StrokeThickness = 1.5,
						StrokeDashArray = new DoubleCollection { 4.0, 3.0 }
					});
				}
				foreach (Point item2 in pointCollection)
				{
					Ellipse marker = new Ellipse
					{
						Width = 8.0,
						Height = 8.0,
						Fill = Brushes.White,
						Stroke = Brushes.DarkOrange,
						StrokeThickness = 2.0
					};
					// Subtracting half of the 8-pixel size centres each marker on its vertex.
					Canvas.SetLeft(marker, item2.X - 4.0);
					Canvas.SetTop(marker, item2.Y - 4.0);
					OverlayCanvas.Children.Add(marker);
				}
			}
		}

		internal bool IsRouteModeActive()
		{
			return routeModeActive;
		}

		private void SetRouteModeActive(bool value)
		{
			routeModeActive = value;
		}

		internal EditMode2 GetCurrentMode()
		{
			return currentMode;
		}

		private void SetCurrentMode(EditMode2 value)
		{
			currentMode = value;
		}

		internal long GetSelectedDecisionId()
		{
			return selectedDecisionId;
		}

		internal long GetSelectedRouteId()
		{
			return selectedRouteId;
		}

		/// <summary>
		/// Adds the handler to networkChanged. If another thread replaced the field between the
		/// read and the compare-exchange, it rereads and retries, so concurrent subscriptions do
		/// not drop each other. The overloads below repeat this pattern and pick the field by
		/// handler type: string goes to messageRaised and plain EventHandler to editingChanged.
		/// </summary>
		internal void AddConnectorSelected(EventHandler<NetworkChangedArgs> handler)
		{
			EventHandler<NetworkChangedArgs> eventHandler = networkChanged;
			EventHandler<NetworkChangedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<NetworkChangedArgs> value = (EventHandler<NetworkChangedArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref networkChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Mirrors the add loop using Delegate.Remove, which leaves the list unchanged when the
		/// handler is not in it.
		/// </summary>
		internal void RemoveConnectorSelected(EventHandler<NetworkChangedArgs> handler)
		{
			EventHandler<NetworkChangedArgs> eventHandler = networkChanged;
			EventHandler<NetworkChangedArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<NetworkChangedArgs> value = (EventHandler<NetworkChangedArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref networkChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void AddConnectorSelected(EventHandler<string> handler)
		{
			EventHandler<string> eventHandler = messageRaised;
			EventHandler<string> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<string> value = (EventHandler<string>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref messageRaised, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void RemoveConnectorSelected(EventHandler<string> handler)
		{
			EventHandler<string> eventHandler = messageRaised;
			EventHandler<string> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<string> value = (EventHandler<string>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref messageRaised, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void AddConnectorSelected(EventHandler handler)
		{
			EventHandler eventHandler = editingChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref editingChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void RemoveConnectorSelected(EventHandler handler)
		{
			EventHandler eventHandler = editingChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref editingChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Uses the same retry pattern for the selectionChanged field that SelectRoute raises.
		/// </summary>
		internal void AddSelectionChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void RemoveSelectionChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = selectionChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectionChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Uses the same retry pattern for the modeChanged field.
		/// </summary>
		internal void AddModeChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = modeChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref modeChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		internal void RemoveModeChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = modeChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref modeChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Returns the route engine for the current network and returns null when there is none.
		/// The engine is discarded when the network changes, so an old engine's state and selection
		/// never apply to a different network. Handlers are attached once per engine here and
		/// detached in ResetRouteNetwork.
		/// </summary>
		internal EditedItemsProvider GetRouteNetwork()
		{
			VISSIMNetwork network = CurrentNetwork();
			if (mapEngine != null && mapEngine.GetNetwork() != network)
			{
				ResetRouteNetwork();
			}
			if (mapEngine == null && network != null)
			{
				mapEngine = new EditedItemsProvider(network);
				mapEngine.AddChangedHandler(OnRouteStateChanged);
				mapEngine.GetEventLog().AddChangedHandler(OnViewChanged);
			}
			return mapEngine;
		}

		/// <summary>
		/// The result starts as false and becomes true only if IsSaveEnabledAside sets it through
		/// the ref argument.
		/// </summary>
		internal bool IsSaveEnabled()
		{
			bool result = default(bool);
			IsSaveEnabledAside(ref result);
			return result;
		}

		/// <summary>
		/// Undo is offered only when the existing engine belongs to the current network. Unlike
		/// GetRouteNetwork, this never creates or resets the engine.
		/// </summary>
		internal bool IsUndoEnabled()
		{
			if (mapEngine != null && mapEngine.GetNetwork() == CurrentNetwork())
			{
				return mapEngine.GetEventLog().HasUndo();
			}
			return false;
		}

		// DrawRouteVisuals and BuildOverlayVisual stand in NetworkMapView.Overlay.Aside.cs (out of the
		// build): the overlay's renderer (GeometryHelper2.hlq over the route state) is lost, and its
		// emptiness test reads six route-state fields that nothing writes. Without them the overlay has
		// no label layer.
		partial void DrawRouteVisuals();

		/// <summary>
		/// Handlers are detached before the engine is dropped, so the old engine cannot call back
		/// into this view. Afterwards every id returns to 0, meaning none, and the conflict marker
		/// index returns to -1.
		/// </summary>
		private void ResetRouteNetwork()
		{
			if (mapEngine != null)
			{
				mapEngine.RemoveChangedHandler(OnRouteStateChanged);
				mapEngine.GetEventLog().RemoveChangedHandler(OnViewChanged);
				mapEngine = null;
			}
			selectedDecisionId = 0L;
			selectedRouteId = 0L;
			cachedPaths.Clear();
			reverseRouteLinks.Clear();
			activeConnectionId = 0L;
			focusedNodeId = 0L;
			endDecisionId = 0L;
			endRouteId = 0L;
			currentSelectionId = 0L;
			focusedMarkerId = 0L;
			focusedConflictAreaId = 0L;
			endDistance = 0L;
			conflictAreaCache = null;
			conflictMarkerIndex = -1;
			ResetSelection();
		}

		/// <summary>
		/// Only RouteDecisions is accepted. Any other mode, or a missing network, publishes a
		/// message and leaves the state unchanged. Every other tool is cancelled first so that only
		/// one mode handles mouse input, and editingChanged fires only on the transition into route
		/// mode, not on re-entry.
		/// </summary>
		internal void BeginEditMode(EditMode2 mode)
		{
			if (mode != EditMode2.RouteDecisions)
			{
				PublishMessage(ResourceStrings.Get(752034606));
				return;
			}
			if (GetRouteNetwork() == null)
			{
				PublishMessage(ResourceStrings.Get(752034660));
				return;
			}
			HideSelectionOverlay();
			DistanceMeasurementToolDeactivate();
			GetListGuard().CancelDrawing();
			CancelDrag();
			StopEditing();
			StopViewMode();
			CancelEditKind();
			ExitEditMode();
			DeactivateLinkMode();
			StopPriorityEditing();
			StopEditing2();
			DeactivateBusMode();
			SetCurrentMode(mode);
			if (!IsRouteModeActive())
			{
				SetRouteModeActive(true);
				OverlayLayer.SetMouseSuppressed(true);
				MapView.Cursor = Cursors.Cross;
				editingChanged?.Invoke(this, EventArgs.Empty);
			}
			ResetSelection();
			RefreshOverlay();
			Focus();
		}

		/// <summary>
		/// Does nothing unless route mode is active, so editingChanged fires once per exit. A null
		/// cursor lets the map show its default cursor again.
		/// </summary>
		internal void EndEditMode()
		{
			if (IsRouteModeActive())
			{
				CancelDrag();
				SetRouteModeActive(false);
				SetCurrentMode(EditMode2.None);
				OverlayLayer.SetMouseSuppressed(false);
				MapView.Cursor = null;
				mouseDownPoint = null;
				ResetSelection();
				RefreshOverlay();
				editingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// An id of 0 means nothing is selected. The fields are set before the redraw and the
		/// event, so listeners see the new selection.
		/// </summary>
		internal void SelectRoute(long decisionId, long routeId)
		{
			selectedDecisionId = decisionId;
			selectedRouteId = routeId;
			ResetSelection();
			RefreshOverlay();
			selectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Whenever a network exists, records the press for the click-or-drag test, even outside
		/// route mode. In route mode, a marker under the pointer is selected and dragged, and a
		/// snap point starts a drag with a ConnectorTarget placeholder. Any other press in route
		/// mode is still consumed.
		/// </summary>
		private bool TryBeginDrag(MouseButtonEventArgs e)
		{
			if (GetRouteNetwork() == null)
			{
				return false;
			}
			mouseDownPoint = e.GetPosition(MapView);
			mouseMoved = false;
			Point point = e.GetPosition(OverlayLayer);
			if (!IsRouteModeActive())
			{
				return false;
			}
			object marker = FindRouteMarkerAt(point);
			if (marker != null)
			{
				Focus();
				ShowSelectionInfo(marker);
				BeginDragItem(marker, e);
				return true;
			}
			if (HasRouteSnapAt(point))
			{
				Focus();
				BeginDragItem(new ConnectorTarget(), e);
				return true;
			}
			if (IsRouteModeActive())
			{
				Focus();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Capturing the mouse makes the release arrive even outside the map. The route hit test
		/// runs once here, and its result is cached for the commit when the mouse is released.
		/// </summary>
		private void BeginDragItem(object item, MouseButtonEventArgs e)
		{
			dragItem = item;
			dragCandidates = null;
			cachedRouteSearch = HitTestRoute(item, e.GetPosition(OverlayLayer));
			MapView.CaptureMouse();
			e.Handled = true;
			UpdateHitTestMode();
		}

		/// <summary>
		/// Past the 5-pixel threshold, hover info follows an active drag, and a held button with no
		/// drag item clears the selection highlight. With no buttons pressed, the move goes to
		/// hover handling.
		/// </summary>
		private void OnCanvasMouseMove(MouseEventArgs e)
		{
			if (GetRouteNetwork() == null)
			{
				return;
			}
			lastPointer = e.GetPosition(OverlayLayer);
			if (mouseDownPoint.HasValue && (e.GetPosition(MapView) - mouseDownPoint.Value).Length >= 5.0)
			{
				mouseMoved = true;
			}
			Point point = e.GetPosition(OverlayLayer);
			if (dragItem != null)
			{
				if (mouseMoved)
				{
					UpdateHoverInfo(point);
				}
			}
			else if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
			{
				if (mouseMoved)
				{
					ResetSelection();
				}
			}
			else
			{
				HandleMouseMove(point);
			}
		}

		/// <summary>
		/// A press and release without passing the threshold is a click. The drag state is copied
		/// before CancelDrag clears it. A drag then commits through TryCommitRoute, a click on the
		/// snap placeholder toggles a connector, and a click on a marker keeps the selection made
		/// at the press.
		/// </summary>
		private bool FinishMouseUp(MouseButtonEventArgs e)
		{
			if (GetRouteNetwork() == null)
			{
				return false;
			}
			bool isClick = mouseDownPoint.HasValue && !mouseMoved;
			mouseDownPoint = null;
			Point point = e.GetPosition(OverlayLayer);
			if (dragItem != null)
			{
				object item = dragItem;
				List<ConnectorItem> list = dragCandidates;
				ConnectorSelection selection = cachedRouteSearch;
				CancelDrag();
				if (!isClick)
				{
					TryCommitRoute(item, point, list, selection);
				}
				else if (item is ConnectorTarget)
				{
					ToggleRouteConnector(point);
				}
				e.Handled = true;
				return true;
			}
			if (!isClick)
			{
				return false;
			}
			// In route mode, a click on empty space clears the selection, and a click on a link
			// adds a route there. Either way the click is consumed.
			if (IsRouteModeActive())
			{
				if (FindLinkConnector(point, false).IsEmpty())
				{
					SelectRoute(0L, 0L);
				}
				else
				{
					SelectDecisionAt(point);
				}
				return true;
			}
			// Outside route mode, a click away from any marker clears a decision selection. It
			// still returns false, so CompleteClick runs next.
			if (selectedDecisionId != 0L && FindRouteMarkerAt(point) == null)
			{
				SelectRoute(0L, 0L);
			}
			return false;
		}

		/// <summary>
		/// Releases mouse capture only if the map holds it, and does nothing when no drag is in
		/// progress.
		/// </summary>
		private void CancelDrag()
		{
			if (dragItem != null)
			{
				dragItem = null;
				dragCandidates = null;
				cachedRouteSearch = null;
				if (MapView.IsMouseCaptured)
				{
					MapView.ReleaseMouseCapture();
				}
				ResetSelection();
				RefreshOverlay();
			}
		}

		/// <summary>
		/// Each Escape press steps back one level: first it cancels a drag, then clears the
		/// selection, then leaves route mode. Delete and Backspace need route mode plus a selected
		/// decision or a selected route respectively.
		/// </summary>
		private bool HandleSelectionKey(KeyEventArgs e)
		{
			if (GetRouteNetwork() == null || InputBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
			{
				return false;
			}
			switch (e.Key)
			{
			case Key.Escape:
				if (dragItem != null)
				{
					CancelDrag();
				}
				else if (selectedDecisionId != 0L)
				{
					SelectRoute(0L, 0L);
				}
				else
				{
					if (!IsRouteModeActive())
					{
						return false;
					}
					EndEditMode();
				}
				break;
			case Key.Delete:
				if (selectedDecisionId == 0L || !IsRouteModeActive())
				{
					return false;
				}
				DeleteSelectedDecision();
				break;
			case Key.Back:
				if (selectedRouteId == 0L || !IsRouteModeActive())
				{
					return false;
				}
				RemoveLastLink();
				break;
			default:
				return false;
			}
			e.Handled = true;
			return true;
		}

		/// <summary>
		/// Adds a route from the selected decision to the link under the point, at that point's
		/// distance along the link. A decision must already be selected. On success the new route
		/// is selected by its LinkEnd id, and the engine's message is published whether the action
		/// succeeded or failed.
		/// </summary>
		private void SelectDecisionAt(Point point)
		{
			EditedItemsProvider network = GetRouteNetwork();
			TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd end);
			if (decision == null)
			{
				PublishMessage(ResourceStrings.Get(752034636));
				return;
			}
			LanePosition result = FindLinkConnector(point, false);
			if (result.IsEmpty())
			{
				PublishMessage(ResourceStrings.Get(752033926));
				return;
			}
			long decisionId = decision.ID;
			ActionResult actionResult = network.AddRoute(decisionId, result.GetLink().ID, result.Distance, null);
			if (actionResult.IsSuccess())
			{
				SelectRoute(decisionId, ((LinkEnd)actionResult.GetValue()).ID);
			}
			PublishMessage(actionResult.GetMessage());
		}

		private void RemoveLastLink()
		{
			RemoveLastLinkAside();
		}

		/// <summary>
		/// With a route selected, only that route is deleted and its decision stays selected.
		/// Otherwise the whole decision is deleted and the selection is cleared. A success suffix
		/// is appended to the engine's message.
		/// </summary>
		internal void DeleteSelectedDecision()
		{
			if (!TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd end))
			{
				PublishMessage(ResourceStrings.Get(752033874));
				return;
			}
			ActionResult actionResult = ((end != null) ? GetRouteNetwork().DeleteRoute(decision.ID, end.ID) : GetRouteNetwork().DeleteDecision(decision.ID));
			if (actionResult.IsSuccess())
			{
				SelectRoute((end != null) ? decision.ID : 0L, 0L);
			}
			PublishMessage(actionResult.IsSuccess() ? actionResult.GetMessage() + ResourceStrings.Get(752337108) : actionResult.GetMessage());
		}

		/// <summary>
		/// Acts on the Tag of the current overlay visual. It deletes only a RoutingDecision or a
		/// VISSIMRouteEndMarker whose RoutingType equals the default value. A Tag that is not set
		/// locally reads back as DependencyProperty.UnsetValue and fails both type tests.
		/// </summary>
		private bool HandleDeleteKey(KeyEventArgs e)
		{
			if (e.Key != Key.Delete || Keyboard.Modifiers != ModifierKeys.None || InputBox.IsKeyboardFocusWithin || GetRouteNetwork() == null || !IsRouteModeActive())
			{
				return false;
			}
			object tag = OverlayLayer.GetOverlayVisual()?.ReadLocalValue(FrameworkElement.TagProperty);
			bool isDecision = tag is RoutingDecision decision && decision.RoutingType == default;
			bool isEndMarker = tag is VISSIMRouteEndMarker marker && marker.RoutingType == default;
			if (!isDecision && !isEndMarker)
			{
				return false;
			}
			ClearHighlights(null);
			DeleteMarker(tag);
			e.Handled = true;
			return true;
		}

		/// <summary>
		/// The item is selected first because DeleteSelectedDecision acts on the current selection.
		/// An end marker selects its route, so only that route is deleted.
		/// </summary>
		internal void DeleteMarker(object item)
		{
			if (item is RoutingDecision decision)
			{
				SelectRoute(decision.ID, 0L);
				DeleteSelectedDecision();
			}
			else if (item is VISSIMRouteEndMarker marker)
			{
				SelectRoute(marker.RouteDecisionID, marker.RouteID);
				DeleteSelectedDecision();
			}
		}

		internal void AddDecisionAt(Point point)
		{
			AddDecisionAtAside(point);
		}

		/// <summary>
		/// SelectRoute runs after the mode switch, so this decision is the final selection and
		/// selectionChanged reports it.
		/// </summary>
		internal void SelectDecision(long decisionId)
		{
			BeginEditMode(EditMode2.RouteDecisions);
			SelectRoute(decisionId, 0L);
		}

		internal bool IsOverRouteItem(Point point)
		{
			return !FindLinkConnector(point, true).IsEmpty();
		}

		internal void ShowRouteInfo()
		{
			ShowRouteInfoAside();
		}

		internal void ShowRouteDecisionInfo()
		{
			ShowRouteDecisionInfoAside();
		}

		/// <summary>
		/// Selects a marker using the same mapping as DeleteMarker, without deleting anything.
		/// </summary>
		private void ShowSelectionInfo(object item)
		{
			if (item is RoutingDecision decision)
			{
				SelectRoute(decision.ID, 0L);
			}
			else if (item is VISSIMRouteEndMarker marker)
			{
				SelectRoute(marker.RouteDecisionID, marker.RouteID);
			}
		}
	}
}
