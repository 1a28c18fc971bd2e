/*
 * Turns typed parking-lot IDs and options into validated values, places one detector per parking
 * space along each lot, and turns those placements into detector rows numbered and named in one
 * running sequence. BuildParkingDetectors looks up each lot, gets positions from
 * PlaceSpaceDetectors and asks the network for a detector number per row. FindLotDetectorIds and
 * CollectDetectorIds work on their own, reading the network's existing detectors. All methods are
 * static and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

#region >>> Cor.3 Parking Spaces

// Parking Space – detector placement per parking space
internal static partial class ParkingDetectorPlanner
{
    /// <summary>
    /// Returns false with errorMessage set at the first bad value, and options may already hold
    /// what was parsed before it. IDs are split on underscores with empty pieces dropped, so
    /// "12__7_" gives 12 and 7, and blank ID text succeeds with no IDs.
    /// </summary>
    internal static bool ParseDetectorInput(
        string rawIds,
        string rawMultiplier,
        string rawStartIndex,
        string rawThreshold,
        out QueryOptions options,
        out string errorMessage)
    {
        options = new QueryOptions();
        errorMessage = null;

        foreach (string token in (rawIds ?? string.Empty)
            .Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries))
        {
            long id;

            // The Integer style accepts surrounding spaces and a leading sign, so '+5' passes
            // while '0' and '-5' fail the range check.
            if (!long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) || id < 1L)
            {
                errorMessage = "Invalid parking lot ID '" + token + "'.";
                return false;
            }

            options.Ids.Add(id);
        }

        if (!TryParseOptionalPositiveInt(rawMultiplier, out options.Multiplier))
        {
            errorMessage = "Invalid multiplier '" + (rawMultiplier ?? string.Empty).Trim() + "'.";
            return false;
        }

        if (!TryParseOptionalPositiveInt(rawStartIndex, out options.Step))
        {
            errorMessage = "Invalid start index '" + (rawStartIndex ?? string.Empty).Trim() + "'.";
            return false;
        }

        // Unlike the integers, the threshold uses the current culture's decimal separator; blank
        // text leaves options.Threshold unchanged.
        string threshold = (rawThreshold ?? string.Empty).Trim();

        if (threshold.Length > 0)
        {
            double value;

            if (!double.TryParse(threshold, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.IsNaN(value)
                || double.IsInfinity(value)
                || value <= 0.0)
            {
                errorMessage = "Invalid threshold '" + threshold + "'.";
                return false;
            }

            options.Threshold = value;
        }

        return true;
    }

    /// <summary>
    /// Blank text gives the default 1; '0' or non-numeric text returns false.
    /// </summary>
    private static bool TryParseOptionalPositiveInt(string raw, out int value)
    {
        raw = (raw ?? string.Empty).Trim();

        if (raw.Length == 0)
        {
            value = 1;
            return true;
        }

        return int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
            && value >= 1;
    }

    internal static List<Detector> PlaceSpaceDetectors(
        VISSIMParkingLot parkingLot,
        double length,
        double roadLength)
    {
        List<Detector> detectors = new List<Detector>();

        // The negated comparison also rejects a NaN length.
        if (parkingLot == null
            || parkingLot.LengthPerSpace <= 0.0
            || parkingLot.Length <= 0.0
            || !(length > 0.0))
            return detectors;

        length = Math.Min(length, parkingLot.LengthPerSpace);

        // One detector per whole space, plus one for a trailing partial space longer than the
        // detector: 20 m of 6 m spaces with 1.5 m detectors leaves 2 m, so 4.
        int detectorCount = (int)(parkingLot.Length / parkingLot.LengthPerSpace);

        if (parkingLot.Length % parkingLot.LengthPerSpace > length)
            detectorCount++;

        // Three quarters of the slack, so each detector ends a quarter of the slack before its
        // space ends: 6 m spaces and 3 m detectors give 2.25.
        double offset = parkingLot.LengthPerSpace - length
            - (parkingLot.LengthPerSpace - length) / 4.0;

        double availablePosition = Math.Min(
            parkingLot.Position + parkingLot.Length,
            roadLength) - length;

        double previousEnd = double.NegativeInfinity;

        for (int index = 0; index < detectorCount; index++)
        {
            // With the lot at 10, the offset 3.375 gives starts 13.375, 19.375 and 25.375, and the
            // fourth start, 31.375, is pulled back to the latest start, 30 - 1.5 = 28.5.
            double currentPosition = Math.Min(
                parkingLot.Position + parkingLot.LengthPerSpace * index + offset,
                availablePosition);

            // The first start before the lot, below zero or overlapping the previous detector
            // (1e-9 tolerance) ends placement, because later starts would be capped to the same
            // spot.
            if (currentPosition < parkingLot.Position - 1e-09
                || currentPosition < 0.0
                || currentPosition < previousEnd - 1e-09)
                break;

            detectors.Add(new Detector
            {
                Position = currentPosition,
                Length = length,
                LinkID = parkingLot.LinkID,
                LaneID = parkingLot.LaneID
            });

            previousEnd = currentPosition + length;
        }

        return detectors;
    }

    internal static List<long> FindLotDetectorIds(
        VISSIMNetwork network,
        VISSIMParkingLot parkingLot)
    {
        double totalLength = parkingLot.Length;

        if (parkingLot.LengthPerSpace > 0.0)
        {
            // Rounds the span up to whole spaces, so 20 m of 6 m spaces is searched over 24 m; the
            // 1e-9 keeps an exact 18 m at 18 m. Only a detector's start position is tested.
            totalLength = Math.Max(
                totalLength,
                Math.Ceiling(
                    parkingLot.Length / parkingLot.LengthPerSpace - 1e-09)
                * parkingLot.LengthPerSpace);
        }

        return network.Detectors.Values
            .Where(d =>
                d.LinkID == parkingLot.LinkID &&
                d.LaneID == parkingLot.LaneID &&
                d.Position >= parkingLot.Position &&
                d.Position < parkingLot.Position + totalLength)
            .Select(d => d.ID)
            .ToList();
    }

    /// <summary>
    /// Drops IDs with no lot, and Distinct removes numbers reached through more than one lot or a
    /// repeated ID.
    /// </summary>
    internal static List<long> CollectDetectorIds(
        VISSIMNetwork network,
        IEnumerable<long> lstParkingID)
        => System.Linq.Enumerable.ToList(
            System.Linq.Enumerable.Distinct(
                System.Linq.Enumerable.SelectMany(

                    System.Linq.Enumerable.Where(
                        lstParkingID,
                        network.ParkingLots.ContainsKey
                    ),
                    id => FindLotDetectorIds(
                        network,
                        network.ParkingLots[id]))));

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
                    id = detectorNumber,
                    name = item.Name
                        + "_"
                        + currentDetectorNumber.ToString(),
                    controllerNumber = detectorServingRoute,
                    portNumber = currentDetectorNumber++,
                    linkId = detector.LinkID,
                    laneNumber = detector.LaneID,
                    position = detector.Position,
                    length = detector.Length
                });
            }
        }

        return lstDetectorRows;
    }
}

#endregion
