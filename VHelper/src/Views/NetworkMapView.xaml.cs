/*
 * Handles hover feedback, drag commits and status text for editing static routes on the network
 * map, along with the cursor and the floating details panel that go with them. Pointer moves run
 * HandleMouseMove or UpdateHoverInfo. These hit-test the overlay through FindLinkConnector,
 * FindRouteMarkerAt and FindRouteSnapAt, write the outcome into the shared routeState, set the
 * status text and finish with RefreshOverlay. RefreshOverlay then pushes the selection to the
 * overlay, updates the info panels and hit-test suspension, and repositions the details panel next
 * to the pointer. TryCommitRoute applies a finished drag, and OnRouteStateChanged prunes cached
 * paths and selections that no longer resolve after the network changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VHelper;

namespace Views
{
	public sealed partial class NetworkMapView : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Recomputes feedback while an item is dragged. Every routeState cursor field is reset
		/// first so values from the previous move cannot carry over. Exactly one branch then picks
		/// the text: a decision over no connector when HasLinkAt holds, an end marker over no
		/// connector, nothing found, a decision over a link, an end marker over a connector, and
		/// last a connector drag onto the selected route.
		/// </summary>
		private void UpdateHoverInfo(Point point)
		{
			RoutingDecision decision;
			LinkEnd route;
			var network = GetRouteNetwork();
			TryGetSelectedDecision(out decision, out route);
			bool dragsDecision = dragItem is RoutingDecision;
			// With a decision dragged only LinkGeometry items qualify, so a stream start can only
			// land on a link; other drags accept any connector.
			LinkLocation location = FindLinkConnector(point, dragsDecision);
			routeState.SnapRouteEnd = default;
			routeState.CursorLocation = location;
			routeState.CanRouteToCursor = !location.IsEmpty();
			routeState.IsDecisionDragged = dragsDecision;
			routeState.CursorPath = null;
			routeState.IsCursorOnDecision = false;
			routeState.IsCursorOnRouteEnd = false;
			// dragCandidates is set again only in the insertion branch below, and only when a
			// valid path exists.
			dragCandidates = null;
			string text;
			if (location.IsEmpty() && dragsDecision && decision != null && HasLinkAt(point))
			{
				routeState.CursorLocation = default;
				routeState.IsCursorOnDecision = true;
				int routeCount = decision.Routes.Count;
				// The suffix depends on the route count: 0 adds nothing, 1 adds " with 1 route", 3
				// adds " with 3 routes".
				text = "traffic stream" + decision.ID + ((routeCount == 0) ? "" : ((routeCount == 1) ? " with 1 route" : (" with " + routeCount + " routes"))) + " ";
			}
			else if (location.IsEmpty() && dragItem is VHelper.VISSIMRouteEndMarker && decision != null && route != null)
			{
				// CanRouteToCursor is already false here because the location is empty;
				// IsCursorOnRouteEnd still gives the hand cursor below.
				routeState.CursorLocation = default;
				routeState.IsCursorOnRouteEnd = true;
				text = $"route {decision.ID} to {route.ID} ";
			}
			else if (location.IsEmpty())
			{
				text = (dragsDecision ? "traffic stream" : ((dragItem is VHelper.VISSIMRouteEndMarker) ? "route to decision" : "route"));
			}
			else if (dragsDecision)
			{
				text = "traffic stream " + decision?.ID + " to " + DescribeNearestLink(location) + " ";
			}
			else if (decision != null && route != null && dragItem is VHelper.VISSIMRouteEndMarker)
			{
				// A search cached from the drag start is reused; otherwise connectors are
				// classified with a positive-infinity distance, whereas the insertion branch
				// passes 0.
				ConnectorSelection selection = cachedRouteSearch ?? ClassifyConnectors(decision, route, double.PositiveInfinity);
				PathResult path = new PathResult();
				double viaDistance = 0.0;
				// path and viaDistance are filled by reference; only a valid path is copied into
				// routeState, and the status text is built from the same results.
				FindEndMarkerPath(network, decision, route, selection, location, ref path, ref viaDistance);
				routeState.CanRouteToCursor = path.GetIsValid();
				if (path.GetIsValid())
				{
					SetPathState(path.Path, location, viaDistance);
				}
				text = null;
				DescribeEndMarkerPath(network, decision, route, location, path, viaDistance, ref text);
			}
			else if (decision != null && route != null)
			{
				routeState.CursorLocation = default;
				// The pointer position becomes SnapRouteEnd rather than CursorLocation, because
				// the point is inserted into the route while its end stays on the existing end
				// link.
				routeState.SnapRouteEnd = location;
				ConnectorSelection selection = cachedRouteSearch ?? ClassifyConnectors(decision, route, 0.0);
				// The hovered point is passed as a ConnectorItem of link id and distance along it;
				// FindBestInsertion returns the path, the candidate list and the distance on the
				// end link.
				PathResult path = FindBestInsertion(decision, route, selection, new ConnectorItem(location.GetLink().ID, location.Distance), out List<ConnectorItem> candidates, out double endDistance);
				VISSIMLinkConnector endLink = CurrentNetwork().GetRoad(route.EndLinkID);
				// Routing is offered only when a valid path exists and the route's end link still
				// resolves; the path end is reported on that link at endDistance with zero lateral
				// offset.
				routeState.CanRouteToCursor = (path != null && path.GetIsValid() && endLink != null);
				bool found = routeState.CanRouteToCursor;
				if (found)
				{
					dragCandidates = candidates;
					SetPathState(path.Path, new LinkLocation(endLink, endDistance, 0.0), endDistance);
					text = null;
					DescribeMergePath(network, decision, route, selection, location, path, endDistance, ref text);
				}
				else
				{
					text = ("route from " + decision.ID + " to " + route.ID + " to " + DescribeConnectorId(location.GetLink(), 0L) + " (no path found) ");
				}
			}
			else
			{
				text = null;
			}
			SetStatusText(text);
			// A hand shows when something can be dropped or grabbed; otherwise the shared cached
			// cross cursor is used.
			MapView.Cursor = ((routeState.CanRouteToCursor || routeState.IsCursorOnDecision || routeState.IsCursorOnRouteEnd) ? Cursors.Hand : GetDefaultCursor());
			RefreshOverlay();
		}

		/// <summary>
		/// Records the previewed path and where it ends; UpdateInfoPanel4 reads these to show the
		/// end position and path length.
		/// </summary>
		private void SetPathState(IList<long> path, LinkLocation end, double endDistance)
		{
			routeState.CursorPath = path;
			routeState.CursorPathEnd = end;
			routeState.CursorPathDistance = endDistance;
		}

		/// <summary>
		/// Applies a finished drag by target type. A decision dropped where the link search finds
		/// nothing but HasLinkAt holds is selected and passed to DeleteSelectedDecision, reports
		/// "no link found" when HasLinkAt fails, and otherwise moves to the found link. An end
		/// marker dropped off any connector is handled the same way; otherwise it moves, reusing
		/// the selection or classifying with no distance limit, and falls back to cached paths. A
		/// connector drag commits only when hover collected candidates.
		/// </summary>
		private void TryCommitRoute(object target, Point point, List<ConnectorItem> candidates, ConnectorSelection selection)
		{
			var network = GetRouteNetwork();
			if (network == null)
			{
				return;
			}
			if (target is RoutingDecision decision)
			{
				LinkLocation location = FindLinkConnector(point, true);
				if (location.IsEmpty() && HasLinkAt(point))
				{
					SelectRoute(decision.ID, 0L);
					DeleteSelectedDecision();
				}
				else if (location.IsEmpty())
				{
					PublishMessage("traffic stream " + decision.ID + " (no link found)");
				}
				else
				{
					CommitDecisionMove(network, decision, location);
				}
			}
			else if (target is VHelper.VISSIMRouteEndMarker marker)
			{
				LinkLocation location = FindLinkConnector(point, false);
				if (location.IsEmpty())
				{
					SelectRoute(marker.RouteDecisionID, marker.RouteID);
					DeleteSelectedDecision();
				}
				else
				{
					if (selection == null && TryGetSelectedDecision(out RoutingDecision selectedDecision, out LinkEnd selectedRoute) && selectedRoute != null)
					{
						selection = ClassifyConnectors(selectedDecision, selectedRoute, double.PositiveInfinity);
					}
					List<ConnectorItem> routeCandidates = selection?.Candidates ?? GetCachedPaths(marker.RouteDecisionID, marker.RouteID);
					CommitEndMarkerMove(network, marker, selection, routeCandidates, location);
				}
			}
			else if (target is ConnectorTarget)
			{
				if (!TryGetSelectedDecision(out RoutingDecision selectedDecision, out LinkEnd selectedRoute) || selectedRoute == null)
				{
					return;
				}
				if (candidates == null)
				{
					PublishMessage("route to traffic stream (drag to route)");
				}
				else
				{
					long decisionId = selectedDecision.ID;
					long routeId = selectedRoute.ID;
					selection = selection ?? ClassifyConnectors(selectedDecision, selectedRoute, 0.0);
					CommitRouteInsertion(network, decisionId, routeId, selection, candidates, selectedRoute);
				}
			}
		}

		/// <summary>
		/// Handles pointer movement in route mode. Outside route mode it clears any shown hover
		/// state and removes the cursor override. Over a static route marker or a snap point on the
		/// selected route, it shows a hand and a grab hint. Elsewhere it describes the nearest link
		/// or route path, rebuilding the text only when the hover key changes.
		/// </summary>
		private void HandleMouseMove(Point point)
		{
			var network = GetRouteNetwork();
			if (network == null)
			{
				return;
			}
			TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route);
			bool inactive = !IsRouteModeActive();
			if (inactive)
			{
				// Redraws only when something is actually shown, so idle moves outside route mode
				// do not refresh the overlay.
				bool hasState = !routeState.SnapRouteEnd.IsEmpty() || pendingNote != null || !routeState.CursorLocation.IsEmpty();
				if (hasState)
				{
					routeState.SnapRouteEnd = default;
					routeState.CursorLocation = default;
					routeState.CursorPath = null;
					pendingNote = null;
					RefreshOverlay();
				}
				MapView.Cursor = null;
				return;
			}
			object marker = FindRouteMarkerAt(point);
			// The snap search runs only when no marker is hit, so markers take priority over route
			// segments.
			LinkLocation snap = (marker != null) ? default(LinkLocation) : FindRouteSnapAt(point);
			bool overMarker = marker != null || !snap.IsEmpty();
			if (overMarker)
			{
				MapView.Cursor = Cursors.Hand;
				lastInfoKey = null;
				routeState.CursorLocation = default;
				routeState.CursorPath = null;
				routeState.SnapRouteEnd = snap;
				string routeText;
				if (HasConnectorAt(point))
				{
					routeText = "mark traffic stream location to node";
				}
				else
				{
					ConnectorSelection selection = null;
					// Only when the snap point's distance along the selected route can be found
					// does DescribeRouteState get a classification; otherwise it receives null.
					if (!snap.IsEmpty() && decision != null && route != null && TryGetRouteDistance(decision, route, new ConnectorItem(snap.GetLink().ID, snap.Distance), out double distance))
					{
						selection = ClassifyConnectors(decision, route, distance);
					}
					routeText = "route to " + DescribeRouteState(selection) + " (drag to route)";
				}
				SetStatusText((!snap.IsEmpty()) ? routeText : ((marker is RoutingDecision) ? "mark stream location to node" : "mark stream location to decision"));
				RefreshOverlay();
			}
			else
			{
				MapView.Cursor = (IsRouteModeActive() ? Cursors.Cross : null);
				bool hadSnap = !routeState.SnapRouteEnd.IsEmpty();
				routeState.SnapRouteEnd = default;
				// Route mode is read again; when it is off, the snap and pending note are cleared
				// and redrawn only if one was shown.
				bool stillInactive = !IsRouteModeActive();
				if (stillInactive)
				{
					bool needsRefresh = hadSnap || pendingNote != null;
					if (needsRefresh)
					{
						pendingNote = null;
						RefreshOverlay();
					}
					return;
				}
				// Without a selected decision only links qualify, for placing a new stream; with
				// one, any connector may be picked.
				LinkLocation location = FindLinkConnector(point, decision == null);
				// Key used to skip repeated work: link id, distance rounded to a whole number, and
				// the selected decision and route ids. For example, link 12 at 35.6 with decision
				// 3 and route 1 gives "12|36|3|1". An empty key means nothing lies under the
				// pointer.
				string key = (location.IsEmpty() ? string.Empty : (location.GetLink().ID + "|" + Math.Round(location.Distance).ToString(CultureInfo.InvariantCulture) + "|" + selectedDecisionId + "|" + selectedRouteId));
				// A snap that has just vanished forces a rebuild even for an equal key, because
				// the snap branch replaced the status text.
				bool unchanged = key == lastInfoKey && !hadSnap;
				if (unchanged)
				{
					// Same key: only the cursor location and details panel move, and the text and
					// overlay are not recomputed.
					routeState.CursorLocation = location;
					RefreshCursor();
					UpdateInfoPanel4();
				}
				else
				{
					lastInfoKey = key;
					routeState.CursorLocation = location;
					routeState.CanRouteToCursor = !location.IsEmpty();
					routeState.IsDecisionDragged = (decision == null);
					routeState.CursorPath = null;
					string text = null;
					if (!location.IsEmpty() && decision == null)
					{
						text = DescribeNearestLink(location) + " (right-click for options)";
					}
					else if (!location.IsEmpty())
					{
						DescribeRoutePathAt(network, decision, location, ref text);
					}
					SetStatusText(text);
					RefreshCursor();
					RefreshOverlay();
				}
			}
		}

		/// <summary>
		/// Acts only in route mode and leaves the cursor untouched otherwise.
		/// </summary>
		private void RefreshCursor()
		{
			bool active = IsRouteModeActive();
			if (active)
			{
				MapView.Cursor = (routeState.CanRouteToCursor ? Cursors.Cross : GetDefaultCursor());
			}
		}

		/// <summary>
		/// Builds the custom cursor once and keeps it in the static crossCursor field, shared by
		/// all instances.
		/// </summary>
		private static Cursor GetDefaultCursor()
		{
			return crossCursor ?? (crossCursor = CreateCrossCursor());
		}

		/// <summary>
		/// Draws an X as a 5-wide white stroke under a 2.5-wide coloured stroke, renders it to a
		/// 32×32 bitmap, and wraps the pixels in an in-memory CUR file, because the Cursor
		/// constructor used here reads from a stream.
		/// </summary>
		private static Cursor CreateCrossCursor()
		{
			DrawingVisual visual = new DrawingVisual();
			DrawingContext context = visual.RenderOpen();
			try
			{
				SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(194, 65, 79));
				Pen[] array = new Pen[2]
				{
					new Pen(Brushes.White, 5.0),
					new Pen(brush, 2.5)
				};
				foreach (Pen pen in array)
				{
					pen.StartLineCap = PenLineCap.Round;
					pen.EndLineCap = PenLineCap.Round;
					context.DrawLine(pen, new Point(10.0, 10.0), new Point(22.0, 22.0));
					context.DrawLine(pen, new Point(22.0, 10.0), new Point(10.0, 22.0));
				}
			}
			finally
			{
				context?.Close();
			}
			RenderTargetBitmap bitmap = new RenderTargetBitmap(32, 32, 96.0, 96.0, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			// 32×32 pixels × 4 bytes = 4096 bytes, copied with a stride of 32 × 4 = 128 bytes per
			// row.
			byte[] pixels = new byte[4096];
			bitmap.CopyPixels(pixels, 128, 0);
			MemoryStream stream = new MemoryStream();
			try
			{
				BinaryWriter writer = new BinaryWriter(stream);
				// Image data size: 40-byte BITMAPINFOHEADER + 4096 colour bytes + 128-byte AND
				// mask (32 rows × 4 bytes) = 4264.
				int imageSize = 40 + pixels.Length + 128;
				// CUR header: reserved 0, type 2 for cursor, one image. The directory entry
				// follows with 32×32 size, hotspot (16,16), data size, and data offset 22 (6-byte
				// header + 16-byte entry).
				writer.Write((short)0);
				writer.Write((short)2);
				writer.Write((short)1);
				writer.Write((byte)32);
				writer.Write((byte)32);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((short)16);
				writer.Write((short)16);
				writer.Write(imageSize);
				writer.Write(22);
				// BITMAPINFOHEADER: the height is 64 because it counts the colour image and the
				// mask stacked; 1 plane, 32 bits per pixel, no compression, remaining fields zero.
				writer.Write(40);
				writer.Write(32);
				writer.Write(64);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				// Bitmap rows are stored bottom-up, so rows are written from 31 down to 0.
				for (int i = 31; i >= 0; i--)
				{
					writer.Write(pixels, i * 32 * 4, 128);
				}
				// The AND mask, 32 rows of 4 bytes, closes the image.
				writer.Write(new byte[128]);
				writer.Flush();
				// Rewinds so Cursor reads the file from its start.
				stream.Position = 0L;
				return new Cursor(stream);
			}
			finally
			{
				stream?.Dispose();
			}
		}

		/// <summary>
		/// Clears the info key, pending note and every hover and preview field of routeState, so
		/// the next move rebuilds the status text from scratch.
		/// </summary>
		private void ResetSelection()
		{
			lastInfoKey = null;
			routeState.IsCursorOnDecision = false;
			routeState.IsCursorOnRouteEnd = false;
			routeState.CursorLocation = default;
			routeState.SnapRouteEnd = default;
			routeState.CursorPath = null;
			routeState.CursorPathEnd = default;
			pendingNote = null;
			RefreshInfoPanel();
		}

		/// <summary>
		/// During a drag the hover state belongs to the drag and is kept.
		/// </summary>
		private void ResetIfIdle()
		{
			bool dragging = dragItem != null;
			if (!dragging)
			{
				ResetSelection();
				RefreshOverlay();
			}
		}

		/// <summary>
		/// Hit-tests items within 8 units of the pointer and returns the position on the connector
		/// with the smallest lateral offset. The result is empty when there is no network, the
		/// point cannot be mapped to overlay coordinates, or nothing qualifies.
		/// </summary>
		private LinkLocation FindLinkConnector(Point point, bool linksOnly)
		{
			if (CurrentNetwork() == null || !OverlayLayer.TryTransformToLocal(point, out Point local))
			{
				return default;
			}
			LinkLocation best = default;
			foreach (object item in OverlayLayer.CollectItemsAt(point, 8.0))
			{
				VISSIMLinkConnector link = item as VISSIMLinkConnector;
				if (link == null || (linksOnly && !(link is LinkGeometry)))
				{
					continue;
				}
				LinkLocation candidate = LinkLocation.FromPoint(link, local);
				if (!candidate.IsEmpty() && (best.IsEmpty() || candidate.GetLateralOffset() < best.GetLateralOffset()))
				{
					best = candidate;
				}
			}
			return best;
		}

		/// <summary>
		/// Returns the first static end marker, or static decision still present in the network,
		/// among items within 8 units. Returns null when the ShowRouting setting is off.
		/// </summary>
		private object FindRouteMarkerAt(Point point)
		{
			if (!VHelper.Properties.Settings.Default.ShowRouting)
			{
				return null;
			}
			foreach (object item in OverlayLayer.CollectItemsAt(point, 8.0))
			{
				if (item is VHelper.VISSIMRouteEndMarker marker && marker.RoutingType == VISSIMRoutingType.Static)
				{
					return marker;
				}
				RoutingDecision decision = item as RoutingDecision;
				if (decision != null && decision.RoutingType == VISSIMRoutingType.Static && (CurrentNetwork()?.StaticRoutingDecisions.ContainsKey(decision.ID) ?? false))
				{
					return decision;
				}
			}
			return null;
		}

		/// <summary>
		/// True when the search over all connector kinds finds nothing at the point.
		/// </summary>
		private bool HasLinkAt(Point point)
		{
			return FindLinkConnector(point, false).IsEmpty();
		}

		private bool HasRouteSnapAt(Point point)
		{
			return !FindRouteSnapAt(point).IsEmpty();
		}

		/// <summary>
		/// Like FindLinkConnector, but restricted to the selected route's start link, component
		/// links and end link. Points before the decision's start distance on the start link, or
		/// past the route's end distance on the end link, are skipped only when that link occurs
		/// once in the list, so a link the route revisits stays fully selectable. Returns empty
		/// without a selected route.
		/// </summary>
		private LinkLocation FindRouteSnapAt(Point point)
		{
			if (selectedRouteId == 0L || !TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route) || route == null)
			{
				return default;
			}
			if (!OverlayLayer.TryTransformToLocal(point, out Point local))
			{
				return default;
			}
			List<long> linkIds = new List<long> { decision.StartLinkID };
			linkIds.AddRange(route.ComponentLinkConnector);
			linkIds.Add(route.EndLinkID);
			LinkLocation best = default;
			foreach (object item in OverlayLayer.CollectItemsAt(point, 8.0))
			{
				if (!(item is VISSIMLinkConnector link) || !linkIds.Contains(link.ID))
				{
					continue;
				}
				LinkLocation candidate = LinkLocation.FromPoint(link, local);
				if ((link.ID == decision.StartLinkID && linkIds.IndexOf(link.ID) == 0 && linkIds.LastIndexOf(link.ID) == 0 && candidate.Distance < decision.StartDistance) || (link.ID == route.EndLinkID && linkIds.IndexOf(link.ID) == linkIds.Count - 1 && candidate.Distance > route.EndDistance))
				{
					continue;
				}
				bool closer = best.IsEmpty() || candidate.GetLateralOffset() < best.GetLateralOffset();
				if (closer)
				{
					best = candidate;
				}
			}
			return best;
		}

		/// <summary>
		/// After a network change, drops cached paths whose decision or route no longer exists and
		/// resets each selection id checked below to 0 when its object is gone. It then clears the
		/// info key and cursor path, notifies networkChanged listeners and redraws.
		/// </summary>
		private void OnRouteStateChanged(object sender, NetworkChangedArgs e)
		{
			ClearResult();
			TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route);
			// Keys are copied with ToList because entries are removed while iterating.
			foreach (Tuple<long, long> key in cachedPaths.Keys.ToList())
			{
				bool stale = !CurrentNetwork().StaticRoutingDecisions.TryGetValue(key.Item1, out RoutingDecision existing) || !existing.Routes.ContainsKey(key.Item2);
				if (stale)
				{
					cachedPaths.Remove(key);
				}
			}
			PruneStaleRoutes();
			bool inputMissing = focusedDecisionId != 0L && FindVehicleInputLink(focusedDecisionId, out VehicleInput input) == null;
			if (inputMissing)
			{
				SetSelectedInputId(0L);
			}
			ClearStaleSelection();
			bool travelTimeMissing = currentSelectionId != 0L && GetSelectedTravelTimeMeasurement() == null;
			if (travelTimeMissing)
			{
				SetSelectedTravelTime(0L);
			}
			ClearConflictCache();
			bool conflictAreaMissing = focusedConflictAreaId != 0L && !CurrentNetwork().ConflictAreas.ContainsKey(focusedConflictAreaId);
			if (conflictAreaMissing)
			{
				SetSelectedConflictId(0L);
			}
			bool busLineMissing = endDistance != 0L && !CurrentNetwork().BusLineDictionary.ContainsKey(endDistance);
			if (busLineMissing)
			{
				SetSelectedBusLine(0L);
			}
			bool ruleMissing = focusedMarkerId != 0L && GetSelectedRule() == null;
			if (ruleMissing)
			{
				SelectPriorityRule(0L, -1);
			}
			else
			{
				// If the rule still exists but the marker index is past its last conflict marker,
				// the rule stays selected and only the index resets to -1.
				bool markerMissing = GetSelectedRule() != null && conflictMarkerIndex >= GetSelectedRule().ConflictMarkers.Count;
				if (markerMissing)
				{
					SelectPriorityRule(focusedMarkerId, -1);
				}
			}
			bool nodeMissing = focusedNodeId != 0L && !CurrentNetwork().Nodes.ContainsKey(focusedNodeId);
			if (nodeMissing)
			{
				SetSelectedNodeId(0L);
			}
			bool sectionMissing = endDecisionId != 0L && !CurrentNetwork().Sections.ContainsKey(endDecisionId);
			if (sectionMissing)
			{
				SetSelectedSectionId(0L);
			}
			bool obstacleMissing = endRouteId != 0L && !CurrentNetwork().Obstacles.ContainsKey(endRouteId);
			if (obstacleMissing)
			{
				SetSelectedObstacleId(0L);
			}
			// The AppState tick is looked up as a road id; when that road is gone, highlights are
			// cleared as well.
			bool linkMissing = AppState.GetTick() != 0L && CurrentNetwork().GetRoad(AppState.GetTick()) == null;
			if (linkMissing)
			{
				ClearHighlights(null);
				AppState.SetTick(0L);
			}
			lastInfoKey = null;
			routeState.CursorPath = null;
			networkChanged?.Invoke(this, e);
			RefreshOverlay();
		}

		private void OnViewChanged(object sender, EventArgs e)
		{
			RefreshInfoPanel();
			modeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns what GetFromLabelAside writes by reference, or null if it writes nothing.
		/// </summary>
		internal string GetFromLabel()
		{
			string result = default(string);
			GetFromLabelAside(ref result);
			return result;
		}

		internal string GetToLabel()
		{
			string result = default(string);
			GetToLabelAside(ref result);
			return result;
		}

		/// <summary>
		/// Resolves the selected ids against the current network and repairs them as a side effect.
		/// A missing network or decision zeros both ids and returns false. A missing route zeros
		/// only the route id and still returns true with route null, so callers must check route
		/// separately.
		/// </summary>
		private bool TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route)
		{
			route = null;
			decision = null;
			if (selectedDecisionId == 0L || CurrentNetwork() == null || !CurrentNetwork().StaticRoutingDecisions.TryGetValue(selectedDecisionId, out decision))
			{
				selectedDecisionId = 0L;
				selectedRouteId = 0L;
				decision = null;
				return false;
			}
			bool routeMissing = selectedRouteId != 0L && !decision.Routes.TryGetValue(selectedRouteId, out route);
			if (routeMissing)
			{
				selectedRouteId = 0L;
			}
			return true;
		}

		/// <summary>
		/// A miss returns a fresh empty list that is not stored in the cache.
		/// </summary>
		private List<ConnectorItem> GetCachedPaths(long decisionId, long routeId)
		{
			return cachedPaths.TryGetValue(Tuple.Create(decisionId, routeId), out List<ConnectorItem> paths) ? paths : new List<ConnectorItem>();
		}

		/// <summary>
		/// Pushes the selected connector id, or 0 when none, to the overlay and rebuilds its label,
		/// then updates the panels and hit-test mode.
		/// </summary>
		private void RefreshOverlay()
		{
			OverlayLayer.SetSelectionId(GetSelectedConnector()?.ID ?? 0L);
			OverlayLayer.RebuildLabel();
			RefreshInfoPanel();
			UpdateHitTestMode();
			UpdateInfoPanel4();
		}

		/// <summary>
		/// Fills the floating details panel for route editing unless the panel is absent or another
		/// details update handled it. The title depends on what is dragged, and a connector drag
		/// reports SnapRouteEnd instead of the cursor location. The panel hides when there is no
		/// title, network or location, or when a point is selected.
		/// </summary>
		private void UpdateInfoPanel4()
		{
			if (DetailsPanel == null || UpdateLinkDetails() || ShowSelectionDetails() || UpdateDetailsPanel())
			{
				return;
			}
			TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route);
			var network = GetRouteNetwork();
			string title = null;
			LinkLocation location = routeState.CursorLocation;
			if (dragItem is RoutingDecision && decision != null)
			{
				title = "traffic stream " + decision.ID;
			}
			else if (dragItem is VHelper.VISSIMRouteEndMarker && decision != null && route != null)
			{
				title = ("route " + decision.ID + " to " + route.ID + ((cachedRouteSearch == null || cachedRouteSearch.First == null) ? "" : " (show routing)"));
			}
			else if (dragItem is ConnectorTarget && decision != null && route != null)
			{
				title = "route " + decision.ID + " to " + route.ID + DescribeRouteState(cachedRouteSearch);
				location = routeState.SnapRouteEnd;
			}
			else if (dragItem == null && IsRouteModeActive())
			{
				title = ((decision != null) ? ("stream to node " + decision.ID) : "stream");
			}
			bool hidden = title == null || network == null || location.IsEmpty() || HasSelectedPoint();
			if (hidden)
			{
				DetailsPanel.Visibility = Visibility.Collapsed;
				return;
			}
			// With a known cursor path, the position shown is the path end at CursorPathDistance,
			// except during a connector drag, which keeps the snap point.
			bool showPath = !routeState.IsDecisionDragged && routeState.CursorPath != null && !routeState.CursorPathEnd.IsEmpty() && decision != null;
			if (showPath)
			{
				bool draggingConnector = dragItem is ConnectorTarget;
				if (!draggingConnector)
				{
					location = new LinkLocation(routeState.CursorPathEnd.GetLink(), routeState.CursorPathDistance, 0.0);
				}
			}
			DetailsConflictText.Text = title;
			typeText.Text = ((location.GetLink() is VISSIMConnector) ? "Node: " : "Mark point: ");
			// Shows "id - name", or only the id when the name is blank.
			idText.Text = ((!string.IsNullOrWhiteSpace(location.GetLink().Name)) ? (location.GetLink().ID.ToString(CultureInfo.CurrentCulture) + " - " + location.GetLink().Name) : location.GetLink().ID.ToString(CultureInfo.CurrentCulture));
			DetailsLabelText.Text = "Position: ";
			distanceText.Text = network.FormatDistance(location.Distance);
			DetailsNoteText.Text = "\n\nPath: ";
			Visibility pathVisibility = showPath ? Visibility.Visible : Visibility.Collapsed;
			DetailsNoteText.Visibility = pathVisibility;
			DetailsDistanceText.Visibility = pathVisibility;
			if (showPath)
			{
				ShowPathLengthText(network, decision);
			}
			DetailsPanel.Visibility = Visibility.Visible;
			PositionInfoPanel();
		}

		/// <summary>
		/// Places the panel 18 right of and 22 below the pointer, flipping it left or above with a
		/// gap of 12 when it would overflow the canvas, clamped at 0. Example: pointer x 700, panel
		/// width 150, canvas width 800; 718 + 150 &gt; 800, so left = 700 − 12 − 150 = 538.
		/// </summary>
		private void PositionInfoPanel()
		{
			Point position = OverlayLayer.TranslatePoint(lastPointer, overlayCanvas);
			// Measuring with unlimited size makes DesiredSize valid before any layout pass.
			DetailsPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Size size = DetailsPanel.DesiredSize;
			double left = position.X + 18.0;
			double top = position.Y + 22.0;
			bool overflowsRight = left + size.Width > overlayCanvas.ActualWidth;
			if (overflowsRight)
			{
				left = Math.Max(0.0, position.X - 12.0 - size.Width);
			}
			bool overflowsBottom = top + size.Height > overlayCanvas.ActualHeight;
			if (overflowsBottom)
			{
				top = Math.Max(0.0, position.Y - 12.0 - size.Height);
			}
			Canvas.SetLeft(DetailsPanel, left);
			Canvas.SetTop(DetailsPanel, top);
		}

		/// <summary>
		/// Suspends overlay hit testing while any listed mode, a drag, a selected point or a route
		/// start is active.
		/// </summary>
		private void UpdateHitTestMode()
		{
			OverlayLayer.SetSuspended(IsRouteModeActive() || IsViewMode() || HasEditKind() || IsEditing2() || HasPendingChanges() || IsPriorityEditing() || IsEditing3() || IsBusModeEnabled() || dragItem != null || HasSelectedPoint() || HasRouteStart());
		}
	}
}
