/*
 * The travel time measurement edit of the import window: add the built measurements to the network
 * as one ChangeCommand in the editor's history, so the whole build can be undone at once.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class NetworkEditor
{
    internal ValidationResult AddTravelTimeMeasurements(IEnumerable<TravelTimeData> items)
    {
        Dictionary<long, TravelTimeMeasurement> measurementsById = network.TravelTimeMeasurements ??= new Dictionary<long, TravelTimeMeasurement>();
        var command = new ChangeCommand("Add travel time measurements");
        foreach (TravelTimeData item in items)
        {
            if (measurementsById.ContainsKey(item.id))
                return ValidationResult.Invalid("Travel time measurement " + FormatId(item.id) + " already exists.");
            if (!network.LinkConnectorsDict.ContainsKey(item.startLinkId))
                return ValidationResult.Invalid("Link " + FormatId(item.startLinkId) + " does not exist.");
            if (!network.LinkConnectorsDict.ContainsKey(item.endLinkId))
                return ValidationResult.Invalid("Link " + FormatId(item.endLinkId) + " does not exist.");
            var measurement = new TravelTimeMeasurement
            {
                ID = item.id,
                Name = item.name,
                StartLinkID = item.startLinkId,
                StartLinkPos = item.startPosition,
                EndLinkID = item.endLinkId,
                EndLinkPos = item.endPosition
            };
            command.AddStep(() => measurementsById[measurement.ID] = measurement, () => measurementsById.Remove(measurement.ID));
            TrackObjects(command, new object[] { measurement });
        }
        return Commit(command);
    }
}
