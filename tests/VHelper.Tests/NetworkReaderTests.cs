using System;
using System.IO;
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
// lanes and points, a vehicle input over two intervals, a static route and a data collection point
// (without the brushes, which only the window path makes).
public class NetworkReaderTests
{
    private const string Network = @"<?xml version='1.0' encoding='UTF-8'?>
<network version='2024.00-01' vissimCompatVers='1300'>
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
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
