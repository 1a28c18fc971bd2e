/*
 * Partial-method stand-ins of the main window's project, map and file parts (MainWindow.xaml.cs,
 * MainWindow.ProjectOpening/.SaveRoutesSignals/.ConflictPackages.xaml.cs, MainWindow2.cs,
 * MainWindow2.VolumesAndIssues/.MapViewAndExport.cs, MainWindow2.Members.cs): each stands where a
 * piece was moved aside unchanged into MainWindow2.Views.Aside.cs (out of the build), because it
 * calls a member that stands nowhere, one of several equally fitting members, or a class still out
 * of the build. Results come back through ref parameters; the caller sets the value the rest works
 * with when the piece does nothing. Until a piece is built again, its stand-in does nothing.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        // the layers whose kinds the browser manages (managedKinds): the layer filter is lost, and
        // the catalog's IsReady, IsHidden and IsVisible flags fit it alike; until built, no kind
        static partial void ManagedKindsAside(ref NetworkObjectKind[] result);

        // the log handler registered on LogBroker: its body is lost (show, log or status text each
        // fit); until built, published messages reach no handler of the window (errors are still
        // written to the log by LogBroker.PublishError)
        static partial void LogHandlerAside();

        // a corridor zone row selected: ShowCorridorWindowOnPanel(int?) is the other version's ShowSignalWindow (the
        // corridor window shown); the piece is built in MainWindow2.FromEditor.cs

        // a road item highlighted: VISSIMVisualBuilder.apcf is BuildConflictAreaVisual(LinkSettings)
        // (RoadRef's type, a standalone visual, nothing calls it), but VisualHost.aedn stands nowhere
        // (ReleaseVisual and SetSelectionVisual take the visual alike); until built, the road is not
        // highlighted (the overlay is still cleared)
        partial void HighlightRoadAside(RoadRef roadRef);

        // the dropped project file: FileOperations.GetDroppedFile stands nowhere (the project
        // file's extension is a hidden string); until built, no drop counts as a project file
        partial void GetDroppedFileAside(DragEventArgs e, ref string result);

        // whether the busy jobs disable the window: JobCollection.ShouldDisableWindow fits HasJobs,
        // HasPendingJob or a kind test alike; until built, the window stays enabled
        partial void ShouldDisableWindowAside(ref bool result);

        // whether result files lie beside the network file: LinkEvalIterators.HasResultFiles
        // stands nowhere; until built, the in-place save asks no question
        partial void HasResultFilesAside(VISSIMNetwork network, string path, ref bool result);

        // the connectors a save to an older version changes: VissimXmlUpgrader.ListChangedConnectors
        // is out of the build (src/VissimXmlUpgrader.ChangedConnectors.cs); until built, none
        partial void ListChangedConnectorsAside(VISSIMNetwork network, ref List<string> result);

        // the route commands (selected and all routes): their RouteChoice filters are lost and
        // NetworkEditor.ApplyToRoutes stands nowhere; until built, the commands do nothing
        partial void SelectedRoutesAside(NetworkEditor editor);

        partial void AllRoutesAside(NetworkEditor editor);

        // the vehicle input command: NetworkBrowserControl.GetVehicleInputs and
        // NetworkEditor.ApplyToVehicleInputs stand nowhere; until built, the command does nothing
        partial void VehicleInputsAside(NetworkEditor editor);

        // a non-ring-barrier controller's timing: RbcControllerMapper.LoadLegacyController is out of
        // the build (src/RbcControllerMapper.cs); until built, no timing (null, as for a controller
        // that cannot be loaded)
        partial void LoadLegacyControllerAside(VISSIMSignalController controller, string folder, ref object result);

        // the step on a configured conflict file of the one extension: AppInfo.PrepareFile stands
        // nowhere; until built, the file is read as it is
        partial void PrepareFileAside(string path);

        // the detector dialog: DetectorEditor here takes three arguments (no number mapping) and
        // NetworkEditor.Resolve(int) stands nowhere; until built, no dialog (as if cancelled)
        partial void EditRecordAside(NetworkEditor.DetectorData a, Detector b, ref NetworkEditor.DetectorData result);

        // the travel-time paths to highlight: the SimulationRecord filter is lost (several fit);
        // until built, no path id is added (the old highlights are still cleared)
        partial void TravelTimePathIdsAside(VISSIMNetwork network, ItemsEventArgs e);

        // the space-time diagram data file: the three-argument LinkEvalIterators.SaveNetwork stands
        // nowhere; until built, nothing is written and no message is shown
        partial void SaveSpaceTimeDiagramAside(SaveFileDialog dialog);


        private sealed partial class SignalHeadLabelFactory
        {
            // whether the signal head dialog offers instantaneous speed: NetworkEditor
            // .GetHeadSettings stands nowhere; until built, not offered
            partial void GetHeadSettingsAside(NetworkEditor editor, ref bool result);
        }
    }
}
