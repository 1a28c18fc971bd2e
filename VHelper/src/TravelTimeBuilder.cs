/*
 * Turns comma-separated link and connector IDs, or parsed start/end records, into travel-time
 * measurements, and can check new measurements against ones the network already holds. Both
 * builders pass a running candidate ID through AddMeasurement, which fixes the real ID and returns
 * the next candidate. The point-based builder writes its outcome counts and notes into the shared
 * report. OrderByNames sorts the route results by name and then hands the same pool of IDs back
 * out in that order. ConvertNonDuplicateMeasurements is the last step before the measurements
 * become network data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Has no state of its own: every call works only on the network, the report and the lists that are
/// passed in.
/// </summary>
internal static partial class TravelTimeBuilder
{
    /// <summary>
    /// Takes each pair of neighbouring nodes along the path and makes one measurement between them,
    /// so N surviving nodes give N-1 measurements and fewer than two give an empty list.
    /// </summary>
    internal static List<TravelTimeMeasurement> CollectPathMeasurements(VISSIMNetwork network, string pathIds, string includedNodeIds, string excludedNodeIds, long nextId)
    {
        var listPathIDs = new List<string>(pathIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries));
        var listRoad = new List<LinkModel>();
        foreach (var value in listPathIDs)
        {
            // An ID missing from LinkConnectorsDict is left out of listRoad, but it is still
            // passed to GetOrderedNodeIDsAlongPath.
            var iLinkOrConnectorID = IdParser.ParseId(value);
            if (network.LinkConnectorsDict.ContainsKey(iLinkOrConnectorID))
            {
                listRoad.Add(network.GetRoad(iLinkOrConnectorID));
            }
        }

        //获得行程时间路径中的KnoteID（行程时间路径的起讫点）
        var knoteIDs = network.GetOrderedNodeIDsAlongPath(listPathIDs);
        if (!string.IsNullOrEmpty(includedNodeIds))
        {
            var knoteIDsMid = new List<string>(includedNodeIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            // The include filter matches on the string form of each node ID and keeps the order
            // along the path, so only the listed nodes remain as section boundaries.
            knoteIDs = knoteIDs.Where(j => knoteIDsMid.Contains(j.ToString())).ToList();
        }

        if (!string.IsNullOrEmpty(excludedNodeIds))
        {
            var knoteIDsExcluded = new List<string>(excludedNodeIds.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries));
            knoteIDs = knoteIDs.Where(j => !knoteIDsExcluded.Contains(j.ToString())).ToList();
        }
        var creatorsOnPath = new List<LinkRecord4>();
        foreach (var knoteIDOnPath in knoteIDs)
        {
            // Each node gives back the record that places it on one of the path's roads; this
            // supplies the link, lane and position used for the distances below.
            creatorsOnPath.Add(network.Nodes[knoteIDOnPath].FindNearestLink(listRoad));
        }

        //基于路径中的节点，创建行程时间测量。
        var listTravelTimeMeasurement = new List<TravelTimeMeasurement>();
        for (int j = 0; j < creatorsOnPath.Count - 1; j++)
        {
            var roadStart = network.GetRoad(creatorsOnPath[j].LinkID);
            var roadEnd = network.GetRoad(creatorsOnPath[j + 1].LinkID);
            // Turns each node's lane and position into a distance along its road, and that
            // distance becomes the start or end position of the measurement.
            var dDistanceStart = roadStart.GetDistanceAlong(creatorsOnPath[j].GetLane(), creatorsOnPath[j].GetPosition());
            var dDistanceEnd = roadEnd.GetDistanceAlong(creatorsOnPath[j + 1].GetLane(), creatorsOnPath[j + 1].GetPosition());

            // Names the section after its two bounding nodes: nodes 3, 8 and 12 give "3-8" and
            // "8-12".
            nextId = AddMeasurement(network, nextId, $"{knoteIDs[j]}-{knoteIDs[j + 1]}", roadStart, dDistanceStart, roadEnd, dDistanceEnd, listTravelTimeMeasurement);
        }

        return listTravelTimeMeasurement;
    }
    /// <summary>
    /// Writes one comma-separated diagnostic line; InvariantCulture keeps the decimal points fixed
    /// whatever the machine's locale.
    /// </summary>
    private static string FormatPointProblem(string label, float modelX, float modelY, Point oldPoint, Point newPoint, LinkModel road)
    {
        var strType = road == null ? "NULL" : string.Format(CultureInfo.InvariantCulture, "LinkConnector: {0}:{1}", road is SegmentProfile ? "路段" : "车道连接器", road.ID);
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7}", label, modelX, modelY, oldPoint.X, oldPoint.Y, newPoint.X, newPoint.Y, strType);
    }
    internal static long NextMeasurementId(VISSIMNetwork network, long id)
    {
        return ConflictMarkerRules.TravelTimeMeasurements.SumLinkIdsWithin(network, id, null);
    }

    /// <summary>
    /// The positions are clamped to lie between 0 and 0.05 short of the road's end. For a road of
    /// length 100, a position of 120 becomes 99.95 and -3 becomes 0.
    /// </summary>
    private static long AddMeasurement(VISSIMNetwork network, long id, string name, LinkModel startRoad, double startPos, LinkModel endRoad, double endPos, List<TravelTimeMeasurement> measurements)
    {
        // The ID that is stored is the one NextMeasurementId returns for the candidate. It can
        // differ from the id that was passed in.
        id = NextMeasurementId(network, id);
        measurements.Add(new TravelTimeMeasurement
        {
            ID = id,
            Name = name,
            StartLinkID = startRoad.ID,
            StartLinkPos = AppUtilities.Clamp(startPos, 0, startRoad.Length - 0.05),
            EndLinkID = endRoad.ID,
            EndLinkPos = AppUtilities.Clamp(endPos, 0, endRoad.Length - 0.05)
        });

        // Gives back one past the ID just used, so the caller's next call starts from a fresh
        // candidate.
        return id + 1;
    }

    private static long AddMeasurement(VISSIMNetwork network, long id, string name, LinkModel startRoad, Point startPoint, LinkModel endRoad, Point endPoint, List<TravelTimeMeasurement> measurements)
    {
        // Turns each screen point into a distance along its road, then uses the position-based
        // overload.
        var x = startRoad.GetDistanceToPoint(startPoint);
        var y = endRoad.GetDistanceToPoint(endPoint);
        return AddMeasurement(network, id, name, startRoad, x, endRoad, y, measurements);
    }

    /// <summary>
    /// With an empty filter the list is returned as it is. Otherwise only measurements whose Name
    /// is in the filter are kept, grouped in filter order, each group sorted by StartLinkPos.
    /// </summary>
    private static List<TravelTimeMeasurement> OrderByNames(List<TravelTimeMeasurement> measurements, string names)
    {
        List<TravelTimeMeasurement> result;
        if (string.IsNullOrEmpty(names))
        {
            result = measurements;
        }
        else
        {
            // The IDs of all the inputs are sorted ascending and given back in the new order. With
            // IDs 5 and 6, where "B,A" puts the B measurement first, B gets 5 and A gets 6.
            var listIDs = measurements.Select(j => j.ID).OrderBy(j => j).ToList();
            var listExtend = new List<TravelTimeMeasurement>();
            var listNames = names.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Distinct stops a name listed twice from adding its measurements twice, so listExtend
            // never holds more items than listIDs.
            foreach (var value in listNames.Distinct())
            {
                listExtend.AddRange(measurements.Where(j => j.Name == value).OrderBy(j => j.StartLinkPos));
            }
            //更换ID为数据库中的唯一ID
            for (var i = 0; i < listExtend.Count; i++)
            {
                listExtend[i].ID = listIDs[i];
            }

            result = listExtend;
        }

        return result;
    }

    internal static List<NetworkEditor.TravelTimeData> ConvertNonDuplicateMeasurements(VISSIMNetwork network, IEnumerable<TravelTimeMeasurement> measurements, IList<string> notes, out int duplicateCount)
    {
        var listMeasurement = new List<TravelTimeMeasurement>();
        duplicateCount = 0;

        foreach (var measurement in measurements)
        {
            // Each candidate is compared with the network's existing measurements and with those
            // already accepted in this call. This catches a repeat inside one batch as well. The
            // match needs exact equality of both link IDs and both positions.
            var check = network.TravelTimeMeasurements.Values.Concat(listMeasurement).Any(j => j.StartLinkID == measurement.StartLinkID && j.EndLinkID == measurement.EndLinkID && j.StartLinkPos == measurement.StartLinkPos && j.EndLinkPos == measurement.EndLinkPos);
            if (check)
            {
                duplicateCount++; //重复行程时间测量计数加1
                // notes may be null; the duplicate is then only counted.
                notes?.Add("重复的行程时间测量：" + measurement.Name + "，已跳过。");
            }
            else
            {
                listMeasurement.Add(measurement);
            }
        }

        // Only the measurements that were accepted are turned into the data form the editor uses.
        return listMeasurement.Select(j => j.GetTravelTimeDataCollectionMeasurement()).ToList();
    }
}
