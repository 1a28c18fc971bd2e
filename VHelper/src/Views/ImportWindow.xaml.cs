/*
 * Builds travel time measurements into the open network, either from a route file or from a link
 * range, and shows a ValidationReport2 for each build. The NetworkSession supplies the network and
 * the current VHelperFile. Changes to that file are passed on to the PathSelectionController,
 * which drives the start and end combo boxes, the Show button and the link ID box. Every build
 * goes through the AnalysisContext: measurements are converted, duplicates are dropped, and the
 * rest are applied through Commit. On close the window unsubscribes from the session and detaches
 * the context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    public sealed partial class ImportWindow : Window, INotifyPropertyChanged
    {
        private readonly NetworkSession m_Session;
        private readonly AnalysisContext m_Context;
        /// <summary>
        /// Created after InitializeComponent because it takes the named controls. The selection and
        /// button handlers use ?. so that calls arriving before it exists are ignored.
        /// </summary>
        private PathSelectionController m_PathController;

        internal ImportWindow(NetworkSession session, AnalysisContext context)
        {
            InitializeComponent();
            // Both null checks run after InitializeComponent, so a null argument throws only once
            // the controls are built.
            m_Session = session ?? throw new ArgumentNullException(nameof(session));
            m_Context = context ?? throw new ArgumentNullException(nameof(context));
            DataContext = this;
            InitializePathController();
            // Subscribed here and removed in ImportWindow_Closed. Without that removal the session
            // would keep a reference to the closed window and keep calling into it.
            m_Session.AddFileChangedHandler(Session_FileChanged);

            this.Activated += ImportWindow_Activated;
            this.Closed += ImportWindow_Closed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Not cached: each read asks the session, so after a file change the bindings and the
        /// controller get the new file.
        /// </summary>
        public VHelperFile VHelperFile
        {
            get { return m_Session.GetHelperFile(); }
        }

        private void Session_FileChanged(object sender, EventArgs e)
        {
            // Raising PropertyChanged makes bindings on VHelperFile re-read it before the
            // controller is updated.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VHelperFile)));
            m_PathController.OnCorridorChanged(VHelperFile);
        }

        private void InitializePathController()
        {
            m_PathController = new PathSelectionController(StartCombo, EndCombo, ResetButton, IdTextBox);
            m_PathController.OnCorridorChanged(VHelperFile);
        }

        private void StartCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_PathController?.OnCorridorChanged();
        }

        private void EndCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_PathController?.OnPathChanged();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            m_PathController?.ShowLinkConnectorSequence();
        }

        private void ButtonBuild_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently, with no message, when the application reports itself busy.
            if (AppInfo2.IsBusy(0.1))
            {
                return;
            }

            string idText = IdTextBox.Text.Trim();
            VISSIMNetwork network = m_Session.GetNetwork();
            // The network is checked before the ID text, so with no network loaded the user sees
            // only that error.
            if (!MessageDialogs.EnsureNetworkLoaded(this, network))
            {
                return;
            }

            if (string.IsNullOrEmpty(idText))
            {
                MessageDialogs.ShowError(this, "Please enter the link IDs.");
                return;
            }

            // Parsing only validates the text here; the builders receive the raw idText, not
            // idList.
            if (!IdParser.TryParseIdList(idText, out List<long> idList))
            {
                MessageDialogs.ShowError(this, "The link IDs could not be recognized.");
                return;
            }

            // For both sources, numbering of new measurements starts from the file's
            // BuildTTStartID.
            long startId = VHelperFile.BuildTTStartID;
            // If neither radio button is checked, nothing is built and no message appears.
            if (RadioById.IsChecked == true)
            {
                string filePath = FilePathTextBox.Text.Trim();
                if (string.IsNullOrEmpty(filePath))
                {
                    MessageDialogs.ShowError(this, "Please select a route file.");
                }
                else
                {
                    ImportFromFile(network, idText, filePath, startId);
                }
            }
            else if (RadioByRange.IsChecked == true)
            {
                BuildFromRange(network, idText, FromIdTextBox.Text.Trim(), ToIdTextBox.Text.Trim(), startId);
            }
        }

        private void BuildFromRange(VISSIMNetwork network, string idText, string fromId, string toId, long startId)
        {
            // Unlike ImportFromFile, this path opens no batch and commits after AddMeasurements
            // even when nothing was added.
            List<TravelTimeMeasurement> measurements = TravelTimeBuilder.CollectPathMeasurements(network, idText, fromId, toId, startId);
            ValidationReport2 report = new ValidationReport2("Path measurements", "Link range");
            int addedCount = AddMeasurements(network, measurements, report.GetNotes(), out int skippedCount);
            m_Context.ShowCategory(NetworkObjectKind.TravelTimeMeasurements);
            // AddMeasurements has already returned 0 for an empty list without committing
            // anything, so this note is the only sign of it.
            if (measurements.Count == 0)
            {
                report.GetNotes().Add("No travel time measurement was created.");
            }

            // The counters are filled in only after every note exists, and then the report is
            // shown once.
            report.SetErrorCount(measurements.Count);
            report.SetWarningCount(addedCount);
            report.SetMissingCount(skippedCount);
            ShowReport(report);
        }

        private void ImportFromFile(VISSIMNetwork network, string idText, string filePath, long startId)
        {
            ValidationReport2 report = new ValidationReport2("Route measurements", Path.GetFileName(filePath));
            // The batch wraps both collecting and adding. The finally block always commits
            // measurements and then ends the batch, whether the import succeeded or threw.
            m_Context.BeginUpdate();
            try
            {
                List<TravelTimeMeasurement> measurements = TravelTimeBuilder.CollectRouteMeasurements(network, idText, filePath, startId, report);
                // With nothing collected, the report keeps only what CollectRouteMeasurements
                // recorded in it.
                if (measurements.Count > 0)
                {
                    report.SetWarningCount(AddMeasurements(network, measurements, report.GetNotes(), out int skippedCount));
                    report.SetMissingCount(skippedCount);
                }

                ShowReport(report);
            }
            catch (Exception ex)
            {
                // A failure adds one to the duplicate counter and adds the full exception text,
                // stack trace included, to the notes. It then shows the report and an error box.
                report.SetDuplicateCount(report.GetDuplicateCount() + 1);
                report.GetNotes().Add("Import failed: " + ex.ToString());
                ShowReport(report);
                MessageDialogs.ShowError(this, "The import failed. See the report for details.");
            }
            finally
            {
                m_Context.ShowCategory(NetworkObjectKind.TravelTimeMeasurements);
                m_Context.EndUpdate();
            }
        }

        private int AddMeasurements(VISSIMNetwork network, IEnumerable<TravelTimeMeasurement> measurements, IList<string> notes, out int skippedCount)
        {
            // ImportState carries the converted list so the Commit callback can reach it.
            ImportState state = new ImportState();
            // skippedCount is always set here, even when the method returns 0 early.
            state.Measurements = TravelTimeBuilder.ConvertNonDuplicateMeasurements(network, measurements, notes, out skippedCount);
            if (state.Measurements.Count == 0)
            {
                return 0;
            }

            // Commit runs state.ApplyTo for this window, and the returned result decides whether
            // the items count as added.
            ValidationResult result = m_Context.RunOperation(this, state.ApplyTo);
            if (result.IsValid())
            {
                return state.Measurements.Count;
            }

            // A failed commit returns 0; the reason is recorded only when a notes list was
            // supplied.
            if (notes != null)
            {
                notes.Add("Measurements could not be added: " + result.GetMessage());
            }

            return 0;
        }

        private void ShowReport(ValidationReport2 report)
        {
            // The report is stamped with the current local time.
            ReportTextBox.Text = report.BuildReport(DateTime.Now);
            ResultText.Text = report.GetSummary();
            // The expander opens on its own only when the report has issues.
            ResultExpander.IsExpanded = report.HasIssues();
        }

        private void ButtonCopyReport_Click(object sender, RoutedEventArgs e)
        {
            // A blank report is skipped without a message; only a failed copy of real text is
            // reported.
            if (!string.IsNullOrWhiteSpace(ReportTextBox.Text) && !ClipboardHelper.TrySetClipboardText(ReportTextBox.Text))
            {
                MessageDialogs.ShowInfo(this, "Unable to copy the report to the clipboard.");
            }
        }

        private void ButtonClearReport_Click(object sender, RoutedEventArgs e)
        {
            ReportTextBox.Clear();
            ResultText.Text = "No result.";
            ResultExpander.IsExpanded = false;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select route file",
                RestoreDirectory = true,
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                Multiselect = false,
                FilterIndex = 1,
                DefaultExt = ".csv"
            };

            // Only a confirmed choice replaces the path; cancelling leaves the text box as it was.
            if (openFileDialog.ShowDialog() == true)
            {
                FilePathTextBox.Text = openFileDialog.FileName;
            }
        }

        private void ImportWindow_Activated(object sender, EventArgs e)
        {
            // Each activation pushes the current file to the controller again, in addition to the
            // FileChanged relay.
            m_PathController.OnCorridorChanged(VHelperFile);
        }

        private void ImportWindow_Closed(object sender, EventArgs e)
        {
            // Pairs with the subscription made in the constructor; the context is detached once
            // the window is gone.
            m_Session.RemoveFileChangedHandler(Session_FileChanged);
            DetachContext();
        }

        partial void DetachContext();

        private sealed partial class ImportState
        {
            /// <summary>
            /// Filled by ConvertNonDuplicateMeasurements, so it holds no duplicates when Commit
            /// sees it.
            /// </summary>
            public List<NetworkEditor.TravelTimeData> Measurements;
        }
    }
}
