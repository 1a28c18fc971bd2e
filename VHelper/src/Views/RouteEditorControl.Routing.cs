/*
 * Handles the bus line and routing parts of the map editor. Mouse and key handlers look at the
 * mode and at any drag or selection in progress, then select a bus line, drag one of its ends,
 * build a new line from two clicked links, or add and remove routing nodes. All edits go through
 * the NetworkEditor from GetNetwork, which is created lazily, rebuilt when the network or the
 * provider's editor changes, and has its change and history events hooked here. Results arrive as
 * ValidationResult and are shown through RaiseMessage, while RefreshRouteHighlight turns the
 * current selection into editState for drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Views;

public sealed partial class RouteEditorControl : UserControl, IComponentConnector, IStyleConnector
{
	/// <summary>
	/// Tests both ends of every bus line. At each end it builds a screen segment across the link,
	/// as wide as the link: at distance 0 on the start link, or at EndDistance on the end link. It
	/// then measures the point's distance to that segment. Returns the id of the winning line, with
	/// atStart naming the end, or 0 when nothing is within 8 screen units. The selected line wins
	/// whenever it is within 8, even over a closer line seen earlier, but a closer line seen later
	/// still replaces it.
	/// </summary>
	private long FindLinkNearPoint(Point point, out bool atStart)
	{
		atStart = false;
		LinkModel link;
		long nearestId = 0L;
		// Starting at 8 makes anything farther than 8 screen units a miss.
		double nearestDistance = 8.0;
		// With no network the loop runs zero times and 0 is returned.
		IEnumerable<VehicleRoute> lines = (GetNetwork2()?.BusLineDictionary.Values ?? Enumerable.Empty<VehicleRoute>());
		foreach (VehicleRoute line in lines)
		{
			foreach (bool isStart in new bool[2] { true, false })
			{
				link = GetNetwork2().GetRoad(isStart ? line.StartLinkID : line.EndLinkID);
				// A link needs at least two points to give a direction, so shorter links are
				// skipped.
				if (link?.GetDistancePoints() == null || link.GetDistancePoints().Count < 2)
				{
					continue;
				}
				Vector direction;
				Point center = PolylinePosition.PointAtDistance(link, isStart ? 0.0 : line.EndDistance, out direction);
				// Turns the direction by 90 degrees as (-y, x) and scales it by half the width;
				// direction (1,0) with width 4 gives (0,2), so the segment runs from center-(0,2)
				// to center+(0,2).
				Vector halfWidth = new Vector(0.0 - direction.Y, direction.X) * (double)(link.GetTotalLaneWidth() / 2f);
				// Both ends must map to the screen, otherwise this end of the line is skipped.
				if (hitTester.TryMapToContentRaw(center - halfWidth, out var left) && hitTester.TryMapToContentRaw(center + halfWidth, out var right))
				{
					double distance = RoadGeometry.GetDistanceToSegment(point, left, right, out _);
					if (distance <= nearestDistance || (distance <= 8.0 && line.ID == ruleId))
					{
						nearestDistance = distance;
						nearestId = line.ID;
						atStart = isStart;
					}
				}
			}
		}
		return nearestId;
	}

	/// <summary>
	/// Two-click creation. The first click clears any bus line selection, sets the start at
	/// distance 0 of the clicked link and the end at the clicked spot, and focuses the control for
	/// keys. The second click, made while that selection is active, builds the line. A click off
	/// every link only shows a message, and that message depends on whether the first click was
	/// made.
	/// </summary>
	private void HandleRouteClick(MouseButtonEventArgs e)
	{
		PolylinePosition position = FindNearestLinkPosition(e.GetPosition(hitTester), false);
		if (position.IsNull())
		{
			RaiseMessage(HasSelectedBusLane() ? RuntimeGuard.Lookup(1924189916) : RuntimeGuard.Lookup(1924189848));
		}
		else if (!HasSelectedBusLane())
		{
			SelectBusLine(0L);
			ruleStart = new PolylinePosition(position.GetPolyline(), 0.0, 0.0);
			ruleEnd = position;
			routeHint = RuntimeGuard.Lookup(1924189713) + GetLinkLabel(position.GetPolyline(), 0L) + RuntimeGuard.Lookup(1924189822);
			RefreshView();
			this.Focus();
		}
		else
		{
			// The start is copied first because ClearRoutingSelection resets busRouteStart to
			// default.
			PolylinePosition start = ruleStart;
			ClearRoutingSelection();
			ApplyRouteSelection(start.GetPolyline().ID, position);
		}
	}

	/// <summary>
	/// Returns early, with no message, when there is no editor or no target, and stops with a
	/// message when the network's SavesAsInp flag is set. FindLinkPath must find a path, or its
	/// message is shown. With a resolver present, the request is stored as pendingBusRequest so
	/// RefreshRouteHighlight can draw it, and RunTravelTimeQuery is queued on the dispatcher to run
	/// after the current input event. Without a resolver the request runs at once.
	/// </summary>
	internal void ApplyRouteSelection(long startLinkId, PolylinePosition target)
	{
		RouteClickContext context = new RouteClickContext();
		context.Owner = this;
		context.Converter = GetNetwork();
		if (context.Converter == null || target.IsNull())
		{
			return;
		}
		if (GetNetwork2().SavesAsInp)
		{
			RaiseMessage(RuntimeGuard.Lookup(1924270704));
			return;
		}
		BeginBusEdit();
		context.Request = context.Converter.CreateRouteRequest(startLinkId, target.GetPolyline().ID, target.Distance);
		if (context.Converter.FindLinkPath(startLinkId, target.GetPolyline().ID, target.Distance, out var message) == null)
		{
			RaiseMessage(message);
			return;
		}
		if (GetBusLineResolver() != null)
		{
			travelRoute = context.Request;
			RefreshView();
			Dispatcher.BeginInvoke(new Action(context.RunTravelTimeQuery), Array.Empty<object>());
		}
		else
		{
			ShowRoutingResult(context.Converter.ExecuteRequest(context.Request));
		}
	}

	private void ShowRoutingResult(ValidationResult result)
	{
		// Success needs both a valid result and a VehicleRoute payload; only then is the new line
		// selected.
		if (result.IsValid() && result.GetPayload() is VehicleRoute route)
		{
			SelectBusLine(route.ID);
			RaiseMessage(result.GetMessage() + RuntimeGuard.Lookup(1924430770));
		}
		else
		{
			RaiseMessage(result.GetMessage());
		}
	}

	/// <summary>
	/// Does nothing unless a two-click selection is in progress.
	/// </summary>
	private void ClearRoutingSelection()
	{
		if (HasSelectedBusLane())
		{
			ruleStart = default(PolylinePosition);
			ruleEnd = default(PolylinePosition);
			routeHint = null;
			RefreshView();
		}
	}

	/// <summary>
	/// Returns false only outside bus mode or without an editor, which leaves the event to other
	/// handlers; otherwise it returns true even when nothing was hit. During a two-click selection,
	/// mouse-down does nothing here.
	/// </summary>
	private bool BeginRouteDrag(MouseButtonEventArgs e)
	{
		if (!IsBusMode() || GetNetwork() == null)
		{
			return false;
		}
		Focus();
		if (HasSelectedBusLane())
		{
			return true;
		}
		// The press is kept in mapElement coordinates for the move threshold, while hit tests use
		// hitTester coordinates.
		routeDragPoint = e.GetPosition(map);
		isRouteDragging = false;
		long lineId = FindLinkNearPoint(e.GetPosition(hitTester), out var isStart);
		if (lineId == 0L)
		{
			return true;
		}
		SelectBusLine(lineId);
		e.Handled = true;
		if (e.ClickCount >= 2)
		{
			// Clearing the press point keeps the release of a double-click from counting as a
			// click that deselects.
			routeDragPoint = null;
			OpenRouteDetails(lineId);
			return true;
		}
		isRouteHover = true;
		isRouteLocked = isStart;
		routeHoverPosition = default(PolylinePosition);
		_ = map.CaptureMouse();
		UpdateSelectionHint();
		return true;
	}

	/// <summary>
	/// Works in three states. During a two-click selection, the end follows the nearest link
	/// position. During an end drag, once the mouse has moved, the drop target, cursor and hint
	/// follow the mouse. When idle with no button down, it gives hover feedback: a hand over a line
	/// end, a cross over any link, and an arrow elsewhere.
	/// </summary>
	private bool UpdateRouteDrag(MouseEventArgs e)
	{
		if (!IsBusMode() || GetNetwork() == null)
		{
			return false;
		}
		Point point = e.GetPosition(hitTester);
		lastMousePosition = point;
		if (HasSelectedBusLane())
		{
			PolylinePosition position = FindNearestLinkPosition(point, false);
			if (!position.IsNull())
			{
				ruleEnd = position;
				RefreshView();
				RefreshTooltip();
			}
			return true;
		}
		// Movement counts once it reaches 5 units; a press at (10,10) moved to (13,14) gives
		// length 5 and counts.
		if (routeDragPoint.HasValue && (e.GetPosition(map) - routeDragPoint.Value).Length >= 5.0)
		{
			isRouteDragging = true;
		}
		if (isRouteHover)
		{
			if (isRouteDragging)
			{
				routeHoverPosition = FindNearestLinkPosition(point, false);
				map.Cursor = (routeHoverPosition.IsNull() ? GetDefaultCursor() : Cursors.SizeAll);
				routeHint = ((!routeHoverPosition.IsNull()) ? (isRouteLocked ? (RuntimeGuard.Lookup(1924190120) + GetLinkLabel(routeHoverPosition.GetPolyline(), 0L) + RuntimeGuard.Lookup(1924545334)) : (RuntimeGuard.Lookup(1924189774) + GetLinkLabel(routeHoverPosition.GetPolyline(), 0L) + RuntimeGuard.Lookup(1924545334))) : RuntimeGuard.Lookup(1924190182));
				RefreshView();
			}
			return true;
		}
		// With a button held but no drag, the cursor and hint are left as they are.
		if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
		{
			return true;
		}
		long lineId = FindLinkNearPoint(point, out var isStart);
		map.Cursor = ((lineId != 0L) ? Cursors.Hand : ((!FindNearestLinkPosition(point, false).IsNull()) ? Cursors.Cross : Cursors.Arrow));
		routeHint = ((lineId != 0L) ? string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924190156), isStart ? RuntimeGuard.Lookup(1924297681) : RuntimeGuard.Lookup(1924475463), lineId) : null);
		RefreshTooltip();
		return true;
	}

	/// <summary>
	/// A click is a recorded press with no movement. An end is moved only by a real drag onto a
	/// link, and a click on an end keeps the line selected. A plain click that starts no drag
	/// clears the selection.
	/// </summary>
	private bool EndRouteDrag(MouseButtonEventArgs e)
	{
		if (!IsBusMode() || GetNetwork() == null)
		{
			return false;
		}
		if (HasSelectedBusLane())
		{
			return true;
		}
		bool isClick = routeDragPoint.HasValue && !isRouteDragging;
		routeDragPoint = null;
		if (isRouteHover)
		{
			// The drag state is copied first because CancelRouteDrag clears it.
			PolylinePosition target = routeHoverPosition;
			bool isStart = isRouteLocked;
			CancelRouteDrag();
			e.Handled = true;
			if (!isClick && !target.IsNull())
			{
				ValidationResult result = GetNetwork().MoveBusLineEnd(ruleId, isStart, target.GetPolyline().ID, target.Distance);
				RaiseMessage(result.IsValid() ? (result.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result.GetMessage());
			}
			return true;
		}
		if (isClick)
		{
			SelectBusLine(0L);
		}
		return true;
	}

	/// <summary>
	/// Does nothing unless an end drag is active; it releases capture and restores the cursor, hint
	/// and selection hint.
	/// </summary>
	private void CancelRouteDrag()
	{
		if (isRouteHover)
		{
			isRouteHover = false;
			routeHoverPosition = default(PolylinePosition);
			if (map.IsMouseCaptured)
			{
				map.ReleaseMouseCapture();
			}
			map.Cursor = Cursors.Arrow;
			routeHint = null;
			RefreshView();
			UpdateSelectionHint();
		}
	}

	/// <summary>
	/// Ignored when the search box has focus or any modifier key is held, which returns false for
	/// other handlers. Each Escape undoes one level: the two-click selection, then the drag, then
	/// the line selection, and finally bus editing itself through EndBusEdit.
	/// </summary>
	private bool HandleRouteKeyDown(KeyEventArgs e)
	{
		if (!IsBusMode() || GetNetwork() == null || searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != 0)
		{
			return false;
		}
		switch (e.Key)
		{
		case Key.Escape:
			if (HasSelectedBusLane())
			{
				ClearRoutingSelection();
			}
			else if (isRouteHover)
			{
				CancelRouteDrag();
			}
			else if (ruleId != 0L)
			{
				SelectBusLine(0L);
			}
			else
			{
				EndBusEdit();
			}
			break;
		case Key.Delete:
			if (ruleId == 0L)
			{
				return false;
			}
			DeleteSelectedRoad();
			break;
		default:
			return false;
		}
		e.Handled = true;
		return true;
	}

	/// <summary>
	/// Deletes only the selected line, and clears the selection only when the delete succeeded.
	/// </summary>
	internal void DeleteSelectedRoad()
	{
		if (ruleId == 0L || GetNetwork() == null)
		{
			return;
		}
		ValidationResult result = GetNetwork().DeleteBusLines(new long[] { ruleId });
		if (result.IsValid())
		{
			SelectBusLine(0L);
		}
		RaiseMessage(result.IsValid() ? (result.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result.GetMessage());
	}

	/// <summary>
	/// Returns silently when the editor, resolver or network is missing or the id is not a known
	/// bus line. TryGetValue fills runner.BusLine directly. CheckConnection is queued on the
	/// dispatcher to run after the current event.
	/// </summary>
	internal void OpenRouteDetails(long lineId)
	{
		ConnectionCheckRunner runner = new ConnectionCheckRunner();
		runner.Owner = this;
		runner.Id = lineId;
		runner.Editor = GetNetwork();
		if (runner.Editor == null || GetBusLineResolver() == null || GetNetwork2() == null || !GetNetwork2().BusLineDictionary.TryGetValue(runner.Id, out runner.Route))
		{
			return;
		}
		runner.Request = runner.Editor.CreateRequestFromLine(runner.Route);
		Dispatcher.BeginInvoke(new Action(runner.CheckConnection), Array.Empty<object>());
	}

	/// <summary>
	/// editState is cleared first, so any early return leaves nothing drawn. The source is chosen
	/// in order: the two-click selection, then the pending request, then the selected line. For the
	/// selected line, a live end drag overrides the dragged end. The start is always distance 0 of
	/// its link.
	/// </summary>
	private void RefreshRouteHighlight()
	{
		editState.originElement = default(PolylinePosition);
		editState.destinationElement = default(PolylinePosition);
		editState.destinationIds = null;
		editState.linkOffsets = null;
		NetworkEditor editor = GetNetwork();
		if (editor == null || GetNetwork2() == null)
		{
			return;
		}
		string color = null;
		long startLinkId;
		long endLinkId;
		double endDistance;
		if (HasSelectedBusLane())
		{
			startLinkId = ruleStart.GetPolyline().ID;
			// Before an end exists the preview runs from the start link to itself, at distance 0.
			endLinkId = ((!ruleEnd.IsNull()) ? ruleEnd.GetPolyline().ID : startLinkId);
			endDistance = (ruleEnd.IsNull() ? 0.0 : ruleEnd.Distance);
		}
		else if (travelRoute != null)
		{
			startLinkId = travelRoute.startLinkId;
			endLinkId = travelRoute.endLinkId;
			endDistance = travelRoute.endDistance;
			this.ReadTravelRouteColor(travelRoute, ref color);
		}
		else if (GetSelectedBusLine() != null)
		{
			VehicleRoute route = GetSelectedBusLine();
			startLinkId = route.StartLinkID;
			endLinkId = route.EndLinkID;
			endDistance = route.EndDistance;
			color = route.Description;
			if (isRouteHover && !routeHoverPosition.IsNull())
			{
				// Dragging the start replaces only the link, since starts sit at distance 0;
				// dragging the end replaces both link and distance.
				if (isRouteLocked)
				{
					startLinkId = routeHoverPosition.GetPolyline().ID;
				}
				else
				{
					endLinkId = routeHoverPosition.GetPolyline().ID;
					endDistance = routeHoverPosition.Distance;
				}
			}
		}
		else
		{
			return;
		}
		LinkModel road = GetNetwork2().GetRoad(startLinkId);
		LinkModel road2 = GetNetwork2().GetRoad(endLinkId);
		if (road == null || road2 == null)
		{
			return;
		}
		editState.originElement = new PolylinePosition(road, 0.0, 0.0);
		editState.destinationElement = new PolylinePosition(road2, endDistance, 0.0);
		editState.outlineBrush = ParseColorBrush(color);
		List<long> list = editor.FindLinkPath(startLinkId, endLinkId, endDistance, out _);
		editState.destinationIds = list;
		editState.isEnabled = list != null;
		if (list != null)
		{
			// Keeps only positions whose link exists and whose distance lies within 0 and the link
			// length.
			editState.linkOffsets = (from a in editor.GetLanePositions(list, endDistance)
				select CreateRoadPositionTuple(a) into A
				where A.Item1 != null && A.Item2 >= 0.0 && A.Item2 <= A.Item1.Length
				select A).ToList();
		}
		// Only the two-click selection writes the hint; it reports either no path or the number of
		// kept segments.
		if (HasSelectedBusLane())
		{
			routeHint = ((list == null) ? RuntimeGuard.Lookup(1924190383) : string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924190051), FormatRouteCount(editState.linkOffsets?.Count ?? 0)));
		}
	}

	/// <summary>
	/// One gets its own fixed text; any other count, 0 included, is the number plus a suffix, so 3
	/// gives "3" and the suffix.
	/// </summary>
	private static string FormatRouteCount(int count)
	{
		if (count != 1)
		{
			return count.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924190417);
		}
		return RuntimeGuard.Lookup(1924190404);
	}

	/// <summary>
	/// Reads the text as hex after trimming, and uses a fixed fallback value when the text is null,
	/// blank or unparsable. Only the low 24 bits are used and alpha is always 255, so "FF8000"
	/// gives red 0xFF, green 0x80 and blue 0x00. Freezing makes the brush read-only, so it can be
	/// shared and used across threads.
	/// </summary>
	internal static Brush ParseColorBrush(string color)
	{
		uint result = 0u;
		bool flag = string.IsNullOrWhiteSpace(color) || !uint.TryParse(color.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
		if (flag)
		{
			result = 4290772992u;
		}
		SolidColorBrush solidColorBrush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, (byte)(result >> 16), (byte)(result >> 8), (byte)result));
		solidColorBrush.Freeze();
		return solidColorBrush;
	}

	/// <summary>
	/// Works only in bus mode. The title depends on whether a two-click selection is active,
	/// whether no line is selected, or shows the line id with the name when there is one. The
	/// subtitle shows statusHint when set, and otherwise a default text that depends on the
	/// selection.
	/// </summary>
	private bool UpdateInfoPanel3()
	{
		if (!IsBusMode())
		{
			return false;
		}
		statusBorder.Visibility = Visibility.Visible;
		VehicleRoute route = GetSelectedBusLine();
		tooltipTitle.Text = (HasSelectedBusLane() ? RuntimeGuard.Lookup(1924190411) : ((route == null) ? RuntimeGuard.Lookup(1924528510) : (RuntimeGuard.Lookup(1924427951) + route.ID.ToString(CultureInfo.CurrentCulture) + (string.IsNullOrWhiteSpace(route.Name) ? string.Empty : (RuntimeGuard.Lookup(1924562068) + route.Name)))));
		NodeSubtitleText.Text = routeHint ?? ((route == null) ? RuntimeGuard.Lookup(1924190654) : RuntimeGuard.Lookup(1924190251));
		return true;
	}

	internal bool IsRoutingEditing()
	{
		// Routing editing is active exactly when activeModeHandler is a DefaultMode.
		return activeModeHandler is DefaultMode;
	}

	internal long GetRouteStartId()
	{
		// Returns the first value given to SetRouteRange.
		return decisionId;
	}

	internal long GetRouteEndId()
	{
		return routeId;
	}

	/// <summary>
	/// Lock-free subscribe. It builds the combined delegate from a snapshot and stores it only if
	/// the field still holds that snapshot, retrying when another thread changed it in between, so
	/// no concurrent subscription is lost.
	/// </summary>
	internal void AddSelectionChangedHandler(EventHandler<NotificationArgs> handler)
	{
		EventHandler<NotificationArgs> eventHandler = RouteChanged;
		EventHandler<NotificationArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<NotificationArgs> value = (EventHandler<NotificationArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref RouteChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	internal void RemoveSelectionChangedHandler(EventHandler<NotificationArgs> handler)
	{
		EventHandler<NotificationArgs> eventHandler = RouteChanged;
		EventHandler<NotificationArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<NotificationArgs> value = (EventHandler<NotificationArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref RouteChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Has the same name as the overload above but takes a string handler, and updates
	/// messageRaised, not routingChanged.
	/// </summary>
	internal void AddSelectionChangedHandler(EventHandler<string> handler)
	{
		EventHandler<string> eventHandler = MessageRaised;
		EventHandler<string> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<string> value = (EventHandler<string>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref MessageRaised, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	internal void RemoveSelectionChangedHandler(EventHandler<string> handler)
	{
		EventHandler<string> eventHandler = MessageRaised;
		EventHandler<string> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<string> value = (EventHandler<string>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref MessageRaised, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Uses the same compare-and-swap loop on editingChanged, which SetEditorMode and
	/// ExitRoutingMode raise.
	/// </summary>
	internal void AddEditingChanged(EventHandler handler)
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

	internal void RemoveEditingChanged(EventHandler handler)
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
	/// Uses the same loop on routeChanged, which SetRouteRange raises.
	/// </summary>
	internal void AddRouteChanged(EventHandler handler)
	{
		EventHandler eventHandler = routeChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref routeChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	internal void RemoveRouteChanged(EventHandler handler)
	{
		EventHandler eventHandler = routeChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref routeChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Uses the same loop on refreshRequested.
	/// </summary>
	internal void AddSelectionChanged2(EventHandler handler)
	{
		EventHandler eventHandler = refreshRequested;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref refreshRequested, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	internal void RemoveSelectionChanged2(EventHandler handler)
	{
		EventHandler eventHandler = refreshRequested;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref refreshRequested, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Drops the cached editor when it belongs to another network or differs from the provider's
	/// editor. It then creates one lazily, preferring the provider's editor. The change and history
	/// handlers are attached once per editor and removed again in DetachNetwork, so they are never
	/// attached twice. Returns null while there is no network.
	/// </summary>
	internal NetworkEditor GetNetwork()
	{
		VHelper.VISSIMNetwork network = GetNetwork2();
		if (planner != null && (planner.GetNetwork() != network || (GetNetworkProvider() != null && planner != GetNetworkProvider().GetNetworkWrapper())))
		{
			DetachNetwork();
		}
		if (planner == null && network != null)
		{
			planner = GetNetworkProvider()?.GetNetworkWrapper() ?? new NetworkEditor(network);
			planner.AddChangedHandler(HandleRoutingChanged);
			planner.GetEventLog().AddChangedHandler(OnDecisionRefreshed);
		}
		return planner;
	}

	internal NetworkEditor GetNetworkInstance()
	{
		return GetNetwork();
	}

	internal bool CanUndo()
	{
		// Never creates an editor; an editor built for another network reports false.
		if (planner != null && planner.GetNetwork() == GetNetwork2())
		{
			return planner.GetEventLog().HasUndo();
		}
		return false;
	}

	internal bool CanRedo()
	{
		if (planner != null && planner.GetNetwork() == GetNetwork2())
		{
			return planner.GetEventLog().HasRedo();
		}
		return false;
	}

	internal bool HasUndoState()
	{
		return CanUndo();
	}

	internal bool HasRedoState()
	{
		return CanRedo();
	}

	internal void Undo()
	{
		ShowRouteStart();
	}

	internal void Redo()
	{
		ShowRouteEnd();
	}

	private void RedrawOverlay2()
	{
		// Registers RenderRouteLayer as the overlay renderer on hitTester.
		hitTester.SetOverlayFactory(RenderRouteLayer);
	}

	/// <summary>
	/// Unhooks both handlers before dropping the editor so the old editor no longer calls back. The
	/// binders and edit state are reset even when there was no editor.
	/// </summary>
	private void DetachNetwork()
	{
		if (planner != null)
		{
			planner.RemoveChangedHandler(HandleRoutingChanged);
			planner.GetEventLog().RemoveChangedHandler(OnDecisionRefreshed);
			planner = null;
		}
		foreach (ComponentBinder item in options)
		{
			item.Reset();
		}
		ResetEditState2();
	}

	/// <summary>
	/// Accepts only Routings and needs an editor; otherwise it shows a message and stops. Before
	/// switching it stops the simulation and measuring, cancels pending UI work and drops any
	/// item drag. The events fire only on an actual switch, while the edit state reset and redraw
	/// happen on every call.
	/// </summary>
	internal void SetEditorMode(AlignmentMode mode)
	{
		if (mode != AlignmentMode.Routings)
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190508));
			return;
		}
		if (GetNetwork() == null)
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190586));
			return;
		}
		StopSimulation();
		StopMeasuring();
		GetUiScheduler().CancelDrawing();
		ReleaseDragCapture();
		if (!IsRoutingEditing())
		{
			DeactivateCurrent();
			activeModeHandler = routingMode;
			this.EnableRoutingOverlay();
			map.Cursor = Cursors.Cross;
			editingChanged?.Invoke(this, EventArgs.Empty);
			SelectionChanged?.Invoke(this, routingMode);
		}
		ResetEditState2();
		RefreshView();
		Focus();
	}

	/// <summary>
	/// Does nothing unless routing editing is active; listeners are told only after the state is
	/// reset and redrawn.
	/// </summary>
	internal void ExitRoutingMode()
	{
		if (!IsRoutingEditing())
		{
			return;
		}
		ReleaseDragCapture();
		activeModeHandler = null;
		this.DisableRoutingOverlay();
		map.Cursor = null;
		routeMouseDownPoint = null;
		ResetEditState2();
		RefreshView();
		editingChanged?.Invoke(this, EventArgs.Empty);
	}

	private void EnableRoutingOverlay()
	{
		hitTester.SetSuppressFocus(true);
	}

	private void DisableRoutingOverlay()
	{
		hitTester.SetSuppressFocus(false);
	}

	/// <summary>
	/// Passing (0, 0) clears the selection; every edit that changes the selection ends up here, so
	/// routeChanged fires after it.
	/// </summary>
	internal void SetRouteRange(long decision, long route)
	{
		decisionId = decision;
		routeId = route;
		ResetEditState2();
		RefreshView();
		routeChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// The press is recorded before the mode check, so EndSelectionDrag can tell a click from a
	/// drag outside routing mode too. Hits are tried in order: a routing target, then a direct
	/// route, which is dragged as a JunctionMarker, then empty map, which only takes focus.
	/// </summary>
	private bool BeginSelectionDrag(MouseButtonEventArgs e)
	{
		if (GetNetwork() == null)
		{
			return false;
		}
		routeMouseDownPoint = e.GetPosition(map);
		isRouteMouseDown = false;
		Point p = e.GetPosition(hitTester);
		if (!IsRoutingEditing())
		{
			return false;
		}
		object target = FindStaticRoutingTarget(p);
		if (target != null)
		{
			Focus();
			ShowStatusMessage(target);
			StartItemDrag(target, e);
			return true;
		}
		if (HasDirectRouteAt(p))
		{
			Focus();
			StartItemDrag(new JunctionMarker(), e);
			return true;
		}
		if (IsRoutingEditing())
		{
			Focus();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears pendingCandidates and classifies the grab point, then captures the mouse so moves and
	/// the release arrive here even outside the element.
	/// </summary>
	private void StartItemDrag(object target, MouseButtonEventArgs e)
	{
		hoveredTarget = target;
		pendingCandidates = null;
		searchContext = ClassifyAtPoint(target, e.GetPosition(hitTester));
		_ = map.CaptureMouse();
		e.Handled = true;
		UpdateSelectionHint();
	}

	/// <summary>
	/// Uses the same 5-unit threshold as the bus drag. With a held target, the cursor updates only
	/// after movement. A moved press on empty map resets the edit state. With no button down, a
	/// hover preview is shown.
	/// </summary>
	private void UpdateSelectionDrag(MouseEventArgs e)
	{
		if (GetNetwork() != null)
		{
			lastMousePosition = e.GetPosition(hitTester);
			if (routeMouseDownPoint.HasValue && (e.GetPosition(map) - routeMouseDownPoint.Value).Length >= 5.0)
			{
				isRouteMouseDown = true;
			}
			Point point = e.GetPosition(hitTester);
			if (hoveredTarget != null)
			{
				if (isRouteMouseDown)
				{
					UpdateHoverCursor(point);
				}
			}
			else if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
			{
				if (isRouteMouseDown)
				{
					ResetEditState2();
				}
			}
			else
			{
				UpdateHoverPreview(point);
			}
		}
	}

	/// <summary>
	/// The target, candidates and context are copied first because ReleaseDragCapture clears them.
	/// A moved drag applies the candidate, and a click on a JunctionMarker is handled as a route
	/// click. In routing mode, a click off every link clears the selection, and a click on a link
	/// inserts a node. Outside routing, a click away from any target clears the selection but
	/// returns false, so other handlers still run.
	/// </summary>
	private bool EndSelectionDrag(MouseButtonEventArgs e)
	{
		if (GetNetwork() == null)
		{
			return false;
		}
		bool isClick = routeMouseDownPoint.HasValue && !isRouteMouseDown;
		routeMouseDownPoint = null;
		Point point = e.GetPosition(hitTester);
		if (hoveredTarget != null)
		{
			object target = hoveredTarget;
			List<SegmentPoint> candidates = pendingCandidates;
			LaneLayer context = searchContext;
			ReleaseDragCapture();
			if (!isClick)
			{
				ApplyRouteCandidate(target, point, candidates, context);
			}
			else if (target is JunctionMarker)
			{
				HandleRouteClick(point);
			}
			e.Handled = true;
			return true;
		}
		if (!isClick)
		{
			return false;
		}
		if (IsRoutingEditing())
		{
			if (FindNearestLinkPosition(point, false).IsNull())
			{
				SetRouteRange(0L, 0L);
			}
			else
			{
				InsertRouteNode(point);
			}
			return true;
		}
		if (decisionId != 0L && FindStaticRoutingTarget(point) == null)
		{
			SetRouteRange(0L, 0L);
		}
		return false;
	}

	/// <summary>
	/// Does nothing unless an item is held.
	/// </summary>
	private void ReleaseDragCapture()
	{
		if (hoveredTarget != null)
		{
			hoveredTarget = null;
			pendingCandidates = null;
			searchContext = null;
			if (map.IsMouseCaptured)
			{
				map.ReleaseMouseCapture();
			}
			ResetEditState2();
			RefreshView();
		}
	}

	private void UpdateSelectionHint()
	{
		// Hovering stops hit-testing (and its tooltip) while the active mode allows selection,
		// something is hovered, a vertex is selected or a link is being drawn.
		hitTester.SetLocked((activeModeHandler?.AllowsSelection() ?? false) || hoveredTarget != null || IsVertexSelected() || IsDrawingLink());
	}

	/// <summary>
	/// Escape undoes one level per press: the held item, then the selection, then routing mode.
	/// Outside routing it returns false so another handler can use the key. Delete needs a selected
	/// decision, and Back needs a selected route.
	/// </summary>
	private bool HandleEditKeyDown(KeyEventArgs e)
	{
		if (GetNetwork() == null || searchBox.IsKeyboardFocusWithin || Keyboard.Modifiers != 0)
		{
			return false;
		}
		switch (e.Key)
		{
		case Key.Escape:
			if (hoveredTarget != null)
			{
				ReleaseDragCapture();
			}
			else if (decisionId != 0L)
			{
				SetRouteRange(0L, 0L);
			}
			else
			{
				if (!IsRoutingEditing())
				{
					return false;
				}
				ExitRoutingMode();
			}
			break;
		case Key.Delete:
			if (decisionId == 0L || !IsRoutingEditing())
			{
				return false;
			}
			DeleteRouteNode();
			break;
		case Key.Back:
			if (routeId == 0L || !IsRoutingEditing())
			{
				return false;
			}
			RemoveRouteSegment();
			break;
		default:
			return false;
		}
		e.Handled = true;
		return true;
	}

	/// <summary>
	/// Needs a resolved decision and a clicked link. It adds a route at that link position and
	/// shows the result message either way.
	/// </summary>
	private void InsertRouteNode(Point point)
	{
		NetworkEditor editor = GetNetwork();
		TryResolveRoute(out var decision, out var _);
		if (decision == null)
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190530));
			return;
		}
		PolylinePosition position = FindNearestLinkPosition(point, false);
		if (position.IsNull())
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190852));
			return;
		}
		long id = decision.ID;
		ValidationResult result = editor.AddRoute(id, position.GetPolyline().ID, position.Distance, null);
		if (result.IsValid())
		{
			// On success the payload is read as RouteChoice, and that new route becomes the
			// selection.
			SetRouteRange(id, ((RouteChoice)result.GetPayload()).ID);
		}
		RaiseMessage(result.GetMessage());
	}

	/// <summary>
	/// Drops the last cached point of the route. When that point can be placed on the route, the
	/// route is rebuilt without it through UpdateRoute. The cache is shortened even when placing or
	/// updating fails, and a generic message is shown then; cache [a, b, c] becomes [a, b].
	/// </summary>
	private void RemoveRouteSegment()
	{
		if (!TryResolveRoute(out var decision, out var route) || route == null)
		{
			return;
		}
		List<SegmentPoint> list = GetCachedRouteLinks(decision.ID, route.ID);
		if (list.Count == 0)
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190917));
			return;
		}
		SegmentPoint last = list[list.Count - 1];
		List<SegmentPoint> remaining = list.Take(list.Count - 1).ToList();
		ValidationResult result = null;
		this.RebuildRouteWithout(decision, route, last, ref result);
		routeCache[Tuple.Create(decision.ID, route.ID)] = remaining;
		RaiseMessage((result != null && result.IsValid()) ? result.GetMessage() : RuntimeGuard.Lookup(1924190749));
		RefreshView();
	}

	/// <summary>
	/// With a route selected, it deletes that route and keeps its decision selected. Otherwise it
	/// deletes the whole decision and clears the selection.
	/// </summary>
	internal void DeleteRouteNode()
	{
		if (!TryResolveRoute(out var decision, out var route))
		{
			RaiseMessage(RuntimeGuard.Lookup(1924190800));
			return;
		}
		ValidationResult result = ((route != null) ? GetNetwork().DeleteRoute(decision.ID, route.ID) : GetNetwork().DeleteDecision(decision.ID));
		if (result.IsValid())
		{
			SetRouteRange((route != null) ? decision.ID : 0, 0L);
		}
		RaiseMessage(result.IsValid() ? (result.GetMessage() + RuntimeGuard.Lookup(1924430770)) : result.GetMessage());
	}

	/// <summary>
	/// Reads the Tag of the hovered visual and acts only on a VehicleInput2 or a route end marker
	/// whose RoutingType is 0. The overlay visual is cleared before the target is applied.
	/// </summary>
	private bool HandleDeleteKey(KeyEventArgs e)
	{
		if (e.Key != Key.Delete || Keyboard.Modifiers != 0 || searchBox.IsKeyboardFocusWithin || GetNetwork() == null || !IsRoutingEditing())
		{
			return false;
		}
		object value = hitTester.GetRootVisual()?.ReadLocalValue(FrameworkElement.TagProperty);
		if (!(value is VehicleInput2 decision) || decision.RoutingType != 0)
		{
			VHelper.VISSIMRouteEndMarker routeEndMarker = value as VHelper.VISSIMRouteEndMarker;
			if (routeEndMarker == null || routeEndMarker.RoutingType != 0)
			{
				return false;
			}
		}
		SetOverlayVisual(null);
		ApplyRoutingTarget(value);
		e.Handled = true;
		return true;
	}
}
