/*
 * The data collection point edits of the DCP generation window: add the generated points with their
 * measurements, rename points, and delete points together with the measurements that refer to them.
 * Each is one ChangeCommand in the editor's history, so it can be undone as a whole, and returns a valid
 * result naming the edit (the window reads it through RunOperation, which calls IsValid on it).
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed partial class NetworkEditor
{
    internal ValidationResult AddDataCollectionPoints(IEnumerable<LanePosition> points, IEnumerable<DataCollectionMeasurement> measurements)
    {
        Dictionary<long, LanePosition> pointsById = network.DCPsDictionary ??= new Dictionary<long, LanePosition>();
        Dictionary<long, DataCollectionMeasurement> measurementsById = network.DCMsDictionary ??= new Dictionary<long, DataCollectionMeasurement>();
        var command = new ChangeCommand("Add data collection points");
        foreach (LanePosition point in points)
        {
            if (pointsById.ContainsKey(point.ID))
                return ValidationResult.Invalid("Data collection point " + FormatId(point.ID) + " already exists.");
            command.AddStep(() => pointsById[point.ID] = point, () => pointsById.Remove(point.ID));
            TrackObjects(command, new object[] { point });
        }
        foreach (DataCollectionMeasurement measurement in measurements)
        {
            if (measurementsById.ContainsKey(measurement.ID))
                return ValidationResult.Invalid("Data collection measurement " + FormatId(measurement.ID) + " already exists.");
            command.AddStep(() => measurementsById[measurement.ID] = measurement, () => measurementsById.Remove(measurement.ID));
        }
        if (measurements.Any())
            TrackMeasurements(command);
        return CommitWithResult(command, null);
    }

    internal ValidationResult RenameDataCollectionPoints(IDictionary<long, string> names)
    {
        var command = new ChangeCommand("Rename data collection points");
        foreach (KeyValuePair<long, string> name in names)
        {
            LanePosition point;
            if (network.DCPsDictionary == null || !network.DCPsDictionary.TryGetValue(name.Key, out point))
                return ValidationResult.Invalid("Data collection point " + FormatId(name.Key) + " does not exist.");
            command.AddValueChange(value => point.Name = value, point.Name, name.Value);
            TrackObjects(command, new object[] { point });
        }
        return CommitWithResult(command, null);
    }

    /// <summary>
    /// The file writer rewrites the measurements only when the data collection points' change
    /// cache is marked whole (NetworkXmlWriter.WriteDetectorRecords), so a measurement change
    /// marks it, as the network transformer does for the kinds it rewrites.
    /// </summary>
    private static void TrackMeasurements(ChangeCommand command)
    {
        command.GetLinkSet().AddAction(network => network.GetEditTracker().FlushNode(ConflictMarkerRules.Sections));
    }

    /// <summary>
    /// Removes the points and every measurement that refers to any of them.
    /// </summary>
    internal ValidationResult DeleteDataCollectionPoints(ICollection<long> ids)
    {
        var command = new ChangeCommand("Delete data collection points");
        Dictionary<long, LanePosition> pointsById = network.DCPsDictionary;
        if (pointsById != null)
        {
            foreach (LanePosition point in pointsById.Values.Where(p => ids.Contains(p.ID)).ToList())
            {
                command.AddStep(() => pointsById.Remove(point.ID), () => pointsById[point.ID] = point);
                TrackObjects(command, new object[] { point });
            }
        }
        Dictionary<long, DataCollectionMeasurement> measurementsById = network.DCMsDictionary;
        if (measurementsById != null)
        {
            List<DataCollectionMeasurement> removed = measurementsById.Values.Where(m => m.DCPIDsList.Any(ids.Contains)).ToList();
            foreach (DataCollectionMeasurement measurement in removed)
                command.AddStep(() => measurementsById.Remove(measurement.ID), () => measurementsById[measurement.ID] = measurement);
            if (removed.Count > 0)
                TrackMeasurements(command);
        }
        return CommitWithResult(command, null);
    }
}
