/*
 * Moved aside from ComparisonWindow.xaml.cs (out of the build). The volume tab's view VolumeOverlay
 * (created when the tab opens, loaded with both network files, reset when they change) stands
 * nowhere: its field and statements stand here as they stood in the window; the F5 branch reports
 * through shown whether the volume view took the key. Below them, the speed calculation, the
 * centring on a changed link and the dropped-file look-up, each with its reason.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace Views;

public partial class ComparisonWindow
{
    private VolumeOverlay _volumeOverlay;

    async partial void ShowVolumeOverlay()
    {
        if (_volumeOverlay == null)
            VolumeHost.Content = _volumeOverlay = new VolumeOverlay();
        await _volumeOverlay.LoadAsync(_networkFile1, _networkFile2, false);
    }

    partial void ReloadVolumeOverlay(ref bool shown)
    {
        shown = MainTabControl.SelectedItem == VolumeTab && _volumeOverlay != null;
        if (shown)
            _ = _volumeOverlay.LoadAsync(_networkFile1, _networkFile2, true);
    }

    partial void ResetVolumeOverlay()
    {
        _volumeOverlay?.Reset();
    }

    // Moved aside: VISSIMNetwork.CalculateSpeeds(start) stands nowhere (the speed check takes a
    // start and an end, ComputeSpeedIssues, and nothing tells which end is meant).
    partial void OnCalculateSpeedAside(object sender, ExecutedRoutedEventArgs e)
    {
        if (_busyVolume || _busySpeed || _network1 == null || _network2 == null) return;
        if (AppInfo2.IsBlocked(0.1)) return;
        // Networks and start times are copied into locals so the calculation and its completion
        // step use the values present when it started, even if fields change later.
        VISSIMNetwork network1 = _network1;
        VISSIMNetwork network2 = _network2;
        int start1 = DemandWindow1.Start;
        int start2 = DemandWindow2.Start;
        // The flag is set before the dialog runs and is cleared in finally whether the calculation
        // succeeds or throws; the requery calls refresh the commands' enabled state both times.
        _busySpeed = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            ProgressDialog.ShowTaskProgress<Tuple<VISSIMDiagnosticIssues, VISSIMDiagnosticIssues>>(
                this,
                "Speeds",
                "Calculating link speeds...",
                "Please wait...",
                report => Tuple.Create(network1.CalculateSpeeds(start1), network2.CalculateSpeeds(start2)),
                async (issues, report) =>
                {
                    // The completion step replaces each network's stored issues with those from
                    // the speed run, then yields at Background priority so the progress text can
                    // update before both views are redrawn in speed colours.
                    network1.ReplaceErrorMessages(issues.Item1);
                    network2.ReplaceErrorMessages(issues.Item2);
                    report("Updating views...");
                    await System.Windows.Threading.Dispatcher.Yield(DispatcherPriority.Background);
                    ShowSpeedColors();
                });
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Error(ex, "Speed calculation failed");
            MessageDialogs.ShowError(this, ex.Message);
        }
        finally
        {
            _busySpeed = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    // Moved aside: MercatorViewport.ToDisplayY is a member of another version of the frame, with
    // several members that fit.
    partial void CenterOnLinkPoint(Tuple<VISSIMNetwork, RouteEditorControl> pair, Point middle)
    {
        pair.Item2.CenterAtPoint(new Point(middle.X, pair.Item1.Frame.ToDisplayY(middle.Y)));
    }

    // Moved aside: FileOperations.GetDroppedFile stands nowhere; the main window takes a project
    // file from it and this window a network file, and nothing tells which files it accepts.
    partial void ReadDroppedFile(DragEventArgs e, ref string file)
    {
        file = FileOperations.GetDroppedFile(e);
    }
}
