/*
 * Lost members of the route editor written from their callers: the overlay refresh, the link and
 * route hit tests under a point of hitTester, the selected routing decision and route, the cached
 * via points of a route, the playback event, and the starts of the async handlers whose bodies
 * stand in their state machines (delayed tile cache cleanup, search key and search button).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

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
		/// Search box key handler: starts KeyDownStateMachine, which loads the search on Return.
		/// </summary>
		private void OnKeyDownAsync(object sender, KeyEventArgs e)
		{
			KeyDownStateMachine stateMachine = new KeyDownStateMachine();
			stateMachine.builder = AsyncVoidMethodBuilder.Create();
			stateMachine.host = this;
			stateMachine.sender = sender;
			stateMachine.keyArgs = e;
			stateMachine.state = -1;
			stateMachine.builder.Start(ref stateMachine);
		}

		/// <summary>
		/// Search button handler: starts AsyncSwitchHandler, which loads the search.
		/// </summary>
		private void HandleAsyncClick(object sender, RoutedEventArgs e)
		{
			AsyncSwitchHandler stateMachine = new AsyncSwitchHandler();
			stateMachine.Builder = AsyncVoidMethodBuilder.Create();
			stateMachine.Owner = this;
			stateMachine.Sender = sender;
			stateMachine.EventArgs = e;
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
		}
	}
}
