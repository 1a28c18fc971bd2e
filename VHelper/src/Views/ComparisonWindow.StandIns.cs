/*
 * Partial-method stand-ins of the comparison window for the pieces moved aside into
 * ComparisonWindow.Aside.cs (out of the build): the volume tab (the volume comparison view
 * VolumeOverlay stands nowhere; the tab stays empty and F5 there reloads the networks), the speed
 * calculation, the centring on a changed link and the dropped-file look-up.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VHelper;

namespace Views;

public partial class ComparisonWindow
{
    partial void ShowVolumeOverlay();

    partial void ReloadVolumeOverlay(ref bool shown);

    partial void ResetVolumeOverlay();

    partial void OnCalculateSpeedAside(object sender, ExecutedRoutedEventArgs e);

    partial void CenterOnLinkPoint(Tuple<VISSIMNetwork, RouteEditorControl> pair, Point middle);

    partial void ReadDroppedFile(DragEventArgs e, ref string file);
}
