/*
 * Shows a RouteSet's board points in a grid and lets the user copy a text report of it or export
 * its measurements to a new .bmc file. The constructor fixes the source path and decides once
 * whether export is possible. Double-clicking a row passes the selected LinkEndpoint to any
 * handler registered through AddItemSelectedHandler. Export asks the optional validity callback
 * first, then shows a save dialog, then hands the source file, the target file and the RouteSet to
 * XmlDescendantWalker.ConvertFile and shows its summary.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class MeasurementsWindow : Window
    {
        /// <summary>
        /// Set as the DataContext, so the grid's Links binding, the report and the export all read
        /// this same instance.
        /// </summary>
        private readonly RouteSet m_ViewModel;
        private readonly string m_TravelTimePath;
        /// <summary>
        /// Optional; when null, export skips the validity check entirely.
        /// </summary>
        private readonly Func<bool> m_IsMatchingLinksValidCallback;

        public MeasurementsWindow(RouteSet viewModel, string travelTimePath, Func<bool> isMatchingLinksValidCallback = null)
        {
            m_IsMatchingLinksValidCallback = isMatchingLinksValidCallback;

            // Only viewModel is required; travelTimePath may be null or blank, which just leaves
            // export disabled.
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            InitializeComponent();
            m_ViewModel = viewModel;
            m_TravelTimePath = travelTimePath;
            DataContext = viewModel;
            // Export needs all four conditions: no messages, a non-blank path, an existing file,
            // and a .bmc extension compared without regard to case. So run.BMC passes, while
            // run.xml or a missing file disables the button.
            ExportButton.IsEnabled = !m_ViewModel.HasMessages() && !string.IsNullOrWhiteSpace(m_TravelTimePath) && File.Exists(m_TravelTimePath) && string.Equals(Path.GetExtension(m_TravelTimePath), ".bmc", StringComparison.OrdinalIgnoreCase);
            if (!ExportButton.IsEnabled)
            {
                ExportButton.ToolTip = "Travel time files can be exported only when the three measurement datasets are available and no evaluation errors were reported.";
            }
        }

        /// <summary>
        /// Kept private so outside code can only attach or detach handlers through the two methods
        /// below and can never raise the event.
        /// </summary>
        private event EventHandler<StatusEventArgs> ItemSelected;

        public void AddItemSelectedHandler(EventHandler<StatusEventArgs> handler)
        {
            ItemSelected += handler;
        }

        public void RemoveItemSelectedHandler(EventHandler<StatusEventArgs> handler)
        {
            ItemSelected -= handler;
        }

        /// <summary>
        /// Returns the same RouteSet that was passed to the constructor, so callers see its current
        /// state.
        /// </summary>
        internal RouteSet GetResults() { return m_ViewModel; }

        private void GridBoardPoints_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The cast filters out empty selections and rows of other types, so the event fires
            // only for a real LinkEndpoint.
            LinkEndpoint boardPoint = ResultsGrid.SelectedItem as LinkEndpoint;
            if (boardPoint == null)
            {
                return;
            }

            // Copying to a local means a handler removed between the null test and the call cannot
            // cause a null invocation.
            EventHandler<StatusEventArgs> itemSelected = ItemSelected;
            if (itemSelected != null)
            {
                itemSelected(this, new StatusEventArgs(boardPoint));
            }
        }

        private void ButtonReportDetails_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder reportText = new StringBuilder();
            reportText.AppendLine(m_ViewModel.Summary);
            // The five counts come from RouteSet methods in the order the labels list them; the
            // board point count is the size of Turns.
            reportText.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Overlap pairs: {0} | Candidate links: {1} | Matched links: {2} | Unmatched links: {3} | Board points: {4}", m_ViewModel.CountSignalsOfKind(), m_ViewModel.CountActiveSignals(), m_ViewModel.CountSelectedSignals(), m_ViewModel.CountSignalsWithStatus(), m_ViewModel.Turns.Count));
            reportText.AppendLine();
            reportText.AppendLine("Board point sample:");
            // Every link is listed, sorted by LinkID and then by DirectionText, so the text comes
            // out in the same order each time.
            foreach (LinkEndpoint boardPoint in m_ViewModel.Links.OrderBy(point => point.LinkID).ThenBy(point => point.DirectionText))
            {
                reportText.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Link {0} | Relative {1:F3} | Absolute {2:F1} | {3}", new object[] { boardPoint.LinkID, boardPoint.Position / boardPoint.Link.Length, boardPoint.Position, boardPoint.LocationText }));
            }

            // The message and warning sections are added only when they have entries, so an empty
            // list adds no heading.
            if (m_ViewModel.Messages.Count > 0)
            {
                reportText.AppendLine();
                reportText.AppendLine("Messages:");
                foreach (string message in m_ViewModel.Messages)
                {
                    reportText.AppendLine("- " + message);
                }
            }

            if (m_ViewModel.Warnings.Count > 0)
            {
                reportText.AppendLine();
                reportText.AppendLine("Warnings:");
                foreach (string warning in m_ViewModel.Warnings)
                {
                    reportText.AppendLine("- " + warning);
                }
            }

            // TrimEnd removes the line break left by the last AppendLine. A failed copy only shows
            // an information box.
            if (!ClipboardHelper.TrySetClipboardText(reportText.ToString().TrimEnd()))
            {
                MessageBox.Show(this, "Unable to copy the report to the clipboard.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            // Checked on each click rather than in the constructor, so the state at the moment of
            // export decides.
            if (m_IsMatchingLinksValidCallback != null && !m_IsMatchingLinksValidCallback())
            {
                MessageBox.Show(this, "Matching links are currently invalid. Please validate the matching result before exporting.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string initialDirectory = Path.GetDirectoryName(m_TravelTimePath);
            // Example of the default name: source run.bmc and zone ID 7 give run_VHelper_7.bmc in
            // the source folder.
            string fileName = Path.GetFileNameWithoutExtension(m_TravelTimePath) + "_VHelper_" + m_ViewModel.GetZone().ID.ToString() + ".bmc";
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Export travel time measurements",
                Filter = "Travel time files (*.bmc)|*.bmc",
                DefaultExt = ".bmc",
                AddExtension = true,
                OverwritePrompt = true,
                FileName = fileName,
                InitialDirectory = initialDirectory,
                RestoreDirectory = true
            };

            if (saveFileDialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // The button stays disabled and a wait cursor shows while ConvertFile runs on the
                // UI thread.
                ExportButton.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                XmlDescendantWalker exporter = new XmlDescendantWalker();
                ParseReport result = exporter.ConvertFile(m_TravelTimePath, saveFileDialog.FileName, m_ViewModel);
                MessageBox.Show(result.Summary + Environment.NewLine + Environment.NewLine + "Travel time files exported successfully.", "Travel Time Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any exception is shown with its message only, and the window stays open.
                MessageBox.Show("Unable to export travel time files." + Environment.NewLine + Environment.NewLine + ex.Message, "Travel Time Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after both success and failure. The button is re-enabled from HasMessages
                // alone, without repeating the path checks from the constructor.
                System.Windows.Input.Mouse.OverrideCursor = null;
                ExportButton.IsEnabled = !m_ViewModel.HasMessages();
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
