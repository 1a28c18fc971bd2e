/*
 * Handles three kinds of map editing for RouteEditorControl: drawing download polygons, placing
 * and moving the conflict markers of priority rules, and selecting bus lines. For polygons, a
 * press records agoa and movement of 5 px or more sets agoc. A release that stayed within 5 px
 * becomes a vertex through the scheduler from GetUiScheduler, and RedrawOverlay repaints backgroundCanvas from
 * that scheduler's polygons and vertices. In rule mode, press, move and release share agoo and
 * agop to tell clicks from drags, while conflictMarkerId, selectedMarkerIndex and selectedLane hold the selection
 * that UpdateViewState and UpdateStatusPanel turn into drawing state and text. Bus line selection
 * follows the same pattern through agow and busLineChanged.
 */
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using MatrixLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using VHelper;
namespace Views
{
	public sealed partial class RouteEditorControl : UserControl
	{
		/// <summary>
		/// Passes the polygons to the scheduler, which owns the list that RedrawOverlay later reads
		/// back through GetPolygons.
		/// </summary>
		internal void AttachItemHandlers(List<OsmDownloadPolygon> a)
		{
			GetUiScheduler().LoadPolygons(a);
		}

		/// <summary>
		/// Acts only when agod differs from the scheduler's drawing flag, so repeated calls with no
		/// change do nothing; on entry it saves the hit-test flag and cursor that are restored on
		/// exit.
		/// </summary>
		private void ToggleEditMode()
		{
			if (isObstacleHover != GetUiScheduler().IsDrawing())
			{
				isObstacleHover = GetUiScheduler().IsDrawing();
				// Clears the press and hover points on both transitions, so a stale press cannot
				// become a vertex and a stale dashed preview line is not drawn.
				obstacleStartPoint = null;
				obstacleEndPoint = null;
				if (isObstacleHover)
				{
					StopMeasuring();
					ExitRoutingMode();
					DeactivateCurrent();
					isObstacleActive = hitTester.IsHitTestVisible;
					currentCursor = map.Cursor;
					// Switching off hit testing on hitTester keeps clicks on the network content
					// from competing with vertex placement while drawing.
					hitTester.IsHitTestVisible = false;
					map.Cursor = Cursors.Cross;
					Focus();
				}
				else
				{
					hitTester.IsHitTestVisible = isObstacleActive;
					map.Cursor = currentCursor;
				}
			}
		}

		private void OnMapMouseDown2(MouseButtonEventArgs a)
		{
			// Marks the event handled only when HandleClick consumed it, which happens only for a
			// double-click that finishes the polygon, so single presses reach the other handlers.
			if (this.HandleClick(a.GetPosition(map), a.ClickCount))
			{
				a.Handled = true;
			}
		}

		/// <summary>
		/// A double-click (b == 2) while drawing finishes the polygon and returns true; a single
		/// press only records the press point and resets the drag flag, because the vertex is added
		/// later on release by AddPolygonVertex.
		/// </summary>
		internal bool HandleClick(Point a, int b)
		{
			if (!GetUiScheduler().IsDrawing())
			{
				return false;
			}
			if (b == 2)
			{
				GetUiScheduler().FinishPolygon();
				obstacleStartPoint = null;
				return true;
			}
			obstacleStartPoint = a;
			isObstacleDrag = false;
			return false;
		}

		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The handlers are tried in order and the chain stops at the first one that returns
			// true; only when all three decline is the release passed on as a vertex candidate.
			// In rule mode the mode handler's release (EndDragConflict) returns true whenever there
			// is a network, so no vertex is added in that mode.
			if (!TryEndLinkDrawing(e) && !(activeModeHandler?.OnMouseUpButton(e) == true) && !EndSelectionDrag(e))
			{
				this.AddPolygonVertex(e.GetPosition(map));
			}
		}

		/// <summary>
		/// Adds a vertex only for a click, meaning no drag was flagged and the release is under 5
		/// px from the press. For example, a press at (100,100) and a release at (103,104) are
		/// exactly 5.0 px apart, so no vertex is added.
		/// </summary>
		internal void AddPolygonVertex(Point a)
		{
			if (!GetUiScheduler().IsDrawing() || !obstacleStartPoint.HasValue)
			{
				return;
			}
			bool num = !isObstacleDrag && (a - obstacleStartPoint.Value).Length < 5.0;
			// Cleared before the remaining checks so that one press can produce at most one
			// vertex.
			obstacleStartPoint = null;
			if (!num)
			{
				return;
			}
			// Once there are three or more vertices, a click within 8 px of the first vertex's
			// screen position closes the ring instead of adding a point on top of it.
			if (GetUiScheduler().GetVertices().Count >= 3 && (a - this.ToViewPoint(GetUiScheduler().GetVertices()[0])).Length < 8.0)
			{
				GetUiScheduler().FinishPolygon();
				return;
			}
			Location location = map.ViewToLocation(a);
			if (location != null)
			{
				// Vertices are stored with the normalized longitude as X and the latitude as Y;
				// ToViewPoint swaps them back when it builds a Location.
				GetUiScheduler().AddVertex(new Point(Location.NormalizeLongitude(location.Longitude), location.Latitude));
			}
		}

