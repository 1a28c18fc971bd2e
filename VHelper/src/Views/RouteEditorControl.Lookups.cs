/*
 * Lost members of the route editor written from their callers: the overlay refresh, the link and
 * route hit tests under a point of hitTester, the selected routing decision and route, the cached
 * via points of a route, deleting the decision or route a map item stands for, whether a link lies
 * under a point, showing a routing decision (the main window's map menu), clearing the highlights, the playback event, and the starts of the async handlers whose bodies
 * stand in their state machines (delayed tile cache cleanup, search key and search button).
 *
 * The object layers (one per kind of lane object, wired in BuildLayer): the items a layer draws and
 * hit-tests (number, link, lane, position and length, 0 for objects at a point), removing an item,
 * placing a new one on a lane, the properties lookup of an existing one, and the layer brushes
 * (the map's object colours).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;

namespace Views
{
	public sealed partial class RouteEditorControl
	{
		/// <summary>
		/// Rebuilds the editing overlay from editState at the current scale (RenderRouteLayer is
		/// the overlay factory of hitTester).
		/// </summary>
		internal void RefreshView()
		{
			hitTester.RefreshOverlay();
		}

		/// <summary>
		/// The overlay factory: every editing mode writes its part of editState, then the route
		/// renderer draws the whole state.
		/// </summary>
		private DrawingVisual RenderRouteLayer(double zoom)
		{
			ApplySelectionState();
			RefreshOverlay();
			UpdateViewState();
			RefreshRouteHighlight();
			UpdateRouteSelection();
			UpdateConflictHighlight();
			return RouteRenderer.RenderRouteVisual(GetNetwork2(), editState, zoom);
		}

		/// <summary>
		/// The link position nearest to a point of hitTester among the links drawn within 8 pixels
		/// of it; with linksOnly, connectors are left out. Default when none is near or the point
		/// cannot be mapped to content coordinates.
		/// </summary>
		private PolylinePosition FindNearestLinkPosition(Point point, bool linksOnly)
		{
			if (GetNetwork2() == null || !hitTester.TryMapToContent(point, out Point local))
			{
				return default(PolylinePosition);
			}
			PolylinePosition best = default(PolylinePosition);
			foreach (object item in hitTester.HitTestCircle(point, 8.0))
			{
				LinkModel link = item as LinkModel;
				if (link == null || (linksOnly && link is SegmentProfile))
				{
					continue;
				}
				PolylinePosition candidate = PolylinePosition.Project(link, local);
				if (!candidate.IsNull() && (best.IsNull() || candidate.GetOffset() < best.GetOffset()))
				{
					best = candidate;
				}
			}
			return best;
		}

		/// <summary>
		/// A static routing decision or static route end drawn under the point, while routing is
		/// shown; null otherwise.
		/// </summary>
		private object FindStaticRoutingTarget(Point point)
		{
			if (!VHelper.Properties.Settings.Default.ShowRouting || GetNetwork2() == null)
			{
				return null;
			}
			foreach (object item in hitTester.HitTestCircle(point, 8.0))
			{
				if (item is VHelper.VISSIMRouteEndMarker marker && marker.RoutingType == 0)
				{
					return marker;
				}
				if (item is VehicleInput2 decision && decision.RoutingType == 0 && GetNetwork2().StaticRoutingDecisions.ContainsKey(decision.ID))
				{
					return decision;
				}
			}
			return null;
		}

		private bool HasDirectRouteAt(Point point)
		{
			return !FindRouteCandidatePosition(point).IsNull();
		}

		/// <summary>
		/// A position on the selected route's own path (its decision's start link, its via links and
		/// its end link) under the point, nearest first; positions before the decision's start or
		/// past the route's end are left out. Default when no route is selected.
		/// </summary>
		private PolylinePosition FindRouteCandidatePosition(Point point)
		{
			if (!TryResolveRoute(out VehicleInput2 decision, out RouteChoice route) || route == null || !hitTester.TryMapToContent(point, out Point local))
			{
				return default(PolylinePosition);
			}
			List<long> linkIds = new List<long> { decision.StartLinkID };
			linkIds.AddRange(route.ComponentLinkConnector);
			linkIds.Add(route.EndLinkID);
			PolylinePosition best = default(PolylinePosition);
			foreach (object item in hitTester.HitTestCircle(point, 8.0))
			{
				if (!(item is LinkModel link) || !linkIds.Contains(link.ID))
				{
					continue;
				}
				PolylinePosition candidate = PolylinePosition.Project(link, local);
				if (candidate.IsNull()
					|| (link.ID == decision.StartLinkID && linkIds.LastIndexOf(link.ID) == 0 && candidate.Distance < decision.StartDistance)
					|| (link.ID == route.EndLinkID && linkIds.IndexOf(link.ID) == linkIds.Count - 1 && candidate.Distance > route.EndDistance))
				{
					continue;
				}
				if (best.IsNull() || candidate.GetOffset() < best.GetOffset())
				{
					best = candidate;
				}
			}
			return best;
		}

		/// <summary>
		/// The selected static routing decision and, when a route id is selected, its route. False
		/// when no decision is selected or either id no longer exists.
		/// </summary>
		private bool TryResolveRoute(out VehicleInput2 decision, out RouteChoice route)
		{
			decision = null;
			route = null;
			if (decisionId == 0L || GetNetwork2() == null || !GetNetwork2().StaticRoutingDecisions.TryGetValue(decisionId, out decision))
			{
				decision = null;
				return false;
			}
			return routeId == 0L || decision.Routes.TryGetValue(routeId, out route);
		}

		/// <summary>
		/// A copy of the cached via points of a route (empty when none are cached), so callers may
		/// change it before writing it back.
		/// </summary>
		private List<SegmentPoint> GetCachedRouteLinks(long decision, long route)
		{
			return routeCache.TryGetValue(Tuple.Create(decision, route), out List<SegmentPoint> list) ? new List<SegmentPoint>(list) : new List<SegmentPoint>();
		}

		/// <summary>
		/// Clears what the routing mode shows as in progress (the hovered target, the pending via
		/// candidates and the status line) and redraws.
		/// </summary>
		private void ResetEditState2()
		{
			hoveredTarget = null;
			pendingCandidates = null;
			routeStatus = null;
			RefreshView();
		}

		/// <summary>
		/// The editor's undo history changed: the overlay is redrawn from the changed network.
		/// </summary>
		private void OnDecisionRefreshed(object sender, EventArgs e)
		{
			RefreshView();
		}

		/// <summary>
		/// An edit of the editor's network: the overlay is redrawn from the changed network.
		/// </summary>
		private void HandleRoutingChanged(object sender, NotificationArgs e)
		{
			RefreshView();
		}

		/// <summary>
		/// Undo of the control (the collided name the Undo command calls): the editor takes back
		/// its newest edit, and the result is shown.
		/// </summary>
		private void ShowRouteStart()
		{
			NetworkEditor editor = GetNetwork();
			if (editor == null || !CanUndo())
			{
				return;
			}
			RaiseMessage(editor.Undo().GetMessage());
			RefreshView();
		}

		/// <summary>
		/// Redo of the control: the editor applies its newest undone edit again.
		/// </summary>
		private void ShowRouteEnd()
		{
			NetworkEditor editor = GetNetwork();
			if (editor == null || !CanRedo())
			{
				return;
			}
			RaiseMessage(editor.Redo().GetMessage());
			RefreshView();
		}

		/// <summary>
		/// The cursor a mode shows when nothing can be grabbed: the map's own.
		/// </summary>
		private Cursor GetDefaultCursor()
		{
			return defaultCursor;
		}

		/// <summary>
		/// Raised when the simulation playback starts or stops.
		/// </summary>
		internal event EventHandler PlaybackChanged;

		/// <summary>
		/// Starts DelayedTaskStateMachine, which waits the delay and then awaits the work; the
		/// control's first load starts the tile cache cleanup this way so the map shows first.
		/// </summary>
		private static Task RunWithDelayAsync(Func<Task> work, TimeSpan delay)
		{
			DelayedTaskStateMachine stateMachine = new DelayedTaskStateMachine();
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.Action = work;
			stateMachine.Delay = delay;
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		/// <summary>
		/// Search box key handler: starts KeyDownStateMachine, which loads the search on Return
		/// (moved aside with the state machine, see RouteEditorControl.Aside.cs).
		/// </summary>
		private void OnKeyDownAsync(object sender, KeyEventArgs e)
		{
			this.StartSearchOnKey(sender, e);
		}

		/// <summary>
		/// Search button handler: starts AsyncSwitchHandler, which loads the search (moved aside
		/// with the state machine, see RouteEditorControl.Aside.cs).
		/// </summary>
		private void HandleAsyncClick(object sender, RoutedEventArgs e)
		{
			this.StartSearchOnClick(sender, e);
		}

		/// <summary>
		/// Deletes the routing decision or the route a map item stands for (the Delete key on the
		/// hovered item, the map menu's remove): the item is selected first, so DeleteRouteNode
		/// deletes the route of an end marker and the whole decision otherwise. Other items are
		/// left alone.
		/// </summary>
		/// <summary>
		/// Whether a link (connectors left out) lies under a point of hitTester: the map menu offers
		/// its link and add-route items only then, and SelectAt takes the same link.
		/// </summary>
		internal bool HasLinkAtPoint(Point point)
		{
			return !FindNearestLinkPosition(point, true).IsNull();
		}

		/// <summary>
		/// Selects what a press in routing mode grabbed, before it is dragged: a decision alone, or
		/// an end marker's route with its decision (as the sibling map view's press does).
		/// </summary>
		private void ShowStatusMessage(object target)
		{
			if (target is VehicleInput2 decision)
			{
				SetRouteRange(decision.ID, 0L);
			}
			else if (target is VISSIMRouteEndMarker marker)
			{
				SetRouteRange(marker.RouteDecisionID, marker.RouteID);
			}
		}

		/// <summary>
		/// When the pointer leaves the map and nothing is being dragged, the hover state is reset
		/// and the overlay redrawn (as the sibling map view's ResetIfIdle on the same leave).
		/// </summary>
		private void ResetWhenNoSelection()
		{
			if (hoveredTarget == null)
			{
				ResetEditState2();
				RefreshView();
			}
		}

		/// <summary>
		/// Switches to routing editing and selects the decision, with no route.
		/// </summary>
		internal void ShowRoutingDecision(long decisionId)
		{
			SetEditorMode(AlignmentMode.Routings);
			SetRouteRange(decisionId, 0L);
		}

		internal void ApplyRoutingTarget(object item)
		{
			if (item is VehicleInput2 decision)
			{
				SetRouteRange(decision.ID, 0L);
				DeleteRouteNode();
			}
			else if (item is VISSIMRouteEndMarker marker)
			{
				SetRouteRange(marker.RouteDecisionID, marker.RouteID);
				DeleteRouteNode();
			}
		}

		/// <summary>
		/// Clears every highlight on hitTester, as the sibling map view's ClearHighlights does on
		/// its overlay host: the highlighted links and outline (ClearSelection, the sibling's
		/// ClearLinks), then the picked visual with its effect, whose tick and count are reset, then
		/// the effects of the selected visuals, whose list is emptied.
		/// </summary>
		private void ClearHighlights()
		{
			hitTester.ClearSelection();
			if (hitTester.GetRootVisual() != null)
			{
				hitTester.GetRootVisual().Effect = null;
				hitTester.SetRootVisual(null);
				AppState.SetTick(0L);
				AppState.SetCount(0);
			}

			foreach (DrawingVisual selected in hitTester.GetVisuals())
			{
				selected.Effect = null;
			}
			hitTester.GetVisuals().Clear();
		}
	}

	public sealed partial class RouteEditorControl
	{
		private sealed partial class LayerFactoryContext
		{
			internal IEnumerable<RenderedItem> GetStopSignItems()
			{
				return (Network.StopSigns?.Values ?? Enumerable.Empty<VISSIMStopSign>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Distance, 0.0));
			}

			internal IEnumerable<RenderedItem> GetSignalHeadItems()
			{
				return Network.AllSignalHeads.Select(item => CreateItem(item.ID, item.LinkConnectorID, item.LaneID, item.Distance, 0.0));
			}

			internal IEnumerable<RenderedItem> GetDesiredSpeedItems()
			{
				return (Network.DesiredSpeedDecisions?.Values ?? Enumerable.Empty<LaneSpeedRecord>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Distance, 0.0));
			}

			internal IEnumerable<RenderedItem> GetReducedSpeedAreaItems()
			{
				return (Network.RSAs?.Values ?? Enumerable.Empty<LaneSegment>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, item.Length));
			}

			internal IEnumerable<RenderedItem> GetVehicleAttributeItems()
			{
				return (Network.VehicleAttributeDecisions?.Values ?? Enumerable.Empty<VISSIMVehicleAttributeDecision>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, 0.0));
			}

			internal IEnumerable<RenderedItem> GetPavementMarkingItems()
			{
				return (Network.PavementMarkings?.Values ?? Enumerable.Empty<PavementMarkingRecord>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, item.Length));
			}

			internal IEnumerable<RenderedItem> GetPtStopItems()
			{
				return (Network.BusStopDictionary?.Values ?? Enumerable.Empty<LaneRecord>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, item.Length));
			}

			internal IEnumerable<RenderedItem> GetParkingLotItems()
			{
				return (Network.ParkingLots?.Values ?? Enumerable.Empty<VISSIMParkingLot>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, item.Length));
			}

			internal IEnumerable<RenderedItem> GetDataCollectionPointItems()
			{
				return (Network.DCPsDictionary?.Values ?? Enumerable.Empty<VISSIMDataCollectionPoint>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Distance, 0.0));
			}

			/// <summary>
			/// A queue counter lies across its link, on no lane (0).
			/// </summary>
			internal IEnumerable<RenderedItem> GetQueueCounterItems()
			{
				return (Network.QueueCounters?.Values ?? Enumerable.Empty<LinkConnector>()).Select(item => CreateItem(item.ID, item.LinkConnectorID, 0, item.Distance, 0.0));
			}

			internal IEnumerable<RenderedItem> GetDetectorItems()
			{
				return (Network.Detectors?.Values ?? Enumerable.Empty<Detector>()).Select(item => CreateItem(item.ID, item.LinkID, item.LaneID, item.Position, item.Length));
			}

			private static RenderedItem CreateItem(long id, long linkId, int lane, double position, double length)
			{
				return new RenderedItem
				{
					timestamp = id,
					vehicleId = linkId,
					laneIndex = lane,
					position = position,
					speed = length
				};
			}

			internal RoutePlanResult RemoveStopSign(long id)
			{
				return Editor.DeleteStopSigns(new long[] { id });
			}

			internal RoutePlanResult RemoveSignalHead(long id)
			{
				return Editor.DeleteSignalHeads(new long[] { id });
			}

			internal RoutePlanResult RemoveDesiredSpeed(long id)
			{
				return Editor.DeleteDesiredSpeedDecisions(new long[] { id });
			}

			internal RoutePlanResult RemoveReducedSpeedArea(long id)
			{
				return Editor.DeleteReducedSpeedAreas(new long[] { id });
			}

			internal RoutePlanResult RemoveVehicleAttribute(long id)
			{
				return Editor.DeleteVehicleAttributeDecisions(new long[] { id });
			}

			internal RoutePlanResult RemovePavementMarking(long id)
			{
				return Editor.DeletePavementMarkings(new long[] { id });
			}

			internal RoutePlanResult RemovePtStop(long id)
			{
				return Editor.DeletePtStops(new long[] { id });
			}

			internal RoutePlanResult RemoveParkingLot(long id)
			{
				return Editor.DeleteParkingLots(new long[] { id });
			}

			internal RoutePlanResult RemoveDataCollectionPoint(long id)
			{
				return Editor.DeleteDataCollectionPoint(id);
			}

			internal RoutePlanResult RemoveQueueCounter(long id)
			{
				return Editor.DeleteQueueCounters(new long[] { id });
			}

			internal RoutePlanResult RemoveDetector(long id)
			{
				return Editor.DeleteDetectors(new long[] { id });
			}

			/// <summary>
			/// A queue counter has no lane, so the lane of the drop is not used.
			/// </summary>
			internal RoutePlanResult MoveQueueCounter(long id, long linkId, int lane, double position)
			{
				return Editor.MoveQueueCounter(id, linkId, position);
			}

			/// <summary>
			/// A stop sign lies at a point; with a stop sign dialog the new sign goes through it
			/// first.
			/// </summary>
			internal ItemMarker PlaceStopSign(LinkModel link, int lane, double position, double length)
			{
				NetworkEditor.TimeIntervalData record = Editor.CreateStopSign(link.ID, lane, position);
				Func<NetworkEditor.TimeIntervalData, object, NetworkEditor.TimeIntervalData> filter = (Owner.GetStopSignMapper() != null) ? (TimeIntervalMapper ?? (TimeIntervalMapper = ApplyStopSignFilter)) : null;
				return CreateMarker(position, 0.0, record, Editor.Apply, filter);
			}

			internal NetworkEditor.TimeIntervalData ApplyStopSignFilter(NetworkEditor.TimeIntervalData record, object state)
			{
				return Owner.GetStopSignMapper().Invoke(record, null);
			}

			internal ItemMarker PlacePtStop(LinkModel link, int lane, double position, double length)
			{
				NetworkEditor.LinkData record = Editor.CreatePtStop(link.ID, lane, position, length);
				Func<NetworkEditor.LinkData, object, NetworkEditor.LinkData> filter = (Owner.GetQueueCounterMapper() != null) ? (LinkMapper ?? (LinkMapper = ApplyPtStopFilter)) : null;
				return CreateMarker(record.position, record.length, record, Editor.Apply, filter);
			}

			internal NetworkEditor.LinkData ApplyPtStopFilter(NetworkEditor.LinkData record, object state)
			{
				return Owner.GetQueueCounterMapper().Invoke(record, null);
			}

			internal ItemMarker PlaceDetector(LinkModel link, int lane, double position, double length)
			{
				NetworkEditor.DetectorData record = Editor.CreateDetector(link.ID, lane, position, length);
				Func<NetworkEditor.DetectorData, object, NetworkEditor.DetectorData> filter = (Owner.GetPedestrianMapper() != null) ? (DetectorMapper ?? (DetectorMapper = ApplyDetectorFilter)) : null;
				return CreateMarker(record.position, record.length, record, Editor.Apply, filter);
			}

			internal NetworkEditor.DetectorData ApplyDetectorFilter(NetworkEditor.DetectorData record, object state)
			{
				return Owner.GetPedestrianMapper().Invoke(record, null);
			}

			/// <summary>
			/// Data collection points and queue counters have no properties dialog: they are added
			/// as placed.
			/// </summary>
			internal ItemMarker PlaceDataCollectionPoint(LinkModel link, int lane, double position, double length)
			{
				return CreateMarker(position, 0.0, Editor.CreateDataCollectionPoint(link.ID, lane, position), Editor.AddDataCollectionPoint, null);
			}

			internal ItemMarker PlaceQueueCounter(LinkModel link, int lane, double position, double length)
			{
				return CreateMarker(position, 0.0, Editor.CreateQueueCounter(link.ID, position), Editor.AddQueueCounter, null);
			}

			internal Func<Tuple<RoutePlanResult, long>> LookupStopSign(long id)
			{
				StopSignContext context = new StopSignContext();
				context.host = this;
				context.linkId = id;
				if (Owner.GetStopSignMapper() == null || Network.StopSigns == null || !Network.StopSigns.TryGetValue(context.linkId, out context.stopSign))
				{
					return null;
				}
				return CreateRoadLookup(Editor.ToRecord(context.stopSign), context.ApplyStopSignFilter, context.ComputeStopSignSnapshot, DelegateCache.YrLengthSelector ?? (DelegateCache.YrLengthSelector = DelegateCache.Instance.GetStopSignId));
			}

			internal Func<Tuple<RoutePlanResult, long>> LookupPtStop(long id)
			{
				NetworkRoadSetup context = new NetworkRoadSetup();
				context.Context = this;
				context.Id = id;
				if (Owner.GetQueueCounterMapper() == null || Network.BusStopDictionary == null || !Network.BusStopDictionary.TryGetValue(context.Id, out context.Road))
				{
					return null;
				}
				return CreateRoadLookup(Editor.ToRecord(context.Road), context.ApplyLinkFilter, context.PlanLink, DelegateCache.QxLengthSelector ?? (DelegateCache.QxLengthSelector = DelegateCache.Instance.GetPtStopId));
			}

			internal Func<Tuple<RoutePlanResult, long>> LookupDetector(long id)
			{
				StopLineContext context = new StopLineContext();
				context.host = this;
				context.linkId = id;
				if (Owner.GetPedestrianMapper() == null || Network.Detectors == null || !Network.Detectors.TryGetValue(context.linkId, out context.stopLine))
				{
					return null;
				}
				return CreateRoadLookup(Editor.ToRecord(context.stopLine), context.ApplyStopLineFilter, context.ComputeStopLineSnapshot, DelegateCache.RxLengthSelector ?? (DelegateCache.RxLengthSelector = DelegateCache.Instance.GetDetectorId));
			}
		}

		private sealed partial class DelegateCache
		{
			/// <summary>
			/// A measure point that maps to no finite view position; the measure path is not drawn
			/// while any point is such (as the map view does).
			/// </summary>
			internal bool IsNotFinite(Point p)
			{
				return double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsInfinity(p.X) || double.IsInfinity(p.Y);
			}

			internal Brush GetStopSignBrush()
			{
				return DrawingStyles.OrangeLinePen.Brush;
			}

			internal Brush GetSignalHeadBrush()
			{
				return DrawingStyles.DarkRedPen.Brush;
			}

			internal Brush GetDesiredSpeedBrush()
			{
				return DrawingStyles.YellowLinePen.Brush;
			}

			internal Brush GetReducedSpeedBrush()
			{
				return DrawingStyles.YellowNamedPen.Brush;
			}

			internal Brush GetVehicleAttributeBrush()
			{
				return DrawingStyles.MagentaPen.Brush;
			}

			internal Brush GetPavementMarkingBrush()
			{
				return DrawingStyles.WhiteNamedPen.Brush;
			}

			internal Brush GetPtStopBrush()
			{
				return DrawingStyles.MaroonPen.Brush;
			}

			internal Brush GetParkingLotBrush()
			{
				return DrawingStyles.NavyBluePen.Brush;
			}

			internal Brush GetDataCollectionBrush()
			{
				return DrawingStyles.BrownPen.Brush;
			}

			internal Brush GetQueueCounterBrush()
			{
				return DrawingStyles.PurpleLinePen.Brush;
			}

			internal Brush GetDetectorBrush()
			{
				return DrawingStyles.NavyPen.Brush;
			}

			/// <summary>
			/// Data collection points and queue counters have no properties dialog, so there is
			/// nothing to look up.
			/// </summary>
			internal Func<Tuple<RoutePlanResult, long>> LookupDataCollectionPoint(long id)
			{
				return null;
			}

			internal Func<Tuple<RoutePlanResult, long>> LookupQueueCounter(long id)
			{
				return null;
			}

			internal long GetStopSignId(NetworkEditor.TimeIntervalData data)
			{
				return data.id;
			}

			internal long GetPtStopId(NetworkEditor.LinkData data)
			{
				return data.id;
			}

			internal long GetDetectorId(NetworkEditor.DetectorData data)
			{
				return data.id;
			}
		}
	}
}
