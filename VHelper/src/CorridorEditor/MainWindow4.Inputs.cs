/*
 * Handles the window's commands that delete or import vehicle inputs and static routings in the
 * loaded network, and provides helpers for importing routing files, with or without progress
 * reporting. Vehicle-input imports read tab-separated rows from text files or from worksheet
 * ranges of a workbook. Both sources go through ParseInputsFromReader, which takes a reader
 * factory from one of the small closure classes at the bottom, so one parser serves both. Routing
 * imports parse each source, tally the outcome into an ImportResult through AccumulateResult, then
 * pass the successfully parsed data to EnsureRouteFractions. When an import or delete succeeds,
 * the handler sets HasUnsavedVISSIMChanges and records the changed feature in the network's edit
 * tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class MainWindow4 : Window
    {
        /// <summary>
        /// Asks for a Yes/No confirmation, then removes every vehicle input from the loaded
        /// network. When no network is loaded, it shows an error box and changes nothing. The
        /// closing message picks one of two wordings, depending on whether exactly one input was
        /// removed.
        /// </summary>
        private void OnDeleteVehicleInputsClick(object sender, RoutedEventArgs e)
        {
            if (document.NetworkHost.GetNetwork2() != null)
            {
                MessageBoxResult answer = MessageBox.Show(StringTable.Lookup(114322245), VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Yes)
                {
                    // The count must be read before DeleteAllVehicleInputs, because afterwards it
                    // could no longer report how many were removed.
                    int count = document.NetworkHost.GetNetwork2().GetVehicleInputCount();
                    document.NetworkHost.GetNetwork2().DeleteAllVehicleInputs();
                    MessageBox.Show(count.ToString() + StringTable.Lookup(114322612) + (count == 1 ? StringTable.Lookup(114322583) : StringTable.Lookup(114322564)) + StringTable.Lookup(114322587), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Marks the project as changed and tells the edit tracker that the vehicle
                    // inputs were modified, only after the user confirmed and the delete ran.
                    document.VHelperFile.HasUnsavedVISSIMChanges = true;
                    document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322012), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnImportVehicleInputFilesClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.Check(0.1))
            {
                return;
            }

            if (document.NetworkHost.GetNetwork2() != null)
            {
                // Multiselect lets one dialog import several text files; each file is parsed
                // independently by ReadInputFileCounts.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = StringTable.Lookup(114322668);
                dialog.RestoreDirectory = true;
                dialog.Filter = StringTable.Lookup(114322648);
                dialog.FilterIndex = 0;
                dialog.DefaultExt = StringTable.Lookup(114321821);
                dialog.Multiselect = true;
                int imported = 0;
                int failed = 0;
                int total = 0;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // The issue panel is cleared before parsing and refreshed after it, so the
                    // panel reflects the diagnostics raised during this run.
                    document.ClearIssuePanel();
                    foreach (string fileName in dialog.FileNames)
                    {
                        // Item1 says whether the file parsed to its end, and Item2 is how many
                        // inputs it added. A file that stops at a bad row still returns the inputs
                        // it already added, so total also counts those.
                        Tuple<bool, int> result = ReadInputFileCounts(fileName);
                        if (result.Item1)
                        {
                            imported++;
                        }
                        else
                        {
                            failed++;
                        }
                        total += result.Item2;
                    }
                    MessageBox.Show(imported.ToString() + StringTable.Lookup(114322217) + failed.ToString() + StringTable.Lookup(114322176) + Environment.NewLine + string.Format(StringTable.Lookup(114322442), total) + (total == 1 ? StringTable.Lookup(114322583) : StringTable.Lookup(114322564)) + StringTable.Lookup(114322535), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The change flag and edit-tracker entry are set only when at least one file
                    // parsed to its end.
                    if (imported > 0)
                    {
                        document.VHelperFile.HasUnsavedVISSIMChanges = true;
                        document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
                    }
                    document.RefreshIssuePanel();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322012), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Brings this window back to the front after the dialogs and message boxes have
            // closed.
            Activate();
        }

        /// <summary>
        /// Imports vehicle inputs from worksheet ranges of one workbook instead of from text files.
        /// TryBuildImportSettings returns the workbook path and the list of ranges. Each range is
        /// wrapped in a FileImportItem, whose OpenReader is passed as a factory, so
        /// ParseInputsFromReader opens and disposes the reader itself. The descriptions of failed
        /// ranges are collected and shown in the summary built by BuildImportSummary.
        /// </summary>
        private void OnImportInputsClick(object sender, RoutedEventArgs e)
        {
            FileReadContext context = new FileReadContext();
            context.window = this;
            if (RandomGate.Check(0.1))
            {
                return;
            }

            if (document.NetworkHost.GetNetwork2() == null)
            {
                MessageBox.Show(StringTable.Lookup(114322012), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            List<InputFileSource> sources;
            // The workbook path is written straight into context.filePath, which every
            // FileImportItem reads later through its context field. A false return cancels the
            // import before anything is cleared or changed.
            if (!TryBuildImportSettings(StringTable.Lookup(114327156), out context.filePath, out sources))
            {
                return;
            }

            document.ClearIssuePanel();
            int imported = 0;
            int failed = 0;
            int total = 0;
            List<string> failedSources = new List<string>();
            foreach (InputFileSource source in sources)
            {
                FileImportItem item = new FileImportItem();
                item.context = context;
                item.range = source;
                // The reader is created only when the parser calls the delegate, so a range is not
                // opened until its turn in the loop.
                Tuple<bool, int> result = ParseInputsFromReader(new Func<TextReader>(item.OpenReader));
                if (result.Item1)
                {
                    imported++;
                }
                else
                {
                    failed++;
                    // Only failed ranges are named, using each range's Description, so the summary
                    // can list them.
                    failedSources.Add(item.range.Description);
                }
                total += result.Item2;
            }
            MessageBox.Show(BuildImportSummary(imported, failed, string.Format(StringTable.Lookup(114322442), total) + (total == 1 ? StringTable.Lookup(114322583) : StringTable.Lookup(114322564)) + StringTable.Lookup(114322535), failedSources), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (imported > 0)
            {
                document.VHelperFile.HasUnsavedVISSIMChanges = true;
                document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
            }
            document.RefreshIssuePanel();
            Activate();
        }

        /// <summary>
        /// Asks for confirmation, then removes every static routing decision. Afterwards it calls
        /// RefreshRouting through the AnalysisContext cast, so routing-dependent views are rebuilt.
        /// </summary>
        private void OnDeleteStaticRoutingsClick(object sender, RoutedEventArgs e)
        {
            if (document.NetworkHost.GetNetwork2() != null)
            {
                MessageBoxResult answer = MessageBox.Show(StringTable.Lookup(114322536), VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Yes)
                {
                    // The decision count is taken before the delete, for the message shown
                    // afterwards.
                    int count = document.NetworkHost.GetNetwork2().StaticRoutingDecisions.Count;
                    document.NetworkHost.GetNetwork2().DeleteAllStaticRoutings();
                    document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                    MessageBox.Show(count.ToString() + StringTable.Lookup(114322854), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    document.VHelperFile.HasUnsavedVISSIMChanges = true;
                    ((AnalysisContext)document).RefreshRouting();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322012), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Shows a multi-select open dialog whose title includes one of two labels. Mode 0 picks
        /// the first label, and any other value picks the second. This matches
        /// ImportFilesWithProgress, where mode 0 selects ImportStaticRoutingFile and any other
        /// value selects ImportPathRoutingFile.
        /// </summary>
        private string[] PickFilesForMode(int mode)
        {
            string kind = mode == 0 ? StringTable.Lookup(114322827) : StringTable.Lookup(114322823);
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = StringTable.Lookup(114322847) + kind + StringTable.Lookup(114322895),
                RestoreDirectory = true,
                Filter = StringTable.Lookup(114322910),
                FilterIndex = 0,
                DefaultExt = StringTable.Lookup(114322690),
                Multiselect = true
            };
            bool? result = dialog.ShowDialog(this);
            // Returns null when the dialog is cancelled or closed, so callers must check for null
            // rather than for an empty array.
            return result.GetValueOrDefault() ? dialog.FileNames.ToArray() : null;
        }

        /// <summary>
        /// Same dialog pattern as PickFilesForMode, with a fixed title and filter; it returns null
        /// on cancel.
        /// </summary>
        private string[] PickFileNames()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = StringTable.Lookup(114322711),
                RestoreDirectory = true,
                Filter = StringTable.Lookup(114322767),
                FilterIndex = 0,
                DefaultExt = StringTable.Lookup(114321821),
                Multiselect = true
            };
            bool? result = dialog.ShowDialog(this);
            return result.GetValueOrDefault() ? dialog.FileNames.ToArray() : null;
        }

        /// <summary>
        /// Imports static (mode 0) or path (other modes) routing files one after another, reporting
        /// progress through the IProgress passed in. Records after each file's marker line are
        /// counted up front, so batch.Total holds the size of the whole batch before parsing
        /// starts. Each file is parsed inside its own try block, so an exception fails only that
        /// file and the loop goes on. The data of files that succeeded is then padded by
        /// EnsureRouteFractions, and a final 100 percent report is sent when a reporter exists.
        /// </summary>
        private ImportResult ImportFilesWithProgress(IEnumerable<string> files, int mode, IProgress<ImportProgress> progress)
        {
            ImportBatchState batch = new ImportBatchState();
            batch.Progress = progress;
            ImportResult result = new ImportResult();
            List<ParsedFileData> parsed = new List<ParsedFileData>();
            batch.Files = files.ToList();
            // CountRecordsAfterMarker returns 0 for a file it cannot read, so an unreadable file
            // adds nothing to the total instead of stopping the count.
            List<int> recordCounts = batch.Files.Select(CountRecordsAfterMarker).ToList();
            batch.Total = recordCounts.Sum();
            batch.Processed = 0;
            // Both start at -1, below any real percent or file index.
            batch.LastPercent = -1;
            batch.LastIndex = -1;
            batch.PathType2 = mode == 0 ? StringTable.Lookup(114327098) : StringTable.Lookup(114327093);
            // The navigation graph is built once here, before any file of the batch is parsed.
            document.NetworkHost.GetNetwork2().EnsureNavigationGraphBuilt();

            FileProgressState fileProgress = new FileProgressState();
            fileProgress.Counters = batch;
            // The loop index lives on the shared FileProgressState, so every FileImportState
            // created in the loop can reach the current index and the batch counters through its
            // Parent field.
            for (fileProgress.Index = 0; fileProgress.Index < fileProgress.Counters.Files.Count; fileProgress.Index++)
            {
                FileImportState fileState = new FileImportState();
                fileState.Parent = fileProgress;
                fileState.FileName = fileState.Parent.Counters.Files[fileState.Parent.Index];
                // FileIndex receives this file's pre-counted record count from recordCounts, not
                // the file's position in the list.
                fileState.FileIndex = recordCounts[fileState.Parent.Index];
                // This delegate is bound to the current file's state and handed to the parser, so
                // reports raised while parsing belong to this file.
                Action<int> reportProgress = new Action<int>(fileState.ReportProgress);
                try
                {
                    ParsedFileData data = new ParsedFileData();
                    Tuple<bool, int, int> fileResult = mode == 0
                        ? ImportStaticRoutingFile(fileState.FileName, reportProgress, data)
                        : ImportPathRoutingFile(fileState.FileName, reportProgress, data);
                    // Messages name the file without its directory, as System.IO.Path.GetFileName
                    // returns it.
                    AccumulateResult(result, fileResult, System.IO.Path.GetFileName(fileState.FileName));
                    if (fileResult.Item1)
                    {
                        parsed.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    // An exception counts as one failure, and its message is the file name
                    // followed by the exception text. AccumulateResult is skipped in this case, so
                    // no decisions or routes are added.
                    result.FailedCount++;
                    result.GetMessages().Add(System.IO.Path.GetFileName(fileState.FileName) + StringTable.Lookup(114323134) + ex.Message);
                }
            }

            // Only the data of files that parsed successfully is padded.
            EnsureRouteFractions(parsed);

            IProgress<ImportProgress> reporter = batch.Progress;
            if (reporter != null)
            {
                ImportProgress report = new ImportProgress { PathType = batch.PathType2 };
                // The final report sets FileIndex equal to FileCount and uses the last file's
                // record count for both record fields. For example, files with 10, 5 and 7 records
                // give FileIndex 3, FileCount 3 and RecordIndex and RecordCount 7. With no files,
                // the name is empty and both record fields are 0.
                report.FileName = batch.Files.Count == 0 ? string.Empty : System.IO.Path.GetFileName(batch.Files[batch.Files.Count - 1]);
                report.FileIndex = batch.Files.Count;
                report.FileCount = batch.Files.Count;
                report.RecordIndex = batch.Files.Count == 0 ? 0 : recordCounts[recordCounts.Count - 1];
                report.RecordCount = batch.Files.Count == 0 ? 0 : recordCounts[recordCounts.Count - 1];
                report.Percent = 100;
                reporter.Report(report);
            }
            return result;
        }

        /// <summary>
        /// Groups the parsed data by SourceKey, ignoring case, so for example keys "Net.txt" and
        /// "NET.TXT" form one group. Within a group, each distinct decision gets every time
        /// interval that any file of the group used, and each of its routes gets a fraction of 0
        /// for every interval it lacks; existing fractions are kept. For example, if one file has
        /// interval 0 and another has 900, a decision whose route has 0.6 at interval 0 ends with
        /// intervals [0, 900] and fractions {0: 0.6, 900: 0}.
        /// </summary>
        private static void EnsureRouteFractions(IEnumerable<ParsedFileData> parsed)
        {
            IEnumerable<IGrouping<string, ParsedFileData>> groups = parsed.GroupBy(data => data.SourceKey, StringComparer.OrdinalIgnoreCase);
            foreach (IGrouping<string, ParsedFileData> group in groups)
            {
                // The union of intervals is distinct and ascending, taken across all files of the
                // group.
                List<int> intervals = group.Select(data => data.TimeInterval).Distinct().OrderBy(interval => interval).ToList();
                // Distinct uses the decisions' default equality, so a decision object that appears
                // in several files of the group is padded once.
                IEnumerable<RoutingDecision> decisions = group.SelectMany(data => data.Decisions).Distinct();
                foreach (RoutingDecision decision in decisions)
                {
                    foreach (int interval in intervals)
                    {
                        if (!decision.GetTimeIntervals().Contains(interval))
                        {
                            decision.GetTimeIntervals().Add(interval);
                        }
                        foreach (Route route in decision.Routes.Values)
                        {
                            if (!route.Fractions.ContainsKey(interval))
                            {
                                route.Fractions.Add(interval, 0d);
                            }
                        }
                    }
                    // New intervals are appended at the end of the list, so the list is sorted
                    // again to keep it ascending.
                    decision.GetTimeIntervals().Sort();
                }
            }
        }

        /// <summary>
        /// Counts the non-blank, trimmed lines that follow the first line starting with the marker
        /// text, compared ignoring case under the current culture. Marker lines themselves are
        /// never counted, and lines before the first marker are skipped. For example, a header, a
        /// marker and three data rows give 3. A file without a marker, or any exception while
        /// reading, gives 0.
        /// </summary>
        private int CountRecordsAfterMarker(string path)
        {
            try
            {
                bool started = false;
                int count = 0;
                foreach (string rawLine in File.ReadLines(path))
                {
                    string line = rawLine.Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    if (line.StartsWith(StringTable.Lookup(114323077), StringComparison.CurrentCultureIgnoreCase))
                    {
                        started = true;
                    }
                    else if (started)
                    {
                        count++;
                    }
                }
                return count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Shows the progress panel in indeterminate mode until the first ApplyProgressReport
        /// switches it to a percentage. The label is lower-cased inside the detail text.
        /// </summary>
        private void ShowProgress(string label)
        {
            ProgressPanel.Visibility = Visibility.Visible;
            ProgressBar.Value = 0d;
            ProgressBar.IsIndeterminate = true;
            ProgressCountText.Text = string.Empty;
            ProgressDetailText.Text = StringTable.Lookup(114323093) + label.ToLowerInvariant() + StringTable.Lookup(114323172);
        }

        /// <summary>
        /// Switches the bar to determinate mode and sets it to report.Percent. The detail line is
        /// built from the path type, the file position out of the file count, the file name, and
        /// the record index and record count of the report.
        /// </summary>
        private void ApplyProgressReport(ImportProgress report)
        {
            ProgressBar.IsIndeterminate = false;
            ProgressBar.Value = report.Percent;
            ProgressCountText.Text = string.Format(StringTable.Lookup(114323139), report.Percent);
            ProgressDetailText.Text = report.PathType + StringTable.Lookup(114323144) + string.Format(StringTable.Lookup(114322997), report.FileIndex, report.FileCount) + report.FileName + StringTable.Lookup(114322946) + string.Format(StringTable.Lookup(114322971), report.RecordIndex) + string.Format(StringTable.Lookup(114323053), report.RecordCount);
        }

        /// <summary>
        /// Collapses the panel and resets the bar and both texts, so the next ShowProgress starts
        /// from empty.
        /// </summary>
        private void HideProgress()
        {
            ProgressPanel.Visibility = Visibility.Collapsed;
            ProgressBar.IsIndeterminate = false;
            ProgressBar.Value = 0d;
            ProgressCountText.Text = string.Empty;
            ProgressDetailText.Text = string.Empty;
        }

        /// <summary>
        /// Imports routing text files the same way as ImportFilesWithProgress, but without progress
        /// reporting or building the navigation graph first. Each file goes through
        /// ImportRoutesFromText, and the successful results are padded by EnsureRouteFractions.
        /// </summary>
        private ImportResult ImportRoutingFiles(IEnumerable<string> files)
        {
            ImportResult result = new ImportResult();
            List<ParsedFileData> parsed = new List<ParsedFileData>();
            foreach (string file in files)
            {
                try
                {
                    ParsedFileData data = new ParsedFileData();
                    Tuple<bool, int, int> fileResult = ImportRoutesFromText(file, data);
                    AccumulateResult(result, fileResult, System.IO.Path.GetFileName(file));
                    if (fileResult.Item1)
                    {
                        parsed.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    result.FailedCount++;
                    result.GetMessages().Add(System.IO.Path.GetFileName(file) + StringTable.Lookup(114323134) + ex.Message);
                }
            }
            EnsureRouteFractions(parsed);
            return result;
        }

        /// <summary>
        /// Reads routes from each worksheet range of the workbook at path. Each range gets a
        /// FileEntryContext, whose OpenReader the route parser calls. Failures are named by the
        /// range's Description instead of a file name. Successful results are padded by
        /// EnsureRouteFractions, as for files.
        /// </summary>
        private ImportResult ImportInputsFromText(string path, IEnumerable<InputFileSource> sources)
        {
            FileSetContext fileSet = new FileSetContext();
            fileSet.Owner = this;
            fileSet.Path = path;
            ImportResult result = new ImportResult();
            List<ParsedFileData> parsed = new List<ParsedFileData>();
            foreach (InputFileSource source in sources)
            {
                try
                {
                    FileEntryContext entry = new FileEntryContext();
                    entry.Source = fileSet;
                    ParsedFileData data = new ParsedFileData();
                    entry.Options = source;
                    Tuple<bool, int, int> entryResult = ImportRoutesFromReader(new Func<TextReader>(entry.OpenReader), data);
                    AccumulateResult(result, entryResult, entry.Options.Description);
                    if (entryResult.Item1)
                    {
                        parsed.Add(data);
                    }
                }
                catch (Exception ex)
                {
                    result.FailedCount++;
                    result.GetMessages().Add(source.Description + StringTable.Lookup(114323134) + ex.Message);
                }
            }
            EnsureRouteFractions(parsed);
            return result;
        }

        /// <summary>
        /// Item2 is added to the decision count and Item3 to the route count, only on success. A
        /// failure adds just the name to the messages, unlike the exception paths, which append the
        /// exception text.
        /// </summary>
        private void AccumulateResult(ImportResult result, Tuple<bool, int, int> fileResult, string name)
        {
            if (fileResult.Item1)
            {
                result.SucceededCount++;
                result.DecisionCount += fileResult.Item2;
                result.RouteCount += fileResult.Item3;
            }
            else
            {
                result.FailedCount++;
                result.GetMessages().Add(name);
            }
        }

        /// <summary>
        /// Produces two formatted lines, one with the succeeded and failed counts and one with the
        /// decision and route totals. Only when there are messages does it add a blank line, a
        /// heading and each message formatted by FormatMessageLine, one per line.
        /// </summary>
        private string BuildSummaryText(ImportResult result, string label)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(StringTable.Lookup(114323059), result.SucceededCount, label, result.FailedCount);
            builder.AppendLine();
            builder.AppendFormat(StringTable.Lookup(114323033), result.DecisionCount, result.RouteCount);
            if (result.GetMessages().Count > 0)
            {
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine(StringTable.Lookup(114323359));
                builder.Append(string.Join(Environment.NewLine, result.GetMessages().Select(message => FormatMessageLine(message))));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns false without any message while isBusy is set. Otherwise it returns true if a
        /// network is loaded, or shows an error box owned by this window and returns false.
        /// </summary>
        private bool CheckNetworkLoaded()
        {
            if (isBusy || RandomGate.Check(0.1))
            {
                return false;
            }
            if (document.NetworkHost.GetNetwork2() != null)
            {
                return true;
            }
            MessageBox.Show(this, StringTable.Lookup(114322012), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// Wraps the path in a SingleFileContext, so the StreamReader is opened only inside the
        /// parser's using block.
        /// </summary>
        private Tuple<bool, int> ReadInputFileCounts(string path)
        {
            SingleFileContext context = new SingleFileContext();
            context.Path = path;
            return ParseInputsFromReader(new Func<TextReader>(context.OpenReader));
        }

        /// <summary>
        /// Parses a tab-separated vehicle-input table. The first line is a header whose columns
        /// from 4 onward name time intervals. In each row, field 0 holds the link id, field 2 the
        /// name, field 3 the composition id, and columns 4 onward one volume per interval. Every
        /// interval column of a row becomes one VehicleInput, added straight to the network's
        /// VehicleInputs. Inputs added before a failing row therefore stay in the network, and the
        /// returned count covers them.
        /// </summary>
        private Tuple<bool, int> ParseInputsFromReader(Func<TextReader> openReader)
        {
            long linkId = 0;
            List<VehicleInput> addedInputs = new List<VehicleInput>();
            try
            {
                string[] header = new string[0];
                int lineIndex = 0;
                int lastNumber = 0;
                using (TextReader reader = openReader())
                {
                    while (reader.Peek() >= 0)
                    {
                        // Only spaces are trimmed, so leading or trailing tabs stay and the field
                        // positions do not shift.
                        string line = reader.ReadLine().Trim(new char[] { ' ' });
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] fields = line.Split(new char[] { '\t' }, StringSplitOptions.None);
                            // lineIndex grows for every line read, blank ones included, so only a
                            // non-blank first line becomes the header, and messages using
                            // lineIndex + 1 show 1-based line numbers.
                            if (lineIndex == 0)
                            {
                                header = line.Split(new char[] { '\t' }, StringSplitOptions.None);
                            }
                            else
                            {
                                // The used numbers are rebuilt from the network's keys for each
                                // row, so the inputs added by earlier rows count as taken. For
                                // example, with lastNumber 0 and existing numbers {1, 2}, number
                                // climbs to 3 and lastNumber becomes 3. lastNumber changes only
                                // when a collision pushes number up.
                                int number = lastNumber + 1;
                                HashSet<int> usedNumbers = new HashSet<int>(document.NetworkHost.GetNetwork2().VehicleInputs.Keys.Select(key => ParseInputNumber(key)));
                                while (usedNumbers.Contains(number))
                                {
                                    number++;
                                    lastNumber = number;
                                }

                                // A non-numeric composition field throws here and is handled by
                                // the outer catch. An unknown composition id is only reported as a
                                // diagnostic, and the row is still imported.
                                int compositionId = Convert.ToInt32(fields[3]);
                                if (!document.NetworkHost.GetNetwork2().VehicleCompositions.ContainsKey(compositionId))
                                {
                                    DiagnosticReporter.Report(document.NetworkHost.GetNetwork2(), StringTable.Lookup(114323433) + fields[2] + StringTable.Lookup(114323396) + fields[0], string.Format(StringTable.Lookup(114323412), compositionId, lineIndex + 1), StringTable.Lookup(114323205), default(Point), default(ParkingKind?), default(long?), default(long?), default(long?), null, false, null, default(IssueSeverity), null);
                                }

                                // Interval columns run from index 4 up to the first empty header
                                // cell or the end of the header.
                                for (int column = 4; column < header.Length; column++)
                                {
                                    if (string.IsNullOrEmpty(header[column]))
                                    {
                                        break;
                                    }

                                    // The defaults are the looked-up start text and an end of
                                    // float.MaxValue. When the header contains the separator used
                                    // in input IDs, it is split on '-', so a header such as
                                    // "0-900" yields start "0" and end "900".
                                    string startText = StringTable.Lookup(114323321);
                                    string endText = float.MaxValue.ToString();
                                    if (header[column].Trim().Contains(StringTable.Lookup(114327293)))
                                    {
                                        string[] range = header[column].Trim().Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                        startText = range[0].Trim();
                                        endText = range[1].Trim();
                                    }

                                    VehicleInput input = new VehicleInput();
                                    input.IsSelected = false;
                                    // The link id must parse as a long and exist in
                                    // LinkConnectorsDict. Otherwise an error box names the line
                                    // and the value, and the whole source stops with a failure.
                                    if (!string.IsNullOrEmpty(fields[0]) && long.TryParse(fields[0], out linkId) && document.NetworkHost.GetNetwork2().LinkConnectorsDict.ContainsKey(linkId))
                                    {
                                        input.LinkID = linkId;
                                    }
                                    else
                                    {
                                        MessageBox.Show(string.Format(StringTable.Lookup(114323265), lineIndex + 1, fields[0]), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        return Tuple.Create(false, VHelper.VISSIMNetwork.GetVehicleInputCount(addedInputs));
                                    }

                                    input.Name = fields[2];
                                    // The ID is the row's number, the separator and the start
                                    // text, so each interval column of one row gets a different
                                    // ID.
                                    input.ID = number.ToString() + StringTable.Lookup(114327293) + startText;
                                    input.Cont = false;
                                    // The volume type depends only on the state of the
                                    // InputsThirdRadio button.
                                    if (InputsThirdRadio.IsChecked.Value)
                                    {
                                        input.VolType = StringTable.Lookup(114319488);
                                    }
                                    else
                                    {
                                        input.VolType = StringTable.Lookup(114319519);
                                    }

                                    input.StartTime = Convert.ToSingle(startText);
                                    // The start time, truncated to an int, must be one of the
                                    // network's VehicleInputTimeIntervals, or the source fails.
                                    if (!document.NetworkHost.GetNetwork2().VehicleInputTimeIntervals.Contains((int)input.StartTime))
                                    {
                                        MessageBox.Show(string.Format(StringTable.Lookup(114319587), (int)input.StartTime), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        return Tuple.Create(false, VHelper.VISSIMNetwork.GetVehicleInputCount(addedInputs));
                                    }

                                    float endTime;
                                    // An end text that fails to parse falls back to
                                    // float.MaxValue. The last header column is always given
                                    // float.MaxValue, so the final interval stays open-ended.
                                    if (float.TryParse(endText, out endTime))
                                    {
                                        input.EndTime = endTime;
                                    }
                                    else
                                    {
                                        input.EndTime = float.MaxValue;
                                    }
                                    if (column == header.Length - 1)
                                    {
                                        input.EndTime = float.MaxValue;
                                    }

                                    float volume;
                                    // A volume cell that is not a float stops the whole source
                                    // with an error box naming the line and the cell.
                                    if (!float.TryParse(fields[column], out volume))
                                    {
                                        MessageBox.Show(string.Format(StringTable.Lookup(114319400), lineIndex + 1, fields[column]), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        return Tuple.Create(false, VHelper.VISSIMNetwork.GetVehicleInputCount(addedInputs));
                                    }

                                    input.Volume = volume;
                                    input.CompositionId = compositionId;
                                    input.ID = number.ToString() + StringTable.Lookup(114327293) + startText;
                                    // An input whose ID already exists is skipped silently, is not
                                    // counted, and leaves the existing input unchanged.
                                    if (!document.NetworkHost.GetNetwork2().VehicleInputs.ContainsKey(input.ID))
                                    {
                                        document.NetworkHost.GetNetwork2().VehicleInputs.Add(input.ID, input);
                                        addedInputs.Add(input);
                                    }
                                }
                            }
                        }
                        lineIndex++;
                    }
                }
                return Tuple.Create(true, VHelper.VISSIMNetwork.GetVehicleInputCount(addedInputs));
            }
            catch (Exception ex)
            {
                // Any exception shows its message and stack trace, then reports failure with the
                // count of inputs added so far.
                MessageBox.Show(ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return Tuple.Create(false, VHelper.VISSIMNetwork.GetVehicleInputCount(addedInputs));
            }
        }

        /// <summary>
        /// Reads a composition text file through ReadCompositionFile, passing the reader factory,
        /// the path and null as the third argument.
        /// </summary>
        private Tuple<bool, int> ParseInputFileWithoutLinks(string path)
        {
            SingleFileReadContext context = new SingleFileReadContext();
            context.Path = path;
            return ReadCompositionFile(new Func<TextReader>(context.OpenReader), context.Path, null);
        }
    }
}

namespace CorridorEditor
{
    // The closures of the routing window's file imports (MainWindow4.Inputs.cs): each holds what its caller
    // sets and opens the reader the parser asks for, either a worksheet range of the chosen workbook
    // (ReadSheetRange) or a text file.
    public sealed partial class MainWindow4
    {
        // OnImportInputsClick: the window and the workbook chosen for the vehicle inputs.
        private sealed class FileReadContext
        {
            public MainWindow4 window;

            /// <summary>
            /// Set through the out parameter of TryBuildImportSettings before any FileImportItem
            /// opens a reader.
            /// </summary>
            public string filePath;
        }

        // One worksheet range of that workbook.
        private sealed class FileImportItem
        {
            public FileReadContext context;

            public InputFileSource range;

            /// <summary>
            /// Called by ParseInputsFromReader inside its using block, which disposes the returned
            /// reader.
            /// </summary>
            internal TextReader OpenReader()
            {
                return context.window.ReadSheetRange(context.filePath, range);
            }
        }

        // ImportInputsFromText: the window and the workbook whose ranges hold the routes.
        private sealed class FileSetContext
        {
            public MainWindow4 Owner;

            /// <summary>
            /// The workbook path, shared by every FileEntryContext of one ImportInputsFromText
            /// call.
            /// </summary>
            public string Path;
        }

        // One worksheet range of that workbook.
        private sealed class FileEntryContext
        {
            public FileSetContext Source;

            public InputFileSource Options;

            internal TextReader OpenReader()
            {
                // Opens this entry's range of the shared workbook each time the route parser asks
                // for a reader.
                return Source.Owner.ReadSheetRange(Source.Path, Options);
            }
        }

        // ReadInputFileCounts: a vehicle input text file.
        private sealed class SingleFileContext
        {
            public string Path;

            /// <summary>
            /// Opens a new StreamReader on each call. ParseInputsFromReader disposes it through its
            /// using block.
            /// </summary>
            internal TextReader OpenReader()
            {
                return new StreamReader(Path);
            }
        }

        // ParseInputFileWithoutLinks: a composition text file.
        private sealed class SingleFileReadContext
        {
            public string Path;

            internal TextReader OpenReader()
            {
                // Opens a new StreamReader on each call, for ReadCompositionFile to read.
                return new StreamReader(Path);
            }
        }
    }
}
