/*
 * Checks a loaded traffic-simulation network for coding problems and records each finding through
 * AppUtilities.AddIssueRecord, along with an optional issues collection and a map point where one
 * can be found. It also fills in driving-behaviour defaults. When ShortDistanceUnit is 1 it
 * converts distance and deceleration parameters to feet and appends "typ." and "default" lines to
 * their descriptions. The checks only read the shared Links, Connectors, routing-decision,
 * Detectors, SignalControllers and DrivingBehaviorTypes collections. ApplyDrivingBehaviorDefaults
 * is the one step that changes the behaviour objects in place, and
 * CheckCoding_DrivingBehaviorRanges later reads those same values together with their _Min and
 * _Max bounds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;
using ClosedXML;
using ClosedXML.Excel;
using CsvHelper;
using CsvHelper.Configuration;
using MatrixLib;
using Newtonsoft.Json;
using NLog;
using NumTextBox;
using OsmSharp;
using Color = System.Windows.Media.Color;
using Path = System.IO.Path;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Throws ArgumentNullException for a null table before touching any behaviour. The
        /// hard-coded defaults and unit conversion run first, and
        /// DrivingBehaviorCatalog.ApplyParameters runs after them on the same network.
        /// </summary>
        internal void ApplyNetworkDefaults(ParameterTable parameters) { bool isMissing = parameters == null; if (isMissing) { throw new ArgumentNullException("projectSettings cannot be null"); } ApplyDrivingBehaviorDefaults(); DrivingBehaviorCatalog.ApplyParameters(this, parameters); }

        /// <summary>
        /// For each behaviour: cycle-track kinds get fixed defaults, with w99cc0/cc8/cc9 at 0.6/9/0
        /// when NetworkVersion is 1400 or higher and 0.5/3.5/1.5 below. Other behaviours get
        /// 200/200/-0.5 for "WIEDEMANN 2" (culture-aware, case-insensitive match) and 100/100/-1
        /// otherwise. w99cc1 takes the central value of its time distribution only when w99cc1Distr
        /// is not -1 and is a key in TimeDistributions. With ShortDistanceUnit 1, eight parameters
        /// have their value, min, max and default converted. Nothing guards against a repeat call,
        /// so a second run converts and appends again.
        /// </summary>
        private void ApplyDrivingBehaviorDefaults() { foreach (var behavior in DrivingBehaviorTypes.Values) { if (behavior.IsCycleTrackKind) { behavior.decelRedDistOwn_Default = 100; behavior.decelRedDistTrail_Default = 100; behavior.accDecelTrail_Default = -1; bool isNewVersion = NetworkVersion >= 1400; behavior.w99cc0_Default = isNewVersion ? 0.6 : 0.5; behavior.w99cc1_Default = 0.5; behavior.w99cc2_Default = 0; behavior.w99cc8_Default = isNewVersion ? 9 : 3.5; behavior.w99cc9_Default = isNewVersion ? 0 : 1.5; } else { bool isWiedemann = string.Equals(behavior.carFollowModType, "WIEDEMANN 2", StringComparison.CurrentCultureIgnoreCase); if (isWiedemann) { behavior.decelRedDistOwn_Default = 200; behavior.decelRedDistTrail_Default = 200; behavior.accDecelTrail_Default = -0.5; } else { behavior.decelRedDistOwn_Default = 100; behavior.decelRedDistTrail_Default = 100; behavior.accDecelTrail_Default = -1; } } int distributionId = behavior.w99cc1Distr; bool hasDistribution = distributionId != -1; if (hasDistribution) { bool isKnown = TimeDistributions.ContainsKey(distributionId); if (isKnown) { behavior.w99cc1 = TimeDistributions[distributionId].GetCentralValue(); } } bool isImperial = ShortDistanceUnit == 1; if (isImperial) { behavior.w99cc0 = UnitConverter.MetersToFeet(behavior.w99cc0); behavior.w99cc0_Min = UnitConverter.MetersToFeet(behavior.w99cc0_Min); behavior.w99cc0_Max = UnitConverter.MetersToFeet(behavior.w99cc0_Max); behavior.w99cc0_Default = UnitConverter.MetersToFeet(behavior.w99cc0_Default); behavior.w99cc0_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w99cc0, 2) + " ft" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w99cc0_Default, 2) + " ft"; behavior.w99cc2 = UnitConverter.MetersToFeet(behavior.w99cc2); behavior.w99cc2_Min = UnitConverter.MetersToFeet(behavior.w99cc2_Min); behavior.w99cc2_Max = UnitConverter.MetersToFeet(behavior.w99cc2_Max); behavior.w99cc2_Default = UnitConverter.MetersToFeet(behavior.w99cc2_Default); behavior.w99cc2_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w99cc2, 2) + " ft" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w99cc2_Default, 2) + " ft"; behavior.w74ax = UnitConverter.MetersToFeet(behavior.w74ax); behavior.w74ax_Min = UnitConverter.MetersToFeet(behavior.w74ax_Min); behavior.w74ax_Max = UnitConverter.MetersToFeet(behavior.w74ax_Max); behavior.w74ax_Default = UnitConverter.MetersToFeet(behavior.w74ax_Default); behavior.w74ax_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w74ax, 2) + " ft" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w74ax_Default, 2) + " ft"; behavior.maxDecelOwn = UnitConverter.MetersToFeet(behavior.maxDecelOwn); behavior.maxDecelOwn_Min = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Min); behavior.maxDecelOwn_Max = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Max); behavior.maxDecelOwn_Default = UnitConverter.MetersToFeet(behavior.maxDecelOwn_Default); behavior.maxDecelOwn_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn, 2) + " ft/s²" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.maxDecelOwn_Default, 2) + " ft/s²"; behavior.maxDecelTrail = UnitConverter.MetersToFeet(behavior.maxDecelTrail); behavior.maxDecelTrail_Min = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Min); behavior.maxDecelTrail_Max = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Max); behavior.maxDecelTrail_Default = UnitConverter.MetersToFeet(behavior.maxDecelTrail_Default); behavior.maxDecelTrail_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail, 2) + " ft/s²" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.maxDecelTrail_Default, 2) + " ft/s²"; behavior.accDecelOwn = UnitConverter.MetersToFeet(behavior.accDecelOwn); behavior.accDecelOwn_Min = UnitConverter.MetersToFeet(behavior.accDecelOwn_Min); behavior.accDecelOwn_Max = UnitConverter.MetersToFeet(behavior.accDecelOwn_Max); behavior.accDecelOwn_Default = UnitConverter.MetersToFeet(behavior.accDecelOwn_Default); behavior.accDecelOwn_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn, 2) + " ft/s²" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.accDecelOwn_Default, 2) + " ft/s²"; behavior.accDecelTrail = UnitConverter.MetersToFeet(behavior.accDecelTrail); behavior.accDecelTrail_Min = UnitConverter.MetersToFeet(behavior.accDecelTrail_Min); behavior.accDecelTrail_Max = UnitConverter.MetersToFeet(behavior.accDecelTrail_Max); behavior.accDecelTrail_Default = UnitConverter.MetersToFeet(behavior.accDecelTrail_Default); behavior.accDecelTrail_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail, 2) + " ft/s²" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.accDecelTrail_Default, 2) + " ft/s²"; behavior.minHdwy = UnitConverter.MetersToFeet(behavior.minHdwy); behavior.minHdwy_Min = UnitConverter.MetersToFeet(behavior.minHdwy_Min); behavior.minHdwy_Max = UnitConverter.MetersToFeet(behavior.minHdwy_Max); behavior.minHdwy_Default = UnitConverter.MetersToFeet(behavior.minHdwy_Default); behavior.minHdwy_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.minHdwy, 2) + " ft" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.minHdwy_Default, 2) + " ft"; behavior.coopDecel = UnitConverter.MetersToFeet(behavior.coopDecel); behavior.coopDecel_Min = UnitConverter.MetersToFeet(behavior.coopDecel_Min); behavior.coopDecel_Max = UnitConverter.MetersToFeet(behavior.coopDecel_Max); behavior.coopDecel_Default = UnitConverter.MetersToFeet(behavior.coopDecel_Default); behavior.coopDecel_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.coopDecel, 2) + " ft/s²" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.coopDecel_Default, 2) + " ft/s²"; } behavior.w99cc1_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w99cc1, 2) + " s" + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w99cc1_Default, 2) + " s"; behavior.w74bxAdd_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd, 2) + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w74bxAdd_Default, 2); behavior.w74bxMult_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.w74bxMult, 2) + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.w74bxMult_Default, 2); behavior.decelRedDistOwn_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn, 2) + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.decelRedDistOwn_Default, 2); behavior.decelRedDistTrail_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail, 2) + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.decelRedDistTrail_Default, 2); behavior.safDistFactLnChg_Description += Environment.NewLine + "typ. = " + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg, 2) + Environment.NewLine + "default = " + FormatHelpers.FormatPlaceholders(behavior.safDistFactLnChg_Default, 2); } }

        /// <summary>
        /// Reports routing decisions that have destination ids from GetZeroFlowLinkIds, then checks
        /// every route of every decision. A route is reported when it is not a valid path, when it
        /// ends upstream of the decision on the decision's own start link, or when its last
        /// connector's end distance lies past the route's end distance.
        /// </summary>
        public void CheckCoding_Routings(VISSIMDiagnosticIssues issues = null, IssueSeverity origin = default)
        {
            // Static decisions are copied in first and partial ones second, so both kinds go
            // through the same checks and issues are recorded in that order.
            List<VehicleInput2> routingsDecisions = new List<VehicleInput2>();
            foreach (VehicleInput2 routingDecision in StaticRoutingDecisions.Values)
            {
                routingsDecisions.Add(routingDecision);
            }
            foreach (VehicleInput2 routingDecision in PartialRoutingDecisions.Values)
            {
                routingsDecisions.Add(routingDecision);
            }

            foreach (VehicleInput2 routingDecision in routingsDecisions)
            {
                // The returned ids are joined for the message, so [12, 40] is reported as "12,
                // 40".
                List<int> destinationRoutes = routingDecision.GetZeroFlowLinkIds();
                if (destinationRoutes.Count > 0)
                {
                    LinkModel sourceLink;
                    // If the decision's start link cannot be resolved, no issue is recorded for
                    // these ids, even when the list is non-empty.
                    bool result = TryGetRoad(routingDecision.StartLinkID, out sourceLink);
                    if (result)
                    {
                        // The issue is placed on the start link at the decision's StartDistance.
                        Point dp5 = sourceLink.GetPointAtDistance(routingDecision.StartDistance);


                        string id = string.Join(", ", destinationRoutes);
                        AppUtilities.AddIssueRecord(this, string.Format("Routing decision '{1}' of type '{0}'", routingDecision.RoutingType, routingDecision.ID), "Missing destination routes from routing decision: " + id, "Check the routing decision.", dp5, null,null,null,null,null,false, issues, origin);

                    }
                }

                //foreach route
                foreach (RouteChoice route in routingDecision.Routes.Values)
                {

                    // The result is ignored on purpose. When the link is not found, sourceLink is
                    // null, so sourceDistance below becomes null and the issues fall back to a
                    // default point.
                    TryGetRoad(route.StartLinkID, out LinkModel sourceLink);
                    string errorTitle = string.Format("Routing decision '{1}' of type '{0}', Route-ID ={2}", routingDecision.RoutingType, routingDecision.ID, route.ID);

                    Point? sourceDistance = sourceLink?.GetPointAtDistance(route.StartDistance);

                    // Item1 is false when some id in the route's full component list is not known
                    // to the network, and Item2 carries the text that is added to the message.
                    var result1 = NetworkHelpers.FindFirstUnknownId(this, route.FullComponentList.ToArray());
                    if (!result1.Item1)
                    {
                        if (sourceDistance.HasValue)
                        {
                            AppUtilities.AddIssueRecord(this, errorTitle, "Route isn't a valid path: " + result1.Item2, "Check the route.", sourceLink.GetPointAtDistance(route.StartDistance), null,null,null,null,null,false, issues, origin);
                        }
                        else
                        {
                            AppUtilities.AddIssueRecord(this, errorTitle, "Route isn't a valid path: " + result1.Item2, "Check the route.", default, null,null,null,null,null,false, issues, origin);
                        }
                    }

                    // This case only applies when the route ends on the same link the decision
                    // starts on. For example, a decision starting at 50 with a route ending at 20
                    // on that link is reported.
                    if (route.EndLinkID == routingDecision.StartLinkID && route.EndDistance < routingDecision.StartDistance)
                    {
                        if (sourceDistance.HasValue)
                        {
                            AppUtilities.AddIssueRecord(this, errorTitle, "Destination is before source: RD startLink, start is after end of route", "Check the route.", sourceLink.GetPointAtDistance(route.StartDistance), null,null,null,null,null,false, issues, origin);
                        }
                        else
                        {
                            AppUtilities.AddIssueRecord(this, errorTitle, "Destination is before source: RD startLink, start is after end of route", "Check the route.", default, null,null,null,null,null,false, issues, origin);
                        }
                    }

                    // Only routes that end on a link and list at least one connector are checked.
                    // Only the last listed connector is examined, and only if it is a known
                    // connector.
                    if (IsLink(route.EndLinkID) && route.ComponentLinkConnector.Count > 0)
                    {
                        Int64 lastConnectorId = route.ComponentLinkConnector[route.ComponentLinkConnector.Count - 1];
                        if (IsConnector(lastConnectorId))
                        {
                            SegmentProfile lastConnector = Connectors[lastConnectorId];
                            // The connector's EndDistance() is compared with the route's
                            // EndDistance. Equal values are not reported.
                            if (lastConnector.EndDistance() > route.EndDistance)
                            {
                                // GetValueOrDefault places the issue at a default point when the
                                // route's start link was not found.
                                AppUtilities.AddIssueRecord(this, errorTitle, string.Format("Last component connector ({0})  starts after end of route", lastConnectorId), "Check the route.", sourceDistance.GetValueOrDefault(), null,null,null,null,null,false, issues, origin);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two checks in turn against the same issues collection. Only the port check uses
        /// projectDirectory.
        /// </summary>
        public void CheckCoding_Detectors(string projectDirectory = null, VISSIMDiagnosticIssues issues = null)
        {
            ReportZeroLengthDetectors(issues);
            CheckCoding_DetectorPorts(projectDirectory, issues);
        }

        /// <summary>
        /// Records one issue per detector whose Length is exactly 0. The issue is placed at the
        /// detector's position on its link, or at a default point when the link cannot be resolved.
        /// </summary>
        private void ReportZeroLengthDetectors(VISSIMDiagnosticIssues issues)
        {
            foreach (Detector det in Detectors.Values)
            {
                bool isZeroLength = det.Length == 0;
                if (isZeroLength)
                {
                    // When the link id is unknown, road stays null and the else branch records the
                    // issue without a location.
                    TryGetRoad(det.LinkID, out LinkModel road);
                    string id = string.Format("Detector {0} (SCID={1}, port={2}) on link {3}", det.ID, det.SCID, det.PortNumber, det.LinkID);
                    bool hasRoad = road != null;
                    if (hasRoad)
                    {
                        AppUtilities.AddIssueRecord(this, id, "Unsupported detector (length = 0)", "Testcase does not work for detectors with length 0.", road.GetPointAtDistance(det.Position), null,null,null,null,null,false, issues);
                    }
                    else
                    {
                        AppUtilities.AddIssueRecord(this, id, "Unsupported detector (length = 0)", "Testcase does not work for detectors with length 0.", default, null,null,null,null,null,false, issues);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for narrower connectors leaving near the end of a link in an almost straight line,
        /// where lane changes onto them may have too little room. Such connectors are reported when
        /// the lane-change distance range computed for them is shorter than their start distance.
        /// </summary>
        public void CheckCoding_ConnectorLCDistance(VISSIMDiagnosticIssues issues = null)
        {
            // The variable is declared outside the loop because TryGetValue fills it through out
            // on each pass. After a failed lookup it must not be used, which is why that case is
            // skipped.
            LinkGeometry link = default;
            foreach (KeyValuePair<Int64, SegmentProfile> keyValuePair in Connectors)
            {
                // The value returned by StartTick() is used as a key into Links. Null connectors
                // and connectors whose key is missing are skipped.
                bool skip = keyValuePair.Value == null || !Links.TryGetValue(keyValuePair.Value.StartTick(), out link);
                if (skip)
                {
                    continue;
                }
                // A candidate has fewer lanes than the link, starts less than 12 before the link's
                // end, and has an end angle under 30 in magnitude. For example, on a 200 long link
                // a connector starting at 195 gives 5 < 12.
                bool isCandidate = keyValuePair.Value.NumofLanes < link.NumofLanes && link.Length - keyValuePair.Value.StartDistance() < 12 && System.Math.Abs(keyValuePair.Value.GetEndAngle()) < 30;
                if (isCandidate)
                {
                    int inLanes = 0;
                    // Uses the link's full length as the cutoff, so every incoming connector on
                    // the link counts. Null entries add no lanes but still count toward
                    // inConnectors.Count.
                    List<SegmentProfile> inConnectors = Get_InConnectors_onLink_BeforeDistance_SortbyNumLanes(link, link.Length);
                    foreach (SegmentProfile inConnector in inConnectors)
                    {
                        bool hasConnector = inConnector != null;
                        if (hasConnector)
                        {
                            inLanes += inConnector.NumofLanes;
                        }
                    }
                    // Critical means either several incoming connectors exactly fill the link's
                    // lanes, or a single one supplies fewer lanes than the link has. For example,
                    // a 3-lane link fed by connectors of 2 and 1 lanes gives 3 == 3 with a count
                    // of 2.
                    bool isCritical = inLanes == link.NumofLanes && inConnectors.Count > 1 || inLanes < link.NumofLanes && inConnectors.Count == 1;
                    if (isCritical)
                    {
                        // The accumulator's Sum is the distance compared below. Its Buckets, when
                        // present, are listed in the message.
                        DelayAccumulator accumulator = this.ComputeLaneChangeDistanceRange(keyValuePair.Value);
                        // The comparison is strict, so a Sum equal to the connector's start
                        // distance is not reported.
                        bool tooShort = accumulator.Sum < keyValuePair.Value.StartDistance();
                        if (tooShort)
                        {
                            // Sum is formatted in the network's short-distance unit. When there
                            // are no buckets, a generic lane-change message naming the link is
                            // used instead.
                            string message = accumulator.HasBuckets ? "stays on corridor for " + UnitConverter.FormatDistanceFor(accumulator.Sum, this.ShortDistanceUnit) + ", " + string.Format("lanes {0} of connector {1}", string.Join(", ", accumulator.Buckets), link.ID) : string.Format("Lane change on link {0} used in critical connector", link.ID);
                            AppUtilities.AddIssueRecord(this, string.Format("Connector {0} used in critical lane change",keyValuePair.Value.ID), message, " ", keyValuePair.Value.GetMidpoint(), null,null,null,null,null,false, issues);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags links whose outgoing connectors near the end carry fewer lanes than both the link
        /// itself and the links those connectors lead to. The issue is placed at the last point of
        /// the link's polyline.
        /// </summary>
        public void CheckCoding_MissingConnectors(VISSIMDiagnosticIssues issues = null)
        {
            foreach (LinkGeometry line in Links.Values)
            {
                double linkLength = line.Length;
                // Only connectors leaving within the last 10 of the link's length are counted.
                List<SegmentProfile> outConnectors = Get_OutConnectors_onLink_AfterDistance(line, linkLength - 10, false);
                int outLanes = 0;
                int nextLanes = 0;
                foreach (SegmentProfile connector in outConnectors)
                {
                    outLanes += connector.NumofLanes;
                    // A connector whose end is not a known link adds to outLanes but adds nothing
                    // to nextLanes.
                    bool hasNextLink = Links.ContainsKey(connector.EndTick());
                    if (hasNextLink)
                    {
                        nextLanes += Links[connector.EndTick()].NumofLanes;
                    }
                }
                // Both conditions must hold. A link with no outgoing connectors gives 0 < 0 for
                // the second test and is not reported. A 3-lane link with one 2-lane connector
                // into a 3-lane link gives 2 < 3 on both tests and is reported.
                bool lacksConnectors = outLanes < line.NumofLanes && outLanes < nextLanes;
                if (lacksConnectors)
                {
                    AppUtilities.AddIssueRecord(this, string.Format("Link {0}", line.ID), "link has not enough outgoing connectors", "Subsequent link has more lanes starting at the end of the link", line.GetPolyline()[line.GetPolyline().Count - 1], null,null,null,null,null,false, issues);
                }
            }
        }


        /// <summary>
        /// Compares each applicable catalog parameter of each used driving behaviour against its
        /// own _Min and _Max bounds and reports out-of-range values together with the acceptable
        /// range.
        /// </summary>
        public void CheckCoding_DrivingBehaviorRanges(VISSIMDiagnosticIssues issues = null)
        {
            // Values are read by reflection. Every applicable parameter therefore needs double
            // properties named after GetSettingName(), plus the "_Min" and "_Max" variants. A
            // missing property makes GetProperty return null, and the GetValue call then throws
            // NullReferenceException.
            Type type = typeof(VISSIMDrivingBehavior);
            Dictionary<int, LinkTypeSummary> usages = LinkTypeSummary.BuildSummaries(this);
            bool isImperial = this.ShortDistanceUnit == 1;

            // Behaviours are visited in ID order, which fixes the order of the recorded issues.
            foreach (VISSIMDrivingBehavior behav in DrivingBehaviorTypes.Values.OrderBy(b => b.ID))
            {
                LinkTypeSummary usage = LinkTypeSummary.GetSummaryOrEmpty(usages, behav.ID);
                // Behaviours that no link or connector uses are skipped entirely.
                bool unused = usage.GetTotalCount() == 0;
                if (unused) { continue; }

                string prefix = $"Driving behavior {behav.ID} ({behav.Name})";
                // The same usage suffix is attached to every issue for this behaviour.
                string suffix = " Usage: " + FormatPluralCount(usage.LinkCount, "link") + " and " + FormatPluralCount(usage.GetConnectorCount(), "lane") + ".";

                foreach (BehaviorParameter val in DrivingBehaviorCatalog.DefaultParameters)
                {
                    bool notApplicable = !DrivingBehaviorCatalog.AppliesTo(val, behav);
                    if (notApplicable) { continue; }
                    double value = (double)type.GetProperty(val.GetSettingName()).GetValue(behav);
                    double lower = (double)type.GetProperty(val.GetSettingName() + "_Min").GetValue(behav);
                    double upper = (double)type.GetProperty(val.GetSettingName() + "_Max").GetValue(behav);
                    // Bounds are always treated as exclusive here. The same flag also decides the
                    // opening bracket of the range text below.
                    bool inclusive = false;
                    bool outOfRange = DrivingBehaviorCatalog.IsOutsideBounds(value, lower, upper, inclusive);
                    if (!outOfRange)
                        continue;

                    // Ordering the bounds lets a range stored with min and max swapped still print
                    // low to high.
                    double min = Math.Min(lower, upper);
                    double max = Math.Max(lower, upper);
                    // A blank unit or "m/s(²)" prints no unit. A metric unit in an imperial
                    // network has "m/s" replaced by "ft/s", so "m/s²" prints as "ft/s²".
                    string unit = (val.GetUnitSuffix().Length == 0 || val.GetUnitSuffix() == "m/s(²)" ? "" : " "+(val.IsMetric() && isImperial?val.GetUnitSuffix().Replace("m/s", "ft/s"):val.GetUnitSuffix()));

                    string minStr = BehaviorParameter.FormatNumber(min);
                    // An open upper bound prints as "(<min> s, inf)". Otherwise the text is "<min>
                    // ... <max>" followed by the unit, with no bracket because inclusive is false.
                    string rangeStr = double.IsPositiveInfinity(max) 
                        ? (inclusive?"[":"(")+minStr+ unit + ", inf)" 
                        : (inclusive ? "[" : "") +minStr +" ... "+ BehaviorParameter.FormatNumber(max) + unit;
                    // The 1e-6 tolerance means a value flagged by IsOutsideBounds but within that
                    // margin of a bound is described as "out of bounds" rather than too high or
                    // too low.
                    string directionStr = (value > max + 1e-6) ? "too high" : (value < min - 1e-6 ? "too low" : "out of bounds");
                    AppUtilities.AddIssueRecord(this, prefix, val.Parameter+" = "+BehaviorParameter.FormatNumber(Math.Round(value, 2))+unit + $" ({directionStr}). Acceptable range: " + rangeStr+"." , suffix, default, null,null,null,null,null,false, issues);
                }
            }
        }


        /// <summary>
        /// For each signal head on a link, two checks run. First, it reports connectors that start
        /// up to 6 before the head and leave from its lane, unless the connector is a sharp turn
        /// off the edge lane. Second, once per link at most, it reports the first lane within ±10
        /// of the head that has neither a head nor a covering connector.
        /// </summary>
        public void CheckCoding_SignalHeads(VISSIMDiagnosticIssues issues = null)
        {
            // Acts as a set of link ids that already have a missing-head issue. Only links that
            // were actually reported are added, so other links are checked again for each head on
            // them.
            Dictionary<long, bool> reportedLinks = new Dictionary<long, bool>();
            // Left-hand driving moves the edge lane and flips the sign of the turn angle tested
            // below.
            bool isUKLeftHand = ProjectSettings.IsUKLeftHand;
            foreach (KeyValuePair<long, VISSIMSignalController> signalController in SignalControllers)
            {
                foreach (KeyValuePair<long, VISSIMSignalGroup> signalGroup in signalController.Value.SignalGroups)
                {
                    foreach (VISSIMSignalHead signalHead in signalGroup.Value.SignalHeads)
                    {
                        bool isLink = IsLink(signalHead.LinkConnectorID);
                        if (!isLink)
                        {
                            continue;
                        }
                        LinkGeometry link = Links[signalHead.LinkConnectorID];
                        // Lane 1 is the edge lane for right-hand networks. For left-hand networks
                        // it is the highest-numbered lane.
                        int edgeLane = 1;
                        if (isUKLeftHand)
                        {
                            edgeLane = link.NumofLanes;
                        }
                        // Connectors starting in the 6 before the head's position are considered.
                        foreach (SegmentProfile connector in Get_OutConnectors_onLink_BetweenDistance(link, signalHead.Distance - 6.0, signalHead.Distance))
                        {
                            bool usesLane = connector != null && connector.GetFromLanes().Contains(signalHead.LaneID);
                            if (!usesLane)
                            {
                                continue;
                            }
                            double angle = connector.GetEndAngle();
                            // A turn counts as sharp at an end angle of at least 45 for right-hand
                            // driving, or at most -45 for left-hand. It is exempt only when it
                            // also leaves from the edge lane.
                            bool isTurnOnEdgeLane = ((isUKLeftHand && angle <= -45.0) || (!isUKLeftHand && angle >= 45.0)) && connector.GetFromLanes().Contains(edgeLane);
                            if (!isTurnOnEdgeLane)
                            {
                                // For example, a head at 100 and a connector starting at 97 give
                                // an offset of 3 in the message.
                                double offset = signalHead.Distance - connector.StartDistance();
                                AppUtilities.AddIssueRecord(this, string.Format("{0} is located too close after end of connector", $"Signal Head {signalHead.ID}"), string.Format("{0} is only {1:0.###} m after the start of the connector {2}", $"Lane {signalHead.LaneID} on link {link.ID}", offset, connector.ID) + ". " + string.Format("Connector ends at {0:0.###} m.  SH is at {1:0.###} m.", connector.StartDistance(), signalHead.Distance), $"Adapt SignalHead longitudinal positioning", link.GetPointAtDistance(signalHead.Distance), null,null,null,null,null,false, issues);
                            }
                        }
                        // Once a link has a missing-head issue, the rest of this head's checks are
                        // skipped.
                        bool notYetReported = !reportedLinks.ContainsKey(link.ID);
                        if (!notYetReported)
                        {
                            continue;
                        }
                        Dictionary<int, bool> lanesWithHeads = new Dictionary<int, bool>();
                        // Lanes are marked as covered by any head within 10 either side of the
                        // current head.
                        List<VISSIMSignalHead> signalHeads = GetSignalHeads(link.ID, signalHead.Distance - 10.0, signalHead.Distance + 10.0);
                        foreach (VISSIMSignalHead head in signalHeads)
                        {
                            lanesWithHeads[head.LaneID] = true;
                        }
                        // Connectors within the same ±10 window decide which lanes need a head.
                        // When there are none, every lane does.
                        List<SegmentProfile> nearbyConnectors = Get_OutConnectors_onLink_BetweenDistance(link, signalHead.Distance - 10.0, signalHead.Distance + 10.0);
                        bool connectorHasHeads = false;
                        foreach (SegmentProfile nearbyConnector in nearbyConnectors)
                        {
                            // A single nearby connector carrying heads anywhere from 0 to its
                            // length plus 100 is enough to exempt all lanes of this link.
                            bool hasHeads = GetSignalHeads(nearbyConnector.ID, 0.0, nearbyConnector.Length + 100.0).Count > 0;
                            if (hasHeads)
                            {
                                connectorHasHeads = true;
                                break;
                            }
                        }
                        // Lanes are numbered from 1 to NumofLanes, matching LaneID and
                        // GetFromLanes().
                        for (int j = 1; j <= link.NumofLanes; j++)
                        {
                            // The list is rebuilt on each pass but holds the same lanes every
                            // time.
                            List<int> source = nearbyConnectors.SelectMany((SegmentProfile c) => c.GetFromLanes()).ToList();
                            // A lane is missing a head when no nearby head covers it and it feeds
                            // a nearby connector, or when there are no nearby connectors, and no
                            // nearby connector has heads.
                            bool lacksHead = !lanesWithHeads.ContainsKey(j) && (source.Count == 0 || source.Contains(j)) && !connectorHasHeads;
                            if (lacksHead)
                            {
                                bool leavesViaConnector = false;
                                // The edge lane is exempt when a connector leaves that lane within
                                // 6 of the head, such as a free turn.
                                bool isEdgeLane = j == edgeLane;
                                if (isEdgeLane)
                                {
                                    List<SegmentProfile> laneConnectors = Get_OutConnectors_onLinkLane_BetweenDistance(link, signalHead.Distance - 6.0, signalHead.Distance + 6.0, edgeLane);
                                    bool hasLaneConnectors = laneConnectors.Count > 0;
                                    if (hasLaneConnectors)
                                    {
                                        leavesViaConnector = true;
                                    }
                                }
                                // Only the first missing lane is reported. The break then ends the
                                // lane loop for this head.
                                bool shouldReport = !leavesViaConnector;
                                if (shouldReport)
                                {
                                    AppUtilities.AddIssueRecord(this, "No signal head(s) on link", string.Format("No signal head on link {0} lane {1}", link.ID, j), "Adapt network or ignore", link.GetPointAtDistance(signalHead.Distance), null,null,null,null,null,false, issues);
                                    reportedLinks[link.ID] = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Builds a ConnectorSignalIndex for this network using the project directory and the
        /// left-hand setting, then runs it. No issues collection is passed, so whatever Run records
        /// is handled inside that class.
        /// </summary>
        public void CheckCoding_ConflictAreas(string projectDirectory)
        {
            ConnectorSignalIndex conflictAreaChecker = new ConnectorSignalIndex(this, projectDirectory, null, ProjectSettings.IsUKLeftHand, ProjectSettings, null, null, true, null);
            conflictAreaChecker.Run();
        }
    }
}
