using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using ClosedXML.Excel;
using Microsoft.Win32;
using NLog;
using QuickGraph;
namespace VHelper
{
	public partial class VISSIMNetwork
	{
		public Point LatLongToNormalizedVissimXYBeforeBoundsYFlip(double lat, double lng)
		{
			Point pt = LatLongToXY(lat, lng, RefPointMap, RefPointNet);
			return pt;
		}

		public Point LatLongToVHelperXY(double lat, double lng)
		{
			Point pt = LatLongToNormalizedVissimXYBeforeBoundsYFlip(lat, lng);
			Point result = new Point(pt.X, GeometryHelper.FlipY(pt.Y, this.Bounds));
			return result;
		}

		public Point LatLongToVissimXY(double lat, double lng)
		{
			Point pt = LatLongToXY(lat, lng, RefPointMap, OriginalVISSIMRefPointNet);
			return pt;
		}

		public static Point XYToLongLat(double ptx, double pty, Point refPointMap, Point refPointNet)
		{
			double localScaling = GetLocalScaling(refPointMap);
			double ptx2 = (ptx - refPointNet.X) * localScaling + refPointMap.X;
			double pty2 = (pty - refPointNet.Y) * localScaling + refPointMap.Y;
			double lng = 1.001120232 * ptx2 / 0.017453292519943295 / 6378137.0;
			while (Math.Abs(lng) > 180.0)
			{
				lng -= Math.Sign(lng) * 360.0;
			}
			double lat = (Math.Atan(Math.Exp(1.001120232 * pty2 / 6378137.0)) * 2.0 - Math.PI / 2.0) / 0.017453292519943295;
			Point pt = new Point(lng, lat);
			return pt;
		}

		public Point InternalXYToLongLat(double ptx, double pty)
		{
			Point pt = XYToLongLat(ptx, pty, RefPointMap, RefPointNet);
			return pt;
		}

		public Point VissimXYToLongLat(double ptx, double pty)
		{
			Point pt = XYToLongLat(ptx, pty, RefPointMap, OriginalVISSIMRefPointNet);
			return pt;
		}

		public static Point LatLongToMercator(double lat, double lng)
		{
			double x = lng * 6378137.0 * 0.017453292519943295 / 1.001120232;
			double y = Math.Log(Math.Tan((lat * Math.PI / 180.0 + Math.PI / 2.0) / 2.0)) * 6378137.0 / 1.001120232;
			Point pt = new Point(x, y);
			return pt;
		}

		public Point PointToLongLat(Point pt)
		{
			Point pt2 = InternalXYToLongLat(pt.X, pt.Y);
			return pt2;
		}

		public MapControl.BoundingBox GetBoundingBox(Bounds bounds = null)
		{
			if (bounds == null)
			{
				bounds = Bounds;
			}
			if (GeometryHelper.IsValidBounds(bounds))
			{
				Point pt1 = InternalXYToLongLat(bounds.MinX, bounds.MinY);
				Point pt2 = InternalXYToLongLat(bounds.MaxX, bounds.MaxY);
				return new MapControl.BoundingBox(pt1.Y, pt1.X, pt2.Y, pt2.X);
			}
			return null;
		}

		private Bounds GetRoutePathBounds(RouteSegment route)
		{
			try
			{
				List<Point> allpts = new List<Point>();
				if (LinkConnectorsDict.ContainsKey(route.StartLinkID))
				{
					LinkConnector startLink = LinkConnectorsDict[route.StartLinkID];
					allpts.Add(startLink.GetPointAtDistance(route.StartDistance));
					int startIndex = startLink.GetSegmentIndexAtDistance(route.StartDistance, true);
					for (int j = startIndex + 1; j < startLink.GetCenterLinePoints().Count; j++)
					{
						allpts.Add(startLink.GetCenterLinePoints()[j]);
					}
				}
				foreach (long linkOrConnectorId in route.ComponentLinkConnector)
				{
					if (LinkConnectorsDict.ContainsKey(linkOrConnectorId))
					{
						LinkConnector component = LinkConnectorsDict[linkOrConnectorId];
						allpts.AddRange(component.GetCenterLinePoints());
					}
				}
				if (LinkConnectorsDict.ContainsKey(route.EndLinkID))
				{
					LinkConnector endLink = LinkConnectorsDict[route.EndLinkID];
					int endindex = endLink.GetSegmentIndexAtDistance(route.EndDistance, true);
					for (int i = 0; i <= endindex; i++)
					{
						if (i < endLink.GetCenterLinePoints().Count)
						{
							allpts.Add(endLink.GetCenterLinePoints()[i]);
						}
					}
					allpts.Add(endLink.GetPointAtDistance(route.EndDistance));
				}
				return GeometryHelper.ComputeBounds(allpts);
			}
			catch
			{
				return null;
			}
		}

