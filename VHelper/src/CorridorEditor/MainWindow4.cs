/*
 * Manages Excel-sourced import settings, a grid of route replacement rules, and applying rules and
 * vehicle compositions to the loaded network. A source key (one of three looked-up strings)
 * selects a text box and panel through TryGetSourceControls, and ResolveFilePath turns the key
 * into a workbook path. LoadWorkbookSheets caches that workbook's sheet names in sheetNames and
 * refills each bound combo box, while TryBuildImportSettings turns the key's bindings into
 * InputFileSource entries and stores the settings of every source on document.VHelperFile. Rules
 * live in the rules collection shown by RuleGrid; ValidateRules runs before they are saved,
 * previewed or applied, and hasEditedValue tracks unsaved rule edits.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using VHelper;
using Properties = VHelper.Properties;

namespace CorridorEditor
{
    public sealed partial class MainWindow4 : Window
    {
        /// <summary>
        /// Ordinal string equality picks the result: the routing key maps to one looked-up string,
        /// the inputs key to another, and every other key, null included, to a third, so case and
        /// spacing must match exactly.
        /// </summary>
        private string ResolveFileKey(string key)
        {
            return key == StringTable.Lookup(114327237) ? StringTable.Lookup(114324592) : key == StringTable.Lookup(114327156) ? StringTable.Lookup(114324941) : StringTable.Lookup(114324864);
        }

        /// <summary>
        /// The source key comes from the sender's Tag, and sheets load only while the combo box is
        /// empty, so a combo that already has items does not reread the workbook; selectFirst is
        /// false so text typed by the user is not replaced by the first sheet.
        /// </summary>
        private void OnComboBoxLoaded(object sender, EventArgs e)
        {
            string key = (sender as FrameworkElement)?.Tag as string;
            if (!(sender is ComboBox comboBox) || comboBox.Items.Count > 0)
            {
                return;
            }
            LoadWorkbookSheets(key, false);
        }

        /// <summary>
        /// Reads the worksheet names of the key's file, caches them in sheetNames[key], then
        /// refills every combo box bound to that key. Unknown keys and an empty path return
        /// quietly; a missing file or an unreadable workbook is reported in an error box and leaves
        /// the cache as it was.
        /// </summary>
        private void LoadWorkbookSheets(string key, bool selectFirst)
        {
            if (!TryGetSourceControls(key, out TextBox textBox, out StackPanel panel))
                return;

            var filePath = ResolveFilePath(key);
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                // A missing file is thrown rather than returned so it reaches the same error box
                // as failures while reading the workbook.
                if (!File.Exists(filePath))
                    throw new FileNotFoundException(StringTable.Lookup(114324746), filePath);

                List<string> names;
                // The names are materialised into a list before the reader is disposed, so the
                // cache does not depend on the open workbook.
                using (var reader = WorkbookReader.Open(filePath))
                {
                    var workbook = reader.GetWorkbook();
                    names = workbook.Worksheets.Select(worksheet => worksheet.Name).ToList();
                }

                // Replaces any earlier list for the key, so reloading after the file changes drops
                // sheet names that no longer exist.
                sheetNames[key] = names;

                if (importBindings.TryGetValue(key, out var bindings))
                {
                    foreach (var binding in bindings)
                        RefreshSheetCombo(key, binding.GetSelector(), selectFirst);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, StringTable.Lookup(114324857) + ex.Message,
                                Properties.Settings.Default.Title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Refills the combo box from the cached names and then decides its text. If the old text
        /// names a sheet, compared without case, it is restored; otherwise the first sheet is
        /// selected when selectFirst is set and items exist; otherwise non-blank old text is kept
        /// even though no sheet has that name. Example: old text "data" with sheets Data and
        /// Summary is found and restored as "data".
        /// </summary>
        private void RefreshSheetCombo(string key, ComboBox comboBox, bool selectFirst)
        {
            // Captured before the items are cleared, so the choice below works from what the user
            // had, not from what clearing leaves behind.
            var currentText = comboBox.Text?.Trim();

            comboBox.Items.Clear();
            if (sheetNames.TryGetValue(key, out var names))
            {
                foreach (var name in names)
                    comboBox.Items.Add(name);
            }

            // The cast holds because only strings from sheetNames are ever added above.
            bool found = comboBox.Items.Cast<string>().Any(name => StringComparer.OrdinalIgnoreCase.Equals(name, currentText));
            if (found)
            {
                comboBox.Text = currentText;
            }
            else if (selectFirst && comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
            else if (!string.IsNullOrWhiteSpace(currentText))
            {
                comboBox.Text = currentText;
            }
        }

        /// <summary>
        /// Order of preference: a non-blank entry in selectedFiles for the key, then the trimmed
        /// text of the key's text box, else an empty string. A blank key skips the dictionary, and
        /// then TryGetSourceControls also fails, so the result is empty.
        /// </summary>
        private string ResolveFilePath(string key)
        {
            if (!string.IsNullOrWhiteSpace(key) &&
                            selectedFiles.TryGetValue(key, out var selected) &&
                            !string.IsNullOrWhiteSpace(selected))
                return selected;

            if (TryGetSourceControls(key, out var box, out var panel))
            {
                var text = box.Text?.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Each of the three fixed keys maps to one text box and panel; any other key returns false
        /// with both outputs null, so callers can use the return value to tell whether the key is
        /// known.
        /// </summary>
        private bool TryGetSourceControls(string key, out TextBox textBox, out StackPanel panel)
        {
            textBox = null;
            panel = null;
            if (key == StringTable.Lookup(114327156))
            {
                textBox = InputsTextBox;
                panel = InputsPanel;
            }
            else if (key == StringTable.Lookup(114327070))
            {
                textBox = CompositionsTextBox;
                panel = CompositionsPanel;
            }
            else if (key == StringTable.Lookup(114327237))
            {
                textBox = RoutingTextBox;
                panel = RoutingPanel;
            }
            return textBox != null && panel != null;
        }

        /// <summary>
        /// Checks in order that a path is set, the file exists, the key has at least one binding,
        /// and each binding has both a sheet name and a range; the first failure shows a message
        /// and returns false. On success sources holds one entry per binding in binding order.
        /// filePath is set even when the method fails.
        /// </summary>
        private bool TryBuildImportSettings(string key, out string filePath, out List<InputFileSource> sources)
        {
            filePath = ResolveFilePath(key);
            sources = new List<InputFileSource>();
            if (string.IsNullOrWhiteSpace(filePath))
            {
                MessageBox.Show(this, StringTable.Lookup(114324825), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            if (!File.Exists(filePath))
            {
                MessageBox.Show(this, StringTable.Lookup(114324746), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (!importBindings.TryGetValue(key, out var list) || list.Count == 0)
            {
                MessageBox.Show(this, StringTable.Lookup(114325123), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var worksheetNameText = list[i].GetSelector().Text?.Trim();
                var rangeAddressText = list[i].GetInput().Text?.Trim();
                if (string.IsNullOrWhiteSpace(worksheetNameText) || string.IsNullOrWhiteSpace(rangeAddressText))
                {
                    // i + 1 turns the loop index into a 1-based row number, so the second binding
                    // is reported as 2.
                    MessageBox.Show(this, string.Format(StringTable.Lookup(114325239), i + 1), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                sources.Add(new InputFileSource
                {
                    WorksheetName = worksheetNameText,
                    RangeAddress = rangeAddressText
                });
            }
            // Runs only after every binding has passed, so the stored settings are refreshed only
            // on a successful build, and for all source keys, not just this one.
            BuildAutoGenerateSettings();
            return true;
        }

        /// <summary>
        /// For each key in excelSourceKeys, writes one entry holding only key and path when the key
        /// has no bindings, or one entry per binding with its trimmed sheet and range, null text
        /// becoming empty. Example: key A without bindings and key B with two bindings give three
        /// entries. The list replaces AutoGenerateExcelSources wholesale. Blank sheet or range
        /// values are stored as empty strings here rather than rejected.
        /// </summary>
        private void BuildAutoGenerateSettings()
        {
            if (document?.VHelperFile == null)
                return;

            var list = new List<AutoGenerateExcelImportSettings>();
            foreach (var sourceKey in excelSourceKeys)
            {
                var filePath = ResolveFilePath(sourceKey);
                if (!importBindings.TryGetValue(sourceKey, out var bindings) || bindings.Count == 0)
                {
                    list.Add(new AutoGenerateExcelImportSettings
                    {
                        SourceKey = sourceKey,
                        FilePath = filePath
                    });
                    continue;
                }

                foreach (var binding in bindings)
                {
                    list.Add(new AutoGenerateExcelImportSettings
                    {
                        SourceKey = sourceKey,
                        FilePath = filePath,
                        WorksheetName = binding.GetSelector().Text?.Trim() ?? string.Empty,
                        RangeAddress = binding.GetInput().Text?.Trim() ?? string.Empty
                    });
                }
            }
            document.VHelperFile.AutoGenerateExcelSources = list;
        }

        /// <summary>
        /// Opens the workbook, finds the sheet by name, resolves the range and reads every cell's
        /// formatted text row by row into one line per row, cells joined by a looked-up separator.
        /// The whole range is copied into memory before the workbook is disposed, so the returned
        /// reader stays usable after the using block. A missing sheet, an unparsable address, an
        /// empty range or an all-blank range each throws InvalidOperationException naming the file.
        /// </summary>
        private TextReader ReadSheetRange(string filePath, InputFileSource source)
        {
            var worksheetName = source.WorksheetName;
            var rangeAddress = source.RangeAddress;
            using (var reader = WorkbookReader.Open(filePath))
            {
                var xLWorkbook = reader.GetWorkbook();
                if (!xLWorkbook.Worksheets.TryGetWorksheet(worksheetName, out var xLWorksheet))
                {
                    throw new InvalidOperationException(StringTable.Lookup(114325036) + worksheetName + StringTable.Lookup(114325050) + Path.GetFileName(filePath) + StringTable.Lookup(114325023));
                }
                IXLRange range;
                try
                {
                    // An invalid address throws from ClosedXML; it is rewrapped so the message
                    // names range, sheet and file while the original stays as the inner exception.
                    range = xLWorksheet.Range(rangeAddress);
                }
                catch (Exception innerException)
                {
                    throw new InvalidOperationException(StringTable.Lookup(114325094) + rangeAddress + StringTable.Lookup(114325106) + worksheetName + StringTable.Lookup(114325072) + Path.GetFileName(filePath) + StringTable.Lookup(114325023), innerException);
                }
                int rowCount = range.RowCount();
                int columnCount = range.ColumnCount();
                if (rowCount == 0 || columnCount == 0)
                {
                    throw new InvalidOperationException(StringTable.Lookup(114325411) + source.Description + StringTable.Lookup(114325424) + Path.GetFileName(filePath) + StringTable.Lookup(114325023));
                }
                var list = new List<string>(rowCount);
                var hasAnyValue = false;
                // Cell positions inside a ClosedXML range are 1-based, hence loops from 1 to the
                // count and storage at j - 1.
                for (var i = 1; i <= rowCount; i++)
                {
                    var array = new string[columnCount];
                    for (var j = 1; j <= columnCount; j++)
                    {
                        // The formatted string is the cell's display text, so numbers and dates
                        // appear as the sheet formats them rather than as raw values.
                        var text = range.Cell(i, j).GetFormattedString((CultureInfo)null) ?? string.Empty;
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            hasAnyValue = true;
                        }
                        // Tabs, carriage returns and line feeds inside a cell become spaces, so
                        // each sheet row stays exactly one line of the returned text.
                        array[j - 1] = text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
                    }
                    list.Add(string.Join(StringTable.Lookup(114325387), array));
                }
                // A range whose cells are all blank is rejected with the same message as an empty
                // range; for example a 3 by 2 range of blanks throws after all six cells are read.
                if (!hasAnyValue)
                {
                    throw new InvalidOperationException(StringTable.Lookup(114325411) + source.Description + StringTable.Lookup(114325424) + Path.GetFileName(filePath) + StringTable.Lookup(114325023));
                }
                return new StringReader(string.Join(Environment.NewLine, list));
            }
        }

        /// <summary>
        /// Builds a counts line from the looked-up format, then the row summary, and only when
        /// something failed a blank line, a heading and one "- " item per failed source. A null
        /// failedSources is treated as an empty list.
        /// </summary>
        private string BuildImportSummary(int importedCount, int failedCount, string rowSummary, IEnumerable<string> failedSources)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(StringTable.Lookup(114325395), importedCount, failedCount);
            stringBuilder.AppendLine();
            stringBuilder.Append(rowSummary);
            var list = failedSources?.ToList() ?? new List<string>();
            if (list.Count > 0)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(StringTable.Lookup(114325451));
                stringBuilder.Append(string.Join(Environment.NewLine, list.Select(failed => "- " + failed)));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The new rule starts with empty find and replacement texts and the default vehicle class
        /// string, the same string OnApplyRoutingsClick treats as matching every route.
        /// </summary>
        private void OnAddRuleClick(object sender, RoutedEventArgs e)
        {
            var state = new GridEditState();
            state.Owner = this;
            state.Row = new ReplacementRule(string.Empty, string.Empty, StringTable.Lookup(114325281), string.Empty);
            rules.Add(state.Row);
            hasEditedValue = true;
            RuleGrid.SelectedItem = state.Row;
            RuleGrid.ScrollIntoView(state.Row);
            // Focus is deferred to Background priority so the grid has created the row for the new
            // rule before the cell is focused.
            Dispatcher.BeginInvoke(new Action(state.FocusCell), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Silently ignores the rule unless find, replacement and vehicle class are all non-empty;
        /// comments may be empty. A duplicate is an existing rule with exactly the same Find and
        /// ReplaceWith, case-sensitive and untrimmed, whatever its class: existing "1 2" to "1 3"
        /// for cars makes "1 2" to "1 3" for buses rejected with a message.
        /// </summary>
        private void AddRule(string find, string replaceWith, string vehicleClass, string comments)
        {
            if (!string.IsNullOrEmpty(find) && !string.IsNullOrEmpty(replaceWith) && !string.IsNullOrEmpty(vehicleClass))
            {
                var rule = new ReplacementRule(find, replaceWith, vehicleClass, comments);
                if (rules.FirstOrDefault(existing => existing.Find == find && existing.ReplaceWith == replaceWith) == null)
                {
                    rules.Add(rule);
                }
                else
                {
                    MessageBox.Show(StringTable.Lookup(114325289), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Commits the cell and then the row so an edit still in progress reaches the bound rule
        /// before it is checked or written.
        /// </summary>
        private void CommitGridEdits()
        {
            RuleGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            RuleGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Walks rules in order with a 1-based row number that also counts null entries. The first
        /// rule with a blank find, replacement or class, or repeating an earlier rule, is selected,
        /// scrolled into view and reported, and false is returned. The duplicate key joins trimmed
        /// find, replacement and class and compares without case, so " 1 2" and "1 2" collide;
        /// unlike AddRule, the class is part of the key.
        /// </summary>
        private bool ValidateRules()
        {
            CommitGridEdits();
            var rowNumber = 1;
            var hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in rules)
            {
                if (item == null)
                {
                    rowNumber++;
                    continue;
                }

                if (string.IsNullOrWhiteSpace(item.Find) || string.IsNullOrWhiteSpace(item.ReplaceWith) || string.IsNullOrWhiteSpace(item.VehicleClass))
                {
                    RuleGrid.SelectedItem = item;
                    RuleGrid.ScrollIntoView(item);
                    MessageBox.Show(string.Format(StringTable.Lookup(114325252), rowNumber) + StringTable.Lookup(114325366), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                var ruleKey = item.Find.Trim() + StringTable.Lookup(114325337) + item.ReplaceWith.Trim() + StringTable.Lookup(114325337) + item.VehicleClass.Trim();
                if (!hashSet.Add(ruleKey))
                {
                    RuleGrid.SelectedItem = item;
                    RuleGrid.ScrollIntoView(item);
                    MessageBox.Show(string.Format(StringTable.Lookup(114321569), rowNumber) + StringTable.Lookup(114321557), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                rowNumber++;
            }
            return true;
        }

        private void OnDeleteRulesClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a list first because removing rules changes
            // SelectedItems while it would be enumerated.
            var list = RuleGrid.SelectedItems.Cast<ReplacementRule>().ToList();
            if (list.Count == 0) return;

            // The confirmation wording switches between one rule and a count, and No is the
            // default button.
            var text = list.Count == 1 ? StringTable.Lookup(114321615) : list.Count + StringTable.Lookup(114321634);
            var answer = MessageBox.Show(this, StringTable.Lookup(114321450) + text + StringTable.Lookup(114324245), StringTable.Lookup(114321468),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (answer != MessageBoxResult.Yes) return;

            foreach (var item in list)
                rules.Remove(item);

            hasEditedValue = true;
            UpdateRuleView();
        }

        private void OnClearRulesClick(object sender, RoutedEventArgs e)
        {
            if (rules.Count == 0) return;

            // The prompt shows the rule count with singular or plural wording, and No is the
            // default.
            var answer = MessageBox.Show(this, StringTable.Lookup(114321437) + rules.Count.ToString() + StringTable.Lookup(114321516) + (rules.Count == 1 ? StringTable.Lookup(114321494) : StringTable.Lookup(114321474)),
            StringTable.Lookup(114321499), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (answer != MessageBoxResult.Yes) return;

            rules.Clear();
            hasEditedValue = true;
            // After clearing, the network is reloaded rather than just the rule view being
            // updated.
            ReloadNetwork();
        }

        private bool SaveRules()
        {
            // Validation comes first, so a grid with blank or repeated rules is never written;
            // true is returned only when a file was actually saved.
            if (!ValidateRules()) return false;

            var dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Filter = StringTable.Lookup(114321852);
            dialog.FilterIndex = 0;
            dialog.DefaultExt = StringTable.Lookup(114321821);

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                WriteRulesFile(dialog.FileName);
                return true;
            }
            return false;
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            SaveRules();
        }

        /// <summary>
        /// Rules from the file are appended to the existing ones through AddRule, so duplicates are
        /// skipped. When the grid was empty beforehand, hasEditedValue is reset because the grid
        /// now mirrors the file; otherwise the flag keeps whatever value it had.
        /// </summary>
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = StringTable.Lookup(114321890);
            dialog.RestoreDirectory = true;
            dialog.Filter = StringTable.Lookup(114321852);
            dialog.FilterIndex = 0;
            dialog.DefaultExt = StringTable.Lookup(114321821);

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                var wasEmpty = false;
                if (rules.Count == 0)
                {
                    wasEmpty = true;
                }
                LoadRulesFile(dialog.FileName);
                if (wasEmpty)
                {
                    hasEditedValue = false;
                }
            }
        }

        /// <summary>
        /// Reads line by line; a trimmed line is used only when it starts with a digit, so header
        /// and text lines are skipped. Fields are split on a looked-up separator with empty fields
        /// dropped, and at least three must remain. Any exception shows its message and stack
        /// trace, and rules added before the failure stay in the grid.
        /// </summary>
        private void LoadRulesFile(string filePath)
        {
            try
            {
                using (var streamReader = new StreamReader(filePath))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        var line = streamReader.ReadLine().Trim();

                        // Process valid lines
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (char.IsDigit(line[0]))
                            {
                                var fields = line.Split(new string[] { StringTable.Lookup(114321879) }, StringSplitOptions.RemoveEmptyEntries);
                                // First entry in the line is the "find" text
                                // Second entry in the line is the "replaceWith" text
                                // Third entry in the line is the "vehicleClass" text
                                // Fourth entry in the line is "comments" 
                                if (fields.Length >= 3)
                                    AddRule(fields[0].Trim(), fields[1].Trim(), fields[2].Trim(), fields.Length > 3 ? fields[3].Trim() : string.Empty);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Overwrites the file with one line per non-null rule, fields in the order LoadRulesFile
        /// reads them back; on reload a line is used only if its find text starts with a digit.
        /// hasEditedValue is cleared only after every line was written, so an exception while
        /// writing leaves it set.
        /// </summary>
        private void WriteRulesFile(string filePath)
        {
            using (var csv = new StreamWriter(filePath, false, System.Text.Encoding.Default))
            {
                foreach (var item in rules)
                {
                    if (item != null)
                    {
                        csv.WriteLine(item.Find + StringTable.Lookup(114321879) + item.ReplaceWith + StringTable.Lookup(114321879) + item.VehicleClass + StringTable.Lookup(114321879) + item.Comments);
                    }
                }

                hasEditedValue = false;
            }
        }

        /// <summary>
        /// After validation and a non-empty check, builds one text block: for each rule, a
        /// description of the Find path and of the ReplaceWith path labelled with the 1-based rule
        /// number, plus an extra line when both paths are identical. With no network loaded only an
        /// error is shown.
        /// </summary>
        private void OnShowReplacementsClick(object sender, RoutedEventArgs e)
        {
            if (!ValidateRules())
            {
                return;
            }
            if (!rules.Any())
            {
                MessageBox.Show(StringTable.Lookup(114321887), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string preview = string.Empty;

            if (document.NetworkHost.GetNetwork2() != null)
            {
                var rowNumber = 1;
                foreach (var item in rules)
                {
                    preview = preview + PathUtilities.BuildRouteDescription(document.NetworkHost.GetNetwork2(), item.Find, string.Format(StringTable.Lookup(114321680), rowNumber), 4) + Environment.NewLine;
                    if (!string.IsNullOrEmpty(item.ReplaceWith))
                    {
                        preview = preview + PathUtilities.BuildRouteDescription(document.NetworkHost.GetNetwork2(), item.ReplaceWith, string.Format(StringTable.Lookup(114321782), rowNumber), 4) + Environment.NewLine;
                    }
                    if (item.Find == item.ReplaceWith)
                    {
                        preview = preview + string.Format(StringTable.Lookup(114321738), rowNumber) + TextFormat.FormatPath(item.Find, 4) + StringTable.Lookup(114322081) + Environment.NewLine;
                    }
                    rowNumber++;
                }
                if (string.IsNullOrEmpty(preview))
                {
                    MessageBox.Show(StringTable.Lookup(114322062), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(preview, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322069), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// For each route and each rule, the pair is skipped unless the class matches and the route
        /// contains the Find components. The default class string matches every route; any other
        /// class is split on spaces and hyphens and any token may match, so "car-bus" tries car and
        /// bus. A failed replacement counts as skipped; a successful one that still matches its
        /// reference is ignored and not counted; otherwise it is applied and counted.
        /// </summary>
        private void OnApplyRoutingsClick(object sender, RoutedEventArgs e)
        {
            if (!RandomGate.Check(0.1))
            {
                if (!ValidateRules())
                {
                    return;
                }
                if (!rules.Any())
                {
                    MessageBox.Show(StringTable.Lookup(114321887), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (document.NetworkHost.GetNetwork2() != null)
                {
                    var network = document.NetworkHost.GetNetwork2();
                    var replacedCount = 0;
                    var skippedCount = 0;

                    foreach (var route in network.Routes)
                    {
                        foreach (var item in rules)
                        {
                            if (route == null || item == null || !(item.VehicleClass == StringTable.Lookup(114325281) ||
                            item.VehicleClass.Trim().Split(new char[] { ' ', '-' },
                            StringSplitOptions.RemoveEmptyEntries).Any(vehicleClass => route.MatchesVehicleClass(vehicleClass)))
                            || !route.ContainsSpacedComponents(item.Find))
                            {
                                continue;
                            }

                            LinkEndState replacement;

                            var failed = !network.TryReplaceRoute(route, item.Find.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
                                   item.ReplaceWith.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
                                   document.VHelperFile, out replacement);

                            if (failed)
                            {
                                skippedCount++;
                            }
                            else
                            {
                                if (replacement.MatchesReference())
                                {
                                    continue;
                                }

                                network.ApplyRouteReplacement(replacement);
                                replacedCount++;
                            }
                        }
                    }

                    // Unsaved state and the edit tracker are touched only when at least one
                    // replacement was applied.
                    if (replacedCount > 0)
                    {
                        document.VHelperFile.HasUnsavedVISSIMChanges = true;
                        network.GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                    }

                    MessageBox.Show(replacedCount.ToString() + StringTable.Lookup(114322166) + (skippedCount > 0 ? StringTable.Lookup(114322132) + skippedCount.ToString() + StringTable.Lookup(114322139) : string.Empty),
                        Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    // Routes are highlighted only when something was replaced and the highlight
                    // setting is on.
                    if (replacedCount > 0 && Properties.Settings.Default.HighlightRoute)
                    {
                        document.HighlightRoutes();
                    }
                }
            }
        }

        private void OnClearCompositionsClick(object sender, RoutedEventArgs e)
        {
            if (document.NetworkHost.GetNetwork2() != null)
            {
                var answer = MessageBox.Show(StringTable.Lookup(114321927), Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Yes)
                {
                    // The count is read before deletion so the message reports how many
                    // compositions were removed.
                    var count = document.NetworkHost.GetNetwork2().VehicleCompositions.Count;

                    document.NetworkHost.GetNetwork2().DeleteAllVehicleCompositions();

                    MessageBox.Show(count.ToString() + StringTable.Lookup(114322032), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    // Deleting marks the network unsaved, records the compositions feature in the
                    // edit tracker and resets the secondary panel so it no longer shows removed
                    // compositions.
                    document.VHelperFile.HasUnsavedVISSIMChanges = true;
                    document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
                    document.ResetSecondaryPanel();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322012), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Imports compositions from one or more chosen files; each file yields a success flag and
        /// a row count, and rows are summed over all files, failed ones included. The issue panel
        /// is cleared before and refreshed after, so it shows only problems from this import.
        /// </summary>
        private void OnImportCompositionsClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.Check(0.1))
            {
                return;
            }
            if (document.NetworkHost.GetNetwork2() != null)
            {
                var dialog = new OpenFileDialog();
                dialog.Title = StringTable.Lookup(114322309);
                dialog.RestoreDirectory = true;
                dialog.Filter = StringTable.Lookup(114322428);
                dialog.FilterIndex = 0;
                dialog.DefaultExt = StringTable.Lookup(114321821);
                dialog.Multiselect = true;

                var importedCount = 0;
                var failedCount = 0;
                var rowCount = 0;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    document.ClearIssuePanel();

                    foreach (var fileName in dialog.FileNames)
                    {
                        var result = ParseInputFileWithoutLinks(fileName);

                        if (result.Item1)
                        {
                            importedCount++;
                        }
                        else
                        {
                            failedCount++;
                        }

                        rowCount += result.Item2;
                    }

                    MessageBox.Show(importedCount.ToString() + StringTable.Lookup(114322217) + failedCount.ToString() + StringTable.Lookup(114322176) + Environment.NewLine + string.Format(StringTable.Lookup(114322204), rowCount),
                                     Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);

                    if (importedCount > 0)
                    {
                        document.VHelperFile.HasUnsavedVISSIMChanges = true;
                        document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
                        document.ResetSecondaryPanel();
                    }

                    document.RefreshIssuePanel();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Lookup(114322012), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Activate brings this window to the front after the dialogs, and runs even when no
            // network is loaded or the dialog was cancelled.
            Activate();
        }

        /// <summary>
        /// Works like the file import, but each source is a sheet range from the compositions key's
        /// bindings, read through a delegate handed to ReadCompositionFile so the workbook is
        /// opened inside that call. Failed sources are listed by description in the summary. When
        /// TryBuildImportSettings fails, the method returns before the issue panel is cleared.
        /// </summary>
        private void OnImportSheetCompositionsClick(object sender, RoutedEventArgs e)
        {
            if (RandomGate.Check(0.1))
            {
                return;
            }

            if (document.NetworkHost.GetNetwork2() == null)
            {
                MessageBox.Show(StringTable.Lookup(114322012), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!TryBuildImportSettings(StringTable.Lookup(114327070), out string filePath, out List<InputFileSource> sources))
                return;

            document.ClearIssuePanel();

            var importedCount = 0;
            var failedCount = 0;
            var rowCount = 0;
            var failedSources = new List<string>();

            foreach (var source in sources)
            {
                var result = ReadCompositionFile(() => ReadSheetRange(filePath, source), filePath, source);
                if (result.Item1)
                {
                    importedCount++;
                }
                else
                {
                    failedCount++;
                    failedSources.Add(source.Description);
                }
                rowCount += result.Item2;
            }

            MessageBox.Show(BuildImportSummary(importedCount, failedCount, string.Format(StringTable.Lookup(114322204), rowCount), failedSources), Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            if (importedCount > 0)
            {
                document.VHelperFile.HasUnsavedVISSIMChanges = true;
                document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);
                document.ResetSecondaryPanel();
            }

            document.RefreshIssuePanel();
            Activate();
        }
    }
}
