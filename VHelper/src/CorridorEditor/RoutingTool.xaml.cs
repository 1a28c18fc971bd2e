/*
 * Shows a routing tool window that summarises the current network and the routing rules held in
 * the document's RoutingGenerationSettings, and manages Excel import rows. The constructor reads
 * the application's main window as MainWindow2. From it, RefreshSummary takes the network counts
 * and RefreshRuleSummaries takes the rule counts, including how many rules match the current
 * network. Buttons whose Tag names a rule set open a read-only preview dialog or clear that set
 * after confirmation. For each import key, the window keeps a path text box, cached sheet names
 * and a list of worksheet/range rows in three ordinal-keyed dictionaries. Every key keeps at least
 * one row, and remove buttons are disabled while only one row remains.
 */
using MainWindow2 = Views.MainWindow2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace CorridorEditor
{
    /// <summary>
    /// Interaction logic for RoutingTool.xaml
    /// </summary>
    public sealed partial class MainWindow4 : Window
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow with an as cast, so it is null when the main
        /// window is of another type; every use below goes through ?. and falls back to
        /// "Unavailable" text or an early return.
        /// </summary>
        private MainWindow2 document;
        private EditorState currentRow;
        private string editOriginalText;
        private bool isBusy;
        private bool isDirty;
        /// <summary>
        /// Set as the DataContext of SettingsTab in the constructor; no code in this class
        /// reassigns it, so the tab stays bound to this instance.
        /// </summary>
        private RuleCollection rules = new RuleCollection();
        private bool hasEditedValue = false;
        /// <summary>
        /// Chosen workbook path per import key. LoadExcelSources fills it from saved settings and
        /// OnBrowseExcelClicked overwrites it. Ordinal comparison means keys must match exactly,
        /// including case.
        /// </summary>
        private readonly Dictionary<string, string> selectedFiles =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Sheet names cached per import key; OnBrowseExcelClicked drops a key's entry whenever a
        /// new file is picked, so sheets of the previous workbook are not reused.
        /// </summary>
        private readonly Dictionary<string, List<string>> sheetNames =
            new Dictionary<string, List<string>>(StringComparer.Ordinal);
        /// <summary>
        /// Worksheet/range rows per import key, in the order they were added; AddExcelSourceRow
        /// appends, OnRemoveExcelRowClicked removes, and UpdateRowRemoveState reads the count.
        /// </summary>
        private readonly Dictionary<string, List<ImportBinding>> importBindings =
            new Dictionary<string, List<ImportBinding>>(StringComparer.Ordinal);

        /// <summary>
        /// The import keys LoadExcelSources walks; their order here is the order in which their
        /// rows are built.
        /// </summary>
        private static readonly string[] excelSourceKeys =
        {
            RoutingImportService.CompositionImportKey,
            RoutingImportService.VehicleInputImportKey,
            RoutingImportService.RouteBearingImportKey
        };

        public MainWindow4()
        {
            // Must run before anything else in the constructor, since the later steps read and
            // fill named controls such as SettingsTab and the summary labels.
            InitializeComponent();
            document = Application.Current.MainWindow as MainWindow2;
            SettingsTab.DataContext = rules;

            LoadExcelSources();
            RefreshSummary();
            RefreshRuleSummaries();
        }

        /// <summary>
        /// Repeats both refreshes once the window is shown, so the counts reflect the network and
        /// settings at display time as well as at construction.
        /// </summary>
        private void OnWindowLoaded(object sender, EventArgs e)
        {
            RefreshSummary();
            RefreshRuleSummaries();
        }

        /// <summary>
        /// With no network, all three summaries read "Unavailable" and their buttons are disabled;
        /// otherwise each button is enabled only when its count is above zero.
        /// </summary>
        private void RefreshSummary()
        {
            VISSIMNetwork network = document?.NetworkHost?.GetNetwork2();
            if (network == null)
            {
                CompositionsSummary.Text = "Unavailable";
                InputsSummary.Text = "Unavailable";
                RoutingSummary.Text = "Unavailable";
                CompositionsButton.IsEnabled = false;
                InputsButton.IsEnabled = false;
                RoutingButton.IsEnabled = false;
            }
            else
            {
                int compositionCount = network.VehicleCompositions.Count;
                int vehicleInputCount = network.GetVehicleInputCount();
                int startEndPositionGroupCount = network.StaticRoutingDecisions.Count;
                // Sums GetRoutePositionCount over every static routing decision; decisions
                // returning 2 and 3 give "2 routes | 5 overrides".
                int startEndPositionRuleCount = network.StaticRoutingDecisions.Values.Sum(decision => decision.GetRoutePositionCount());

                CompositionsSummary.Text =
                    FormatCount(compositionCount, "vehicle composition", "vehicle compositions");
                InputsSummary.Text =
                    FormatCount(vehicleInputCount, "vehicle input", "vehicle inputs");
                RoutingSummary.Text =
                    $"{startEndPositionGroupCount} " + (startEndPositionGroupCount == 1 ? "route" : "routes") +
                    $" | {startEndPositionRuleCount} " + (startEndPositionRuleCount == 1 ? "override" : "overrides");

                CompositionsButton.IsEnabled = compositionCount > 0;
                InputsButton.IsEnabled = vehicleInputCount > 0;
                RoutingButton.IsEnabled = startEndPositionGroupCount > 0;
            }
        }

        /// <summary>
        /// Leaves every label untouched when there are no routing settings. Otherwise, for each of
        /// the five rule sets it takes the stored count and a count matched against the current
        /// network (0 when there is no network), passes both to ShowSourceLabel, and finally builds
        /// the expander header from the sums.
        /// </summary>
        private void RefreshRuleSummaries()
        {
            RoutingGenerationSettings routingSettings = document?.VHelperFile?.RoutingGenerationSettings;
            if (routingSettings == null)
            {
                return;
            }

            VISSIMNetwork currentNetwork = document?.NetworkHost?.GetNetwork2();

            int linkClosureCount = routingSettings.LinkClosureRules.Count;
            int requiredThroughLinkCount = routingSettings.RequiredThroughLinkRules.Count;
            int routeStartPositionCount = routingSettings.RouteStartPositionOverrides.Count;
            int routeEndPositionCount = routingSettings.RouteEndPositionOverrides.Count;
            int destinationOverrideCount = routingSettings.DestinationOverrideRules.Count;

            // Counts lanes, not rules: non-null rules with 2 and 1 lanes give 3.
            int closedLaneCount = routingSettings.LinkClosureRules
                .Where(rule => rule != null)
                .Sum(rule => rule.LaneCount);
            // Also measured in lanes: a rule adds its LaneCount only when FindCurrentLink finds
            // its link. With rules for link 10 (2 lanes) and link 99 (1 lane), and only link 10 in
            // the network, the result is 2.
            int matchedLinkClosureCount = currentNetwork == null
                ? 0
                : routingSettings.LinkClosureRules
                    .Where(rule => rule != null)
                    .Sum(rule => FindCurrentLink(currentNetwork, rule.LinkNumber) != null ? rule.LaneCount : 0);

            ShowSourceLabel(
                LinkClosureLabel,
                $"Link Closures: {linkClosureCount} " + (linkClosureCount == 1 ? "rule" : "rules") +
                string.Format(StringTable.Lookup(114327415), closedLaneCount) +
                (closedLaneCount == 1 ? StringTable.Lookup(114327379) : StringTable.Lookup(114327375)),
                routingSettings.LinkClosureSource,
                matchedLinkClosureCount);

            // A required throughlink rule counts once, and only when both its own link and its
            // required through link are found in the network.
            int matchedRequiredThroughLinkCount = currentNetwork == null
                ? 0
                : routingSettings.RequiredThroughLinkRules
                    .Where(rule => rule != null)
                    .Count(rule =>
                        FindCurrentLink(currentNetwork, rule.LinkNumber) != null &&
                        FindCurrentLink(currentNetwork, rule.RequiredThroughLinkNumber) != null);

            ShowSourceLabel(
                RequiredThroughLabel,
                $"Required Throughlinks: {requiredThroughLinkCount} " + (requiredThroughLinkCount == 1 ? "rule" : "rules"),
                routingSettings.RequiredThroughLinkSource,
                matchedRequiredThroughLinkCount);

            // Start and end overrides are matched by route number against the keys of
            // StaticRoutingDecisions, not by link lookup.
            int matchedStartPositionCount = CountActivePositionOverrides(routingSettings.RouteStartPositionOverrides, currentNetwork);

            ShowSourceLabel(
                RouteStartLabel,
                $"{routeStartPositionCount} " +
                (routeStartPositionCount == 1 ? StringTable.Lookup(114323590) : StringTable.Lookup(114323638)),
                routingSettings.RouteStartPositionSource,
                matchedStartPositionCount);

            int matchedEndPositionCount = CountActivePositionOverrides(routingSettings.RouteEndPositionOverrides, currentNetwork);

            ShowSourceLabel(
                RouteEndLabel,
                $"{routeEndPositionCount} " +
                (routeEndPositionCount == 1 ? StringTable.Lookup(114323590) : StringTable.Lookup(114323638)),
                routingSettings.RouteEndPositionSource,
                matchedEndPositionCount);

            // Checks the rule's link and its new destination link; OriginalDestLinkNumber plays no
            // part in matching.
            int matchedDestinationOverrideCount = currentNetwork == null
                ? 0
                : routingSettings.DestinationOverrideRules
                    .Where(rule => rule != null)
                    .Count(rule =>
                        FindCurrentLink(currentNetwork, rule.LinkNumber) != null &&
                        FindCurrentLink(currentNetwork, rule.NewDestLinkNumber) != null);

            ShowSourceLabel(
                DestinationLabel,
                $"{destinationOverrideCount} " +
                (destinationOverrideCount == 1 ? StringTable.Lookup(114323608) : StringTable.Lookup(114323607)),
                routingSettings.DestinationOverrideSource,
                matchedDestinationOverrideCount);

            // Uses the raw list counts, which include null entries, whereas every matched count
            // above skips nulls.
            int totalCount = linkClosureCount +
                             requiredThroughLinkCount +
                             routeStartPositionCount +
                             routeEndPositionCount +
                             destinationOverrideCount;
            // Adds the lane-based link closure figure to the rule-based counts of the other four
            // sets.
            int totalMatchedCount = matchedLinkClosureCount +
                                    matchedRequiredThroughLinkCount +
                                    matchedStartPositionCount +
                                    matchedEndPositionCount +
                                    matchedDestinationOverrideCount;
            // With no rules the header ends in " | 0 rules"; the matched segment is appended only
            // when above zero, e.g. 4 rules and 1 match give "Current Routing Rules | 4 rules | 1
            // " followed by the singular lookup text.
            RulesExpander.Header =
                "Current Routing Rules" +
                (totalCount == 0
                    ? " | 0 rules"
                    : $" | {totalCount} " + (totalCount == 1 ? "rule" : "rules")) +
                (totalMatchedCount > 0
                    ? $" | {totalMatchedCount} " +
                      (totalMatchedCount == 1 ? StringTable.Lookup(114323475) : StringTable.Lookup(114323458))
                    : string.Empty);
        }

        /// <summary>
        /// Gives 0 when there is no network; otherwise counts non-null overrides whose RouteNumber
        /// is a key of StaticRoutingDecisions.
        /// </summary>
        private static int CountActivePositionOverrides(IEnumerable<RoutePositionOverride> overrides, VISSIMNetwork network)
        {
            if (network == null)
            {
                return 0;
            }

            return overrides
                .Where(rule => rule != null)
                .Count(rule => network.StaticRoutingDecisions.ContainsKey(rule.RouteNumber));
        }

        /// <summary>
        /// Writes the label's content, colour and tooltip from the rule header, the source file
        /// info and the match count.
        /// </summary>
        private static void ShowSourceLabel(
            Label summaryLabel,
            string header,
            RoutingRuleSourceInfo sourceInfo,
            int currentMatchCount)
        {
            string sourcePath = sourceInfo?.FilePath ?? string.Empty;
            // "Built-in rule" applies only when there is no source path and the header starts with
            // "Link Closures:", which only the link closure call above produces; changing that
            // header text would stop this check from matching.
            bool isBuiltInRule = string.IsNullOrWhiteSpace(sourcePath) && header.StartsWith("Link Closures:", StringComparison.Ordinal);

            string sourceFileName = string.IsNullOrWhiteSpace(sourcePath)
                ? string.Empty
                : Path.GetFileName(sourcePath);

            // Appends the file name, not the full path, and the match segment only when the count
            // is positive; e.g. header "Required Throughlinks: 2 rules", a path ending in
            // rules.xlsx and 1 match give "Required Throughlinks: 2 rules | file name: rules.xlsx
            // | 1 " plus the singular lookup text.
            summaryLabel.Content =
                !isBuiltInRule
                    ? header +
                      (string.IsNullOrWhiteSpace(sourceFileName)
                          ? string.Empty
                          : " | file name: " + sourceFileName) +
                      (currentMatchCount > 0
                          ? $" | {currentMatchCount} " +
                            (currentMatchCount == 1 ? StringTable.Lookup(114323475) : StringTable.Lookup(114323458))
                          : string.Empty)
                    : "Built-in rule";

            // Colour depends only on the match count, so a built-in label still turns dark orange
            // when entries match.
            summaryLabel.Foreground = currentMatchCount > 0
                ? System.Windows.Media.Brushes.DarkOrange
                : System.Windows.Media.Brushes.DarkBlue;

            // Without a source path the tooltip is either the bare match note or cleared to null,
            // so an old path tooltip does not linger.
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                summaryLabel.ToolTip = currentMatchCount > 0 ? "VISSIM entries matched" : null;
            }
            else
            {
                // The import time is added only when ImportedAtUtc is not the default DateTime,
                // and is converted from UTC to local time before formatting.
                string cachedAtToolTip = sourceInfo.ImportedAtUtc != default(DateTime)
                    ? Environment.NewLine + "Imported: " +
                      sourceInfo.ImportedAtUtc.ToLocalTime().ToString(StringTable.Lookup(114323963))
                    : string.Empty;

                string matchCountToolTip = currentMatchCount > 0
                    ? Environment.NewLine + "VISSIM entries matched"
                    : string.Empty;

                summaryLabel.ToolTip = sourcePath + cachedAtToolTip + matchCountToolTip;
            }
        }

        /// <summary>
        /// The button's Tag names the rule set; a missing or non-string Tag gives null, which
        /// OpenRulesDialog ignores.
        /// </summary>
        private void OnViewRulesClicked(object sender, RoutedEventArgs e)
        {
            string ruleType = (sender as Button)?.Tag as string;
            OpenRulesDialog(ruleType);
        }

        /// <summary>
        /// Opens a modal, read-only preview of one rule set. Each case projects the rules into
        /// anonymous objects so that AutoGenerateColumns produces one column per projected
        /// property, and ToList takes a snapshot at open time. An unknown type returns before any
        /// window is built.
        /// </summary>
        private void OpenRulesDialog(string ruleType)
        {
            RoutingGenerationSettings routingSettings = document?.VHelperFile?.RoutingGenerationSettings;
            if (routingSettings == null || string.IsNullOrWhiteSpace(ruleType))
            {
                return;
            }

            string windowTitle;
            RoutingRuleSourceInfo sourceInfo;
            IEnumerable dataSource;

            switch (ruleType)
            {
                case "LinkClosure":
                    windowTitle = "Preview Link Closure Rules";
                    sourceInfo = routingSettings.LinkClosureSource;
                    dataSource = routingSettings.LinkClosureRules
                        .Select(rule => new
                        {
                            rule.LinkNumber,
                            rule.Lanes
                        })
                        .ToList();
                    break;
                case "RequiredLink":
                    windowTitle = "Preview Required Throughlink Rules";
                    sourceInfo = routingSettings.RequiredThroughLinkSource;
                    dataSource = routingSettings.RequiredThroughLinkRules
                        .Select(rule => new
                        {
                            rule.LinkNumber,
                            rule.RequiredThroughLinkNumber,
                            rule.UpstreamRouteSearchDistance
                        })
                        .ToList();
                    break;
                case "BeginPosition":
                    windowTitle = "Preview Begin Route Position Overrides";
                    sourceInfo = routingSettings.RouteStartPositionSource;
                    dataSource = routingSettings.RouteStartPositionOverrides
                        .Select(rule => new
                        {
                            rule.RouteNumber,
                            rule.NewBeginPositionOffset
                        })
                        .ToList();
                    break;
                case "EndPosition":
                    windowTitle = "Preview End Route Position Overrides";
                    sourceInfo = routingSettings.RouteEndPositionSource;
                    dataSource = routingSettings.RouteEndPositionOverrides
                        .Select(rule => new
                        {
                            rule.RouteNumber,
                            rule.NewBeginPositionOffset
                        })
                        .ToList();
                    break;
                case "DestinationOverride":
                    windowTitle = "Preview Destination Overrides";
                    sourceInfo = routingSettings.DestinationOverrideSource;
                    dataSource = routingSettings.DestinationOverrideRules
                        .Select(rule => new
                        {
                            rule.LinkNumber,
                            rule.OriginalDestLinkNumber,
                            rule.NewDestLinkNumber
                        })
                        .ToList();
                    break;
                default:
                    return;
            }

            // The source text is docked at the top and the button at the bottom; the grid is added
            // last so that it fills the remaining space, as a DockPanel's last child does by
            // default.
            var previewPanel = new DockPanel
            {
                Margin = new Thickness(10)
            };

            var sourceTextBlock = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(sourceInfo?.FilePath)
                    ? "No source file"
                    : sourceInfo.FilePath,
                TextWrapping = TextWrapping.Wrap,
                Foreground = System.Windows.Media.Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 8)
            };

            DockPanel.SetDock(sourceTextBlock, Dock.Top);
            previewPanel.Children.Add(sourceTextBlock);

            var closeButton = new Button
            {
                Content = "Close",
                MinWidth = 90,
                Padding = new Thickness(10, 4, 10, 4),
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 8, 0, 0)
            };

            DockPanel.SetDock(closeButton, Dock.Bottom);
            previewPanel.Children.Add(closeButton);

            var dataGrid = new DataGrid
            {
                AutoGenerateColumns = true,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Extended,
                ItemsSource = dataSource
            };

            previewPanel.Children.Add(dataGrid);

            // Owner plus CenterOwner centres the preview over this window and keeps it in front;
            // ShowInTaskbar false keeps it off the taskbar.
            var previewWindow = new Window
            {
                Owner = this,
                Title = windowTitle,
                Width = 720,
                Height = 450,
                MinWidth = 480,
                MinHeight = 300,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Content = previewPanel
            };

            // Wired before ShowDialog because ShowDialog does not return until the preview is
            // closed.
            closeButton.Click += (s, args) => previewWindow.Close();
            previewWindow.ShowDialog();
        }

        /// <summary>
        /// Maps the Tag to a display name, asks for confirmation, then replaces the chosen set with
        /// an empty sequence and a null source before refreshing the labels. Any answer other than
        /// Yes, including closing the box, leaves the rules as they are.
        /// </summary>
        private void OnClearRulesClicked(object sender, RoutedEventArgs e)
        {
            string ruleType = (sender as Button)?.Tag as string;
            RoutingGenerationSettings routingSettings = document?.VHelperFile?.RoutingGenerationSettings;
            if (routingSettings == null || string.IsNullOrWhiteSpace(ruleType))
            {
                return;
            }

            string ruleName;
            switch (ruleType)
            {
                case "LinkClosure":
                    ruleName = StringTable.Lookup(114324048);
                    break;
                case "RequiredLink":
                    ruleName = StringTable.Lookup(114324392);
                    break;
                case "BeginPosition":
                    ruleName = StringTable.Lookup(114324374);
                    break;
                case "EndPosition":
                    ruleName = StringTable.Lookup(114324465);
                    break;
                case "DestinationOverride":
                    ruleName = StringTable.Lookup(114324446);
                    break;
                default:
                    return;
            }

            if (MessageBox.Show(
                    this,
                    $"Clear all imported and in-session '{ruleName}' entries?",
                    VHelper.Properties.Settings.Default.Title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // Needs no default, because the first switch has already returned for unknown types.
            switch (ruleType)
            {
                case "LinkClosure":
                    routingSettings.ReplaceLinkClosureRules(Enumerable.Empty<LinkClosureRule>(), null);
                    break;
                case "RequiredLink":
                    routingSettings.ReplaceRequiredThroughLinkRules(Enumerable.Empty<RequiredThroughLinkRule>(), null);
                    break;
                case "BeginPosition":
                    routingSettings.ReplaceRouteStartPositionOverrides(Enumerable.Empty<RoutePositionOverride>(), null);
                    break;
                case "EndPosition":
                    routingSettings.ReplaceRouteEndPositionOverrides(Enumerable.Empty<RoutePositionOverride>(), null);
                    break;
                case "DestinationOverride":
                    routingSettings.ReplaceDestinationOverrideRules(Enumerable.Empty<DestinationOverrideRule>(), null);
                    break;
            }

            // Refreshes so that the labels and header reflect the replaced set straight away.
            RefreshRuleSummaries();
        }

        /// <summary>
        /// Only exactly 1 takes the singular: (1, "vehicle input", "vehicle inputs") gives "1
        /// vehicle input saved", while 0 gives "0 vehicle inputs saved".
        /// </summary>
        private static string FormatCount(int count, string singular, string plural)
        {
            return $"{count} " + (count == 1 ? singular : plural) + " saved";
        }

        /// <summary>
        /// For each key, filters the saved AutoGenerateExcelSources by exact ImportKey. A key with
        /// no saved entries gets one blank row. Otherwise the first non-blank File becomes the
        /// key's path, and each saved entry gets its own row filled with its worksheet name and
        /// range; two saved entries give two rows.
        /// </summary>
        private void LoadExcelSources()
        {
            foreach (string importKey in excelSourceKeys)
            {
                List<AutoGenerateExcelImportSettings> configuredImports =
                    document?.VHelperFile?.AutoGenerateExcelSources?
                        .Where(setting => string.Equals(setting.ImportKey, importKey, StringComparison.Ordinal))
                        .ToList() ?? new List<AutoGenerateExcelImportSettings>();

                if (configuredImports.Count == 0)
                {
                    AddExcelSourceRow(importKey);
                    continue;
                }

                // Entries for one key may name different files; only the first non-blank one is
                // kept and shown, or an empty string when none has a file.
                string savedPath = configuredImports.Select(setting => setting.File).FirstOrDefault(path => !string.IsNullOrWhiteSpace(path)) ?? string.Empty;
                selectedFiles[importKey] = savedPath;

                if (TryGetSourceControls(importKey, out TextBox pathTextBox, out StackPanel selectionPanel))
                {
                    pathTextBox.Text = savedPath;
                    pathTextBox.ToolTip = savedPath;
                }

                foreach (AutoGenerateExcelImportSettings configuredImport in configuredImports)
                {
                    ImportBinding selectionRow = AddExcelSourceRow(importKey);

                    // AddExcelSourceRow returns null when the key's controls are not found; the
                    // saved worksheet and range are then skipped.
                    if (selectionRow != null)
                    {
                        selectionRow.GetSelector().Text = configuredImport.WorksheetName ?? string.Empty;
                        selectionRow.GetInput().Text = configuredImport.RangeAddress ?? string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the import key from the Tag and returns early when the key has no controls. The
        /// dialog starts in the folder of the current path when that folder exists. Cancelling
        /// changes nothing; a picked file is stored, the cached sheets are dropped, the text box is
        /// updated, and LoadWorkbookSheets runs for the key.
        /// </summary>
        private void OnBrowseExcelClicked(object sender, RoutedEventArgs e)
        {
            string importKey = (sender as FrameworkElement)?.Tag as string;
            if (!TryGetSourceControls(importKey, out TextBox pathTextBox, out StackPanel selectionPanel))
            {
                return;
            }

            var dialog = new OpenFileDialog
            {
                Title = StringTable.Lookup(114324331),
                Filter = StringTable.Lookup(114324306),
                CheckFileExists = true,
                Multiselect = false
            };

            string currentPath = ResolveFilePath(importKey);
            if (!string.IsNullOrWhiteSpace(currentPath))
            {
                string directory = Path.GetDirectoryName(currentPath);
                if (Directory.Exists(directory))
                {
                    dialog.InitialDirectory = directory;
                }
            }

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            selectedFiles[importKey] = dialog.FileName;
            // Removed before LoadWorkbookSheets runs, so the sheet names of the previously chosen
            // file cannot be reused for the new one.
            sheetNames.Remove(importKey);
            pathTextBox.Text = dialog.FileName;
            pathTextBox.ToolTip = dialog.FileName;
            LoadWorkbookSheets(importKey, true);
        }

        private void OnExcelRowAddClicked(object sender, RoutedEventArgs e)
        {
            string importKey = (sender as FrameworkElement)?.Tag as string;
            AddExcelSourceRow(importKey);
        }

        /// <summary>
        /// Builds one row as a three-column grid: a star-width editable worksheet combo box, a
        /// 120-wide range box and an auto-width remove button. An ImportBinding holds the key and
        /// the four controls. The row is registered under its key, with the list created on first
        /// use, and then its combo box is filled and the remove state of every row of that key is
        /// re-evaluated. Returns null when the key has no controls.
        /// </summary>
        private ImportBinding AddExcelSourceRow(string importKey)
        {
            if (!TryGetSourceControls(importKey, out TextBox pathTextBox, out StackPanel selectionPanel))
            {
                return null;
            }

            var rowGrid = new Grid();
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var worksheetComboBox = new ComboBox
            {
                Margin = new Thickness(2),
                IsEditable = true,
                IsTextSearchEnabled = true,
                Tag = importKey,
                ToolTip = StringTable.Lookup(114324634)
            };
            // Hooked to DropDownOpened, so OnComboBoxLoaded runs each time the list opens, not
            // once at load.
            worksheetComboBox.DropDownOpened += OnComboBoxLoaded;

            var rangeTextBox = new TextBox
            {
                Margin = new Thickness(2),
                ToolTip = ResolveFileKey(importKey)
            };
            // The combo box has no column set, so it stays in column 0.
            Grid.SetColumn(rangeTextBox, 1);

            var removeButton = new Button
            {
                Content = StringTable.Lookup(114324687),
                Tag = importKey,
                Style = FindResource(StringTable.Lookup(114324690)) as Style
            };
            removeButton.Click += OnRemoveExcelRowClicked;
            Grid.SetColumn(removeButton, 2);

            var selectionRow = new ImportBinding();
            selectionRow.SetKey(importKey);
            selectionRow.SetLayout(rowGrid);
            selectionRow.SetSelector(worksheetComboBox);
            selectionRow.SetInput(rangeTextBox);
            selectionRow.SetAction(removeButton);
            // OnRemoveExcelRowClicked finds its row through this DataContext; without it the click
            // does nothing.
            removeButton.DataContext = selectionRow;

            rowGrid.Children.Add(worksheetComboBox);
            rowGrid.Children.Add(rangeTextBox);
            rowGrid.Children.Add(removeButton);
            selectionPanel.Children.Add(rowGrid);

            if (!importBindings.TryGetValue(importKey, out List<ImportBinding> rows))
            {
                rows = new List<ImportBinding>();
                importBindings[importKey] = rows;
            }

            rows.Add(selectionRow);
            RefreshSheetCombo(importKey, worksheetComboBox, true);
            // Adding a second row also enables the first row's remove button, since the state is
            // applied to every row of the key.
            UpdateRowRemoveState(importKey);
            return selectionRow;
        }

        /// <summary>
        /// Refuses to remove the last row of a key, or a row whose key has no list. Asks for
        /// confirmation, with No as the default, only when the range text is not blank; blank rows
        /// are removed without a prompt. Removing one of two rows leaves one row whose remove
        /// button is then disabled.
        /// </summary>
        private void OnRemoveExcelRowClicked(object sender, RoutedEventArgs e)
        {
            ImportBinding selectionRow = (sender as Button)?.DataContext as ImportBinding;
            if (selectionRow == null)
            {
                return;
            }

            if (!importBindings.TryGetValue(selectionRow.GetKey(), out List<ImportBinding> rows) || rows.Count <= 1)
            {
                return;
            }

            string rangeText = selectionRow.GetInput().Text?.Trim();
            if (!string.IsNullOrWhiteSpace(rangeText))
            {
                string worksheetText = selectionRow.GetSelector().Text?.Trim();
                // A blank worksheet gives just the range; otherwise the worksheet and range are
                // joined with two looked-up fragments.
                string description = string.IsNullOrWhiteSpace(worksheetText)
                    ? rangeText
                    : StringTable.Lookup(114327055) + worksheetText + StringTable.Lookup(114327063) + rangeText;

                if (MessageBox.Show(
                        this,
                        StringTable.Lookup(114324542) + description + "' entries?",
                        StringTable.Lookup(114324505),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Looked up only after confirmation; if the key's panel is not found, the row stays in
            // both the panel and the list.
            if (!TryGetSourceControls(selectionRow.GetKey(), out TextBox pathTextBox, out StackPanel selectionPanel))
            {
                return;
            }

            // The grid and the binding are removed together so the list count keeps matching the
            // visible rows that UpdateRowRemoveState relies on.
            selectionPanel.Children.Remove(selectionRow.GetLayout());
            rows.Remove(selectionRow);
            UpdateRowRemoveState(selectionRow.GetKey());
        }

        /// <summary>
        /// Enables every remove button of the key when it has more than one row and disables them
        /// when it has one; a key with no list is left alone.
        /// </summary>
        private void UpdateRowRemoveState(string importKey)
        {
            if (!importBindings.TryGetValue(importKey, out List<ImportBinding> rows))
            {
                return;
            }

            bool canRemove = rows.Count > 1;
            foreach (ImportBinding selectionRow in rows)
            {
                selectionRow.GetAction().IsEnabled = canRemove;
            }
        }
    }
}
