using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

// The network model holds WPF types (points, brushes), whose runtime exists on Windows only.
public sealed class WindowsFactAttribute : FactAttribute
{
    public WindowsFactAttribute()
    {
        if (!OperatingSystem.IsWindows())
            Skip = "The network model needs the WPF runtime (Windows only).";
    }
}

// A network file is read through the program's own loading path: links and connectors with their
// lanes and points, a vehicle input over two intervals, a static and a partial route, a data
// collection point, and the objects and values the jobs read (display units, behaviour parameters,
// time distribution, parking routing, controller timing, detector, stop sign, priority rule with
// its condition and conflict marker, parking lot with zone and capacity, conflict area type and
// visibility), without the brushes, which only the window path makes.
public class NetworkReaderTests
{
    private const string Network = @"<?xml version='1.0' encoding='UTF-8'?>
<network version='2024.00-01' vissimCompatVers='1300'>
  <netPara unitLenShort='IMPERIAL' unitLenLong='IMPERIAL' unitSpeed='IMPERIAL'/>
  <drivingBehaviors><drivingBehavior no='1' name='Urban' w99cc0='2.5'/></drivingBehaviors>
  <timeDistributions>
    <timeDistribution no='2' name='Dwell' type='EMPIRICAL'>
      <timeDistrDatPts><timeDistributionDataPoint x='60' fx='0'/><timeDistributionDataPoint x='120' fx='1'/></timeDistrDatPts>
    </timeDistribution>
  </timeDistributions>
  <displayTypes><displayType no='1' name='Road' fillColor='FFBEBEBE'/></displayTypes>
  <vehicleCompositions>
    <vehicleComposition no='1' name='Cars'>
      <vehCompRelFlows><vehicleCompositionRelativeFlow vehType='100' desSpeedDistr='50' relFlow='1'/></vehCompRelFlows>
    </vehicleComposition>
  </vehicleCompositions>
  <links>
    <link no='1' name='West' linkBehavType='1' displayType='1'>
      <geometry><points3D><point3D x='0' y='0' zOffset='0'/><point3D x='100' y='0' zOffset='0'/></points3D></geometry>
      <lanes><lane width='3.5'/><lane width='3.25'/></lanes>
    </link>
    <link no='2' name='East' linkBehavType='1' displayType='1'>
      <geometry><points3D><point3D x='110' y='0' zOffset='0'/><point3D x='200' y='0' zOffset='0'/></points3D></geometry>
      <lanes><lane width='3.5'/></lanes>
    </link>
    <link no='10000' name=''>
      <fromLinkEndPt lane='1 2' pos='99'/>
      <geometry><points3D><point3D x='99' y='0' zOffset='0'/><point3D x='111' y='0' zOffset='0'/></points3D></geometry>
      <lanes><lane/></lanes>
      <toLinkEndPt lane='2 1' pos='1'/>
    </link>
  </links>
  <vehicleInputs>
    <vehicleInput no='1' name='In' link='1'>
      <timeIntVehVols>
        <timeIntervalVehVolume timeInt='1 0' vehComp='1' volType='STOCHASTIC' volume='800'/>
        <timeIntervalVehVolume timeInt='1 900000' vehComp='1' volType='STOCHASTIC' volume='600'/>
      </timeIntVehVols>
    </vehicleInput>
  </vehicleInputs>
  <vehicleRoutingDecisionsStatic>
    <vehicleRoutingDecisionStatic no='1' name='' link='1' pos='10' allVehTypes='true'>
      <vehRoutSta>
        <vehicleRouteStatic no='1' name='' destLink='2' destPos='50' relFlow='2 0:1'>
          <linkSeq><intObjectRef key='10000'/></linkSeq>
        </vehicleRouteStatic>
      </vehRoutSta>
    </vehicleRoutingDecisionStatic>
  </vehicleRoutingDecisionsStatic>
  <vehicleRoutingDecisionsPartial>
    <vehicleRoutingDecisionPartial no='3' name='' link='1' pos='20' allVehTypes='true'>
      <vehRoutPart>
        <vehicleRoutePartial no='1' name='' destLink='2' destPos='20' relFlow='2 900000:1'>
          <linkSeq><intObjectRef key='10000'/></linkSeq>
        </vehicleRoutePartial>
      </vehRoutPart>
    </vehicleRoutingDecisionPartial>
  </vehicleRoutingDecisionsPartial>
  <vehicleRoutingDecisionsParking>
    <vehicleRoutingDecisionParking no='9' name='' link='2' pos='5' allVehTypes='true'>
      <timeIntParkRates><timeIntervalParkRate timeInt='1 0' parkRate='0.25' parkDur='2'/></timeIntParkRates>
      <vehRoutParking>
        <vehicleRouteParking no='1' name='' relFlow='2 0:1'/>
      </vehRoutParking>
    </vehicleRoutingDecisionParking>
  </vehicleRoutingDecisionsParking>
  <signalControllers>
    <signalController no='1' name='SC' type='FIXEDTIME' cycTm='90' offset='15'><sgs><signalGroup no='2' name=''/></sgs></signalController>
  </signalControllers>
  <detectors><detector no='7' name='D' lane='2 1' pos='30' length='1.5' portNo='4' sc='1' type='PULS'/></detectors>
  <stopSigns><stopSign no='2' name='' lane='2 1' pos='45' sg='1 2'/></stopSigns>
  <priorityRules>
    <priorityRule no='4' name='' lane='1 1' pos='90' allVehTypes='false' sg='1 2'>
      <vehClasses><intObjectRef key='20'/></vehClasses>
      <conflMarkers><conflictMarker lane='2 1' pos='5' allVehTypes='false'><vehClasses><intObjectRef key='30'/></vehClasses></conflictMarker></conflMarkers>
    </priorityRule>
  </priorityRules>
  <parkingLots><parkingLot no='6' name='P' type='REALPARKINGSPACE' lane='2 1' pos='60' length='20' zone='3' capacity='12'/></parkingLots>
  <conflictAreas><conflictArea no='8' link1='1' link2='2' status='PASSIVE' conflTypDetmAuto='true' conflTypMan='CROSSING' visibLink1='50' visibLink2='40'/></conflictAreas>
  <dataCollectionPoints><dataCollectionPoint no='5' name='Count' lane='2 1' pos='40'/></dataCollectionPoints>
</network>";