		/// <summary>
		/// Runs on pointer move. Once the pointer is 5 px or more from the press, agoc is set, so
		/// the later release is not taken as a vertex click. It also stores the geographic hover
		/// point that feeds the dashed closing preview.
		/// </summary>
		internal void UpdateHoverPoint(Point a)
		{
			if (!GetUiScheduler().IsDrawing())
			{
				return;
			}
			if (obstacleStartPoint.HasValue && (a - obstacleStartPoint.Value).Length >= 5.0)
			{
				isObstacleDrag = true;
			}
			Location location = map.ViewToLocation(a);
			obstacleEndPoint = ((location == null) ? null : new Point(Location.NormalizeLongitude(location.Longitude), location.Latitude));
			this.RedrawOverlay();
		}

		private bool HandlePolygonKey(KeyEventArgs a)
		{
			// Keys are taken only while drawing, with no modifier held, and when keyboard focus is
			// not inside searchBox, so typing there is not intercepted. Enter finishes the polygon,
			// Escape cancels it and Backspace removes the last vertex.
			if (!GetUiScheduler().IsDrawing() || Keyboard.Modifiers != ModifierKeys.None || searchBox.IsKeyboardFocusWithin)
			{
				return false;
			}
			Key key = a.Key;
			if (key == Key.Return)
			{
				a.Handled = true;
				GetUiScheduler().FinishPolygon();
				return true;
			}
			if (key == Key.Escape)
			{
				a.Handled = true;
				GetUiScheduler().CancelDrawing();
				return true;
			}
			if (key != Key.Back)
			{
				return false;
			}
			a.Handled = true;
			GetUiScheduler().UndoVertex();
			return true;
		}

		/// <summary>
		/// Returns (NaN, NaN) when the map cannot project the location; IsFinitePoint then filters
		/// such points so shapes with unprojectable corners are left out.
		/// </summary>
		private Point ToViewPoint(Point a)
		{
			Point? tmp = map.LocationToView(new Location(a.Y, a.X));
			if (!tmp.HasValue)
			{
				return new Point(double.NaN, double.NaN);
			}
			return tmp.GetValueOrDefault();
		}

