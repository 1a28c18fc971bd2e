/*
 * The detector edit of the detector window (Views/DetectorTransferWindow): add the planned detector
 * rows to the network as one ChangeCommand in the editor's history, so they can be undone as a
 * whole. Each row is checked like a single added detector (Apply(DetectorData)): its number must be
 * free and its position must lie on the lane. The window reads the result through RunOperation.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class NetworkEditor
{
    internal ValidationResult AddDetectors(IEnumerable<DetectorData> rows)
    {
        Dictionary<long, Detector> items = network.Detectors ??= new Dictionary<long, Detector>();
        var command = new ChangeCommand("Add detectors");
        var ids = new HashSet<long>();
        foreach (DetectorData data in rows)
        {
            if (items.ContainsKey(data.id) || !ids.Add(data.id))
                return ValidationResult.Invalid("Detector " + FormatId(data.id) + " already exists.");
            ValidationResult failure = CheckLanePosition(data.linkId, data.laneNumber, data.position, data.length);
            if (failure != null)
                return failure;
            var item = new Detector { ID = data.id, Name = data.name, PortNumber = data.portNumber, SCID = data.controllerNumber, DetectorType = data.type, LinkID = data.linkId, LaneID = data.laneNumber, Position = data.position, Length = data.length };
            command.AddStep(() => items[item.ID] = item, () => items.Remove(item.ID));
            TrackObjects(command, new object[] { item });
        }
        return CommitWithResult(command, null);
    }
}
