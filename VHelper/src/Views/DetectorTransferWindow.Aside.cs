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
