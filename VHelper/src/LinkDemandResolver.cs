/*
 * Matches lane closures to detector spans by asking RouteFinder for a route between each closure's
 * link and each detector's start link, then copies the detector's lanes, phases, label and link
 * onto the closures it resolves to. ResolveLinkDemands first resets every closure and records, per
 * detector, which closures it covers and by which links. A second pass over the detectors stamps
 * the closures on each detector's start link, or flags a WARNING when any of them is covered by
 * several detectors. For inactive detectors, MergeUpstreamClosures collapses the stamped closures
 * into one that is moved to the detector's end link. The note methods then fill Address with
 * displaced-demand text per link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class LinkDemandResolver
{
  /// <summary>
  /// Same as the four-argument overload, with the per-detector corridor list discarded.
  /// </summary>
  internal static List<RouteNode> ResolveLinkDemands(IList<RouteNode> a, IEnumerable<SpanRecord> b, RouteFinder e)
  {
    return ResolveLinkDemands(a, b, e, out var _);
  }

  internal static List<RouteNode> ResolveLinkDemands(IList<RouteNode> laneClosures, IEnumerable<SpanRecord> detectors, RouteFinder rcChecker, out List<ExcludedLink> corridorMetadata)
  {
    if (rcChecker == null)
      throw new InvalidOperationException("RouteFinder instance not initialized");
    // Sorting by Index then Count fixes the order of corridor entries in the out list and the
    // order in which detectors claim closures in the second pass.
    List<SpanRecord> allDetectors = detectors.OrderBy((SpanRecord x) => x.Index).ThenBy((SpanRecord x) => x.Count).ToList();
    // Each detector gets its own ExcludedLink up front, so detectors that cover nothing still
    // appear in the output with a status.
    Dictionary<SpanRecord, ExcludedLink> detectorToCorridor = allDetectors.ToDictionary((SpanRecord fwd) => fwd, (SpanRecord fwd) => new ExcludedLink());
    Dictionary<RouteNode, List<SpanRecord>> laneClosureToDetectors = new Dictionary<RouteNode, List<SpanRecord>>();
    foreach (RouteNode lc in laneClosures)
    {
      // All derived fields are cleared first so that values from an earlier run never survive on
      // closures that no detector resolves this time.
      lc.IsHidden(false);
      lc.IsBlocked(false);
      lc.LastLane(default(int?));
      lc.FirstLane(default(int?));
      lc.Code(null);
      lc.LastPhase(default(int?));
      lc.Phase(default(int?));
      lc.Sign(null);
      lc.Span(default(long?));
      lc.UpstreamLink(default(long?));
      lc.Name = "";
      List<SpanRecord> affectedDetectors = new List<SpanRecord>();
      foreach (SpanRecord detector in allDetectors)
      {
        // A non-empty route means the detector covers this closure; the route is kept per ZoneId
        // for FindCommonUpstreamLink.
        List<long> coveredLinks = GetCoveredLinks(detector, lc, rcChecker);
        if (coveredLinks.Count != 0)
        {
          affectedDetectors.Add(detector);
          detectorToCorridor[detector].ZoneIds.Add(lc.ZoneId);
          detectorToCorridor[detector].CoveredLinks[lc.ZoneId] = coveredLinks;
        }
      }
      laneClosureToDetectors[lc] = affectedDetectors;
      // A closure covered by two or more detectors is ambiguous, so it is marked CLOSED rather
      // than stamped.
      if (laneClosureToDetectors[lc].Count > 1)
      {
        lc.Name = "CLOSED";
      }
    }
    List<RouteNode> allLaneClosures = laneClosures.ToList();
    foreach (SpanRecord detector2 in allDetectors)
    {
      // Only closures whose LinkId equals the detector's start link are stamped, even if the route
      // search matched others.
      List<RouteNode> affectedLanes = (from xed in laneClosures
                                       where xed.LinkId == detector2.Start
                                       select xed).ToList();
      ExcludedLink corridor = detectorToCorridor[detector2];
      if (affectedLanes.Count == 0)
      {
        corridor.Status = "OK";
        continue;
      }
      // One ambiguous closure on the link makes the whole detector a WARNING; the unambiguous
      // closures on that link only get the name OK and no lane data.
      if (affectedLanes.Any((RouteNode a) => laneClosureToDetectors[a].Count > 1))
      {
        foreach (RouteNode lc2 in affectedLanes)
        {
          if (laneClosureToDetectors[lc2].Count <= 1)
          {
            lc2.Name = "OK";
          }
        }
        corridor.Status = "WARNING";
        continue;
      }
      foreach (RouteNode item in affectedLanes)
      {
        item.FirstLane(detector2.Index);
        item.LastLane(detector2.Count);
        item.Code(detector2.Label);
        item.Phase(detector2.Index);
        item.LastPhase(detector2.Count);
        item.Sign(detector2.Label);
        item.Span(detector2.Start);
        // For example, an inactive detector with Start 42, Index 1 and Count 3 names the closure
        // "NOK - Detector on Link 42 Lanes[1-3]".
        item.Name = (detector2.Active ? ("OK - Detector on DESTINATION " + detector2.Start + " Lanes[" + detector2.Index + "-" + detector2.Count + "]") : ("NOK - Detector on Link " + detector2.Start + " Lanes[" + detector2.Index + "-" + detector2.Count + "]"));
      }
      corridor.ResolvedZoneIds.AddRange(from idx in affectedLanes.Select((RouteNode item) => item.ZoneId)
                                        orderby idx
                                        select idx);
      corridor.Status = "OK";
      // Only inactive detectors merge closures; active ones leave each closure on its own link.
      if (!detector2.Active)
      {
        MergeUpstreamClosures(allLaneClosures, affectedLanes, corridor, detector2);
      }
    }
    List<ExcludedLink> corridorList = allDetectors.Select((SpanRecord det) => detectorToCorridor[det]).ToList();
    corridorMetadata = corridorList;
    return allLaneClosures;
  }

  private static void MergeUpstreamClosures(List<RouteNode> allLaneClosures, IEnumerable<RouteNode> closuresOnLink, ExcludedLink corridor, SpanRecord detector)
  {
    // An end link of zero or less gives no link to move the merged closure to, so nothing is
    // merged.
    if (detector.End <= 0)
    {
      return;
    }
    // Ordering by ZoneId and then by ordinal Name makes the surviving closure the one with the
    // lowest ZoneId.
    List<RouteNode> upstreamClosures = closuresOnLink.Where((RouteNode lc) => lc.LinkId > 0)
                                                     .OrderBy((RouteNode lc) => lc.ZoneId)
                                                     .ThenBy((RouteNode lc) => lc.Name, StringComparer.Ordinal)
                                                     .ToList();
    if (upstreamClosures.Count != 0)
    {
      RouteNode firstClosure = upstreamClosures[0];
      // The upstream link is computed before LinkId and Span are overwritten, because for a single
      // closure FindCommonUpstreamLink returns its current Span, which the caller set to the
      // detector's start link.
      firstClosure.UpstreamLink(FindCommonUpstreamLink(upstreamClosures, corridor, detector));
      firstClosure.LinkId = detector.End;
      firstClosure.Span(detector.End);
      HashSet<int> extendedClosureIds = new HashSet<int>(from lc in upstreamClosures.Skip(1)
                                                         select lc.ZoneId);
      // The other closures are dropped from the returned list and from the corridor's resolved
      // ids, so only the first carries the merged demand.
      allLaneClosures.RemoveAll((RouteNode lc) => extendedClosureIds.Contains(lc.ZoneId));
      corridor.ResolvedZoneIds.RemoveAll(extendedClosureIds.Contains);
      if (extendedClosureIds.Count > 0)
      {
        // For example, two dropped closures give "CLOSURE_EXTENDED_2_CLOSURES"; with none dropped
        // the status stays OK.
        corridor.Status = "CLOSURE_EXTENDED_" + extendedClosureIds.Count + "_" + ((extendedClosureIds.Count == 1) ? "CLOSURE" : "CLOSURES");
      }
    }
  }

  private static long FindCommonUpstreamLink(IList<RouteNode> closures, ExcludedLink corridor, SpanRecord detector)
  {
    if (closures.Count == 1)
    {
      return closures[0].Span();
    }
    List<List<long>> closureLinkLists = (from lc in closures
                                         where corridor.CoveredLinks.ContainsKey(lc.ZoneId)
                                         select corridor.CoveredLinks[lc.ZoneId]).ToList();
    // If any closure has no recorded route, the intersection would be incomplete, so the
    // detector's end link is used instead.
    if (closureLinkLists.Count != closures.Count)
    {
      return detector.End;
    }
    HashSet<long> commonLinks = new HashSet<long>(closureLinkLists[0]);
    foreach (List<long> linkList in closureLinkLists.Skip(1))
    {
      commonLinks.IntersectWith(linkList);
    }
    // The first common link in the first closure's route order is chosen: for routes [5, 7, 9] and
    // [7, 9] the common set is {7, 9} and the result is 7. An empty intersection yields 0 and
    // falls back to the end link.
    long commonUpstream = closureLinkLists[0].FirstOrDefault((long linkId) => commonLinks.Contains(linkId));
    if (commonUpstream <= 0)
    {
      return detector.End;
    }
    return commonUpstream;
  }

  internal static void ApplyDemandNotes(IEnumerable<RouteNode> laneClosures)
  {
    List<RouteNode> allLanes = laneClosures.ToList();
    // Each closure marked START heads its link; a later START on the same link overwrites the
    // notes written by an earlier one.
    foreach (RouteNode closureHead in allLanes.Where((RouteNode xmlRow) => xmlRow.Marker == "START"))
    {
      List<RouteNode> lanesOnLink = allLanes.Where((RouteNode lc) => lc.LinkId == closureHead.LinkId).ToList();
      string displacedDemandInfo;
      // The note is built only when the head has a cost and every closure on the link has one;
      // missing demand counts as zero. With demands 300 and 200 and a head cost of 350 it reads "
      // -> 500vph => 350vph (->AltRoute), 150vph Lost", with numbers formatted in the current
      // culture.
      if (closureHead.Cost.HasValue && !lanesOnLink.Any((RouteNode lc) => lc.Cost == null))
      {
        displacedDemandInfo = string.Format(CultureInfo.CurrentCulture, " -> {0}vph => {1}vph (->AltRoute), {2}vph Lost", lanesOnLink.Sum((RouteNode lc) => lc.Demand ?? 0.0), closureHead.Cost.Value, lanesOnLink.Sum((RouteNode lc) => lc.Demand ?? 0.0) - closureHead.Cost.Value);
      }
      else
      {
        displacedDemandInfo = "";
      }

      closureHead.Address = displacedDemandInfo;
      foreach (RouteNode lane in lanesOnLink)
      {
        lane.Address = closureHead.Address;
      }
    }
  }

  internal static void ApplyConnectorNotes(IEnumerable<RouteNode> laneClosures, VHelper.VISSIMNetwork net, int lane)
  {
    // Address is reset on every closure first, so closures whose LaneCount is not 2 end with null,
    // while grouped ones get either text or an empty string.
    List<RouteNode> closureList = laneClosures.ToList();
    foreach (RouteNode item in closureList)
    {
      item.Address = null;
    }
    foreach (IGrouping<long, RouteNode> group in from utf in closureList
                                                 where utf.LaneCount == 2
                                                 group utf by utf.LinkId)
    {
      List<RouteNode> dataRows = group.ToList();
      double? num = null;
      // The diverted volume comes from the network's connector on the group's link for the given
      // lane; a missing network, connector, lane flow or volume leaves it null and the note empty.
      if (net != null && net.LinkConnectorsDict.TryGetValue(group.Key, out var value) && value.LaneFlows().TryGetValue(lane, out var value2))
      {
        num = ((!value2.Volume().HasValue) ? ((int?)null) : new int?(value2.Volume().Value));
      }

      string displacedDemandInfo;
      if (num.HasValue && !dataRows.Any((RouteNode lc) => lc.Cost == null))
      {
        displacedDemandInfo = string.Format(CultureInfo.CurrentCulture, " → {0}vph → {1}vph (->DivertRoute), {2}vph Lost", dataRows.Sum((RouteNode lc) => lc.Demand ?? 0.0), num.Value, dataRows.Sum((RouteNode lc) => lc.Demand ?? 0.0) - num.Value);
      }
      else
      {
        displacedDemandInfo = "";
      }

      foreach (RouteNode item2 in dataRows)
      {
        item2.Address = displacedDemandInfo;
      }
    }
  }

  internal static bool IsConnectedPair(RouteNode a, RouteNode b)
  {
    // True only when a is a Divert endpoint, b is a Destination endpoint, and both have a Stamp
    // value.
    if (a != null && a.Type == ConnectorEnums.EndpointRole.Divert && a.Stamp().HasValue && b?.Type == ConnectorEnums.EndpointRole.Destination)
    {
      return b.Stamp().HasValue;
    }
    return false;
  }

  // Gets the links of covered by a closure
  private static List<long> GetCoveredLinks(SpanRecord a, RouteNode b, RouteFinder e)
  {
    // An active detector pairs only with origin closures and an inactive one only with non-origin
    // closures; any other pairing, or a null argument, covers nothing.
    if (a == null || b == null || e == null || a.Active != b.IsOrigin())
    {
      return new List<long>();
    }

    // Route direction follows the detector: active detectors route from their start link to the
    // closure, and inactive ones route from the closure to the detector's start link.
    if (a.Active)
    {
      return e.FindRoute(a.Start, b.LinkId, VHelper.CorridorDemandClass.GeneralPurpose).Item1;
    }

    return e.FindRoute(b.LinkId, a.Start, VHelper.CorridorDemandClass.GeneralPurpose).Item1;
  }
}
