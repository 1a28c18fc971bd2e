// Moved aside unchanged from VISSIMNetwork_Related_Objects.cs (out of the build): the other version's volume
// distribution along links, its decision look-ups, speed diagnostics, route deletion and connector-angle tests. They
// call members that exist nowhere in the built model under a certain name (CollectionHelper's hidden members,
// IssueReporter, SegmentProfile/LinkGeometry PassByVolumes and StartModelPosition, VehicleInput2.CalcDemandFromInputs,
// VehicleInput.CalcDemand_OnlyDuring, TimePeriod.StartTime/Length, DiagnosticIssue.GetFixDetail, IssueLevel,
// SpeedDecisionDiagnostics, CheckConnectorAngles, LinkModel.RouteEndMarkers(), GeometryHelper.getVector,
// getLocation_Geometric) or compare the routing zone type with ParkingKind/IssueCategory. Their callers are the
// moved-aside VISSIMNetwork.PeriodVolumes.cs, VISSIMNetwork.VolumePropagation.cs and out-of-build windows; nothing built calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        private void DistributeVolumeAlongLink(Volume volume, string passByKey, long linkConnectorID, double distance, TimePeriod period, HashSet<string> visited, Stack<VISSIMRoutingDecision> decisionStack)
        {
            bool isLink = IsLink(linkConnectorID);
            string context = (decisionStack == null ? "Volume distribution " : "Decision volume distribution ") + passByKey;

            if (Properties.Settings.Default.Logging)
                IssueReporter.AppLog.Info(string.Format("{0}: distributing on link/connector {1}", context, linkConnectorID));

            string visitKey = linkConnectorID.ToString() + "_" + distance.ToString("F3");
            if (visited.Contains(visitKey))
                return;
            visited.Add(visitKey);

            try
            {
                List<VISSIMRoutingDecision> decisions = GetSortedDecisionsOnLinkAfterDistance(linkConnectorID, distance, period, IssueCategory.Static);

                if (decisionStack == null & isLink && CollectionHelper.HasItems(decisions))
                {
                    List<VISSIMConnector> outConnectors = Get_OutConnectors_onLink_AfterDistance(Links[linkConnectorID], distance, false);
                    if (CollectionHelper.HasItems(outConnectors))
                    {
                        VISSIMConnector firstConnector = outConnectors[0];
                        decisions.RemoveAll(d => d.StartDistance > firstConnector.GetPosition());
                    }
                }

                if (CollectionHelper.HasItems(decisions))
                {
                    Volume remaining = volume * 1d;
                    foreach (var decision in decisions)
                    {
                        if (decisionStack != null && !decisionStack.Contains(decision))
                            decisionStack.Push(decision);

                        if (decision.CalcDemandFromInputs(period) > 0)
                        {
                            foreach (int vehType in GetVehicleTypeIds(decision))
                                remaining.VolumebyVehicleType[vehType] = 0;
                        }
                    }

                    if (decisionStack != null)
                        distance = decisions.Last().StartDistance;

                    if (remaining.TotalVolume > 0)
                    {
                        if (isLink)
                        {
                            VISSIMLink link = Links[linkConnectorID];
                            List<VISSIMConnector> connectors = SortedOutConnectorsAfterDistance(link, distance, decisionStack != null);
                            if (connectors.Count > 0)
                            {
                                bool sameTarget = AllOnSameLink(connectors);
                                VISSIMConnector connector = connectors[0];
                                if (connector.NumofLanes < link.NumofLanes)
                                {
                                    string fix = string.Format("Check the lanes of connector {0}.", connector.ID);
                                    if (Properties.Settings.Default.DiscardUndecidedVolumes && !sameTarget)
                                        fix = "Add a routing decision before the connectors.";

                                    if (remaining.TotalVolume > Properties.Settings.Default.CalcDemandVolConvergence)
                                    {
                                        string issue = string.Format("{0} veh/h left undecided on link {1} before connectors with fewer lanes.", Math.Round(remaining.TotalVolume, 1), linkConnectorID);
                                        if (connectors.Count == 1)
                                            issue = string.Format("{0} veh/h left undecided on link {1} before a connector with fewer lanes.", Math.Round(remaining.TotalVolume, 1), linkConnectorID);
                                        IssueReporter.Report(this, context, issue, fix, connector.StartModelPosition());
                                    }
                                }

                                if ((connector.NumofLanes == link.NumofLanes || !Properties.Settings.Default.DiscardUndecidedVolumes) | sameTarget)
                                {
                                    connector.PassByVolumes()[passByKey] = remaining;
                                    DistributeVolumeAlongLink(remaining, passByKey, connector.ID, 0, period, visited, decisionStack);
                                }
                            }
                        }
                        else
                        {
                            VISSIMConnector connector = Connectors[linkConnectorID];
                            if (connector.GetSourceId() != connector.GetLinkId())
                                Links[connector.GetSourceId()].PassByVolumes()[passByKey] = remaining;
                            DistributeVolumeAlongLink(remaining, passByKey, connector.GetSourceId(), connector.GetSpeed(), period, visited, decisionStack);
                        }
                    }
                }
                else
                {
                    if (isLink)
                    {
                        List<VISSIMConnector> connectors = SortedOutConnectorsAfterDistance(Links[linkConnectorID], distance, decisionStack != null);
                        VISSIMLink link = Links[linkConnectorID];
                        if (CollectionHelper.HasItems(connectors))
                        {
                            bool sameTarget = AllOnSameLink(connectors);
                            VISSIMConnector connector = connectors[0];
                            if (connector.NumofLanes < link.NumofLanes)
                            {
                                string fix = string.Format("Check the lanes of connector {0}.", connector.ID);
                                if (Properties.Settings.Default.DiscardUndecidedVolumes && !sameTarget)
                                    fix = "Add a routing decision before the connectors.";

                                if (volume.TotalVolume > Properties.Settings.Default.CalcDemandVolConvergence)
                                {
                                    string issue = string.Format("{0} veh/h without a decision on link {1} continue to connectors with fewer lanes.", Math.Round(volume.TotalVolume, 1), linkConnectorID);
                                    if (connectors.Count == 1)
                                        issue = string.Format("{0} veh/h without a decision on link {1} continue to a connector with fewer lanes.", Math.Round(volume.TotalVolume, 1), linkConnectorID);
                                    IssueReporter.Report(this, context, issue, fix, connector.StartModelPosition());
                                }
                            }

                            if ((connector.NumofLanes == link.NumofLanes || !Properties.Settings.Default.DiscardUndecidedVolumes) | sameTarget || connector.GetLinkId() == connector.GetSourceId())
                            {
                                connector.PassByVolumes()[passByKey] = volume;
                                DistributeVolumeAlongLink(volume, passByKey, connector.ID, 0, period, visited, decisionStack);
                            }
                        }
                    }
                    else
                    {
                        if (Connectors[linkConnectorID].GetSourceId() != Connectors[linkConnectorID].GetLinkId())
                            Links[Connectors[linkConnectorID].GetSourceId()].PassByVolumes()[passByKey] = volume;
                        DistributeVolumeAlongLink(volume, passByKey, Connectors[linkConnectorID].GetSourceId(), Connectors[linkConnectorID].GetSpeed(), period, visited, decisionStack);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + context + " on link/connector " + linkConnectorID.ToString(), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private static bool IsIgnoredDiagnostic(DiagnosticIssue item)
        {
            return item.GetFixDetail() == IssueLevel.WarningOfOnlyRestrictedTurnDemand ||
                item.Item == "Forbidden movement has for one or more vehicle class non-zero volumes." ||
                item.Item == "Undefined traffic composition that is used in vehicle input. All vehicle classes are initialized to zero demand in the traffic composition regarding vehicle input." ||
                item.Item == "Undefined vehicle class that is used in traffic composition. This vehicle class is initialized to zero demand in the traffic composition.";
        }

        internal VISSIMDiagnosticIssues BuildSpeedDiagnostics(int displayStartTime, int displayEndTime)
        {
            var log = new SpeedDecisionDiagnostics(this).CollectDiagnostics(displayStartTime, displayEndTime);
            CheckConnectorAngles(log);
            return log;
        }

        internal void ReplaceDiagnosticIssues(VISSIMDiagnosticIssues newErrorsList)
        {
            ErrorMessages.RemoveAll(IsIgnoredDiagnostic);
            foreach (var item in newErrorsList)
                ErrorMessages.Add(item);
        }

        public void DeleteRoute(Route route)
        {
            if (route.RoutingType == IssueCategory.Static && StaticRoutingDecisions.ContainsKey(route.RouteDecisionID))
            {
                VISSIMRoutingDecision kasd = StaticRoutingDecisions[route.RouteDecisionID];
                kasd.Routes.Remove(route.ID);
            }
            else if (route.RoutingType == IssueCategory.Partial && PartialRoutingDecisions.ContainsKey(route.RouteDecisionID))
            {
                var p = PartialRoutingDecisions[route.RouteDecisionID];
                p.Routes.Remove(route.ID);
            }

            long endLinkConnectorID = route.EndLinkID;
            if (LinkConnectorsDict.ContainsKey(endLinkConnectorID))
            {
                var linkOrConnector = LinkConnectorsDict[endLinkConnectorID];


                for (int i = 0; i < linkOrConnector.RouteEndMarkers().Count; i++)
                {
                    var item = linkOrConnector.RouteEndMarkers()[i];
                    if (item.RoutingType == route.RoutingType && item.RouteDecisionID == route.RouteDecisionID && item.RouteID == route.ID)
                        linkOrConnector.RouteEndMarkers().Remove(item);
                }
            }
        }

        public List<VISSIMRoutingDecision> GetStaticDecisionsClosestAfterGreenMarker(RouteEndMarker endMarker, TimePeriod period)
        {
            if (endMarker == null)
                return null;

            List<VISSIMRoutingDecision> thisDecisionsList = new List<VISSIMRoutingDecision>();

            foreach (var decisionkeyValue in StaticRoutingDecisions)
                if (decisionkeyValue.Value.StartLinkID == endMarker.LinkID && decisionkeyValue.Value.StartDistance >= endMarker.Distance && decisionkeyValue.Value.RoutingType == IssueCategory.Static)
                    if (decisionkeyValue.Value.CalcDemandFromInputs(period) > 0)
                        thisDecisionsList.Add(decisionkeyValue.Value);

            thisDecisionsList.Sort();

            if (thisDecisionsList.Count > 0)
            {
                List<VISSIMRoutingDecision> closestSDs = new List<VISSIMRoutingDecision>();

                for (int i = 0; i < thisDecisionsList.Count; i++)
                    if (i == 0 || (i > 0 && thisDecisionsList[i].StartDistance == thisDecisionsList[0].StartDistance))
                        closestSDs.Add(thisDecisionsList[i]);

                return closestSDs;
            }
            else
                return null;
        }

        public List<VISSIMRoutingDecision> GetStaticDecisionsClosestOnLinkAfterDistance(long linkConnectorID, double distance, TimePeriod period)
        {
            var thisDecisionsList = GetSortedDecisionsOnLinkAfterDistance(linkConnectorID, distance, period);

            if (thisDecisionsList != null && thisDecisionsList.Count > 0)
            {
                List<VISSIMRoutingDecision> closestSDs = new List<VISSIMRoutingDecision>();

                for (int i = 0; i < thisDecisionsList.Count; i++)
                    if (i == 0 || (i > 0 && thisDecisionsList[i].StartDistance == thisDecisionsList[0].StartDistance))
                        closestSDs.Add(thisDecisionsList[i]);

                return closestSDs;
            }
            else
                return null;
        }

        public List<VISSIMRoutingDecision> GetSortedDecisionsOnLinkAfterDistance(long linkConnectorID, double distance, TimePeriod period, IssueCategory rType = IssueCategory.Static)
        {
            VISSIMLinkConnector linkOrConnector = LinkConnectorsDict[linkConnectorID];

            List<VISSIMRoutingDecision> thisDecisionsList;

            switch (rType)
            {
                case IssueCategory.Static:
                    thisDecisionsList = StaticRoutingDecisions.Values.Where(d => d.StartLinkID == linkConnectorID && d.RoutingType == rType && d.StartDistance >= distance && d.CalcDemandFromInputs(period) != 0).OrderBy(d => d.StartDistance).ThenBy(d => d.ID).ToList(); break;
                case IssueCategory.Parking:
                    thisDecisionsList = ParkingRoutingDecisions.Values.Where(d => d.StartLinkID == linkConnectorID && d.RoutingType == rType && d.StartDistance >= distance && d.CalcDemandFromInputs(period) != 0).OrderBy(d => d.StartDistance).ThenBy(d => d.ID).ToList(); break;
                default:
                    throw new ArgumentException("The routing type is invalid; rType: " + rType + ". Only decisions with the static and parking types are possible.", "rType");
            }

            for (int i = thisDecisionsList.Count - 1; i > 0; i--)
                for (int j = i - 1; j >= 0; j--)
                    if (thisDecisionsList[i].StartDistance == thisDecisionsList[j].StartDistance && HasOverlappingVehicleTypes(thisDecisionsList[i], thisDecisionsList[j]))
                    { 
                        IssueReporter.Report(this,
                           $"Some {rType} routing decision have overlapping vehicle type with decision no.: {thisDecisionsList[i].ID} and {thisDecisionsList[j].ID}",
                           $"On link/connector {thisDecisionsList[i].StartLinkID}",
                           thisDecisionsList[i].ID.ToString() + ".R",
                           linkOrConnector.GeometricDistance2Model1D(thisDecisionsList[i].StartDistance));

                        break;
                    }
            return thisDecisionsList;
        }

        /// <summary>
        /// If there are more than one decision at the same location, all decisions having the same center as the closest decision, will be returned.
        /// If there are no decision found, null return is possible.
        /// </summary>
        /// <param name="thisDecision"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public List<VISSIMRoutingDecision> GetStaticDecisionsTheVeryBeforeOnSameLink(VISSIMRoutingDecision thisDecision, TimePeriod period)
        {
            List<VISSIMRoutingDecision> thisDecisionsList = new List<VISSIMRoutingDecision>();

            foreach (var decisionKeyValue in StaticRoutingDecisions)
                if (decisionKeyValue.Value.StartLinkID == thisDecision.StartLinkID && decisionKeyValue.Value.ID != thisDecision.ID &&
                    decisionKeyValue.Value.StartDistance <= thisDecision.StartDistance && decisionKeyValue.Value.RoutingType == IssueCategory.Static)
                {
                    if (decisionKeyValue.Value.StartDistance == thisDecision.StartDistance) //Two decison at same distance
                    {
                        if(decisionKeyValue.Value.ID > thisDecision.ID)
                            continue;
                    }

                    if (decisionKeyValue.Value.CalcDemandFromInputs(period) > 0)
                        thisDecisionsList.Add(decisionKeyValue.Value);
                }

            thisDecisionsList = thisDecisionsList.OrderBy(d => d.StartDistance).ThenBy(d => d.ID).ToList();

            if (thisDecisionsList.Count > 0)
            {
                List<VISSIMRoutingDecision> closestSDs = new List<VISSIMRoutingDecision>();
                int i = thisDecisionsList.Count - 1;
                closestSDs.Add(thisDecisionsList[i]);
                for (int k = i - 1; k >= 0; k--)
                    if (thisDecisionsList[k].StartDistance == thisDecisionsList[i].StartDistance)
                        closestSDs.Add(thisDecisionsList[k]);
                    else
                        break;
                return closestSDs;
            }
            else
                return null;
        }

        public bool ExistAnyStaticDecision_OnLinkConnector(long linkID, double enteringDistance, TimePeriod period)
        {
            foreach (var item in StaticRoutingDecisions.Values)
            {
                if (item.StartLinkID != linkID)
                    continue;
                if (item.StartDistance < enteringDistance)
                    continue;
                if (item.RoutingType != IssueCategory.Static)
                    continue;
                if (item.CalcDemandFromInputs(period) <= 0)
                    continue;
                return true;
            }
            return false;
        }

        public bool IsLeftConnector(long lCID)
        {
            if (!Connectors.ContainsKey(lCID))
                return false;

            var connector = Connectors[lCID];

            var inLink = Links[connector.GetLinkId()];
            var outLink = Links[connector.GetSourceId()];

            Vector inVector = GeometryHelper.getVector(inLink.getLocation_Geometric(connector.GetPosition()));
            Vector outVector = GeometryHelper.getVector(outLink.getLocation_Geometric(connector.GetSpeed()));

            double angle = Vector.AngleBetween(inVector, outVector);

            if (angle > 30 && angle < 150)
                return true;
            else
                return false;

        }

        public bool IsThroughConnector(long lCID)
        {
            if (!Connectors.ContainsKey(lCID))
                return false;

            var connector = Connectors[lCID];

            var inLink = Links[connector.GetLinkId()];
            var outLink = Links[connector.GetSourceId()];

            Vector inVector = GeometryHelper.getVector(inLink.getLocation_Geometric(connector.GetPosition()));
            Vector outVector = GeometryHelper.getVector(outLink.getLocation_Geometric(connector.GetSpeed()));

            double angle = Vector.AngleBetween(inVector, outVector);

            if (Math.Abs(angle) < 30)
                return true;
            else
                return false;

        }

        public IEnumerable<VehicleInput> GetVehicleInputs_onSameLink(VISSIMRoutingDecision decision, TimePeriod period)
        {
            foreach (var item in VehicleInputs.Values)
            {
                if (item.LinkID != decision.StartLinkID)
                    continue;
                if (item.CalcDemand_OnlyDuring(period.StartTime, period.Length) <= 0)
                    continue;
                yield return item;
            }
        }
    }
}
