/*
 * Stand-ins for the detector window's pieces moved aside unchanged (DetectorTransferWindow.Aside.cs,
 * out of the build). Until a piece is written its call does nothing: the extend path reports no
 * edit, and the file dialog lists every file.
 */
using System.Collections.Generic;
using VHelper;

namespace Views
{
    public sealed partial class DetectorTransferWindow
    {
        partial void CreateExtendDetectorsAside1(List<long> added, ref bool updated);
        partial void ButtonBrowseAside1(Microsoft.Win32.OpenFileDialog ofd);
    }
}
