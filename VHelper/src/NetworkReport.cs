/*
 * Turns a network object into hover text by testing its runtime type against a fixed list of cases
 * and formatting that object's fields, mostly through StringTable.Lookup format strings joined
 * with Environment.NewLine. A group of types is handed to ReportMovedAside, and whatever it
 * assigns is returned as is, so the result may be a string or another object such as a panel. Any
 * other type, and a null object, yields null. GenerateLinkVolumeText writes a volume breakdown per
 * vehicle type, and WrapWithHierarchyInfo splits a text at HoverInfoMarker to place such a
 * breakdown in a scrollable WPF panel between a header and a footer. The only shared state is the
 * marker constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VHelper;

public static partial class NetworkReport
{
	/// <summary>
	/// Matched by ordinal comparison in WrapWithHierarchyInfo and never shown to the user: it is
	/// either removed from the text or used as the split point.
	/// </summary>
	private const string HoverInfoMarker = "Hover Info:";

	/// <summary>
	/// Builds the hover text for a network object. Where a volume breakdown is available,
	/// a panel is returned that shows the breakdown in a scrollable area.
	/// </summary>
	public static object BuildElementReport(VISSIMNetwork vNetwork, object vNetworkObject, VHelperFile vHelperFile)
	{
		// The check runs before the switch, so a null vHelperFile throws for every object, even
		// for types whose case never reads it.
		if (vHelperFile == null) throw new System.ArgumentNullException(nameof(vHelperFile));

		string segmentInfo = string.Empty;
		string hoverInfo = string.Empty;
		string assocInfo = null;

		// Cases are tested from top to bottom and the first match wins, so LabelHolder2 is checked
		// before LabelHolder. A null vNetworkObject matches no type pattern and falls through to
		// default.
		switch (vNetworkObject)
		{
			case LinkConnector _:
			case LaneAssignment _:
			case ConflictArea _:
			case RoutingDecision _:
			case RouteSegment2 _:
			case TravelTimeEvalResult _:
			case NetworkNode _:
			case VISSIMParkingLot _:
				// These reports are moved aside in src/NetworkReport.Aside.cs; see ReportMovedAside.
				object movedAsideReport = null;
				// movedAsideReport starts as null and is returned unchanged if ReportMovedAside
				// assigns nothing.
				ReportMovedAside(vNetwork, vNetworkObject, vHelperFile, ref movedAsideReport);
				return movedAsideReport;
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
				// Each entry gives a key and a value, and the value indexes
				// vNetwork.SpeedDistributions. A null vNetwork throws here, so this case needs a
				// network. Lines follow the dictionary's enumeration order.
				foreach (KeyValuePair<int, int> KVP in SpeedDist.SpeedDistributionDict)
				{
					SpeedProfile aSpeedDist = vNetwork.SpeedDistributions[KVP.Value];
					segmentInfo += Environment.NewLine + string.Format(StringTable.Lookup(114470947), KVP.Key, KVP.Value) +
					               string.Format(StringTable.Lookup(114470934), aSpeedDist.GetMinSpeed(), aSpeedDist.GetAverageSpeed(), aSpeedDist.GetMaxSpeed());
				}
				hoverInfo = segmentInfo;
				break;
			case VISSIMSignalHead SignalSignalHead:
				hoverInfo = $"Signal Head ID: {SignalSignalHead.ID}{Environment.NewLine}Signal Group ID: {SignalSignalHead.SignalGroup}{Environment.NewLine}Or Signal Group ID: {SignalSignalHead.OrSignalGroup}{Environment.NewLine}- Link {SignalSignalHead.LinkConnectorID}";
				break;
			case NodeTurnData nodeTurnData:
				// When Name is blank, NodeId is formatted through the lookup string. Otherwise
				// Name is printed as the target node.
				hoverInfo = string.IsNullOrWhiteSpace(nodeTurnData.Name)
					? string.Format(StringTable.Lookup(114471394), nodeTurnData.NodeId)
					: $"Source node {nodeTurnData.NodeId}, Target node {nodeTurnData.Name}";
				break;
			case CorridorPlacement corridorPlacement:
				var routeNode = corridorPlacement.GetContext();
				var corridorDef = corridorPlacement.GetDefinition();
				// Both takes priority; only other roles fall through to IsOrigin, which picks
				// between the remaining two strings.
				string roleDescription = routeNode.Type == ConnectorEnums.EndpointRole.Both
					? StringTable.Lookup(114471411)
					: routeNode.IsOrigin() ? StringTable.Lookup(114383207) : StringTable.Lookup(114415518);
				// Environment.NewLine is passed as the third argument so the format string can
				// place a line break. A null definition gives an empty name and Id 0 instead of
				// throwing.
				string placementInfo = string.Format(StringTable.Lookup(114471382), routeNode.ZoneId, roleDescription, Environment.NewLine,
					corridorDef?.Name ?? string.Empty, corridorDef?.Id ?? 0, routeNode.Description ?? string.Empty, routeNode.LinkId,
					routeNode.Span(), routeNode.IsEnabled ? StringTable.Lookup(114445331) : StringTable.Lookup(114412226));
				// The street light zone line is added only when the zone id is not blank.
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
			case FreewaySegment Segment:
				hoverInfo = $"Segment Type: {Segment.SegmentType}{Environment.NewLine}LinkID {Segment.LinkID}";
				// A null or empty RampIDs list adds nothing. For [12] the line reads "Associated
				// Ramp: 12", and for [12, 15] it reads "Associated Ramps: 12, 15".
				if (Segment.RampIDs != null && Segment.RampIDs.Count > 0)
				{
					var RampDescription = Segment.RampIDs.Count == 1 ? "Ramp" : "Ramps";
					hoverInfo += $"{Environment.NewLine}Associated {RampDescription}: {string.Join(", ", Segment.RampIDs)}";
				}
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
			case Link2 link2:
				hoverInfo = string.Format(StringTable.Lookup(114472815), link2.FreeFlowTime) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472773), link2.Cost) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114472789), link2.Capacity) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469025), link2.Length) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469055), link2.Count) + Environment.NewLine +
				            string.Format(StringTable.Lookup(114469006), link2.Flow);
				break;
			default:
				// Unknown types and a null object return null, which callers receive as the hover
				// result.
				hoverInfo = null;
				break;
		}
		return hoverInfo;
	}




	/// <summary>
	/// Returns null for a null volume. Otherwise it writes one line per vehicle type key, ordered
	/// by ascending ID, with the name added when one is found.
	/// </summary>
	private static string GenerateLinkVolumeText(VISSIMNetwork vNetwork, PassByComboVolume volume)
	{
		if (volume == null)
		{
			return null;
		}

		StringBuilder sb = new StringBuilder();
		// The keys are copied and sorted so the output order comes from the type IDs and not from
		// the dictionary's order.
		var typeList = new List<int>(volume.VolumebyVehicleType.Keys);
		typeList.Sort();
		foreach (int T in typeList)
		{
			// When vNetwork is null or no vehicle type has this ID, type is null and the line
			// shows only the number, for example "- Veh Type 100 = 12".
			var type = vNetwork?.VehicleTypes.Find(x => x.ID == T);
			sb.Append($"- Veh Type {T}");
			if (!string.IsNullOrWhiteSpace(type?.Name))
			{
				sb.Append($": {type.Name}");
			}
			// Math.Round without a mode rounds halves to even, so 12.5 prints 12 and 13.5 prints
			// 14.
			sb.Append(" = ").AppendLine(Math.Round(volume.VolumebyVehicleType[T]).ToString());
		}

		// AppendLine leaves a line break after the last entry, and trimming it keeps the block
		// from ending in a blank line.
		return sb.ToString().TrimEnd('\r', '\n');
	}

	/// <summary>
	/// Splits the hover text at the marker and places the detailed volume text
	/// in a scrollable area between the two halves.
	/// </summary>
	private static object WrapWithHierarchyInfo(string hoverInfo, string detailedInfo)
	{
		// A null hoverInfo throws here. Only the first marker is used; any later marker stays in
		// the footer text.
		int idx = hoverInfo.IndexOf(HoverInfoMarker, StringComparison.Ordinal);
		// With no marker or no detail, a string is returned instead of a panel. When a blank
		// detail coincides with a marker, Replace removes every marker occurrence.
		if (idx < 0 || string.IsNullOrWhiteSpace(detailedInfo))
			return hoverInfo.Replace(HoverInfoMarker, string.Empty);

		// For "Link 5\r\nHover Info:\r\nMore", the header is "Link 5" and the footer is "More".
		// The line breaks next to the marker are trimmed so the panel pieces do not carry blank
		// lines.
		var header    = hoverInfo.Substring(0, idx).TrimEnd('\r', '\n');
		var footer    = hoverInfo.Substring(idx + HoverInfoMarker.Length).TrimStart('\r', '\n');

		// MaxWidth bounds the header and footer, which wrap within it.
		var panel = new StackPanel { MaxWidth = 420 };
		// A blank header or footer adds no TextBlock, so the scroll area can be the first or the
		// last child.
		if (!string.IsNullOrWhiteSpace(header))
			panel.Children.Add(new TextBlock { Text = header, TextWrapping = TextWrapping.Wrap });
		// MaxHeight caps the breakdown at 260 units, and the vertical bar appears only when the
		// text is taller. Horizontal scrolling is disabled and the inner TextBlock does not wrap,
		// so long lines are cut at the available width.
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
		// The footer follows the scroll area, so text after the marker stays visible below the
		// breakdown.
		if (!string.IsNullOrWhiteSpace(footer))
			panel.Children.Add(new TextBlock { Text = footer, TextWrapping = TextWrapping.Wrap });
		return panel;
	}


	/// <summary>
	/// Stand-in for the reports moved aside unchanged in src/NetworkReport.Aside.cs (links and connectors,
	/// lanes, conflict areas, routing decisions, parking lots, travel times, nodes and plot tags): what they call exists
	/// nowhere in the program under a certain name.
	/// </summary>
	static partial void ReportMovedAside(VISSIMNetwork vNetwork, object vNetworkObject, VHelperFile vHelperFile, ref object report);
}
