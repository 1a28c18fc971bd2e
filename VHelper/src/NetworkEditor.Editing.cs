/*
 * The map editing API of the network editor that the route editor control calls: move an object
 * along a lane (stop signs, reduced speed areas, vehicle attribute decisions, pavement markings,
 * public transport stops, parking lots, data collection points, detectors), move the ends of a
 * travel time measurement or a vehicle input, delete objects, and the lane geometry and distance
 * text the control shows. Each edit checks what it addresses, records its changes as one
 * ChangeCommand in the editor's history (so it can be undone) and answers with a ValidationResult
 * that is never null: valid with the command's description, or invalid saying why nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed partial class NetworkEditor
{
    internal ValidationResult MoveStopSign(long id, long linkId, int lane, double position)
    {
        VISSIMStopSign item;
        if (network.StopSigns == null || !network.StopSigns.TryGetValue(id, out item))
            return ValidationResult.Invalid("Stop sign " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move stop sign " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Distance = value, item.Distance, position);
        return CommitWithResult(command, item);
    }

    internal ValidationResult MoveReducedSpeedArea(long id, long linkId, int lane, double position)
    {
        LaneSegment item;
        if (network.RSAs == null || !network.RSAs.TryGetValue(id, out item))
            return ValidationResult.Invalid("Reduced speed area " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, item.Length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move reduced speed area " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    internal ValidationResult MoveVehicleAttributeDecision(long id, long linkId, int lane, double position)
    {
        VISSIMVehicleAttributeDecision item;
        if (network.VehicleAttributeDecisions == null || !network.VehicleAttributeDecisions.TryGetValue(id, out item))
            return ValidationResult.Invalid("Vehicle attribute decision " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move vehicle attribute decision " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// The network keeps pavement markings under int keys, so an id beyond the int range names
    /// no marking.
    /// </summary>
    internal ValidationResult MovePavementMarking(long id, long linkId, int lane, double position)
    {
        PavementMarkingRecord item = null;
        if (network.PavementMarkings == null || id < int.MinValue || id > int.MaxValue || !network.PavementMarkings.TryGetValue((int)id, out item))
            return ValidationResult.Invalid("Pavement marking " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move pavement marking " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    internal ValidationResult MovePtStop(long id, long linkId, int lane, double position)
    {
        LaneRecord item;
        if (network.BusStopDictionary == null || !network.BusStopDictionary.TryGetValue(id, out item))
            return ValidationResult.Invalid("Public transport stop " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, item.Length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move public transport stop " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// A parking lot on lane 0 lies on no single lane; it keeps that when it is moved, and only
    /// its span is checked against the link.
    /// </summary>
    internal ValidationResult MoveParkingLot(long id, long linkId, int lane, double position)
    {
        VISSIMParkingLot item;
        if (network.ParkingLots == null || !network.ParkingLots.TryGetValue(id, out item))
            return ValidationResult.Invalid("Parking lot " + FormatId(id) + " does not exist.");
        int newLane = item.LaneID == 0 ? 0 : lane;
        ValidationResult failure = CheckLanePosition(linkId, newLane == 0 ? 1 : newLane, position, item.Length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move parking lot " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, newLane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    internal ValidationResult MoveDataCollectionPoint(long id, long linkId, int lane, double position)
    {
        VISSIMDataCollectionPoint item;
        if (network.DCPsDictionary == null || !network.DCPsDictionary.TryGetValue(id, out item))
            return ValidationResult.Invalid("Data collection point " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move data collection point " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Distance = value, item.Distance, position);
        return CommitWithResult(command, item);
    }

    internal ValidationResult MoveDetector(long id, long linkId, int lane, double position)
    {
        Detector item;
        if (network.Detectors == null || !network.Detectors.TryGetValue(id, out item))
            return ValidationResult.Invalid("Detector " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, position, item.Length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move detector " + FormatId(id));
        command.AddValueChange(value => item.LinkID = value, item.LinkID, linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, lane);
        command.AddValueChange(value => item.Position = value, item.Position, position);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// Moves the start (isStart) or the end of the measurement to the distance on the link.
    /// </summary>
    internal ValidationResult MoveTravelTimeEndpoint(long id, bool isStart, long linkId, double distance)
    {
        TravelTimeMeasurement item;
        if (network.TravelTimeMeasurements == null || !network.TravelTimeMeasurements.TryGetValue(id, out item))
            return ValidationResult.Invalid("Travel time measurement " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, 1, distance, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move travel time measurement " + FormatId(id));
        if (isStart)
        {
            command.AddValueChange(value => item.StartLinkID = value, item.StartLinkID, linkId);
            command.AddValueChange(value => item.StartLinkPos = value, item.StartLinkPos, distance);
        }
        else
        {
            command.AddValueChange(value => item.EndLinkID = value, item.EndLinkID, linkId);
            command.AddValueChange(value => item.EndLinkPos = value, item.EndLinkPos, distance);
        }
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// A vehicle input stands once per time interval: its entries, one per interval (none when the
    /// number is unknown).
    /// </summary>
    private List<VehicleInput> VehicleInputEntries(long number)
    {
        return network.VehicleInputs?.Values.Where(input => input.ID == number).ToList() ?? new List<VehicleInput>();
    }

    /// <summary>
    /// Every interval's entry of the vehicle input moves to the link. Vehicle inputs feed links,
    /// not connectors.
    /// </summary>
    internal ValidationResult MoveVehicleInput(long id, long linkId)
    {
        List<VehicleInput> entries = VehicleInputEntries(id);
        if (entries.Count == 0)
            return ValidationResult.Invalid("Vehicle input " + FormatId(id) + " does not exist.");
        LinkModel road = network.GetRoad(linkId);
        if (road == null || road is SegmentProfile)
            return ValidationResult.Invalid("Link " + FormatId(linkId) + " does not exist.");
        var command = new ChangeCommand("Move vehicle input " + FormatId(id));
        foreach (VehicleInput input in entries)
            command.AddValueChange(value => input.LinkID = value, input.LinkID, linkId);
        command.GetLinkSet().AddObject(NetworkFeature.VehicleInputs);
        return CommitWithResult(command, entries);
    }

    internal ValidationResult DeleteTravelTimeMeasurements(IEnumerable<long> ids)
    {
        return DeleteEntries(network.TravelTimeMeasurements, ids, "travel time measurement");
    }

    internal ValidationResult DeletePriorityRules(IEnumerable<long> ids)
    {
        return DeleteEntries(network.PriorityRules, ids, "priority rule");
    }

    internal ValidationResult DeleteBusLines(IEnumerable<long> ids)
    {
        return DeleteEntries(network.BusLineDictionary, ids, "public transport line");
    }

    /// <summary>
    /// Removes every time interval's entry of each vehicle input.
    /// </summary>
    internal ValidationResult DeleteVehicleInputs(IEnumerable<long> ids)
    {
        List<long> wanted = ids.ToList();
        Dictionary<Position2, VehicleInput> inputs = network.VehicleInputs;
        List<Position2> keys = inputs?.Where(entry => wanted.Contains(entry.Value.ID)).Select(entry => entry.Key).ToList() ?? new List<Position2>();
        foreach (long id in wanted)
        {
            if (!keys.Any(key => key.Number == id))
                return ValidationResult.Invalid("Vehicle input " + FormatId(id) + " does not exist.");
        }
        var command = new ChangeCommand(wanted.Count == 1 ? "Delete vehicle input " + FormatId(wanted[0]) : "Delete vehicle inputs");
        foreach (Position2 key in keys)
            command.RemoveEntry(inputs, key);
        command.GetLinkSet().AddObject(NetworkFeature.VehicleInputs);
        return CommitWithResult(command, null);
    }

    internal ValidationResult DeleteDecision(long decisionId)
    {
        VehicleInput2 decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        var command = new ChangeCommand("Delete static routing decision " + FormatId(decisionId));
        command.RemoveEntry(network.StaticRoutingDecisions, decisionId);
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return CommitWithResult(command, decision);
    }

    internal ValidationResult DeleteRoute(long decisionId, long routeId)
    {
        VehicleInput2 decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        if (!decision.Routes.ContainsKey(routeId))
            return ValidationResult.Invalid("Routing decision " + FormatId(decisionId) + " has no route " + FormatId(routeId) + ".");
        var command = new ChangeCommand("Delete route " + FormatId(decisionId) + "-" + FormatId(routeId));
        command.RemoveEntry(decision.Routes, routeId);
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return CommitWithResult(command, decision);
    }

    /// <summary>
    /// The centre of the given 1-based lanes of the link at the distance: the mean of their lane
    /// centre points. Lanes outside the link are skipped; with none left it is the centreline point.
    /// </summary>
    internal static Point GetLanePoint(LinkModel link, double distance, int[] lanes)
    {
        Point center = PolylinePosition.PointAtDistance(link, distance);
        int count = link.GetLanewidths().Count;
        List<Point> points = (lanes ?? new int[0]).Where(lane => lane >= 1 && lane <= count).Select(lane => link.GetLaneOffsetPoint(center, distance, lane - 1)).ToList();
        if (points.Count == 0)
            return center;
        return new Point(points.Average(point => point.X), points.Average(point => point.Y));
    }

    /// <summary>
    /// The 1-based lane of the link whose centre at the distance lies nearest to the point.
    /// </summary>
    internal static int GetLaneAt(LinkModel link, double distance, Point point)
    {
        int count = link.GetLanewidths().Count;
        Point center = PolylinePosition.PointAtDistance(link, distance);
        int best = 1;
        double bestLength = double.MaxValue;
        for (int lane = 1; lane <= count; lane++)
        {
            double length = (link.GetLaneOffsetPoint(center, distance, lane - 1) - point).Length;
            if (length < bestLength)
            {
                bestLength = length;
                best = lane;
            }
        }
        return best;
    }

    /// <summary>
    /// The outline of a circle drawn from its centre: 32 points on the circle.
    /// </summary>
    internal static List<Point> BuildCircleOutline(Point center, double radius)
    {
        const int count = 32;
        var points = new List<Point>(count);
        for (int i = 0; i < count; i++)
        {
            double angle = 2d * Math.PI * i / count;
            points.Add(new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)));
        }
        return points;
    }

    /// <summary>
    /// The outline of a rectangle drawn from its first edge (start to end) and the signed
    /// distance across it, along the edge's normal (-y, x).
    /// </summary>
    internal static List<Point> BuildRectangleOutline(Point start, Point end, double distance)
    {
        Vector edge = end - start;
        Vector offset = new Vector(-edge.Y, edge.X);
        if (offset.Length > 0d)
            offset.Normalize();
        offset *= distance;
        return new List<Point> { start, end, end + offset, start + offset };
    }

    /// <summary>
    /// A distance along a link in metres, as the status bar shows it.
    /// </summary>
    internal string FormatDistance(double distance)
    {
        return distance.ToString("0.0", CultureInfo.CurrentCulture) + " m";
    }

    /// <summary>
    /// A drawn length: metres below one kilometre, kilometres from there on.
    /// </summary>
    internal string FormatLength(double length)
    {
        return length < 1000d
            ? length.ToString("0.0", CultureInfo.CurrentCulture) + " m"
            : (length / 1000d).ToString("0.000", CultureInfo.CurrentCulture) + " km";
    }

    internal void AddChangedHandler(EventHandler<NotificationArgs> handler)
    {
        changeHandler += handler;
    }

    internal void RemoveChangedHandler(EventHandler<NotificationArgs> handler)
    {
        changeHandler -= handler;
    }

    internal ValidationResult DeleteStopSigns(IEnumerable<long> ids)
    {
        return DeleteEntries(network.StopSigns, ids, "stop sign");
    }

    internal ValidationResult DeleteDesiredSpeedDecisions(IEnumerable<long> ids)
    {
        return DeleteEntries(network.DesiredSpeedDecisions, ids, "desired speed decision");
    }

    internal ValidationResult DeleteReducedSpeedAreas(IEnumerable<long> ids)
    {
        return DeleteEntries(network.RSAs, ids, "reduced speed area");
    }

    internal ValidationResult DeleteVehicleAttributeDecisions(IEnumerable<long> ids)
    {
        return DeleteEntries(network.VehicleAttributeDecisions, ids, "vehicle attribute decision");
    }

    internal ValidationResult DeletePtStops(IEnumerable<long> ids)
    {
        return DeleteEntries(network.BusStopDictionary, ids, "public transport stop");
    }

    internal ValidationResult DeleteParkingLots(IEnumerable<long> ids)
    {
        return DeleteEntries(network.ParkingLots, ids, "parking lot");
    }

    internal ValidationResult DeleteQueueCounters(IEnumerable<long> ids)
    {
        return DeleteEntries(network.QueueCounters, ids, "queue counter");
    }

    internal ValidationResult DeleteDetectors(IEnumerable<long> ids)
    {
        return DeleteEntries(network.Detectors, ids, "detector");
    }

    /// <summary>
    /// The network keeps pavement markings under int keys.
    /// </summary>
    internal ValidationResult DeletePavementMarkings(IEnumerable<long> ids)
    {
        List<long> wanted = ids.ToList();
        Dictionary<int, PavementMarkingRecord> items = network.PavementMarkings;
        foreach (long id in wanted)
        {
            if (items == null || id < int.MinValue || id > int.MaxValue || !items.ContainsKey((int)id))
                return ValidationResult.Invalid("Pavement marking " + FormatId(id) + " does not exist.");
        }
        var command = new ChangeCommand(wanted.Count == 1 ? "Delete pavement marking " + FormatId(wanted[0]) : "Delete pavement markings");
        foreach (long id in wanted)
            command.RemoveEntry(items, (int)id);
        TrackObjects(command, wanted.Select(id => (object)items[(int)id]));
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// A signal head stands in its signal group's list, or among the ungrouped heads.
    /// </summary>
    internal ValidationResult DeleteSignalHeads(IEnumerable<long> ids)
    {
        List<long> wanted = ids.ToList();
        var owners = new List<Tuple<List<VISSIMSignalHead>, VISSIMSignalHead>>();
        foreach (long id in wanted)
        {
            List<VISSIMSignalHead> list = network.SignalControllers.Values.SelectMany(controller => controller.SignalGroups.Values).Select(group => group.SignalHeads).FirstOrDefault(heads => heads.Any(head => head.ID == id));
            if (list == null && network.UngroupedSignalHeads != null && network.UngroupedSignalHeads.Any(head => head.ID == id))
                list = network.UngroupedSignalHeads;
            if (list == null)
                return ValidationResult.Invalid("Signal head " + FormatId(id) + " does not exist.");
            owners.Add(Tuple.Create(list, list.First(head => head.ID == id)));
        }
        var command = new ChangeCommand(wanted.Count == 1 ? "Delete signal head " + FormatId(wanted[0]) : "Delete signal heads");
        foreach (Tuple<List<VISSIMSignalHead>, VISSIMSignalHead> owner in owners)
            command.RemoveItem(owner.Item1, owner.Item2);
        TrackObjects(command, owners.Select(owner => (object)owner.Item2));
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// A new stop sign under the next free number; start and end carry the signal controller and
    /// signal group it is tied to (0: none).
    /// </summary>
    internal TimeIntervalData CreateStopSign(long linkId, int lane, double position)
    {
        return new TimeIntervalData { id = NextId(network.StopSigns), linkId = linkId, laneNumber = lane, position = position };
    }

    internal TimeIntervalData ToRecord(VISSIMStopSign item)
    {
        return new TimeIntervalData { id = item.ID, name = item.Name ?? string.Empty, linkId = item.LinkID, laneNumber = item.LaneID, position = item.Distance, startTime = item.SignalControllerID, endTime = item.SignalGroupID };
    }

    internal ValidationResult Apply(TimeIntervalData data)
    {
        Dictionary<long, VISSIMStopSign> items = network.StopSigns ??= new Dictionary<long, VISSIMStopSign>();
        if (items.ContainsKey(data.id))
            return ValidationResult.Invalid("Stop sign " + FormatId(data.id) + " already exists.");
        ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d);
        if (failure != null)
            return failure;
        var item = new VISSIMStopSign { ID = data.id, Name = data.name, LinkID = data.linkId, LaneID = data.laneNumber, Distance = data.position, SignalControllerID = data.startTime, SignalGroupID = data.endTime };
        var command = new ChangeCommand("Add stop sign " + FormatId(data.id));
        command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
        return CommitWithResult(command, item);
    }

    internal ValidationResult Apply(long id, TimeIntervalData data)
    {
        VISSIMStopSign item;
        if (network.StopSigns == null || !network.StopSigns.TryGetValue(id, out item))
            return ValidationResult.Invalid("Stop sign " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.StopSigns, id, data.id, "Stop sign") ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Edit stop sign " + FormatId(id));
        AddRenumber(command, network.StopSigns, item, id, data.id, value => item.ID = value);
        AddStopSignChanges(command, item, data);
        return CommitWithResult(command, item);
    }

    internal LinkData CreatePtStop(long linkId, int lane, double position, double length)
    {
        return new LinkData { id = NextId(network.BusStopDictionary), linkId = linkId, laneNumber = lane, position = position, length = length };
    }

    internal LinkData ToRecord(LaneRecord item)
    {
        return new LinkData { id = item.ID, name = item.Name ?? string.Empty, linkId = item.LinkID, laneNumber = item.LaneID, position = item.Position, length = item.Length };
    }

    internal ValidationResult Apply(LinkData data)
    {
        Dictionary<long, LaneRecord> items = network.BusStopDictionary ??= new Dictionary<long, LaneRecord>();
        if (items.ContainsKey(data.id))
            return ValidationResult.Invalid("Public transport stop " + FormatId(data.id) + " already exists.");
        ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length);
        if (failure != null)
            return failure;
        var item = new LaneRecord { ID = data.id, Name = data.name, LinkID = data.linkId, LaneID = data.laneNumber, Position = data.position, Length = data.length };
        var command = new ChangeCommand("Add public transport stop " + FormatId(data.id));
        command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
        return CommitWithResult(command, item);
    }

    internal ValidationResult Apply(long id, LinkData data)
    {
        LaneRecord item;
        if (network.BusStopDictionary == null || !network.BusStopDictionary.TryGetValue(id, out item))
            return ValidationResult.Invalid("Public transport stop " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.BusStopDictionary, id, data.id, "Public transport stop") ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Edit public transport stop " + FormatId(id));
        AddRenumber(command, network.BusStopDictionary, item, id, data.id, value => item.ID = value);
        AddPtStopChanges(command, item, data);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// A new detector of the editor's current detector type under the next free number.
    /// </summary>
    internal DetectorData CreateDetector(long linkId, int lane, double position, double length)
    {
        return new DetectorData { id = NextId(network.Detectors), type = detectorType, linkId = linkId, laneNumber = lane, position = position, length = length };
    }

    internal DetectorData ToRecord(Detector item)
    {
        return new DetectorData { id = item.ID, name = item.Name ?? string.Empty, portNumber = item.PortNumber, controllerNumber = item.SCID, type = item.DetectorType, linkId = item.LinkID, laneNumber = item.LaneID, position = item.Position, length = item.Length };
    }

    internal ValidationResult Apply(DetectorData data)
    {
        Dictionary<long, Detector> items = network.Detectors ??= new Dictionary<long, Detector>();
        if (items.ContainsKey(data.id))
            return ValidationResult.Invalid("Detector " + FormatId(data.id) + " already exists.");
        ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length);
        if (failure != null)
            return failure;
        var item = new Detector { ID = data.id, Name = data.name, PortNumber = data.portNumber, SCID = data.controllerNumber, DetectorType = data.type, LinkID = data.linkId, LaneID = data.laneNumber, Position = data.position, Length = data.length };
        var command = new ChangeCommand("Add detector " + FormatId(data.id));
        command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
        ValidationResult result = CommitWithResult(command, item);
        detectorType = data.type;
        return result;
    }

    internal ValidationResult Apply(long id, DetectorData data)
    {
        Detector item;
        if (network.Detectors == null || !network.Detectors.TryGetValue(id, out item))
            return ValidationResult.Invalid("Detector " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.Detectors, id, data.id, "Detector") ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Edit detector " + FormatId(id));
        AddRenumber(command, network.Detectors, item, id, data.id, value => item.ID = value);
        command.AddValueChange(value => item.Name = value, item.Name, data.name);
        command.AddValueChange(value => item.PortNumber = value, item.PortNumber, data.portNumber);
        command.AddValueChange(value => item.SCID = value, item.SCID, data.controllerNumber);
        command.AddValueChange(value => item.DetectorType = value, item.DetectorType, data.type);
        command.AddValueChange(value => item.LinkID = value, item.LinkID, data.linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, data.laneNumber);
        command.AddValueChange(value => item.Position = value, item.Position, data.position);
        command.AddValueChange(value => item.Length = value, item.Length, data.length);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// A new measurement from one link position to another under the next free number.
    /// </summary>
    internal TravelTimeData CreateTravelTimeData(long startLinkId, double startPosition, long endLinkId, double endPosition)
    {
        return new TravelTimeData { id = NextId(network.TravelTimeMeasurements), startLinkId = startLinkId, startPosition = startPosition, endLinkId = endLinkId, endPosition = endPosition };
    }

    internal TravelTimeData ToTravelTimeData(TravelTimeMeasurement item)
    {
        return new TravelTimeData { id = item.ID, name = item.Name ?? string.Empty, startLinkId = item.StartLinkID, startPosition = item.StartLinkPos, endLinkId = item.EndLinkID, endPosition = item.EndLinkPos };
    }

    /// <summary>
    /// Adds the measurement as one command, under the checks of AddTravelTimeMeasurements.
    /// </summary>
    internal ValidationResult AddTravelTime(TravelTimeData data)
    {
        ValidationResult failure = AddTravelTimeMeasurements(new[] { data });
        if (failure != null)
            return failure;
        return ValidationResult.Valid(GetEventLog().GetUndoDescription(), network.TravelTimeMeasurements[data.id]);
    }

    internal ValidationResult Apply(long id, TravelTimeData data)
    {
        TravelTimeMeasurement item;
        if (network.TravelTimeMeasurements == null || !network.TravelTimeMeasurements.TryGetValue(id, out item))
            return ValidationResult.Invalid("Travel time measurement " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.TravelTimeMeasurements, id, data.id, "Travel time measurement") ?? CheckLanePosition(data.startLinkId, 1, data.startPosition, 0d) ?? CheckLanePosition(data.endLinkId, 1, data.endPosition, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Edit travel time measurement " + FormatId(id));
        AddRenumber(command, network.TravelTimeMeasurements, item, id, data.id, value => item.ID = value);
        AddTravelTimeChanges(command, item, data);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// A new data collection point under the next free number; AddDataCollectionPoint adds it.
    /// </summary>
    internal VISSIMDataCollectionPoint CreateDataCollectionPoint(long linkId, int lane, double position)
    {
        return new VISSIMDataCollectionPoint { ID = NextId(network.DCPsDictionary), LinkID = linkId, LaneID = lane, Distance = position };
    }

    internal ValidationResult AddDataCollectionPoint(VISSIMDataCollectionPoint point)
    {
        ValidationResult failure = CheckLanePosition(point.LinkID, point.LaneID, point.Distance, 0d) ?? AddDataCollectionPoints(new[] { point }, new DataCollectionMeasurement[0]);
        if (failure != null)
            return failure;
        return ValidationResult.Valid(GetEventLog().GetUndoDescription(), point);
    }

    /// <summary>
    /// Deletes the points and the measurements that read them, answering valid on success.
    /// </summary>
    internal ValidationResult DeleteDataCollectionPoint(long id)
    {
        if (network.DCPsDictionary == null || !network.DCPsDictionary.ContainsKey(id))
            return ValidationResult.Invalid("Data collection point " + FormatId(id) + " does not exist.");
        ValidationResult failure = DeleteDataCollectionPoints(new[] { id });
        if (failure != null)
            return failure;
        return ValidationResult.Valid("Delete data collection point " + FormatId(id), null);
    }

    /// <summary>
    /// A queue counter lies across the whole link, at a distance, on no lane.
    /// </summary>
    internal LinkConnector CreateQueueCounter(long linkId, double position)
    {
        return new LinkConnector { ID = NextId(network.QueueCounters), LinkConnectorID = linkId, Distance = position };
    }

    internal ValidationResult AddQueueCounter(LinkConnector counter)
    {
        Dictionary<long, LinkConnector> items = network.QueueCounters ??= new Dictionary<long, LinkConnector>();
        if (items.ContainsKey(counter.ID))
            return ValidationResult.Invalid("Queue counter " + FormatId(counter.ID) + " already exists.");
        ValidationResult failure = CheckLanePosition(counter.LinkConnectorID, 1, counter.Distance, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Add queue counter " + FormatId(counter.ID));
        command.AddStep(() => items[counter.ID] = counter, () => items.Remove(counter.ID));
        return CommitWithResult(command, counter);
    }

    internal ValidationResult MoveQueueCounter(long id, long linkId, double position)
    {
        LinkConnector item;
        if (network.QueueCounters == null || !network.QueueCounters.TryGetValue(id, out item))
            return ValidationResult.Invalid("Queue counter " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, 1, position, 0d);
        if (failure != null)
            return failure;
        var command = new ChangeCommand("Move queue counter " + FormatId(id));
        command.AddValueChange(value => item.LinkConnectorID = value, item.LinkConnectorID, linkId);
        command.AddValueChange(value => item.Distance = value, item.Distance, position);
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// Adds the measurement the travel time dialog gave back.
    /// </summary>
    internal ValidationResult Apply(TravelTimeData data)
    {
        return AddTravelTime(data);
    }

    /// <summary>
    /// Null when the measurement can be stored under its number (a measurement other than
    /// exceptId may not hold it) with both ends on existing links; otherwise the reason.
    /// </summary>
    internal string ValidateTravelTime(TravelTimeData data, long exceptId)
    {
        if (data.id <= 0L)
            return "Travel time measurement number " + FormatId(data.id) + " is not valid.";
        if (data.id != exceptId && network.TravelTimeMeasurements != null && network.TravelTimeMeasurements.ContainsKey(data.id))
            return "Travel time measurement " + FormatId(data.id) + " already exists.";
        return CheckLanePosition(data.startLinkId, 1, data.startPosition, 0d)?.GetMessage()
            ?? CheckLanePosition(data.endLinkId, 1, data.endPosition, 0d)?.GetMessage();
    }

    /// <summary>
    /// The links and connectors from the start link to the end link, both included, along the
    /// network's shortest path; null, with the reason, when the end can't be reached. On one link
    /// the path is that link alone when the end distance lies on it.
    /// </summary>
    internal List<long> FindLinkPath(long startLinkId, long endLinkId, double endDistance, out string message)
    {
        message = null;
        LinkModel start = network.GetRoad(startLinkId);
        LinkModel end = network.GetRoad(endLinkId);
        if (start == null || end == null)
        {
            message = "Link or connector " + FormatId(start == null ? startLinkId : endLinkId) + " does not exist.";
            return null;
        }
        if (endDistance < 0d || endDistance > end.Length)
        {
            message = "Position " + endDistance.ToString(CultureInfo.InvariantCulture) + " is not on link or connector " + FormatId(endLinkId) + ".";
            return null;
        }
        if (startLinkId == endLinkId)
            return new List<long> { startLinkId };
        List<long> path = network.FindShortestPathBetweenElements(startLinkId, null, null, endLinkId, true, string.Empty, null)?.Path;
        if (path == null || path.Count == 0)
        {
            message = "No path leads from link " + FormatId(startLinkId) + " to link " + FormatId(endLinkId) + ".";
            return null;
        }
        path = path.ToList();
        if (path[0] != startLinkId)
            path.Insert(0, startLinkId);
        if (path[path.Count - 1] != endLinkId)
            path.Add(endLinkId);
        return path;
    }

    /// <summary>
    /// The measurement's path from its start to its end position, with its length: the rest of
    /// the start link, the inner links and connectors, and the end link up to the end position.
    /// On one link the end must lie after the start.
    /// </summary>
    internal List<long> FindRoute(TravelTimeData data, out double length, out string message)
    {
        length = 0d;
        if (data.startLinkId == data.endLinkId && data.endPosition < data.startPosition)
        {
            message = "The end lies before the start on link " + FormatId(data.startLinkId) + ".";
            return null;
        }
        List<long> path = FindLinkPath(data.startLinkId, data.endLinkId, data.endPosition, out message);
        if (path == null)
            return null;
        if (path.Count == 1)
        {
            length = data.endPosition - data.startPosition;
            return path;
        }
        length = network.GetRoad(data.startLinkId).Length - data.startPosition + data.endPosition;
        for (int i = 1; i < path.Count - 1; i++)
            length += network.GetRoad(path[i])?.Length ?? 0d;
        return path;
    }

    /// <summary>
    /// The public transport stops that lie on the path, in path order and by position on each
    /// link; on the last link only those before the end distance.
    /// </summary>
    internal IEnumerable<LaneRecord> GetLanePositions(List<long> path, double endDistance)
    {
        if (network.BusStopDictionary == null || path == null)
            return Enumerable.Empty<LaneRecord>();
        var stops = new List<LaneRecord>();
        for (int i = 0; i < path.Count; i++)
        {
            bool last = i == path.Count - 1;
            long linkId = path[i];
            stops.AddRange(network.BusStopDictionary.Values.Where(stop => stop.LinkID == linkId && (!last || stop.Position <= endDistance)).OrderBy(stop => stop.Position));
        }
        return stops;
    }

    /// <summary>
    /// Takes back the newest edit of the history on the network, when the network still is as
    /// that edit left it.
    /// </summary>
    internal ValidationResult Undo()
    {
        if (!GetEventLog().HasUndo())
            return ValidationResult.Invalid("There is nothing to undo.");
        ChangeCommand command = GetEventLog().PeekUndo() as ChangeCommand;
        if (command == null || !command.CanRevert(network))
            return ValidationResult.Invalid("The last edit can't be undone: the network has changed since.");
        command.Revert(network);
        GetEventLog().Undo();
        return ValidationResult.Valid("Undo: " + command.Description, null);
    }

    /// <summary>
    /// Applies the newest undone edit again, when the network still is as before that edit.
    /// </summary>
    internal ValidationResult Redo()
    {
        if (!GetEventLog().HasRedo())
            return ValidationResult.Invalid("There is nothing to redo.");
        ChangeCommand command = GetEventLog().PeekRedo() as ChangeCommand;
        if (command == null || !command.CanApply(network))
            return ValidationResult.Invalid("The edit can't be redone: the network has changed since.");
        command.Apply(network);
        GetEventLog().Redo();
        return ValidationResult.Valid("Redo: " + command.Description, null);
    }

    /// <summary>
    /// Gives the section a new outline; description names the edit in the history.
    /// </summary>
    internal ValidationResult SaveSection(long id, IList<Point> points, string description)
    {
        MapElement item;
        if (network.Sections == null || !network.Sections.TryGetValue(id, out item))
            return ValidationResult.Invalid("Section " + FormatId(id) + " does not exist.");
        return SaveOutline(points, description, item, item.Points, value => item.Points = value);
    }

    internal ValidationResult SaveObstacle(long id, IList<Point> points, string description)
    {
        ElevatedObstacle item;
        if (network.Obstacles == null || !network.Obstacles.TryGetValue(id, out item))
            return ValidationResult.Invalid("Obstacle " + FormatId(id) + " does not exist.");
        return SaveOutline(points, description, item, item.Points, value => item.Points = value);
    }

    internal ValidationResult SaveNode(long id, IList<Point> points, string description)
    {
        Intersection item;
        if (network.Nodes == null || !network.Nodes.TryGetValue(id, out item))
            return ValidationResult.Invalid("Node " + FormatId(id) + " does not exist.");
        return SaveOutline(points, description, item, item.Points, value => item.Points = value);
    }

    /// <summary>
    /// An outline is a closed polygon, so it needs at least three points.
    /// </summary>
    private ValidationResult SaveOutline(IList<Point> points, string description, object item, List<Point> oldPoints, Action<List<Point>> setPoints)
    {
        if (points == null || points.Count < 3)
            return ValidationResult.Invalid("An outline needs at least 3 points.");
        var command = new ChangeCommand(string.IsNullOrEmpty(description) ? "Change outline" : description);
        command.AddValueChange(setPoints, oldPoints, points.ToList());
        return CommitWithResult(command, item);
    }

    /// <summary>
    /// Adds a route to the static routing decision, from the decision to the distance on the end
    /// link, through the via links in order when there are any. The route takes the next free
    /// number and the relative flow 1 in every time interval the decision's routes use (or the
    /// network's static routing intervals, or from 0).
    /// </summary>
    internal ValidationResult AddRoute(long decisionId, long endLinkId, double endDistance, IList<long> viaLinkIds)
    {
        VehicleInput2 decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        if (endLinkId == decision.StartLinkID && endDistance <= decision.StartDistance)
            return ValidationResult.Invalid("The route's end lies before its decision on link " + FormatId(endLinkId) + ".");
        var stops = new List<long>();
        if (viaLinkIds != null)
            stops.AddRange(viaLinkIds);
        stops.Add(endLinkId);
        var path = new List<long> { decision.StartLinkID };
        foreach (long stop in stops)
        {
            LinkModel stopLink = network.GetRoad(stop);
            string message;
            List<long> leg = FindLinkPath(path[path.Count - 1], stop, stop == endLinkId ? endDistance : (stopLink?.Length ?? 0d), out message);
            if (leg == null)
                return ValidationResult.Invalid(message);
            path.AddRange(leg.Skip(1));
        }
        SortedDictionary<long, RouteChoice> routes = decision.Routes;
        List<int> times = routes.Values.SelectMany(route => route.Fractions.Keys).Distinct().OrderBy(time => time).ToList();
        if (times.Count == 0)
            times = (network.StaticRoutingStartTimes ?? new List<int>()).ToList();
        if (times.Count == 0)
            times.Add(0);
        long id = routes.Count == 0 ? 1L : routes.Keys.Max() + 1L;
        var added = new RouteChoice
        {
            ID = id,
            RouteDecisionID = decision.ID,
            StartLinkID = decision.StartLinkID,
            StartDistance = decision.StartDistance,
            EndLinkID = endLinkId,
            EndDistance = endDistance,
            ComponentLinkConnector = path.Count > 1 ? path.Skip(1).Take(path.Count - 2).ToList() : new List<long>()
        };
        foreach (int time in times)
            added.Fractions[time] = 1d;
        var command = new ChangeCommand("Add route " + FormatId(decisionId) + "-" + FormatId(id));
        command.AddStep(() => routes[id] = added, () => routes.Remove(id));
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return CommitWithResult(command, added);
    }

    /// <summary>
    /// A new public transport line from the start link to the distance on the end link, under the
    /// next free number.
    /// </summary>
    internal TravelRouteData CreateRouteRequest(long startLinkId, long endLinkId, double endDistance)
    {
        return new TravelRouteData { id = NextId(network.BusLineDictionary), startLinkId = startLinkId, endLinkId = endLinkId, endDistance = endDistance };
    }

    internal TravelRouteData CreateRequestFromLine(VehicleRoute line)
    {
        return new TravelRouteData
        {
            id = line.ID,
            name = line.Name ?? string.Empty,
            startLinkId = line.StartLinkID,
            endLinkId = line.EndLinkID,
            endDistance = line.EndDistance,
            vehicleTypeId = line.VehicleType,
            priority = line.Priority,
            weight = line.Weight,
            occupancy = line.Kind,
            factor = line.Scale,
            mode = line.Description,
            scaleSettings = line.Departures.Select(CloneScaleSetting).ToList(),
            stopEntries = line.Stops?.Select(CloneRunParameters).ToList()
        };
    }

    /// <summary>
    /// Adds the line along the shortest path from its start link to its end.
    /// </summary>
    internal ValidationResult ExecuteRequest(TravelRouteData data)
    {
        Dictionary<long, VehicleRoute> lines = network.BusLineDictionary ??= new Dictionary<long, VehicleRoute>();
        if (lines.ContainsKey(data.id))
            return ValidationResult.Invalid("Public transport line " + FormatId(data.id) + " already exists.");
        string message;
        List<long> path = FindLinkPath(data.startLinkId, data.endLinkId, data.endDistance, out message);
        if (path == null)
            return ValidationResult.Invalid(message);
        var line = new VehicleRoute { ID = data.id };
        SetLine(line, data, path);
        var command = new ChangeCommand("Add public transport line " + FormatId(data.id));
        command.AddStep(() => lines[line.ID] = line, () => lines.Remove(line.ID));
        return CommitWithResult(command, line);
    }

    /// <summary>
    /// Adds the line the line dialog gave back.
    /// </summary>
    internal ValidationResult Apply(TravelRouteData data)
    {
        return ExecuteRequest(data);
    }

    /// <summary>
    /// Edits the line; its path is found again from its (new) start to its (new) end.
    /// </summary>
    internal ValidationResult Apply(long id, TravelRouteData data)
    {
        VehicleRoute line;
        if (network.BusLineDictionary == null || !network.BusLineDictionary.TryGetValue(id, out line))
            return ValidationResult.Invalid("Public transport line " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.BusLineDictionary, id, data.id, "Public transport line");
        if (failure != null)
            return failure;
        string message;
        List<long> path = FindLinkPath(data.startLinkId, data.endLinkId, data.endDistance, out message);
        if (path == null)
            return ValidationResult.Invalid(message);
        VehicleRoute before = new VehicleRoute();
        SetLine(before, CreateRequestFromLine(line), line.Path);
        var command = new ChangeCommand("Edit public transport line " + FormatId(id));
        AddRenumber(command, network.BusLineDictionary, line, id, data.id, value => line.ID = value);
        command.AddStep(() => SetLine(line, data, path), () => SetLine(line, CreateRequestFromLine(before), before.Path));
        return CommitWithResult(command, line);
    }

    /// <summary>
    /// Moves the start (isStart: a line starts at the beginning of its start link, so only the
    /// link counts) or the end of the line, and finds its path again.
    /// </summary>
    internal ValidationResult MoveBusLineEnd(long id, bool isStart, long linkId, double distance)
    {
        VehicleRoute line;
        if (network.BusLineDictionary == null || !network.BusLineDictionary.TryGetValue(id, out line))
            return ValidationResult.Invalid("Public transport line " + FormatId(id) + " does not exist.");
        TravelRouteData data = CreateRequestFromLine(line);
        if (isStart)
        {
            data.startLinkId = linkId;
        }
        else
        {
            data.endLinkId = linkId;
            data.endDistance = distance;
        }
        return Apply(id, data);
    }

    /// <summary>
    /// Writes the data's values and the path (start link, inner links and connectors, end link)
    /// into the line; the number stays.
    /// </summary>
    private static void SetLine(VehicleRoute line, TravelRouteData data, List<long> path)
    {
        line.Name = data.name;
        line.StartLinkID = data.startLinkId;
        line.EndLinkID = data.endLinkId;
        line.EndDistance = data.endDistance;
        line.ComponentLinkConnector = path.Count > 1 ? path.Skip(1).Take(path.Count - 2).ToList() : new List<long>();
        line.VehicleType = data.vehicleTypeId;
        line.Priority = data.priority;
        line.Weight = data.weight;
        line.Kind = data.occupancy;
        line.Scale = data.factor;
        line.Description = data.mode;
        line.Departures = data.scaleSettings.Select(CloneScaleSetting).ToList();
        line.Stops = data.stopEntries?.Select(CloneRunParameters).ToList() ?? new List<RunParameters>();
    }

    /// <summary>
    /// How far the position (distance on the link) lies along the route from its routing
    /// decision; null when the link is not on the route or the position lies before the decision.
    /// </summary>
    internal double? ComputeRouteDistance(long decisionId, RouteChoice route, long linkId, double distance)
    {
        VehicleInput2 decision;
        if (route == null || network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return null;
        List<long> path = VISSIMNetwork.GetStaticRouteSequence(decision.StartLinkID, route.ComponentLinkConnector, route.EndLinkID);
        double covered = -decision.StartDistance;
        foreach (long id in path)
        {
            if (id == linkId && covered + distance >= 0d)
                return covered + distance;
            covered += network.GetRoad(id)?.Length ?? 0d;
        }
        return null;
    }

    /// <summary>
    /// A route distance as FormatLength writes it; empty when there is none.
    /// </summary>
    internal string FormatRouteDistance(double? distance)
    {
        return distance.HasValue ? FormatLength(distance.Value) : string.Empty;
    }

    /// <summary>
    /// Adds a conflict marker at the end of the priority rule's markers, with a new rule's gap,
    /// clearance and speed settings.
    /// </summary>
    internal ValidationResult AddConflictMarker(long ruleId, long linkId, int lane, double distance)
    {
        VISSIMPriorityRule rule;
        if (network.PriorityRules == null || !network.PriorityRules.TryGetValue(ruleId, out rule))
            return ValidationResult.Invalid("Priority rule " + FormatId(ruleId) + " does not exist.");
        ValidationResult failure = CheckLanePosition(linkId, lane, distance, 0d);
        if (failure != null)
            return failure;
        var defaults = new PriorityRuleData();
        var marker = new VISSIMConflictMarker
        {
            PriorityRuleID = ruleId,
            LinkID = linkId,
            LaneID = lane,
            Position = distance,
            MinGapTime = defaults.minGapTime,
            MinClearance = defaults.minClearance,
            MaxSpeed = defaults.maxSpeed,
            LookBeyondRedSignal = defaults.lookBeyondRedSignal
        };
        List<VISSIMConflictMarker> markers = rule.ConflictMarkers;
        var command = new ChangeCommand("Add conflict marker to priority rule " + FormatId(ruleId));
        command.AddStep(() => markers.Add(marker), () => markers.Remove(marker));
        TrackObjects(command, new object[] { rule });
        return CommitWithResult(command, marker);
    }

    /// <summary>
    /// Moves the priority rule's conflict marker at the index (0-based) to the lane position.
    /// </summary>
    internal ValidationResult MoveConflictMarker(long ruleId, int index, long linkId, int lane, double distance)
    {
        VISSIMPriorityRule rule;
        if (network.PriorityRules == null || !network.PriorityRules.TryGetValue(ruleId, out rule))
            return ValidationResult.Invalid("Priority rule " + FormatId(ruleId) + " does not exist.");
        if (index < 0 || index >= rule.ConflictMarkers.Count)
            return ValidationResult.Invalid("Priority rule " + FormatId(ruleId) + " has no conflict marker " + (index + 1).ToString(CultureInfo.InvariantCulture) + ".");
        ValidationResult failure = CheckLanePosition(linkId, lane, distance, 0d);
        if (failure != null)
            return failure;
        VISSIMConflictMarker marker = rule.ConflictMarkers[index];
        var command = new ChangeCommand("Move conflict marker of priority rule " + FormatId(ruleId));
        command.AddValueChange(value => marker.LinkID = value, marker.LinkID, linkId);
        command.AddValueChange(value => marker.LaneID = value, marker.LaneID, lane);
        command.AddValueChange(value => marker.Position = value, marker.Position, distance);
        TrackObjects(command, new object[] { rule });
        return CommitWithResult(command, marker);
    }

    /// <summary>
    /// Removes the priority rule's conflict marker at the index (0-based); a rule keeps at least
    /// one marker (DeletePriorityRules removes the rule).
    /// </summary>
    internal ValidationResult DeleteConflictMarker(long ruleId, int index)
    {
        VISSIMPriorityRule rule;
        if (network.PriorityRules == null || !network.PriorityRules.TryGetValue(ruleId, out rule))
            return ValidationResult.Invalid("Priority rule " + FormatId(ruleId) + " does not exist.");
        if (index < 0 || index >= rule.ConflictMarkers.Count)
            return ValidationResult.Invalid("Priority rule " + FormatId(ruleId) + " has no conflict marker " + (index + 1).ToString(CultureInfo.InvariantCulture) + ".");
        if (rule.ConflictMarkers.Count == 1)
            return ValidationResult.Invalid("The last conflict marker of priority rule " + FormatId(ruleId) + " can only go with the rule.");
        var command = new ChangeCommand("Delete conflict marker of priority rule " + FormatId(ruleId));
        command.RemoveItem(rule.ConflictMarkers, rule.ConflictMarkers[index]);
        return CommitWithResult(command, rule);
    }

    /// <summary>
    /// A new priority rule under the next free number: its stop line at the first lane position,
    /// and one conflict marker (toMarkerIndex -1: a new one) at the second.
    /// </summary>
    internal PriorityRuleData CreatePriorityRule(long linkId, int lane, double position, long toLinkId, int toLane, double toPosition)
    {
        return new PriorityRuleData { routeLinkId = NextId(network.PriorityRules), linkId = linkId, laneNumber = lane, position = position, toLinkId = toLinkId, toLaneNumber = toLane, toPosition = toPosition };
    }

    /// <summary>
    /// The rule with its conflict marker at the index (0-based) as the "to" part.
    /// </summary>
    internal PriorityRuleData ToRecord(VISSIMPriorityRule rule, int markerIndex)
    {
        var data = new PriorityRuleData
        {
            routeLinkId = rule.ID,
            routeName = rule.Name ?? string.Empty,
            linkId = rule.LinkID,
            laneNumber = rule.LaneID,
            position = rule.Position,
            fromVehicleSelection = rule.AffectDrivingDirection,
            fromAllVehicleTypes = rule.AllVehicleTypes,
            fromVehicleClasses = rule.VehicleClasses.ToList(),
            referenceId = rule.SignalControllerID,
            secondaryId = rule.SignalGroupID,
            column = rule.SignalState
        };
        if (markerIndex >= 0 && markerIndex < rule.ConflictMarkers.Count)
        {
            VISSIMConflictMarker marker = rule.ConflictMarkers[markerIndex];
            data.toMarkerIndex = markerIndex;
            data.toLinkId = marker.LinkID;
            data.toLaneNumber = marker.LaneID;
            data.toPosition = marker.Position;
            data.toVehicleSelection = marker.EffectDrivingDirection;
            data.toAllVehicleTypes = marker.AllVehicleTypes;
            data.toVehicleClasses = marker.VehicleClasses.ToList();
            data.minGapTime = marker.MinGapTime;
            data.minClearance = marker.MinClearance;
            data.maxSpeed = marker.MaxSpeed;
            data.lookBeyondRedSignal = marker.LookBeyondRedSignal;
        }
        return data;
    }

    /// <summary>
    /// Adds the priority rule with its one conflict marker.
    /// </summary>
    internal ValidationResult Apply(PriorityRuleData data)
    {
        Dictionary<long, VISSIMPriorityRule> rules = network.PriorityRules ??= new Dictionary<long, VISSIMPriorityRule>();
        if (rules.ContainsKey(data.routeLinkId))
            return ValidationResult.Invalid("Priority rule " + FormatId(data.routeLinkId) + " already exists.");
        ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d) ?? CheckLanePosition(data.toLinkId, data.toLaneNumber, data.toPosition, 0d);
        if (failure != null)
            return failure;
        var rule = new VISSIMPriorityRule { ID = data.routeLinkId };
        SetRule(rule, data);
        var marker = new VISSIMConflictMarker { PriorityRuleID = rule.ID };
        SetMarker(marker, data);
        rule.ConflictMarkers.Add(marker);
        var command = new ChangeCommand("Add priority rule " + FormatId(rule.ID));
        command.AddStep(() => rules[rule.ID] = rule, () => rules.Remove(rule.ID));
        return CommitWithResult(command, rule);
    }

    /// <summary>
    /// Edits the priority rule and its conflict marker at toMarkerIndex; with no such marker the
    /// "to" part is added as a new marker.
    /// </summary>
    internal ValidationResult Apply(long id, PriorityRuleData data)
    {
        VISSIMPriorityRule rule;
        if (network.PriorityRules == null || !network.PriorityRules.TryGetValue(id, out rule))
            return ValidationResult.Invalid("Priority rule " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.PriorityRules, id, data.routeLinkId, "Priority rule") ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d) ?? CheckLanePosition(data.toLinkId, data.toLaneNumber, data.toPosition, 0d);
        if (failure != null)
            return failure;
        int index = data.toMarkerIndex;
        bool newMarker = index < 0 || index >= rule.ConflictMarkers.Count;
        PriorityRuleData before = ToRecord(rule, newMarker ? -1 : index);
        var command = new ChangeCommand("Edit priority rule " + FormatId(id));
        AddRenumber(command, network.PriorityRules, rule, id, data.routeLinkId, value => rule.ID = value);
        command.AddStep(() => SetRule(rule, data), () => SetRule(rule, before));
        if (newMarker)
        {
            var marker = new VISSIMConflictMarker();
            SetMarker(marker, data);
            command.AddStep(() => rule.ConflictMarkers.Add(marker), () => rule.ConflictMarkers.Remove(marker));
        }
        else
        {
            VISSIMConflictMarker marker = rule.ConflictMarkers[index];
            command.AddStep(() => SetMarker(marker, data), () => SetMarker(marker, before));
        }
        command.AddStep(() => rule.ConflictMarkers.ForEach(item => item.PriorityRuleID = rule.ID), () => rule.ConflictMarkers.ForEach(item => item.PriorityRuleID = rule.ID));
        return CommitWithResult(command, rule);
    }

    private static void SetRule(VISSIMPriorityRule rule, PriorityRuleData data)
    {
        rule.Name = data.routeName;
        rule.LinkID = data.linkId;
        rule.LaneID = data.laneNumber;
        rule.Position = data.position;
        rule.AffectDrivingDirection = data.fromVehicleSelection;
        rule.AllVehicleTypes = data.fromAllVehicleTypes;
        rule.VehicleClasses = data.fromVehicleClasses.ToList();
        rule.SignalControllerID = data.referenceId;
        rule.SignalGroupID = data.secondaryId;
        rule.SignalState = data.column;
    }

    private static void SetMarker(VISSIMConflictMarker marker, PriorityRuleData data)
    {
        marker.LinkID = data.toLinkId;
        marker.LaneID = data.toLaneNumber;
        marker.Position = data.toPosition;
        marker.EffectDrivingDirection = data.toVehicleSelection;
        marker.AllVehicleTypes = data.toAllVehicleTypes;
        marker.VehicleClasses = data.toVehicleClasses.ToList();
        marker.MinGapTime = data.minGapTime;
        marker.MinClearance = data.minClearance;
        marker.MaxSpeed = data.maxSpeed;
        marker.LookBeyondRedSignal = data.lookBeyondRedSignal;
    }

    /// <summary>
    /// A new obstacle under the next free number (display type 51, level 1), for its dialog.
    /// </summary>
    internal SignalData CreateObstacle()
    {
        return new SignalData { id = NextId(network.Obstacles) };
    }

    internal SignalData ToRecord(ElevatedObstacle item)
    {
        return new SignalData { id = item.ID, name = item.Name ?? string.Empty, laneNumber = item.Level, typeCode = item.DisplayTypeID, position = item.Height, length = item.ZOffsetB, height = item.ObstacleDistance };
    }

    /// <summary>
    /// Adds the obstacle with the drawn outline.
    /// </summary>
    internal ValidationResult Apply(IList<Point> points, SignalData data)
    {
        Dictionary<long, ElevatedObstacle> items = network.Obstacles ??= new Dictionary<long, ElevatedObstacle>();
        if (items.ContainsKey(data.id))
            return ValidationResult.Invalid("Obstacle " + FormatId(data.id) + " already exists.");
        if (points == null || points.Count < 3)
            return ValidationResult.Invalid("An outline needs at least 3 points.");
        var item = new ElevatedObstacle { ID = data.id, Points = points.ToList() };
        SetObstacle(item, data);
        var command = new ChangeCommand("Add obstacle " + FormatId(data.id));
        command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
        return CommitWithResult(command, item);
    }

    internal ValidationResult Apply(long id, SignalData data)
    {
        ElevatedObstacle item;
        if (network.Obstacles == null || !network.Obstacles.TryGetValue(id, out item))
            return ValidationResult.Invalid("Obstacle " + FormatId(id) + " does not exist.");
        ValidationResult failure = CheckRenumber(network.Obstacles, id, data.id, "Obstacle");
        if (failure != null)
            return failure;
        SignalData before = ToRecord(item);
        var command = new ChangeCommand("Edit obstacle " + FormatId(id));
        AddRenumber(command, network.Obstacles, item, id, data.id, value => item.ID = value);
        command.AddStep(() => SetObstacle(item, data), () => SetObstacle(item, before));
        return CommitWithResult(command, item);
    }

    private static void SetObstacle(ElevatedObstacle item, SignalData data)
    {
        item.Name = data.name;
        item.Level = data.laneNumber;
        item.DisplayTypeID = data.typeCode;
        item.Height = data.position;
        item.ZOffsetB = data.length;
        item.ObstacleDistance = data.height;
    }

    /// <summary>
    /// Adds a section with the drawn outline under the next free number.
    /// </summary>
    internal ValidationResult AddSection(IList<Point> points)
    {
        Dictionary<long, MapElement> items = network.Sections ??= new Dictionary<long, MapElement>();
        if (points == null || points.Count < 3)
            return ValidationResult.Invalid("An outline needs at least 3 points.");
        var item = new MapElement { ID = NextId(items), Points = points.ToList() };
        var command = new ChangeCommand("Add section " + FormatId(item.ID));
        command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
        return CommitWithResult(command, item);
    }

    internal ValidationResult DeleteObstacles(IEnumerable<long> ids)
    {
        return DeleteEntries(network.Obstacles, ids, "obstacle");
    }

    internal ValidationResult DeleteSections(IEnumerable<long> ids)
    {
        return DeleteEntries(network.Sections, ids, "section");
    }

    internal ValidationResult DeleteNodes(IEnumerable<long> ids)
    {
        return DeleteEntries(network.Nodes, ids, "node");
    }

    private static long NextId<T>(Dictionary<long, T> items)
    {
        return items == null || items.Count == 0 ? 1L : items.Keys.Max() + 1L;
    }

    /// <summary>
    /// An object may take a new number only when no other object of its kind holds it.
    /// </summary>
    private static ValidationResult CheckRenumber<T>(Dictionary<long, T> items, long id, long newId, string kind)
    {
        if (newId != id && items.ContainsKey(newId))
            return ValidationResult.Invalid(kind + " " + FormatId(newId) + " already exists.");
        if (newId <= 0L)
            return ValidationResult.Invalid(kind + " number " + FormatId(newId) + " is not valid.");
        return null;
    }

    /// <summary>
    /// Moves the object to its new key and number; nothing when the number stays.
    /// </summary>
    private static void AddRenumber<T>(ChangeCommand command, Dictionary<long, T> items, T item, long id, long newId, Action<long> setId)
    {
        if (newId == id)
            return;
        // The old number is tracked with the edited object; the new one is tracked here.
        if (item is INumberedItem numbered && ConflictMarkerRules.FindByIdentity(numbered) is RuleBase rule)
            command.GetLinkSet().AddVehicleTypeFilter(rule, new[] { newId });
        command.AddStep(() => { items.Remove(id); setId(newId); items[newId] = item; }, () => { items.Remove(newId); setId(id); items[id] = item; });
    }

    /// <summary>
    /// Removes the entries under the ids from the dictionary as one command; an id with no entry
    /// changes nothing.
    /// </summary>
    private ValidationResult DeleteEntries<T>(Dictionary<long, T> items, IEnumerable<long> ids, string kind)
    {
        List<long> wanted = ids.ToList();
        foreach (long id in wanted)
        {
            if (items == null || !items.ContainsKey(id))
                return ValidationResult.Invalid(char.ToUpperInvariant(kind[0]) + kind.Substring(1) + " " + FormatId(id) + " does not exist.");
        }
        var command = new ChangeCommand(wanted.Count == 1 ? "Delete " + kind + " " + FormatId(wanted[0]) : "Delete " + kind + "s");
        foreach (long id in wanted)
            command.RemoveEntry(items, id);
        TrackObjects(command, wanted.Select(id => (object)items[id]));
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Commits the command, with the edited object queued for the edit tracker, and answers valid
    /// with its description and the edited object.
    /// </summary>
    private ValidationResult CommitWithResult(ChangeCommand command, object payload)
    {
        TrackObjects(command, new[] { payload });
        Commit(command);
        return ValidationResult.Valid(command.Description, payload);
    }

    /// <summary>
    /// The field changes of a stop sign edit, shared by the single edit and the browser's batch edit.
    /// </summary>
    private static void AddStopSignChanges(ChangeCommand command, VISSIMStopSign item, TimeIntervalData data)
    {
        command.AddValueChange(value => item.Name = value, item.Name, data.name);
        command.AddValueChange(value => item.LinkID = value, item.LinkID, data.linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, data.laneNumber);
        command.AddValueChange(value => item.Distance = value, item.Distance, data.position);
        command.AddValueChange(value => item.SignalControllerID = value, item.SignalControllerID, data.startTime);
        command.AddValueChange(value => item.SignalGroupID = value, item.SignalGroupID, data.endTime);
    }

    private static void AddPtStopChanges(ChangeCommand command, LaneRecord item, LinkData data)
    {
        command.AddValueChange(value => item.Name = value, item.Name, data.name);
        command.AddValueChange(value => item.LinkID = value, item.LinkID, data.linkId);
        command.AddValueChange(value => item.LaneID = value, item.LaneID, data.laneNumber);
        command.AddValueChange(value => item.Position = value, item.Position, data.position);
        command.AddValueChange(value => item.Length = value, item.Length, data.length);
    }

    private static void AddTravelTimeChanges(ChangeCommand command, TravelTimeMeasurement item, TravelTimeData data)
    {
        command.AddValueChange(value => item.Name = value, item.Name, data.name);
        command.AddValueChange(value => item.StartLinkID = value, item.StartLinkID, data.startLinkId);
        command.AddValueChange(value => item.StartLinkPos = value, item.StartLinkPos, data.startPosition);
        command.AddValueChange(value => item.EndLinkID = value, item.EndLinkID, data.endLinkId);
        command.AddValueChange(value => item.EndLinkPos = value, item.EndLinkPos, data.endPosition);
    }
}
