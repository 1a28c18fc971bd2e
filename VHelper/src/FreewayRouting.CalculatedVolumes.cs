/*
 * Reads the network's calculated volumes into per-segment lane sets for a set of freeway paths,
 * the routed lane sets that ApplyLanes and the corridor-flow diagram take.
 */
using System.Collections.Generic;
using VHelper;

internal static partial class FreewayRouting
{
    /// <summary>
    /// Builds one lane set for each segment of each path whose link lies in the corridor, from the
    /// volumes the network calculated for the window that begins at startTime. Each lane set has one
    /// time window, filled as the interval volumes of FreewayVolumeCalculator are: the mainline
    /// volume in the slot, the auxiliary volume of a Multiple segment as its optional id, and each
    /// ramp's connector volume in the offsets under the ramp id. A path gives no lane sets when it
    /// has no segment in the corridor, and no path does when the calculated volumes are missing or
    /// begin at another time; returnedAllPaths is true only when every path gave lane sets.
    /// </summary>
    internal static List<SegmentLaneSet> BuildODVolumesFromCalculatedVolumes(VISSIMNetwork network, IEnumerable<FreewayPathRecord> paths, HashSet<long> corridorLinkIds, int startTime, out bool returnedAllPaths, HashSet<long> allLinkIds)
    {
        List<SegmentLaneSet> result = new List<SegmentLaneSet>();
        returnedAllPaths = true;

        // The calculated volumes hold one window; they serve only a start time equal to its own.
        VehicleInputData demand = network?.Demand;
        bool hasVolumes = demand != null && demand.StartTime == startTime;
        bool useConnectorVolumes = network?.ProjectSettings != null && network.ProjectSettings.CalcVolumeBySegment;

        foreach (FreewayPathRecord path in paths ?? new FreewayPathRecord[0])
        {
            List<SegmentLaneSet> pathLanes = new List<SegmentLaneSet>();
            if (hasVolumes && path?.GetSegments() != null)
            {
                foreach (FreewaySegment segment in path.GetSegments())
                {
                    // The corridor is the links of its paths together with its express-lane links
                    // and connections; segments on other links are left out.
                    bool inCorridor = segment != null
                        && (corridorLinkIds != null && corridorLinkIds.Contains(segment.LinkID)
                            || allLinkIds != null && allLinkIds.Contains(segment.LinkID));
                    if (!inCorridor)
                    {
                        continue;
                    }

                    LinkGeometry link;
                    if (!network.Links.TryGetValue(segment.LinkID, out link) || link == null)
                    {
                        continue;
                    }

                    TimeWindowSettings window = new TimeWindowSettings { StartTime = demand.StartTime, EndTime = demand.EndTime };
                    window.SetSlot(FreewayVolumeCalculator.CalculateSegmentVolume(network, segment, link, useConnectorVolumes));
                    if (segment.SegmentType == FreewaySegmentType.Multiple)
                    {
                        window.SetOptionalId(FreewayVolumeCalculator.CalculateAuxiliaryVolume(network, segment, link, useConnectorVolumes));
                    }

                    FreewayVolumeCalculator.AddRampVolumes(network, segment, window, useConnectorVolumes);

                    SegmentLaneSet laneSet = new SegmentLaneSet(segment);
                    laneSet.GetLanes().Add(window);
                    pathLanes.Add(laneSet);
                }
            }

            if (pathLanes.Count == 0)
            {
                returnedAllPaths = false;
                continue;
            }

            result.AddRange(pathLanes);
        }

        return result;
    }
}
