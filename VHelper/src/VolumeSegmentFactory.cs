/*
 * Turns a link connector into volume segments. Without splitting, it returns one segment for the
 * whole connector. With splitting, it returns one segment per GraphSegmentVolumeDict entry in
 * ascending key order, where key k spans boundary positions k and k+1. Boundaries come from the
 * keys of adun() on a LinkSegment2, or otherwise from 0 and the connector length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class VolumeSegmentFactory
{
    private static IEnumerable<VolumeSegment> GetVolumeSegments(VISSIMSimulationData simulationData, VISSIMLinkConnector connector, bool splitBySegment, List<int> fromPathNumbers, List<int> toPathNumbers, bool throwOnInvalidSegment = false)
    {
        if (!splitBySegment)
        {
            // The whole-connector segment has no index, no positions and empty end labels.
            yield return new VolumeSegment(connector, connector.DemandVolumeByVehicleType, null, null, null, string.Empty, string.Empty);
            yield break;
        }
        double[] array;
        LinkSegment2 segmentedConnector = connector as LinkSegment2;
        if (segmentedConnector != null)
        {
            array = segmentedConnector.adun().Keys.ToArray<double>();
        }
        else
        {
            // A plain connector has only two boundaries, so only key 0 maps to a valid span.
            array = new double[]
            {
                0.0,
                connector.Length
            };
        }
        double[] positions = array;
        foreach (KeyValuePair<int, VISSIMVolumebyVehicleType> keyValuePair in connector.GraphSegmentVolumeDict.OrderBy((KeyValuePair<int, VISSIMVolumebyVehicleType> kvp) => kvp.Key))
        {
            // Example: with positions {0, 50, 120}, keys 0 and 1 are valid, while key 2 would need
            // positions[3] and is rejected.
            if (keyValuePair.Key < 0 || keyValuePair.Key + 1 >= positions.Length)
            {
                if (throwOnInvalidSegment)
                {
                    // Because this is an iterator, the exception is raised during enumeration,
                    // after earlier segments have already been yielded.
                    throw new InvalidOperationException(ResourceStrings.GetString(752266479) + connector.ID.ToString() + ResourceStrings.GetString(752266272));
                }
                yield return new VolumeSegment(connector, keyValuePair.Value, new int?(keyValuePair.Key + 1), null, null, ResourceStrings.GetString(752266244), ResourceStrings.GetString(752266244));
            }
            else
            {
                double start = positions[keyValuePair.Key];
                double end = positions[keyValuePair.Key + 1];
                // The segment index is 1-based (key + 1). Positions shown on the segment are
                // converted to the simulation's short distance unit, while qfz receives the raw
                // positions.
                yield return new VolumeSegment(connector, keyValuePair.Value, new int?(keyValuePair.Key + 1), new double?(DistanceFormatter.jjw(start, simulationData.ShortDistanceUnit)), new double?(DistanceFormatter.jjw(end, simulationData.ShortDistanceUnit)), VolumeSegmentFactory.qfz(fromPathNumbers, toPathNumbers, start), VolumeSegmentFactory.qfz(fromPathNumbers, toPathNumbers, end));
            }
        }
    }
}
