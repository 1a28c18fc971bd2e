/*
 * Redraws the map overlays that belong to the builder's current network. UpdateVisuals reads the
 * network from the builder once, then checks each filter of the shared selection against it before
 * calling the matching builder method, so filters left from another network are skipped. The four
 * renderers at the end draw onto the builder's main visual on every call that passes the first
 * check.
 */
using System.Runtime;

using VHelper;

internal sealed class VisualUpdater
{
	private readonly VISSIMVisualBuilder builder;

	private readonly NetworkSelection2 selection;

	internal VisualUpdater(VISSIMVisualBuilder builder, NetworkSelection2 selection)
	{
		this.builder = builder;
		this.selection = selection;
	}

	internal void UpdateVisuals()
	{
		VISSIMNetwork network = builder?.Network;
		// Returns without drawing anything when there is no network or main visual, or when the
		// selection was made for a different network than the builder holds.
		if (network == null || builder.MainVisual == null || selection == null || selection.GetNetwork() != network)
		{
			return;
		}
		if (selection.GetNodeFilter()?.GetNetwork() == network)
		{
			builder.BuildVolumeBandwidthVisual();
		}
		if (selection.GetSignalFilter()?.Network() == network)
		{
			if (builder.GetCurrentContext().UseQueueCounterResultsForQueueZones)
			{
				builder.BuildQC_QueueDVInMap();
			}
			if (builder.GetCurrentContext().UseNodeEvaluationResultsForQueueZones)
			{
				builder.BuildNode_QueueDVInMap();
			}
		}
		RouteSelection routeSelection = selection.GetLaneFilter();
		if (routeSelection != null && routeSelection.GetNetwork() == network)
		{
			builder.BuildReplacePathDV(routeSelection.GetLinkIds(), routeSelection.GetRetainedLinkIds());
		}
		if (HasIds(selection.GetRouteFilter(), network))
		{
			builder.BuildSelectedCorridorPathDV(selection.GetRouteFilter().GetIds());
		}
		if (HasIds(selection.GetZoneFilter(), network))
		{
			builder.BuildShortestPathDV(selection.GetZoneFilter().GetIds());
		}
		NetworkLinkContext linkContext = selection.GetLinkFilter();
		if (linkContext != null && linkContext.GetNetwork() == network)
		{
			builder.BuildLaneChangeDV(linkContext.GetLinkId());
		}
		// Unlike the calls above, these renderers get their filter without a network check here.
		new CountOverlayRenderer(network, selection.GetConnectorFilter()).Render(builder.MainVisual);
		new CongestionRenderer(network, selection.GetDetectorFilter()).RenderOverlay(builder.MainVisual);
		new StationLayerRenderer(network, selection.GetSegmentFilter()).DrawStations(builder.MainVisual);
		new ChangeOverlayRenderer(network, selection.GetParameterFilter()).DrawChanges(builder.MainVisual);
	}

	/// <summary>
	/// True only when the context exists, belongs to this network and holds at least one id; a null
	/// id list counts as having none.
	/// </summary>
	private static bool HasIds(NetworkContext2 context, VISSIMNetwork network)
	{
		if (context != null && context.GetNetwork() == network && context.GetIds() != null)
		{
			return context.GetIds().Count > 0;
		}
		return false;
	}
}