		public void SetupLinkIn_OutEdges()
		{
			foreach (RoadSegment value in Connectors.Values)
			{
				if (value.DisplayTypeID == 0)
				{
					value.DisplayTypeID = Links[value.GetLinkId()].DisplayTypeID;
				}
				if (value.LinkBehaviorTypeID == 0)
				{
					value.LinkBehaviorTypeID = Links[value.GetLinkId()].LinkBehaviorTypeID;
				}
				if (IsLink(value.GetLinkId()))
				{
					Links[value.GetLinkId()].GetOutConnectorIds().Add(value.ID);
				}
				if (IsLink(value.GetSourceId()))
				{
					Links[value.GetSourceId()].GetInConnectorIds().Add(value.ID);
				}
			}
		}

		public void HandleMergeDivergeConnectors()
		{
			foreach (RoadSegment value2 in Connectors.Values)
			{
				if (NetworkVersion < 1300)
				{
					continue;
				}
				for (int l = 0; l < value2.GetFromLanes().Count; l++)
				{
					if (value2.GetFromLanes()[l] == 0)
					{
						for (int l2 = l - 1; l2 >= 0; l2--)
						{
							if (value2.GetFromLanes()[l2] > 0)
							{
								value2.GetFromLanes()[l] = value2.GetFromLanes()[l2];
								break;
							}
						}
					}
				}
				for (int l3 = 0; l3 < value2.GetToLanes().Count; l3++)
				{
					if (value2.GetToLanes()[l3] == 0)
					{
						for (int l4 = l3 - 1; l4 >= 0; l4--)
						{
							if (value2.GetToLanes()[l4] > 0)
							{
								value2.GetToLanes()[l3] = value2.GetToLanes()[l4];
								break;
							}
						}
					}
				}
			}
		}

		internal void CalculateVolumeWithProgress(TimePeriod period, IProgress<int> progress, CancellationToken cancellationToken)
		{
			ResetDefaults();
			cancellationToken.ThrowIfCancellationRequested();
			if (Properties.Settings.Default.Logging)
			{
				DiagnosticReporter.AppLog.Info(string.Format("Calculate volume for period from {0} to {1}.", period.GetStartTime(), period.GetEndTime()));
			}
			progress?.Report(2);
			CheckCoding_Routings(null);
			this.ResetVolumesForPeriod(period.GetStartTime(), period.GetEndTime());
			foreach (KeyValuePair<string, VehicleInput> vehicleInput in VehicleInputs)
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (vehicleInput.Value.Volume > 0f)
				{
					this.DistributeVolumeAlongLink(vehicleInput.Value.GetVolumeByType(), vehicleInput.Value.ID, vehicleInput.Value.LinkID, 0.0, period, new HashSet<string>(), null);
				}
			}
			progress?.Report(4);
			Stack<RoutingDecision> stack = this.BuildRoutingStack(period);
			progress?.Report(6);
			int num = stack.Count;
			while (stack.Count > 0)
			{
				cancellationToken.ThrowIfCancellationRequested();
				this.AssignVolumesFromDecision(stack.Pop(), stack, period);
				if (num > 0)
				{
					int num2 = Math.Max(6, 6 + (num - stack.Count) * 94 / num);
					progress?.Report(num2);
				}
			}
			foreach (Link3 value in Links.Values)
			{
				value.StoreVolumeForPeriod(period);
			}
			foreach (RoadSegment value2 in Connectors.Values)
			{
				value2.StoreVolumeForPeriod(period);
			}
			this.ApplyPeriodSettings(period, false, Properties.Settings.Default.CalculateParkingDemand, null, null);
		}

		internal void ResetDefaults()
		{
			this.SetDemandVolumeStartTime(null);
			SetDemandVolumeEndTime(null);
			this.SetDemandVolumeCalculatedBySegment(false);
			SetDemandVolumeIncludesParking(false);
			this.SetDemandVolumeWarning(null);
			this.SetDemandVolumeUnderstatedLinkIds(new long[0]);
			this.SetParkingDemand(null);
		}

		internal void ApplyPeriodSettings(TimePeriod period, bool calculatedBySegment, bool includesParking, string warning, IReadOnlyCollection<long> understatedLinkIds)
		{
			if (period == null)
			{
				throw new ArgumentNullException("period");
			}
			this.SetDemandVolumeStartTime(period.GetStartTime());
			SetDemandVolumeEndTime(period.GetEndTime());
			this.SetDemandVolumeCalculatedBySegment(calculatedBySegment);
			SetDemandVolumeIncludesParking(includesParking);
			this.SetDemandVolumeWarning(warning);
			this.SetDemandVolumeUnderstatedLinkIds(understatedLinkIds ?? new long[0]);
		}

