/*
 * The edits the network browser's table applies to many objects at once. Each one checks what it
 * addresses, records its changes as one ChangeCommand in the editor's history (so it can be
 * undone) and applies it. A null result means the edit was applied; otherwise the Invalid result
 * says why nothing was changed.
 */
using System;
using System.Collections.Generic;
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
        foreach (long id in ids)
        {
            VISSIMStopSign item;
            if (network.StopSigns == null || !network.StopSigns.TryGetValue(id, out item))
                return ValidationResult.Invalid("Stop sign " + FormatId(id) + " does not exist.");
            TimeIntervalData data = ToRecord(item);
            if (!update(item, data))
                continue;
            ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, 0d);
            if (failure != null)
                return failure;
            command.AddValueChange(value => item.Name = value, item.Name, data.name);
            command.AddValueChange(value => item.LinkID = value, item.LinkID, data.linkId);
            command.AddValueChange(value => item.LaneID = value, item.LaneID, data.laneNumber);
            command.AddValueChange(value => item.Distance = value, item.Distance, data.position);
            command.AddValueChange(value => item.SignalControllerID = value, item.SignalControllerID, data.startTime);
            command.AddValueChange(value => item.SignalGroupID = value, item.SignalGroupID, data.endTime);
        }
        return Commit(command);
    }
}
