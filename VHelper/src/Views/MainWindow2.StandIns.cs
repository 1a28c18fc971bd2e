/*
 * Partial-method stand-ins of the main window: its own members whose bodies are lost, where nothing
 * shows the body and several members of the window could stand for it. Until a body is written, a
 * call does nothing. (The window builds; the pieces moved aside stand in MainWindow2.Aside.cs,
 * out of the build, each for the reason named at its stand-in below.)
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        // after a change to the project's data (the behaviour baseline, the settings dialog, the
        // corridor and routing windows closing): the other version names one member here and
        // where this window calls MarkNetworkChanged; joined in MainWindow2.FromEditor.cs
        partial void UpdateProjectState();

        // after the volume vehicle types change and after a volume run: no element or member names
        // the title it sets
        partial void UpdateVolumeTitle();

        // after the node diagram panes' layout or the node override turns change: the other
        // version names one member here and where this window calls SaveProjectState; joined in
        // MainWindow2.FromEditor.cs
        partial void RefreshNodeDiagrams();

        // after the count import, study data and count station dialogs and a data save: the issue
        // panel, the summaries and the project views each have a refresh. The other version names
        // SaveViewSettings here (after its project settings dialog; its body is lost there too); at
        // its window close it stands where this window calls both SaveProjectState and
        // SaveWindowPlacement, so it names neither certainly
        partial void afpt();

        // the project view's two resets (MainWindow.ProjectOpening.xaml.cs): ResetProjectView and RefreshProjectViews
        partial void afqc();

        partial void afqf();

        // the close-project command: nothing shows how the session is closed
        partial void CloseProject();

        // the crossing fetch's busy state and the check's error display, each (true, false): the
        // other version's ShowResultsWindow stands at both call sites; its body is joined in
        // MainWindow2.FromEditor.cs
        partial void ShowBusy(bool a, bool b);

        partial void ShowCheckResults(bool a, bool b);

        // after importing run error files, with (false, true): the run error panel's refreshes; the
        // other version's ShowResultsWindow (MainWindow2.FromEditor.cs) takes the same two flags,
        // but its run error import ends without it, so nothing there names this call
        partial void ToggleRunErrorMessageButton(bool a, bool b);

        // the deferred update of the window's view state, with (true, false): as above, the other
        // version's status action for new errors (ShowNewErrors) is lost there too
        partial void UpdateViewState(bool a, bool b);

        // after the signal import from Synchro, with (true, false): the other version's
        // ShowResultsWindow stands at the same call site; joined in MainWindow2.FromEditor.cs
        partial void RefreshPanels(bool a, bool b);

        // the refresh click, with (false, false): the other version's OnShowResultsClick calls its
        // ShowResultsWindow(false, false) the same way; joined in MainWindow2.FromEditor.cs
        partial void RefreshProject(bool a, bool b);

        // the route panel's updates after an edit: UpdateHighlightedRoutes, UpdateRoutingDecision and
        // RefreshRouting could each stand for them
        partial void UpdateRouteDisplay();

        partial void UpdateFilterState(bool a);

        partial void Recalculate();

        partial void CommitChanges(bool a);

        // the start screen's start button
        partial void RunStartAction();

        // after exporting VISSIM files: RefreshNetworkView, RefreshViews and RefreshOverlays could
        // each stand for it
        partial void RefreshNetworkViews();

        // clearing the conflict crossing overlay when the network is reset: the other version names
        // one member here and where this window calls MarkNetworkChanged; joined in
        // MainWindow2.FromEditor.cs
        partial void ClearConflictCrossingOverlay();

        // the toolbar's export: the other version's OnOpenInfoWindow stands at the same
        // call site (the routing settings window); joined in MainWindow2.FromEditor.cs
        partial void ShowRoutingSettingsWindow(object sender, RoutedEventArgs e);
    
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
        // OnVehicleInputsCleared: the browser's and the summaries' refreshes each fit. The other
        // version's corridor window runs, for the three clears, its browser's per-kind reload
        // (ReloadVehicleInputs, RefreshRoutingDecisions with the routing overlay, the second
        // browser's ReloadCompositions) and then its issue refresh; this window's browsers have no
        // public per-kind reload (RefreshSelection and ShowRoutingDecisions each fit)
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

		// the ReductionEditorWindow dialog (NetworkEditor.GetAccessLevel stands nowhere): MainWindow2.Aside.cs
		partial void EditRecordAside(NetworkEditor.TravelTimeSample a, LaneSegment b, ref NetworkEditor.TravelTimeSample result);
		// the RoadMarkingEditor dialog (NetworkEditor.GetSignalValue, SignalHeadData.HeadId stand nowhere): MainWindow2.Aside.cs
		partial void EditRecordAside(NetworkEditor.SignalHeadData a, LaneInfo b, ref NetworkEditor.SignalHeadData result);
		// the ParkingLotEditor dialog (src/ParkingLotEditor.cs is still out of the build): MainWindow2.Aside.cs
		partial void EditRecordAside(NetworkEditor.ParkingLotData a, VISSIMParkingLot b, ref NetworkEditor.ParkingLotData result);
		// the study data window (stands nowhere): MainWindow2.Aside.cs
		partial void ShowStudyDataWindowAside();
		// the crossing window: its body stands in MainWindow2.Members.Late.cs and builds with the window
		partial void ShowConflictCrossingWindowAside(VHelper.VISSIMNetwork network, Window owner);
		// the Synchro signal import (SynchroSignalImporter, src/VeloPLUS.NET.cs, is left out of the build
		// on purpose): MainWindow2.Aside.cs
		partial void SynchronizeSynchroSignalsAside();
    

		// MainWindow2.MapMenus.cs: pieces moved aside (MainWindow2.Aside.cs) behind these stand-ins.
		// the map's refusal of the context menu (RouteEditorControl.auib: its bool members
		// IsLoading, IsRoutingEditing, HasSelectedObject and others each fit); until written the
		// menu always opens
		partial void ContextMenuBlockedAside(ref bool blocked);
		// the layer name in the context menu headers (ImportRequest.apuv: Caption, Title, Note,
		// Hint, KindName and KindTag are its strings; the map's own messages use KindName and
		// KindTag with the same fallback); until written the headers have no name part
		partial void LinkKindNameAside(ref string name);
		partial void NodeKindNameAside(ref string name);
		// the context menu's route end (RouteEditorControl.UpdateRouteStatus stands nowhere)
		partial void SetRouteEndAside();
		// the copied location's network X/Y (MercatorViewport.knh: ToGeoPoint, ToGeoPointScreen and
		// ToGeoPointView each take latitude and longitude); until written only the latitude and
		// longitude are copied
		partial void AppendNetworkPointAside(double latitude, double longitude, ref string text);
		// the map editor's road-segment and connector edit dialogs: their EditRecord overloads stand
		// nowhere (and RouteEditorControl takes no road-segment resolver)
		partial void SubscribeLostEditorsAside(RouteEditorControl host);
		// the browser's selection restored from its key after a routing edit
		// (NetworkBrowserControl.aivv(RouteBundle) stands nowhere)
		partial void RestoreSelectionAside(RouteBundle selectionKey);

		// MainWindow2.Overlays.cs: pieces moved aside (MainWindow2.Aside.cs) behind these stand-ins.
		// the browser's object kinds (NetworkBrowserControl takes no list of kinds: SetItems stands
		// nowhere)
		partial void SetBrowserKindsAside();
		// the route buttons' tooltips (RouteEditorControl.GetStartLabel/GetEndLabel stand nowhere);
		// until written both buttons show their fixed text for no label
		partial void ToolTipLabelsAside(ref string startLabel, ref string endLabel);
		// the action table's lost lambdas: the link connectors' and routing decisions' resets
		// (UpdateRoutingDecision, UpdateRouteDisplay, the AppState reset and other refreshes of the
		// window fit them); until written these two kinds sync nothing after an apply
		static partial void LostActionEntriesAside(ref Action<MainWindow2> linkConnectorsReset, ref Action<MainWindow2> routingDecisionsReset);
		// the error count after a check (the issue filter: category Error or GetBlocking); until
		// written no error is counted, so the issue panel refreshes only when errors were shown
		partial void ErrorCountAside(VHelper.VISSIMNetwork network, ref int errorCount);

		// MainWindow2.ProjectFile.cs: pieces moved aside (MainWindow2.Aside.cs) behind these stand-ins.
		// whether the map shows the ODME-adjusted-segments labels: VHelper.Properties.Resources
		// stands nowhere (the same test elsewhere reads a hidden string); until written the map
		// is not redrawn for them
		partial void OdmeLabelsShownAside(ref bool shown);
		// a link's reliable count total (LinkModel.ReliableLinkCountCount stands nowhere); until
		// written a link counts by its counts alone
		partial void ReliableLinkCountAside(LinkModel link, ref int count);
		// the project panel's save and save-as buttons: ShowCorridorWindowOnPanel(int?) is the other version's
		// ShowSignalWindow (the corridor window on its first or second part); the pieces are built
		// in MainWindow2.FromEditor.cs
		// the summary's vehicle total (VehicleInput2.RelativeFlow stands nowhere); until written 0
		partial void TotalRelativeFlowAside(VHelper.VISSIMNetwork network, ref long totalVehicles);
		// the corridor summary's ready and ODME-ready counts (FreewayCorridorDefinition.Reliable and
		// IsReadyForODMEAt stand nowhere); until written 0
		partial void ReadyCorridorCountAside(List<FreewayCorridorDefinition> list, ref int count);
		partial void OdmeReadyCountAside(List<FreewayCorridorDefinition> list, int hour, ref int count);
		// the save-as dialog's file kind test (LinkEvalIterators.apjk stands nowhere); until written
		// the network's versions are offered
		partial void LayoutOnlyFileAside(ref bool layoutOnly);

		// MainWindow2.Lifecycle.cs and MainWindow2.ToolWindows.cs: pieces moved aside (MainWindow2.Aside.cs) behind
		// these stand-ins.
		// the session's item-changed subscription (OnDocumentItemChanged stands nowhere; the session
		// has three AddItemChangedHandler overloads)
		partial void SubscribeDocumentItemChangedAside();
		// the map's highlight of the browser's groups and links (RouteEditorControl.HighlightGroups
		// and HighlightLinks stand nowhere)
		partial void HighlightGroupsAside(GroupingEventArgs e);
		partial void HighlightLinksAside(LinkIdsEventArgs e);

		// MainWindow2.CommandsAndClosures.cs: pieces moved aside (MainWindow2.Aside.cs) behind these stand-ins.
		private sealed partial class ImportContext
		{
			// the integrity check of the project-file kind before its package is read:
			// AppInfo.CheckFileIntegrity stands nowhere (AppInfo has no file check)
			partial void CheckFileIntegrityAside();
		}

		private sealed partial class CrossingFactory
		{
			// the transit line dialog's stop rows along the line's path: NetworkEditor.BuildSegments
			// and TravelRouteData.Options/Parameters stand nowhere; until written the dialog opens
			// with no stop rows (its constructor takes null as none)
			partial void BuildStopRowsAside(MainWindow2.CrossingNameResolver resolver, List<long> list, ref IEnumerable<VehicleInputEditor.StopRow> stopRows);
		}

		private sealed partial class DialogContext
		{
			// after a network load: the map overlay layer's reset (MapOverlay stands nowhere; the
			// other version's map view member there, Paths.odp, stands nowhere either)
			partial void ClearOverlayAside();
			// the browser's legacy mode for networks below version 1000: no such flag on the browser
			partial void SetLegacyModeAside(MainWindow2.NetworkHolder context);
			// the session's end of loading: NetworkSession has no EndLoad
			partial void EndLoadAside();
		}

		private sealed partial class ExportJob
		{
			// the output panel's reload after the output directory is taken from a report:
			// OutputPanel stands nowhere on the window
			partial void ReloadOutputPanelAside();
		}

		// MainWindow2.AsyncWorkflows.cs: pieces moved aside (MainWindow2.Aside.cs) behind these stand-ins.
		private sealed partial class NetworkCheckClosure
		{
			// whether the session and the network's result files leave the network free
			// (NetworkSession.lvp and LinkEvalIterators.apjf stand nowhere); until written it is free
			partial void IsSessionFreeAside(ref bool free);
		}
    }
}
