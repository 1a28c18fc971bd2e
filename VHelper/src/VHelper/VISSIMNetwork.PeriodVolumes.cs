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
	// Moved aside unchanged from VISSIMNetwork.GeoCoordinates.cs: the other version's volume calculation by period. It writes the demand
	// through setters the built model lacks (its demand is the Demand object, VISSIMNetwork.VolumesAndSpeeds.cs ApplyDemand/ResetDemand) and
	// calls members absent from the built link, connector, decision and input types.
	public partial class VISSIMNetwork
	{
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
