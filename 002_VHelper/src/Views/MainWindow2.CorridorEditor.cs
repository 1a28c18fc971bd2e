/*
 * The main window's members that the corridor editor's windows call on their owner (the
 * DCP builder and the detector generator): after they add or remove data collection points or
 * detectors, the network and the project are marked changed so the next save writes them. The
 * settings window, after the working period changed, sets the project's routing start times to
 * the ones in effect when the period begins.
 */
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        internal void MarkDataCollectionsChanged(bool redraw)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null)
                return;

            VHelperFile.HasUnsavedVISSIMChanges = true;
            network.DataCollectionsChanged = true;
            RefreshDataCollectionViews(redraw);
        }

        internal void MarkDetectorsChanged(bool redraw)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null)
                return;

            VHelperFile.HasUnsavedVISSIMChanges = true;
            network.DetectorsChanged = true;
            RefreshDetectorViews(redraw);
        }

        internal void UpdateRoutingStartTimes()
        {
            if (VHelperFile == null)
            {
                return;
            }

            VHelperFile.RoutingStartTime = TimeSeriesMath.dtv(NetworkHost?.GetNetwork2()?.StaticRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
            VHelperFile.PartialRoutingStartTime = TimeSeriesMath.dtv(NetworkHost?.GetNetwork2()?.PartialRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
            VHelperFile.ParkingRoutingStartTime = TimeSeriesMath.dtv(NetworkHost?.GetNetwork2()?.ParkingRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
        }

        // The other version of this window then reloads its data panel's data point / detector
        // list and, when redraw is set and the points / detectors are shown, redraws the map; this
        // window's browser and map hold no such reload under one fitting name.
        partial void RefreshDataCollectionViews(bool redraw);
        partial void RefreshDetectorViews(bool redraw);
    }
}
