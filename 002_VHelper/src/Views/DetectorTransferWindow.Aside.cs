/*
 * Moved aside unchanged from DetectorTransferWindow.xaml.cs (out of the build); the window calls the
 * stand-ins declared in DetectorTransferWindow.StandIns.cs in their place.
 */
using System.Collections.Generic;
using VHelper;

namespace Views
{
    public sealed partial class DetectorTransferWindow
    {
        // CreateActuatedDetectors: the parking detector rows. ParkingDetectorPlanner.BuildParkingDetectors
        // stands aside itself (winSimulationNetworkExtraction.Parking.Aside.cs: its rows fill
        // ServingRoute/RelativeOrder, which the current DetectorData holds under two int fields
        // that each could take either). QueryOptions holds no Offset: the parsed start index is
        // QueryOptions.Step (ParseDetectorInput's rawStartIndex).
        // In use: "create detectors" plans one detector per parking space of the typed lots; while
        // aside it plans none and the click ends silently.
        partial void CreateActuatedDetectorsAside1(VISSIMNetwork network, QueryOptions config, ref List<NetworkEditor.DetectorData> added)
        {
            added = ParkingDetectorPlanner.BuildParkingDetectors(
                network,
                config.Ids,
                config.Threshold,
                config.Multiplier,
                config.Offset);
        }

        // CreateExtendDetectors: NetworkEditor.ExtendDetectors stands nowhere, and what "extend"
        // changes on the lots' existing detectors (length, type, position) nothing tells.
        // In use: the second detector button changes the detectors found on the typed lots; while
        // aside it changes nothing and the view is not refreshed.
        partial void CreateExtendDetectorsAside1(List<long> added, ref bool updated)
        {
            updated = viewHost.EditNetwork(this, editor => editor.ExtendDetectors(added)).IsValid();
        }

        // ButtonBrowse_Click: the file filter and default extension. Resource1 and ConstValue stand
        // nowhere, and which extension ConstValue.EXTEND names (the chosen file is a fixed-width
        // signal/detector report that ReportFormatter rewrites) nothing tells.
        // In use: the browse dialog offers only the window's own file type; while aside it lists
        // every file.
        partial void ButtonBrowseAside1(Microsoft.Win32.OpenFileDialog ofd)
        {
            ofd.Filter = (Resource1.file + " (*." + ConstValue.EXTEND + ")|*." + ConstValue.EXTEND + "|" + Resource1.file + "(*." + ConstValue.ALL + ")|*." + ConstValue.ALL);
            ofd.DefaultExt = ConstValue.EXTEND;
        }
    }
}
