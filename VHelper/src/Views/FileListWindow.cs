/*
 * Edits the shared run list from AppState.GetDefaults(), which is bound straight to the grid, so
 * adding and removing entries changes that collection directly. Unsaved changes are found by
 * writing the list as CSV text and comparing it with the text taken at open, at save, or after a
 * load into an empty list. Saving, loading and closing first commit any pending grid edit and give
 * up if that fails. Adding and validating both treat paths as equal after trimming and ignoring
 * case. The CSV format written by WriteFiles is the same one ReadFiles accepts.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    public sealed partial class FileListWindow : Window
    {
        /// <summary>
        /// CSV text of the list at the last clean point; every property of every entry counts, not
        /// only how many entries there are.
        /// </summary>
        private string savedSnapshot;

        public FileListWindow()
        {
            InitializeComponent();
            KeyboardShortcutBinder.BindKeyDown(this);
            rootGrid.DataContext = AppState.GetDefaults();
            // Taken after binding, so the list as it stands when the window opens counts as saved.
            savedSnapshot = CreateSnapshot();
            // Unsubscribed in Window_Closed; until then the shared collection's handler keeps a
            // reference to this window.
            AppState.GetDefaults().CollectionChanged += new NotifyCollectionChangedEventHandler(Files_CollectionChanged);
            Closed += new EventHandler(Window_Closed);
            SetStatus(null, false);
        }

        internal bool HasUnsavedChanges()
        {
            // The text is rebuilt on each call, so toggling a Remove results box and then toggling
            // it back counts as no change.
            return !string.Equals(savedSnapshot, CreateSnapshot(), StringComparison.Ordinal);
        }

        private string CreateSnapshot()
        {
            // Uses the same writer as saving with invariant culture, so the snapshot matches the
            // saved file's format.
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            try
            {
                WriteFiles(writer, AppState.GetDefaults());
                return writer.ToString();
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }
        }

        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetStatus(null, false);
        }

        private void SetStatus(string message, bool isError)
        {
            statusText.Foreground = isError ? Brushes.Firebrick : Brushes.DimGray;
            // The status line is always the current entry count, followed by the message only when
            // one is given.
            statusText.Text = AppState.GetDefaults().Count.ToString() + LocalizedStrings.GetString(1924410683) + (string.IsNullOrEmpty(message) ? string.Empty : LocalizedStrings.GetString(1924404773) + message);
        }

        private void FileGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            removeButton.IsEnabled = fileGrid.SelectedItems.Count > 0;
        }

        internal bool CommitPendingEdits()
        {
            return fileGrid.CommitEdit(DataGridEditingUnit.Cell, true) && fileGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// The TextBox in the editing templates updates its binding on lost focus by default.
        /// Pushing the value at commit means the entry already holds the typed path when CommitEdit
        /// returns.
        /// </summary>
        private void FileGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                FindTextBox(e.EditingElement)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        /// <summary>
        /// Depth-first search that checks the element itself first and returns the first TextBox
        /// found, or null.
        /// </summary>
        private static TextBox FindTextBox(DependencyObject element)
        {
            TextBox textBox = element as TextBox;
            if (textBox != null)
            {
                return textBox;
            }
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(element); index++)
            {
                TextBox found = FindTextBox(VisualTreeHelper.GetChild(element, index));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // Commits first so the duplicate check in AddFiles sees the edited paths.
            if (!CommitPendingEdits())
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = LocalizedStrings.GetString(1924427265),
                Filter = LocalizedStrings.GetString(1924427373),
                Multiselect = true,
                RestoreDirectory = true
            };
            if (!dialog.ShowDialog(this).GetValueOrDefault())
            {
                return;
            }
            // New entries get an empty layout file and RemoveRunResults set to true.
            AddFiles(dialog.FileNames.Select(fileName => new RunSettings(fileName, string.Empty, true)));
        }

        internal void AddFiles(IEnumerable<RunSettings> files)
        {
            RunSettings lastAdded;
            int skipped, added;
            // Both the existing paths and the paths in this batch are matched ignoring case.
            // Example: with "C:\a.inpx" listed, adding "c:\A.INPX", "b" and "b" adds one entry and
            // skips two.
            HashSet<string> knownFiles = new HashSet<string>(AppState.GetDefaults().Select(entry => NormalizePath(entry.VISSIMFile)), StringComparer.OrdinalIgnoreCase);

            skipped = 0;
            added = 0;
            lastAdded = null;
            foreach (RunSettings file in files)
            {
                if (!knownFiles.Add(NormalizePath(file.VISSIMFile)))
                {
                    skipped++;
                }
                else
                {
                    // The entry is stored as given; only the key used for the duplicate check is
                    // trimmed.
                    AppState.GetDefaults().Add(file);
                    lastAdded = file;
                    added++;
                }
            }
            if (lastAdded != null)
            {
                fileGrid.SelectedItem = lastAdded;
                fileGrid.ScrollIntoView(lastAdded);
            }
            string message = added.ToString() + LocalizedStrings.GetString(1924427342) + (skipped > 0 ? LocalizedStrings.GetString(1924560001) + skipped.ToString() + LocalizedStrings.GetString(1924427709) : string.Empty);
            SetStatus(message, false);
        }

        private static string NormalizePath(string path)
        {
            // Maps null to empty and trims whitespace; the sets' comparers handle case.
            return (path ?? string.Empty).Trim();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selection before removing, because removing items changes SelectedItems.
            List<RunSettings> selected = fileGrid.SelectedItems.Cast<RunSettings>().ToList();
            // Cancels any open edit before its row can be removed.
            fileGrid.CancelEdit(DataGridEditingUnit.Cell);
            fileGrid.CancelEdit(DataGridEditingUnit.Row);
            foreach (RunSettings file in selected)
            {
                AppState.GetDefaults().Remove(file);
            }
            SetStatus(null, false);
        }

        /// <summary>
        /// Stops at the first bad entry and gives a 1-based row number. Example: entries "a" and "
        /// A " fail at row 2 as duplicates. invalidFile is null only when that entry itself is
        /// null.
        /// </summary>
        internal static bool ValidateFiles(IEnumerable<RunSettings> files, out RunSettings invalidFile, out string message)
        {
            int rowNumber;
            HashSet<string> seenFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            rowNumber = 0;
            foreach (RunSettings file in files)
            {
                rowNumber++;
                invalidFile = file;
                if (file == null || string.IsNullOrWhiteSpace(file.VISSIMFile))
                {
                    message = LocalizedStrings.GetString(1924427691) + rowNumber.ToString() + LocalizedStrings.GetString(1924427676);
                    return false;
                }
                if (!seenFiles.Add(NormalizePath(file.VISSIMFile)))
                {
                    message = LocalizedStrings.GetString(1924427691) + rowNumber.ToString() + LocalizedStrings.GetString(1924427775);
                    return false;
                }
            }
            invalidFile = null;
            message = null;
            return true;
        }

        /// <summary>
        /// Returns true only after the file was written; Window_Closing relies on this to decide
        /// whether to stay open.
        /// </summary>
        private bool SaveFiles()
        {
            RunSettings invalidFile;
            string message;
            if (!CommitPendingEdits())
            {
                return false;
            }
            if (!ValidateFiles(AppState.GetDefaults(), out invalidFile, out message))
            {
                fileGrid.SelectedItem = invalidFile;
                if (invalidFile != null)
                {
                    fileGrid.ScrollIntoView(invalidFile);
                }
                SetStatus(message, true);
                return false;
            }
            SaveFileDialog dialog = new SaveFileDialog
            {
                RestoreDirectory = true,
                Filter = LocalizedStrings.GetString(1924427575),
                DefaultExt = LocalizedStrings.GetString(1924542074)
            };
            // Canceling the save dialog counts as a failure, so a close waiting on it is also
            // canceled.
            if (!dialog.ShowDialog(this).GetValueOrDefault())
            {
                return false;
            }
            try
            {
                // Encoding.UTF8 writes a byte order mark, which the load reader detects.
                StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
                try
                {
                    WriteFiles(writer, AppState.GetDefaults());
                }
                finally
                {
                    ((IDisposable)writer).Dispose();
                }
                // Rebuilt from the list rather than read from the file, so it matches later
                // CreateSnapshot output exactly.
                savedSnapshot = CreateSnapshot();
                SetStatus(LocalizedStrings.GetString(1924427543), false);
                return true;
            }
            catch (Exception ex)
            {
                // Any write error becomes a red status message, and the old snapshot stays in
                // place.
                SetStatus(LocalizedStrings.GetString(1924427521) + ex.Message, true);
                return false;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFiles();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CommitPendingEdits())
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = LocalizedStrings.GetString(1924427621),
                RestoreDirectory = true,
                Filter = LocalizedStrings.GetString(1924427575),
                DefaultExt = LocalizedStrings.GetString(1924542074)
            };
            if (!dialog.ShowDialog(this).GetValueOrDefault())
            {
                return;
            }
            try
            {
                List<RunSettings> loadedFiles;
                // Worked out before reading. If the list was empty and clean, the loaded list
                // becomes the new saved state; otherwise the loaded rows count as unsaved
                // additions.
                bool wasEmptyAndSaved = AppState.GetDefaults().Count == 0 && !HasUnsavedChanges();
                // Detects a byte order mark and otherwise falls back to Encoding.Default.
                StreamReader reader = new StreamReader(dialog.FileName, Encoding.Default, true);
                try
                {
                    loadedFiles = ReadFiles(reader);
                }
                finally
                {
                    ((IDisposable)reader).Dispose();
                }
                // Runs only after the whole file parsed, so a bad row adds nothing at all.
                AddFiles(loadedFiles);
                if (wasEmptyAndSaved)
                {
                    savedSnapshot = CreateSnapshot();
                }
            }
            catch (Exception ex)
            {
                SetStatus(LocalizedStrings.GetString(1924427593) + ex.Message, true);
            }
        }

        /// <summary>
        /// Needs no header and exactly three trimmed fields per record: a non-empty path, a layout
        /// that may be empty, and a bool.TryParse value. Example: "net.inpx,,True" loads with an
        /// empty layout, while "net.inpx,layout" has two fields and throws.
        /// </summary>
        internal static List<RunSettings> ReadFiles(TextReader reader)
        {
            bool removeRunResults = default;
            List<RunSettings> files = new List<RunSettings>();
            CsvHelper.Configuration.CsvConfiguration configuration = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                IgnoreBlankLines = true,
                TrimOptions = CsvHelper.Configuration.TrimOptions.Trim
            };
            // leaveOpen means the caller still owns and disposes the reader.
            CsvHelper.CsvReader csv = new CsvHelper.CsvReader(reader, configuration, leaveOpen: true);
            try
            {
                while (csv.Read())
                {
                    // A record whose only field is blank is skipped instead of rejected.
                    if (csv.Parser.Count == 1 && string.IsNullOrWhiteSpace(csv.GetField(0)))
                    {
                        continue;
                    }
                    if (csv.Parser.Count != 3 || string.IsNullOrWhiteSpace(csv.GetField(0)) || !bool.TryParse(csv.GetField(2), out removeRunResults))
                    {
                        // The message includes the raw row number so the bad line can be found.
                        throw new FormatException(LocalizedStrings.GetString(1924427951) + csv.Parser.RawRow.ToString() + LocalizedStrings.GetString(1924427923));
                    }
                    files.Add(new RunSettings(csv.GetField(0), csv.GetField(1), removeRunResults));
                }
            }
            finally
            {
                ((IDisposable)csv).Dispose();
            }
            return files;
        }

        internal static void WriteFiles(TextWriter writer, IEnumerable<RunSettings> files)
        {
            // leaveOpen keeps the caller's writer usable, which CreateSnapshot needs for
            // StringWriter.ToString.
            CsvHelper.CsvWriter csv = new CsvHelper.CsvWriter(writer, CultureInfo.InvariantCulture, leaveOpen: true);
            try
            {
                foreach (RunSettings file in files)
                {
                    csv.WriteField(file.VISSIMFile ?? string.Empty);
                    csv.WriteField(file.LayoutFile ?? string.Empty);
                    // Written as "True" or "False", which bool.TryParse reads back, so saved lists
                    // load again.
                    csv.WriteField(file.RemoveRunResults.ToString());
                    csv.NextRecord();
                }
            }
            finally
            {
                ((IDisposable)csv).Dispose();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CommitPendingEdits())
            {
                // Stays open while a grid edit can't be committed, so the invalid value is not
                // lost silently.
                e.Cancel = true;
                return;
            }
            if (!HasUnsavedChanges())
            {
                return;
            }
            MessageBoxResult result = MessageBox.Show(this, LocalizedStrings.GetString(1924427819), Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel keeps the window open, and so does Yes when the save fails or is aborted; No
            // closes without saving.
            e.Cancel = result == MessageBoxResult.Cancel || (result == MessageBoxResult.Yes && !SaveFiles());
        }

        private RunSettings GetEditableEntry(object sender)
        {
            // Gets the row's entry from the clicked button's DataContext, then commits pending
            // edits; returns null if there is no entry or the commit fails.
            RunSettings entry = (sender as FrameworkElement)?.DataContext as RunSettings;
            return entry != null && CommitPendingEdits() ? entry : null;
        }

        private void BrowseVissimFile_Click(object sender, RoutedEventArgs e)
        {
            RunSettings entry = GetEditableEntry(sender);
            if (entry == null)
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = LocalizedStrings.GetString(1924428222),
                Filter = LocalizedStrings.GetString(1924427373),
                RestoreDirectory = true,
                InitialDirectory = FileOperations.GetExistingDirectory(entry.VISSIMFile)
            };
            // Writes the chosen path straight onto the entry; canceling leaves it unchanged.
            if (dialog.ShowDialog(this).GetValueOrDefault())
            {
                entry.VISSIMFile = dialog.FileName;
            }
        }

        private void BrowseLayoutFile_Click(object sender, RoutedEventArgs e)
        {
            RunSettings entry = GetEditableEntry(sender);
            if (entry == null)
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = LocalizedStrings.GetString(1924428178),
                Filter = LocalizedStrings.GetString(1924428279),
                RestoreDirectory = true,
                InitialDirectory = FileOperations.GetExistingDirectory(entry.LayoutFile)
            };
            if (dialog.ShowDialog(this).GetValueOrDefault())
            {
                entry.LayoutFile = dialog.FileName;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Removes the handler added in the constructor, so the shared collection no longer
            // refers to this window.
            AppState.GetDefaults().CollectionChanged -= new NotifyCollectionChangedEventHandler(Files_CollectionChanged);
        }
    }
}
