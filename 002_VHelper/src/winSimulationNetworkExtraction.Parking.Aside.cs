/*
 * Moved aside unchanged from winSimulationNetworkExtraction.Parking.cs: BuildParkingDetectors fills
 * NetworkEditor.DetectorData rows through members of another version (ServingRoute, RelativeOrder
 * besides the number, name, link, lane, position and length); the current DetectorData holds two
 * int fields (portNumber, controllerNumber) that each could take ServingRoute or RelativeOrder, so
 * the mapping would be a guess. Its only caller (Views/DetectorTransferWindow.xaml.cs) is out of
 * the build as well. Out of the build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class ParkingDetectorPlanner
{
    internal static List<NetworkEditor.DetectorData> BuildParkingDetectors(
        VISSIMNetwork network,
        IEnumerable<long> parkingLots,
        double? detectorLength,
        int detectorServingRoute,
        int startDetectorNumber)
    {
        List<NetworkEditor.DetectorData> lstDetectorRows =
            new List<NetworkEditor.DetectorData>();

        // Passed to GetNextDetectorID on every request so it can see the numbers already given to
        // rows in this list.
        HashSet<long> detectorIdsToReserve = new HashSet<long>();
        // The naming counter runs across all lots and is separate from the detector number:
        // starting at 1, three spaces in lot A give A_1 to A_3 and lot B starts at B_4.
        int currentDetectorNumber = startDetectorNumber;

        foreach (long parkingLotID in parkingLots)
        {
            VISSIMParkingLot item;

            // Unknown lot IDs are skipped silently.
            if (!network.ParkingLots.TryGetValue(parkingLotID, out item))
                continue;

            double length = detectorLength ?? item.LengthPerSpace / 2.0;

            LinkModel road;
            // If the link is not found, the road is treated as unbounded, so only the lot's end
            // limits placement.
            double roadLength = network.TryGetRoad(item.LinkID, out road)
                ? road.Length
                : double.PositiveInfinity;

            foreach (Detector detector in PlaceSpaceDetectors(item, length, roadLength))
            {
                long detectorNumber = network
                    .GetNextDetectorID(detectorIdsToReserve);

                detectorIdsToReserve.Add(detectorNumber);

                lstDetectorRows
                    .Add(new NetworkEditor.DetectorData
                {
                    DetectorNumber = detectorNumber,
                    DetectorName = item.Name
                        + "_"
                        + currentDetectorNumber.ToString(),
                    ServingRoute = detectorServingRoute,
                    RelativeOrder = currentDetectorNumber++,
                    RoadNumber = detector.LinkID,
                    LaneNumber = detector.LaneID,
                    Position = detector.Position,
                    Length = detector.Length
                });
            }
        }

        return lstDetectorRows;
    }
}
