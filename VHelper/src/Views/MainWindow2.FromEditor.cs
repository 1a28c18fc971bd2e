/*
 * Lost bodies of the main window joined from the other version of it (the corridor editor's
 * CorridorEditor.MainWindow2, src/CorridorEditor, out of the build). Each body is the other
 * version's, its names pointed at this window's members where one fits certainly:
 * errorMessageList -> resultsPanel (the ResultsPanel), RefreshErrorMessages -> RefreshIssuePanel,
 * SelectSummaryTab/SelectDetailTab -> ShowPrimaryTab/ShowSecondaryTab, the BackgroundTask
 * window on the panel -> ContentHostWindow (CreateContentHostWindow), OnBackgroundTaskClosed ->
 * OnContentHostClosed.
 */
using System.Windows;

namespace Views
{
    public sealed partial class MainWindow2
    {
        // The other version's ShowResultsWindow(bool isCalibration, bool isSceneUpdate)
        // (src/CorridorEditor/MainWindow2.SimulationInputs.cs): the issue panel is rebound, its summary or detail
        // tab selected, and the window hosting the panel shown. Its calls there stand where this
        // window calls the three stand-ins below, with the same arguments:
        // ShowBusy (the crossing fetch, MainWindow2.CrossingReload.xaml.cs ReloadNetworkAsync), ShowCheckResults (the
        // check's error display, MainWindow2.AsyncContexts.cs) and RefreshPanels (the Synchro signal check,
        // MainWindow2.SignalSupplyFiles.cs ValidateSignalTiming).
        private void ShowResultsWindow(bool isCalibration, bool isSceneUpdate)
        {
            RefreshIssuePanel();

            if (isCalibration)
            {
                resultsPanel.ShowPrimaryTab();
            }
            else if (isSceneUpdate)
            {
                resultsPanel.ShowSecondaryTab();
            }

            ShowToolWindow(ref ownerWindow, CreateContentHostWindow, OnContentHostClosed, null);
        }

        partial void ShowBusy(bool a, bool b) => ShowResultsWindow(a, b);

        partial void ShowCheckResults(bool a, bool b) => ShowResultsWindow(a, b);

        partial void RefreshPanels(bool a, bool b) => ShowResultsWindow(a, b);

        // OnRefreshClick's one statement, RefreshProject(false, false), stands as the one statement
        // of the other version's OnShowResultsClick: ShowResultsWindow(false, false), its only
        // call of a two-flag member with (false, false) (src/CorridorEditor/MainWindow2.SimulationInputs.cs).
        partial void RefreshProject(bool a, bool b) => ShowResultsWindow(a, b);

        // The other version's njr (its body is lost there too) stands at the call sites of three
        // members here: where this window calls MarkNetworkChanged (the crossing data stored and
        // reloaded: MainWindow.ConflictPackages.xaml.cs ↔ the other version's MainWindow2.CrossingEditor.cs and MainWindow2.AsyncContexts.cs,
        // statement for statement), where it calls UpdateProjectState (the corridor window and the
        // routing window closing: OnCorridorWindowClosed/OnRoutingSettingsWindowClosed ↔
        // OnSignalWindowClosed/OnInfoWindowClosed, MainWindow2.LanesRoutesAndSignals.cs) and where it calls
        // ClearConflictCrossingOverlay (ResetNetwork ↔ the crossing file reset in MainWindow2.CrossingEditor.cs:
        // the file name cleared, njr, the interfaces cleared, the packages cleared, the recheck,
        // the status cleared). One member under three names: the two stand-ins run MarkNetworkChanged.
        partial void UpdateProjectState() => MarkNetworkChanged();

        partial void ClearConflictCrossingOverlay() => MarkNetworkChanged();

        // The other version's ReprocessProject (its body is lost there too) stands where this window
        // calls SaveProjectState (the settings' property change with a project open:
        // OnViewModelPropertyChanged ↔ OnSettingsChanged, MainWindow2.xaml.cs) and where it calls
        // RefreshNodeDiagrams (a node override turn added: AddNodeOverrideTurns ↔
        // AppendNodeOverrideTurn, MainWindow2.xaml.cs). One member: the stand-in runs SaveProjectState.
        partial void RefreshNodeDiagrams() => SaveProjectState();

        // The other version's ShowSignalWindow(int? tabIndex) (src/CorridorEditor/MainWindow2.LanesRoutesAndSignals.cs):
        // its corridor window (CorridorDemandWindow, this version's CorridorAnalysisWindow; its
        // close handler runs the member this window calls UpdateProjectState, as
        // OnCorridorWindowClosed does) is shown and, for 0 or 1, turned to its first or second
        // part (SelectFirstTab/SelectSecondTab: ScrollToFirstPanel/ScrollToSecondPanel, as this
        // window's OnCorridorVolumeClick/OnCorridorExportClick do after the show). The project
        // panel's two buttons beside the third (OnRefreshClick3 and OnRefreshClicked there,
        // OnSaveProjectClick and OnSaveProjectAsClick here, each behind HasOpenProject) pass 0
        // and 1; a corridor zone row passes null.
        private void ShowCorridorWindowOnPanel(int? tabIndex)
        {
            ShowCorridorAnalysisWindow(null);
            if (tabIndex == 0)
            {
                corridorAnalysisWindow.ScrollToFirstPanel();
            }
            else if (tabIndex == 1)
            {
                corridorAnalysisWindow.ScrollToSecondPanel();
            }
        }

        // The third button between them (OnRunCheckClicked there, OnExportClick here): the other
        // version's OnOpenInfoWindow(sender, e) (src/CorridorEditor/MainWindow2.LanesRoutesAndSignals.cs) shows its
        // MainWindow4, this version's RoutingSettingsWindow (its close handler runs the same member
        // as OnRoutingSettingsWindowClosed does). IsBusy there is _IsCalcVolumeBusy here (the
        // settings dialog: RunEvaluation ↔ ShowSettingsDialog). Its title (a hidden string of the
        // other version's table and the file name) is not set here.
        partial void ShowRoutingSettingsWindow(object sender, RoutedEventArgs e)
        {
            if (_IsCalcVolumeBusy)
            {
                return;
            }
            ShowToolWindow(ref routingSettingsWindow, CreateRoutingSettingsWindow, OnRoutingSettingsWindowClosed, null);
        }
    }
}