		private static bool IsFinitePoint(Point a)
		{
			if (!double.IsNaN(a.X) && !double.IsNaN(a.Y) && !double.IsInfinity(a.X))
			{
				return !double.IsInfinity(a.Y);
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the whole overlay on every call. The canvas is visible only while loading or
		/// drawing, and nothing is added while the map has no width yet.
		/// </summary>
		internal void RedrawOverlay()
		{
			if (backgroundCanvas == null || map == null)
			{
				return;
			}
			backgroundCanvas.Children.Clear();
			backgroundCanvas.Visibility = ((IsLoading() || GetUiScheduler().IsDrawing()) ? Visibility.Visible : Visibility.Collapsed);
			if (backgroundCanvas.Visibility == Visibility.Visible && !(map.ActualWidth <= 0.0))
			{
				foreach (OsmDownloadPolygon item in GetUiScheduler().GetPolygons())
				{
					// Draws only rings for which ValidateRing returns null; a null item is passed
					// as a null point list.
					if (PolygonDrawer.ValidateRing(item?.Points) == null)
					{
						PointCollection points = new PointCollection(item.Points.Select(this.ToViewPoint));
						// A polygon with any corner that cannot be projected is skipped entirely
						// rather than drawn in part.
						if (!points.Any((Point p) => !IsFinitePoint(p)))
						{
							backgroundCanvas.Children.Add(new Polygon
							{
								Points = points,
								Stroke = Brushes.DodgerBlue,
								StrokeThickness = 2.0,
								Fill = new SolidColorBrush(Color.FromArgb(45, 30, 144, byte.MaxValue))
							});
							Border border = new Border
							{
								Background = Brushes.White,
								CornerRadius = new CornerRadius(3.0),
								Padding = new Thickness(4.0, 2.0, 4.0, 2.0),
								Child = new TextBlock
								{
									Text = RuntimeGuard.Lookup(1924323021) + item.ID,
									Foreground = Brushes.DarkBlue,
									FontWeight = FontWeights.SemiBold
								}
							};
							// The ID label sits 8 px right of and below the polygon's first
							// corner.
							Canvas.SetLeft(border, points[0].X + 8.0);
							Canvas.SetTop(border, points[0].Y + 8.0);
							backgroundCanvas.Children.Add(border);
						}
					}
				}
				// The ring in progress is drawn only while drawing with at least one vertex, and
				// it is also dropped if any vertex cannot be projected.
				if (!GetUiScheduler().IsDrawing() || GetUiScheduler().GetVertices().Count == 0)
				{
					return;
				}
				PointCollection points2 = new PointCollection(GetUiScheduler().GetVertices().Select(this.ToViewPoint));
				if (points2.Any((Point p) => !IsFinitePoint(p)))
				{
					return;
				}
				backgroundCanvas.Children.Add(new Polyline
				{
					Points = points2,
					Stroke = Brushes.DarkOrange,
					StrokeThickness = 2.0
				});
				// The dashed line runs from the last vertex through the hover point and back to
				// the first vertex, showing how the ring would close if the user clicked there.
				if (obstacleEndPoint.HasValue && IsFinitePoint(this.ToViewPoint(obstacleEndPoint.Value)))
				{
					backgroundCanvas.Children.Add(new Polyline
					{
						Points = new PointCollection
						{
							points2[points2.Count - 1],
							this.ToViewPoint(obstacleEndPoint.Value),
							points2[0]
						},
						Stroke = Brushes.DarkOrange,
						StrokeThickness = 1.5,
						StrokeDashArray = new DoubleCollection { 4.0, 3.0 }
					});
				}
				foreach (Point item2 in points2)
				{
					Ellipse ellipse = new Ellipse
					{
						Width = 8.0,
						Height = 8.0,
						Fill = Brushes.White,
						Stroke = Brushes.DarkOrange,
						StrokeThickness = 2.0
					};
					// Each 8 px marker is shifted left and up by 4 px so that it is centred on the
					// vertex.
					Canvas.SetLeft(ellipse, item2.X - 4.0);
					Canvas.SetTop(ellipse, item2.Y - 4.0);
					backgroundCanvas.Children.Add(ellipse);
				}
			}
		}

		internal bool IsRuleMode()
		{
			return activeModeHandler is MeasurementMode;
		}

		internal long GetSelectedLinkId()
		{
			// Returns the id of the selected rule; 0 means no rule is selected.
			return conflictMarkerId;
		}

		internal bool HasSelectedLane()
		{
			return !selectedLane.IsNull();
		}

		/// <summary>
		/// Adds the handler without a lock. It combines the handler with a snapshot of agou and
		/// stores the result only if agou is still that snapshot; otherwise it retries with the
		/// newer value, so a concurrent subscription is not lost.
		/// </summary>
		internal void AddSelectionChanged(EventHandler a)
		{
			EventHandler eventHandler = PriorityRulesChanged;
			while (true)
			{
				EventHandler eventHandler2 = (EventHandler)Delegate.Combine(eventHandler, a);
				EventHandler eventHandler3 = Interlocked.CompareExchange(ref PriorityRulesChanged, eventHandler2, eventHandler);
				if (eventHandler3 == eventHandler)
				{
					break;
				}
				eventHandler = eventHandler3;
			}
		}

		/// <summary>
		/// Uses the same compare-and-retry loop as AddSelectionChanged, but removes the handler
		/// instead of combining it.
		/// </summary>
		internal void RemoveSelectionChanged(EventHandler a)
		{
			EventHandler eventHandler = PriorityRulesChanged;
			while (true)
			{
				EventHandler eventHandler2 = (EventHandler)Delegate.Remove(eventHandler, a);
				EventHandler eventHandler3 = Interlocked.CompareExchange(ref PriorityRulesChanged, eventHandler2, eventHandler);
				if (eventHandler3 == eventHandler)
				{
					break;
				}
				eventHandler = eventHandler3;
			}
		}

		internal Func<NetworkEditor.PriorityRuleData, VHelper.VISSIMPriorityRule, NetworkEditor.PriorityRuleData> GetRuleResolver()
		{
			return priorityRuleMapper;
		}

		/// <summary>
		/// Stores the function that GetRuleResolver returns. When it is set, CreateConflictRule
		/// defers creation to ConflictCommand.LoadPriorityRule, and ShowRuleDetails is allowed to
		/// run.
		/// </summary>
		internal void SetBusLineResolver(Func<NetworkEditor.PriorityRuleData, VHelper.VISSIMPriorityRule, NetworkEditor.PriorityRuleData> a)
		{
			priorityRuleMapper = a;
		}

		internal void BeginRuleEdit()
		{
            rulesHandler.Activate();
		}

		internal void EndRuleEdit()
		{
            rulesHandler.Deactivate();
		}

		/// <summary>
		/// Does nothing when both the id and the index are unchanged, and selecting id 0 forces the
		/// marker index to -1. The change event fires only when the rule id changes; for example,
		/// SelectRule(7, 2) after (7, -1) redraws the view but raises no event.
		/// </summary>
		internal void SelectRule(long a, int b)
		{
			if (a != conflictMarkerId || b != selectedMarkerIndex)
			{
				bool num = a != conflictMarkerId;
				conflictMarkerId = a;
				selectedMarkerIndex = (a == 0L) ? (-1) : b;
				RefreshView();
				if (num)
				{
					PriorityRulesChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private VHelper.VISSIMPriorityRule GetSelectedRule()
		{
			VHelper.VISSIMPriorityRule value;
			// Returns null when no rule is selected, when there is no network, or when the id is
			// missing from PriorityRules, for example after the rule was deleted.
			if (!(conflictMarkerId != 0L) || GetNetwork2() == null || !GetNetwork2().PriorityRules.TryGetValue(conflictMarkerId, out value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// Returns the nearest link position under a hitTester point together with the lane number
		/// computed from it. When no link is near, or the point cannot be mapped to content
		/// coordinates, it returns a default position and lane 0.
		/// </summary>
		private PolylinePosition FindLaneAt(Point a, out int b)
		{
			b = 0;
			PolylinePosition val = FindNearestLinkPosition(a, false);
			if (val.IsNull() || !hitTester.TryMapToContent(a, out var pt))
			{
				return default(PolylinePosition);
			}
			b = NetworkEditor.GetLaneAt(val.GetPolyline(), val.Distance, pt);
			return val;
		}

		/// <summary>
		/// Hit-tests every rule's own position (index -1) and its conflict markers (0 to Count-1).
		/// Each one is treated as a segment across its lane, or across the whole road for lane 0,
		/// perpendicular to the road. The nearest segment within 8 units wins; the method returns 0
		/// with index -1 when none is close enough.
		/// </summary>
		private long FindConflictAt(Point a, out int b)
		{
			Point to = default(Point);
			b = -1;
			long result = 0L;
			double num = 8.0;
			foreach (VHelper.VISSIMPriorityRule item in (System.Collections.Generic.IEnumerable<VHelper.VISSIMPriorityRule>)(GetNetwork2()?.PriorityRules.Values) ?? System.Linq.Enumerable.Empty<VHelper.VISSIMPriorityRule>())
			{
				int num2 = -1;
				while (num2 < item.ConflictMarkers.Count)
				{
					long num3 = ((num2 >= 0) ? item.ConflictMarkers[num2].LinkID : item.LinkID);
					// Lane 0 stands for all lanes, in which case the segment spans the full road
					// width.
					int num4 = ((num2 >= 0) ? (item.ConflictMarkers[num2].AllLanes ? 0 : item.ConflictMarkers[num2].LaneID) : (item.AllLanes ? 0 : item.LaneID));
					double num5 = ((num2 >= 0) ? item.ConflictMarkers[num2].Position : item.Position);
					LinkModel road = GetNetwork2().GetRoad(num3);
					// Skips roads with fewer than two distance points and lane numbers greater
					// than the road's lane count.
					if (road?.GetDistancePoints() != null && road.GetDistancePoints().Count >= 2 && num4 <= road.GetLanewidths().Count)
					{
						Point pt = PolylinePosition.PointAtDistance(road, num5, out var direction);
						Point val = ((num4 < 1) ? pt : NetworkEditor.GetLanePoint(road, num5, new int[1] { num4 }));
						// Rotates the road direction by 90 degrees and scales it to half the lane
						// width, or half the total width for lane 0; a 3.5-wide lane gives 1.75 on
						// each side of the centre point.
						Vector val2 = new Vector(0.0 - direction.Y, direction.X) * ((num4 >= 1) ? (road.GetLanewidths()[num4 - 1] / 2.0) : ((double)road.GetTotalLaneWidth() / 2.0));
						if (hitTester.TryMapToContentRaw(val - val2, out pt) && hitTester.TryMapToContentRaw(val + val2, out to))
						{
							double num6 = RoadGeometry.GetDistanceToSegment(a, pt, to, out var to2);
							// The comparison uses <=, so a later marker at the same distance
							// replaces an earlier one.
							if (num6 <= num)
							{
								num = num6;
								result = item.ID;
								b = num2;
							}
						}
					}
					num2++;
				}
			}
			return result;
		}

		/// <summary>
		/// A click in rule mode has three outcomes. With no lane under the pointer, a message is
		/// raised. With no lane picked yet, Shift plus a selected rule adds a conflict marker at
		/// the clicked lane; otherwise the lane becomes the first end. With a lane already picked,
		/// the pick and this lane become a new rule.
		/// </summary>
		private void OnMouseLeftSelect(MouseButtonEventArgs a)
		{
			int lane;
			PolylinePosition position = this.FindLaneAt(a.GetPosition(hitTester), out lane);
			if (position.IsNull())
			{
				RaiseMessage(HasSelectedLane() ? RuntimeGuard.Lookup(1924189148) : RuntimeGuard.Lookup(1924189064));
			}
			else if (!HasSelectedLane())
			{
				if (GetSelectedRule() != null && Keyboard.Modifiers == ModifierKeys.Shift)
				{
					ValidationResult result = GetNetwork().AddConflictMarker(conflictMarkerId, position.GetPolyline().ID, lane, position.Distance);
					if (result.IsValid())
					{
						// Takes the new marker to be the last in the list and selects it by index
						// Count - 1.
						SelectRule(conflictMarkerId, GetSelectedRule().ConflictMarkers.Count - 1);
					}
					RaiseMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage());
				}
				else
				{
					// Clears the rule selection so that the view shows the pending lane pick
					// instead.
					SelectRule(0L, -1);
					selectedLane = position;
					selectedLaneIndex = lane;
					// agol and agom start at the picked lane; mouse moves later replace them with
					// the hovered lane as the preview target.
					targetLane = position;
					targetLaneIndex = lane;
					conflictHint = RuntimeGuard.Lookup(1924188974) + GetLinkLabel(position.GetPolyline(), 0L) + RuntimeGuard.Lookup(1924268632) + lane.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924188954);
					RefreshView();
					Focus();
				}
			}
			else
			{
				// Copies the pick before ClearSelection resets selectedLane and agol.
				PolylinePosition first = selectedLane;
				int firstLane = selectedLaneIndex;
				ClearSelection();
				CreateConflictRule(first, firstLane, position, lane);
			}
		}

		/// <summary>
		/// Builds a request from both endpoints, but rejects INP networks with a message before
		/// rule editing begins. Without a resolver the request is executed at once. With a resolver
		/// it is kept in agon so UpdateViewState can draw it, and LoadPriorityRule runs later
		/// through the dispatcher.
		/// </summary>
		internal void CreateConflictRule(PolylinePosition a, int b, PolylinePosition d, int e)
		{
			ConflictCommand command = new ConflictCommand();
			command.Owner = this;
			command.Converter = GetNetwork();
			if (command.Converter == null || a.IsNull() || d.IsNull())
			{
				return;
			}
			if (GetNetwork2().SavesAsInp)
			{
				RaiseMessage(RuntimeGuard.Lookup(1924269815));
				return;
			}
			BeginRuleEdit();
			command.Request = command.Converter.CreatePriorityRule(a.GetPolyline().ID, b, a.Distance, d.GetPolyline().ID, e, d.Distance);
			if (GetRuleResolver() == null)
			{
				ShowResult(command.Converter.Apply(command.Request));
			}
			else
			{
				priorityRule = command.Request;
				RefreshView();
				Dispatcher.BeginInvoke(new Action(command.LoadPriorityRule));
			}
		}

		private void ShowResult(ValidationResult a)
		{
			// On success, a rule payload is selected with marker index -1 and a suffix is added to
			// the message; otherwise only the message is shown.
			VHelper.VISSIMPriorityRule rule = a.IsValid() ? (a.GetPayload() as VHelper.VISSIMPriorityRule) : null;
			if (rule != null)
			{
				SelectRule(rule.ID, -1);
				RaiseMessage(a.GetMessage() + RuntimeGuard.Lookup(1924430770));
			}
			else
			{
				RaiseMessage(a.GetMessage());
			}
		}

		/// <summary>
		/// Does nothing when no lane is picked, which avoids a needless redraw.
		/// </summary>
		private void ClearSelection()
		{
			if (HasSelectedLane())
			{
				selectedLane = default(PolylinePosition);
				targetLane = default(PolylinePosition);
				conflictHint = null;
				RefreshView();
			}
		}

		/// <summary>
		/// Handles a press in rule mode. While a lane is picked, the press is claimed and nothing
		/// else happens. Otherwise the press point is recorded to tell clicks from drags. A press
		/// on empty space is claimed but not marked handled. A double-click on a marker opens its
		/// details, with index -1 treated as 0. A single press starts a drag and captures the
		/// mouse, so moves and the release still arrive outside the map.
		/// </summary>
		private bool BeginDragConflict(MouseButtonEventArgs a)
		{
			if (!IsRuleMode() || GetNetwork() == null)
			{
				return false;
			}
			Focus();
			if (HasSelectedLane())
			{
				return true;
			}
			conflictDragPoint = a.GetPosition(map);
			isConflictHover = false;
			int markerIndex;
			long ruleId = FindConflictAt(a.GetPosition(hitTester), out markerIndex);
			if (ruleId == 0L)
			{
				return true;
			}
			SelectRule(ruleId, markerIndex);
			a.Handled = true;
			if (a.ClickCount >= 2)
			{
				conflictDragPoint = null;
				ShowRuleDetails(ruleId, Math.Max(0, markerIndex));
				return true;
			}
			isDraggingConflict = true;
			conflictPosition = default(PolylinePosition);
			map.CaptureMouse();
			UpdateSelectionHint();
			return true;
		}

		/// <summary>
		/// Always returns true in rule mode. With a lane picked, it moves the preview target to the
		/// hovered lane. During a drag that has passed the 5 px threshold, it finds the drop lane
		/// and shows SizeAll over a lane or the default cursor elsewhere. With a button held and no
		/// drag, it does nothing. Otherwise it gives hover feedback: a hand over a marker, a cross
		/// over a link and an arrow elsewhere.
		/// </summary>
		private bool OnMouseMoveEdit(MouseEventArgs a)
		{
			if (!IsRuleMode() || GetNetwork() == null)
			{
				return false;
			}
			Point point = a.GetPosition(hitTester);
			lastMousePosition = point;
			if (HasSelectedLane())
			{
				int lane;
				PolylinePosition position = this.FindLaneAt(point, out lane);
				if (!position.IsNull())
				{
					targetLane = position;
					targetLaneIndex = lane;
					conflictHint = RuntimeGuard.Lookup(1924188997) + GetLinkLabel(position.GetPolyline(), 0L) + RuntimeGuard.Lookup(1924268632) + lane.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924202294);
					RefreshView();
					RefreshTooltip();
				}
				return true;
			}
			if (conflictDragPoint.HasValue && (a.GetPosition(map) - conflictDragPoint.Value).Length >= 5.0)
			{
				isConflictHover = true;
			}
			if (isDraggingConflict)
			{
				if (isConflictHover)
				{
					conflictPosition = this.FindLaneAt(point, out conflictLaneIndex);
					map.Cursor = conflictPosition.IsNull() ? GetDefaultCursor() : Cursors.SizeAll;
					// The text depends on whether the rule's own position (selectedMarkerIndex < 0) or one of its
					// markers is being dragged.
					string kind = selectedMarkerIndex < 0 ? RuntimeGuard.Lookup(1924269606) : RuntimeGuard.Lookup(1924269590);
					conflictHint = conflictPosition.IsNull() ? RuntimeGuard.Lookup(1924189321) : RuntimeGuard.Lookup(1924189332) + kind + RuntimeGuard.Lookup(1924554000) + GetLinkLabel(conflictPosition.GetPolyline(), 0L) + FormatLaneNumber(conflictLaneIndex) + RuntimeGuard.Lookup(1924545334);
					RefreshView();
				}
				return true;
			}
			if (a.LeftButton == MouseButtonState.Pressed || a.RightButton == MouseButtonState.Pressed)
			{
				return true;
			}
			int markerIndex;
			long ruleId = FindConflictAt(point, out markerIndex);
			map.Cursor = ruleId != 0L ? Cursors.Hand : (FindNearestLinkPosition(point, false).IsNull() ? Cursors.Arrow : Cursors.Cross);
			conflictHint = ruleId != 0L ? string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924189408), markerIndex < 0 ? RuntimeGuard.Lookup(1924269606) : RuntimeGuard.Lookup(1924269590), ruleId) : null;
			RefreshTooltip();
			return true;
		}

		/// <summary>
		/// A release counts as a click when a press was recorded and the pointer never moved 5 px.
		/// A drag is always ended here, but the marker is moved only for a real drag that ends on a
		/// lane. A click on empty space clears the rule selection, while a click on a marker keeps
		/// it selected.
		/// </summary>
		private bool EndDragConflict(MouseButtonEventArgs a)
		{
			if (!IsRuleMode() || GetNetwork() == null)
			{
				return false;
			}
			if (HasSelectedLane())
			{
				return true;
			}
			bool isClick = conflictDragPoint.HasValue && !isConflictHover;
			conflictDragPoint = null;
			if (isDraggingConflict)
			{
				PolylinePosition target = conflictPosition;
				int lane = conflictLaneIndex;
				// Copies the target and lane before CancelDrag2 resets agor.
				CancelDrag2();
				a.Handled = true;
				if (!isClick && !target.IsNull())
				{
					ValidationResult result = GetNetwork().MoveConflictMarker(conflictMarkerId, selectedMarkerIndex, target.GetPolyline().ID, lane, target.Distance);
					RaiseMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage());
				}
				return true;
			}
			if (isClick)
			{
				SelectRule(0L, -1);
			}
			return true;
		}

		/// <summary>
		/// Does nothing unless a drag is active; otherwise it releases the capture, restores the
		/// arrow cursor and clears the hint before redrawing.
		/// </summary>
		private void CancelDrag2()
		{
			if (isDraggingConflict)
			{
				isDraggingConflict = false;
				conflictPosition = default(PolylinePosition);
				if (map.IsMouseCaptured)
				{
					map.ReleaseMouseCapture();
				}
				map.Cursor = Cursors.Arrow;
				conflictHint = null;
				RefreshView();
				UpdateSelectionHint();
			}
		}

		private bool OnKeyDownEdit(KeyEventArgs a)
		{
			// Escape undoes one level per press: first a lane pick, then a drag, then the rule
			// selection, and finally rule editing itself. Delete acts only when a rule is
			// selected; in every other case the key is left for other handlers.
			if (!IsRuleMode() || GetNetwork() == null || searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != ModifierKeys.None)
			{
				return false;
			}
			switch (a.Key)
			{
			case Key.Escape:
				if (HasSelectedLane())
				{
					ClearSelection();
				}
				else if (isDraggingConflict)
				{
					CancelDrag2();
				}
				else if (conflictMarkerId != 0L)
				{
					SelectRule(0L, -1);
				}
				else
				{
					EndRuleEdit();
				}
				break;
			case Key.Delete:
				if (conflictMarkerId == 0L)
				{
					return false;
				}
				DeleteSelectedRule();
				break;
			default:
				return false;
			}
			a.Handled = true;
			return true;
		}

		internal void DeleteSelectedRule()
		{
			VHelper.VISSIMPriorityRule rule = GetSelectedRule();
			if (rule == null || GetNetwork() == null)
			{
				return;
			}
			// Only the selected marker is removed when one is selected and more markers remain,
			// and the rule stays selected. Otherwise the whole rule is deleted and the selection
			// cleared; for example, selectedMarkerIndex = 0 with a single marker deletes the rule.
			bool markerOnly = selectedMarkerIndex >= 0 && rule.ConflictMarkers.Count > 1;
			ValidationResult result = markerOnly ? GetNetwork().DeleteConflictMarker(rule.ID, selectedMarkerIndex) : GetNetwork().DeletePriorityRules(new long[] { rule.ID });
			if (result.IsValid())
			{
				SelectRule(markerOnly ? rule.ID : 0L, -1);
			}
			RaiseMessage(result.IsValid() ? result.GetMessage() + RuntimeGuard.Lookup(1924430770) : result.GetMessage());
		}

		/// <summary>
		/// Needs a host, a resolver, a network and an existing rule. The marker index is clamped to
		/// the range 0 to Count - 1, so b = 5 with three markers gives 2, and a rule with no
		/// markers gives 0. ApplyPriorityRule runs later through the dispatcher.
		/// </summary>
		internal void ShowRuleDetails(long a, int b)
		{
			PriorityRuleApplier applier = new PriorityRuleApplier();
			applier.view = this;
			applier.linkId = a;
			applier.host = GetNetwork();
			if (applier.host == null || GetRuleResolver() == null || GetNetwork2() == null || !GetNetwork2().PriorityRules.TryGetValue(applier.linkId, out applier.rule))
			{
				return;
			}
			applier.request = applier.host.ToRecord(applier.rule, Math.Min(Math.Max(0, b), Math.Max(0, applier.rule.ConflictMarkers.Count - 1)));
			Dispatcher.BeginInvoke(new Action(applier.ApplyPriorityRule));
		}

		/// <summary>
		/// Fills editState for drawing, choosing from the pending lane pick first, then the pending
		/// request agon, then the selected rule. lastRevision stays -2 unless a rule is selected,
		/// in which case it holds selectedMarkerIndex. During a drag, the drop target replaces the rule position
		/// or the dragged marker for a live preview.
		/// </summary>
		private void UpdateViewState()
		{
			RoadPointResolver resolver = new RoadPointResolver();
			resolver.view = this;
			editState.pivotElement = default(PolylinePosition);
			editState.indexedElements = null;
			editState.lastRevision = -2;
			if (GetNetwork2() == null)
			{
				return;
			}
			resolver.positionFactory = new Func<long, double, PolylinePosition>(resolver.CreatePosition);
			if (HasSelectedLane())
			{
				editState.pivotElement = selectedLane;
				editState.clickCount = selectedLaneIndex;
				editState.indexedElements = !targetLane.IsNull() ? new List<Tuple<PolylinePosition, int>> { Tuple.Create(targetLane, targetLaneIndex) } : null;
				editState.isAppending = true;
				return;
			}
			editState.isAppending = false;
			if (priorityRule != null)
			{
				editState.pivotElement = resolver.positionFactory(priorityRule.linkId, priorityRule.position);
				editState.clickCount = priorityRule.laneNumber;
				editState.indexedElements = new List<Tuple<PolylinePosition, int>> { Tuple.Create(resolver.positionFactory(priorityRule.toLinkId, priorityRule.toPosition), priorityRule.toLaneNumber) };
				return;
			}
			VHelper.VISSIMPriorityRule rule = GetSelectedRule();
			if (rule == null)
			{
				return;
			}
			editState.pivotElement = resolver.positionFactory(rule.LinkID, rule.Position);
			// Lane 0 stands for all lanes.
			editState.clickCount = rule.AllLanes ? 0 : rule.LaneID;
			editState.indexedElements = rule.ConflictMarkers.Select<VHelper.VISSIMConflictMarker, Tuple<PolylinePosition, int>>(resolver.ToMarkerPosition).ToList();
			editState.lastRevision = selectedMarkerIndex;
			if (isDraggingConflict && !conflictPosition.IsNull())
			{
				if (selectedMarkerIndex < 0)
				{
					editState.pivotElement = conflictPosition;
					// For all-lanes rules the lane stays 0 while the rule position is dragged.
					if (!rule.AllLanes)
					{
						editState.clickCount = conflictLaneIndex;
					}
				}
				else if (selectedMarkerIndex < rule.ConflictMarkers.Count)
				{
					editState.indexedElements[selectedMarkerIndex] = Tuple.Create(conflictPosition, rule.ConflictMarkers[selectedMarkerIndex].AllLanes ? 0 : conflictLaneIndex);
				}
			}
		}

		/// <summary>
		/// Returns false outside rule mode. Otherwise it shows the status panel with a title that
		/// reflects a lane pick, no rule, or a rule with its 1-based marker number (selectedMarkerIndex + 1) or
		/// its own position. The subtitle is the current hint agot, or a default text when no hint
		/// is set.
		/// </summary>
		private bool UpdateStatusPanel()
		{
			if (!IsRuleMode())
			{
				return false;
			}
			statusBorder.Visibility = Visibility.Visible;
			VHelper.VISSIMPriorityRule rule = GetSelectedRule();
			tooltipTitle.Text = HasSelectedLane() ? RuntimeGuard.Lookup(1924189250) : (rule == null ? RuntimeGuard.Lookup(1924466845) : RuntimeGuard.Lookup(1924189186) + rule.ID.ToString(CultureInfo.CurrentCulture) + (selectedMarkerIndex >= 0 ? RuntimeGuard.Lookup(1924189291) + (selectedMarkerIndex + 1).ToString(CultureInfo.CurrentCulture) : RuntimeGuard.Lookup(1924189305)));
			NodeSubtitleText.Text = conflictHint ?? (rule == null ? RuntimeGuard.Lookup(1924189465) : RuntimeGuard.Lookup(1924189626));
			return true;
		}

		internal bool IsBusMode()
		{
			return activeModeHandler is BusModeHandler;
		}

		internal long GetSelectedBusLineId()
		{
			return ruleId;
		}

		internal bool HasSelectedBusLane()
		{
			return !ruleStart.IsNull();
		}

		/// <summary>
		/// Uses the same lock-free compare-and-retry subscription loop as AddSelectionChanged.
		/// </summary>
		internal void AddBusLineChanged(EventHandler a)
		{
			EventHandler eventHandler = busLineChanged;
			while (true)
			{
				EventHandler eventHandler2 = (EventHandler)Delegate.Combine(eventHandler, a);
				EventHandler eventHandler3 = Interlocked.CompareExchange(ref busLineChanged, eventHandler2, eventHandler);
				if (eventHandler3 == eventHandler)
				{
					break;
				}
				eventHandler = eventHandler3;
			}
		}

		internal void RemoveBusLineChanged(EventHandler a)
		{
			EventHandler eventHandler = busLineChanged;
			while (true)
			{
				EventHandler eventHandler2 = (EventHandler)Delegate.Remove(eventHandler, a);
				EventHandler eventHandler3 = Interlocked.CompareExchange(ref busLineChanged, eventHandler2, eventHandler);
				if (eventHandler3 == eventHandler)
				{
					break;
				}
				eventHandler = eventHandler3;
			}
		}

		internal Func<NetworkEditor.TravelRouteData, VehicleRoute, NetworkEditor.TravelRouteData> GetBusLineResolver()
		{
			return busLineResolver;
		}

		internal void SetBusLineResolver(Func<NetworkEditor.TravelRouteData, VehicleRoute, NetworkEditor.TravelRouteData> a)
		{
			busLineResolver = a;
		}

		internal void BeginBusEdit()
		{
            busHandler.Activate();
		}

		internal void EndBusEdit()
		{
            busHandler.Deactivate();
		}

		/// <summary>
		/// Redraws and raises busLineChanged only when the id actually changes.
		/// </summary>
		internal void SelectBusLine(long a)
		{
			if (a != ruleId)
			{
				ruleId = a;
				RefreshView();
				busLineChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private VehicleRoute GetSelectedBusLine()
		{
			VehicleRoute value;
			// Returns null when no bus line is selected, when there is no network, or when the id
			// is missing from BusLineDictionary.
			if (!(ruleId != 0L) || GetNetwork2() == null || !GetNetwork2().BusLineDictionary.TryGetValue(ruleId, out value))
			{
				return null;
			}
			return value;
		}
	}
}
