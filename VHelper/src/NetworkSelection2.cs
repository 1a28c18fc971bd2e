/*
 * Keeps the current network together with up to ten independent element filters (zones, link,
 * nodes, signals, connectors, detectors, segments, routes, lanes, parameters), each null when that
 * kind is not selected. Every Select method first passes its network to SelectNetwork, which
 * clears all filters whenever the network reference changes, and then builds or stores the filter
 * for its own kind. Filters set on the same network therefore accumulate, while switching to
 * another network keeps only the newest one. HasKind and TryClearKind map a CalcResult value onto
 * the matching filter, and ClearAll drops every filter but keeps the network.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed class NetworkSelection2
{
    /// <summary>
    /// The network that every stored filter was built for; it changes only through SelectNetwork.
    /// </summary>
    private VISSIMNetwork network;
    private NetworkContext2 zoneFilter;
    private NetworkLinkContext linkFilter;
    private NetworkHolder nodeFilter;
    private NetworkContext signalFilter;
    private NetworkSource connectorFilter;
    private NetworkSelection detectorFilter;
    private NetworkBinding2 segmentFilter;
    private NetworkContext2 routeFilter;
    private RouteSelection laneFilter;
    private NetworkBinding parameterFilter;

    internal VISSIMNetwork GetNetwork()
    {
        return network;
    }

    private void SetNetwork(VISSIMNetwork value)
    {
        network = value;
    }

    internal NetworkContext2 GetZoneFilter()
    {
        return zoneFilter;
    }

    private void SetZoneFilter(NetworkContext2 value)
    {
        zoneFilter = value;
    }

    internal NetworkLinkContext GetLinkFilter()
    {
        return linkFilter;
    }

    private void SetLinkFilter(NetworkLinkContext value)
    {
        linkFilter = value;
    }

    internal NetworkHolder GetNodeFilter()
    {
        return nodeFilter;
    }

    private void SetNodeFilter(NetworkHolder value)
    {
        nodeFilter = value;
    }

    internal NetworkContext GetSignalFilter()
    {
        return signalFilter;
    }

    private void SetSignalFilter(NetworkContext value)
    {
        signalFilter = value;
    }

    internal NetworkSource GetConnectorFilter()
    {
        return connectorFilter;
    }

    private void SetConnectorFilter(NetworkSource value)
    {
        connectorFilter = value;
    }

    internal NetworkSelection GetDetectorFilter()
    {
        return detectorFilter;
    }

    private void SetDetectorFilter(NetworkSelection value)
    {
        detectorFilter = value;
    }

    internal NetworkBinding2 GetSegmentFilter()
    {
        return segmentFilter;
    }

    private void SetSegmentFilter(NetworkBinding2 value)
    {
        segmentFilter = value;
    }

    internal NetworkContext2 GetRouteFilter()
    {
        return routeFilter;
    }

    private void SetRouteFilter(NetworkContext2 value)
    {
        routeFilter = value;
    }

    internal RouteSelection GetLaneFilter()
    {
        return laneFilter;
    }

    private void SetLaneFilter(RouteSelection value)
    {
        laneFilter = value;
    }

    internal NetworkBinding GetParameterFilter()
    {
        return parameterFilter;
    }

    private void SetParameterFilter(NetworkBinding value)
    {
        parameterFilter = value;
    }

    /// <summary>
    /// Ignores the network field, so a network with no filters counts as no selection.
    /// </summary>
    internal bool HasSelection()
    {
        return GetZoneFilter() != null
            || GetLinkFilter() != null
            || GetNodeFilter() != null
            || GetSignalFilter() != null
            || GetConnectorFilter() != null
            || GetDetectorFilter() != null
            || GetSegmentFilter() != null
            || GetRouteFilter() != null
            || GetLaneFilter() != null
            || GetParameterFilter() != null;
    }

    internal void SelectNetwork(VISSIMNetwork newNetwork)
    {
        // Compares by reference: passing the same instance again keeps all filters, while a
        // distinct network object clears them. Passing null while null is current does nothing,
        // and passing null otherwise clears everything.
        if (ReferenceEquals(GetNetwork(), newNetwork))
        {
            return;
        }

        SetNetwork(newNetwork);
        // Clearing here ties every filter to the current network; without it a filter built for
        // the old network would survive the switch.
        ClearAll();
    }

    internal void SelectZones(VISSIMNetwork newNetwork, IEnumerable<long> zoneIds)
    {
        SelectNetwork(newNetwork);
        // With network A holding a link filter, SelectZones(A, {3, 7}) keeps the link filter and
        // adds a zone filter, while SelectZones(B, {3, 7}) drops the link filter first. A null or
        // empty id list stores null, clearing only the zone filter.
        SetZoneFilter(BuildIdFilter(newNetwork, zoneIds));
    }

    internal void SelectLink(VISSIMNetwork newNetwork, long linkId)
    {
        SelectNetwork(newNetwork);
        NetworkLinkContext filter;
        // Ids of zero or below count as no link, so SelectLink(A, 0) clears only the link filter
        // and leaves other filters on A in place.
        if (newNetwork == null || linkId <= 0L)
        {
            filter = null;
        }
        else
        {
            filter = new NetworkLinkContext();
            filter.SetNetwork(newNetwork);
            filter.SetLinkId(linkId);
        }
        SetLinkFilter(filter);
    }

    /// <summary>
    /// Node and signal filters carry only the network, so their presence alone marks that kind as
    /// selected.
    /// </summary>
    internal void SelectNodes(VISSIMNetwork newNetwork)
    {
        SelectNetwork(newNetwork);
        NetworkHolder filter;
        if (newNetwork == null)
        {
            filter = null;
        }
        else
        {
            filter = new NetworkHolder();
            filter.SetNetwork(newNetwork);
        }
        SetNodeFilter(filter);
    }

    internal void SelectSignals(VISSIMNetwork newNetwork)
    {
        SelectNetwork(newNetwork);
        NetworkContext filter;
        if (newNetwork == null)
        {
            filter = null;
        }
        else
        {
            filter = new NetworkContext();
            filter.Network(newNetwork);
        }
        SetSignalFilter(filter);
    }

    internal void SelectConnectors(NetworkSource source)
    {
        // These three filters arrive already built, and their network becomes the current one. A
        // null argument selects a null network, which clears every filter if a network was set,
        // and leaves this filter null.
        SelectNetwork(source?.GetNetwork());
        SetConnectorFilter(source);
    }

    internal void SelectSegments(NetworkBinding2 binding)
    {
        SelectNetwork(binding?.GetNetwork());
        SetSegmentFilter(binding);
    }

    internal void SelectDetectors(NetworkSelection selection)
    {
        SelectNetwork(selection?.GetNetwork());
        SetDetectorFilter(selection);
    }

    internal void SelectRoutes(VISSIMNetwork newNetwork, IEnumerable<long> routeIds)
    {
        SelectNetwork(newNetwork);
        SetRouteFilter(BuildIdFilter(newNetwork, routeIds));
    }

    internal void SelectLanes(VISSIMNetwork newNetwork, IEnumerable<long> linkIds, IEnumerable<long> retainedLinkIds)
    {
        SelectNetwork(newNetwork);
        // Both id sequences are copied into fresh lists here; a null sequence becomes an empty
        // list.
        List<long> links = (linkIds ?? Enumerable.Empty<long>()).ToList();
        List<long> retainedLinks = (retainedLinkIds ?? Enumerable.Empty<long>()).ToList();
        RouteSelection filter;
        // A lane filter is built when either list has entries; for example, no link ids but one
        // retained id still produces a filter.
        if (newNetwork == null || (links.Count <= 0 && retainedLinks.Count <= 0))
        {
            filter = null;
        }
        else
        {
            filter = new RouteSelection();
            filter.SetNetwork(newNetwork);
            filter.SetLinkIds(links);
            filter.SetRetainedLinkIds(retainedLinks);
        }
        SetLaneFilter(filter);
    }

    internal void SelectParameters(VISSIMNetwork newNetwork, Dictionary<long, RoutingEnums.ChangeKind> controllerMap)
    {
        SelectNetwork(newNetwork);
        NetworkBinding filter;
        // An empty map counts as no selection, the same as null.
        if (newNetwork == null || controllerMap == null || controllerMap.Count <= 0)
        {
            filter = null;
        }
        else
        {
            filter = new NetworkBinding();
            filter.SetNetwork(newNetwork);
            filter.SetControllerMap(controllerMap);
        }
        SetParameterFilter(filter);
    }

    /// <summary>
    /// Any CalcResult value outside these ten cases reports false.
    /// </summary>
    internal bool HasKind(CalcResult kind)
    {
        switch (kind)
        {
            case CalcResult.Zones:
                return GetZoneFilter() != null;
            case CalcResult.Link:
                return GetLinkFilter() != null;
            case CalcResult.Nodes:
                return GetNodeFilter() != null;
            case CalcResult.Signals:
                return GetSignalFilter() != null;
            case CalcResult.Connectors:
                return GetConnectorFilter() != null;
            case CalcResult.Detectors:
                return GetDetectorFilter() != null;
            case CalcResult.Segments:
                return GetSegmentFilter() != null;
            case CalcResult.Routes:
                return GetRouteFilter() != null;
            case CalcResult.Lanes:
                return GetLaneFilter() != null;
            case CalcResult.Parameters:
                return GetParameterFilter() != null;
            default:
                return false;
        }
    }

    internal bool TryClearKind(CalcResult kind)
    {
        // Returning false when the kind is not set lets callers tell whether anything changed; the
        // network is never touched here.
        if (!HasKind(kind))
        {
            return false;
        }

        switch (kind)
        {
            case CalcResult.Zones:
                SetZoneFilter(null);
                break;
            case CalcResult.Link:
                SetLinkFilter(null);
                break;
            case CalcResult.Nodes:
                SetNodeFilter(null);
                break;
            case CalcResult.Signals:
                SetSignalFilter(null);
                break;
            case CalcResult.Connectors:
                SetConnectorFilter(null);
                break;
            case CalcResult.Detectors:
                SetDetectorFilter(null);
                break;
            case CalcResult.Segments:
                SetSegmentFilter(null);
                break;
            case CalcResult.Routes:
                SetRouteFilter(null);
                break;
            case CalcResult.Lanes:
                SetLaneFilter(null);
                break;
            case CalcResult.Parameters:
                SetParameterFilter(null);
                break;
        }
        return true;
    }

    /// <summary>
    /// Returns whether any filter was set before clearing; the network stays selected.
    /// </summary>
    internal bool ClearAll()
    {
        bool hadSelection = HasSelection();
        SetZoneFilter(null);
        SetLinkFilter(null);
        SetNodeFilter(null);
        SetSignalFilter(null);
        SetConnectorFilter(null);
        SetDetectorFilter(null);
        SetSegmentFilter(null);
        SetRouteFilter(null);
        SetLaneFilter(null);
        SetParameterFilter(null);
        return hadSelection;
    }

    /// <summary>
    /// Shared by zones and routes: returns null for a null network or a null or empty id sequence,
    /// and otherwise a filter holding a fresh list of the ids.
    /// </summary>
    private static NetworkContext2 BuildIdFilter(VISSIMNetwork newNetwork, IEnumerable<long> ids)
    {
        List<long> idList = (ids ?? Enumerable.Empty<long>()).ToList();
        if (newNetwork == null || idList.Count <= 0)
        {
            return null;
        }

        var filter = new NetworkContext2();
        filter.SetNetwork(newNetwork);
        filter.SetIds(idList);
        return filter;
    }
}
