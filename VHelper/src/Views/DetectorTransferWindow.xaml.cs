/*
 * Turns four text fields into a detector query and then either adds new detectors or extends
 * existing ones in the loaded network, or exports signal data from a chosen file into a suffixed
 * copy. Both detector buttons follow one path: skip while loading or blocked, parse the input in
 * CreateDetectorConfig, then edit the network through the view host. The detector view is
 * refreshed only when that edit reports valid. Export reads the network only when the append box
 * is ticked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Views
{
    public sealed partial class DetectorTransferWindow : Window
    {
        private readonly NetworkSession networkSession;
        private readonly IViewHost viewHost;

        /// <summary>
        /// Both collaborators are required, and a null argument throws here, which is why the
        /// handlers never null-check them.
        /// </summary>
        internal DetectorTransferWindow(NetworkSession _networkSession, IViewHost _viewHost)
        {
            InitializeComponent();
            networkSession = _networkSession ?? throw new ArgumentNullException(nameof(_networkSession));
            viewHost = _viewHost ?? throw new ArgumentNullException(nameof(_viewHost));
        }

        /// <summary>
        /// On a parse failure the parser's message is shown as a warning and null is returned,
        /// which every caller treats as "do nothing".
        /// </summary>
        private QueryOptions CreateDetectorConfig()
        {
            if (ParkingDetectorPlanner.ParseDetectorInput(
                firstValueBox.Text,
                secondValueBox.Text,
                thirdValueBox.Text,
                fourthValueBox.Text,
                out var config,
                out var errorMessage))
            {
                return config;
            }

            MessageDialogs.ShowWarning(this, errorMessage);
            return null;
        }

        private void CreateActuatedDetectors(QueryOptions config)
        {
            var network = networkSession.GetNetwork();
            // A missing network or an empty ID list ends silently, with no message and no edit.
            if (network == null || config.Ids.Count == 0)
            {
                return;
            }

            var added = new List<NetworkEditor.DetectorData>();
            added = ParkingDetectorPlanner.BuildParkingDetectors(
                network,
                config.Ids,
                config.Threshold,
                config.Multiplier,
                config.Step);

            if (added.Count <= 0)
            {
                return;
            }

            // The detector view is refreshed only when the edit result is valid, so a rejected
            // edit leaves the display as it was.
            var updated = viewHost.RunOperation(this, editor => editor.AddDetectors(added)).IsValid();
            if (updated)
            {
                viewHost.ShowCategory(NetworkObjectKind.Detectors);
            }
        }

        private void CreateExtendDetectors(QueryOptions config)
        {
            var network = networkSession.GetNetwork();
            if (network == null || config.Ids.Count == 0)
            {
                return;
            }

            // Unlike the actuated path, only the parsed IDs are used here, and existing detectors
            // are extended.
            var added = ParkingDetectorPlanner.CollectDetectorIds(
                network,
                config.Ids);

            if (added.Count <= 0)
            {
                return;
            }

            var updated = false;
            CreateExtendDetectorsAside1(added, ref updated);
            if (updated)
            {
                viewHost.ShowCategory(NetworkObjectKind.Detectors);
            }
        }

        private void ButtonCreateActuated_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a loading task is registered, so detectors are not added
            // while the network is still loading.
            if (networkSession.GetLookupTable().ContainsState(TaskKind.Loading))
            {
                return;
            }

            if (!AppInfo2.IsBlocked(0.1) && MessageDialogs.EnsureNetworkLoaded(this, networkSession.GetNetwork()))
            {
                var config = CreateDetectorConfig();
                if (config is null)
                {
                    return;
                }

                // The multiplier value doubles as a signal controller ID. The Yes/No question
                // appears only when the network lacks that controller, and only an explicit No
                // cancels. For example, Multiplier 3 with no controller 3 asks the question, and
                // Yes still creates the detectors.
                var controllerId = config.Multiplier;
                if (networkSession.GetNetwork().SignalControllers.ContainsKey(controllerId)
                    || MessageDialogs.ShowMessage(
                        this,
                        string.Format(Resource_MainWindow.MessageShowSignalSgIdNotExsitInsertDetector, controllerId),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.None) != MessageBoxResult.No)
                {
                    CreateActuatedDetectors(config);
                }
            }
        }

        private void ButtonCreateExtend_Click(object sender, RoutedEventArgs e)
        {
            if (networkSession.GetLookupTable().ContainsState(TaskKind.Loading))
            {
                return;
            }

            if (!AppInfo2.IsBlocked(0.1) && MessageDialogs.EnsureNetworkLoaded(this, networkSession.GetNetwork()))
            {
                var config = CreateDetectorConfig();
                if (config != null)
                {
                    CreateExtendDetectors(config);
                }
            }
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = FileOperations.GetExistingDirectory(txtJson.Text.Trim()),
                Title = Resource2.MessageSelect.select,
                RestoreDirectory = true,
                FilterIndex = 0,
            };
            ButtonBrowseAside1(ofd);
            var result = ofd.ShowDialog();
            // A null dialog result counts as false, so the path box changes only when a file was
            // confirmed.
            if (result.GetValueOrDefault())
            {
                txtJson.Text = ofd.FileName;
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate check box counts as unchecked. Appending detector names needs a
            // network, so that combination is refused up front.
            var flag = chkAppendDet.IsChecked ?? false;
            if (networkSession.GetNetwork() is null && flag)
            {
                MessageDialogs.ShowInfo(this, Resource_MainWindow.MessageShowAppendDetectorToJsonSignalFailed);
            }
            else
            {
                var text = txtJson.Text.Trim();
                if (!string.IsNullOrEmpty(text) && File.Exists(text))
                {
                    try
                    {
                        var vissimNetwork = networkSession.GetNetwork();
                        // Output goes to the source path plus a suffix, so the chosen file is
                        // kept. The name lookup is passed only when appending; otherwise null is
                        // passed and the network is not dereferenced, so export works with no
                        // network loaded.
                        ReportFormatter.WriteFormattedFile(text, text + Resource_MainWindow.FileCopyExportJsonSuffix, flag ? new Func<int, int, string>(vissimNetwork.GetDetectorName) : null);
                        MessageDialogs.ShowInfo(this, Resource_MainWindow.MessageShowExportVissimSignalToJsonWithSuffix);
                    }
                    catch (Exception ex)
                    {
                        MessageDialogs.ShowError(this, ex.Message);
                    }
                }
                else
                {
                    MessageDialogs.ShowError(this, Resource_MainWindow.MessageShowSelectedJsonPathNotExsit);
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
