/*
 * Moved aside unchanged (out of the build): the map view's overlay label layer. BuildOverlayVisual
 * (from NetworkMapView.xaml.cs) hands the route state to GeometryHelper2.hlq, the lost renderer that
 * draws it, and its emptiness test reads route-state fields (lef, lej, lem, lew, lfc, lfi) that no
 * code writes, so neither their types nor what they hold can be told. DrawRouteVisuals (from
 * NetworkMapView.PolygonsAndRouteDecisions.cs, where a partial stand-in remains) registers it with the overlay.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using VHelper;

namespace Views
{
	public sealed partial class NetworkMapView
	{
		partial void DrawRouteVisuals()
		{
			OverlayLayer.SetLabelFactory(BuildOverlayVisual);
		}

		private DrawingVisual BuildOverlayVisual(double scale)
		{
			if (CurrentNetwork() == null)
			{
				return null;
			}
			TryGetSelectedDecision(out RoutingDecision decision, out LinkEnd route);
			routeState.SelectedConnector = GetSelectedConnector();
			RefreshInputConnector();
			RefreshConnectorSelection();
			UpdateRenderState();
			RefreshRouteResult();
			RefreshRenderState();
			BuildHighlightData();
			RebuildEditResult();
			routeState.ActiveOverlay = activeOverlay;
			if (decision == null && routeState.CursorLocation.IsEmpty() && routeState.SnapRouteEnd.IsEmpty() && routeState.CursorPath == null && routeState.SelectedConnector == null && routeState.lef == null && routeState.NewInputLocation.IsEmpty() && routeState.ActiveOverlay == null && routeState.lej.IsEmpty() && routeState.lfi.IsEmpty() && routeState.EditedPolygon == null && routeState.DrawnPolygon == null && !routeState.HighlightedVertex.HasValue && routeState.lem.IsEmpty() && routeState.StopLinePosition.IsEmpty() && routeState.lfc == null && routeState.lew.IsEmpty() && routeState.DrawnLinkPoints == null)
			{
				return null;
			}
			routeState.SelectedDecision = decision;
			routeState.SelectedRoute = route;
			routeState.CachedViaPaths = ((decision != null && route != null) ? GetCachedPaths(decision.ID, route.ID) : null);
			routeState.RoutePositions = GetConnectorsOnRoute(decision, route);
			routeState.IsRouteHighlighted = (decision != null && route != null && VHelper.Properties.Settings.Default.HighlightRoute && CurrentNetwork().HighlightRouteIDs.Contains(decision.ID + "," + route.ID + " Direct"));
			return GeometryHelper2.hlq(CurrentNetwork(), routeState, scale);
		}
	}
}
