/*
 * Keeps an editable grid of run settings in sync with a shared observable collection and reads and
 * writes that collection as a three-column CSV file (VISSIM path, layout path, remove flag) with
 * no header. Rows arrive from file pickers or a loaded CSV through AddEntries, which drops
 * duplicate paths. They leave through TrySaveConfig, which commits pending grid edits and
 * validates before writing. Unsaved changes are found by comparing a fresh serialization of the
 * collection with the text captured at the last save, load or window open. Handlers that depend on
 * grid contents call CommitPendingEdits first and stop if it fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using CsvHelper;
using CsvHelper.Configuration;

namespace CorridorEditor
{
    /// <summary>
    /// Helps manage the Run Results Remover configuration file
    /// </summary>
    public sealed partial class MainWindow3 : Window
    {
        /// <summary>
        /// CSV text of the collection at the last point treated as saved; it is compared with
        /// Serialize(), never with the file on disk.
        /// </summary>
        private string lastSavedContent;

        public MainWindow3()
        {
            this.InitializeComponent();
            this.rootGrid.DataContext = RuntimeState.GetSharedInstance();

            // The baseline is captured after the grid is bound, so any rows already in the shared
            // collection when the window opens count as saved.
            this.lastSavedContent = this.Serialize();
            RuntimeState.GetSharedInstance().CollectionChanged += this.OnEntriesCollectionChanged;
            // Unsubscribing on close stops the shared collection from calling into a window that
            // has been closed.
            this.Closed += (s, e) => RuntimeState.GetSharedInstance().CollectionChanged -= this.OnEntriesCollectionChanged;
            this.UpdateStatus(null, false);
        }

        internal bool HasUnsavedChanges()
        {
            // Any change in the CSV text counts, including reordering; an edit that is later
            // reverted to the same text does not.
            return !string.Equals(this.lastSavedContent, this.Serialize(), StringComparison.Ordinal);
        }

        private string Serialize()
        {
            // Disposed in the finally block because WriteEntries leaves the writer open; ToString
            // reads the text after the CsvWriter inside WriteEntries has been disposed.
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            try
            {
                WriteEntries(sw, RuntimeState.GetSharedInstance());
                return sw.ToString();
            }
            finally
            {
                sw.Dispose();
            }
        }

        private void OnEntriesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateStatus(null, false);
        }

        private void UpdateStatus(string message, bool isWarning)
        {
            // Example: 4 rows and the message "Configuration saved" give "4 Item(s) -
            // Configuration saved"; a null or empty message shows only the count.
            this.statusText.Foreground = isWarning ? System.Windows.Media.Brushes.Firebrick : System.Windows.Media.Brushes.DimGray;
            this.statusText.Text = $"{RuntimeState.GetSharedInstance().Count} Item(s)" + (string.IsNullOrEmpty(message) ? string.Empty : $" - {message}");
        }

        private void DataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.removeButton.IsEnabled = this.fileGrid.SelectedItems.Count > 0;
        }

        internal bool CommitPendingEdits()
        {
            // The row commit is tried only when the cell commit succeeds; callers abort their
            // action when this returns false.
            return this.fileGrid.CommitEdit(DataGridEditingUnit.Cell, true) && this.fileGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        private void DataGrid1_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            bool isCommitted = e.EditAction == DataGridEditAction.Commit;
            if (isCommitted)
            {
                // Searches the editing element for its TextBox and pushes the edited text into the
                // bound row when the edit is committed, whatever trigger the binding uses.
                TextBox textBox = FindTextBox(e.EditingElement);
                textBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        private static TextBox FindTextBox(DependencyObject parent)
        {
            if (parent is TextBox parentTextBox)
            {
                return parentTextBox;
            }

            // Depth-first search through the visual tree, returning the first TextBox found or
            // null if there is none.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                TextBox result = FindTextBox(System.Windows.Media.VisualTreeHelper.GetChild(parent, i));
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private void MyButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CommitPendingEdits())
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select VISSIM file(s)",
                Filter = "VISSIM version file(*.inpx)|*.inpx",
                Multiselect = true,
                RestoreDirectory = true,
            };
            if (ofd.ShowDialog(this) != true)
            {
                return;
            }

            this.AddEntries(ofd.FileNames.Select(file => new RunSettings
            {
                VISSIMFile = file,
            }));
        }

        internal void AddEntries(IEnumerable<RunSettings> rows)
        {
            // Duplicates are checked against existing rows and also within the incoming batch,
            // using trimmed paths compared case-insensitively. Example: with "C:\a.inpx" present,
            // " c:\A.inpx " is skipped. Null paths become empty strings, so a second row with a
            // null path counts as a duplicate.
            HashSet<string> existingFiles = new HashSet<string>(RuntimeState.GetSharedInstance().Select(existingRow => NormalizePath(existingRow.VISSIMFile)), StringComparer.OrdinalIgnoreCase);
            int added = 0;
            int duplicated = 0;
            RunSettings lastAdded = null;
            foreach (RunSettings row in rows)
            {
                bool isDuplicate = !existingFiles.Add(NormalizePath(row.VISSIMFile));
                if (isDuplicate)
                {
                    duplicated++;
                    continue;
                }

                // Each Add raises CollectionChanged, which resets the status text; the summary
                // written after the loop replaces it.
                RuntimeState.GetSharedInstance().Add(row);
                lastAdded = row;
                added++;
            }

            {
                // Only the last row added is selected and scrolled to; if nothing was added, the
                // selection stays as it was.
                if (lastAdded != null)
                {
                    this.fileGrid.SelectedItem = lastAdded;
                    this.fileGrid.ScrollIntoView(lastAdded);
                }

                // Example: three new files and one repeat give "3 scenario(s) added, 1 file(s)
                // already in the config skipped".
                this.UpdateStatus(added + " scenario(s) added" + (duplicated > 0 ? ", " + duplicated + " file(s) already in the config skipped" : string.Empty), false);
            }
        }

        private static string NormalizePath(string path) => (path ?? string.Empty).Trim();

        private void MyButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing rows changes SelectedItems while it
            // is being enumerated.
            List<RunSettings> selectedItems = this.fileGrid.SelectedItems.Cast<RunSettings>().ToList();
            // Pending edits are cancelled rather than committed, so an in-progress edit on a row
            // about to be removed is discarded.
            this.fileGrid.CancelEdit(DataGridEditingUnit.Cell);
            this.fileGrid.CancelEdit(DataGridEditingUnit.Row);
            foreach (RunSettings currentItem in selectedItems)
            {
                _ = RuntimeState.GetSharedInstance().Remove(currentItem);
            }

            this.UpdateStatus(null, false);
        }

        internal static bool ValidateEntries(IEnumerable<RunSettings> rows, out RunSettings firstOffender, out string failureMessage)
        {
            // Uses the same trimmed, case-insensitive comparison as AddEntries. Row numbers in
            // messages are 1-based.
            HashSet<string> seenFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            foreach (RunSettings currentRow in rows)
            {
                index++;
                // Set before the checks so that on failure it holds the failing row, which may be
                // null.
                firstOffender = currentRow;
                // Unlike AddEntries, a path made only of whitespace is rejected here.
                bool hasMissingFile = currentRow == null || string.IsNullOrWhiteSpace(currentRow.VISSIMFile);
                if (hasMissingFile)
                {
                    failureMessage = "Row " + index + " has an empty filename! Please resolve the issue before trying to save.";
                    return false;
                }

                bool isDuplicate = !seenFiles.Add(NormalizePath(currentRow.VISSIMFile));
                if (isDuplicate)
                {
                    failureMessage = "Row " + index + " duplicates a VISSIM file listed earlier. Please resolve the issue before trying to save.";
                    return false;
                }
            }

            firstOffender = null;
            failureMessage = null;
            return true;
        }

        private bool TrySaveConfig()
        {
            // Order matters: edits are committed before validation and writing, and the baseline
            // is updated only after the file has been written.
            if (!this.CommitPendingEdits())
            {
                return false;
            }

            if (!ValidateEntries(RuntimeState.GetSharedInstance(), out RunSettings badRow, out string message))
            {
                // badRow can be null when the collection holds a null entry; the selection is then
                // cleared and no scrolling is done.
                this.fileGrid.SelectedItem = badRow;
                if (badRow != null)
                {
                    this.fileGrid.ScrollIntoView(badRow);
                }

                this.UpdateStatus(message, true);
                return false;
            }

            SaveFileDialog sfd = new SaveFileDialog
            {
                RestoreDirectory = true,
                Filter = "Run Results Remover configuration (*.csv)|*.csv",
                DefaultExt = ".csv",
            };
            if (sfd.ShowDialog(this) != true)
            {
                return false;
            }

            try
            {
                // Encoding.UTF8 writes a byte order mark, which the reader in MyButtonLoad_Click
                // detects.
                using (StreamWriter writer = new StreamWriter(sfd.FileName, append: false, Encoding.UTF8))
                {
                    WriteEntries(writer, RuntimeState.GetSharedInstance());
                }

                // The baseline is updated only after a successful write. A failed write leaves the
                // changes counted as unsaved.
                this.lastSavedContent = this.Serialize();
                this.UpdateStatus("Configuration saved", false);
                return true;
            }
            catch (Exception ex)
            {
                this.UpdateStatus("Failed to save the configuration - " + ex.Message, true);
                return false;
            }
        }

        private void MyButtonSave_Click(object sender, RoutedEventArgs e)
        {
            _ = this.TrySaveConfig();
        }

        private void MyButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CommitPendingEdits())
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select a Run Results Remover configuration file (*.csv)",
                RestoreDirectory = true,
                Filter = "Run Results Remover configuration (*.csv)|*.csv",
                DefaultExt = ".csv",
            };
            if (ofd.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Loaded rows are merged into the existing ones rather than replacing them. The
                // baseline is reset afterwards only when the grid was empty and unchanged before
                // the load, so a load into a fresh window counts as clean, while a merge into
                // existing rows stays unsaved.
                bool awayplyBaselineOnLoad = RuntimeState.GetSharedInstance().Count == 0 && !this.HasUnsavedChanges();
                List<RunSettings> loadedRows;
                using (StreamReader reader = new StreamReader(ofd.FileName, Encoding.Default, true))
                {
                    // ReadEntries parses the whole file before anything is added, so a
                    // FormatException leaves the collection unchanged.
                    loadedRows = ReadEntries(reader);
                }

                this.AddEntries(loadedRows);
                if (awayplyBaselineOnLoad)
                {
                    this.lastSavedContent = this.Serialize();
                }
            }
            catch (Exception ex)
            {
                this.UpdateStatus("Failed to load the configuration - " + ex.Message, true);
            }
        }

        /// <summary>
        /// Parses a Run Results Remover CSV config file. The file has no column headers. Every data row must have exactly three fields: the VISSIM file path, the LayoutFile path, and the RemoveRunResults boolean.
        /// </summary>
        internal static List<RunSettings> ReadEntries(TextReader reader)
        {
            bool removeRunResults = false;
            List<RunSettings> rows = new List<RunSettings>();

            CsvConfiguration configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                IgnoreBlankLines = true,
                TrimOptions = TrimOptions.Trim,
            };

            using (CsvReader reader2 = new CsvReader(reader, configuration, true))
            {
                while (reader2.Read())
                {
                    // A line holding only whitespace becomes one empty field after trimming; it is
                    // skipped like a blank line.
                    bool isPureBlankLine = reader2.Parser.Count == 1 && string.IsNullOrWhiteSpace(reader2.GetField(0));
                    if (isPureBlankLine)
                    {
                        continue;
                    }

                    // Needs exactly three fields, a non-blank VISSIM path, and a third field that
                    // bool.TryParse accepts, such as "True" or "false". The layout field may be
                    // empty. Example: "a.inpx,,true" gives a row with an empty layout path, while
                    // "a.inpx,b.layx" has two fields and throws.
                    bool isMalformed = reader2.Parser.Count != 3 || string.IsNullOrWhiteSpace(reader2.GetField(0)) || !bool.TryParse(reader2.GetField(2), out removeRunResults);
                    if (isMalformed)
                    {
                        throw new FormatException("Row " + reader2.Parser.RawRow + " is not in the form of '<path to VISSIM file>,<path to LayoutFile>,<True|False>'");
                    }

                    rows.Add(new RunSettings(reader2.GetField(0), reader2.GetField(1), removeRunResults));
                }
            }

            return rows;
        }

        /// <summary>
        /// Emits the minimal RFC-4180-compliant CSV - no header row.
        /// </summary>
        internal static void WriteEntries(TextWriter writer, IEnumerable<RunSettings> rows)
        {
            // leaveOpen is true, so the caller keeps ownership of writer; disposing the CsvWriter
            // flushes the buffered fields into it.
            using (CsvWriter csv = new CsvWriter(writer, CultureInfo.InvariantCulture, true))
            {
                foreach (RunSettings row in rows)
                {
                    // Null paths are written as empty fields. CsvHelper quotes fields that contain
                    // commas or quotes.
                    csv.WriteField(row.VISSIMFile ?? string.Empty);
                    csv.WriteField(row.LayoutFile ?? string.Empty);
                    // bool.ToString gives "True" or "False", which ReadEntries accepts when
                    // reading the file back.
                    csv.WriteField(row.RemoveRunResults.ToString());
                    csv.NextRecord();
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If a pending edit cannot be committed, the close is cancelled so the edit is not
            // lost.
            if (!this.CommitPendingEdits())
            {
                e.Cancel = true;
                return;
            }

            if (!this.HasUnsavedChanges())
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show(this, "You have unsaved configuration changes. Do you want to save before closing?", this.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel keeps the window open. Yes saves first, and the window also stays open if the
            // save dialog is dismissed or the save fails. No closes without saving.
            e.Cancel = (result == MessageBoxResult.Cancel) || ((result == MessageBoxResult.Yes) && !this.TrySaveConfig());
        }

        private RunSettings GetOwningRow(object sender)
        {
            RunSettings row = (sender as FrameworkElement)?.DataContext as RunSettings;
            // Pending edits are committed before a row is returned, so an in-progress edit is
            // settled before a file dialog replaces the path. Returns null if the sender has no
            // RunSettings row or the commit fails.
            return (row != null) && this.CommitPendingEdits() ? row : null;
        }

        /// <summary>
        /// Gets a directory that exists on disk from the given path - falls back to the file's parent directory if the given path doesn't exist
        /// </summary>
        internal static string FindResolvableDirectory(string path)
        {
            try
            {
                // Example: for "C:\proj\net.inpx", where "C:\proj" exists, the result is
                // "C:\proj". A null path or a missing parent gives an empty string, and the dialog
                // then opens at its default location.
                string candidate = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
                return Directory.Exists(candidate) ? candidate : string.Empty;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
            catch (NotSupportedException)
            {
                return string.Empty;
            }
            catch (PathTooLongException)
            {
                return string.Empty;
            }
        }

        private void RowButtonVissim_Click(object sender, RoutedEventArgs e)
        {
            RunSettings owningRow = this.GetOwningRow(sender);
            if (owningRow is null)
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select VISSIM file",
                Filter = "VISSIM version file(*.inpx)|*.inpx",
                RestoreDirectory = true,
                InitialDirectory = FindResolvableDirectory(owningRow.VISSIMFile),
            };
            if (ofd.ShowDialog(this) == true)
            {
                owningRow.VISSIMFile = ofd.FileName;
            }
        }

        private void RowButtonLayout_Click(object sender, RoutedEventArgs e)
        {
            RunSettings owningRow = this.GetOwningRow(sender);
            if (owningRow is null)
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select Layout file",
                Filter = "Layout file(*.layx)|*.layx",
                RestoreDirectory = true,
                InitialDirectory = FindResolvableDirectory(owningRow.LayoutFile),
            };
            if (ofd.ShowDialog(this) == true)
            {
                owningRow.LayoutFile = ofd.FileName;
            }
        }
    }
}