		private Stack<RoutingDecision> BuildRoutingStack(TimePeriod period)
		{
			Stack<RoutingDecision> result = new Stack<RoutingDecision>();
			List<RoutingDecision> list = new List<RoutingDecision>();
			List<RoutingDecision> list2 = new List<RoutingDecision>();
			foreach (RoutingDecision staticrouting in StaticRoutingDecisions.Values)
			{
				if (!(staticrouting.GetTotalVolume(period) == 0.0))
				{
					bool hasVehiceVolume = VehicleInputs.Any((KeyValuePair<string, VehicleInput> i) => i.Value.LinkID == staticrouting.LinkID);
					if (hasVehiceVolume)
					{
						list2.Add(staticrouting);
					}
					else
					{
						list.Add(staticrouting);
					}
				}
			}
			List<RoutingDecision> list3 = list.OrderByDescending((RoutingDecision o) => o.GetTotalVolume(period)).ThenByDescending((RoutingDecision o) => left2RightLinkPairOrder ? o.GetLeftToRightOrderKey() : o.GetRightToLeftOrderKey()).ToList();
			List<RoutingDecision> list4 = list2.OrderByDescending((RoutingDecision o) => o.GetInputVolume(period)).ThenByDescending((RoutingDecision o) => left2RightLinkPairOrder ? o.GetLeftToRightOrderKey() : o.GetRightToLeftOrderKey())
				.ToList();
			foreach (RoutingDecision item in list3)
			{
				result.Push(item);
			}
			foreach (RoutingDecision item2 in list4)
			{
				result.Push(item2);
			}
			return result;
		}

		private void ResetVolumesForPeriod(int startTime, int endTime)
		{
			PassByComboVolumeDict.Clear();
			foreach (KeyValuePair<long, Link3> link in Links)
			{
				link.Value.SetRouteVolumeLookup((Dictionary<string, IReadOnlyDictionary<int, double>>)null);
				foreach (RouteEndMarker item in link.Value.GetRouteEndMarkers())
				{
					item.AvailableVolumebyVT.ResetVolumes(VehicleTypes);
				}
				link.Value.GetRoutingVolumes().Clear();
				foreach (KeyValuePair<string, PassByComboVolume> item2 in link.Value.GetPassByComboVolumes())
				{
					item2.Value.ResetVolumes(VehicleTypes);
				}
				link.Value.DemandVolumeByVehicleType.ResetVolumes(VehicleTypes);
			}
			foreach (KeyValuePair<long, RoadSegment> connector in Connectors)
			{
				connector.Value.SetRouteVolumeLookup((Dictionary<string, IReadOnlyDictionary<int, double>>)null);
				foreach (RouteEndMarker item3 in connector.Value.GetRouteEndMarkers())
				{
					item3.AvailableVolumebyVT.ResetVolumes(VehicleTypes);
				}
				connector.Value.GetRoutingVolumes().Clear();
				foreach (KeyValuePair<string, PassByComboVolume> item4 in connector.Value.GetPassByComboVolumes())
				{
					item4.Value.ResetVolumes(VehicleTypes);
				}
				connector.Value.DemandVolumeByVehicleType.ResetVolumes(VehicleTypes);
			}
			foreach (KeyValuePair<long, RoutingDecision> staticRoutingDecision in StaticRoutingDecisions)
			{
				staticRoutingDecision.Value.GetAssignedVolume().ResetVolumes(VehicleTypes);
				staticRoutingDecision.Value.GetRemainingVolume().ResetVolumes(VehicleTypes);
			}
			foreach (KeyValuePair<string, VehicleInput> vehicleInput in VehicleInputs)
			{
				vehicleInput.Value.GetVolumeByType().ResetVolumes(VehicleTypes);
				if (!VehicleCompositions.TryGetValue(vehicleInput.Value.GetVehicleCompositionId(), out var value))
				{
					DiagnosticReporter.Report(this, "Vehicle Input " + vehicleInput.Key, string.Format("Vehicle composition {0} not found.", vehicleInput.Value.GetVehicleCompositionId()), StringTable.Lookup(114523396));
					continue;
				}
				float num = 0f;
				foreach (KeyValuePair<int, float> item5 in value.FloatValues())
				{
					num += item5.Value;
				}
				if (!(num <= 0f))
				{
					float num2 = Math.Max(vehicleInput.Value.StartTime, startTime);
					float num3 = Math.Min(vehicleInput.Value.EndTime, endTime);
					float num4 = num3 - num2;
					if (!(num4 <= 0f))
					{
						foreach (KeyValuePair<int, float> item6 in value.FloatValues())
						{
							vehicleInput.Value.GetVolumeByType().VolumebyVehicleType[item6.Key] = (double)(item6.Value / num * vehicleInput.Value.Volume * num4 / 3600f);
						}
					}
				}
			}
			foreach (KeyValuePair<long, VISSIMParkingLot> parkingLot in ParkingLots)
			{
				parkingLot.Value.DemandVolumeByVehicleType.ResetVolumes(VehicleTypes);
			}
		}
	}
}
