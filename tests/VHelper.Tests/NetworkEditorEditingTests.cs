using System;
using System.IO;
using Xunit;

namespace VHelper.Tests;

// The route editor's edits go through the network editor: each is one undoable command on the
// network (Windows only: the network model holds WPF points).
public class NetworkEditorEditingTests
{
    private const string Network = @"<?xml version='1.0' encoding='UTF-8'?>
<network version='2024.00-01' vissimCompatVers='1300'>
  <displayTypes><displayType no='1' name='Road' fillColor='FFBEBEBE'/></displayTypes>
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
</network>";

    internal static VISSIMNetwork Load()
    {
        string folder = Path.Combine(Path.GetTempPath(), "vhelper-editing-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "tiny.inpx");
        File.WriteAllText(path, Network);
        return NetworkLoader.LoadNetworkWithoutFreeze(path, _ => { });
    }

    [WindowsFact]
    public void LaneObjectIsAddedMovedUndoneRedoneAndDeleted()
    {
        VISSIMNetwork network = Load();
        var editor = new NetworkEditor(network);

        NetworkEditor.TimeIntervalData record = editor.CreateStopSign(1, 2, 40);
        Assert.True(editor.Apply(record).IsValid());
        Assert.Equal(40d, network.StopSigns[record.id].Distance);
        // The committed edit reaches the edit tracker, which the network file writer reads.
        Assert.True(network.GetEditTracker().GetNodeCache(ConflictMarkerRules.StopSigns).IsAddedOrChanged(record.id));
        Assert.True(network.HasEditsToPatch);

        Assert.False(editor.MoveStopSign(record.id, 2, 2, 30).IsValid()); // link 2 has one lane
        Assert.True(editor.MoveStopSign(record.id, 2, 1, 30).IsValid());
        Assert.Equal(2L, network.StopSigns[record.id].LinkID);

        Assert.True(editor.Undo().IsValid());
        Assert.Equal(1L, network.StopSigns[record.id].LinkID);
        Assert.Equal(2, network.StopSigns[record.id].LaneID);
        Assert.True(editor.Redo().IsValid());
        Assert.Equal(30d, network.StopSigns[record.id].Distance);

        Assert.True(editor.DeleteStopSigns(new[] { record.id }).IsValid());
        Assert.False(network.StopSigns.ContainsKey(record.id));
        Assert.False(editor.DeleteStopSigns(new[] { record.id }).IsValid());
    }

    [WindowsFact]
    public void EditNetworkOpsReachTheEditTracker()
    {
        VISSIMNetwork network = Load();
        var editor = new NetworkEditor(network);

        Assert.Null(editor.SetLaneChangeDistance(new[] { 10000L }, 150));
        Assert.Contains(10000L, network.GetEditTracker().GetPendingIds());
        Assert.Null(editor.SetQueueEvaluation(2000, null));
        Assert.Equal(2000d, network.VISSIMEval.QueueMaxLengthMeters.Value);
        Assert.True(network.GetEditTracker().ContainsItem(NetworkFeature.EvaluationConfiguration));
    }

    [WindowsFact]
    public void TravelTimeMeasurementRunsAlongThePathWithItsLength()
    {
        VISSIMNetwork network = Load();
        var editor = new NetworkEditor(network);

        NetworkEditor.TravelTimeData data = editor.CreateTravelTimeData(1, 20, 2, 50);
        Assert.Equal(new[] { 1L, 10000L, 2L }, editor.FindRoute(data, out double length, out _));
        Assert.Equal(80d + 12d + 50d, length, 6);

        Assert.Null(editor.ValidateTravelTime(data, 0L));
        Assert.True(editor.AddTravelTime(data).IsValid());
        Assert.NotNull(editor.ValidateTravelTime(data, 0L));
        Assert.Null(editor.ValidateTravelTime(data, data.id));

        Assert.True(editor.MoveTravelTimeEndpoint(data.id, false, 2, 80).IsValid());
        Assert.Equal(80d, network.TravelTimeMeasurements[data.id].EndLinkPos);
    }
}
