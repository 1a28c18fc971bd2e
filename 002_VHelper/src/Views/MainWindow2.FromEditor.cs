/*
 * Lost bodies of the main window joined from the other version of it (the corridor editor's
 * CorridorEditor.MainWindow2, src/CorridorEditor, out of the build). Each body is the other
 * version's, its names pointed at this window's members where one fits certainly:
 * errorMessageList -> affg (the ResultsPanel), RefreshErrorMessages -> RefreshIssuePanel,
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
        // (src/CorridorEditor/MainWindow2.3.cs): the issue panel is rebound, its summary or detail
        // tab selected, and the window hosting the panel shown. Its calls there stand where this
        // window calls the three stand-ins below, with the same arguments:
        // ShowBusy (the crossing fetch, MainWindow2.4.xaml.cs ReloadNetworkAsync), audf (the
        // check's error display, MainWindow2.7.cs) and RefreshPanels (the Synchro signal check,
        // MainWindow2.5.cs ValidateSignalTiming).
        private void ShowResultsWindow(bool isCalibration, bool isSceneUpdate)
        {
            RefreshIssuePanel();

            if (isCalibration)
            {
                affg.ShowPrimaryTab();
            }
            else if (isSceneUpdate)
            {
                affg.ShowSecondaryTab();
            }

            ShowToolWindow(ref ownerWindow, CreateContentHostWindow, OnContentHostClosed, null);
        }

        partial void ShowBusy(bool a, bool b) => ShowResultsWindow(a, b);

        partial void audf(bool a, bool b) => ShowResultsWindow(a, b);

        partial void RefreshPanels(bool a, bool b) => ShowResultsWindow(a, b);
    }
}
