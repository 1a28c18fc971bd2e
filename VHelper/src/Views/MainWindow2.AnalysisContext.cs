/*
 * The host members the corridor analysis window calls (AnalysisContext.Corridor.cs). Where one member
 * of the window does what the call asks, the body calls it:
 * - IsMapVisible: the network tab (the map) is the selected tab (IsNetworkViewSelected).
 * - Refresh, RefreshMapOverlays, ShowLinkConnectorLabels: the map is redrawn (RefreshNetworkView),
 *   as the window's own corridor zone and label toggles and RefreshProjectViews do after the
 *   ShowCorridorODZonesInMap and LinkConnectorLabelMode settings.
 * - MarkFileDirty: the project is marked changed (MarkNetworkChanged).
 * The others name steps of which the window holds several fitting members or none; they call
 * partial-method stand-ins (MainWindow2.StandIns.cs): until written, a call does nothing.
 */
namespace Views
{
    public sealed partial class MainWindow2
    {
        bool AnalysisContext.IsMapVisible()
        {
            return IsNetworkViewSelected();
        }

        void AnalysisContext.Refresh()
        {
            RefreshNetworkView();
        }

        void AnalysisContext.RefreshMapOverlays()
        {
            RefreshNetworkView();
        }

        void AnalysisContext.ShowLinkConnectorLabels()
        {
            RefreshNetworkView();
        }

        void AnalysisContext.MarkFileDirty()
        {
            MarkNetworkChanged();
        }

        bool AnalysisContext.CommitPendingEdits()
        {
            // Without a pending edit nothing blocks; a written stand-in sets false while an edit
            // cannot be committed.
            bool committed = true;
            CommitHostEdits(ref committed);
            return committed;
        }

        void AnalysisContext.ClearOutput() => ClearHostOutput();

        void AnalysisContext.ClearResults() => ClearHostResults();

        void AnalysisContext.ClearSelection() => ClearHostSelection();

        void AnalysisContext.CommitCalibration() => CommitHostCalibration();

        void AnalysisContext.CommitOptimization() => CommitHostOptimization();

        void AnalysisContext.EndRun() => EndHostRun();

        void AnalysisContext.Invalidate() => InvalidateHost();

        void AnalysisContext.NotifyNetworkChanged() => NotifyHostNetworkChanged();

        void AnalysisContext.OnResultsApplied() => OnHostResultsApplied();

        void AnalysisContext.OnStaticRoutingsCleared() => OnHostStaticRoutingsCleared();

        void AnalysisContext.OnVehicleCompositionsCleared() => OnHostVehicleCompositionsCleared();

        void AnalysisContext.OnVehicleInputsCleared() => OnHostVehicleInputsCleared();

        void AnalysisContext.ResetDefaults() => ResetHostDefaults();

        void AnalysisContext.ResetView() => ResetHostView();

        void AnalysisContext.ShowWarnings() => ShowHostWarnings();

        // The routing settings window's host calls (AnalysisContext.Routing.cs): its routing
        // refresh is the window's own RefreshRouting, its saved state the project settings.
        void AnalysisContext.RefreshRouting() => RefreshRouting();

        void AnalysisContext.SaveState() => SaveProjectState();
    }
}
