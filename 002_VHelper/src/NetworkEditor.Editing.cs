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
    /// A vehicle input stands once per time interval; every interval's entry of the input moves
    /// to the link. Vehicle inputs feed links, not connectors.
    /// </summary>
    internal ValidationResult MoveVehicleInput(long id, long linkId)
    {
        List<VehicleInput> entries = network.VehicleInputs?.Values.Where(input => input.ID == id).ToList() ?? new List<VehicleInput>();
        if (entries.Count == 0)
            return ValidationResult.Invalid("Vehicle input " + FormatId(id) + " does not exist.");
        LinkModel road = network.GetRoad(linkId);
        if (road == null || road is SegmentProfile)
            return ValidationResult.Invalid("Link " + FormatId(linkId) + " does not exist.");
        var command = new ChangeCommand("Move vehicle input " + FormatId(id));
        foreach (VehicleInput input in entries)
            command.AddValueChange(value => input.LinkID = value, input.LinkID, linkId);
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
        return CommitWithResult(command, null);
    }

    internal ValidationResult DeleteDecision(long decisionId)
    {
        VehicleInput2 decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        var command = new ChangeCommand("Delete static routing decision " + FormatId(decisionId));
        command.RemoveEntry(network.StaticRoutingDecisions, decisionId);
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
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Commits the command and answers valid with its description and the edited object.
    /// </summary>
    private ValidationResult CommitWithResult(ChangeCommand command, object payload)
    {
        Commit(command);
        return ValidationResult.Valid(command.Description, payload);
    }
}
