using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VHelper;

public static class NetworkReport
{
	private const string HoverInfoMarker = "Hover Info:";

	/// <summary>
	/// Builds the hover text for a network object. Where a volume breakdown is available,
	/// a panel is returned that shows the breakdown in a scrollable area.
	/// </summary>
	public static object BuildElementReport(VISSIMNetwork vNetwork, object vNetworkObject, VHelperFile vHelperFile)
	{
		if (vHelperFile == null) throw new System.ArgumentNullException(nameof(vHelperFile));

		string segmentInfo = string.Empty;
		string hoverInfo = string.Empty;
		string assocInfo = null;

		switch (vNetworkObject)
		{
			case LinkConnector Link:
				var isConnectorLink = vNetwork != null && vNetwork.IsConnector(Link.ID);
				hoverInfo = $"<b>{(isConnectorLink ? "<u>Connector</u>" : "<u>Link</u>")}: {Link.ID}</b>";
				if (!string.IsNullOrWhiteSpace(Link.Name)) hoverInfo += $": {Link.Name}";
				hoverInfo += Environment.NewLine;
				hoverInfo += $"- Number of Lanes = {Link.NumofLanes}{Environment.NewLine}";
				hoverInfo += $"- Total Length = {UnitConverter.GetDistanceOutput(Link.Length, vNetwork.ShortDistanceUnit)}{Environment.NewLine}";
				hoverInfo += $"- Link behavior type = {Link.LinkBehaviorTypeID}, display type = {Link.DisplayTypeID}{Environment.NewLine}";
				if (isConnectorLink)
				{
					hoverInfo += "- Lane change distance = ";
					if (Link.LaneChangeDistanceDistributionID > 0)
					{
						var laneChangeDistanceDist = vNetwork.DistanceDistributions?[Link.LaneChangeDistanceDistributionID];
						if (laneChangeDistanceDist != null)
						{
							hoverInfo += $"Relative Distribution {Link.LaneChangeDistanceDistributionID} with Average {UnitConverter.GetDistanceOutput(laneChangeDistanceDist.MaxPosition, vNetwork.ShortDistanceUnit)}";
						}
						else
						{
							hoverInfo += $"Relative Distribution {Link.LaneChangeDistanceDistributionID}";
						}
					}
					else
					{
						hoverInfo += UnitConverter.GetDistanceOutput(Link.LaneChangeDistance, vNetwork.ShortDistanceUnit);
					}
					hoverInfo += $" {(Link.IsLaneChangeDistancePerLane ? "(Per lane)" : "(Same for all lanes)")}{Environment.NewLine}";
				}

				var showSumVolume = vNetwork.HasValidDemandVolume && vNetwork.DemandVolumeCalculatedBySegment;
				if (showSumVolume)
				{
					hoverInfo += $"Demand Volume (Veh/Period)={Environment.NewLine}- Start time = {vNetwork.DemandVolumeStartTime}{Environment.NewLine}- End time = {vNetwork.DemandVolumeEndTime}{Environment.NewLine}";
					assocInfo = GenerateLinkVehTypeVolumeText(vNetwork, Link);
					hoverInfo += HoverInfoMarker;
				}
				else if (vNetwork.HasValidDemandVolume)
				{
					hoverInfo += $"Demand Volume (Veh/Period)={Environment.NewLine}- Start time = {vNetwork.DemandVolumeStartTime}{Environment.NewLine}- End time = {vNetwork.DemandVolumeEndTime}{Environment.NewLine}- Total = {Link.DemandVolumeByVehicleType.TotalVolume}{Environment.NewLine}";
					assocInfo = GenerateLinkVolumeText(vNetwork, Link.DemandVolumeByVehicleType);
					hoverInfo += HoverInfoMarker;
				}

				// When the difference display mode is chosen, also show the link volume without the connector ramp volume.
				if (vNetwork.HasValidDemandVolume && !vNetwork.DemandVolumeCalculatedBySegment && VHelper.Properties.Settings.Default.VolumeBandwidthMode == VolumeBandwidthMode.Difference)
				{
					double rampVolumeIncludedVolume = Link.DemandVolumeByVehicleType.TotalVolume - (Link.GetConnectorVolume().TotalVolume);
					hoverInfo += $"- Ramp-adjusted volume (Link Only) = {rampVolumeIncludedVolume}{Environment.NewLine}";
				}

				if (vNetwork != null && vNetwork.LinkBehaviorTypes.ContainsKey(Link.LinkBehaviorTypeID))
				{
					var speedDistributions = Link.GetSpeedDistributionIDs();
					if (speedDistributions > 0)
					{
						hoverInfo += string.Format(StringTable.Lookup(114474069), speedDistributions) + Environment.NewLine;
					}
				}

				segmentInfo = BuildLinkSummary(vNetwork, Link);
				var startTime = vHelperFile.WorkingPeriodStartTime;
				if (Link.GetVehicleTypeVolumes().ContainsKey(startTime))
				{
					hoverInfo += $"Volume {startTime} - {startTime + 3600} = {Link.GetVehicleTypeVolumes()[startTime].GroupedText()}{Environment.NewLine}";
				}
				if (!string.IsNullOrEmpty(segmentInfo))
				{
					hoverInfo += $"Volume at {startTime} - {startTime + 3600}{Environment.NewLine}{segmentInfo}{Environment.NewLine}";
				}
				hoverInfo += $"Volume (Veh/Hr):{Environment.NewLine}";
				hoverInfo += $"Total : {Link.LinkEvalVolume0}{Environment.NewLine}";
				hoverInfo += $"Density (Pax/Mi) : {Link.LinkEvalDensity0}{Environment.NewLine}";
				hoverInfo += $"Density (Pax/Mi/Lane) : {Link.LinkEvalDensity0 / Link.NumofLanes}{Environment.NewLine}";
				hoverInfo += $"Speed (Mph) : {Link.LinkEvalSpeed0}";

				return WrapWithHierarchyInfo(hoverInfo, assocInfo);
			case LaneAssignment laneAssignment:
				assocInfo = null;
				var laneConnector = laneAssignment.Connector;
				var isConnector = vNetwork != null && vNetwork.IsConnector(laneConnector.ID);
				hoverInfo = $"<b>{(isConnector ? "<u>Connector</u>" : "<u>Link</u>")}: {laneConnector.ID}</b>";
				if (!string.IsNullOrWhiteSpace(laneConnector.Name)) hoverInfo += $": {laneConnector.Name}";
				hoverInfo += $"<br>Lane {laneAssignment.Index + 1}";
				if (laneAssignment.Phase() == ConnectorSide.Upstream)
				{
					if (laneConnector.GetTimeSlicedVehTypeVolumes().ContainsKey(laneAssignment.Index))
					{
						if (vNetwork.HasValidDemandVolume && vNetwork.DemandVolumeCalculatedBySegment)
						{
							var laneDemandVolume = laneConnector.GetTimeSlicedVehTypeVolumes()[laneAssignment.Index];
							hoverInfo += $"{Environment.NewLine}Demand Volume (Veh/Period)={Environment.NewLine}- Start time = {vNetwork.DemandVolumeStartTime}{Environment.NewLine}- End time = {vNetwork.DemandVolumeEndTime}{Environment.NewLine}- Total = {laneDemandVolume.TotalVolume}{Environment.NewLine}";
							assocInfo = GenerateLinkVolumeText(vNetwork, laneDemandVolume);
							hoverInfo += HoverInfoMarker;
						}
					}
				}
				else
				{
					var fallback = vHelperFile.LinkEvalStartTime;
					if (laneAssignment.Priority > -1) fallback = laneAssignment.Priority;
					var l = laneConnector.GetLaneChangeIndex(laneAssignment.Index);
					var laneVolume = laneConnector.GetLaneVolume(CalcMode.Density, l, fallback, laneAssignment.LaneID);
					if (laneAssignment.LaneID > 0) hoverInfo += "<b> (Connector)</b>:" + laneAssignment.LaneID.ToString();
					if (laneAssignment.Priority > -1) hoverInfo += $"{Environment.NewLine}Time Period: {fallback}";
					hoverInfo += $"{Environment.NewLine}Volume (Veh/Hr):{Environment.NewLine}Total : {laneConnector.GetLaneVolume(CalcMode.Volume, l, fallback, laneAssignment.LaneID)}{Environment.NewLine}";
					if (laneAssignment.LaneID == 0)
					{
						hoverInfo += $"Density (Pax/Mi) : {laneVolume}{Environment.NewLine}" +
						             $"Density (Pax/Mi/Lane) : {laneVolume / laneConnector.NumofLanes}{Environment.NewLine}";
					}
					else
					{
						hoverInfo += $"Density (Pax/Mi/Lane) : {laneVolume}{Environment.NewLine}";
					}

					hoverInfo += $"Speed (Mph) : {laneConnector.GetLaneVolume(CalcMode.Speed, l, fallback, laneAssignment.LaneID)}{Environment.NewLine}";
				}
				return WrapWithHierarchyInfo(hoverInfo, assocInfo);
			case ConflictArea conflictArea:
				hoverInfo = string.Format(StringTable.Lookup(114305255), conflictArea.ID) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114474546), conflictArea.GetFirstLinkId(), conflictArea.GetSecondLinkId(), conflictArea.GetStatus()) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114474597), conflictArea.GetFrontGap(), conflictArea.GetRearGap(), conflictArea.GetSafetyDistanceFactor());
				break;
			case RoutingDecision routingDecision:
				hoverInfo = string.Format(StringTable.Lookup(114474914), routingDecision.ID) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114474887), routingDecision.RoutingType, routingDecision.StartLinkID);
				if (routingDecision.RoutingType == ConnectorEnums.ParkingKind.Parking && vNetwork.HasValidDemandVolume && vNetwork.ParkingDemand != null &&
				    vNetwork.ParkingDemand.GetVolumesByDecision().TryGetValue(routingDecision.ID, out var parkingVolumes))
				{
					var parkingVolume = new PassByComboVolume();
					foreach (KeyValuePair<int, double> KVP in parkingVolumes)
					{
						parkingVolume[KVP.Key] = KVP.Value;
					}
					hoverInfo += Environment.NewLine + string.Format(StringTable.Lookup(114474981), vNetwork.DemandVolumeStartTime, vNetwork.DemandVolumeEndTime, parkingVolume.TotalVolume) + Environment.NewLine +
					             vNetwork.ParkingDemand.GetDescriptionsByDecision()[routingDecision.ID] + Environment.NewLine +
					             StringTable.Lookup(114474754) + Environment.NewLine + HoverInfoMarker;
					return WrapWithHierarchyInfo(hoverInfo, GenerateLinkVolumeText(vNetwork, parkingVolume));
				}
				break;
			case RouteEndMarker routeEnd:
				hoverInfo = string.Format(StringTable.Lookup(114474872), routeEnd.RouteID, routeEnd.RouteDecisionID) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114471072), routeEnd.LinkID);
				break;
			case QueueSummary queueSummary:
				hoverInfo = string.Format(StringTable.Lookup(114471100), queueSummary.ID) + Environment.NewLine +
				            $"- Link {queueSummary.GetLinkCode()}" + Environment.NewLine + queueSummary.QueueLength;
				break;
			case DataCollectionPoint dataCollectionPoint:
				hoverInfo = string.Format(StringTable.Lookup(114471140), dataCollectionPoint.ID) + Environment.NewLine +
				            $"- Link {dataCollectionPoint.LinkID}";
				break;
			case LaneSpeedRecord SpeedDist:
				segmentInfo = $"Speed Distribution Point {SpeedDist.ID}{Environment.NewLine}- Link {SpeedDist.LinkID}";
				foreach (KeyValuePair<int, int> KVP in SpeedDist.GetDistributionsByVehType())
				{
					SpeedProfile aSpeedDist = vNetwork.SpeedDistributions[KVP.Value];
					segmentInfo += Environment.NewLine + string.Format(StringTable.Lookup(114470947), KVP.Key, KVP.Value) +
					               string.Format(StringTable.Lookup(114470934), aSpeedDist.MinSpeed(), aSpeedDist.AverageSpeed(), aSpeedDist.MaxSpeed());
				}
				hoverInfo = segmentInfo;
				break;
			case VISSIMSignalHead SignalSignalHead:
				hoverInfo = $"Signal Head ID: {SignalSignalHead.ID}{Environment.NewLine}Signal Group ID: {SignalSignalHead.SignalGroup}{Environment.NewLine}Or Signal Group ID: {SignalSignalHead.OrSignalGroup}{Environment.NewLine}- Link {SignalSignalHead.LinkConnectorID}";
				break;
			case NodeTurnData nodeTurnData:
				hoverInfo = string.IsNullOrWhiteSpace(nodeTurnData.Name)
					? string.Format(StringTable.Lookup(114471394), nodeTurnData.NodeId)
					: $"Source node {nodeTurnData.NodeId}, Target node {nodeTurnData.Name}";
				break;
			case CorridorPlacement corridorPlacement:
				var routeNode = corridorPlacement.GetContext();
				var corridorDef = corridorPlacement.GetDefinition();
				string roleDescription = routeNode.Type == ConnectorEnums.EndpointRole.Both
					? StringTable.Lookup(114471411)
					: routeNode.IsOrigin ? StringTable.Lookup(114383207) : StringTable.Lookup(114415518);
				string placementInfo = string.Format(StringTable.Lookup(114471382), routeNode.ZoneId, roleDescription, Environment.NewLine,
					corridorDef?.Name ?? string.Empty, corridorDef?.Id ?? 0, routeNode.Description ?? string.Empty, routeNode.LinkId,
					routeNode.Span, routeNode.IsEnabled ? StringTable.Lookup(114445331) : StringTable.Lookup(114412226));
				if (!string.IsNullOrWhiteSpace(routeNode.StreetLightZoneId))
				{
					placementInfo += Environment.NewLine + StringTable.Lookup(114471662) + routeNode.StreetLightZoneId;
				}
				hoverInfo = placementInfo;
				break;
			case Obstacle obstacle:
				hoverInfo = string.IsNullOrWhiteSpace(obstacle.Name)
					? string.Format(StringTable.Lookup(114471466), obstacle.ID)
					: string.Format(StringTable.Lookup(114471621), obstacle.ID, obstacle.Name);
				break;
			case BusStop busStop:
				hoverInfo = string.Format(StringTable.Lookup(114471431), busStop.ID) + Environment.NewLine + $"- Link {busStop.LinkID}";
				break;
			case Detector Detec:
				hoverInfo = string.Format(StringTable.Lookup(114471440), Detec.ID) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114471533), Detec.SCID, Detec.PortNumber, Detec.DetectorType) + Environment.NewLine +
				            $"- Link {Detec.LinkID}";
				break;
			case VISSIMParkingLot PL:
				hoverInfo = string.Format(StringTable.Lookup(114471512), PL.ID) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114471858), PL.LotType, PL.LinkID);
				if (PL.LotType == ParkingLotType.ZONECONNECTOR)
				{
					hoverInfo += $"{Environment.NewLine}- Zone = {PL.ZoneID}{Environment.NewLine}- Direction = {PL.RelativeFlow}";
				}
				else if (vNetwork.HasValidDemandVolume && vNetwork.DemandVolumeIncludesParking)
				{
					hoverInfo += $"{Environment.NewLine}Demand Volume (Veh/Period) = {PL.DemandVolumeByVehicleType.TotalVolume}{Environment.NewLine}";
					hoverInfo += $"Where the parking is located to a Zone of Interest{Environment.NewLine}";
					assocInfo = GenerateLinkVolumeText(vNetwork, PL.DemandVolumeByVehicleType);
					hoverInfo += HoverInfoMarker;
				}
				return WrapWithHierarchyInfo(hoverInfo, assocInfo);
			case SegmentRecord segmentRecord:
				hoverInfo = string.Format(StringTable.Lookup(114471782), segmentRecord.ID) + Environment.NewLine + $"- Link {segmentRecord.LinkID}";
				break;
			case VehicleInput vehicleInput:
				string inputInfo = StringTable.Lookup(114323433) + vehicleInput.ID;
				if (!string.IsNullOrWhiteSpace(vehicleInput.Name))
				{
					inputInfo += $": {vehicleInput.Name}";
				}
				hoverInfo = inputInfo + Environment.NewLine + $"- Link {vehicleInput.LinkID}" + Environment.NewLine +
				            string.Format(StringTable.Lookup(114471801), vehicleInput.StartTime, vehicleInput.EndTime, vehicleInput.Volume);
				break;
			case PathDCM PathDCM:
				hoverInfo = $"Travel Time ID: {PathDCM.ID}{Environment.NewLine}Time Period: {PathDCM.TimePeriod}{Environment.NewLine}Total : {PathDCM.Throughput}{Environment.NewLine}Speed (Mph) : {PathDCM.Speed}";
				break;
			case RouteSegment2 TTMeasurement:
				var TTdata = vNetwork.TravelTimeResultsList.Find(TTobj => TTobj.ID == TTMeasurement.ID);
				hoverInfo = $"Travel Time ID: {TTMeasurement.ID}{Environment.NewLine}Start Link: {TTMeasurement.StartLinkID}; End Link: {TTMeasurement.EndLinkID}{Environment.NewLine}" +
				            "Travel time: " + (TTdata == null ? "No travel time measurement data is available" : TTdata.TravelTime.ToString("hh:mm:ss"));
				break;
			case TravelTimeEvalResult TTEval:
				RouteSegment2 correspondTTmeasurement = null;
				var length = string.Empty;
				if (vNetwork.TravelTimeMeasurements.ContainsKey(TTEval.ID))
				{
					correspondTTmeasurement = vNetwork.TravelTimeMeasurements[TTEval.ID];
					length = UnitConverter.GetDistanceOutput(
						Math.Round((double)(correspondTTmeasurement?.CumulativeEndLinkPos - correspondTTmeasurement?.CumulativeStartLinkPos)),
						vNetwork.ShortDistanceUnit);
				}

				hoverInfo = $"Travel Time ID: {TTEval.ID}{Environment.NewLine}Start Link: {correspondTTmeasurement?.StartLinkID}; Start Time {TTEval.StartTime}{Environment.NewLine}" +
				            $"Length: {length}; Actual Travel Time: {TTEval.TravelTime}";
				break;
			case FreewaySegment Segment:
				hoverInfo = $"Segment Type: {Segment.SegmentType}{Environment.NewLine}LinkID {Segment.LinkID}";
				if (Segment.RampIDs != null && Segment.RampIDs.Count > 0)
				{
					var RampDescription = Segment.RampIDs.Count == 1 ? "Ramp" : "Ramps";
					hoverInfo += $"{Environment.NewLine}Associated {RampDescription}: {string.Join(", ", Segment.RampIDs)}";
				}
				break;
			case PlotTag plotTag:
				hoverInfo = StringTable.Lookup(114472204) + plotTag.ID.ToString();
				break;
			case LabelHolder2 labelHolder2:
				hoverInfo = labelHolder2.GetLabel();
				break;
			case LabelHolder labelHolder:
				hoverInfo = labelHolder.GetLabel();
				break;
			case RunErrorMessage runError:
				hoverInfo = runError.ErrorType + ": " + runError.Location + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472220), runError.Number);
				break;
			case SSAMConflict conflict:
				hoverInfo = conflict.ConflictType + StringTable.Lookup(114472297) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472313), conflict.tMinTTC, conflict.TTC, conflict.PET) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472616), conflict.ConflictAngle, conflict.MaxS, conflict.DeltaS) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472689), conflict.FirstVID, conflict.FirstLink, conflict.FirstLane, conflict.FirstLength, conflict.FirstWidth, conflict.FirstHeading) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472458), conflict.SecondVID, conflict.SecondLink, conflict.SecondLane, conflict.SecondLength, conflict.SecondWidth, conflict.SecondHeading);
				break;
			case SynchroLink synchroLink:
				hoverInfo = $"Source node {synchroLink.SourceNodeID}, Target node {synchroLink.TargetNodeID}{Environment.NewLine}Number of Lanes = {synchroLink.NumLanes}{Environment.NewLine}Total length = {synchroLink.Length}{Environment.NewLine}Speed = {synchroLink.Speed}{Environment.NewLine}Time = {synchroLink.Time}{Environment.NewLine}Upstream flow = {synchroLink.UFlow}{Environment.NewLine}Downstream flow = {synchroLink.DFlow}";
				break;
			case SynchroNode synchroNode:
				hoverInfo = $"Source node {synchroNode.ID}, Target node {synchroNode.NodeTypeDescription}";
				break;
			case NetworkNode networkNode:
				hoverInfo = string.Format(StringTable.Lookup(114471394), networkNode.ID) + Environment.NewLine +
				            StringTable.Lookup(114472732) + (networkNode.IsPerLane() ? "(Per lane)" : "(Same for all lanes)");
				break;
			case Link2 link2:
				hoverInfo = string.Format(StringTable.Lookup(114472815), link2.FreeFlowTime) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472773), link2.Cost) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472789), link2.Capacity) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469025), link2.Length) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469055), link2.Count) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469006), link2.Flow);
				break;
			default:
				hoverInfo = null;
				break;
		}
		return hoverInfo;
	}

	internal static string BuildLinkSummary(VISSIMNetwork vNetwork, LinkConnector link)
	{
		var lines = new List<string>();
		var usedDistributions = new SortedSet<int>();
		foreach (KeyValuePair<int, Dictionary<int, HashSet<int>>> classEntry in link.GetLaneSpeedDistributions().OrderBy(kv => kv.Key))
		{
			var laneGroups = classEntry.Value
				.GroupBy(kv => string.Join(",", kv.Value.OrderBy(v => v)))
				.OrderBy(g => g.Min(kv => kv.Key));
			foreach (var laneGroup in laneGroups)
			{
				int[] distributionIds = laneGroup.First().Value.Where(v => v > 0).OrderBy(v => v).ToArray();
				string laneList = string.Join(", ", laneGroup.Select(kv => kv.Key).OrderBy(v => v));
				usedDistributions.UnionWith(distributionIds);
				string distributionText = distributionIds.Length != 0 ? string.Join(", ", distributionIds) : StringTable.Lookup(114469022);
				bool includesDefault = distributionIds.Length != 0 && laneGroup.First().Value.Contains(0);
				if (includesDefault)
				{
					distributionText += StringTable.Lookup(114469096);
				}
				lines.Add(string.Format(StringTable.Lookup(114468899), classEntry.Key, laneList) + distributionText);
			}
		}

		foreach (int vehicleClass in link.GetUnassignedVehicleClasses().OrderBy(v => v))
		{
			lines.Add(string.Format(StringTable.Lookup(114468869), vehicleClass));
		}

		if (usedDistributions.Count > 0)
		{
			lines.Add(StringTable.Lookup(114468952));
			foreach (int distributionId in usedDistributions)
			{
				if (vNetwork.SpeedDistributions.TryGetValue(distributionId, out SpeedProfile speedProfile) && speedProfile.GetSpeedMap().Count > 0)
				{
					lines.Add(string.Format(StringTable.Lookup(114469345), distributionId, speedProfile.MinSpeed(), speedProfile.MaxSpeed()));
				}
				else
				{
					lines.Add(string.Format(StringTable.Lookup(114469330), distributionId));
				}
			}
		}

		return string.Join(Environment.NewLine, lines);
	}

	private static string GenerateLinkVehTypeVolumeText(VISSIMNetwork vNetwork, LinkConnector link)
	{
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<int, PassByComboVolume> KVP in link.GetTimeSlicedVehTypeVolumes().OrderBy(k => k.Key))
		{
			if (sb.Length > 0)
			{
				sb.AppendLine();
			}

			sb.AppendLine($"Time {KVP.Key + 1}: {KVP.Value.TotalVolume}");
			var info = GenerateLinkVolumeText(vNetwork, KVP.Value);
			if (!string.IsNullOrWhiteSpace(info))
			{
				sb.AppendLine(info);
			}
		}
		return sb.Length > 0 ? sb.ToString().TrimEnd('\r', '\n') : "Null";
	}

	private static string GenerateLinkVolumeText(VISSIMNetwork vNetwork, PassByComboVolume volume)
	{
		if (volume == null)
		{
			return null;
		}

		StringBuilder sb = new StringBuilder();
		var typeList = new List<int>(volume.VolumebyVehicleType.Keys);
		typeList.Sort();
		foreach (int T in typeList)
		{
			var type = vNetwork?.VehicleTypes.Find(x => x.ID == T);
			sb.Append($"- Veh Type {T}");
			if (!string.IsNullOrWhiteSpace(type?.Name))
			{
				sb.Append($": {type.Name}");
			}
			sb.Append(" = ").AppendLine(Math.Round(volume.VolumebyVehicleType[T]).ToString());
		}

		return sb.ToString().TrimEnd('\r', '\n');
	}

	/// <summary>
	/// Splits the hover text at the marker and places the detailed volume text
	/// in a scrollable area between the two halves.
	/// </summary>
	private static object WrapWithHierarchyInfo(string hoverInfo, string detailedInfo)
	{
		int idx = hoverInfo.IndexOf(HoverInfoMarker, StringComparison.Ordinal);
		if (idx < 0 || string.IsNullOrWhiteSpace(detailedInfo))
			return (object)hoverInfo.Replace(HoverInfoMarker, string.Empty);

		var header    = hoverInfo.Substring(0, idx).TrimEnd('\r', '\n');
		var footer    = hoverInfo.Substring(idx + HoverInfoMarker.Length).TrimStart('\r', '\n');

		var panel = new StackPanel { MaxWidth = 420 };
		if (!string.IsNullOrWhiteSpace(header))
			panel.Children.Add(new TextBlock { Text = header, TextWrapping = TextWrapping.Wrap });
		panel.Children.Add(new ScrollViewer
		{
			MaxHeight                  = 260,
			Margin                     = new Thickness(0, 3, 0, 3),
			Padding                    = new Thickness(0, 0, 8, 0),
			VerticalScrollBarVisibility    = ScrollBarVisibility.Auto,
			HorizontalScrollBarVisibility  = ScrollBarVisibility.Disabled,
			CanContentScroll           = true,
			Content = new TextBlock
			{
				Text       = detailedInfo,
				FontFamily = new System.Windows.Media.FontFamily("Consolas"),
			}
		});
		if (!string.IsNullOrWhiteSpace(footer))
			panel.Children.Add(new TextBlock { Text = footer, TextWrapping = TextWrapping.Wrap });
		return panel;
	}

	/// <summary>
	/// Builds the speed heatmap cell summary as HTML.
	/// </summary>
	public static string BuildSpeedHeatmapSummary(int segmentIndex, int vehicleType, SegmentData segmentData, SegmentStats stats, double speed)
	{
		string timeLabel = FormatHelper.FormatTimeSpan(segmentIndex, stats.StartTime, VHelper.Properties.Settings.Default.SpeedHeatmapTimeLabelFormat);
		double avgSpeed = stats.GetRatio() > 0 ? stats.GetSpeed() / stats.GetRatio() : 0;
		double timeInterval = stats.EndTime - stats.StartTime;
		double flow = timeInterval > 0 ? (stats.GetSpeed() / timeInterval * 3600) / segmentData.GetSegment().NumLanes : 0;
		double density = timeInterval > 0 ? (stats.GetRatio() / timeInterval * 3600) / segmentData.GetSegment().NumLanes : 0;
		string packetInfo = $"<html>Vehicle Type {vehicleType} <br>" +
		                    $"Time: {timeLabel} = {timeInterval} seconds<br>" +
		                    string.Format(StringTable.Lookup(114469545), segmentData.GetSegment().SegmentType) +
		                    $"Link ID: {segmentData.GetSegment().LinkID}<br>" +
		                    $"Number of Lanes = {segmentData.GetSegment().NumLanes}<br>" +
		                    $"Veh Travel Distance: {stats.GetSpeed()} (ft), Flow: {flow} (vphpl)<br>" +
		                    $"Veh Travel Time: {stats.GetRatio()} (s), Density: {density} (vpmpl) <br>" +
		                    $"Space Mean Speed: {avgSpeed} (mph) <br>" +
		                    $"Average Queue Length: {stats.QueueLength}<br>" +
		                    string.Format(StringTable.Lookup(114469817), stats.GetWeight()) +
		                    $"Max Speed = {speed}<br>" +
		                    $"Hard Accelerations: {stats.GetCapacity()}<br>" +
		                    $"Hard Decelerations: {stats.GetOccupancy()} </html>";

		return packetInfo;
	}
}
