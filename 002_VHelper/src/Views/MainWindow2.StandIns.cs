/*
 * Partial-method stand-ins of the main window: its own members whose bodies are lost, where nothing
 * shows the body and several members of the window could stand for it. Until a body is written, a
 * call does nothing. (The window's parts are out of the build; these declarations build alone.)
 */
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        // after a change to the project's data (the behaviour baseline, the settings dialog, the
        // corridor and routing windows closing): SaveProjectState, RefreshSummaries and
        // UpdateWindowTitle could each stand for it
        partial void UpdateProjectState();

        // after the volume vehicle types change and after a volume run: no element or member names
        // the title it sets
        partial void UpdateVolumeTitle();

        // after the node diagram panes' layout or the node override turns change: RefreshNodePane
        // and RefreshNetworkView could each stand for it
        partial void RefreshNodeDiagrams();

        // after the count import, study data and count station dialogs and a data save: the issue
        // panel, the summaries and the project views each have a refresh
        partial void afpt();

        // the end of RefreshRouting, with true: the route panel's refreshes (UpdateRouteMenuVisibility,
        // UpdateHighlightedRoutes, RefreshRouting) could each stand for it
        partial void afll(bool a);

        // the project view's two resets (MainWindow.2.xaml.cs): ResetProjectView and RefreshProjectViews
        partial void afqc();

        partial void afqf();

        // the close-project command (job A7): nothing shows how the session is closed
        partial void CloseProject();

        // the refresh button (HandleRefreshRequest): RefreshAllAsync, RefreshProjectAsync and
        // RefreshViews could each stand for it
        partial void RefreshAll();

        // the crossing fetch's busy state and the check's error display, each (true, false):
        // SetBusyVisuals, RefreshRunErrorPanel and ShowRemainingErrors could stand for them
        partial void ShowBusy(bool a, bool b);

        partial void audf(bool a, bool b);

        // after importing run error files, with (false, true): the run error panel's refreshes
        partial void ToggleRunErrorMessageButton(bool a, bool b);

        // the deferred update of the window's view state, with (true, false)
        partial void UpdateViewState(bool a, bool b);

        // after the signal import from Synchro, with (true, false)
        partial void RefreshPanels(bool a, bool b);

        // the refresh click, with (false, false): RefreshProjectAsync takes one flag
        partial void RefreshProject(bool a, bool b);

        // the route panel's updates after an edit: UpdateHighlightedRoutes, UpdateRoutingDecision and
        // RefreshRouting could each stand for them
        partial void UpdateRouteDisplay();

        partial void UpdateFilterState(bool a);

        partial void Recalculate();

        partial void CommitChanges(bool a);

        // the simulation settings applied through the network editor: what is done with the
        // editor's valid result shows nowhere
        partial void SetVissim(ValidationResult result);

        // the start screen's start button
        partial void RunStartAction();

        // after exporting VISSIM files: RefreshNetworkView, RefreshViews and RefreshOverlays could
        // each stand for it
        partial void RefreshNetworkViews();

        // clearing the conflict crossing overlay when the network is reset: the overlay's layer
        // stands under no name the window holds
        partial void ClearConflictCrossingOverlay();

        // the toolbar's export (job A15): SaveProjectAs, ExportVissimFiles and ExportNetworkReport
        // could each stand for it
        partial void afld(object sender, RoutedEventArgs e);
    
        // The corridor analysis window's host calls (MainWindow2.AnalysisContext.cs) whose step the
        // window holds under several fitting members or none:
        // CommitPendingEdits: the window has no edit of its own to commit; the info panel's and the
        // grids' edits could each be meant
        partial void CommitHostEdits(ref bool committed);
        // ClearOutput (before a corridor run): the issue panel, the status panel and the volume
        // drawings each have a clear
        partial void ClearHostOutput();
        // ClearResults (a corridor stage's results dropped): ClearVolumeDrawings, ClearVolumeOverlay
        // and the ClearCachedData steps could each stand for it
        partial void ClearHostResults();
        // ClearSelection: the info panel's, the overlay's and the hit tester's ClearSelection
        partial void ClearHostSelection();
        // CommitCalibration / CommitOptimization: the step after the corridor's calibration and
        // optimization results are applied; no member names either
        partial void CommitHostCalibration();
        partial void CommitHostOptimization();
        // EndRun (a corridor batch run ends): EndProgress and the job list's end each fit
        partial void EndHostRun();
        // Invalidate: the command requery and the map's arrange each fit
        partial void InvalidateHost();
        // NotifyNetworkChanged (corridor edits applied to the network): MarkNetworkChanged,
        // RefreshProjectViews and the network session's refresh each fit
        partial void NotifyHostNetworkChanged();
        // OnResultsApplied, OnStaticRoutingsCleared, OnVehicleCompositionsCleared,
        // OnVehicleInputsCleared: the browser's and the summaries' refreshes each fit
        partial void OnHostResultsApplied();
        partial void OnHostStaticRoutingsCleared();
        partial void OnHostVehicleCompositionsCleared();
        partial void OnHostVehicleInputsCleared();
        // ResetDefaults / ResetView: no member of the window resets either
        partial void ResetHostDefaults();
        partial void ResetHostView();
        // ShowWarnings (after a corridor result without a batch run): ShowRemainingErrors and the
        // issue panel each fit
        partial void ShowHostWarnings();

		// the ReductionEditorWindow dialog (out of the build): MainWindow2.Aside.cs
		partial void aflaAside(NetworkEditor.TravelTimeSample a, LaneSegment b, ref NetworkEditor.TravelTimeSample result);
		// the RoadSectionDialog dialog (out of the build): MainWindow2.Aside.cs
		partial void aflaAside(NetworkEditor.PriorityRuleData a, VISSIMPriorityRule b, ref NetworkEditor.PriorityRuleData result);
		// the RoadMarkingEditor dialog (out of the build): MainWindow2.Aside.cs
		partial void aflaAside(NetworkEditor.SignalHeadData a, LaneInfo b, ref NetworkEditor.SignalHeadData result);
		// the ParkingLotEditor dialog (out of the build): MainWindow2.Aside.cs
		partial void aflaAside(NetworkEditor.ParkingLotData a, VISSIMParkingLot b, ref NetworkEditor.ParkingLotData result);
		// closes the calibration report window (out of the build) when the network unloads: MainWindow2.Aside.cs
		partial void CloseCalibrationReportWindowAside();
		// the study data window (stands nowhere): MainWindow2.Aside.cs
		partial void ShowStudyDataWindowAside();
		// the crossing window (out of the build): MainWindow2.Aside.cs
		partial void ShowConflictCrossingWindowAside(VHelper.VISSIMNetwork network, Window owner);
		// the Synchro signal import (out of the build): MainWindow2.Aside.cs
		partial void SynchronizeSynchroSignalsAside();
    }
}
