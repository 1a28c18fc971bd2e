/*
 * Moved aside unchanged (out of the build): the pieces of the main window's project, map and file
 * parts that call a member standing nowhere, one of several equally fitting members, or a class
 * still out of the build. Each stands in the partial method its caller calls (declared in
 * MainWindow2.Views.StandIns.cs); until this file builds, those calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2
    {
        // MainWindow.xaml.cs, static constructor: the layer filter (IsAnySelected over ImportRequest) is lost
        static partial void ManagedKindsAside(ref NetworkObjectKind[] result)
        {
            result = LayerCatalog.Layers.Where(DelegateCache.Instance.IsAnySelected).Select(DelegateCache.Instance.GetKind).ToArray();
        }

        // MainWindow2.MapViewAndExport.cs, EnsureCommandsBound: the log handler (EventHandler<MessageEventArgs>) is lost
        static partial void LogHandlerAside()
        {
            LogBroker.AddHandler(new EventHandler<MessageEventArgs>(DelegateCache.Instance.ReturnArgument));
        }

        // MainWindow.ProjectOpening.xaml.cs, HighlightSelectedItem: VISSIMVisualBuilder.apcf and VisualHost.aedn stand nowhere
        partial void HighlightRoadAside(RoadRef roadRef)
        {
            NetworkHost.hitTester.aedn(NetworkHost.GetVisualBuilder()?.apcf(roadRef));
        }

        // MainWindow.ProjectOpening.xaml.cs, ClassifyDrop: FileOperations.GetDroppedFile stands nowhere
        partial void GetDroppedFileAside(DragEventArgs e, ref string result)
        {
            string path = FileOperations.GetDroppedFile(e);
            result = path;
        }

        // MainWindow2.VolumesAndIssues.cs, UpdateEnabledState: JobCollection.ShouldDisableWindow (HasJobs, HasPendingJob or a kind test)
        partial void ShouldDisableWindowAside(ref bool result)
        {
            bool shouldDisable = changeTracker.GetLookupTable().ShouldDisableWindow();
            result = shouldDisable;
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, SaveNetworkInPlace: LinkEvalIterators.HasResultFiles stands nowhere
        partial void HasResultFilesAside(VISSIMNetwork network, string path, ref bool result)
        {
            bool flag4 = LinkEvalIterators.HasResultFiles(network, path);
            result = flag4;
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, CopyConfigurationFrom: VissimXmlUpgrader.ListChangedConnectors is out of the build
        partial void ListChangedConnectorsAside(VISSIMNetwork network, ref List<string> result)
        {
            List<string> list = VissimXmlUpgrader.ListChangedConnectors(network);
            result = list;
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, OnSelectedRoutesCommand: the RouteChoice filter is lost, NetworkEditor.ApplyToRoutes stands nowhere
        partial void SelectedRoutesAside(NetworkEditor editor)
        {
            List<RouteChoice> list = NetworkBrowser.GetSelectedRoutes().Where(new Func<RouteChoice, bool>(DelegateCache.Instance.ReturnArgument)).ToList<RouteChoice>();
            bool flag3 = list.Count == 0;
            if (!flag3)
            {
                this.ShowValidationResult(editor.ApplyToRoutes(list));
            }
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, OnAllRoutesCommand: the RouteChoice filter is lost, NetworkEditor.ApplyToRoutes stands nowhere
        partial void AllRoutesAside(NetworkEditor editor)
        {
            List<RouteChoice> list = NetworkBrowser.GetAllRoutes().Where(new Func<RouteChoice, bool>(DelegateCache.Instance.IsAnySelected)).ToList<RouteChoice>();
            bool flag3 = list.Count == 0;
            if (!flag3)
            {
                // The count picks the singular or plural wording, so 1 and other counts
                // read differently.
                MessageBoxResult messageBoxResult = MessageDialogs.ShowMessage(this, string.Format(RuntimeGuard.Lookup(1924502102), list.Count, (list.Count == 1 ? RuntimeGuard.Lookup(1924541512) : RuntimeGuard.Lookup(1924541509))), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
                bool flag4 = messageBoxResult == MessageBoxResult.Yes;
                if (flag4)
                {
                    this.ShowValidationResult(editor.ApplyToRoutes(list));
                }
            }
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, OnVehicleInputsCommand: NetworkBrowserControl.GetVehicleInputs and NetworkEditor.ApplyToVehicleInputs stand nowhere
        partial void VehicleInputsAside(NetworkEditor editor)
        {
            List<long> list = NetworkBrowser.GetVehicleInputs()
                .Where(new Func<VehicleInput2, bool>(DelegateCache.Instance.HasIdentifier))
                .Select(new Func<VehicleInput2, long>(DelegateCache.Instance.ToIdentifier))
                .ToList<long>();
            bool flag3 = list.Count == 0;
            if (!flag3)
            {
                this.ShowValidationResult(editor.ApplyToVehicleInputs(list));
            }
        }

        // MainWindow.SaveRoutesSignals.xaml.cs, LoadControllerTiming: RbcControllerMapper.LoadLegacyController is out of the build (src/RbcControllerMapper.cs)
        partial void LoadLegacyControllerAside(VISSIMSignalController controller, string text, ref object result)
        {
            result = RbcControllerMapper.LoadLegacyController(controller, text);
        }

        // MainWindow.ConflictPackages.xaml.cs, LoadNetworkAsync: AppInfo.PrepareFile stands nowhere
        partial void PrepareFileAside(string text)
        {
            AppInfo.PrepareFile(text);
        }

        // MainWindow2.Members.cs, EditRecord(DetectorData, Detector): DetectorEditor takes no number mapping here, NetworkEditor.Resolve(int) stands nowhere
        partial void EditRecordAside(NetworkEditor.DetectorData a, Detector b, ref NetworkEditor.DetectorData result)
        {
            result = aflaMoved(a, b);
        }

        private NetworkEditor.DetectorData aflaMoved(NetworkEditor.DetectorData a, Detector b)
        {
            PhaseLabelFactory factory = new PhaseLabelFactory();
            factory.Source = a;
            factory.Detector = b;
            return ShowDialogResult<DetectorEditor, NetworkEditor.DetectorData>(factory.Create, dialog => dialog.Result);
        }

        // MainWindow.ConflictPackages.xaml.cs, PhaseLabelFactory.Create (only aflaMoved above calls it)
        private sealed partial class PhaseLabelFactory
        {
            internal DetectorEditor Create(NetworkEditor editor, VISSIMNetwork network)
            {
                RxLabelClosure labels = new RxLabelClosure();
                labels.Owner = this;
                labels.Source = editor;
                // The int-mapping callback is passed only when no detector is set; with a detector
                // it is null.
                return new DetectorEditor(network, Source, labels.GetLabel, Detector == null ? new Func<int, int>(labels.Source.Resolve) : null);
            }
        }

        // MainWindow.ConflictPackages.xaml.cs: the closure nothing calls; NetworkEditor.ValidateMeasurements stands nowhere
        private sealed class TravelTimeIdSelector
        {
            public IList<TravelTimeMeasurement> TravelTimes;

            internal ValidationResult BuildLinkIdSet(NetworkEditor editor)
            {
                // Select is lazy, so the ID sequence is evaluated only as ValidateMeasurements
                // enumerates it.
                return editor.ValidateMeasurements(TravelTimes.Select(measurement => measurement.ID));
            }
        }

        // MainWindow2.MapViewAndExport.cs, OnTravelTimePathSelected: the SimulationRecord filter is lost
        partial void TravelTimePathIdsAside(VISSIMNetwork network, ItemsEventArgs e)
        {
            foreach (long id in e.GetItems()
                         .Where(DelegateCache.Instance.ReturnArgument)
                         .Select(DelegateCache.Instance.SelectId)
                         .Distinct())
            {
                network.HighlightTravelTimePathIDs.Add(id.ToString());
            }
        }

        // MainWindow2.MapViewAndExport.cs, OnExportNetworkExecuted: the three-argument LinkEvalIterators.SaveNetwork stands nowhere
        partial void SaveSpaceTimeDiagramAside(SaveFileDialog dialog)
        {
            LinkEvalIterators.SaveNetwork(NetworkHost.GetNetwork2(), dialog.FileName, VHelper.Properties.Settings.Default.LinkDisplayMode);
            MessageDialogs.ShowInfo(this, Path.GetFileName(dialog.FileName) + Strings.VHelperUI_SaveSpaceTimeDiagramDataStatus);
        }

        // MainWindow.ConflictPackages.xaml.cs, SignalHeadLabelFactory.Create: NetworkEditor.GetHeadSettings stands nowhere
        private sealed partial class SignalHeadLabelFactory
        {
            partial void GetHeadSettingsAside(NetworkEditor editor, ref bool result)
            {
                result = editor.GetHeadSettings();
            }
        }
    }
}
