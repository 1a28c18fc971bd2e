/*
 * Code-behind for a tabbed window that edits one NetworkSession. It imports vehicle compositions,
 * vehicle inputs and routing decisions into the current network, keeps a grid of replacement
 * rules, loads and clears five kinds of routing-generation overrides, and parses or validates
 * pasted import and export text. Nearly every action builds a fresh RouteBuilder3 over the
 * session's current network and helper file, then reports the result through the MessageService
 * bound to this window. The same guards run before work: a loaded network, no running simulation,
 * no running route calculation, and the ShutdownHelper throttle. Long route imports run on the
 * thread pool inside RunRouteBuilderAsync, which registers a RouteCalculation task in the
 * session's lookup table. Spreadsheet picker settings, view state and the state of unsaved rules
 * are dealt with when the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class RoutingSettingsWindow : Window
    {
        /// <summary>
        /// Session this window edits. The constructor throws on null, so every later GetSession()
        /// call can use it without a check.
        /// </summary>
        private readonly NetworkSession _session;
        private readonly IViewHost _viewHost;
        /// <summary>
        /// Message sink built over this window. Imports, rule application and report display send
        /// their results here instead of opening their own dialogs.
        /// </summary>
        private readonly MessageService _messages;
        /// <summary>
        /// The row item and its ConfigSignature, captured at BeginningEdit and compared at
        /// CellEditEnding to decide whether a commit really changed the rule. Both are cleared
        /// after each edit ends.
        /// </summary>
        private ReplacementRule _inputBeforeEditing;
        private string _inputBeforeEditingSignature;

        /// <summary>
        /// Rule list behind RulesGrid, reached through the Rules tab's DataContext. Validation,
        /// apply, compute and the CSV save all read it directly.
        /// </summary>
        private readonly SegmentCollection _cfg = new SegmentCollection();
        /// <summary>
        /// True when the rule list may differ from what was last saved, or from what was loaded
        /// into an empty grid. Window_Closing checks it to offer a save.
        /// </summary>
        private bool _dirty = false;

        /// <summary>
        /// Order matters here. InitializeComponent must run before any named control is touched,
        /// and LoadExcelSources fills the three FileRangePickers, which only exist after it. The
        /// refresh calls then fill the summary texts before the window is first shown.
        /// </summary>
        internal RoutingSettingsWindow(NetworkSession session, IViewHost viewHost)
        {
            this._session = session ?? throw new ArgumentNullException(nameof(session));
            this._viewHost = viewHost ?? throw new ArgumentNullException(nameof(viewHost));
            this._messages = new MessageService(this);

            InitializeComponent();

            RulesTab.DataContext = _cfg;
            this.LoadExcelSources();
            this.RefreshNetworkSummary();
            this.RefreshRoutingGenerationMetadata();

            // Lets the session close this window when its item closes or changes. The matching
            // removal is in Window_Closed.
            this.GetSession().AddItemChangedHandler(this.Session_ItemChanged);
            this.Closed += this.Window_Closed;
        }

        /// <summary>
        /// One entry per override kind, matched to the XAML buttons through their Tag, which holds
        /// the Kind name. Each entry reads its own list from RoutingGenerationSettings through
        /// lambdas, so the label refresh, the details viewer and the clear action share one code
        /// path. Every lambda tolerates null settings except RefreshMethod, whose callers check for
        /// null first.
        /// </summary>
        private static readonly RoutingRuleDefinition[] _routingGenerationRefreshTargets =
        {
            new RoutingRuleDefinition
            {
                // In every entry, GetReferenceCount counts rules that name a link ID missing from
                // the network, not rules that match. A RequiredThroughLinks rule is counted once
                // if any of its three IDs is missing, and a DestinationOverrides rule if either of
                // its two is. Null rules are never counted.
                Kind = OverrideKind.LinkClosures,
                DialogTitle = LocalizedStrings.GetString(1924540594),
                DetailsTitle = LocalizedStrings.GetString(1924540569),
                FriendlyMessage = LocalizedStrings.GetString(1924540554),
                Label = window => window.ImportedLabel,
                GetMetadata = settings => settings?.LinkClosureSource ?? new RoutingRuleSourceInfo(),
                RuleCount = settings => settings?.LinkClosureRules.Count ?? 0,
                HeaderText = settings => "Link Closures",
                GetReferenceCount = CountMissingClosureLinks,
                GetRows = settings => settings?.LinkClosureRules
                                            ?? Array.Empty<LinkClosureRule>() as IEnumerable,
                RefreshMethod = settings => settings.LinkClosureRules.Clear()
            },
            new RoutingRuleDefinition
            {
                Kind = OverrideKind.RequiredThroughLinks,
                DialogTitle = LocalizedStrings.GetString(1924540642),
                DetailsTitle = LocalizedStrings.GetString(1924540470),
                FriendlyMessage = LocalizedStrings.GetString(1924540437),
                Label = window => window.CountLabel,
                GetMetadata = settings => settings?.RequiredThroughLinkSource ?? new RoutingRuleSourceInfo(),
                RuleCount = settings => settings?.RequiredThroughLinkRules.Count ?? 0,
                HeaderText = settings => "Required-through Links",
                GetReferenceCount = (settings, network) => settings?.RequiredThroughLinkRules.Count(rule
                                                         => rule != null
                                                         && (!AutogenerateReferencesLink(network, rule.RequiredLinkId)
                                                         || !AutogenerateReferencesLink(network, rule.OriginLinkId)
                                                         || !AutogenerateReferencesLink(network, rule.DestinationLinkId)))
                                                     ?? 0,
                GetRows = settings => settings?.RequiredThroughLinkRules
                                            ?? Array.Empty<RequiredThroughLinkRule>() as IEnumerable,
                RefreshMethod = settings => settings.RequiredThroughLinkRules.Clear()
            },
            new RoutingRuleDefinition
            {
                Kind = OverrideKind.RouteStartDistances,
                DialogTitle = LocalizedStrings.GetString(1924540535),
                DetailsTitle = LocalizedStrings.GetString(1924540506),
                FriendlyMessage = LocalizedStrings.GetString(1924540833),
                Label = window => window.OverrideLabel,
                GetMetadata = settings => settings?.RouteStartPositionSource ?? new RoutingRuleSourceInfo(),
                RuleCount = settings => settings?.RouteStartPositionOverrides.Count ?? 0,
                HeaderText = settings => "Start Distances",
                GetReferenceCount = (settings, network) => settings == null ? 0 : CountReferencedEntries(settings.RouteStartPositionOverrides, network),
                GetRows = settings => settings?.RouteStartPositionOverrides
                                            ?? Array.Empty<RoutePositionOverride>() as IEnumerable,
                RefreshMethod = settings => settings.RouteStartPositionOverrides.Clear()
            },
            new RoutingRuleDefinition
            {
                Kind = OverrideKind.RouteEndDistances,
                DialogTitle = LocalizedStrings.GetString(1924540812),
                DetailsTitle = LocalizedStrings.GetString(1924540881),
                FriendlyMessage = LocalizedStrings.GetString(1924540722),
                Label = window => window.StartLabel,
                GetMetadata = settings => settings?.RouteEndPositionSource ?? new RoutingRuleSourceInfo(),
                RuleCount = settings => settings?.RouteEndPositionOverrides.Count ?? 0,
                HeaderText = settings => "End Distances",
                GetReferenceCount = (settings, network) => settings == null ? 0 : CountReferencedEntries(settings.RouteEndPositionOverrides, network),
                GetRows = settings => settings?.RouteEndPositionOverrides
                                            ?? Array.Empty<RoutePositionOverride>() as IEnumerable,
                RefreshMethod = settings => settings.RouteEndPositionOverrides.Clear()
            },
            new RoutingRuleDefinition
            {
                Kind = OverrideKind.DestinationOverrides,
                DialogTitle = LocalizedStrings.GetString(1924540703),
                DetailsTitle = LocalizedStrings.GetString(1924540780),
                FriendlyMessage = LocalizedStrings.GetString(1924540742),
                Label = window => window.EndLabel,
                GetMetadata = settings => settings?.DestinationOverrideSource ?? new RoutingRuleSourceInfo(),
                RuleCount = settings => settings?.DestinationOverrideRules.Count ?? 0,
                HeaderText = settings => "Destinations",
                GetReferenceCount = CountMissingDestinationLinks,
                GetRows = settings => settings?.DestinationOverrideRules
                                            ?? Array.Empty<DestinationOverrideRule>() as IEnumerable,
                RefreshMethod = settings => settings.DestinationOverrideRules.Clear()
            }
        };

        /// <summary>
        /// Writes the count, a space, then the singular word only when the count is exactly 1. So 1
        /// gives "1 rule", while 0 and 3 both take the plural: "0 rules", "3 rules".
        /// </summary>
        private static string AutoGeneratedPlural(int count, string singular, string plural)
        {
            return string.Format("{0} ", count) + (count == 1 ? singular : plural);
        }

        /// <summary>
        /// True when the ID is a key of LinkConnectorsDict. Callers negate it to find rules that
        /// point outside the network. It needs a non-null network, and
        /// RefreshRoutingGenerationMetadata only calls through here when one is loaded.
        /// </summary>
        private static bool AutogenerateReferencesLink(VISSIMNetwork network, long linkId)
        {
            return network.LinkConnectorsDict.ContainsKey(linkId);
        }

        /// <summary>
        /// Skips null rows, then counts rows whose LinkId is missing. For example, rows for links
        /// 5, 7 and a null row, with only link 5 in the network, give 1.
        /// </summary>
        private static int CountReferencedEntries(IEnumerable<RoutePositionOverride> rows, VISSIMNetwork network)
        {
            return rows.Where(row => row != null).Count(row => !AutogenerateReferencesLink(network, row.LinkId));
        }

        /// <summary>
        /// Maps a clicked button to its definition by comparing its Tag with Kind.ToString(). A
        /// sender without a string Tag, or a Tag that names no kind, yields null, and every caller
        /// then returns without doing anything.
        /// </summary>
        private static RoutingRuleDefinition GetRefreshTarget(object sender)
        {
            string tag = (sender as FrameworkElement)?.Tag as string;
            return _routingGenerationRefreshTargets.FirstOrDefault(item => item.Kind.ToString() == tag);
        }

        /// <summary>
        /// Rewrites the five override labels and the expander header from the helper file's
        /// RoutingGenerationSettings. With no settings it returns at once and leaves the old text
        /// in place. With no network, all missing-link counts are zero. Example: 3 link closures
        /// and 2 destinations, one of them on a missing link, give totalCount 5 with the plural
        /// suffix and totalReferenced 1 with the singular suffix.
        /// </summary>
        private void RefreshRoutingGenerationMetadata()
        {
            RoutingGenerationSettings settings = this.GetSession().GetHelperFile().RoutingGenerationSettings;
            if (settings == null) return;

            VISSIMNetwork network = this.GetCurrentNetwork();
            int totalCount = 0;
            int totalReferenced = 0;
            foreach (RoutingRuleDefinition target in _routingGenerationRefreshTargets)
            {
                // The per-kind missing-link count is zero when no network is loaded, because the
                // lookup needs the network's LinkConnectorsDict.
                int referencedCount = network == null ? 0 : target.GetReferenceCount(settings, network);
                SetAutoGenerateMetadata(
                    target.Label(this),
                    target.HeaderText(settings),
                    target.GetMetadata(settings),
                    referencedCount);
                // totalCount adds every rule of every kind; totalReferenced adds only the rules on
                // missing links.
                totalCount += target.RuleCount(settings);
                totalReferenced += referencedCount;
            }

            // The header is the base text, followed by either the empty-state text or the
            // formatted total with its singular or plural suffix. A missing-link part is added
            // only when at least one rule points outside the network.
            SummaryExpander.Header =
                LocalizedStrings.GetString(1924541078)
                + (totalCount == 0
                    ? LocalizedStrings.GetString(1924541129)
                    : string.Format(LocalizedStrings.GetString(1924541157), totalCount)
                      + (totalCount == 1 ? LocalizedStrings.GetString(1924541124) : LocalizedStrings.GetString(1924541136)))
                + (totalReferenced > 0
                    ? string.Format(LocalizedStrings.GetString(1924540967), totalReferenced)
                      + (totalReferenced == 1 ? LocalizedStrings.GetString(1924540935) : LocalizedStrings.GetString(1924540950))
                    : string.Empty);
        }

        /// <summary>
        /// Fills one override label. The content is the short name, then the loaded file's name
        /// when a path is stored, then a missing-link count when it is above zero. isLoaded is
        /// false only when there is no file path and shortName begins with "(No "; in that case a
        /// fixed localized text is shown instead. The color and the tooltip carry the same
        /// missing-link warning.
        /// </summary>
        private static void SetAutoGenerateMetadata(Label label, string shortName, RoutingRuleSourceInfo metadata, int referenceCount)
        {
            string filePath = metadata?.FilePath ?? string.Empty;
            bool isLoaded = !string.IsNullOrWhiteSpace(filePath) || !shortName.StartsWith("(No ", StringComparison.Ordinal);
            string fileName = string.IsNullOrWhiteSpace(filePath) ? string.Empty : Path.GetFileName(filePath);
            label.Content = isLoaded
                ? shortName
                  + (string.IsNullOrWhiteSpace(fileName) ? string.Empty : LocalizedStrings.GetString(1924540292) + fileName)
                  + (referenceCount > 0
                      ? string.Format(LocalizedStrings.GetString(1924540967), referenceCount)
                        + (referenceCount == 1 ? LocalizedStrings.GetString(1924540935) : LocalizedStrings.GetString(1924540950))
                      : string.Empty)
                : LocalizedStrings.GetString(1924541052);
            // Dark orange flags at least one rule on a missing link; dark blue is the normal
            // state.
            label.Foreground = referenceCount > 0 ? Brushes.DarkOrange : Brushes.DarkBlue;
            // Without a path, the tooltip is just the warning, or null so no tooltip appears. With
            // a path, it shows the full path, then the import time in local short format when
            // ImportedAtUtc is not the default DateTime, then the warning on its own line.
            label.ToolTip = string.IsNullOrWhiteSpace(filePath)
                ? (referenceCount > 0 ? "At least one rule references a link ID that is not in the current network." : null)
                : filePath + (metadata.ImportedAtUtc != default(DateTime)
                       ? Environment.NewLine + "Imported (UTC): " + metadata.ImportedAtUtc.ToLocalTime().ToString("g")
                       : string.Empty)
                       + (referenceCount > 0
                       ? Environment.NewLine + "At least one rule references a link ID that is not in the current network."
                       : string.Empty);
        }

        /// <summary>
        /// Load button handler. It needs a loaded network, asks for a *.json file and applies it to
        /// the settings for the clicked kind. Only a successful import refreshes the labels. After
        /// that, if a storyboard resource is found under the localized key, it is played on that
        /// kind's label.
        /// </summary>
        private void LoadRoutingGenerationSpreadsheet(object sender, RoutedEventArgs e)
        {
            RoutingRuleDefinition target = GetRefreshTarget(sender);
            if (target == null) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;

            string file = FileDialogs.PickFile(target.DialogTitle, "*.json");
            if (file != null && this.ImportRoutingRules(target.Kind, file))
            {
                this.RefreshRoutingGenerationMetadata();
                var storyboard = this.TryFindResource(LocalizedStrings.GetString(1924541311)) as Storyboard;
                if (storyboard != null)
                {
                    target.Label(this).BeginStoryboard(storyboard);
                }
            }
        }

        /// <summary>
        /// Wraps FileLineReader.ApplyOverrides so that any exception is shown with the kind's
        /// description and reported as false. The caller then skips its refresh.
        /// </summary>
        private bool ImportRoutingRules(OverrideKind kind, string file)
        {
            try
            {
                FileLineReader.ApplyOverrides(kind, file, this.GetSession().GetHelperFile().RoutingGenerationSettings);
                return true;
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, FileLineReader.DescribeOverrideKind(kind), ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a modal, read-only grid of every stored row for the clicked kind, with columns
        /// generated from the row type. The stored file path, or "(Nothing loaded)", sits above the
        /// grid, and a Close button sits below it.
        /// </summary>
        private void ViewRoutingGenerationDetails(object sender, RoutedEventArgs e)
        {
            RoutingGenerationSettings settings = this.GetSession().GetHelperFile().RoutingGenerationSettings;
            RoutingRuleDefinition target = GetRefreshTarget(sender);
            if (settings == null || target == null) return;

            var metadata = target.GetMetadata(settings);

            // The grid shows the complete underlying rule list, not only the subset matched against
            // the current VISSIMNetwork. This keeps stale source rows visible instead of hiding them.
            var panel = new DockPanel { Margin = new Thickness(10) };
            var fileName = new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(metadata?.FilePath) ? "(Nothing loaded)" : metadata.FilePath,
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 8)
            };
            // The top and bottom children are added before the grid. As the DockPanel's last
            // child, the grid then fills the space left between them.
            DockPanel.SetDock(fileName, Dock.Top);
            panel.Children.Add(fileName);

            var close = new Button
            {
                Content = "Close",
                MinWidth = 90,
                Padding = new Thickness(10, 4, 10, 4),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 8, 0, 0)
            };
            DockPanel.SetDock(close, Dock.Bottom);
            panel.Children.Add(close);

            // Bound directly to the list from GetRows. IsReadOnly and the disabled add and delete
            // options keep the viewer from editing it.
            var grid = new DataGrid
            {
                AutoGenerateColumns = true,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Extended,
                ItemsSource = target.GetRows(settings)
            };
            panel.Children.Add(grid);

            // Owned by this window and centered on it. ShowDialog below keeps this window blocked
            // until the details window closes.
            var detailsWindow = new Window
            {
                Owner = this,
                Title = target.DetailsTitle,
                Width = 720,
                Height = 450,
                MinWidth = 480,
                MinHeight = 300,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Content = panel
            };
            // The Close button only closes the details window. Nothing in the settings is touched
            // by viewing.
            close.Click += (s, args) => detailsWindow.Close();
            detailsWindow.ShowDialog();
        }

        /// <summary>
        /// Clear button handler. After a yes/no confirmation built from the kind's FriendlyMessage,
        /// RefreshMethod calls Clear on that kind's rule list and the labels are rebuilt. The
        /// source metadata that GetMetadata returns is not touched by RefreshMethod.
        /// </summary>
        private void RefreshOneRoutingGenerationSpreadsheet(object sender, RoutedEventArgs e)
        {
            RoutingGenerationSettings settings = this.GetSession().GetHelperFile().RoutingGenerationSettings;
            RoutingRuleDefinition target = GetRefreshTarget(sender);
            if (settings == null || target == null) return;
            if (!MessageDialogs.ConfirmYesNo(this, LocalizedStrings.GetString(1924541631) + target.FriendlyMessage + "?"))
            {
                return;
            }

            target.RefreshMethod(settings);
            this.RefreshRoutingGenerationMetadata();
        }

        internal NetworkSession GetSession()
        {
            return this._session;
        }

        internal IViewHost GetProjectContext()
        {
            return this._viewHost;
        }

        /// <summary>
        /// Pairs each spreadsheet picker with the localized key stored as SourceKey in
        /// AutoGenerateExcelSources. Load and save both go through this list, so the keys they use
        /// always agree.
        /// </summary>
        private IEnumerable<KeyValuePair<string, FileRangePicker>> GetExcelSourcePickers()
        {
            return new[]
            {
                new KeyValuePair<string, FileRangePicker>(LocalizedStrings.GetString(1924541596), CompositionPathBox),
                new KeyValuePair<string, FileRangePicker>(LocalizedStrings.GetString(1924541686), VehicleInputsPathBox),
                new KeyValuePair<string, FileRangePicker>(LocalizedStrings.GetString(1924541666), InputsPathBox)
            };
        }

        /// <summary>
        /// Restores each picker from the helper file. All saved entries with the picker's key are
        /// gathered. The first non-empty FilePath becomes the file, and every entry adds a
        /// (worksheet, range) pair. A null source list gives an empty path and no ranges.
        /// </summary>
        private void LoadExcelSources()
        {
            foreach (KeyValuePair<string, FileRangePicker> pair in this.GetExcelSourcePickers())
            {
                List<AutoGenerateExcelImportSettings> sources = this.GetSession().GetHelperFile().AutoGenerateExcelSources?
                    .Where(source => source.SourceKey == pair.Key)
                    .ToList()
                    ?? new List<AutoGenerateExcelImportSettings>();
                string filePath = sources
                    .Select(source => source.FilePath)
                    .FirstOrDefault(path => !string.IsNullOrEmpty(path))
                    ?? string.Empty;
                // An entry written for a picker that had no ranges has no worksheet or range, so
                // it also arrives here as a pair of nulls.
                pair.Value.ApplyRanges(filePath, sources
                    .Select(source => Tuple.Create(source.WorksheetName, source.RangeAddress))
                    .ToList());
            }
        }

        /// <summary>
        /// Rebuilds the helper file's source list from the pickers' current state, one entry per
        /// range. A picker with no ranges still gets one entry holding its file path, so the path
        /// survives the next LoadExcelSources. Example: a composition picker with ranges on
        /// worksheets Sheet1 and Sheet2 writes two entries that share the key and the path.
        /// </summary>
        private void SaveExcelSources()
        {
            var sources = new List<AutoGenerateExcelImportSettings>();
            foreach (KeyValuePair<string, FileRangePicker> pair in this.GetExcelSourcePickers())
            {
                string filePath = pair.Value.GetFilePath();
                IReadOnlyList<Tuple<string, string>> ranges = pair.Value.GetRanges();
                if (ranges.Count == 0)
                {
                    sources.Add(new AutoGenerateExcelImportSettings { SourceKey = pair.Key, FilePath = filePath });
                }
                else
                {
                    foreach (Tuple<string, string> range in ranges)
                    {
                        sources.Add(new AutoGenerateExcelImportSettings
                        {
                            SourceKey = pair.Key,
                            FilePath = filePath,
                            WorksheetName = range.Item1,
                            RangeAddress = range.Item2
                        });
                    }
                }
            }
            // Assigning a new list replaces the old one, so entries whose key is not returned by
            // GetExcelSourcePickers are dropped.
            this.GetSession().GetHelperFile().AutoGenerateExcelSources = sources;
        }

        /// <summary>
        /// Reads the picker's file and ranges and turns each range into a SpreadsheetSource. When
        /// the picker reports failure, sources stays null and false is returned. On success the
        /// picker state is saved first, so the stored ranges are the ones the import is about to
        /// use.
        /// </summary>
        private bool TryGetSources(FileRangePicker picker, out List<SpreadsheetSource> sources)
        {
            sources = null;
            if (!picker.TryReadRanges(out string filePath, out List<Tuple<string, string>> ranges))
            {
                return false;
            }

            this.SaveExcelSources();
            sources = ranges.Select(range => SpreadsheetSource.ForRange(filePath, range.Item1, range.Item2)).ToList();
            return true;
        }

        private VISSIMNetwork GetCurrentNetwork()
        {
            return this.GetSession().GetNetwork();
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the window closes when the item is Closed, or when
        /// it is Changed and no longer active.
        /// </summary>
        private void Session_ItemChanged(object sender, ChangeEventArgs e)
        {
            if (e.GetItem() == CalcState.Closed || e.GetItem() == CalcState.Modified && !e.GetIsActive())
            {
                Close();
            }
        }

        /// <summary>
        /// True while the session's lookup table reports TaskKind.RouteCalculation as active.
        /// RunRouteBuilderAsync registers that kind for the length of each route import.
        /// </summary>
        private bool IsRouteCalculationRunning()
        {
            return this.GetSession().GetLookupTable().ContainsState(TaskKind.RouteCalculation);
        }

        /// <summary>
        /// Refreshes both summaries each time the window is activated, except while a route
        /// calculation runs. RunRouteBuilderAsync refreshes the network summary itself when it
        /// finishes.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (this.IsRouteCalculationRunning()) return;

            this.RefreshNetworkSummary();
            this.RefreshRoutingGenerationMetadata();
        }

        /// <summary>
        /// Writes the three count lines and enables each Delete All button only when there is
        /// something to delete. With no network, all three lines get the same text and every delete
        /// button is disabled. Example: 2 decisions holding 3 and 4 routes give "2 " with the
        /// plural decision word, then the formatted 7 with the plural route word.
        /// </summary>
        private void RefreshNetworkSummary()
        {
            VISSIMNetwork network = this.GetCurrentNetwork();
            if (network == null)
            {
                CompositionSummaryText.Text = LocalizedStrings.GetString(1924541662);
                InputSummaryText.Text = LocalizedStrings.GetString(1924541662);
                DecisionSummaryText.Text = LocalizedStrings.GetString(1924541662);
                DeleteCompositionsButton.IsEnabled = false;
                DeleteInputsButton.IsEnabled = false;
                DeleteDecisionsButton.IsEnabled = false;
                return;
            }

            int compositionCount = network.VehicleCompositions.Count;
            int inputCount = network.GetVehicleInputCount();
            int decisionCount = network.StaticRoutingDecisions.Count;
            // The route count is the sum of Routes.Count over all static routing decisions, not
            // the number of decisions.
            int routeCount = network.StaticRoutingDecisions.Values.Sum(decision => decision.Routes.Count);

            CompositionSummaryText.Text = Inflect(compositionCount, LocalizedStrings.GetString(1924541494), LocalizedStrings.GetString(1924541472));
            InputSummaryText.Text = Inflect(inputCount, LocalizedStrings.GetString(1924541469), LocalizedStrings.GetString(1924541449));
            DecisionSummaryText.Text = string.Format("{0} ", decisionCount)
                + (decisionCount == 1 ? LocalizedStrings.GetString(1924541524) : LocalizedStrings.GetString(1924541540))
                + string.Format(LocalizedStrings.GetString(1924540967), routeCount)
                + (routeCount == 1 ? LocalizedStrings.GetString(1924541512) : LocalizedStrings.GetString(1924541509));
            DeleteCompositionsButton.IsEnabled = compositionCount > 0;
            DeleteInputsButton.IsEnabled = inputCount > 0;
            DeleteDecisionsButton.IsEnabled = decisionCount > 0;
        }

        /// <summary>
        /// Gets a sentence with the correct plural/singular form.
        /// </summary>
        private static string Inflect(int n, string singular, string plural)
        {
            return string.Format("{0} ", n) + (n == 1 ? singular : plural) + ".";
        }

        /// <summary>
        /// Appends an empty rule whose VehicleClass gets a localized default, selects it and opens
        /// its first cell for editing. Find and ReplaceWith start empty, so validation rejects the
        /// rule until both are filled.
        /// </summary>
        private void AddRule_Click(object sender, RoutedEventArgs e)
        {
            var rule = new ReplacementRule(string.Empty, string.Empty, LocalizedStrings.GetString(1924541870), string.Empty);
            this._cfg.Add(rule);
            this._dirty = true;
            this.RulesGrid.SelectedItem = rule;
            this.RulesGrid.ScrollIntoView(rule);
            // Deferred to Background priority so the grid has created the new row before
            // CurrentCell is set and BeginEdit starts.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.RulesGrid.CurrentCell = new DataGridCellInfo(rule, this.RulesGrid.Columns[0]);
                this.RulesGrid.BeginEdit();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Adds a rule read from a file, unless Find, ReplaceWith or VehicleClass is empty, in
        /// which case it is dropped without a message. A rule that matches an existing one on those
        /// three fields, compared exactly and untrimmed, is not added, and an info message is shown
        /// for each such duplicate. It leaves _dirty to the caller.
        /// </summary>
        private void AddRuleIfNew(string find, string replaceWith, string vehicleClass, string comments)
        {
            if (string.IsNullOrEmpty(find) || string.IsNullOrEmpty(replaceWith) || string.IsNullOrEmpty(vehicleClass)) return;

            var rule = new ReplacementRule(find, replaceWith, vehicleClass, comments);
            bool isNew = this._cfg.FirstOrDefault(item =>
                item.Find == find && item.ReplaceWith == replaceWith && item.VehicleClass == vehicleClass) == null;
            if (isNew)
            {
                this._cfg.Add(rule);
            }
            else
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924541846));
            }
        }

        /// <summary>
        /// Commits a pending cell edit and then its row, so the bound rule holds what the user
        /// typed before it is checked or saved.
        /// </summary>
        private void CommitSubstitutionRuleGrid()
        {
            this.RulesGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            this.RulesGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Checks every rule before it is applied, computed or saved. It stops at the first rule
        /// with a blank Find, ReplaceWith or VehicleClass, or at the first repeat of an earlier
        /// key. It then selects and scrolls to that row, shows its 1-based number and returns
        /// false. Committing first means the check sees a cell that is still being edited.
        /// </summary>
        private bool SubstitutionRuleGridValidate()
        {
            this.CommitSubstitutionRuleGrid();

            var uniqueRows = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Null entries also advance the counter, so the number shown matches the row's
            // position in the list.
            int row = 1;
            foreach (ReplacementRule item in this._cfg)
            {
                // Skip blank added row
                if (item == null)
                {
                    row++;
                }
                else
                {
                    // Required values
                    if (string.IsNullOrWhiteSpace(item.Find) || string.IsNullOrWhiteSpace(item.ReplaceWith)
                        || string.IsNullOrWhiteSpace(item.VehicleClass))
                    {
                        // Highlight the row to correct
                        this.RulesGrid.SelectedItem = item;
                        this.RulesGrid.ScrollIntoView(item);
                        MessageDialogs.ShowInfo(this,
                            string.Format("Row {0} is missing a value for either Find, ReplaceWith, or VehicleClass.", row)
                            + "All rows must have values for those three columns.");
                        return false;
                    }

                    // Check for duplicate values
                    var key = item.Find.Trim() + "|" + item.ReplaceWith.Trim() + "|" + item.VehicleClass.Trim();
                    // Keys are trimmed and compared ignoring case, so " 12" and "12" with the same
                    // other two fields count as duplicates. AddRuleIfNew compares without
                    // trimming, so such pairs can come in from a file and are caught here.
                    if (!uniqueRows.Add(key))
                    {
                        // Highlight the row to correct
                        this.RulesGrid.SelectedItem = item;
                        this.RulesGrid.ScrollIntoView(item);
                        MessageDialogs.ShowInfo(this,
                            string.Format("Row {0} duplicates an earlier row. ", row)
                            + "Each row must be unique for the combination of the Find, ReplaceWith, and VehicleClass columns.");
                        return false;
                    }
                    row++;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the selected rules after a confirmation whose default is No. With nothing
        /// selected, nothing happens. Afterwards the rules are marked dirty and CfgGrid_Updated is
        /// called.
        /// </summary>
        private void DeleteSelectedCfgRows(object sender, RoutedEventArgs e)
        {
            // Copied to a list first, because removing items from _cfg changes SelectedItems,
            // which would otherwise be enumerated while it changes.
            var selected = this.RulesGrid.SelectedItems.Cast<ReplacementRule>().ToList();
            if (selected.Count == 0) return;

            string rowsText = selected.Count == 1
                  ? "the selected row"
                  : selected.Count.ToString() + " selected rows";
            var result = MessageBox.Show(
              this,
              $"Are you sure you want to delete the {rowsText}?",
              "Confirm Deletion",
              MessageBoxButton.YesNo,
              MessageBoxImage.Question,
              MessageBoxResult.No);
            if (result != MessageBoxResult.Yes) return;

            foreach (var item in selected)
            {
                this._cfg.Remove(item);
            }
            this._dirty = true;
            this.CfgGrid_Updated();
        }

        /// <summary>
        /// Clears every rule after a confirmation that names the count with its singular or plural
        /// word, with No as the default. Afterwards the rules are marked dirty and view state is
        /// saved through the project context.
        /// </summary>
        private void DeleteAllCfgRows(object sender, RoutedEventArgs e)
        {
            if (this._cfg.Count == 0) return;

            var result = MessageBox.Show(
              this,
              LocalizedStrings.GetString(1924542202) + this._cfg.Count.ToString()
              + LocalizedStrings.GetString(1924542165)
              + (this._cfg.Count == 1 ? LocalizedStrings.GetString(1924542003) : LocalizedStrings.GetString(1924542159)),
              LocalizedStrings.GetString(1924541988),
              MessageBoxButton.YesNo,
              MessageBoxImage.Question,
              MessageBoxResult.No);
            if (result != MessageBoxResult.Yes) return;

            this._cfg.Clear();
            this._dirty = true;
            this.PersistViewState();
        }

        /// <summary>
        /// Validating save, used by the Save button and by Window_Closing. It returns true only
        /// when validation passes and a file was chosen and written. False means the rules are
        /// still unsaved.
        /// </summary>
        private bool SaveSubstitutionsToFile()
        {
            if (!this.SubstitutionRuleGridValidate()) return false;

            var dialog = new SaveFileDialog
            {
                RestoreDirectory = true,
                Filter = "CSV Files (*.csv)|*.csv",
                FilterIndex = 0,
                DefaultExt = ".csv"
            };
            bool result = dialog.ShowDialog().GetValueOrDefault();
            if (result)
            {
                this.SaveSubstitutionsToFile(dialog.FileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Click handler for Save. The bool result is only needed by Window_Closing, so it is
        /// ignored here.
        /// </summary>
        private void SaveSubstitutionsToFile(object sender, RoutedEventArgs e)
        {
            this.SaveSubstitutionsToFile();
        }

        /// <summary>
        /// Load button handler. It reads the chosen CSV and merges its rules into the grid. If the
        /// grid was empty beforehand, it now mirrors the file, so _dirty is reset. Loading into a
        /// non-empty grid leaves _dirty as it was.
        /// </summary>
        private void LoadSubstitutionsFromFile(object sender, RoutedEventArgs e)
        {
            string file = FileDialogs.PickFile("Select Substitution File to Read", "CSV Files (*.csv)|*.csv");
            if (file != null)
            {
                bool wasEmpty = false;
                if (this._cfg.Count == 0)
                {
                    wasEmpty = true;
                }
                this.LoadSubstitutionsFromFile(file);
                if (wasEmpty)
                {
                    this._dirty = false;
                }
            }
        }

        /// <summary>
        /// Each record goes through AddRuleIfNew, so blank and duplicate rules are skipped. A read
        /// failure shows an error, and rules added before the failure stay in the grid.
        /// </summary>
        private void LoadSubstitutionsFromFile(string file)
        {
            try
            {
                foreach (ReplacementRule rule in CsvRouteReader.ReadRecords(file))
                {
                    this.AddRuleIfNew(rule.Find, rule.ReplaceWith, rule.VehicleClass, rule.Comments);
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, LocalizedStrings.GetString(1924542384), ex);
            }
        }

        /// <summary>
        /// Writes all rules as CSV and marks them saved. Write errors are not caught here and reach
        /// the caller.
        /// </summary>
        private void SaveSubstitutionsToFile(string fileName)
        {
            CsvRouteReader.WriteRecords(fileName, this._cfg);
            this._dirty = false;
        }

        /// <summary>
        /// Validates the grid, refuses an empty rule list and needs a loaded network, then has a
        /// new RouteBuilder3 apply the rules. An empty result string counts as success; any other
        /// text is passed to the message service.
        /// </summary>
        private void ApplyRules_Click(object sender, RoutedEventArgs e)
        {
            if (!this.SubstitutionRuleGridValidate()) return;

            if (!this._cfg.Any())
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924542349));
                return;
            }

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                this.ApplyReplacementRulesAside();
            }
        }

        /// <summary>
        /// Same checks as ApplyRules_Click plus the throttle, but with no network it returns
        /// without a message, and a running simulation also stops it. The report title is always
        /// shown. The display is refreshed only for a valid report when the HighlightRoute setting
        /// is on.
        /// </summary>
        private void ComputeRoutes_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownHelper.IsThrottled(0.1)) return;
            if (!this.SubstitutionRuleGridValidate()) return;

            if (!this._cfg.Any())
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924542349));
                return;
            }

            if (this.GetCurrentNetwork() != null)
            {
                if (this.IsSimulationRunning()) return;

                this.ComputeRoutesAside();
            }
        }

        /// <summary>
        /// Deleting compositions is refused while the network has any vehicle input link. The
        /// warning lists at most the first 10 link IDs and adds a marker when there are more; for
        /// example, 12 input links list 10 IDs plus the marker. Otherwise, after a yes answer, the
        /// count is read before deletion for the message, demand is reset, the session state for
        /// compositions is applied and the host is notified.
        /// </summary>
        private void DeleteCompositions_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;

            List<long> inputLinkIds = this.GetCurrentNetwork().GetVehicleInputLinkIDs();
            if (inputLinkIds.Count > 0)
            {
                MessageDialogs.ShowMessage(this,
                    inputLinkIds.Count.ToString()
                    + (inputLinkIds.Count == 1 ? LocalizedStrings.GetString(1924542255) : LocalizedStrings.GetString(1924542261))
                    + LocalizedStrings.GetString(1924542209)
                    + string.Join<long>(LocalizedStrings.GetString(1924542309), inputLinkIds.Take(10))
                    + (inputLinkIds.Count > 10 ? LocalizedStrings.GetString(1924542316) : string.Empty)
                    + LocalizedStrings.GetString(1924542291),
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.None);
                return;
            }

            MessageBoxResult answer = MessageDialogs.ShowMessage(this, LocalizedStrings.GetString(1924542687),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
            if (answer == MessageBoxResult.Yes)
            {
                int count = this.GetCurrentNetwork().VehicleCompositions.Count;
                this.GetCurrentNetwork().DeleteAllVehicleCompositions();
                this.GetCurrentNetwork().ResetDemand();
                MessageDialogs.ShowInfo(this, count.ToString() + LocalizedStrings.GetString(1924542484));
                this.GetSession().ApplyState(NetworkFeature.VehicleCompositions);
                this.GetProjectContext().ShowTrafficCompositions();
            }
        }

        /// <summary>
        /// Multi-select CSV import of compositions. The simulation check runs after the file dialog
        /// closes, just before the import. Activate brings this window back to the front on every
        /// path except that early return.
        /// </summary>
        private void ImportCompositionFiles_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownHelper.IsThrottled(0.1)) return;

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                string[] files = FileDialogs.ShowOpenDialog(
                    LocalizedStrings.GetString(1924542576),
                    LocalizedStrings.GetString(1924542539),
                    ".csv",
                    true,
                    null);
                if (files != null)
                {
                    if (this.IsSimulationRunning()) return;
                    this.ImportCompositions(files.Select(SpreadsheetSource.ForFile));
                }
            }
            Activate();
        }

        /// <summary>
        /// Range-based composition import from the composition picker. TryGetSources saves the
        /// picker state before the import runs.
        /// </summary>
        private void ImportCompositionRanges_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownHelper.IsThrottled(0.1)) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;
            if (!this.TryGetSources(CompositionPathBox, out List<SpreadsheetSource> sources)) return;
            if (this.IsSimulationRunning()) return;

            this.ImportCompositions(sources);
            Activate();
        }

        /// <summary>
        /// Shared by both composition imports. A locked network file stops it before any change.
        /// The import runs between BeginUpdate and EndUpdate, with ReportStatus as the status
        /// callback. The host is told that compositions changed only when the summary's two sums
        /// add up to more than zero.
        /// </summary>
        private void ImportCompositions(IEnumerable<SpreadsheetSource> sources)
        {
            if (this.IsNetworkFileLocked(LocalizedStrings.GetString(1924542852))) return;

            this.GetProjectContext().BeginUpdate();
            this.ImportCompositionsAside(sources);
            this.GetProjectContext().EndUpdate();
        }

        /// <summary>
        /// Shared by both vehicle-input imports. InputThirdRadio's checked state is passed to the
        /// builder as a flag. Unlike compositions, the host is notified of changed inputs after
        /// every import, and the display is refreshed when ShowVehicleInputs is set.
        /// </summary>
        private void ImportVehicleInputs(IEnumerable<SpreadsheetSource> sources)
        {
            if (this.IsNetworkFileLocked(LocalizedStrings.GetString(1924541449))) return;

            this.GetProjectContext().BeginUpdate();
            this.ImportVehicleInputsAside(sources);
            this.GetProjectContext().EndUpdate();
            this.GetProjectContext().ShowVehicleInputs();
            if (Settings.Default.ShowVehicleInputs)
            {
                this.GetProjectContext().RefreshView();
            }
        }

        /// <summary>
        /// True when the session has a file path and LinkEvalIterators reports that file as locked;
        /// an error naming the blocked action is then logged. A session without a file path is
        /// never treated as locked.
        /// </summary>
        private bool IsNetworkFileLocked(string what)
        {
            if (string.IsNullOrEmpty(this.GetSession()?.GetFilePath())
                || !LinkEvalIterators.IsFileLocked(this.GetSession().GetFilePath()))
            {
                return false;
            }

            this._messages.LogError(LocalizedStrings.GetString(1924542969) + what + LocalizedStrings.GetString(1924542952), null);
            return true;
        }

        /// <summary>
        /// Status callback handed to the builder. A status that carries an Error logs a fixed
        /// localized message with the exception. Any other status logs its Message with no
        /// exception.
        /// </summary>
        private void ReportStatus(SolverStatus status)
        {
            if (status.Error() != null)
            {
                this._messages.LogError(LocalizedStrings.GetString(1924543153), status.Error());
            }
            else
            {
                this._messages.LogError(status.Message(), null);
            }
        }

        /// <summary>
        /// A new builder for each action, bound to the network and helper file the session holds at
        /// that moment, so each action works on the current ones.
        /// </summary>
        private RouteBuilder3 CreateRouteBuilder()
        {
            return new RouteBuilder3(this.GetCurrentNetwork(), this.GetSession().GetHelperFile());
        }

        /// <summary>
        /// True while a simulation task is active. In that case it also shows an info message, so
        /// callers only need to return.
        /// </summary>
        private bool IsSimulationRunning()
        {
            if (!this.GetSession().GetLookupTable().ContainsState(TaskKind.Simulation))
            {
                return false;
            }

            MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924543130));
            return true;
        }

        /// <summary>
        /// After a yes answer, deletes all vehicle inputs and reports the count read beforehand
        /// with its singular or plural word. It then resets demand, applies the session state for
        /// inputs, notifies the host, and refreshes the display when ShowVehicleInputs is set.
        /// </summary>
        private void DeleteVehicleInputs_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;

            MessageBoxResult answer = MessageDialogs.ShowMessage(this, LocalizedStrings.GetString(1924543021),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
            if (answer == MessageBoxResult.Yes)
            {
                int count = this.GetCurrentNetwork().GetVehicleInputCount();
                this.GetCurrentNetwork().DeleteAllVehicleInputs();
                MessageDialogs.ShowInfo(this, count.ToString() + LocalizedStrings.GetString(1924543100)
                    + (count == 1 ? LocalizedStrings.GetString(1924543059) : LocalizedStrings.GetString(1924543084))
                    + LocalizedStrings.GetString(1924543047));
                this.GetCurrentNetwork().ResetDemand();
                this.GetSession().ApplyState(NetworkFeature.VehicleInputs);
                this.GetProjectContext().ShowVehicleInputs();
                if (Settings.Default.ShowVehicleInputs)
                {
                    this.GetProjectContext().RefreshView();
                }
            }
        }

        /// <summary>
        /// Multi-select CSV import of vehicle inputs. As with compositions, the simulation check
        /// runs after the file dialog.
        /// </summary>
        private void ImportInputFiles_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownHelper.IsThrottled(0.1)) return;

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                string[] files = FileDialogs.ShowOpenDialog(
                    LocalizedStrings.GetString(1924543412),
                    LocalizedStrings.GetString(1924543360),
                    ".csv",
                    true,
                    null);
                if (files != null)
                {
                    if (this.IsSimulationRunning()) return;
                    this.ImportVehicleInputs(files.Select(SpreadsheetSource.ForFile));
                }
            }
            Activate();
        }

        /// <summary>
        /// Range-based vehicle input import from VehicleInputsPathBox. The picker state is saved by
        /// TryGetSources.
        /// </summary>
        private void ImportInputRanges_Click(object sender, RoutedEventArgs e)
        {
            if (ShutdownHelper.IsThrottled(0.1)) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;
            if (!this.TryGetSources(VehicleInputsPathBox, out List<SpreadsheetSource> sources)) return;
            if (this.IsSimulationRunning()) return;

            this.ImportVehicleInputs(sources);
            Activate();
        }

        /// <summary>
        /// Deletes every static routing decision through the project context's Map() after a yes
        /// answer. The keys are copied with ToList before the call. The count shown on success was
        /// read beforehand; a failed result's message goes to the message service instead.
        /// </summary>
        private void DeleteDecisions_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork())) return;

            MessageBoxResult answer = MessageDialogs.ShowMessage(this, LocalizedStrings.GetString(1924543446),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
            if (answer == MessageBoxResult.Yes)
            {
                int count = this.GetCurrentNetwork().StaticRoutingDecisions.Count;
                ValidationResult result = this.GetProjectContext().GetEditor()
                    .DeleteStaticRoutingDecisions(this.GetCurrentNetwork().StaticRoutingDecisions.Keys.ToList());
                if (result.IsValid())
                {
                    MessageDialogs.ShowInfo(this, count.ToString() + LocalizedStrings.GetString(1924543264));
                }
                else
                {
                    this._messages.ConfirmYesNo(result.GetMessage());
                }
            }
        }

        /// <summary>
        /// Multi-select dialog for path files, owned by this window. The title places a label
        /// chosen by kind between two localized parts.
        /// </summary>
        private string[] PickPathFiles(ImportKind kind)
        {
            string label = kind == ImportKind.Decisions
                ? LocalizedStrings.GetString(1924543303)
                : LocalizedStrings.GetString(1924543315);
            return FileDialogs.ShowOpenDialog(
                LocalizedStrings.GetString(1924543307) + label + LocalizedStrings.GetString(1924543643),
                LocalizedStrings.GetString(1924543626),
                LocalizedStrings.GetString(1924543710),
                true,
                this);
        }

        /// <summary>
        /// Multi-select CSV dialog for route files, owned by this window.
        /// </summary>
        private string[] PickRouteFiles()
        {
            return FileDialogs.ShowOpenDialog(
                LocalizedStrings.GetString(1924543683),
                LocalizedStrings.GetString(1924543515),
                ".csv",
                true,
                this);
        }

        /// <summary>
        /// Shows the progress panel in indeterminate mode, with the lower-cased "what" text, until
        /// UpdateProgress receives its first report.
        /// </summary>
        private void ShowProgress(string what)
        {
            ProgressPanel.Visibility = Visibility.Visible;
            ImportProgressBar.Value = 0;
            ImportProgressBar.IsIndeterminate = true;
            ProgressPercentText.Text = string.Empty;
            ProgressText.Text = LocalizedStrings.GetString(1924543594) + what.ToLowerInvariant() + LocalizedStrings.GetString(1924543557);
        }

        /// <summary>
        /// Runs on the UI thread, because the Progress&lt;PathDescriptor&gt; that calls it is
        /// created on that thread in ImportPathFilesAsync and posts reports back to it. Percent
        /// feeds both the bar, whose range in the XAML is 0 to 100, and the percent text. The
        /// status line joins the path type, file index and count, file name, record index
        /// and record count.
        /// </summary>
        private void UpdateProgress(PathDescriptor progress)
        {
            ImportProgressBar.IsIndeterminate = false;
            ImportProgressBar.Value = progress.Percent;
            ProgressPercentText.Text = string.Format(LocalizedStrings.GetString(1924543908), progress.Percent);
            ProgressText.Text = progress.PathType
                + LocalizedStrings.GetString(1924543913)
                + string.Format(LocalizedStrings.GetString(1924543882), progress.FileIndex, progress.FileCount)
                + progress.FileName
                + LocalizedStrings.GetString(1924543975)
                + string.Format(LocalizedStrings.GetString(1924543964), progress.RecordIndex)
                + string.Format(LocalizedStrings.GetString(1924543938), progress.RecordCount);
        }

        /// <summary>
        /// Returns the panel to its hidden, zeroed state. It is called from ImportPathFilesAsync's
        /// finally block, so it also runs after a failure or an early return inside the run.
        /// </summary>
        private void HideProgress()
        {
            ProgressPanel.Visibility = Visibility.Collapsed;
            ImportProgressBar.IsIndeterminate = false;
            ImportProgressBar.Value = 0;
            ProgressPercentText.Text = string.Empty;
            ProgressText.Text = string.Empty;
        }

        /// <summary>
        /// Runs one builder action off the UI thread and blocks other work meanwhile: the given
        /// busy indicator is set, all tabs are disabled, an operation is begun in the lookup table
        /// and a host update starts. Exceptions from the action are logged, not rethrown. The
        /// finally block always undoes this setup, refreshes the network summary and ends the host
        /// update.
        /// </summary>
        private async Task RunRouteBuilderAsync(Xceed.Wpf.Toolkit.BusyIndicator busyIndicator, Func<RouteBuilder3, ValidationReport> run)
        {
            // Returns before any UI state is changed, so nothing needs undoing.
            if (this.IsSimulationRunning()) return;

            // The earlier enabled state is saved so the finally block restores it rather than
            // forcing the tabs on.
            bool tabsWereEnabled = MainTabs.IsEnabled;
            busyIndicator.IsBusy = true;
            MainTabs.IsEnabled = false;
            // Registered under TaskKind.RouteCalculation, the kind IsRouteCalculationRunning
            // checks. Window_Activated and Window_Closing read that check. It is disposed in
            // finally even when the action throws.
            CancellableOperation operation = this.GetSession().GetLookupTable()
                .AddJob(TaskKind.RouteCalculation, LocalizedStrings.GetString(1924540268), false);
            this.GetProjectContext().BeginUpdate();
            try
            {
                try
                {
                    // Created on the UI thread; only the run delegate executes on the thread pool.
                    RouteBuilder3 builder = this.CreateRouteBuilder();
                    // The await resumes on the UI thread, so the report handling below can touch
                    // controls and the host.
                    ValidationReport report = await Task.Run(() => run(builder));
                    // The host's routing view is refreshed only when HasIssues is set, and the
                    // display only when ShowRouting is also on.
                    if (report.HasIssues)
                    {
                        this.GetProjectContext().RefreshRouting();
                        if (Settings.Default.ShowRouting)
                        {
                            this.GetProjectContext().RefreshView();
                        }
                    }

                    // A report with no errors is sent as a confirmation. Any error count turns its
                    // summary into a warning.
                    if (report.ErrorCount == 0)
                    {
                        this._messages.ConfirmYesNo(report.Summary);
                    }
                    else
                    {
                        this._messages.LogWarning(report.Summary);
                    }
                }
                catch (Exception ex)
                {
                    this._messages.LogError(ex.Message, null);
                }
            }
            finally
            {
                operation.Dispose();
                MainTabs.IsEnabled = tabsWereEnabled;
                busyIndicator.IsBusy = false;
                this.RefreshNetworkSummary();
                // EndUpdate is wrapped on its own, so a failure there is shown but cannot skip
                // Activate.
                try
                {
                    this.GetProjectContext().EndUpdate();
                }
                catch (Exception ex)
                {
                    MessageDialogs.ShowError(this, ex.Message);
                }
                this.Activate();
            }
        }

        /// <summary>
        /// Common gate for the route and path imports: no route calculation or simulation running,
        /// not throttled, and a loaded network. The checks short-circuit, so a running route
        /// calculation stops the gate before the simulation message can appear.
        /// </summary>
        private bool CanStartImport()
        {
            if (this.IsRouteCalculationRunning() || this.IsSimulationRunning() || ShutdownHelper.IsThrottled(0.1))
            {
                return false;
            }
            return MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork());
        }

        /// <summary>
        /// Imports routing decisions from chosen CSV files through RunRouteBuilderAsync, with
        /// CompositionBusy as the indicator. A cancelled or empty selection does nothing. The
        /// default CancellationToken is never cancelled, so nothing here can cancel the import.
        /// </summary>
        private async void ImportRoutes_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanStartImport()) return;

            string[] files = this.PickRouteFiles();
            if (files == null || files.Length == 0) return;

            this.ImportRoutingDecisionFilesAside(files);
        }

        /// <summary>
        /// Same import, fed from the InputsPathBox ranges. TryGetSources saves the picker state
        /// before the run starts.
        /// </summary>
        private async void ImportInputRoutes_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanStartImport()) return;
            if (!this.TryGetSources(InputsPathBox, out List<SpreadsheetSource> sources)) return;

            this.ImportRoutingDecisionRangesAside(sources);
        }

        /// <summary>
        /// Decision path files use DecisionsBusy, and path files below use ExportBusy. Both go
        /// through ImportPathFilesAsync.
        /// </summary>
        private async void ImportDecisions_Click(object sender, RoutedEventArgs e)
        {
            await this.ImportPathFilesAsync(ImportKind.Decisions, DecisionsBusy);
        }

        private async void ImportPaths_Click(object sender, RoutedEventArgs e)
        {
            await this.ImportPathFilesAsync(ImportKind.Paths, ExportBusy);
        }

        /// <summary>
        /// Adds progress display around RunRouteBuilderAsync. After the gate and the file choice,
        /// the panel is shown, reports flow through a Progress&lt;PathDescriptor&gt;, and the panel
        /// is hidden in finally whatever the outcome.
        /// </summary>
        private async Task ImportPathFilesAsync(ImportKind kind, Xceed.Wpf.Toolkit.BusyIndicator busyIndicator)
        {
            if (!this.CanStartImport()) return;

            string[] files = this.PickPathFiles(kind);
            if (files == null || files.Length == 0) return;

            this.ShowProgress(kind == ImportKind.Decisions
                ? LocalizedStrings.GetString(1924540283)
                : LocalizedStrings.GetString(1924540278));
            var progress = new Progress<PathDescriptor>(this.UpdateProgress);
            try
            {
                Task import = Task.CompletedTask;
                this.ImportPathsAside(files, kind, progress, busyIndicator, ref import);
                await import;
            }
            finally
            {
                this.HideProgress();
            }
        }

        /// <summary>
        /// Calculates routes between the raw text of the From and To boxes. The report title is
        /// always shown in a message box. When IsShown is false the method ends there; otherwise
        /// routing is refreshed, and the display is refreshed too when the report is valid and
        /// ShowRouting is on.
        /// </summary>
        private void CalculateRoutes_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (ShutdownHelper.IsThrottled(0.1)) return;

            if (this.GetCurrentNetwork() != null)
            {
                this.CalculateBetweenAside();
            }
        }

        /// <summary>
        /// Closing is cancelled while a route calculation runs. With unsaved rules the user is
        /// asked; on Cancel the validating save runs, and a failed validation or a dismissed save
        /// dialog cancels the close. When closing goes ahead, view state and picker settings are
        /// saved.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.IsRouteCalculationRunning())
            {
                e.Cancel = true;
                MessageDialogs.ShowInfo(this, "Cannot close while program is busy. Please wait until cancelled or finished first.");
                return;
            }

            if (this._dirty)
            {
                var answer = MessageBox.Show(this, "You have unsaved Substitution Rules; cancel to save them. " +
                                             "Exit without saving Substitution Rules?", this.Title, MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (answer == MessageBoxResult.Cancel)
                {
                    bool saveCancelled = !this.SaveSubstitutionsToFile();
                    if (saveCancelled)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            this.PersistViewState();
            this.SaveExcelSources();
        }

        /// <summary>
        /// Loads a JSON file into the import text box as it is. Nothing is parsed until Parse is
        /// pressed, and read errors are not caught here.
        /// </summary>
        private void LoadImportFile_Click(object sender, RoutedEventArgs e)
        {
            string file = FileDialogs.PickFile("JSON files", "*.json");
            if (file != null)
            {
                this.ImportTextBox.Text = File.ReadAllText(file);
            }
        }

        /// <summary>
        /// Parses the import text against the current network with a new builder and passes the
        /// report to ShowReport.
        /// </summary>
        private void ParseImportText_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (ShutdownHelper.IsThrottled(0.1)) return;

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                this.ParseImportTextAside();
            }
        }

        /// <summary>
        /// Same as the import loader, but for the export text box.
        /// </summary>
        private void LoadExportFile_Click(object sender, RoutedEventArgs e)
        {
            string file = FileDialogs.PickFile(LocalizedStrings.GetString(1924544241), "*.json");
            if (file != null)
            {
                this.ExportTextBox.Text = File.ReadAllText(file);
            }
        }

        /// <summary>
        /// Parses the export text the same way as the import text.
        /// </summary>
        private void ParseExportText_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;
            if (ShutdownHelper.IsThrottled(0.1)) return;

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                this.ParseExportTextAside();
            }
        }

        /// <summary>
        /// Logs every error first. When the report has details, routing is refreshed only for a
        /// valid report and the details are logged. Otherwise routing is always refreshed, and any
        /// warnings are logged as one block under a localized heading, one warning per line. A
        /// failure in that second branch is logged instead of thrown.
        /// </summary>
        private void ShowReport(ValidationReport4 report)
        {
            foreach (string error in report.GetErrors())
            {
                this._messages.LogError(error, null);
            }

            if (report.GetDetails() != null)
            {
                if (report.IsValid())
                {
                    this.GetProjectContext().RefreshRouting();
                }
                this._messages.LogError(report.GetDetails(), null);
            }
            else
            {
                try
                {
                    this.GetProjectContext().RefreshRouting();
                    if (report.GetWarnings().Count > 0)
                    {
                        this._messages.LogWarning(LocalizedStrings.GetString(1924544207) + Environment.NewLine
                            + string.Join(Environment.NewLine, report.GetWarnings()));
                    }
                }
                catch (Exception ex)
                {
                    this._messages.LogError(ex.Message, null);
                }
            }
        }

        /// <summary>
        /// Validates the builder's data against the network. Only a valid report refreshes routing
        /// and shows its title; for any other report nothing further happens here.
        /// </summary>
        private void ValidateData_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsSimulationRunning()) return;

            if (MessageDialogs.EnsureNetworkLoaded(this, this.GetCurrentNetwork()))
            {
                this.ValidateDataAside();
            }
        }

        /// <summary>
        /// Brings the rule buttons in step with the grid after a selection change, an edit or a
        /// deletion: Remove needs a selected row; Clear, Save and Apply need at least one rule.
        /// </summary>
        private void CfgGrid_Updated()
        {
            bool hasRules = this._cfg.Count > 0;
            this.RemoveRuleButton.IsEnabled = this.RulesGrid.SelectedItems.Count > 0;
            this.ClearRulesButton.IsEnabled = hasRules;
            this.SaveRulesButton.IsEnabled = hasRules;
            this.ApplyRulesButton.IsEnabled = hasRules;
        }

        /// <summary>
        /// Every selection change in the rule grid calls CfgGrid_Updated.
        /// </summary>
        private void CfgGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CfgGrid_Updated();
        }

        // This runs before editing starts, so capture the original item here.
        private void CfgGrid_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The signature, not the object, later tells whether anything changed, because the
            // bindings edit this same object in place.
            this._inputBeforeEditing = e.Row.Item as ReplacementRule;
            this._inputBeforeEditingSignature = ConfigSignature(_inputBeforeEditing);
        }

        /// <summary>
        /// Blocks typed input into the VehicleClass editor unless every character is 0 to 9. Empty
        /// input counts as not digits and is blocked too.
        /// </summary>
        private void CfgGrid_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow only digits into the TextBox.
            e.Handled = !IsDigitsOnly(e.Text);
        }

        /// <summary>
        /// Cancels a paste unless the clipboard holds text made only of digits. Data with no text
        /// format gives null and is rejected.
        /// </summary>
        private void CfgGrid_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetDataPresent(System.Windows.DataFormats.Text)
                ? e.DataObject.GetData(System.Windows.DataFormats.Text) as string
                : null;

            if (!IsDigitsOnly(text))
                e.CancelCommand();   // prevents the paste entirely
        }

        /// <summary>
        /// False for null or empty text. Only the characters '0' to '9' pass; other Unicode digits
        /// do not.
        /// </summary>
        private static bool IsDigitsOnly(string text)
            => !string.IsNullOrEmpty(text)
               && text.All(c => c >= '0' && c <= '9');

        /// <summary>
        /// Marks the rules dirty only for a committed edit of the row captured at BeginningEdit
        /// whose signature has changed. A cancelled edit, or a commit that leaves all four fields
        /// as they were, leaves _dirty alone. The captured state is cleared every time so it cannot
        /// carry into the next edit.
        /// </summary>
        private void CfgGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var edited = e.Row.Item as ReplacementRule;
            // Reference comparison: if a different row is ending its edit, currentSignature is
            // null and no change is recorded.
            string currentSignature = edited == _inputBeforeEditing ? _inputBeforeEditingSignature : null;
            _inputBeforeEditing = null;
            _inputBeforeEditingSignature = null;

            bool valueChanged = e.EditAction == DataGridEditAction.Commit
                && edited != null
                && currentSignature != null
                && !string.Equals(currentSignature, ConfigSignature(edited), StringComparison.Ordinal);

            if (valueChanged)
            {
                _dirty = true;
            }

            // Let WPF finish committing/ending the edit first, then refresh.
            Dispatcher.BeginInvoke(new Action(CfgGrid_Updated), DispatcherPriority.Background);
        }

        /// <summary>
        /// Joins all four fields, with nulls as empty, using the U+001F unit separator. With "|" as
        /// the separator, ("1|2", "3") and ("1", "2|3") would both give "1|2|3"; the control
        /// character keeps typed text from colliding. Comments are included, so editing only a
        /// comment counts as a change. A null item gives null.
        /// </summary>
        private static string ConfigSignature(ReplacementRule item)
        {
            if (item == null) return null;

            return string.Join(
              "\u001F",
              item.Find ?? string.Empty,
              item.ReplaceWith ?? string.Empty,
              item.VehicleClass ?? string.Empty,
              item.Comments ?? string.Empty);
        }

        /// <summary>
        /// Asks the project context to save its state. It is used after clearing all rules and when
        /// the window closes.
        /// </summary>
        private void PersistViewState()
        {
            this.GetProjectContext().SaveState();
        }

        /// <summary>
        /// Show button handler. The row's rule comes from the button's DataContext. Find is split
        /// on a localized separator with empty parts dropped, each part is parsed as a long link
        /// ID, and the map is pointed at the bounds of those roads. Any failure, such as long.Parse
        /// throwing on a non-numeric part, is logged as a warning instead of reaching the user.
        /// </summary>
        private void HighlightRuleLinks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rule = (sender as FrameworkElement)?.DataContext as ReplacementRule;
                if (rule != null && this.GetCurrentNetwork() != null)
                {
                    this.GetProjectContext().GetEditor();
                    string[] linkIds = rule.Find.Split(new[] { LocalizedStrings.GetString(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
                    this.GetProjectContext().ShowArea(RoadGeometry.GetRoadsBounds(
                        this.GetCurrentNetwork(),
                        linkIds.Select(long.Parse).ToList()));
                }
            }
            catch (Exception ex)
            {
                DiagnosticLog.Warn(ex, "While highlighting the vehicles");
            }
        }

        /// <summary>
        /// Removes the handler registered in the constructor, so the session stops calling into a
        /// closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.GetSession().RemoveItemChangedHandler(this.Session_ItemChanged);
        }

        /// <summary>
        /// Row type of _routingGenerationRefreshTargets: the fixed texts for one override kind,
        /// plus delegates that read, count, show and clear its rules in a given
        /// RoutingGenerationSettings.
        /// </summary>
        private sealed class RoutingRuleDefinition
        {
            public OverrideKind Kind;
            public string DialogTitle;
            public string DetailsTitle;
            public string FriendlyMessage;
            /// <summary>
            /// Takes the window as a parameter because the table is static while the labels belong
            /// to each window instance.
            /// </summary>
            public Func<RoutingSettingsWindow, Label> Label;
            public Func<RoutingGenerationSettings, RoutingRuleSourceInfo> GetMetadata;
            public Func<RoutingGenerationSettings, int> RuleCount;
            public Func<RoutingGenerationSettings, string> HeaderText;
            /// <summary>
            /// Returns the number of rules that name a link missing from the given network, as
            /// described for the table entries.
            /// </summary>
            public Func<RoutingGenerationSettings, VISSIMNetwork, int> GetReferenceCount;
            public Func<RoutingGenerationSettings, IEnumerable> GetRows;
            /// <summary>
            /// Clears the kind's rule list. It expects non-null settings.
            /// </summary>
            public Action<RoutingGenerationSettings> RefreshMethod;
        }
    }
}
