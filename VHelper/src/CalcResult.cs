/*
 * A kind of result overlay on the network map; NetworkSelection2 keeps one filter per kind. The
 * overlay names the main window uses stand for the filter kinds it selects them with (SelectLink
 * raises the lane-change binding, SelectNodes backs the volume bandwidth, SelectSignals the queue
 * counters, SelectConnectors the ODME difference, SelectDetectors the selection, SelectSegments
 * the count stations, SelectLanes the route replacement, SelectParameters the object changes).
 */
internal enum CalcResult
{
    None,
    Zones,
    Link,
    Nodes,
    Signals,
    Connectors,
    Detectors,
    Segments,
    Routes,
    Lanes,
    Parameters,
    ShortestPath,
    CorridorPath,
    QueueZones,
    LaneChange = Link,
    VolumeBandwidth = Nodes,
    QueueCounters = Signals,
    OdmeDifference = Connectors,
    Selection = Detectors,
    CountStations = Segments,
    RouteReplacement = Lanes,
    ObjectChanges = Parameters
}