    [WindowsFact]
    public void ReadsLinksConnectorsInputsAndRoutes()
    {
        string folder = Path.Combine(Path.GetTempPath(), "vhelper-reader-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            string path = Path.Combine(folder, "tiny.inpx");
            File.WriteAllText(path, Network);

            VISSIMNetwork network = NetworkLoader.LoadNetworkWithoutFreeze(path, _ => { });

            Assert.Equal(2, network.Links.Count);
            Assert.Equal(2, network.Links[1].NumofLanes);
            Assert.Equal(100d, network.Links[1].Length, 6);
            SegmentProfile connector = network.Connectors[10000];
            Assert.Equal(1L, connector.GetLinkId());
            Assert.Equal(2L, connector.GetSourceId());
            Assert.Equal(new[] { 2 }, connector.GetFromLanes());
            Assert.Equal(3.25f, connector.GetLanewidths()[0]);
            Assert.Contains(10000L, network.Links[1].GetStartConnectorIds());
            Assert.Equal(3, network.LinkConnectorsDict.Count);

            Assert.Equal(2, network.VehicleInputs.Count);
            VehicleInput first = network.VehicleInputs[new Position2(1, 0)];
            Assert.Equal(800d, first.Volume);
            Assert.Equal(900, first.EndTime);
            Assert.Equal(new[] { 0, 900 }, network.VehicleInputTimeIntervals);

            RouteChoice route = network.StaticRoutingDecisions[1].Routes[1];
            Assert.Equal(2L, route.EndLinkID);
            Assert.Equal(new[] { 10000L }, route.ComponentLinkConnector);
            Assert.Equal(1d, route.Fractions[0]);
            Assert.Equal(new[] { 0 }, network.StaticRoutingStartTimes);

            Assert.Equal(2L, network.DCPsDictionary[5].LinkID);

            Assert.Equal(new[] { 1, 1, 1 }, new[] { network.ShortDistanceUnit, network.LongDistanceUnit, network.SpeedUnit });
            Assert.Equal(2.5d, network.DrivingBehaviorTypes[1].w99cc0);
            Assert.Equal(90d, network.TimeDistributions[2].GetCentralValue());
            Assert.Single(network.StaticRoutingDecisions);
            RouteChoice partialRoute = network.PartialRoutingDecisions[3].Routes[1];
            Assert.Equal(Views.ZoneType.Partial, network.PartialRoutingDecisions[3].RoutingType);
            Assert.Equal(1d, partialRoute.Fractions[900]);
            Assert.Equal(new[] { 900 }, network.PartialRoutingStartTimes);
            VehicleInput2 parking = network.ParkingRoutingDecisions[9];
            Assert.Equal((0.25d, 2, 1d), (parking.GetWeights()[0], parking.GetCounts()[0], parking.Routes[1].Fractions[0]));
            Assert.Equal(new[] { 0 }, network.ParkingRoutingStartTimes);
            Assert.Equal(90d, network.SignalControllers[1].CycleLength);
            Assert.Equal(15d, network.SignalControllers[1].OffSet);
            Detector detector = network.Detectors[7];
            Assert.Equal((2L, 1.5d, 4, 1, DetectorType.PULS), (detector.LinkID, detector.Length, detector.PortNumber, detector.SCID, detector.DetectorType));
            VISSIMStopSign stopSign = network.StopSigns[2];
            Assert.Equal((2L, 45d, 1L, 2L), (stopSign.LinkID, stopSign.Distance, stopSign.SignalControllerID, stopSign.SignalGroupID));
            VISSIMPriorityRule priorityRule = network.PriorityRules[4];
            Assert.Equal((90d, 20, 1L, 2L), (priorityRule.Position, priorityRule.VehicleClasses.Single(), priorityRule.SignalControllerID, priorityRule.SignalGroupID));
            VISSIMConflictMarker marker = priorityRule.ConflictMarkers.Single();
            Assert.Equal((2L, 5d, 30), (marker.LinkID, marker.Position, marker.VehicleClasses.Single()));
            VISSIMParkingLot parkingLot = network.ParkingLots[6];
            Assert.Equal((ParkingLotType.REALPARKINGSPACE, 2L, 60d, 20d, 3L, 12), (parkingLot.LotType, parkingLot.LinkID, parkingLot.Position, parkingLot.Length, parkingLot.ZoneID, parkingLot.Capacity));
            Assert.True(network.ConflictAreas[8].ConflTypDetmAuto);
            Assert.Equal(("CROSSING", 50f, 40f), (network.ConflictAreas[8].ConflTypMan, network.ConflictAreas[8].VisibLink1, network.ConflictAreas[8].VisibLink2));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // Narrowing a four-lane connector to two lanes in one call drops both surplus lane widths.
    [WindowsFact]
    public void ConnectorNarrowedByTwoLanesKeepsOneWidthPerLane()
    {
        var connector = new SegmentProfile { NumofLanes = 4 };
        connector.SetLanewidths(new System.Collections.Generic.List<float> { 3.5f, 3.5f, 3.5f, 3.5f });
        connector.GetFromLanes().AddRange(new[] { 1, 2, 3, 4 });
        connector.GetToLanes().AddRange(new[] { 1, 2, 3, 4 });

        connector.UpdateLanes(2, ConnectorEnd.From);

        Assert.Equal(2, connector.NumofLanes);
        Assert.Equal(2, connector.GetLanewidths().Count);
    }
}
