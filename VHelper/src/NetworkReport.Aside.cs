// Moved aside unchanged from src/NetworkReport.cs (out of the build): the hover reports and helpers below call
// members and types that exist nowhere in the program under a certain name: on links LinkConnector holds the queue
// record, not the link (NumofLanes, GetSpeedDistributionIDs, GetVehicleTypeVolumes, GetTimeSlicedVehTypeVolumes,
// GetLaneSpeedDistributions, GetUnassignedVehicleClasses), on lanes GetLaneChangeIndex/GetLaneVolume/CalcMode,
// ConflictArea (LinkSettings) has both FrontGap()/RearGap() and FrontGapDef/RearGapDef,
// ParkingDemand's volumes by decision, RouteSegment2 vs TravelTimeMeasurement, PlotTag, NetworkNode.IsPerLane, a parking lot's volume (VISSIMVolumebyVehicleType) handed to a VehicleVolumes parameter,
// UnitConverter.GetDistanceOutput, FormatHelper.FormatTimeSpan, SegmentData/SegmentStats.
// NetworkReport.ReportMovedAside stands in for the switch cases.

// ---- cases of NetworkReport.BuildElementReport ----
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
			case PlotTag plotTag:
				hoverInfo = StringTable.Lookup(114472204) + plotTag.ID.ToString();
				break;
			case NetworkNode networkNode:
				hoverInfo = string.Format(StringTable.Lookup(114471394), networkNode.ID) + Environment.NewLine +
				            StringTable.Lookup(114472732) + (networkNode.IsPerLane() ? "(Per lane)" : "(Same for all lanes)");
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

// ---- helpers of NetworkReport ----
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
		return $"<html>Vehicle Type {vehicleType} <br>" +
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
	}
