/*
 * The edits the network browser's table applies to many objects at once. Each one checks what it
 * addresses, records its changes as one ChangeCommand in the editor's history (so it can be
 * undone) and applies it. The result is never null: valid with the command's description, or
 * invalid saying why nothing was changed (the main window reads it).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal sealed partial class NetworkEditor
{
    /// <summary>
    /// update writes the wanted values into each stop sign's record (name, place, and startTime and
    /// endTime: the signal controller and signal group it is tied to, 0 for none) and returns
    /// whether the stop sign takes them; stop signs it leaves out get no step.
    /// </summary>
    internal ValidationResult ChangeStopSigns(IEnumerable<long> ids, string description, Func<VISSIMStopSign, TimeIntervalData, bool> update)
    {
        var command = new ChangeCommand(description);
        return AddBatchChanges(command, network.StopSigns, ids, "Stop sign", ToRecord, update,
            data => CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d), AddStopSignChanges)
            ?? CommitWithResult(command, null);
    }

    /// <summary>
    /// Sets the vehicle classes that may not change lanes to the left (leftSide) or to the right
    /// from each of the lanes (link or connector id, lane number); an empty list lifts the ban.
    /// </summary>
    internal ValidationResult Edit(List<Tuple<long, int>> lanes, bool leftSide, List<int> classes)
    {
        var command = new ChangeCommand(leftSide ? "Set no lane change to the left" : "Set no lane change to the right");
        List<int> wanted = classes.Distinct().OrderBy(value => value).ToList();
        foreach (Tuple<long, int> lane in lanes)
        {
            LinkModel road = network.GetRoad(lane.Item1);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(lane.Item1) + " does not exist.");
            if (lane.Item2 < 1 || lane.Item2 > road.NumofLanes)
                return ValidationResult.Invalid("Link " + FormatId(lane.Item1) + " has no lane " + lane.Item2.ToString(CultureInfo.InvariantCulture) + ".");
            LaneClosureSet set = leftSide ? road.NoLeftLaneChangeVehicleClassbyLane : road.NoRightLaneChangeVehicleClassbyLane;
            int number = lane.Item2;
            List<int> previous = set.GetClosures(number)?.ToList();
            command.AddStep(() => SetLaneClasses(set, number, wanted), () => SetLaneClasses(set, number, previous));
        }
        command.GetLinkSet().ExcludeIds(lanes.Select(lane => lane.Item1).Distinct().ToList());
        return CommitWithResult(command, null);
    }

    private static void SetLaneClasses(LaneClosureSet set, int lane, List<int> classes)
    {
        set.RemoveLane(lane);
        if (classes != null && classes.Count > 0)
            set.AddLaneClosures(lane, classes.ToList());
    }

    /// <summary>
    /// Gives each link or connector the name, without the spaces at its ends.
    /// </summary>
    internal ValidationResult ApplyNamedChanges(List<long> roadIds, string name)
    {
        string wanted = (name ?? string.Empty).Trim();
        var command = new ChangeCommand("Rename links");
        foreach (long id in roadIds)
        {
            LinkModel road = network.GetRoad(id);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => road.Name = value, road.Name, wanted);
        }
        command.GetLinkSet().ExcludeIds(roadIds.ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Gives each link or connector the display type.
    /// </summary>
    internal ValidationResult SetLinkDisplayType(List<long> roadIds, int displayTypeId)
    {
        var command = new ChangeCommand("Set display type");
        foreach (long id in roadIds)
        {
            LinkModel road = network.GetRoad(id);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => road.DisplayTypeID = value, road.DisplayTypeID, displayTypeId);
        }
        command.GetLinkSet().ExcludeIds(roadIds.ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Writes the text, as it is, into the user-defined attribute of that name of each link or
    /// connector; undoing removes an attribute that the link did not have before.
    /// </summary>
    internal ValidationResult Edit(List<long> roadIds, string attributeName, string text)
    {
        var command = new ChangeCommand("Set " + attributeName);
        foreach (long id in roadIds)
        {
            LinkModel road = network.GetRoad(id);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(id) + " does not exist.");
            Dictionary<string, string> attributes = road.UserDefinedAttributes ??= new Dictionary<string, string>();
            string previous;
            bool existed = attributes.TryGetValue(attributeName, out previous);
            command.AddStep(() => attributes[attributeName] = text, () =>
            {
                if (existed)
                    attributes[attributeName] = previous;
                else
                    attributes.Remove(attributeName);
            });
        }
        command.GetLinkSet().ExcludeIds(roadIds.ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Renames a static routing decision; the name is kept without the spaces at its ends.
    /// </summary>
    internal ValidationResult Edit(long decisionId, string name)
    {
        RoutingDecision decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        var command = new ChangeCommand("Rename static routing decision " + FormatId(decisionId));
        command.AddValueChange(value => decision.Name = value, decision.Name, (name ?? string.Empty).Trim());
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Sets the vehicle classes a static routing decision applies to: all vehicle types (the class
    /// list then holds the entry that AllVehTypes looks for) or the given classes.
    /// </summary>
    internal ValidationResult ApplyChanges(long decisionId, bool allVehicleTypes, List<int> classes)
    {
        RoutingDecision decision;
        if (network.StaticRoutingDecisions == null || !network.StaticRoutingDecisions.TryGetValue(decisionId, out decision))
            return ValidationResult.Invalid("Static routing decision " + FormatId(decisionId) + " does not exist.");
        List<string> wanted = allVehicleTypes
            ? new List<string> { RuntimeGuard.Lookup(1924407306) }
            : classes.Distinct().OrderBy(value => value).Select(value => value.ToString(CultureInfo.InvariantCulture)).ToList();
        var command = new ChangeCommand("Set vehicle classes of static routing decision " + FormatId(decisionId));
        command.AddValueChange(value => decision.VehicleClass = value, decision.VehicleClass, wanted);
        command.GetLinkSet().AddObject(NetworkFeature.StaticRouting);
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// Gives each link or connector the link behaviour type.
    /// </summary>
    internal ValidationResult SetLinkBehaviorType(List<long> roadIds, int behaviorTypeId)
    {
        var command = new ChangeCommand("Set link behavior type");
        foreach (long id in roadIds)
        {
            LinkModel road = network.GetRoad(id);
            if (road == null)
                return ValidationResult.Invalid("Link " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => road.LinkBehaviorTypeID = value, road.LinkBehaviorTypeID, behaviorTypeId);
        }
        command.GetLinkSet().ExcludeIds(roadIds.ToList());
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// update writes the wanted values into each travel time measurement's record and returns
    /// whether the measurement takes them; measurements it leaves out get no step.
    /// </summary>
    internal ValidationResult ChangeTravelTimeMeasurements(IEnumerable<long> ids, string description, Func<TravelTimeMeasurement, TravelTimeData, bool> update)
    {
        var command = new ChangeCommand(description);
        return AddBatchChanges(command, network.TravelTimeMeasurements, ids, "Travel time measurement", ToTravelTimeData, update,
            data => CheckLanePosition(data.startLinkId, 1, data.startPosition, 0d) ?? CheckLanePosition(data.endLinkId, 1, data.endPosition, 0d), AddTravelTimeChanges)
            ?? CommitWithResult(command, null);
    }

    /// <summary>
    /// update writes the wanted values into each public transport stop's record and returns
    /// whether the stop takes them; stops it leaves out get no step.
    /// </summary>
    internal ValidationResult ChangePtStops(IEnumerable<long> ids, string description, Func<LaneRecord, LinkData, bool> update)
    {
        var command = new ChangeCommand(description);
        return AddBatchChanges(command, network.BusStopDictionary, ids, "Public transport stop", ToRecord, update,
            data => CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length), AddPtStopChanges)
            ?? CommitWithResult(command, null);
    }

    internal ValidationResult RenameDetectors(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.Detectors, ids, name, "Detector", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameReducedSpeedAreas(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.RSAs, ids, name, "Reduced speed area", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameVehicleAttributeDecisions(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.VehicleAttributeDecisions, ids, name, "Vehicle attribute decision", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameParkingLots(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.ParkingLots, ids, name, "Parking lot", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameDesiredSpeedDecisions(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.DesiredSpeedDecisions, ids, name, "Desired speed decision", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenamePriorityRules(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.PriorityRules, ids, name, "Priority rule", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameQueueCounters(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.QueueCounters, ids, name, "Queue counter", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameSections(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.Sections, ids, name, "Section", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameObstacles(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.Obstacles, ids, name, "Obstacle", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameBusLines(IEnumerable<long> ids, string name)
    {
        return RenameEntries(network.BusLineDictionary, ids, name, "Public transport line", item => item.Name, (item, value) => item.Name = value);
    }

    internal ValidationResult RenameSignalHeads(IEnumerable<long> ids, string name)
    {
        Dictionary<long, VISSIMSignalHead> heads = new Dictionary<long, VISSIMSignalHead>();
        foreach (VISSIMSignalHead head in network.AllSignalHeads)
            heads[head.ID] = head;
        return RenameEntries(heads, ids, name, "Signal head", item => item.Name, (item, value) => item.Name = value);
    }

    /// <summary>
    /// The batch edit shared by the Change* methods: each item's record goes through update, and an
    /// item update takes is checked and gets its field changes in command. Returns the first failure
    /// (an unknown id, or a record the check rejects), else null.
    /// </summary>
    private ValidationResult AddBatchChanges<TItem, TData>(ChangeCommand command, Dictionary<long, TItem> items, IEnumerable<long> ids, string kind, Func<TItem, TData> toRecord, Func<TItem, TData, bool> update, Func<TData, ValidationResult> check, Action<ChangeCommand, TItem, TData> addChanges)
    {
        foreach (long id in ids)
        {
            TItem item;
            if (items == null || !items.TryGetValue(id, out item))
                return ValidationResult.Invalid(kind + " " + FormatId(id) + " does not exist.");
            TData data = toRecord(item);
            if (!update(item, data))
                continue;
            ValidationResult failure = check(data);
            if (failure != null)
                return failure;
            addChanges(command, item, data);
            TrackObjects(command, new object[] { item });
        }
        return null;
    }

    /// <summary>
    /// Gives each of the keyed objects the name, as one undoable command.
    /// </summary>
    private ValidationResult RenameEntries<T>(Dictionary<long, T> items, IEnumerable<long> ids, string name, string kind, Func<T, string> getName, Action<T, string> setName)
    {
        var command = new ChangeCommand("Rename " + kind.ToLowerInvariant() + "s");
        foreach (long id in ids.Distinct())
        {
            T item;
            if (items == null || !items.TryGetValue(id, out item))
                return ValidationResult.Invalid(kind + " " + FormatId(id) + " does not exist.");
            command.AddValueChange(value => setName(item, value), getName(item), name ?? string.Empty);
            TrackObjects(command, new object[] { item });
        }
        return CommitWithResult(command, null);
    }
}
