/*
 * Propagates peak-period traffic volumes from static routing decisions through links and
 * connectors. Each static decision's arriving volume is split over its routes by route fraction
 * divided by its own demand. Volume that passes a link or connector is recorded under a
 * "decisionID-routeID" key. Routes that carry partial decisions are broken down further by the
 * recursive pair ProcessPartialDecisions and RecordDecisionRouteVolumes. Downstream static
 * decisions found along the way are pushed on a shared stack for the caller to process, and
 * parking-lot demand can be accumulated as routes are distributed. GetUpstreamVolume reads route
 * end markers and stored pass-by volumes, so earlier propagation must have filled them before a
 * downstream decision is assigned.
 */
using Clipper2Lib;
using NLog;
using QuickGraph;
using QuickGraph.Algorithms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Documents;
using CorridorEditor;
using Path = System.IO.Path;
using Settings = VHelper.Properties.Settings;


namespace VHelper;

public partial class VISSIMNetwork
{
    /// <summary>
    /// This method is used to assign demand for upstream routing decision
    /// It is an iterative process since there is convergence problem
    /// </summary>
    private void AssignVolumesFromDecision(RoutingDecision dec, Stack<RoutingDecision> nextStatics, TimePeriod peakPeriod)
    {
        // The loop covers every static decision on dec's start link from distance 0 onward, not
        // only dec. Static decisions reached further downstream are pushed on nextStatics for the
        // caller rather than handled here.
        foreach (var nextdec in GetSortedDecisionsOnLinkAfterDistance(dec.StartLinkID, 0, peakPeriod, ParkingKind.Static))
        {
            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info($"Calculate demand for [{nextdec.ID}]");
            }
            // totalVol is the decision's own demand for the period and is the denominator of every
            // route split ratio below. upstreamVolume is what actually arrives from upstream.
            var totalVol = nextdec.GetUpstreamDemandVolume(peakPeriod);
            var upstreamVolume = GetUpstreamVolume(nextdec, peakPeriod);
            // remainDemand is the arriving volume not yet held as unassigned or cumulative
            // assigned volume. Only when it exceeds CalcDemandVolConvergence is the decision
            // distributed again, so a repeated call with no new arrivals changes nothing. Example:
            // upstream 800, unassigned 500 and cumulative 290 give 10, which is skipped when the
            // threshold is 10 or more.
            var remainDemand = upstreamVolume.TotalVolume - nextdec.GetUnassignedVolume().TotalVolume - nextdec.GetCumulativeAssignedVoulume().TotalVolume;

            // With zero own demand no split ratio can be formed, since totalVol is the divisor.
            // All arriving volume is stored as demand and nothing is sent down the routes.
            if (totalVol == 0)
            {
                // if in theory demand does not exist on this route
                nextdec.SetDemandVolume(upstreamVolume);
                continue;
            }
            else if (remainDemand > Settings.Default.CalcDemandVolConvergence)
            {
                // Only these vehicle types are moved into unassigned volume and later copied to
                // the route end marker.
                List<int> vTypeCodes = GetVehicleTypeIds(nextdec);
                // assign demand to next dec's vehicle types
                SetRemainingVolume(nextdec, upstreamVolume, vTypeCodes);

                foreach (var nextRoute in nextdec.Routes.Values)
                {
                    bool skipDistribution;
                    // A route that ends on its own start link is normally skipped. The exception
                    // is a forward route with no component links or connectors that lists at least
                    // one known partial decision while ConsiderPartialRoute is on.
                    if (nextRoute.StartLinkID == nextRoute.EndLinkID)
                    {
                        if (nextRoute.ComponentLinkConnector.Count == 0 && nextRoute.EndDistance > nextRoute.StartDistance && Settings.Default.ConsiderPartialRoute)
                        {
                            // single route explosion
                            skipDistribution = !nextRoute.PartialDecisionIDs.Any(id => PartialRoutingDecisions.ContainsKey(id));
                        }
                        else
                        {
                            skipDistribution = true;
                        }
                    }
                    else
                    {
                        skipDistribution = false;
                    }

                    // Each route receives the unassigned volume times fraction/totalVol. Example:
                    // unassigned 600, fraction 30 and totalVol 100 give 180 on this route.
                    if (!skipDistribution)
                    {
                        // if turning route doesn't consider partial routing (explosion)
                        if (!Settings.Default.ConsiderPartialRoute || nextRoute.PartialDecisionIDs.Count == 0)
                        {
                            // using split ratio 
                            DistributeRouteVolume(nextdec, nextRoute, totalVol, peakPeriod);

                        }
                        else
                        {
                            // Only the first listed partial decision with positive demand of its
                            // own decides which vehicle types are exploded through partial
                            // decisions.
                            RoutingDecision mergeDecision = nextRoute.PartialDecisionIDs.Select(id => PartialRoutingDecisions[id])
                                .FirstOrDefault(d => d.GetUpstreamDemandVolume(peakPeriod) > 0);

                            // next partial decision doesn't overlap with the static decision
                            if (mergeDecision == null)
                            {
                                // using split ratio 
                                DistributeRouteVolume(nextdec, nextRoute, totalVol, peakPeriod);
                            }
                            else
                            {
                                // Get veh types for the next partial decision                          
                                var vtypes = GetVehicleTypeIds(mergeDecision);

                                // Get the available volume for intermediate partial decision, which exclude unassigned volume
                                var avaDecision = new RoutingDecision();
                                // avaDecision is only a holder. Its unassigned vector is
                                // initialised for all vehicle types and then receives nextdec's
                                // unassigned volume for the merge decision's types alone.
                                avaDecision.GetUnassignedVolume().InitializeCombinationVector(VehicleTypes);
                                foreach (var vtype in vtypes)
                                {
                                    avaDecision.GetUnassignedVolume().VolumebyVehicleType[vtype] = nextdec.GetUnassignedVolume().VolumebyVehicleType[vtype];
                                }


                                // A smaller total means nextdec carries types the partial decision
                                // does not handle. The shared types are exploded first and then
                                // zeroed on nextdec, so the second call carries only the remaining
                                // types as the parent route. Example: car 400 and truck 100 with a
                                // car-only partial decision send car 400 to the first call and
                                // truck 100 to the second.
                                if (avaDecision.GetUnassignedVolume().TotalVolume < nextdec.GetUnassignedVolume().TotalVolume)
                                {
                                    // assign demand to partial routing decision route
                                    ProcessPartialDecisions(nextRoute, avaDecision.GetUnassignedVolume() * (nextRoute.GetFractionFor(peakPeriod) / totalVol),
                                        nextdec.ID.ToString(), peakPeriod, " : explode from the partial decision");

                                    foreach (var vtype in vtypes)
                                    {
                                        // Zeroing these types keeps them out of the following
                                        // parent-route call. SetRemainingVolume after this block
                                        // refills unassigned volume from upstreamVolume, but
                                        // cumulative assigned volume stays zero for these types.
                                        nextdec.GetUnassignedVolume().VolumebyVehicleType[vtype] = 0;
                                        nextdec.GetCumulativeAssignedVoulume().VolumebyVehicleType[vtype] = 0;

                                    }

                                    // process the original partial decision
                                    ProcessPartialDecisions(nextRoute, nextdec.GetUnassignedVolume() * (nextRoute.GetFractionFor(peakPeriod) / totalVol), nextdec.ID.ToString(), peakPeriod,
                                        " : parent route");

                                }
                                else
                                {
                                    // Every unassigned type is covered by the partial decision, so
                                    // the whole route share goes through partial-decision
                                    // processing with no extra label.
                                    ProcessPartialDecisions(nextRoute, nextdec.GetUnassignedVolume() * (nextRoute.GetFractionFor(peakPeriod) / totalVol), nextdec.ID.ToString(), peakPeriod, string.Empty);
                                }

                            }


                        }
                    }

                    // restore upstream demand
                    SetRemainingVolume(nextdec, upstreamVolume, vTypeCodes);

                    // create a route for evaluation:  share the final route demand
                    var routeEM = GetRouteEndMarkerbyDecisionRoute(nextRoute.EndLinkID, nextdec.ID, nextRoute.ID, ParkingKind.Static);

                    // Because unassigned volume has just been refilled from upstream, the end
                    // marker gets each handled type's full route share even when partial
                    // processing zeroed types above. Downstream decisions read this
                    // AvailableVolumebyVT in GetUpstreamVolume, so it must be set before
                    // propagation continues.
                    foreach (var vehClass in vTypeCodes)
                    {
                        if (routeEM != null)
                            routeEM.AvailableVolumebyVT.VolumebyVehicleType[vehClass] =
                                nextdec.GetUnassignedVolume().VolumebyVehicleType[vehClass] * nextRoute.GetFractionFor(peakPeriod) / totalVol;
                    }

                    // A null result means no static decision follows this route's end marker. The
                    // volume is then walked on by PropagateVolume from the route's end link at
                    // distance 0 with split ratio fraction/totalVol.
                    var decisionsOnTheLink = GetStaticDecisionsClosestAfterGreenMarker(routeEM, peakPeriod);
                    if (decisionsOnTheLink == null)
                    {
                        // Final link
                        PropagateVolume(nextRoute.EndLinkID, nextdec.ID.ToString(), nextRoute.ID.ToString(), 0, nextdec.GetUnassignedVolume(), nextRoute.GetFractionFor(peakPeriod) / totalVol, peakPeriod, nextStatics);

                    }
                    else
                    {
                        foreach (var decision in decisionsOnTheLink)
                        {
                            // Meeting the same decision after its own route end would feed its
                            // output back into its input, so assignment stops with an exception
                            // naming the decision.
                            if (decision.ID == nextdec.ID)
                            {
                                throw new InvalidOperationException($"Decision {nextdec.ID} may have the donwstream decision under the same link" + Environment.NewLine +
                                                                  "Please check the network");
                            }

                            // The Contains check keeps a decision on the stack at most once,
                            // however many routes reach it.
                            if (!nextStatics.Contains(decision))
                                nextStatics.Push(decision);

                        }

                        // send to next routes
                        DistributeVolumeAlongLink(routeEM.AvailableVolumebyVT, "D_" + nextdec.ID.ToString() + "-R_" + nextRoute.ID.ToString() + "-C_", nextRoute.EndLinkID, nextRoute.EndDistance,
                            peakPeriod, new HashSet<string>(), nextStatics);

                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks one route's volume forward until a static decision is met, recording inputVolume *
    /// splitRatio on each link or connector it passes. The volume and ratio are passed on unchanged
    /// through the recursion and are multiplied only where recorded. On a connector the walk
    /// continues on the link given by GetSourceId, from the distance returned by GetSpeed.
    /// </summary>
    private void PropagateVolume(long linkID, string decisionID, string routeID,
        double startDistance, PassByComboVolume inputVolume, double splitRatio, TimePeriod peakPeriod,
        Stack<RoutingDecision> nextStatics)
    {
        try
        {
            if (Settings.Default.Logging)
            {
                DiagnosticReporter.AppLog.Info($@"Explode Decision: [{decisionID}], Route ID: [{routeID}] ---------ON Link/Connector [{linkID}]");
            }

            if (IsLink(linkID))
            {
                // Only the first connector of the returned list is followed. The whole list is
                // used only to test whether all its connectors lie on the same link.
                var outConnectors = Get_OutConnectors_onLink_AfterDistance_Greenmarker(Links[linkID], decisionID, routeID,
                    startDistance);
                var parentLink = Links[linkID];

                if (outConnectors.Count > 0)
                {
                    bool allConnectorLogic = AllOnSameLink(outConnectors);
                    var nextConnector = outConnectors[0];
                    // Fewer lanes on the connector than on its parent link are reported only when
                    // the routed volume exceeds CalcDemandVolConvergence. With
                    // DiscardUndecidedVolumes on and connectors not all on one link, the report's
                    // short code becomes Resource.Other.
                    if (nextConnector.NumofLanes < parentLink.NumofLanes)
                    {
                        var shortCode = $"C_{nextConnector.ID}";

                        if (Settings.Default.DiscardUndecidedVolumes && !allConnectorLogic)
                        {
                            shortCode = Resource.Other;
                        }
                        if (inputVolume.TotalVolume * splitRatio > Settings.Default.CalcDemandVolConvergence)
                        {
                            var msg = $@"Lane numbers between the parent link [{linkID}] and the connector [{nextConnector.ID}] are different" + Environment.NewLine +
                                      $@"VHelper splits the demand of [{Math.Round(inputVolume.TotalVolume * splitRatio, 1)}] veh/h from the link [{linkID}]";

                            // With a single out connector the message says the demand is discarded
                            // rather than split.
                            if (outConnectors.Count == 1)
                            {
                                msg = $@"Lane numbers between the parent link [{linkID}] and the external link OR parking lot [{nextConnector.ID}] are different" + Environment.NewLine +
                                          $@"VHelper discards the demand of [{Math.Round(inputVolume.TotalVolume * splitRatio, 1)}] veh/h from the link [{linkID}]";
                            }

                            DiagnosticReporter.Error(this, $@"Decision: [{decisionID}] Route: [{routeID}]", msg, shortCode,
                                        nextConnector.GetLocation(), link: null, decision: null, route: null);

                        }

                    }



                    // The walk stops here only when lanes differ, DiscardUndecidedVolumes is on
                    // and the connectors are not all on one link. In that case the volume goes no
                    // further than the error report above.
                    if (nextConnector.NumofLanes == parentLink.NumofLanes || !Settings.Default.DiscardUndecidedVolumes || allConnectorLogic)
                    {
                        var nextConnectorID = nextConnector.ID;

                        // Without a static decision on the connector, the volume is recorded as a
                        // pass-by combination and the walk recurses onto the connector from
                        // distance 0.
                        if (!ExistAnyStaticDecision_OnLinkConnector(nextConnectorID, 0, peakPeriod))
                        {
                            RecordPassByCombo(nextConnectorID, decisionID, routeID, inputVolume * splitRatio, string.Empty);
                            PropagateVolume(nextConnectorID, decisionID, routeID, 0, inputVolume, splitRatio, peakPeriod, nextStatics);
                        }
                        else
                        {
                            // The volume is written straight into the connector's pass-by
                            // components under "decisionID-routeID". GetUpstreamVolume sums these
                            // for a decision on this connector that has no earlier static decision
                            // on it.
                            Connectors[nextConnectorID].GetPassbyVolumeComponents()[decisionID + "-" + routeID] =
                                inputVolume * splitRatio;

                            var decisions = GetStaticDecisionsClosestOnLinkAfterDistance(nextConnector.ID, 0, peakPeriod);


                            if (decisions != null)
                            {
                                // Reversing before pushing puts the first returned decision on top
                                // of the stack, so it is popped first.
                                decisions.Reverse();
                                foreach (var staticdec in decisions)
                                {
                                    if (staticdec != null && !nextStatics.Contains(staticdec))
                                        nextStatics.Push(staticdec);
                                }


                            }

                            DistributeVolumeAlongLink(inputVolume * splitRatio, "D_" + decisionID + "-R_" + routeID + "-C_", nextConnectorID, 0,
                                peakPeriod, new HashSet<string>(), nextStatics);

                        }

                    }

                }

            }
            // In case, decision is located on the connector
            else
            {
                // For a connector the check runs on the link from GetSourceId, starting at the
                // distance from GetSpeed. Without a static decision there, the walk simply
                // continues on that link.
                if (!ExistAnyStaticDecision_OnLinkConnector(Connectors[linkID].GetSourceId(), Connectors[linkID].GetSpeed(), peakPeriod))
                {
                    RecordPassByCombo(Connectors[linkID].GetSourceId(), decisionID,
                        routeID,
                        inputVolume * splitRatio,
                        string.Empty);
                    PropagateVolume(Connectors[linkID].GetSourceId(), decisionID, routeID,
                        Connectors[linkID].GetSpeed(), inputVolume,
                        splitRatio, peakPeriod,
                        nextStatics);


                }

                else
                {
                    // parent link: add link and subsequent decisions
                    if (Connectors[linkID].GetSourceId() != Connectors[linkID].GetLinkId())
                    {
                        // add first link to this connector
                        Links[Connectors[linkID].GetSourceId()].GetPassbyVolumeComponents()[decisionID + "-" + routeID] =
                            inputVolume * splitRatio;
                    }

                    // Every static decision after that distance is queued, not only the closest
                    // one. The volume is then handed to DistributeVolumeAlongLink from the same
                    // distance.
                    foreach (var decision in GetSortedDecisionsOnLinkAfterDistance(Connectors[linkID].GetSourceId(),
                                 Connectors[linkID].GetSpeed(), peakPeriod, ParkingKind.Static))
                    {
                        if (decision != null && !nextStatics.Contains(decision))
                            nextStatics.Push(decision);

                    }

                    DistributeVolumeAlongLink(inputVolume * splitRatio, "D_" + decisionID + "-R_" + routeID + "-C_", Connectors[linkID].GetSourceId(),
                        Connectors[linkID].GetSpeed(),
                        peakPeriod, new HashSet<string>(),
                        nextStatics);

                }
            }
        }
        catch (Exception ex)
        {
            // An exception anywhere in this call, including nested PropagateVolume or
            // DistributeVolumeAlongLink calls, is shown in a message box and not rethrown. The
            // caller therefore carries on with its next route.
            MessageBox.Show(ex.Message, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }



    /// <summary>
    /// Sums the volume reaching dec. If a static decision sits earlier on the same link, it takes
    /// that decision's cumulative assigned volume plus end-marker volumes between the two.
    /// Otherwise it takes the link's vehicle inputs, end markers from the link start and stored
    /// pass-by components.
    /// </summary>
    private PassByComboVolume GetUpstreamVolume(RoutingDecision dec, TimePeriod peakPeriod)
    {
        PassByComboVolume inputDemand;

        // in the upper link section
        var upstreamDecisions = GetStaticDecisionsTheVeryBeforeOnSameLink(dec, peakPeriod);

        inputDemand = new PassByComboVolume();
        inputDemand.InitializeCombinationVector(VehicleTypes);

        if (upstreamDecisions != null)
        {
            // Only the first returned upstream decision is used.
            var upstream = upstreamDecisions[0];
            inputDemand += upstream.GetCumulativeAssignedVoulume();

            var endmarkers = GetRouteEndMarkersbetweenDistance(dec.StartLinkID, upstream.StartDistance,
                dec.StartDistance, ParkingKind.Static);
            foreach (var endmarker in endmarkers)
            {
                inputDemand += endmarker.AvailableVolumebyVT;
            }
        }

        else
        {
            // get network inputs

            var generators = GetVehicleInputs_onSameLink(dec, peakPeriod);

            foreach (var generator in generators)
            {
                inputDemand += generator.GetTotalVolume();
            }

            // A lower bound just below zero keeps an end marker placed at the very start of the
            // link inside the range.
            var otherEndMarkers = GetRouteEndMarkersbetweenDistance(dec.StartLinkID, -0.0001, dec.StartDistance, ParkingKind.Static);
            foreach (var endmarker in otherEndMarkers)
            {
                inputDemand += endmarker.AvailableVolumebyVT;
            }

            if (IsLink(dec.StartLinkID))
            {
                // These components are the volumes PropagateVolume stored for routes of other
                // decisions reaching this link or connector.
                foreach (var prefix in Links[dec.StartLinkID].GetPassbyVolumeComponents())
                {
                    inputDemand += prefix.Value;
                }
            }
            else if (IsConnector(dec.StartLinkID))
            {
                foreach (var prefix in Connectors[dec.StartLinkID].GetPassbyVolumeComponents())
                {
                    inputDemand += prefix.Value;
                }
            }
        }

        return inputDemand;

    }

    /// <summary>
    /// Copies arriving volume for the listed vehicle types into unassigned volume and stores the
    /// rest as demand. Types not listed keep their previous unassigned value. Example: upstream car
    /// 500 and truck 50, list {car}, unassigned truck 0, gives unassigned car 500 and demand car 0,
    /// truck 50.
    /// </summary>
    private void SetRemainingVolume(RoutingDecision nextdec, PassByComboVolume inputDemand,
        List<int> vehicleTypeCodes)
    {
        // assign demand to next dec

        foreach (var vtype in vehicleTypeCodes)
        {
            nextdec.GetUnassignedVolume().VolumebyVehicleType[vtype] = inputDemand.VolumebyVehicleType[vtype];

        }

        nextdec.SetDemandVolume(inputDemand - nextdec.GetUnassignedVolume());


    }

    /// <summary>
    /// The key is decisionID-routeID plus addon. A repeated key overwrites the stored volume in
    /// PassByComboVolumeDict, and its prefix is added to a link or connector only once. An ID that
    /// is neither link nor connector is stored only in the dictionary.
    /// </summary>
    private void RecordPassByCombo(long linkID, string decisionID, string routeID, PassByComboVolume volume, string addon)
    {
        var prefix = decisionID + "-" + routeID + addon;
        PassByComboVolumeDict[prefix] = volume;

        if (IsLink(linkID))
        {
            if (!Links[linkID].GetDecisionPrefixes().Contains(prefix))
            {
                Links[linkID].GetDecisionPrefixes().Add(prefix);
            }
        }
        else if (IsConnector(linkID))
        {
            if (!Connectors[linkID].GetDecisionPrefixes().Contains(prefix))
            {
                Connectors[linkID].GetDecisionPrefixes().Add(prefix);
            }
        }
    }

    /// <summary>
    /// Records the route's share on every component except the route's start link. The share is
    /// unassigned volume times fraction/totalVol, for example 600 * 30 / 100 = 180.
    /// </summary>
    private void DistributeRouteVolume(RoutingDecision decision, RouteSegment route, double totalVol, TimePeriod period)
    {
        if (Settings.Default.Logging)
        {
            DiagnosticReporter.AppLog.Info(string.Format(StringTable.Lookup(114523954), decision.ID, route.ID) + StringTable.Lookup(114523931) +
                                           (decision.GetUnassignedVolume() * (route.GetFractionFor(period) / totalVol)).TotalVolume.ToString());
        }

        foreach (int id in route.ComponentLinkConnector)
        {
            if (id != route.StartLinkID)
            {
                RecordPassByCombo(id, decision.ID.ToString(), route.ID.ToString(),
                    decision.GetUnassignedVolume() * (route.GetFractionFor(period) / totalVol), string.Empty);
            }
        }

        if (Settings.Default.CalculateParkingDemand)
        {
            CalculateParkingDemand(decision.StartDistance, route, decision.GetUnassignedVolume() * (route.GetFractionFor(period) / totalVol), period);
        }
    }

    /// <summary>
    /// Splits forParkingLotVolume among parking lots reached by parking decisions along the route,
    /// visiting start link, components and end link in order. Each vehicle type is given out at
    /// most once, because it is zeroed in forParkingLotVolume after the first parking decision that
    /// handles it. The caller's object is therefore changed.
    /// </summary>
    public void CalculateParkingDemand(double startDist, RouteSegment route, PassByComboVolume forParkingLotVolume, TimePeriod period)
    {
        List<long> links = new List<long>();
        links.Add(route.StartLinkID);
        links.AddRange(route.ComponentLinkConnector);
        links.Add(route.EndLinkID);

        // Distinct drops repeats of the start or end link while keeping first-seen order, so index
        // 0 stays the route start.
        var comps = links.Distinct().ToList();

        for (int dd = 0; dd < comps.Count; dd++)
        {
            if (!LinkConnectorsDict.ContainsKey(comps[dd])) continue;

            double fromdistance = 0;

            // The first element is searched from startDist and an element after a connector from
            // that connector's GetSpeed value. Any other element is searched from 0.
            if (dd == 0)
            {
                fromdistance = startDist;
            }
            else if (IsConnector(comps[dd - 1]))
            {
                fromdistance = Connectors[comps[dd - 1]].GetSpeed();
            }

            var decisions = GetSortedDecisionsOnLinkAfterDistance(comps[dd], fromdistance, period, ParkingKind.Parking);
            //processed per a centroid/parkinglot link

            foreach (var dec in decisions)
            {
                var vtypes = GetVehicleTypeIds(dec);

                var totalVol = dec.GetTotalDemandVolume();

                if (forParkingLotVolume.TotalVolume > 0)
                {
                    // Each lot gets volume * throughput/total demand * route fraction/fraction
                    // sum. Example: car 200, throughput 300, total 600 and fractions 30 and 70
                    // give 30 and 70 vehicles. The checks below keep both divisors positive.
                    var routeFractionSum = dec.Routes.Values.Sum(r => r.GetFractionFor(period));
                    foreach (var route2 in dec.Routes)
                    {
                        var id = route2.Value.EndParkingLot;


                        if (ParkingLots.ContainsKey(id) && totalVol > 0 && routeFractionSum > 0)
                        {
                            foreach (var vtype in vtypes)
                            {
                                ParkingLots[id].DemandVolumeByVehicleType[vtype] +=
                                    forParkingLotVolume.VolumebyVehicleType[vtype] * (dec.GetThroughputVolume(period.GetStartSeconds()) / totalVol)
                                    * (route2.Value.GetFractionFor(period) / routeFractionSum);


                            }
                        }
                    }

                    // disable the combination that contains at least an answer

                    foreach (var vtype in vtypes)
                    {
                        // This runs even when no lot received volume, so these types are never
                        // offered to a later parking decision.
                        forParkingLotVolume.VolumebyVehicleType[vtype] = 0;

                    }
                }
            }
        }
    }

    /// <summary>
    /// Breaks inputDemand on parentRoute down at its partial decisions. Each component of the route
    /// is marked as plain, as the entry of a partial decision, or as covered by one, and pass-by
    /// volume is recorded accordingly. Entries recurse through RecordDecisionRouteVolumes into the
    /// partial decision's own routes.
    /// </summary>
    private void ProcessPartialDecisions(RouteSegment parentRoute, PassByComboVolume inputDemand, string decisionID,
        TimePeriod peakPeriod, string addon)
    {
        int routeIndex;

        if (inputDemand.TotalVolume <= 0) return;
        if (Settings.Default.Logging)
        {
            DiagnosticReporter.AppLog.Info(StringTable.Lookup(114524010) + decisionID + "-" + parentRoute.ID.ToString() + addon +
                                           StringTable.Lookup(114523931) + inputDemand.TotalVolume.ToString());
        }

        // interval from start to the first partial decision
        List<int> forParkingLotCalculation = new List<int>();
        // One marker per component: -1 records the full demand as a plain component, -2 records
        // nothing because a partial decision's routes cover it, and a value of 0 or more indexes
        // PartialDecisionIDs at the component where that decision's volume enters.
        foreach (var id in parentRoute.ComponentLinkConnector)
            forParkingLotCalculation.Add(-1);

        Dictionary<long, long> parentLinkID = new Dictionary<long, long>();
        Dictionary<long, long> additionalParentLinkIDForLinkEndDecison = new Dictionary<long, long>();
        Dictionary<long, PassByComboVolume> parentLinkBackedDemandCombination = new Dictionary<long, PassByComboVolume>();
        Dictionary<long, PassByComboVolume> additionalDemandDifferenceCombination = new Dictionary<long, PassByComboVolume>();
        Dictionary<int, long> connectorToPartialVolumeMap = new Dictionary<int, long>();

        foreach (var id in parentRoute.PartialDecisionIDs)
        {
            if (!PartialRoutingDecisions.TryGetValue(id, out var dec)) continue;

            if (!HasVolumeForDecision(dec, inputDemand)) continue;


            if (dec.GetUpstreamDemandVolume(peakPeriod) <= 0)
            {
                continue;
            }

            var route = dec.Routes.Values.FirstOrDefault();
            if (route == null)
            {
                continue;
            }

            // modifiedSplit starts as a zero vector shaped like inputDemand and receives only the
            // vehicle types the partial decision handles.
            var modifiedSplit = inputDemand * 0;
            foreach (var vtype in GetVehicleTypeIds(dec))
            {
                if (inputDemand.ContainsVehicleType(vtype))
                {
                    modifiedSplit[vtype] = inputDemand[vtype];
                }

            }

            // A partial route moving forward within one link covers no parent components, so it is
            // exploded at once instead of being mapped onto components.
            if (route.StartLinkID == route.EndLinkID && route.EndDistance > route.StartDistance)
            {
                RecordDecisionRouteVolumes(dec, modifiedSplit, parentRoute, decisionID, peakPeriod, addon);
            }
            else
            {
                // Add throws if an ID appears twice in PartialDecisionIDs.
                additionalParentLinkIDForLinkEndDecison.Add(id, route.StartLinkID);
                parentLinkID.Add(id, route.EndLinkID);

                additionalDemandDifferenceCombination.Add(id, modifiedSplit);
                parentLinkBackedDemandCombination.Add(id, inputDemand - modifiedSplit);

            }
        }


        foreach (var id in parentRoute.PartialDecisionIDs)
        {

            // IndexOf returns the first occurrence, which is the index stored in the marker.
            routeIndex = parentRoute.PartialDecisionIDs.IndexOf(id);

            if (additionalParentLinkIDForLinkEndDecison.ContainsKey(id) && parentLinkID.ContainsKey(id))
            {
                var parentStartIndex = parentRoute.ComponentLinkConnector.IndexOf(additionalParentLinkIDForLinkEndDecison[id]);
                var parentEndIndex = parentRoute.ComponentLinkConnector.IndexOf(parentLinkID[id]);
                //-1: parent end link = decision's enklink (it's the end link of the decision route)
                if (parentEndIndex < 0 && parentLinkID[id] == parentRoute.EndLinkID)
                {
                    // When the partial route ends on the parent route's end link, which is not in
                    // the component list, the end index is moved past the list so all components
                    // after the start are covered.
                    parentEndIndex = parentRoute.ComponentLinkConnector.Count + 1;
                }


                // Example: components [10, 11, 12, 13] and a partial route from 10 to 13 give
                // start 0 and end 3. Component 1 gets the route index, component 2 gets -2, and
                // the remainder is mapped to components 1 and 2.
                if (parentStartIndex + 1 <= parentEndIndex - 1 && parentStartIndex + 1 < forParkingLotCalculation.Count) forParkingLotCalculation[parentStartIndex + 1] = routeIndex;

                for (var j = parentStartIndex + 2; j <= parentEndIndex - 1 && j < forParkingLotCalculation.Count; j++)
                {
                    forParkingLotCalculation[j] = -2;
                }

                // back process of decision where additional component exits if parent length > 0
                if (parentLinkBackedDemandCombination[id].TotalVolume > 0)
                {
                    // The remainder, demand types the partial decision does not handle, is
                    // recorded on the covered components in the loop below.
                    for (var j = parentStartIndex + 1; j <= parentEndIndex - 1 && j < forParkingLotCalculation.Count; j++)
                    {
                        connectorToPartialVolumeMap[j] = id;
                    }
                }

            }


        }


        var calPark = false;
        // Components equal to the parent's start link are skipped, since the volume is already on
        // it.
        for (var i = 0; i < parentRoute.ComponentLinkConnector.Count; i++)
        {
            var id = parentRoute.ComponentLinkConnector[i];

            // partial decision exists on a connector 
            if (id != parentRoute.StartLinkID)
            {

                // back process
                if (connectorToPartialVolumeMap.TryGetValue(i, out var dc))
                {
                    // The addon extends the key with the partial decision ID, so remainder entries
                    // do not overwrite the parent's own entry.
                    RecordPassByCombo(id, decisionID, parentRoute.ID.ToString(),
                        parentLinkBackedDemandCombination[dc],
                        addon + StringTable.Lookup(114523976) + dc.ToString() + StringTable.Lookup(114318631));
                }

                var partialid = forParkingLotCalculation[i];
                // explode route
                if (partialid >= 0)
                {
                    // The marker is an index into PartialDecisionIDs, which is turned back into
                    // the decision ID.
                    var pid = parentRoute.PartialDecisionIDs[partialid];
                    if (PartialRoutingDecisions.ContainsKey(pid))
                        RecordDecisionRouteVolumes(PartialRoutingDecisions[pid], additionalDemandDifferenceCombination[pid], parentRoute, decisionID, peakPeriod, addon);
                }

                // this is like a regular connector
                else if (forParkingLotCalculation[i] == -1)
                {
                    // Parking demand is computed at most once per call, on the first plain
                    // component found.
                    RecordPassByCombo(id, decisionID, parentRoute.ID.ToString(), inputDemand, addon);

                    if (Settings.Default.CalculateParkingDemand)
                    {
                        var parkingStaticDecisionDistance = 0d;

                        // The search starts from the static decision's start distance when
                        // decisionID names a static decision, otherwise from 0.
                        if (StaticRoutingDecisions.ContainsKey(Convert.ToInt64(decisionID)))
                        {
                            parkingStaticDecisionDistance = StaticRoutingDecisions[Convert.ToInt64(decisionID)].StartDistance;
                        }

                        if (!calPark)
                        {
                            CalculateParkingDemand(parkingStaticDecisionDistance, parentRoute, inputDemand * 1, peakPeriod);
                            calPark = true;
                        }
                    }

                }


            }
        }


    }

    /// <summary>
    /// Splits volume over the partial decision's routes by fraction/totalVol and processes each
    /// share recursively, labelled with the parent decision and route. Example: volume 120,
    /// fractions 25 and 75 and totalVol 100 give 30 and 90. Routes with zero fraction and decisions
    /// with no demand receive nothing.
    /// </summary>
    private void RecordDecisionRouteVolumes(RoutingDecision decision, PassByComboVolume volume, RouteSegment parentRoute,
        string decisionID, TimePeriod period, string addon)
    {
        var totalVol = decision.GetUpstreamDemandVolume(period);
        if (totalVol <= 0) return;

        foreach (var route in decision.Routes.Values)
        {
            var fraction = route.GetFractionFor(period);
            if (fraction <= 0) continue;

            ProcessPartialDecisions(route, volume * (fraction / totalVol), decision.ID.ToString(), period,
                StringTable.Lookup(114318639) + decisionID + "-" + parentRoute.ID.ToString() + StringTable.Lookup(114318631) + addon);
        }
    }


    /// <summary>
    /// True when any vehicle type of the decision is present in the vector with positive volume.
    /// </summary>
    private bool HasVolumeForDecision(RoutingDecision decision, PassByComboVolume volumCombination)
    {
        var availveh = GetVehicleTypeIds(decision);
        return availveh.Any(veh => volumCombination.ContainsVehicleType(veh) && volumCombination[veh] > 0);

    }

    /// <summary>
    /// True when the two decisions have at least one vehicle type in common.
    /// </summary>
    private bool ShareVehicleClass(RoutingDecision decision1, RoutingDecision decision2)
    {
        var veh1 = GetVehicleTypeIds(decision1);
        var veh2 = GetVehicleTypeIds(decision2);

        var intersection = veh1.Intersect(veh2);

        return intersection.Any() ? true : false;

    }


}
