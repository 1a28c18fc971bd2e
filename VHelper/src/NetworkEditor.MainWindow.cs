/*
 * The validate callbacks of the main window's editor dialogs (MainWindow2's label closures):
 * Resolve gives null when the edited record may be stored, otherwise the reason, with the same
 * checks the matching Apply runs. exceptId is the number of the object being edited (0 for a new
 * one): that object may keep its number, any other holder of the number is a clash.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class NetworkEditor
{
    internal string Resolve(TimeIntervalData data, long exceptId)
    {
        return CheckNumber(network.StopSigns, data.id, exceptId, "Stop sign")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d)?.GetMessage();
    }

    internal string Resolve(LinkData data, long exceptId)
    {
        return CheckNumber(network.BusStopDictionary, data.id, exceptId, "Public transport stop")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length)?.GetMessage();
    }

    /// <summary>
    /// checkPlacement: whether the detector's span must lie on its lane (the main window always
    /// asks for it); without it only the number is checked.
    /// </summary>
    internal string Resolve(DetectorData data, long exceptId, bool checkPlacement)
    {
        return CheckNumber(network.Detectors, data.id, exceptId, "Detector")
            ?? (checkPlacement ? CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length)?.GetMessage() : null);
    }

    internal string Resolve(TravelTimeData data, long exceptId)
    {
        return ValidateTravelTime(data, exceptId);
    }

    internal string Resolve(TravelRouteData data, long exceptId)
    {
        string message = CheckNumber(network.BusLineDictionary, data.id, exceptId, "Public transport line");
        if (message == null && FindLinkPath(data.startLinkId, data.endLinkId, data.endDistance, out message) != null)
            return null;
        return message;
    }

    internal string Resolve(PriorityRuleData data, long exceptId)
    {
        return CheckNumber(network.PriorityRules, data.routeLinkId, exceptId, "Priority rule")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d)?.GetMessage()
            ?? CheckLanePosition(data.toLinkId, data.toLaneNumber, data.toPosition, 0d)?.GetMessage();
    }

    internal string Resolve(SignalData data, long exceptId)
    {
        return CheckNumber(network.Obstacles, data.id, exceptId, "Obstacle");
    }

    /// <summary>
    /// A reduced speed area takes the next free number when it is added, so only its span is
    /// checked.
    /// </summary>
    internal string Resolve(TravelTimeSample data, long exceptId)
    {
        return CheckLanePosition(data.linkId, data.lane, data.position, data.length)?.GetMessage();
    }

    /// <summary>
    /// A parking lot on lane 0 lies on no single lane; its span is then checked on lane 1, as
    /// MoveParkingLot does.
    /// </summary>
    internal string Resolve(ParkingLotData data, long exceptId)
    {
        return CheckNumber(network.ParkingLots, data.parkingLotId, exceptId, "Parking lot")
            ?? CheckLanePosition(data.linkId, data.laneNumber == 0 ? 1 : data.laneNumber, data.position, data.length)?.GetMessage();
    }

    internal string Resolve(VehicleAttributeData data, long exceptId)
    {
        return CheckNumber(network.VehicleAttributeDecisions, data.id, exceptId, "Vehicle attribute decision")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d)?.GetMessage();
    }

    /// <summary>
    /// Signal heads are held by their signal groups, so their numbers are gathered from all of
    /// them, as RenameSignalHeads does.
    /// </summary>
    internal string Resolve(SignalHeadSettings data, long exceptId)
    {
        Dictionary<long, VISSIMSignalHead> heads = new Dictionary<long, VISSIMSignalHead>();
        foreach (VISSIMSignalHead head in network.AllSignalHeads)
            heads[head.ID] = head;
        return CheckNumber(heads, data.id, exceptId, "Signal head")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d)?.GetMessage();
    }

    /// <summary>
    /// A pavement marking (the marking dialog's record). The network keeps markings under int
    /// keys, so a number beyond the int range is not valid.
    /// </summary>
    internal string Resolve(SignalHeadData data, long exceptId)
    {
        if (data.id > int.MaxValue)
            return "Pavement marking number " + FormatId(data.id) + " is not valid.";
        Dictionary<long, PavementMarkingRecord> markings = new Dictionary<long, PavementMarkingRecord>();
        if (network.PavementMarkings != null)
        {
            foreach (KeyValuePair<int, PavementMarkingRecord> pair in network.PavementMarkings)
                markings[pair.Key] = pair.Value;
        }
        return CheckNumber(markings, data.id, exceptId, "Pavement marking")
            ?? CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d)?.GetMessage();
    }

    /// <summary>
    /// A node (the node dialog's record): only its number is checked.
    /// </summary>
    internal string Resolve(RouteOptions data, long exceptId)
    {
        return CheckNumber(network.Nodes, data.id, exceptId, "Node");
    }

    /// <summary>
    /// The simulation settings dialog's result, applied as one undoable edit: the network takes
    /// the edited settings object, undo puts the previous one back. Settings that fail their own
    /// check are refused with its message.
    /// </summary>
    internal ValidationResult ApplySimulationSetting(VISSIMSimulationSetting setting)
    {
        if (setting == null)
            return ValidationResult.Invalid("No simulation settings to apply.");
        string message = setting.Validate();
        if (message != null)
            return ValidationResult.Invalid(message);
        VISSIMSimulationSetting before = network.VISSIMSimuSetting;
        var command = new ChangeCommand("Edit simulation settings");
        command.AddStep(() => network.VISSIMSimuSetting = setting, () => network.VISSIMSimuSetting = before);
        command.GetLinkSet().AddObject(NetworkFeature.SimulationParameters);
        return CommitWithResult(command, setting);
    }

    /// <summary>
    /// Null when the number is valid and no object of the kind other than exceptId holds it.
    /// </summary>
    private static string CheckNumber<T>(Dictionary<long, T> items, long id, long exceptId, string kind)
    {
        if (id <= 0L)
            return kind + " number " + FormatId(id) + " is not valid.";
        if (id != exceptId && items != null && items.ContainsKey(id))
            return kind + " " + FormatId(id) + " already exists.";
        return null;
    }
}
