/*
 * Drives an evaluation panel in which each ViewSection ties one kind of simulation result to its
 * grid, filter settings, load status and optional import action. Picking a kind in the popup list
 * calls ActivateKind, which shows that section's elements and, when the view is visible, starts
 * EnsureSectionLoaded. Loads and imports are queued on the dispatcher and checked against
 * loadVersion, so work begun for an earlier project is dropped. Grids are bound through
 * BindGridSource, which wraps rows in a ListCollectionView filtered by the grid's GridState and
 * the shared filter bar. LoadProject must supply the network, project path and file before any
 * section shows data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;
using VHelper.Properties;

namespace Views
{
    public sealed partial class EvaluationView : UserControl
    {
        /// <summary>
        /// Maps each filterable grid to the same GridState object its ViewSection holds, so a
        /// change made through either reference changes the one state. Filled once in
        /// InitializeFilters; a grid without an entry is bound to its raw list, with no view and no
        /// filter.
        /// </summary>
        private readonly Dictionary<DataGrid, GridState> gridStates = new Dictionary<DataGrid, GridState>();

        /// <summary>
        /// Caches the resolved property chain per runtime item type and dotted path. A null array
        /// is stored for paths that fail to resolve, so the failed reflection lookup is not
        /// repeated for every later row of that type.
        /// </summary>
        private readonly Dictionary<Tuple<Type, string>, PropertyInfo[]> propertyPathCache = new Dictionary<Tuple<Type, string>, PropertyInfo[]>();

        /// <summary>
        /// Debounces the text filters: each keystroke restarts the timer, so range and search text
        /// are applied only after typing pauses for the interval set in InitializeFilters.
        /// </summary>
        private DispatcherTimer filterTimer;

        /// <summary>
        /// Set while UpdateFilterBar copies GridState values into the filter controls. The
        /// SelectionChanged and TextChanged events raised by those assignments then neither write
        /// back into the state nor filter again.
        /// </summary>
        private bool isUpdatingFilterUi;

        /// <summary>
        /// Built once in BuildSections and never replaced. Its order is the order of the kind list,
        /// and GetSection assumes every SimulationAsset the view uses has exactly one entry.
        /// </summary>
        private List<ViewSection> sections;

        /// <summary>
        /// Maps header keys found by ReadKindFromHeader to the kind of section a file belongs to.
        /// Lookup uses the dictionary's default case-sensitive comparer against an upper-cased key,
        /// so a key here matches only if it is itself upper case. Two equal keys would make the
        /// static initializer throw.
        /// </summary>
        private static readonly Dictionary<string, SimulationAsset> headerKinds = new Dictionary<string, SimulationAsset>
        {
            { LocalizedStrings.GetString(1924483072), SimulationAsset.linkEvaluation属性 },
            { LocalizedStrings.GetString(1924483178), SimulationAsset.link_eav },
            { LocalizedStrings.GetString(1924483145), SimulationAsset.queue_counter明细 },
            { LocalizedStrings.GetString(1924483484), SimulationAsset.centicsEvaluation属性 },
            { LocalizedStrings.GetString(1924483580), SimulationAsset.交通量 }
        };

        /// <summary>
        /// Set through SetHost. Every use goes through GetHost with a null-conditional call, so
        /// without a host the view still works and only skips map refreshes and host button
        /// updates.
        /// </summary>
        private IViewHost host;

        /// <summary>
        /// Network whose Results tables feed the section grids. It is null until LoadProject; most
        /// actions check it first and show a placeholder message instead.
        /// </summary>
        private VISSIMNetwork network;

        /// <summary>
        /// Project path used to derive the output directory and to turn stored import file paths
        /// into absolute paths and back.
        /// </summary>
        private string projectPath;

        /// <summary>
        /// Project settings object. When present, import actions read and write the remembered
        /// import file on it and raise ProjectFileChanged.
        /// </summary>
        private VHelperFile projectFile;

        /// <summary>
        /// NodeOverrideTurns as it was at load or when the text box gained focus. The lost-focus
        /// handler compares against it to decide whether the host must update its button state.
        /// </summary>
        private string nodeOverrideTurnsSnapshot;

        /// <summary>
        /// Incremented by every LoadProject call. Deferred loads and imports capture it and check
        /// it through IsCurrentLoad, so they do nothing once a newer load has happened.
        /// </summary>
        private int loadVersion;

        /// <summary>
        /// Starts as the kind of the first section. This matches KindList.SelectedIndex being set
        /// to 0 in BuildKindList before any activation handler exists.
        /// </summary>
        private SimulationAsset activeKind = SimulationAsset.创建EvalNetd文件;

        /// <summary>
        /// Output directories for which the existing-files notice was already shown. Paths are
        /// compared without case, so one directory spelled in different case warns only once per
        /// view instance.
        /// </summary>
        private readonly HashSet<string> warnedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// When true, every section's main elements, the filter bar, the copy buttons and the
        /// message are hidden. Changed only through ChangeDetailedMode.
        /// </summary>
        private bool isDetailedMode;

        /// <summary>
        /// Non-null only while OpenFile runs StartImport; TrySelectFile then returns it instead of
        /// showing the open dialog.
        /// </summary>
        private string presetImportFile;

        /// <summary>
        /// Raised after ChangeDetailedMode has already updated visibility and the toggle button.
        /// </summary>
        public event EventHandler ModeChanged;

        /// <summary>
        /// Raised whenever an import stores or clears a file path on projectFile, so the owner
        /// learns that the project settings changed.
        /// </summary>
        public event EventHandler ProjectFileChanged;

        /// <summary>
        /// Raised on a double click in the run summary grid, with the selected RunSummary as
        /// payload.
        /// </summary>
        public event EventHandler<PayloadEventArgs> ItemDoubleClicked;

        /// <summary>
        /// Raised on a double click in the queue detail grid, with the selected SimulationRecord.
        /// </summary>
        public event EventHandler<ItemEventArgs2> ScenarioDoubleClicked;

        /// <summary>
        /// Raised on every selection change in the queue detail grid with the full current
        /// selection, including an empty list when the selection is cleared.
        /// </summary>
        public event EventHandler<ItemsEventArgs> ScenariosSelectionChanged;

        /// <summary>
        /// Raised for the lane sample row under the mouse, which is not necessarily the selected
        /// row.
        /// </summary>
        public event EventHandler<SessionEventArgs> RecordDoubleClicked;

        /// <summary>
        /// Raised for the volume row under the mouse on a double click.
        /// </summary>
        public event EventHandler<ResultEventArgs> LinkDoubleClicked;

        /// <summary>
        /// Raised by the show-path button, and only for a selected row whose from and to links are
        /// both positive.
        /// </summary>
        public event EventHandler<ResultEventArgs> LinkActivated;

        /// <summary>
        /// Raised by the extra settings button shown with the volume section.
        /// </summary>
        public event EventHandler ActionRequested;

        /// <summary>
        /// Carries short feedback texts, such as copy results, for the owner to show; the view
        /// never displays them itself.
        /// </summary>
        public event EventHandler<string> StatusMessage;

        /// <summary>
        /// Raised by the evaluation settings link in the configuration section.
        /// </summary>
        public event EventHandler EvaluationRequested;

        /// <summary>
        /// The order of calls matters. Sections must exist before the kind list and filter states
        /// are built from them. UpdateSectionVisibility runs last, so the first section and its
        /// no-network placeholder are shown before any project is loaded.
        /// </summary>
        public EvaluationView()
        {
            InitializeComponent();
            BuildSections();
            BuildKindList();
            InitializeFilters();
            ConfigureGrids();
            RefreshSummaryLists();
            UpdateSectionVisibility();
        }

        /// <summary>
        /// Registers the GridState of each section that the cached HasGridState predicate accepts,
        /// then creates the debounce timer used by the text filters.
        /// </summary>
        private void InitializeFilters()
        {
            // The predicate is created once and kept in DelegateCache. The same pattern is used
            // wherever a DelegateCache field is read with ??.
            foreach (ViewSection section in sections.Where(DelegateCache.GridSectionFilter ?? (DelegateCache.GridSectionFilter = new Func<ViewSection, bool>(DelegateCache.Instance.HasGridState))))
            {
                gridStates[section.Grid] = section.GridState;
            }

            // Example: typing three characters quickly restarts the timer three times, so
            // ApplyFilter runs once, 250 ms after the last key.
            filterTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250.0) };
            filterTimer.Tick += this.OnFilterTimerTick;
        }

        /// <summary>
        /// Returns what a grid should use as ItemsSource: the raw list for grids without a
        /// GridState, otherwise the state's ListCollectionView. A new view is built only when the
        /// list object or its contents changed. Filters are kept when the same items come back and
        /// cleared when they differ. A null list resets the state and yields a null source.
        /// </summary>
        private IEnumerable BindGridSource(DataGrid grid, IList items)
        {
            GridState state;
            bool flag = !gridStates.TryGetValue(grid, out state);
            IEnumerable result;
            if (flag)
            {
                result = items;
            }
            else
            {
                bool flag2 = items == null;
                if (flag2)
                {
                    // Clearing Snapshot and View makes the next non-null list count as new, so it
                    // gets a fresh view.
                    state.Source = null;
                    state.Snapshot = null;
                    state.View = null;
                    state.TotalCount = 0;
                }
                else
                {
                    // Same list object with the same items in the same order: the view and its
                    // filter are kept, but cached search text is dropped because property values
                    // of the rows may have changed.
                    bool flag3 = state.View != null && state.Source == items && HasSameItems(items, state.Snapshot);
                    if (flag3)
                    {
                        state.SearchTextCache.Clear();
                        ApplyFilter(state);
                    }
                    else
                    {
                        // Filters survive only when the new list holds the same items as before,
                        // for example when the same table rows come back in a new list object.
                        bool flag4 = !HasSameItems(items, state.Snapshot);
                        if (flag4)
                        {
                            state.ClearFilters();
                        }

                        // The snapshot is a copy taken now, so a later in-place change to the list
                        // is caught by HasSameItems on the next bind.
                        state.Snapshot = items.Cast<object>().ToArray();
                        state.Source = items;
                        state.TotalCount = items.Count;
                        state.SearchTextCache.Clear();
                        state.View = new ListCollectionView(items);
                        // Options must be rebuilt before ApplyFilter, because RebuildFilterOptions
                        // resets selections that the new rows no longer offer.
                        RebuildFilterOptions(state);
                        ApplyFilter(state);
                    }
                }

                // Only the active grid's state is mirrored in the shared filter bar; an inactive
                // grid's state is shown when that grid becomes active.
                bool flag5 = grid == GetActiveGrid();
                if (flag5)
                {
                    UpdateFilterBar();
                }

                result = state.View;
            }

            return result;
        }

        /// <summary>
        /// Compares by reference and position, not with Equals, so a boxed value never equals an
        /// earlier box of the same value. Example: snapshot [a, b] against list [a, b] gives true
        /// and [b, a] gives false. A null snapshot or a different count always gives false.
        /// </summary>
        private static bool HasSameItems(IList items, object[] snapshot)
        {
            bool flag = snapshot == null || items.Count != snapshot.Length;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                int i = 0;
                while (i < items.Count)
                {
                    bool flag2 = items[i] != snapshot[i];
                    if (flag2)
                    {
                        return false;
                    }

                    i++;
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns null only before BuildSections has run. After that it is the active section's
        /// grid, which is null for the configuration section.
        /// </summary>
        private DataGrid GetActiveGrid()
        {
            return (sections == null) ? null : this.GetActiveSection().Grid;
        }

        /// <summary>
        /// Null when there is no active grid or the grid has no GridState; callers treat this as
        /// nothing to filter.
        /// </summary>
        private GridState GetActiveGridState()
        {
            DataGrid grid = this.GetActiveGrid();
            GridState result;
            return ((grid != null && gridStates.TryGetValue(grid, out result)) ? result : null);
        }

        /// <summary>
        /// Shows the filter bar only outside detailed mode and only when the active grid has bound
        /// rows. It then copies every GridState value into the controls under the
        /// isUpdatingFilterUi guard. Each filter panel is shown only when its column is configured,
        /// so sections with fewer filters get a shorter bar.
        /// </summary>
        private void UpdateFilterBar()
        {
            // Returns early if the XAML fields have not been assigned yet.
            bool flag = this.FilterBar == null;
            if (!flag)
            {
                GridState state = this.GetActiveGridState();
                bool flag2 = !this.IsDetailedMode() && state?.Source != null && state.TotalCount > 0;
                this.FilterBar.Visibility = (flag2 ? Visibility.Visible : Visibility.Collapsed);
                if (flag2)
                {
                    this.isUpdatingFilterUi = true;
                    try
                    {
                        this.PrimaryFilterPanel.Visibility = (state.HasPrimaryFilter ? Visibility.Visible : Visibility.Collapsed);
                        this.PrimaryFilterBox.ItemsSource = state.PrimaryOptions;
                        this.PrimaryFilterBox.SelectedItem = state.PrimaryFilter;
                        this.SecondaryFilterPanel.Visibility = ((state.PathColumn != null) ? Visibility.Visible : Visibility.Collapsed);
                        // The label depends on whether the section joins two path columns into one
                        // option, as GetPathLabel does.
                        this.SecondaryFilterLabel.Text = ((state.SecondPathColumn != null) ? LocalizedStrings.GetString(1924483543) : LocalizedStrings.GetString(1924631802));
                        this.SecondaryFilterBox.ItemsSource = state.SecondaryOptions;
                        this.SecondaryFilterBox.SelectedItem = state.SecondaryFilter;
                        this.TertiaryFilterPanel.Visibility = ((state.RangeColumn != null) ? Visibility.Visible : Visibility.Collapsed);
                        // This text box is labelled with PrimaryLabel, while its visibility
                        // follows RangeColumn.
                        this.TertiaryFilterLabel.Text = state.PrimaryLabel;
                        this.FromFilterBox.Text = state.FromFilter;
                        this.FourthFilterPanel.Visibility = ((state.FourthColumn != null) ? Visibility.Visible : Visibility.Collapsed);
                        this.FourthFilterLabel.Text = state.FourthLabel;
                        this.FourthFilterBox.ItemsSource = state.FourthOptions;
                        this.FourthFilterBox.SelectedItem = state.TertiaryFilter;
                        this.SearchFilterBox.Text = state.SearchFilter;
                    }
                    finally
                    {
                        this.isUpdatingFilterUi = false;
                    }

                    // Runs after the guard is lifted; it only sets text and the enabled state, so
                    // no filter handler is involved.
                    this.UpdateFilterSummary(state);
                }
            }
        }

        /// <summary>
        /// Shows the visible and total row counts only while a filter is active; for example, a
        /// view filtered to 12 of 340 rows puts 12 and 340 into the localized pattern. The Clear
        /// button is enabled under the same condition.
        /// </summary>
        private void UpdateFilterSummary(GridState state)
        {
            bool flag = state?.View != null && state.HasActiveFilter();
            this.FilterSummaryText.Text = (flag ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924483524), state.View.Count, state.TotalCount) : string.Empty);
            this.ClearFilterButton.IsEnabled = flag;
        }

        /// <summary>
        /// Reads all three combo boxes together, so any one change writes every selection back. A
        /// null selection becomes the no-filter marker that BuildOptionList puts first and
        /// HasActiveFilter ignores.
        /// </summary>
        private void OnFilterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GridState state = this.GetActiveGridState();
            bool flag = this.isUpdatingFilterUi || state == null;
            if (!flag)
            {
                state.PrimaryFilter = ((this.PrimaryFilterBox.SelectedItem as string) ?? LocalizedStrings.GetString(1924627199));
                state.SecondaryFilter = ((this.SecondaryFilterBox.SelectedItem as string) ?? LocalizedStrings.GetString(1924627199));
                state.TertiaryFilter = ((this.FourthFilterBox.SelectedItem as string) ?? LocalizedStrings.GetString(1924627199));
                this.ApplyFilter(state);
            }
        }

        /// <summary>
        /// Text changes are not applied here. Stopping and restarting the timer postpones
        /// ApplyFilter until typing pauses.
        /// </summary>
        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            bool flag = this.isUpdatingFilterUi;
            if (!flag)
            {
                this.filterTimer.Stop();
                this.filterTimer.Start();
            }
        }

        /// <summary>
        /// The timer is stopped first so each pause fires only one tick. The text is read from the
        /// boxes at tick time and written to whichever grid is active at that moment.
        /// </summary>
        private void OnFilterTimerTick(object sender, EventArgs e)
        {
            this.filterTimer.Stop();
            GridState state = this.GetActiveGridState();
            bool flag = state == null;
            if (!flag)
            {
                state.FromFilter = (this.FromFilterBox.Text ?? string.Empty);
                state.SearchFilter = (this.SearchFilterBox.Text ?? string.Empty);
                this.ApplyFilter(state);
            }
        }

        /// <summary>
        /// Stops a pending text filter so it cannot apply old text after the reset. UpdateFilterBar
        /// then empties the controls before the view is filtered again.
        /// </summary>
        private void OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            this.filterTimer.Stop();
            GridState state = this.GetActiveGridState();
            bool flag = state == null;
            if (!flag)
            {
                state.ClearFilters();
                this.UpdateFilterBar();
                this.ApplyFilter(state);
            }
        }

        /// <summary>
        /// Sets or removes the view's predicate. With no active filter the predicate is null and
        /// every row shows. Otherwise a FilterMatcher is built holding the parsed range filter and
        /// the trimmed search text, and its Matches method becomes the predicate. Setting Filter
        /// makes the view test all rows again.
        /// </summary>
        private void ApplyFilter(GridState state)
        {
            FilterRequest request = new FilterRequest();
            request.State = state;
            request.Owner = this;
            // Nothing can be filtered before rows have been bound.
            bool flag = request.State.View == null;
            if (!flag)
            {
                bool flag2 = !request.State.HasActiveFilter();
                if (flag2)
                {
                    request.State.View.Filter = null;
                }
                else
                {
                    FilterMatcher matcher = new FilterMatcher();
                    matcher.Request = request;
                    // ParseValueFilter returns null when the range text holds no usable entry, and
                    // FilterMatcher receives that null as its Filter.
                    matcher.Filter = ValueFilter.ParseValueFilter(matcher.Request.State.FromFilter);
                    matcher.SearchText = matcher.Request.State.SearchFilter.Trim();
                    matcher.Request.State.View.Filter = new Predicate<object>(matcher.Matches);
                }

                // The summary line belongs to the active grid only; other grids are filtered
                // without touching it.
                bool flag3 = request.State == this.GetActiveGridState();
                if (flag3)
                {
                    this.UpdateFilterSummary(request.State);
                }
            }
        }

        /// <summary>
        /// Builds the choices for the three combo boxes from every source row, not just the visible
        /// ones, so options do not disappear as other filters narrow the view. A selection missing
        /// from the new options falls back to the no-filter marker, so a choice carried over from
        /// old rows cannot hide every new row.
        /// </summary>
        private void RebuildFilterOptions(GridState state)
        {
            FilterOptionsBuilder builder = new FilterOptionsBuilder();
            builder.Owner = this;
            builder.State = state;
            List<object> list = builder.State.Source.Cast<object>().ToList();
            // Passing null when the section has no primary filter gives a list that holds only the
            // no-filter marker.
            builder.State.PrimaryOptions = BuildOptionList(builder.State.HasPrimaryFilter ? list.Select(new Func<object, string>(builder.GetPrimaryValue)) : null, true);
            // Path labels are grouped by the cached key selector and one pair is kept per group.
            // The pairs are ordered by their numeric part, then by their text, and are not sorted
            // again, so this is the order shown.
            builder.State.SecondaryOptions = BuildOptionList(
                (builder.State.PathColumn == null) ? null : list
                    .Select(new Func<object, LabeledPair<string, double>>(builder.CreatePathLabel))
                    .GroupBy(DelegateCache.GroupKeySelector ?? (DelegateCache.GroupKeySelector = new Func<LabeledPair<string, double>, string>(DelegateCache.Instance.GetGroupKey)))
                    .Select(DelegateCache.GroupFirstSelector ?? (DelegateCache.GroupFirstSelector = new Func<IGrouping<string, LabeledPair<string, double>>, LabeledPair<string, double>>(DelegateCache.Instance.GetFirst)))
                    .OrderBy(DelegateCache.GroupValueSelector ?? (DelegateCache.GroupValueSelector = new Func<LabeledPair<string, double>, double>(DelegateCache.Instance.GetOrderValue)))
                    .ThenBy(DelegateCache.GroupOrderSelector ?? (DelegateCache.GroupOrderSelector = new Func<LabeledPair<string, double>, string>(DelegateCache.Instance.GetOrderText)), StringComparer.CurrentCulture)
                    .Select(DelegateCache.GroupDisplaySelector ?? (DelegateCache.GroupDisplaySelector = new Func<LabeledPair<string, double>, string>(DelegateCache.Instance.GetDisplayText))),
                false);
            builder.State.FourthOptions = BuildOptionList(
                (builder.State.FourthColumn == null) ? null : list.Select(new Func<object, string>(builder.GetFourthValue)), true);
            // Contains uses ordinal string equality, so a stored selection survives only if it
            // equals an option exactly.
            if (!builder.State.PrimaryOptions.Contains(builder.State.PrimaryFilter))
            {
                builder.State.PrimaryFilter = LocalizedStrings.GetString(1924627199);
            }

            if (!builder.State.SecondaryOptions.Contains(builder.State.SecondaryFilter))
            {
                builder.State.SecondaryFilter = LocalizedStrings.GetString(1924627199);
            }

            if (!builder.State.FourthOptions.Contains(builder.State.TertiaryFilter))
            {
                builder.State.TertiaryFilter = LocalizedStrings.GetString(1924627199);
            }
        }

        /// <summary>
        /// Always puts the no-filter marker first, followed by distinct values that pass the
        /// non-empty filter. With sort true the values are ordered by the cached placeholder rank,
        /// then by numeric key, then by text in the current culture; with sort false the incoming
        /// order is kept. A null input gives a one-entry list.
        /// </summary>
        private static List<string> BuildOptionList(IEnumerable<string> values, bool sort)
        {
            List<string> list = new List<string> { LocalizedStrings.GetString(1924627199) };
            bool flag = values == null;
            List<string> result;
            if (flag)
            {
                result = list;
            }
            else
            {
                // Distinct uses default string equality, so values that differ only in case stay
                // separate options.
                IEnumerable<string> enumerable = values.Where(DelegateCache.NonEmptyFilter ?? (DelegateCache.NonEmptyFilter = new Func<string, bool>(DelegateCache.Instance.IsNotEmpty))).Distinct();
                bool flag2 = sort;
                if (flag2)
                {
                    enumerable = enumerable
                        .OrderBy(DelegateCache.PlaceholderOrderKey ?? (DelegateCache.PlaceholderOrderKey = new Func<string, int>(DelegateCache.Instance.GetPlaceholderRank)))
                        .ThenBy(DelegateCache.DoubleOrderKey ?? (DelegateCache.DoubleOrderKey = new Func<string, double>(DelegateCache.Instance.GetNumericKey)))
                        .ThenBy(DelegateCache.TextOrderKey ?? (DelegateCache.TextOrderKey = new Func<string, string>(DelegateCache.Instance.GetTextKey)), StringComparer.CurrentCulture);
                }

                list.AddRange(enumerable);
                result = list;
            }

            return result;
        }

        /// <summary>
        /// Formats the first path column of a row and, when a second column is configured, appends
        /// a separator and the second column's text. The result serves as both the option label and
        /// the grouping key for the secondary filter.
        /// </summary>
        private string GetPathLabel(GridState state, object item)
        {
            string text = this.GetPropertyText(item, state.PathColumn);
            bool flag = state.SecondPathColumn != null;
            if (flag)
            {
                text = text + LocalizedStrings.GetString(1924555694) + this.GetPropertyText(item, state.SecondPathColumn);
            }

            return text;
        }

        /// <summary>
        /// Returns the text the search box is matched against for one row, built once and cached
        /// per item in the grid state. It finds the grid that owns this state, takes each column's
        /// path through the cached selector, keeps the paths the cached filter accepts and joins
        /// the cell texts from cache.GetCellText with a separator.
        /// </summary>
        private string GetSearchText(GridState state, object item)
        {
            ColumnCache cache = new ColumnCache();
            cache.State = state;
            cache.Owner = this;
            cache.Item = item;
            string text;
            bool flag = cache.State.SearchTextCache.TryGetValue(cache.Item, out text);
            string result;
            if (flag)
            {
                result = text;
            }
            else
            {
                // First throws if no gridStates entry satisfies IsOwnerEntry, so the state must be
                // one registered in InitializeFilters.
                DataGrid key = this.gridStates.First(new Func<KeyValuePair<DataGrid, GridState>, bool>(cache.IsOwnerEntry)).Key;
                text = string.Join(LocalizedStrings.GetString(1924483360), key.Columns
                    .Select(DelegateCache.ColumnPathSelector ?? (DelegateCache.ColumnPathSelector = new Func<DataGridColumn, string>(DelegateCache.Instance.GetColumnPath)))
                    .Where(DelegateCache.PathFilter ?? (DelegateCache.PathFilter = new Func<string, bool>(DelegateCache.Instance.IsColumnPath)))
                    .Select(new Func<string, string>(cache.GetCellText)));
                // Entries are keyed by the row object. BindGridSource clears the dictionary on
                // every rebind, so changed values are picked up.
                cache.State.SearchTextCache[cache.Item] = text;
                result = text;
            }

            return result;
        }

        /// <summary>
        /// Formats IFormattable values such as numbers and dates with the current culture, the same
        /// culture ValueFilter uses when it parses typed numbers. Null values and unresolved paths
        /// give an empty string.
        /// </summary>
        private string GetPropertyText(object item, string path)
        {
            object obj = this.GetPropertyValue(item, path);
            string result;
            if (obj is IFormattable formattable)
            {
                result = formattable.ToString(null, CultureInfo.CurrentCulture);
            }
            else
            {
                string text = (obj != null) ? obj.ToString() : null;
                result = ((text != null) ? text : string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Resolves a dotted path by reflection, one public property per segment, starting from the
        /// item's runtime type and then following each property's declared type. It returns null
        /// for a null item, an empty path, an unknown segment or a null value partway along the
        /// path.
        /// </summary>
        private object GetPropertyValue(object item, string path)
        {
            bool flag = item == null || string.IsNullOrEmpty(path);
            object result;
            if (flag)
            {
                result = null;
            }
            else
            {
                Tuple<Type, string> tuple = Tuple.Create(item.GetType(), path);
                bool flag2 = !propertyPathCache.TryGetValue(tuple, out PropertyInfo[] array);
                if (flag2)
                {
                    List<PropertyInfo> list = new List<PropertyInfo>();
                    Type type = item.GetType();
                    // Example: for path Link.Number, Link is looked up on the row type and Number
                    // on the declared type of Link. If either is missing, the whole chain is null.
                    string[] array2 = path.Split(new char[] { '.' });
                    for (int i = 0; i < array2.Length; i++)
                    {
                        PropertyInfo property = type?.GetProperty(array2[i]);
                        bool flag3 = property == null;
                        if (flag3)
                        {
                            list = null;
                            break;
                        }

                        list.Add(property);
                        type = property.PropertyType;
                    }

                    array = list?.ToArray();
                    // Failures are cached as null too, so a path missing on a type costs one
                    // reflection lookup per type rather than one per row.
                    this.propertyPathCache[tuple] = array;
                }

                bool flag4 = array == null;
                if (flag4)
                {
                    result = null;
                }
                else
                {
                    object obj = item;
                    foreach (PropertyInfo propertyInfo in array)
                    {
                        // A null value partway along the path ends the walk with null instead of
                        // calling GetValue on null.
                        bool flag5 = obj == null;
                        if (flag5)
                        {
                            return null;
                        }

                        obj = propertyInfo.GetValue(obj);
                    }

                    result = obj;
                }
            }

            return result;
        }

        private static double ToSortNumber(object value)
        {
            bool flag = value == null;
            double result;
            if (flag)
            {
                result = double.MaxValue;
            }
            else
            {
                bool flag2 = value is IConvertible && !(value is string);
                if (flag2)
                {
                    try
                    {
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                    }
                    catch (InvalidCastException)
                    {
                    }
                }

                result = (double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out double num) ? num : double.MaxValue);
            }

            return result;
        }

        /// <summary>
        /// Looks up the one section registered for a kind. First throws InvalidOperationException
        /// for a kind that BuildSections did not register.
        /// </summary>
        private ViewSection GetSection(SimulationAsset kind)
        {
            KindMatcher matcher = new KindMatcher();
            matcher.Kind = kind;
            return this.sections.First(new Func<ViewSection, bool>(matcher.Matches));
        }

        private ViewSection GetActiveSection()
        {
            return this.GetSection(this.activeKind);
        }

        /// <summary>
        /// Positional factory for a filter configuration. A null column hides the matching panel in
        /// UpdateFilterBar and leaves only the no-filter entry in the matching option list in
        /// RebuildFilterOptions.
        /// </summary>
        private static GridState CreateGridState(bool hasPrimaryFilter, string pathColumn, string secondPathColumn, string primaryLabel, string rangeColumn, string fourthLabel, string fourthColumn)
        {
            return new GridState
            {
                HasPrimaryFilter = hasPrimaryFilter,
                PathColumn = pathColumn,
                SecondPathColumn = secondPathColumn,
                PrimaryLabel = primaryLabel,
                RangeColumn = rangeColumn,
                FourthLabel = fourthLabel,
                FourthColumn = fourthColumn
            };
        }

        /// <summary>
        /// Declares each section once: which elements it shows, its grid and filter columns, how it
        /// reads its table from NetworkData and how it loads results from an output directory.
        /// Sections with an import button also say how the import file is remembered and imported.
        /// Sections with a Status load through EnsureSectionLoaded; the first two have no Status
        /// and are redrawn by their Refresh action instead.
        /// </summary>
        private void BuildSections()
        {
            List<ViewSection> list = new List<ViewSection>();
            // This entry must come first to match the initial activeKind, since BuildKindList
            // selects index 0.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.创建EvalNetd文件,
                Title = LocalizedStrings.GetString(1924483368),
                IconKey = LocalizedStrings.GetString(1924483332),
                Elements = new FrameworkElement[] { this.ConfigScrollViewer },
                Refresh = new Action(this.RefreshSummaryLists)
            });
            // This grid has no primary or path filter, only the range box and the free-text
            // search.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.查看EvalNetd,
                Title = LocalizedStrings.GetString(1924483453),
                IconKey = LocalizedStrings.GetString(1924483422),
                Grid = this.DcmGrid,
                Elements = new FrameworkElement[] { this.DcmGrid },
                GridState = CreateGridState(false, null, null, LocalizedStrings.GetString(1924535370), LocalizedStrings.GetString(1924535370), null, null),
                Refresh = new Action(this.RefreshDcmGrid)
            });
            // The ActionDescriptor below is used by StartImport and RunImport for a file the user
            // picks. Evaluator is called only by LoadSectionResults, with the project's output
            // directory.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.linkEvaluation属性,
                Title = LocalizedStrings.GetString(1924399888),
                IconKey = LocalizedStrings.GetString(1924483422),
                Grid = this.LinkEvaluationGrid,
                Elements = new FrameworkElement[] { this.LinkEvaluationGrid },
                DependentElements = new FrameworkElement[] { this.FirstActionButton },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), LocalizedStrings.GetString(1924408984), LocalizedStrings.GetString(1924483749), LocalizedStrings.GetString(1924535370), null, null),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924483752),
                ReadyHint = LocalizedStrings.GetString(1924483826),
                TableSelector = DelegateCache.ResultSelectorOne ?? (DelegateCache.ResultSelectorOne = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectLinkEvaluation)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(this.EvaluateLinkResults),
                ActionDescriptor = new ActionDescriptor
                {
                    Button = this.FirstActionButton,
                    DialogTitle = LocalizedStrings.GetString(1924483816),
                    FileFilter = LocalizedStrings.GetString(1924483647),
                    GetFile = DelegateCache.PathSelectorOne ?? (DelegateCache.PathSelectorOne = new Func<VHelperFile, string>(DelegateCache.Instance.GetLinkEvaluationFile)),
                    SetFile = DelegateCache.PathSetterOne ?? (DelegateCache.PathSetterOne = new Action<VHelperFile, string>(DelegateCache.Instance.SetLinkEvaluationFile)),
                    ProgressTitle = LocalizedStrings.GetString(1924483609),
                    EmptyMessage = LocalizedStrings.GetString(1924483711),
                    ErrorTitle = LocalizedStrings.GetString(1924484019),
                    Import = new Func<VISSIMNetwork, string, string, ErrorResult>(this.ImportLinkEvaluation)
                }
            });
            // AutoRefresh makes LoadSectionResults call ClearSectionResults when the output
            // directory is missing, before it marks the section complete.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.centicsEvaluation属性,
                Title = LocalizedStrings.GetString(1924483983),
                IconKey = LocalizedStrings.GetString(1924484088),
                Grid = this.RecordGrid,
                Elements = new FrameworkElement[] { this.RecordGrid },
                DependentElements = new FrameworkElement[] { this.FourthActionButton },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), null, LocalizedStrings.GetString(1924540278), LocalizedStrings.GetString(1924484073), LocalizedStrings.GetString(1924416607), LocalizedStrings.GetString(1924484060)),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924484035),
                ReadyHint = LocalizedStrings.GetString(1924540278),
                TableSelector = DelegateCache.ResultSelectorTwo ?? (DelegateCache.ResultSelectorTwo = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectLaneSamples)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(this.EvaluateLaneSamples),
                AutoRefresh = true,
                ActionDescriptor = new ActionDescriptor
                {
                    Button = this.FourthActionButton,
                    DialogTitle = LocalizedStrings.GetString(1924483873),
                    FileFilter = LocalizedStrings.GetString(1924483842),
                    GetFile = DelegateCache.PathSelectorTwo ?? (DelegateCache.PathSelectorTwo = new Func<VHelperFile, string>(DelegateCache.Instance.GetLaneSampleFile)),
                    SetFile = DelegateCache.PathSetterTwo ?? (DelegateCache.PathSetterTwo = new Action<VHelperFile, string>(DelegateCache.Instance.SetLaneSampleFile)),
                    ProgressTitle = LocalizedStrings.GetString(1924484035),
                    EmptyMessage = LocalizedStrings.GetString(1924483962),
                    ErrorTitle = LocalizedStrings.GetString(1924484276),
                    Import = new Func<VISSIMNetwork, string, string, ErrorResult>(this.ImportLaneSamples)
                }
            });
            // TracksOutputPath stores a listing of the output directory in Status.ResultPath after
            // each load, so EnsureSectionLoaded can notice later changes and load again.
            // ExtraButtons adds the settings button to the buttons that are enabled and disabled
            // with this section's status.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.交通量,
                Title = LocalizedStrings.GetString(1924484224),
                IconKey = LocalizedStrings.GetString(1924484349),
                Grid = this.VolumeGrid,
                Elements = new FrameworkElement[] { this.VolumeGrid, this.VolumeOptionsBorder },
                DependentElements = new FrameworkElement[] { this.LinkActionsPanel },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), LocalizedStrings.GetString(1924408984), LocalizedStrings.GetString(1924540283), LocalizedStrings.GetString(1924484317), LocalizedStrings.GetString(1924484288), LocalizedStrings.GetString(1924484159)),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924484118),
                ReadyHint = LocalizedStrings.GetString(1924540283),
                TableSelector = DelegateCache.ResultSelectorThree ?? (DelegateCache.ResultSelectorThree = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectVolumes)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(ResultProcessor.LoadNodeResults),
                AutoRefresh = true,
                TracksOutputPath = true,
                ExtraButtons = new Button[] { this.ExtraActionButton },
                ActionDescriptor = new ActionDescriptor
                {
                    Button = this.ExportButton,
                    DialogTitle = LocalizedStrings.GetString(1924484212),
                    FileFilter = LocalizedStrings.GetString(1924484177),
                    GetFile = DelegateCache.PathSelectorThree ?? (DelegateCache.PathSelectorThree = new Func<VHelperFile, string>(DelegateCache.Instance.GetVolumeFile)),
                    SetFile = DelegateCache.PathSetterThree ?? (DelegateCache.PathSetterThree = new Action<VHelperFile, string>(DelegateCache.Instance.SetVolumeFile)),
                    ProgressTitle = LocalizedStrings.GetString(1924484118),
                    EmptyMessage = LocalizedStrings.GetString(1924484169),
                    ErrorTitle = LocalizedStrings.GetString(1924484507),
                    Import = DelegateCache.ImporterOne ?? (DelegateCache.ImporterOne = new Func<VISSIMNetwork, string, string, ErrorResult>(DelegateCache.Instance.ImportVolumes))
                }
            });
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.link_eav,
                Title = LocalizedStrings.GetString(1924484567),
                IconKey = LocalizedStrings.GetString(1924484547),
                Grid = this.RunSummaryGrid,
                Elements = new FrameworkElement[] { this.RunSummaryGrid },
                DependentElements = new FrameworkElement[] { this.SecondActionButton },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), LocalizedStrings.GetString(1924408984), LocalizedStrings.GetString(1924484385), LocalizedStrings.GetString(1924484381), null, null),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924484358),
                ReadyHint = LocalizedStrings.GetString(1924484474),
                TableSelector = DelegateCache.ResultSelectorFour ?? (DelegateCache.ResultSelectorFour = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectRunSummaries)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(ResultProcessor.LoadQueueCounterResults),
                ActionDescriptor = new ActionDescriptor
                {
                    Button = this.SecondActionButton,
                    DialogTitle = LocalizedStrings.GetString(1924484462),
                    FileFilter = LocalizedStrings.GetString(1924484787),
                    GetFile = DelegateCache.PathSelectorFour ?? (DelegateCache.PathSelectorFour = new Func<VHelperFile, string>(DelegateCache.Instance.GetRunSummaryFile)),
                    SetFile = DelegateCache.PathSetterFour ?? (DelegateCache.PathSetterFour = new Action<VHelperFile, string>(DelegateCache.Instance.SetRunSummaryFile)),
                    ProgressTitle = LocalizedStrings.GetString(1924484358),
                    EmptyMessage = LocalizedStrings.GetString(1924484755),
                    ErrorTitle = LocalizedStrings.GetString(1924484821),
                    Import = DelegateCache.ImporterTwo ?? (DelegateCache.ImporterTwo = new Func<VISSIMNetwork, string, string, ErrorResult>(DelegateCache.Instance.ImportRunSummaries))
                }
            });
            this.AddQueueCounterSection(list);
            // NotePanel is shown only with this section. StartImport reads the note text from it
            // for every import.
            list.Add(new ViewSection
            {
                Kind = SimulationAsset.queue_counter明细,
                Title = LocalizedStrings.GetString(1924484694),
                IconKey = LocalizedStrings.GetString(1924485040),
                Grid = this.QueueDetailGrid,
                Elements = new FrameworkElement[] { this.QueueDetailGrid },
                DependentElements = new FrameworkElement[] { this.ThirdActionButton, this.NotePanel },
                GridState = CreateGridState(true, LocalizedStrings.GetString(1924409000), LocalizedStrings.GetString(1924408984), LocalizedStrings.GetString(1924535370), LocalizedStrings.GetString(1924535370), null, null),
                Status = new SectionStatus(),
                PendingMessage = LocalizedStrings.GetString(1924485012),
                ReadyHint = LocalizedStrings.GetString(1924485106),
                TableSelector = DelegateCache.ResultSelectorSix ?? (DelegateCache.ResultSelectorSix = new Func<NetworkData, NetworkTable>(DelegateCache.Instance.SelectQueueDetails)),
                Evaluator = new Func<VISSIMNetwork, string, ErrorResult>(ResultProcessor.LoadTravelTimeResults),
                ActionDescriptor = new ActionDescriptor
                {
                    Button = this.ThirdActionButton,
                    DialogTitle = LocalizedStrings.GetString(1924485100),
                    FileFilter = LocalizedStrings.GetString(1924484927),
                    GetFile = DelegateCache.PathSelectorFive ?? (DelegateCache.PathSelectorFive = new Func<VHelperFile, string>(DelegateCache.Instance.GetQueueDetailFile)),
                    SetFile = DelegateCache.PathSetterFive ?? (DelegateCache.PathSetterFive = new Action<VHelperFile, string>(DelegateCache.Instance.SetQueueDetailFile)),
                    ProgressTitle = LocalizedStrings.GetString(1924484868),
                    EmptyMessage = LocalizedStrings.GetString(1924484990),
                    ErrorTitle = LocalizedStrings.GetString(1924485302),
                    Import = new Func<VISSIMNetwork, string, string, ErrorResult>(this.ImportQueueDetails)
                }
            });
            this.AddSignalTimingSection(list);
            this.sections = list;
        }

        /// <summary>
        /// Creates one list item per section showing its icon and title. It selects the first item
        /// and only then subscribes the Selected handlers, so the initial selection does not call
        /// ActivateKind during construction. FindResource throws if an icon or style key is missing
        /// from the resources.
        /// </summary>
        private void BuildKindList()
        {
            foreach (ViewSection section in this.sections)
            {
                section.ListItem = new ListBoxItem
                {
                    Padding = new Thickness(4.0, 3.0, 4.0, 3.0),
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            new Image
                            {
                                Style = (Style)this.FindResource(LocalizedStrings.GetString(1924561175)),
                                Margin = new Thickness(0.0, 0.0, 7.0, 0.0),
                                Source = (ImageSource)this.FindResource(section.IconKey)
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                Text = section.Title
                            }
                        }
                    }
                };
                this.KindList.Items.Add(section.ListItem);
            }

            // Selecting before the handlers are attached avoids an activation while network is
            // still null.
            this.KindList.SelectedIndex = 0;
            foreach (ViewSection section2 in this.sections)
            {
                // Each handler carries its own kind, so selecting that item later activates
                // exactly this section.
                SectionSelectionHandler handler = new SectionSelectionHandler();
                handler.Owner = this;
                handler.Kind = section2.Kind;
                section2.ListItem.Selected += handler.OnSectionSelected;
            }
        }

        /// <summary>
        /// Redraws a section without starting a load. Sections with a Refresh action rebuild
        /// themselves; the others rebind their grid and status from the current network tables.
        /// </summary>
        private void RefreshSection(ViewSection section)
        {
            bool flag = section.Refresh != null;
            if (flag)
            {
                section.Refresh();
            }
            else
            {
                this.UpdateSectionGrid(section);
            }
        }

        /// <summary>
        /// Only redraws the section; it neither makes the section active nor starts a load.
        /// </summary>
        internal void ShowKind(SimulationAsset kind)
        {
            this.RefreshSection(this.GetSection(kind));
        }

        /// <summary>
        /// Rebinds the section's grid to the current table rows through BindGridSource. Only for
        /// the active section does it also update the action buttons, status text, row count and
        /// placeholder message. ItemsSource is reassigned only when the bound object changes, so an
        /// unchanged view is not reset on the grid.
        /// </summary>
        private void UpdateSectionGrid(ViewSection section)
        {
            IList items = (this.network == null) ? null : section.TableSelector(this.network.Results).GetRows();
            IEnumerable enumerable = this.BindGridSource(section.Grid, items);
            bool flag2 = section.Grid.ItemsSource != enumerable;
            if (flag2)
            {
                section.Grid.ItemsSource = enumerable;
            }

            bool flag3 = this.activeKind != section.Kind;
            if (!flag3)
            {
                SectionStatus status = section.Status;
                foreach (Button button in section.GetActionButtons())
                {
                    // Buttons are enabled only with a network and when CanRun holds, that is when
                    // the section is idle or finished. They stay disabled during a load or an
                    // import.
                    button.IsEnabled = (this.network != null && status.CanRun());
                }

                // The count comes from the table, not from the filtered view, so it shows all rows
                // whatever filters are set.
                this.UpdateStatus((this.network == null) ? 0 : section.TableSelector(this.network.Results).Count, status.IsRunning, status.IsComplete, status.LastResult, status.StatusMessage, section.PendingMessage);
            }
        }

        /// <summary>
        /// Starts loading a section's rows if it is idle. If the table already has rows, the
        /// section is marked complete at once. Otherwise the grid shows the loading state and
        /// LoadSectionResults is queued with the current version, network and path, so the status
        /// can render first and a stale load is dropped. For a section that tracks its output
        /// directory and has finished, a changed directory listing resets the status so the load
        /// runs again.
        /// </summary>
        private void EnsureSectionLoaded(ViewSection section)
        {
            RefreshContext context = new RefreshContext();
            context.Owner = this;
            context.Section = section;
            // Without a network or a project path nothing is loaded, and the status stays as it
            // is.
            bool flag = this.network == null || string.IsNullOrEmpty(this.projectPath);
            if (!flag)
            {
                SectionStatus status = context.Section.Status;
                bool flag2 = context.Section.TracksOutputPath && status.IsRunning && status.IsComplete && !status.HasFailed;
                if (flag2)
                {
                    string text = DescribeDirectory(this.GetOutputDirectory(this.projectPath));
                    // A null listing means the directory could not be read; the earlier result is
                    // then kept rather than reset.
                    bool flag3 = text != null && text != status.ResultPath;
                    if (flag3)
                    {
                        bool flag4 = context.Section.TableSelector(this.network.Results).Count > 0;
                        context.Section.TableSelector(this.network.Results).ResetRows();
                        bool flag5 = flag4;
                        if (flag5)
                        {
                            this.GetHost()?.RefreshView();
                        }

                        status.IsRunning = false;
                        status.IsComplete = false;
                        status.LastResult = null;
                    }
                }

                // Example: a section still marked running by an earlier call is skipped, so two
                // quick activations queue only one load.
                bool isRunning = status.IsRunning;
                if (!isRunning)
                {
                    status.IsRunning = true;
                    status.StatusMessage = LocalizedStrings.GetString(1924485154);
                    bool flag6 = context.Section.TableSelector(this.network.Results).Count > 0;
                    if (flag6)
                    {
                        status.IsComplete = true;
                        status.StatusMessage = LocalizedStrings.GetString(1924485131);
                        bool tracksOutputPath = context.Section.TracksOutputPath;
                        if (tracksOutputPath)
                        {
                            // Stores the current directory listing as the baseline for the next
                            // change check.
                            status.ResultPath = DescribeDirectory(this.GetOutputDirectory(this.projectPath));
                        }

                        this.UpdateSectionGrid(context.Section);
                    }
                    else
                    {
                        this.UpdateSectionGrid(context.Section);
                        context.Version = this.loadVersion;
                        context.Network = this.network;
                        context.FilePath = this.projectPath;
                        // ContextIdle runs after rendering and input, so the loading message is
                        // visible before the evaluation, which may be long, runs on the UI thread.
                        this.Dispatcher.BeginInvoke(new Action(context.RunDeferred), DispatcherPriority.ContextIdle, Array.Empty<object>());
                    }
                }
            }
        }

        /// <summary>
        /// True only if no LoadProject has run since the work was queued and the view still holds
        /// the same network object. Both are checked because ReloadProject keeps the network but
        /// still increments the version.
        /// </summary>
        private bool IsCurrentLoad(VISSIMNetwork candidate, int version)
        {
            return version == this.loadVersion && candidate == this.network;
        }

        /// <summary>
        /// Sums the per-file values from the cached length selector over the files in the top
        /// directory that match the localized search pattern. Any exception, for example from a
        /// missing or unreadable directory, gives 0, which LoadSectionResults treats as a small
        /// directory.
        /// </summary>
        internal static long GetDirectorySize(string directory)
        {
            long result;
            try
            {
                result = Directory.GetFiles(directory, LocalizedStrings.GetString(1924534946)).Sum(DelegateCache.FileLengthSelector ?? (DelegateCache.FileLengthSelector = new Func<string, long>(DelegateCache.Instance.GetFileLength)));
            }
            catch (Exception)
            {
                result = 0L;
            }

            return result;
        }

        /// <summary>
        /// Deferred part of EnsureSectionLoaded. It returns at once if the load is stale. Otherwise
        /// it checks that the project path has a directory and a file name and that the output
        /// directory exists. It then either marks the section complete with LastResult false or
        /// runs the section's Evaluator on that directory.
        /// </summary>
        private void LoadSectionResults(ViewSection section, VISSIMNetwork loadedNetwork, string path, int version)
        {
            ExportContext context = new ExportContext();
            context.Section = section;
            context.Network = loadedNetwork;
            bool flag = !this.IsCurrentLoad(context.Network, version);
            if (!flag)
            {
                SectionStatus status = context.Section.Status;
                context.FilePath = this.GetOutputDirectory(path);
                // Example: a bare file name with no directory part and an output directory that
                // does not exist both lead to the no-results branch.
                bool flag2 = string.IsNullOrEmpty(Path.GetDirectoryName(path)) || string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(path)) || string.IsNullOrEmpty(context.FilePath) || !Directory.Exists(context.FilePath);
                if (flag2)
                {
                    bool autoRefresh = context.Section.AutoRefresh;
                    if (autoRefresh)
                    {
                        this.ClearSectionResults(context.Section, context.Network);
                    }

                    status.IsComplete = true;
                    status.LastResult = false;
                    status.StatusMessage = LocalizedStrings.GetString(1924485222);
                    bool tracksOutputPath = context.Section.TracksOutputPath;
                    if (tracksOutputPath)
                    {
                        // The same placeholder text that DescribeDirectory returns for a missing
                        // directory, so a later change check compares like with like.
                        status.ResultPath = LocalizedStrings.GetString(1924485208);
                    }

                    this.UpdateSectionGrid(context.Section);
                }
                else
                {
                    // LastResult true means the output directory was found, even if it then yields
                    // no rows; UpdateStatus uses it to choose the empty-result message.
                    status.LastResult = true;
                    // Directories whose matched files total under 8,388,608 bytes (8 × 1024 ×
                    // 1024) are evaluated directly; larger ones run under a progress dialog. Only
                    // the direct call passes its result to HandleResult.
                    bool flag3 = GetDirectorySize(context.FilePath) < 8388608L;
                    if (flag3)
                    {
                        this.HandleResult(context.Section.Evaluator(context.Network, context.FilePath));
                    }
                    else
                    {
                        this.RunWithProgress(LocalizedStrings.GetString(1924485198), context.Section.PendingMessage + LocalizedStrings.GetString(1924485540), Path.GetFileName(context.FilePath), new Func<ErrorResult>(context.Evaluate));
                    }

                    // Checked again because the evaluation ran in between. If a newer LoadProject
                    // happened meanwhile, these results belong to a replaced load and the status
                    // is left alone.
                    bool flag4 = this.IsCurrentLoad(context.Network, version);
                    if (flag4)
                    {
                        status.IsComplete = true;
                        status.StatusMessage = LocalizedStrings.GetString(1924485511);
                        bool tracksOutputPath2 = context.Section.TracksOutputPath;
                        if (tracksOutputPath2)
                        {
                            status.ResultPath = DescribeDirectory(context.FilePath);
                        }

                        this.UpdateSectionGrid(context.Section);
                    }
                }
            }
        }

        /// <summary>
        /// All import buttons share this handler. The section is found by comparing the sender with
        /// each ActionDescriptor.Button, and First throws if a button is wired here without a
        /// matching descriptor.
        /// </summary>
        private void OnImportButtonClick(object sender, RoutedEventArgs e)
        {
            SectionLookup lookup = new SectionLookup();
            lookup.Sender = sender;
            this.StartImport(this.sections.First(new Func<ViewSection, bool>(lookup.MatchesAction)));
        }

        /// <summary>
        /// Runs the synchronous part of an import. It checks the network, picks the file (or takes
        /// presetImportFile), stores it on the project as a project-relative path, sets the section
        /// to running with an importing message and queues RunImport at ContextIdle. The file is
        /// stored before the import runs, and RunImport clears it again if the import fails.
        /// </summary>
        private void StartImport(ViewSection section)
        {
            EvaluationRunner runner = new EvaluationRunner();
            runner.Owner = this;
            runner.Section = section;
            bool flag = !this.EnsureNetworkLoaded();
            if (!flag)
            {
                ActionDescriptor descriptor = runner.Section.ActionDescriptor;
                // When this section's last imported file is known, the dialog opens in that file's
                // folder.
                bool flag2 = !this.TrySelectFile(descriptor.DialogTitle, descriptor.FileFilter, (this.projectFile == null) ? null : descriptor.GetFile(this.projectFile), out string text);
                if (!flag2)
                {
                    bool flag3 = this.projectFile != null;
                    if (flag3)
                    {
                        descriptor.SetFile(this.projectFile, this.ToProjectRelativePath(text));
                        this.ProjectFileChanged?.Invoke(this, EventArgs.Empty);
                    }

                    // LastResult and HasFailed are cleared so that UpdateStatus shows the
                    // in-progress message rather than an earlier outcome.
                    SectionStatus status = runner.Section.Status;
                    status.IsRunning = true;
                    status.IsComplete = false;
                    status.LastResult = null;
                    status.HasFailed = false;
                    status.StatusMessage = LocalizedStrings.GetString(1924542969) + Path.GetFileName(text) + LocalizedStrings.GetString(1924485628);
                    this.UpdateSectionGrid(runner.Section);
                    // The values are captured now, so the deferred run uses this network and file
                    // even if the view changes before it executes.
                    runner.Version = this.loadVersion;
                    runner.Network = this.network;
                    runner.FilePath = text;
                    // Trimmed text from the note box that is shown with the queue detail section.
                    runner.Note = this.NoteBox.Text.Trim();
                    this.Dispatcher.BeginInvoke(new Action(runner.RunDeferred), DispatcherPriority.ContextIdle, Array.Empty<object>());
                }
            }
        }

        /// <summary>
        /// Deferred part of an import. It skips stale work, runs the descriptor's Import under a
        /// progress dialog and sorts the outcome into error, empty or success. On an error or an
        /// exception the remembered file is cleared from the project. Whenever the import did not
        /// succeed and the load is still current, the status is reset and EnsureSectionLoaded runs,
        /// so the section falls back to results from the output directory.
        /// </summary>
        private void RunImport(ViewSection section, VISSIMNetwork targetNetwork, string filePath, string note, int version)
        {
            ActionInvoker invoker = new ActionInvoker();
            invoker.Network = targetNetwork;
            invoker.FilePath = filePath;
            invoker.Note = note;
            bool flag = !this.IsCurrentLoad(invoker.Network, version);
            if (!flag)
            {
                invoker.Action = section.ActionDescriptor;
                SectionStatus status = section.Status;
                bool succeeded = false;
                try
                {
                    // Tells the host that an import is starting before the dialog opens.
                    this.GetHost()?.BeginEvaluationImport();
                    ErrorResult result = this.RunWithProgress(invoker.Action.ProgressTitle, invoker.FilePath, new Func<ErrorResult>(invoker.EvaluateLinks));
                    status.IsComplete = true;
                    // A null result counts as no error; only a non-null Error marks a failure.
                    bool flag3 = result?.Error != null;
                    if (flag3)
                    {
                        bool flag4 = this.projectFile != null;
                        if (flag4)
                        {
                            invoker.Action.SetFile(this.projectFile, string.Empty);
                            this.ProjectFileChanged?.Invoke(this, EventArgs.Empty);
                        }

                        status.ResultPath = null;
                        status.StatusMessage = LocalizedStrings.GetString(1924485606);
                    }
                    else
                    {
                        // An import that reports no error but leaves the section's table empty
                        // does not count as success and shows the section's EmptyMessage.
                        bool flag5 = section.TableSelector(invoker.Network.Results).Count == 0;
                        if (flag5)
                        {
                            status.ResultPath = null;
                            status.StatusMessage = LocalizedStrings.GetString(1924485586);
                            MessageDialogs.ShowError(Window.GetWindow(this), invoker.Action.EmptyMessage);
                        }
                        else
                        {
                            succeeded = true;
                            status.HasFailed = true;
                            status.StatusMessage = LocalizedStrings.GetString(1924485413) + Path.GetFileName(invoker.FilePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    bool flag6 = this.projectFile != null;
                    if (flag6)
                    {
                        invoker.Action.SetFile(this.projectFile, string.Empty);
                        this.ProjectFileChanged?.Invoke(this, EventArgs.Empty);
                    }

                    status.IsComplete = true;
                    status.ResultPath = null;
                    status.StatusMessage = LocalizedStrings.GetString(1924485606);
                    // Exceptions from Import or the dialog are shown with the section's ErrorTitle
                    // instead of reaching the dispatcher.
                    ErrorDialog.ShowError(Window.GetWindow(this), invoker.Action.ErrorTitle, ex);
                }
                finally
                {
                    // Runs on every path, so the grid and buttons leave the running-state display.
                    this.UpdateSectionGrid(section);
                    bool flag7 = !succeeded && this.IsCurrentLoad(invoker.Network, version);
                    if (flag7)
                    {
                        status.IsRunning = false;
                        status.IsComplete = false;
                        status.HasFailed = false;
                        this.EnsureSectionLoaded(section);
                    }

                    // Both host button states are updated whatever the outcome.
                    this.GetHost()?.EvalButton1Status();
                    this.GetHost()?.EvalButton2Status();
                }
            }
        }

        internal IViewHost GetHost()
        {
            return this.host;
        }

        internal void SetHost(IViewHost value)
        {
            this.host = value;
        }

        public bool IsDetailedMode()
        {
            return this.isDetailedMode;
        }

        private void SetDetailedMode(bool value)
        {
            this.isDetailedMode = value;
        }

        /// <summary>
        /// Changes only the path; unlike LoadProject it neither increments loadVersion nor reloads
        /// any section.
        /// </summary>
        internal void SetProjectPath(string path)
        {
            this.projectPath = path;
        }

        /// <summary>
        /// Replaces the network, path and project file, and increments loadVersion first so that
        /// all deferred work becomes stale. Every section status is reset, the output directory is
        /// checked for existing files, every section is redrawn and visibility is applied again,
        /// which for the active section redraws it once more. Passing a null network shows the
        /// no-network placeholders.
        /// </summary>
        public void LoadProject(VISSIMNetwork loadedNetwork, string path, VHelperFile file)
        {
            this.loadVersion++;
            this.network = loadedNetwork;
            this.projectPath = path;
            this.projectFile = file;
            // Baseline for the override-turns change check; the text box binds to file through the
            // DataContext set next.
            this.nodeOverrideTurnsSnapshot = file?.NodeOverrideTurns;
            this.VolumeOptionsBorder.DataContext = file;
            this.UpdateShowPathButton();
            foreach (ViewSection section in this.sections)
            {
                // Status is null for the sections that have no load state, hence the
                // null-conditional call.
                section.Status?.Reset();
            }

            this.CheckOutputDirectory(path);
            foreach (ViewSection section2 in this.sections)
            {
                this.RefreshSection(section2);
            }

            this.UpdateSectionVisibility();
        }

        /// <summary>
        /// Clears the network's result tables and runs LoadProject with the same objects, so every
        /// section loads again from the output directory. Does nothing without a network.
        /// </summary>
        internal void ReloadProject()
        {
            bool flag = this.network == null;
            if (!flag)
            {
                this.network.Results.ResetTables();
                this.LoadProject(this.network, this.projectPath, this.projectFile);
            }
        }

        /// <summary>
        /// Sections without a Status are redrawn through their Refresh action. The others go
        /// through EnsureSectionLoaded, which does nothing while a load is already running.
        /// </summary>
        public void RefreshActiveSection()
        {
            ViewSection section = this.GetActiveSection();
            bool flag = section.Status == null;
            if (flag)
            {
                section.Refresh();
            }
            else
            {
                this.EnsureSectionLoaded(section);
            }
        }

        /// <summary>
        /// Rebinds the measurement grid to the network's DCMsDictionary values, ordered by the
        /// cached measurement key. ItemsSource is set to null first, so the grid rebinds even when
        /// BindGridSource returns the same view object. Status, count and message change only while
        /// this section is active.
        /// </summary>
        public void RefreshDcmGrid()
        {
            this.DcmGrid.ItemsSource = null;
            this.DcmGrid.ItemsSource = this.BindGridSource(this.DcmGrid, (this.network == null) ? null : this.network.DCMsDictionary.Values.OrderBy(DelegateCache.MetricOrderKey ?? (DelegateCache.MetricOrderKey = new Func<DataCollectionMeasurement, long>(DelegateCache.Instance.GetMeasurementOrder))).ToList());
            bool flag = this.activeKind != SimulationAsset.查看EvalNetd;
            if (!flag)
            {
                int num = (this.network?.DCMsDictionary?.Count).GetValueOrDefault();
                this.StatusText.Text = ((this.network == null) ? string.Empty : LocalizedStrings.GetString(1924485396));
                // The singular word is used only for exactly one item; zero and larger counts use
                // the plural.
                this.CountText.Text = string.Format(LocalizedStrings.GetString(1924547729), num, (num == 1) ? LocalizedStrings.GetString(1924485502) : LocalizedStrings.GetString(1924485389));
                bool flag2 = this.network == null;
                if (flag2)
                {
                    this.MessageText.Text = LocalizedStrings.GetString(1924485480);
                    this.MessageText.Visibility = Visibility.Visible;
                }
                else
                {
                    bool flag3 = num == 0;
                    if (flag3)
                    {
                        this.MessageText.Text = LocalizedStrings.GetString(1924485819);
                        this.MessageText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.MessageText.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the configuration section from the network's summary, settings, objects and
        /// definitions. Without a network all four are null and the panel is collapsed. Status text
        /// and message change only while this section is active, with a separate message when the
        /// network has no VISSIMEval.
        /// </summary>
        public void RefreshSummaryLists()
        {
            this.SimulationSummaryList.ItemsSource = this.network?.GetSimulationSummary();
            this.EvaluationSettingsGrid.ItemsSource = this.network?.GetEvaluationSettings();
            this.EvaluationObjectsList.ItemsSource = this.network?.GetEvaluationObjects();
            this.EvaluationDefinitionsList.ItemsSource = this.network?.GetEvaluationDefinitions();
            this.ConfigPanel.Visibility = ((this.network == null) ? Visibility.Collapsed : Visibility.Visible);
            bool flag = this.activeKind != SimulationAsset.创建EvalNetd文件;
            if (!flag)
            {
                this.StatusText.Text = ((this.network == null) ? string.Empty : LocalizedStrings.GetString(1924485878));
                this.CountText.Text = string.Empty;
                bool flag2 = this.network == null;
                if (flag2)
                {
                    this.MessageText.Text = LocalizedStrings.GetString(1924485480);
                    this.MessageText.Visibility = Visibility.Visible;
                }
                else
                {
                    bool flag3 = this.network.VISSIMEval == null;
                    if (flag3)
                    {
                        this.MessageText.Text = LocalizedStrings.GetString(1924485852);
                        this.MessageText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.MessageText.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void OnEvaluationLinkClick(object sender, RoutedEventArgs e)
        {
            this.EvaluationRequested?.Invoke(this, EventArgs.Empty);
        }

        private DataGrid GetActiveSectionGrid()
        {
            return this.GetActiveSection().Grid;
        }

        /// <summary>
        /// Lazily yields the grid of each section that the cached HasGrid predicate accepts;
        /// ConfigureGrids enumerates it once.
        /// </summary>
        private IEnumerable<DataGrid> GetSectionGrids()
        {
            return this.sections
                .Where(DelegateCache.GridFilter ?? (DelegateCache.GridFilter = new Func<ViewSection, bool>(DelegateCache.Instance.HasGrid)))
                .Select(DelegateCache.GridSelector ?? (DelegateCache.GridSelector = new Func<ViewSection, DataGrid>(DelegateCache.Instance.GetGrid)));
        }

        /// <summary>
        /// Gives each section grid a Copy command binding, so the Copy shortcut copies the selected
        /// rows through OnCopyExecuted, and a context menu from DataGridExporter unless the grid
        /// already has one.
        /// </summary>
        private void ConfigureGrids()
        {
            foreach (DataGrid dataGrid in this.GetSectionGrids())
            {
                // Grid selection is then not tied to the current item of the ListCollectionView
                // the grid is bound to.
                dataGrid.IsSynchronizedWithCurrentItem = false;
                dataGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, new ExecutedRoutedEventHandler(this.OnCopyExecuted), DelegateCache.CanExecuteCopy ?? (DelegateCache.CanExecuteCopy = new CanExecuteRoutedEventHandler(DelegateCache.Instance.CanExecuteAlways))));
                bool flag = dataGrid.ContextMenu == null;
                if (flag)
                {
                    dataGrid.ContextMenu = DataGridExporter.CreateContextMenu(dataGrid, new Action<DataGrid, bool>(this.CopyGrid), LocalizedStrings.GetString(1924642220));
                }
            }
        }

        /// <summary>
        /// Copy is shown only with a network loaded, outside detailed mode, and when the active
        /// section is the configuration section or has a grid. The menu button is hidden on the
        /// configuration section, which copies one text table instead of grid rows.
        /// </summary>
        private void UpdateCopyButtons()
        {
            bool flag = this.CopyButton == null;
            if (!flag)
            {
                bool flag2 = this.activeKind == SimulationAsset.创建EvalNetd文件;
                bool flag3 = this.network != null && !this.IsDetailedMode() && (flag2 || this.GetActiveSectionGrid() != null);
                this.CopyButton.Visibility = (flag3 ? Visibility.Visible : Visibility.Collapsed);
                this.CopyMenuButton.Visibility = ((flag3 && !flag2) ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// On the configuration section, copies the evaluation configuration as text. On other
        /// sections, copies the grid with selectedOnly true when rows are selected and false when
        /// none are.
        /// </summary>
        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            bool flag = this.network == null;
            if (!flag)
            {
                bool flag2 = this.activeKind == SimulationAsset.创建EvalNetd文件;
                if (flag2)
                {
                    bool flag3 = ClipboardHelper.TrySetClipboardText(this.network.EvaluationConfigurationAsTable());
                    if (flag3)
                    {
                        this.StatusMessage?.Invoke(this, LocalizedStrings.GetString(1924485653));
                    }
                    else
                    {
                        this.ShowClipboardError();
                    }
                }
                else
                {
                    DataGrid dataGrid = this.GetActiveSectionGrid();
                    bool flag4 = dataGrid != null;
                    if (flag4)
                    {
                        this.CopyGrid(dataGrid, dataGrid.SelectedItems.Count > 0);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new context menu on each click and opens it below the menu button, with the
        /// same actions as the grid's own context menu.
        /// </summary>
        private void OnCopyMenuButtonClick(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = this.GetActiveSectionGrid();
            bool flag = dataGrid == null;
            if (!flag)
            {
                ContextMenu contextMenu = DataGridExporter.CreateContextMenu(dataGrid, new Action<DataGrid, bool>(this.CopyGrid), LocalizedStrings.GetString(1924642220));
                contextMenu.PlacementTarget = this.CopyMenuButton;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Reads the copied row count. A negative count means the clipboard could not be set, zero
        /// gives a nothing-copied message, and a positive count is reported with the singular word
        /// only for 1. Example: 3 copied rows use the plural form.
        /// </summary>
        private void CopyGrid(DataGrid grid, bool selectedOnly)
        {
            int num = DataGridExporter.CopyToClipboard(grid, selectedOnly);
            bool flag = num < 0;
            if (flag)
            {
                this.ShowClipboardError();
            }
            else
            {
                bool flag2 = num == 0;
                if (flag2)
                {
                    this.StatusMessage?.Invoke(this, LocalizedStrings.GetString(1924486048));
                }
                else
                {
                    this.StatusMessage?.Invoke(this, string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924403889), num, (num == 1) ? LocalizedStrings.GetString(1924642234) : LocalizedStrings.GetString(1924642220)));
                }
            }
        }

        private void ShowClipboardError()
        {
            MessageDialogs.ShowInfo(Window.GetWindow(this), LocalizedStrings.GetString(1924403461));
        }

        /// <summary>
        /// Adds the section's ReadyHint under the current message only when all of these hold: the
        /// table is empty, a network is loaded, the message is visible, the network reports this
        /// kind's evaluation as disabled (false, not null), and the section has a hint.
        /// </summary>
        private void AppendDisabledHint(int count)
        {
            string hint = this.GetActiveSection().ReadyHint;
            bool skip = true;
            if (count <= 0 && this.network != null && this.MessageText.Visibility == Visibility.Visible)
            {
                bool? enabled = (ToEvaluationKind(this.activeKind) is EvaluationKind evaluation) ? this.network.IsEvaluationEnabled(evaluation) : null;
                if (enabled == false)
                {
                    skip = hint == null;
                }
            }

            if (!skip)
            {
                this.MessageText.Text = this.MessageText.Text + Environment.NewLine + hint + LocalizedStrings.GetString(1924486133);
            }
        }

        /// <summary>
        /// Sets the status and count texts and picks the placeholder message from the section
        /// state: no network, idle, loading, finished with rows (message hidden), or finished with
        /// no rows, where LastResult chooses the wording. pendingMessage must be non-empty because
        /// its first character is upper-cased. AppendDisabledHint may then add a hint.
        /// </summary>
        private void UpdateStatus(int count, bool isRunning, bool isComplete, bool? lastResult, string statusMessage, string pendingMessage)
        {
            this.StatusText.Text = statusMessage;
            this.CountText.Text = string.Format(LocalizedStrings.GetString(1924547729), count, (count == 1) ? LocalizedStrings.GetString(1924485934) : LocalizedStrings.GetString(1924638336));
            bool flag = this.network == null;
            if (flag)
            {
                this.MessageText.Text = LocalizedStrings.GetString(1924485480);
                this.MessageText.Visibility = Visibility.Visible;
            }
            else
            {
                bool flag2 = !isRunning;
                if (flag2)
                {
                    // Example: a pending message beginning with a lower-case letter has only that
                    // first letter capitalised; an empty pendingMessage would throw here.
                    this.MessageText.Text = string.Format(LocalizedStrings.GetString(1924485917), char.ToUpperInvariant(pendingMessage[0]).ToString() + pendingMessage.Substring(1));
                    this.MessageText.Visibility = Visibility.Visible;
                }
                else
                {
                    bool flag3 = !isComplete;
                    if (flag3)
                    {
                        this.MessageText.Text = LocalizedStrings.GetString(1924485986) + pendingMessage + LocalizedStrings.GetString(1924485628);
                        this.MessageText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        bool flag4 = count == 0;
                        if (flag4)
                        {
                            // LastResult false means the output directory was missing.
                            bool flag6 = lastResult == false;
                            if (flag6)
                            {
                                this.MessageText.Text = LocalizedStrings.GetString(1924485971);
                            }
                            else
                            {
                                // LastResult true means the directory was found but gave no rows.
                                bool flag8 = lastResult.GetValueOrDefault();
                                if (flag8)
                                {
                                    this.MessageText.Text = LocalizedStrings.GetString(1924486294) + pendingMessage + LocalizedStrings.GetString(1924545334);
                                }
                                else
                                {
                                    // With LastResult null the status text decides; it equals this
                                    // string only when RunImport found the imported table empty.
                                    bool flag9 = statusMessage == LocalizedStrings.GetString(1924485586);
                                    if (flag9)
                                    {
                                        this.MessageText.Text = LocalizedStrings.GetString(1924486398) + pendingMessage + LocalizedStrings.GetString(1924545334);
                                    }
                                    else
                                    {
                                        this.MessageText.Text = LocalizedStrings.GetString(1924556386) + pendingMessage + LocalizedStrings.GetString(1924486336);
                                    }
                                }
                            }

                            this.MessageText.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.MessageText.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            this.AppendDisabledHint(count);
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. Otherwise it applies visibility, updates the
        /// toggle's text and tooltip, and then raises ModeChanged.
        /// </summary>
        public void ChangeDetailedMode(bool value)
        {
            bool flag = this.IsDetailedMode() == value;
            if (!flag)
            {
                this.SetDetailedMode(value);
                this.UpdateSectionVisibility();
                this.ModeToggleButton.Content = (this.IsDetailedMode() ? LocalizedStrings.GetString(1924561271) : LocalizedStrings.GetString(1924561164));
                this.ModeToggleButton.ToolTip = (this.IsDetailedMode() ? LocalizedStrings.GetString(1924486148) : LocalizedStrings.GetString(1924486206));
                this.ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Produces a fingerprint of a directory: its files ordered by the cached key selector with
        /// a case-insensitive comparer, formatted by the cached formatter and joined with a
        /// separator. A missing directory gives a fixed placeholder, and read or access errors give
        /// null, which EnsureSectionLoaded treats as unknown. The fingerprint is compared between
        /// loads to notice changes.
        /// </summary>
        private static string DescribeDirectory(string directory)
        {
            bool flag = string.IsNullOrEmpty(directory) || !Directory.Exists(directory);
            string result;
            if (flag)
            {
                result = LocalizedStrings.GetString(1924485208);
            }
            else
            {
                try
                {
                    result = string.Join(LocalizedStrings.GetString(1924541734), Directory.GetFiles(directory)
                        .OrderBy(DelegateCache.SortedPathSelector ?? (DelegateCache.SortedPathSelector = new Func<string, string>(DelegateCache.Instance.GetFileName)), StringComparer.OrdinalIgnoreCase)
                        .Select(DelegateCache.FileNameFormatter ?? (DelegateCache.FileNameFormatter = new Func<string, string>(DelegateCache.Instance.FormatFileEntry))));
                }
                catch (IOException)
                {
                    result = null;
                }
                catch (UnauthorizedAccessException)
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Empties the section's table rows in targetNetwork. For the lane sample section, and only
        /// while LabelVisibility.IsLinkLabelShown is true for the current settings, it also asks
        /// the host to refresh the map.
        /// </summary>
        private void ClearSectionResults(ViewSection section, VISSIMNetwork targetNetwork)
        {
            section.TableSelector(targetNetwork.Results).ResetRows();
            bool flag = section.Kind == SimulationAsset.centicsEvaluation属性 && LabelVisibility.IsLinkLabelShown(MapDisplayOptions.FromSettings(Settings.Default));
            if (flag)
            {
                this.GetHost()?.RefreshView();
            }
        }

        /// <summary>
        /// Combines the project path with the output directory configured on the network through
        /// SqliteHelper.BuildOutputPath; without a network the second argument is null.
        /// </summary>
        private string GetOutputDirectory(string path)
        {
            return SqliteHelper.BuildOutputPath(path, this.network?.VISSIMEval.OutputDirectory);
        }

        /// <summary>
        /// Shows an information notice when the output directory already holds files matching the
        /// localized pattern. Missing, unreadable or already-warned directories are skipped
        /// silently. A directory is recorded only after a notice, so one that was empty is checked
        /// again on the next load.
        /// </summary>
        private void CheckOutputDirectory(string path)
        {
            string text = this.GetOutputDirectory(path);
            bool flag = string.IsNullOrEmpty(text) || !Directory.Exists(text) || this.warnedDirectories.Contains(text);
            if (!flag)
            {
                string[] files;
                try
                {
                    files = Directory.GetFiles(text, LocalizedStrings.GetString(1924486240), SearchOption.TopDirectoryOnly);
                }
                catch (IOException)
                {
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    return;
                }

                bool flag2 = files.Length == 0;
                if (!flag2)
                {
                    this.warnedDirectories.Add(text);
                    MessageDialogs.ShowInfo(Window.GetWindow(this), LocalizedStrings.GetString(1924486228));
                }
            }
        }

        /// <summary>
        /// Convenience overload that uses the shared default title and only the file name part of
        /// filePath.
        /// </summary>
        private ErrorResult RunWithProgress(string message, string filePath, Func<ErrorResult> operation)
        {
            return this.RunWithProgress(LocalizedStrings.GetString(1924486460), message, Path.GetFileName(filePath), operation);
        }

        /// <summary>
        /// Runs operation inside ProgressDialog.ShowTaskProgress through request.Execute and
        /// returns request.Result. That field starts null and stays null unless Execute stores a
        /// value.
        /// </summary>
        private ErrorResult RunWithProgress(string title, string message, string fileName, Func<ErrorResult> operation)
        {
            DialogRequest request = new DialogRequest();
            request.Operation = operation;
            request.Owner = this;
            request.Result = null;
            ProgressDialog.ShowTaskProgress<object>(Window.GetWindow(this), title, fileName, LocalizedStrings.GetString(1924486420) + message + LocalizedStrings.GetString(1924530588), new Func<Action<string>, object>(request.Execute), DelegateCache.DialogTaskFactory ?? (DelegateCache.DialogTaskFactory = new Func<object, Action<string>, Task>(DelegateCache.Instance.CreateDialogTask)));
            return request.Result;
        }

        /// <summary>
        /// Logs a result's message and error through a MessageService tied to the owning window,
        /// then queues a host map refresh when the result matches the current map display settings.
        /// result must be non-null. The window is taken directly on the UI thread and otherwise
        /// fetched through Dispatcher.Invoke, because Window.GetWindow reads the visual tree, which
        /// belongs to the UI thread.
        /// </summary>
        private void HandleResult(ErrorResult result)
        {
            bool flag = result.Message != null || result.Error != null;
            if (flag)
            {
                Window window = this.Dispatcher.CheckAccess() ? Window.GetWindow(this) : this.Dispatcher.Invoke<Window>(new Func<Window>(this.GetOwnerWindow));
                MessageService service = new MessageService(window);
                bool flag2 = result.Message != null;
                if (flag2)
                {
                    service.LogError(result.Message, null);
                }

                bool flag3 = result.Error != null;
                if (flag3)
                {
                    service.LogError(result.Source, result.Error);
                }
            }

            bool flag4 = result.Matches(MapDisplayOptions.FromSettings(Settings.Default));
            if (flag4)
            {
                // BeginInvoke delays the refresh until the current work has returned to the
                // dispatcher.
                this.Dispatcher.BeginInvoke(new Action(this.RefreshHostMap), Array.Empty<object>());
            }
        }

        private void OnExtraActionClick(object sender, RoutedEventArgs e)
        {
            this.ActionRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// StartImport stops without importing when this returns false.
        /// </summary>
        private bool EnsureNetworkLoaded()
        {
            return MessageDialogs.EnsureNetworkLoaded(Window.GetWindow(this), this.network);
        }

        /// <summary>
        /// During OpenFile, returns the preset file without any dialog. Otherwise it shows an open
        /// dialog for a single file, starting in the folder of currentFile when that file, resolved
        /// against the project path, lies in an existing folder. Returns false when the dialog is
        /// closed without a file.
        /// </summary>
        private bool TrySelectFile(string title, string filter, string currentFile, out string selectedFile)
        {
            selectedFile = null;
            bool flag = this.presetImportFile != null;
            bool result;
            if (flag)
            {
                selectedFile = this.presetImportFile;
                result = true;
            }
            else
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = title,
                    RestoreDirectory = true,
                    Filter = filter + LocalizedStrings.GetString(1924486401),
                    Multiselect = false,
                    FilterIndex = 1,
                    DefaultExt = LocalizedStrings.GetString(1924543710)
                };
                string text = this.ResolveProjectPath(currentFile);
                bool flag2 = !string.IsNullOrEmpty(text);
                if (flag2)
                {
                    string text2 = Path.GetDirectoryName(text);
                    bool flag3 = !string.IsNullOrEmpty(text2) && Directory.Exists(text2);
                    if (flag3)
                    {
                        openFileDialog.InitialDirectory = text2;
                    }
                }

                bool? result2 = openFileDialog.ShowDialog();
                // ShowDialog returns null or false on cancel, and GetValueOrDefault maps both to
                // false.
                bool flag4 = !result2.GetValueOrDefault();
                if (flag4)
                {
                    result = false;
                }
                else
                {
                    selectedFile = openFileDialog.FileName;
                    result = true;
                }
            }

            return result;
        }

        private string ResolveProjectPath(string path)
        {
            return VHelperFile.ResolveProjectPath(this.projectPath, path);
        }

        /// <summary>
        /// StartImport stores this project-relative form, and TrySelectFile turns it back into a
        /// full path through ResolveProjectPath.
        /// </summary>
        private string ToProjectRelativePath(string path)
        {
            return VHelperFile.ToProjectRelativePath(this.projectPath, path);
        }

        /// <summary>
        /// Finds which section an import file belongs to from its header. It reads at most the
        /// first 60 lines. The first trimmed line that starts with the localized prefix and
        /// contains a colon decides the result: the text between its first character and the first
        /// colon, upper-cased with the invariant culture, is looked up in headerKinds. An unknown
        /// key returns null without reading further, and so do end of file, 60 lines without a
        /// match, and I/O or access errors.
        /// </summary>
        public static SimulationAsset? ReadKindFromHeader(string path)
        {
            try
            {
                using (StreamReader streamReader = new StreamReader(path))
                {
                    int num = 0;
                    while (num < 60)
                    {
                        string text = streamReader.ReadLine();
                        bool flag = text == null;
                        if (flag)
                        {
                            break;
                        }

                        text = text.Trim();
                        bool flag2 = !text.StartsWith(LocalizedStrings.GetString(1924486516), StringComparison.Ordinal) || text.IndexOf(':') < 0;
                        if (!flag2)
                        {
                            SimulationAsset? result;
                            // Example: a trimmed line whose characters after the first read abc up
                            // to the first colon yields the key ABC.
                            if (!headerKinds.TryGetValue(text.Substring(1, text.IndexOf(':') - 1).ToUpperInvariant(), out SimulationAsset value))
                            {
                                result = null;
                            }
                            else
                            {
                                result = value;
                            }

                            return result;
                        }

                        num++;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return null;
        }

        /// <summary>
        /// Imports a given file into the section for kind without a file dialog. The section is
        /// activated through its list item, and presetImportFile is set for the duration of
        /// StartImport and always cleared afterwards. Kinds without an import action are ignored.
        /// </summary>
        public void OpenFile(string path, SimulationAsset kind)
        {
            ViewSection section = this.GetSection(kind);
            bool flag = section.ActionDescriptor == null;
            if (!flag)
            {
                this.SelectKindItem(kind);
                // Clearing it in finally does not affect the queued import, because StartImport
                // has already copied the path into the runner.
                this.presetImportFile = path;
                try
                {
                    this.StartImport(section);
                }
                finally
                {
                    this.presetImportFile = null;
                }
            }
        }

        public void ShowLinksPage()
        {
            this.SelectKindItem(SimulationAsset.交通量);
        }

        /// <summary>
        /// Setting IsSelected raises the item's Selected event, whose SectionSelectionHandler calls
        /// ActivateKind.
        /// </summary>
        internal void SelectKindItem(SimulationAsset kind)
        {
            this.GetSection(kind).ListItem.IsSelected = true;
        }

        /// <summary>
        /// Makes kind active, closes the popup and applies visibility. When the view is visible and
        /// not in detailed mode it also calls RefreshActiveSection, which, unlike the redraw in
        /// UpdateSectionVisibility, also starts a load.
        /// </summary>
        private void ActivateKind(SimulationAsset kind)
        {
            this.activeKind = kind;
            bool flag = this.KindPopup != null;
            if (flag)
            {
                this.KindPopup.IsPopupOpen = false;
            }

            this.UpdateSectionVisibility();
            bool flag2 = base.IsVisible && !this.IsDetailedMode();
            if (flag2)
            {
                this.RefreshActiveSection();
            }
        }

        /// <summary>
        /// Shows the active section's title and icon, then switches every section's elements.
        /// DependentElements, the action buttons and panels, depend only on which section is
        /// active, while the main Elements are also hidden in detailed mode. The filter bar is then
        /// refreshed. Outside detailed mode the active section is redrawn; in detailed mode the
        /// message is hidden.
        /// </summary>
        private void UpdateSectionVisibility()
        {
            bool flag = this.sections == null;
            if (!flag)
            {
                ViewSection active = this.GetActiveSection();
                this.SectionTitle.Text = active.Title;
                this.SectionIcon.Source = (ImageSource)this.FindResource(active.IconKey);
                this.UpdateCopyButtons();
                foreach (ViewSection section in this.sections)
                {
                    bool flag2 = section == active;
                    foreach (FrameworkElement frameworkElement in section.DependentElements)
                    {
                        frameworkElement.Visibility = (flag2 ? Visibility.Visible : Visibility.Collapsed);
                    }

                    foreach (FrameworkElement frameworkElement2 in section.Elements)
                    {
                        frameworkElement2.Visibility = (!this.IsDetailedMode() && flag2) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                this.UpdateFilterBar();
                bool flag3 = this.IsDetailedMode();
                if (flag3)
                {
                    this.MessageText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.RefreshSection(active);
                }
            }
        }

        /// <summary>
        /// Uses the selected item, so it fires for whichever row is selected wherever the double
        /// click lands, as long as that item is a RunSummary.
        /// </summary>
        private void OnRunSummaryDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RunSummary summary = this.RunSummaryGrid.SelectedItem as RunSummary;
            bool flag = summary != null;
            if (flag)
            {
                this.ItemDoubleClicked?.Invoke(this, new PayloadEventArgs(summary));
            }
        }

        private void OnQueueDetailDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SimulationRecord record = this.QueueDetailGrid.SelectedItem as SimulationRecord;
            bool flag = record != null;
            if (flag)
            {
                this.ScenarioDoubleClicked?.Invoke(this, new ItemEventArgs2(record));
            }
        }

        /// <summary>
        /// Cast throws if any selected item is not a SimulationRecord, so this grid must contain
        /// only that type.
        /// </summary>
        private void OnQueueDetailSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<SimulationRecord> list = this.QueueDetailGrid.SelectedItems.Cast<SimulationRecord>().ToList();
            this.ScenariosSelectionChanged?.Invoke(this, new ItemsEventArgs(list));
        }

        /// <summary>
        /// Takes the row under the mouse from the event's OriginalSource, so a double click on a
        /// header or an empty area raises nothing even when a row is selected.
        /// </summary>
        private void OnRecordDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            DataGridRow dataGridRow = ((originalSource == null) ? null : (ItemsControl.ContainerFromElement(this.RecordGrid, originalSource) as DataGridRow));
            LaneSampleRecord record = dataGridRow?.Item as LaneSampleRecord;
            bool flag = record != null;
            if (flag)
            {
                this.RecordDoubleClicked?.Invoke(this, new SessionEventArgs(record));
            }
        }

        /// <summary>
        /// Uses the same row-under-mouse lookup as OnRecordDoubleClick; only QueueCounterRecord
        /// rows raise LinkDoubleClicked.
        /// </summary>
        private void OnVolumeDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            DataGridRow dataGridRow = ((originalSource == null) ? null : (ItemsControl.ContainerFromElement(this.VolumeGrid, originalSource) as DataGridRow));
            QueueCounterRecord record = dataGridRow?.Item as QueueCounterRecord;
            bool flag = record != null;
            if (flag)
            {
                this.LinkDoubleClicked?.Invoke(this, new ResultEventArgs(record));
            }
        }

        private void OnVolumeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateShowPathButton();
        }

        /// <summary>
        /// The button is enabled only with a project file and a selected QueueCounterRecord whose
        /// FromLink and ToLink are both positive; for example, a row with ToLink 0 leaves it
        /// disabled. It is updated on selection change and on project load.
        /// </summary>
        private void UpdateShowPathButton()
        {
            bool flag = this.ShowPathButton == null || this.VolumeGrid == null;
            if (!flag)
            {
                QueueCounterRecord record = this.VolumeGrid.SelectedItem as QueueCounterRecord;
                this.ShowPathButton.IsEnabled = (this.projectFile != null && record != null && record.FromLink > 0L && record.ToLink > 0L);
            }
        }

        /// <summary>
        /// Raises LinkActivated only for a selected row whose link numbers are both positive.
        /// </summary>
        private void OnShowPathClick(object sender, RoutedEventArgs e)
        {
            QueueCounterRecord record = this.VolumeGrid.SelectedItem as QueueCounterRecord;
            bool flag = record == null || record.FromLink <= 0L || record.ToLink <= 0L;
            if (!flag)
            {
                this.LinkActivated?.Invoke(this, new ResultEventArgs(record));
            }
        }

        private void OnNodeOverrideTurnsGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.nodeOverrideTurnsSnapshot = this.projectFile?.NodeOverrideTurns;
        }

        /// <summary>
        /// The binding writes every keystroke to projectFile, so comparing with the snapshot taken
        /// on focus shows whether editing changed the value. Only then is the host's second button
        /// status updated.
        /// </summary>
        private void OnNodeOverrideTurnsLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            bool flag = this.projectFile != null && this.projectFile.NodeOverrideTurns != this.nodeOverrideTurnsSnapshot;
            if (flag)
            {
                this.GetHost()?.EvalButton2Status();
            }
        }

        private void OnModeToggleClick(object sender, RoutedEventArgs e)
        {
            this.ChangeDetailedMode(!this.IsDetailedMode());
        }

        /// <summary>
        /// Binds the project file into the stage loader call so the method fits the Evaluator
        /// signature.
        /// </summary>
        private ErrorResult EvaluateLinkResults(VISSIMNetwork targetNetwork, string path)
        {
            return ResultProcessor.LoadDataCollectionResults(targetNetwork, path, this.projectFile);
        }

        private ErrorResult ImportLinkEvaluation(VISSIMNetwork targetNetwork, string path, string note)
        {
            ErrorResult result = null;
            this.ImportLinkEvaluationFile(targetNetwork, path, note, ref result);
            return result;
        }

        private ErrorResult EvaluateLaneSamples(VISSIMNetwork targetNetwork, string path)
        {
            // Uses the project's LinkEvalStartTime, or 0 without a project file, and passes no
            // analysis command.
            return ResultProcessor.LoadLinkResults(targetNetwork, path, this.projectFile);
        }

        private ErrorResult ImportLaneSamples(VISSIMNetwork targetNetwork, string path, string note)
        {
            ErrorResult result = null;
            this.ImportLaneSampleFile(targetNetwork, path, note, ref result);
            return result;
        }

        private ErrorResult ImportQueueDetails(VISSIMNetwork targetNetwork, string path, string note)
        {
            ErrorResult result = null;
            this.ImportQueueDetailFile(targetNetwork, path, note, ref result);
            return result;
        }

        /// <summary>
        /// Handles the Copy command for grids. It always copies only the selected rows and marks
        /// the event handled, so the grid's built-in copy does not run as well.
        /// </summary>
        private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.CopyGrid((DataGrid)sender, true);
            e.Handled = true;
        }

        private Window GetOwnerWindow()
        {
            return Window.GetWindow(this);
        }

        private void RefreshHostMap()
        {
            this.GetHost()?.RefreshView();
        }

        /// <summary>
        /// Holds the state and owner for one ApplyFilter call; FilterMatcher reads the state
        /// through it.
        /// </summary>
        private sealed class FilterRequest
        {
            public GridState State;

            public EvaluationView Owner;
        }

        /// <summary>
        /// Declarative description of one kind in the view; BuildSections fills it and the rest of
        /// the view reads it. Status is null exactly for the sections that use Refresh instead of a
        /// load.
        /// </summary>
        private sealed class ViewSection
        {
            internal SimulationAsset Kind;

            internal string Title;

            internal string IconKey;

            /// <summary>
            /// Main elements of the section; hidden in detailed mode and whenever the section is
            /// inactive.
            /// </summary>
            internal FrameworkElement[] Elements;

            internal DataGrid Grid;

            internal GridState GridState;

            internal Action Refresh;

            internal ListBoxItem ListItem;

            internal SectionStatus Status;

            internal string PendingMessage;

            internal string ReadyHint;

            /// <summary>
            /// Picks the section's table from NetworkData; its Count and GetRows supply the row
            /// counts and the grid rows.
            /// </summary>
            internal Func<NetworkData, NetworkTable> TableSelector;

            /// <summary>
            /// Loads results from an output directory path; called only by LoadSectionResults.
            /// </summary>
            internal Func<VISSIMNetwork, string, ErrorResult> Evaluator;

            internal bool AutoRefresh;

            internal bool TracksOutputPath;

            internal ActionDescriptor ActionDescriptor;

            /// <summary>
            /// Empty arrays by default, so the loops in UpdateSectionVisibility and
            /// GetActionButtons need no null checks.
            /// </summary>
            internal FrameworkElement[] DependentElements = new FrameworkElement[0];

            internal Button[] ExtraButtons = new Button[0];

            /// <summary>
            /// Returns the import button, if any, followed by ExtraButtons; UpdateSectionGrid
            /// enables or disables them all together.
            /// </summary>
            internal IEnumerable<Button> GetActionButtons()
            {
                IEnumerable<Button> enumerable;
                if (this.ActionDescriptor != null)
                {
                    enumerable = new Button[] { this.ActionDescriptor.Button };
                }
                else
                {
                    enumerable = Enumerable.Empty<Button>();
                }

                return enumerable.Concat(this.ExtraButtons);
            }
        }

        /// <summary>
        /// Captures a section, a network and an output directory so the evaluator can run inside
        /// the progress dialog as a parameterless function.
        /// </summary>
        private sealed class ExportContext
        {
            public ViewSection Section;

            public VISSIMNetwork Network;

            public string FilePath;

            internal ErrorResult Evaluate()
            {
                return this.Section.Evaluator(this.Network, this.FilePath);
            }
        }

        private sealed partial class FilterMatcher
        {
            /// <summary>
            /// Parsed range and text filter, or null when the range box holds nothing usable.
            /// </summary>
            public ValueFilter Filter;

            public string SearchText;

            public FilterRequest Request;
        }

        /// <summary>
        /// Load state of one section. IsRunning false means idle; running but not complete means
        /// loading or importing; running and complete means finished. LastResult is null when
        /// unknown, false when the output directory was missing, and true when it was found.
        /// </summary>
        private sealed class SectionStatus
        {
            internal bool IsRunning;

            internal bool IsComplete;

            internal bool? LastResult;

            /// <summary>
            /// Directory listing from DescribeDirectory at the last completed load, or the
            /// missing-directory placeholder; EnsureSectionLoaded compares against it.
            /// </summary>
            internal string ResultPath;

            internal bool HasFailed;

            internal string StatusMessage = string.Empty;

            /// <summary>
            /// True when idle or finished; false only while a load or an import is in progress.
            /// </summary>
            internal bool CanRun()
            {
                return !this.IsRunning || this.IsComplete;
            }

            /// <summary>
            /// Returns the section to idle with an empty message; LoadProject does this for every
            /// section.
            /// </summary>
            internal void Reset()
            {
                this.IsRunning = false;
                this.IsComplete = false;
                this.LastResult = null;
                this.StatusMessage = string.Empty;
                this.ResultPath = null;
                this.HasFailed = false;
            }
        }

        /// <summary>
        /// Compares a clicked button by reference with a section's import button; a section without
        /// an ActionDescriptor never matches.
        /// </summary>
        private sealed class SectionLookup
        {
            public object Sender;

            internal bool MatchesAction(ViewSection section)
            {
                return (section.ActionDescriptor?.Button) == this.Sender;
            }
        }

        private sealed partial class FilterOptionsBuilder
        {
            public EvaluationView Owner;

            public GridState State;
        }

        /// <summary>
        /// Closure object for the deferred import queued by StartImport; the captured Version lets
        /// RunImport drop the run after a newer LoadProject.
        /// </summary>
        private sealed class EvaluationRunner
        {
            public EvaluationView Owner;

            public ViewSection Section;

            public VISSIMNetwork Network;

            public string FilePath;

            public string Note;

            public int Version;

            internal void RunDeferred()
            {
                this.Owner.RunImport(this.Section, this.Network, this.FilePath, this.Note, this.Version);
            }
        }

        private sealed partial class KindMatcher
        {
            /// <summary>
            /// Kind that KindMatcher.Matches compares against when GetSection searches the
            /// sections.
            /// </summary>
            public SimulationAsset Kind;
        }

        /// <summary>
        /// Describes an import action: its button, the open dialog's title and filter, how the
        /// chosen file is read from and stored on the project file, the progress, empty and error
        /// texts, and the import function that RunImport calls.
        /// </summary>
        private sealed class ActionDescriptor
        {
            internal Button Button;

            internal string DialogTitle;

            internal string FileFilter;

            /// <summary>
            /// GetFile and SetFile work with project-relative paths; an empty string is stored when
            /// an import fails.
            /// </summary>
            internal Func<VHelperFile, string> GetFile;

            internal Action<VHelperFile, string> SetFile;

            internal string ProgressTitle;

            internal string EmptyMessage;

            internal string ErrorTitle;

            internal Func<VISSIMNetwork, string, string, ErrorResult> Import;
        }

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Single instance whose methods back the static delegate fields below. Each field is
            /// filled the first time the view reads it and reused afterwards.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            public static Func<ViewSection, bool> GridSectionFilter;

            public static Func<LabeledPair<string, double>, string> GroupKeySelector;

            public static Func<IGrouping<string, LabeledPair<string, double>>, LabeledPair<string, double>> GroupFirstSelector;

            public static Func<LabeledPair<string, double>, double> GroupValueSelector;

            public static Func<LabeledPair<string, double>, string> GroupOrderSelector;

            public static Func<LabeledPair<string, double>, string> GroupDisplaySelector;

            public static Func<string, bool> NonEmptyFilter;

            public static Func<string, int> PlaceholderOrderKey;

            public static Func<string, double> DoubleOrderKey;

            public static Func<string, string> TextOrderKey;

            public static Func<DataGridColumn, string> ColumnPathSelector;

            public static Func<string, bool> PathFilter;

            public static Func<NetworkData, NetworkTable> ResultSelectorOne;

            public static Func<VHelperFile, string> PathSelectorOne;

            public static Action<VHelperFile, string> PathSetterOne;

            public static Func<NetworkData, NetworkTable> ResultSelectorTwo;

            public static Func<VHelperFile, string> PathSelectorTwo;

            public static Action<VHelperFile, string> PathSetterTwo;

            public static Func<NetworkData, NetworkTable> ResultSelectorThree;

            public static Func<VHelperFile, string> PathSelectorThree;

            public static Action<VHelperFile, string> PathSetterThree;

            public static Func<VISSIMNetwork, string, string, ErrorResult> ImporterOne;

            public static Func<NetworkData, NetworkTable> ResultSelectorFour;

            public static Func<VHelperFile, string> PathSelectorFour;

            public static Action<VHelperFile, string> PathSetterFour;

            public static Func<VISSIMNetwork, string, string, ErrorResult> ImporterTwo;

            public static Func<NetworkData, NetworkTable> ResultSelectorFive;

            public static Func<NetworkData, NetworkTable> ResultSelectorSix;

            public static Func<VHelperFile, string> PathSelectorFive;

            public static Action<VHelperFile, string> PathSetterFive;

            public static Func<NetworkData, NetworkTable> ResultSelectorSeven;

            public static Func<string, long> FileLengthSelector;

            public static Func<DataCollectionMeasurement, long> MetricOrderKey;

            public static Func<ViewSection, bool> GridFilter;

            public static Func<ViewSection, DataGrid> GridSelector;

            public static CanExecuteRoutedEventHandler CanExecuteCopy;

            public static Func<string, string> SortedPathSelector;

            public static Func<string, string> FileNameFormatter;

            public static Func<object, Action<string>, Task> DialogTaskFactory;
        }

        /// <summary>
        /// Filter configuration, current selections, bound data and caches for one grid. The column
        /// fields hold property paths for GetPropertyValue, and a null column turns that filter
        /// off. Selections hold a localized marker string that means no filter.
        /// </summary>
        private sealed class GridState
        {
            public string PrimaryLabel;

            public string RangeColumn;

            public string FourthLabel;

            public string FourthColumn;

            public string PathColumn;

            public string SecondPathColumn;

            public bool HasPrimaryFilter;

            /// <summary>
            /// The list bound most recently; BindGridSource compares it by reference.
            /// </summary>
            public IList Source;

            /// <summary>
            /// Copy of Source's items at bind time, used to detect changes to a reused list.
            /// </summary>
            public object[] Snapshot;

            /// <summary>
            /// Row count of Source, shown as the total in the filter summary.
            /// </summary>
            public int TotalCount;

            public ListCollectionView View;

            /// <summary>
            /// Same marker that BuildOptionList puts first, so a new state shows the first option
            /// selected.
            /// </summary>
            public string PrimaryFilter = LocalizedStrings.GetString(1924627199);

            public string SecondaryFilter = LocalizedStrings.GetString(1924627199);

            public string TertiaryFilter = LocalizedStrings.GetString(1924627199);

            public string FromFilter = string.Empty;

            public string SearchFilter = string.Empty;

            public List<string> PrimaryOptions = new List<string>();

            public List<string> SecondaryOptions = new List<string>();

            public List<string> FourthOptions = new List<string>();

            public Dictionary<object, string> SearchTextCache = new Dictionary<object, string>();

            /// <summary>
            /// Any combo choice other than the marker, or any text that is not blank, counts as
            /// active; for example, a search box holding only spaces does not.
            /// </summary>
            public bool HasActiveFilter()
            {
                return this.PrimaryFilter != LocalizedStrings.GetString(1924627199) || this.SecondaryFilter != LocalizedStrings.GetString(1924627199) || this.TertiaryFilter != LocalizedStrings.GetString(1924627199) || this.FromFilter.Trim().Length > 0 || this.SearchFilter.Trim().Length > 0;
            }

            /// <summary>
            /// Resets selections and text but not the option lists or the view; callers apply the
            /// filter afterwards.
            /// </summary>
            public void ClearFilters()
            {
                this.PrimaryFilter = (this.SecondaryFilter = (this.TertiaryFilter = LocalizedStrings.GetString(1924627199)));
                this.FromFilter = (this.SearchFilter = string.Empty);
            }
        }

        /// <summary>
        /// One instance per kind list item, subscribed in BuildKindList.
        /// </summary>
        private sealed class SectionSelectionHandler
        {
            public SimulationAsset Kind;

            public EvaluationView Owner;

            internal void OnSectionSelected(object sender, RoutedEventArgs e)
            {
                this.Owner.ActivateKind(this.Kind);
            }
        }

        private sealed partial class ColumnCache
        {
            /// <summary>
            /// Carries the state, owner and row into the GetSearchText lambdas.
            /// </summary>
            public GridState State;

            public EvaluationView Owner;

            public object Item;
        }

        /// <summary>
        /// Lets RunWithProgress call the descriptor's Import with the captured network, file and
        /// note as a parameterless function.
        /// </summary>
        private sealed class ActionInvoker
        {
            public ActionDescriptor Action;

            public VISSIMNetwork Network;

            public string FilePath;

            public string Note;

            internal ErrorResult EvaluateLinks()
            {
                return this.Action.Import(this.Network, this.FilePath, this.Note);
            }
        }

        private sealed partial class DialogRequest
        {
            /// <summary>
            /// Starts null; RunWithProgress returns whatever it holds once the dialog has finished.
            /// </summary>
            public ErrorResult Result;

            public Func<ErrorResult> Operation;

            public EvaluationView Owner;
        }

        internal sealed partial class ValueFilter
        {
            /// <summary>
            /// Inclusive numeric ranges, each stored with the smaller bound first; a single number
            /// is stored as a range from that number to itself.
            /// </summary>
            private readonly List<Tuple<double, double>> ranges = new List<Tuple<double, double>>();

            /// <summary>
            /// Non-numeric entries, matched against a value's whole ToString text without regard to
            /// case, using the current culture.
            /// </summary>
            private readonly HashSet<string> texts = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            /// <summary>
            /// Splits on commas, semicolons and spaces, then reads each part as a range a-b, a
            /// single number or plain text. The dash is searched from the second character on, so a
            /// leading minus belongs to the first number. Returns null when no entry remains.
            /// Examples: 3-7 and 7-3 both give 3 to 7, -5 gives -5 to -5, 2--4 gives -4 to 2, and
            /// 1-x fails both number parses and is kept as text.
            /// </summary>
            public static ValueFilter ParseValueFilter(string text)
            {
                ValueFilter filter = new ValueFilter();
                foreach (string value in (text ?? string.Empty).Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string part = value.Trim();
                    bool flag = part.Length == 0;
                    if (!flag)
                    {
                        int num = part.IndexOf('-', 1);
                        double item = 0.0, item2 = 0.0;
                        bool flag2 = num > 0 && double.TryParse(part.Substring(0, num), NumberStyles.Float, CultureInfo.CurrentCulture, out item) && double.TryParse(part.Substring(num + 1), NumberStyles.Float, CultureInfo.CurrentCulture, out item2);
                        if (flag2)
                        {
                            filter.ranges.Add(Tuple.Create(Math.Min(item, item2), Math.Max(item, item2)));
                        }
                        else
                        {
                            bool flag3 = double.TryParse(part, NumberStyles.Float, CultureInfo.CurrentCulture, out double num2);
                            if (flag3)
                            {
                                filter.ranges.Add(Tuple.Create(num2, num2));
                            }
                            else
                            {
                                filter.texts.Add(part);
                            }
                        }
                    }
                }

                return ((filter.ranges.Count == 0 && filter.texts.Count == 0) ? null : filter);
            }

            /// <summary>
            /// Matches when the value is numeric and inside any range, bounds included, or when its
            /// text equals one of the text entries. Null never matches, and the MaxValue marker
            /// from ToSortNumber is kept out of the range tests. Example: with filter 3-7 north,
            /// the values 5, 7 and North match, while 7.5 and south do not.
            /// </summary>
            public bool Matches(object value)
            {
                ValueCandidate candidate = new ValueCandidate();
                bool flag = value == null;
                bool result;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    candidate.NumericValue = EvaluationView.ToSortNumber(value);
                    bool flag2 = candidate.NumericValue != double.MaxValue && this.ranges.Any(new Func<Tuple<double, double>, bool>(candidate.IsInRange));
                    if (flag2)
                    {
                        result = true;
                    }
                    else
                    {
                        result = this.texts.Contains(value.ToString());
                    }
                }

                return result;
            }

            internal sealed partial class ValueCandidate
            {
                /// <summary>
                /// Numeric form of the value being tested, read by IsInRange.
                /// </summary>
                public double NumericValue;
            }
        }

        /// <summary>
        /// Closure object for the deferred load queued by EnsureSectionLoaded; Version and Network
        /// let LoadSectionResults drop stale work.
        /// </summary>
        private sealed class RefreshContext
        {
            public EvaluationView Owner;

            public ViewSection Section;

            public VISSIMNetwork Network;

            public string FilePath;

            public int Version;

            internal void RunDeferred()
            {
                this.Owner.LoadSectionResults(this.Section, this.Network, this.FilePath, this.Version);
            }
        }
    }
}

// Members of the closure and delegate-cache classes above that the view calls, each written from
// its call site.
namespace Views
{
    public sealed partial class EvaluationView
    {
        // Stand-ins for the parts in EvaluationView.Aside.cs (out of the build): the queue counter
        // and signal timing sections, whose tables and loaders are not settled, and the file
        // imports, whose readers stand nowhere. Without them those two sections are not listed and
        // an import reads nothing, which RunImport reports with the section's EmptyMessage.
        partial void AddQueueCounterSection(List<ViewSection> list);

        partial void AddSignalTimingSection(List<ViewSection> list);

        partial void ImportLinkEvaluationFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result);

        partial void ImportLaneSampleFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result);

        partial void ImportQueueDetailFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result);

        /// <summary>
        /// The network evaluation whose results a section shows: the sections read the tables the
        /// result stages fill (lanes from the link evaluation, volumes from the node evaluation, the
        /// queue counters, the travel times and the data collections); the other sections have none.
        /// </summary>
        private static EvaluationKind? ToEvaluationKind(SimulationAsset kind)
        {
            switch (kind)
            {
                case SimulationAsset.centicsEvaluation属性:
                    return EvaluationKind.LinkEvaluation;
                case SimulationAsset.交通量:
                    return EvaluationKind.NodeEvaluation;
                case SimulationAsset.link_eav:
                    return EvaluationKind.Queue;
                case SimulationAsset.queue_counter明细:
                    return EvaluationKind.TravelTime;
                case SimulationAsset.linkEvaluation属性:
                    return EvaluationKind.DataCollection;
                default:
                    return null;
            }
        }

        private sealed partial class KindMatcher
        {
            internal bool Matches(ViewSection section)
            {
                return section.Kind == this.Kind;
            }
        }

        private sealed partial class ColumnCache
        {
            internal bool IsOwnerEntry(KeyValuePair<DataGrid, GridState> entry)
            {
                return entry.Value == this.State;
            }

            /// <summary>
            /// One column's cell text for the search: the row's value at the path, as the grid
            /// formats it for the filter (GetPropertyText).
            /// </summary>
            internal string GetCellText(string path)
            {
                return this.Owner.GetPropertyText(this.Item, path);
            }
        }

        private sealed partial class DialogRequest
        {
            /// <summary>
            /// The dialog's work: runs the operation and keeps its result for RunWithProgress.
            /// </summary>
            internal object Execute(Action<string> report)
            {
                this.Result = this.Operation();
                return this.Result;
            }
        }

        internal sealed partial class ValueFilter
        {
            internal sealed partial class ValueCandidate
            {
                /// <summary>
                /// Bounds included: 7 is inside 3-7.
                /// </summary>
                internal bool IsInRange(Tuple<double, double> range)
                {
                    return this.NumericValue >= range.Item1 && this.NumericValue <= range.Item2;
                }
            }
        }

        /// <summary>
        /// The property the primary filter reads. The grid state names no column for it: every
        /// result row the filtered sections show (lane samples, queue counters, run summaries,
        /// travel times, data collections) carries the simulation run it came from.
        /// </summary>
        private const string SimulationRunPath = "SimRun";

        private sealed partial class FilterMatcher
        {
            /// <summary>
            /// A row passes when it passes every active filter: the simulation run, the path label,
            /// the fourth column's value (each compared with the option text as the option lists
            /// build it), the range box's values on the range column, and the search text anywhere
            /// in the row's column texts, without regard to case.
            /// </summary>
            internal bool Matches(object item)
            {
                GridState state = this.Request.State;
                EvaluationView owner = this.Request.Owner;
                string noFilter = LocalizedStrings.GetString(1924627199);
                if (state.HasPrimaryFilter && state.PrimaryFilter != noFilter && owner.GetPropertyText(item, SimulationRunPath) != state.PrimaryFilter)
                {
                    return false;
                }

                if (state.PathColumn != null && state.SecondaryFilter != noFilter && owner.GetPathLabel(state, item) != state.SecondaryFilter)
                {
                    return false;
                }

                if (state.FourthColumn != null && state.TertiaryFilter != noFilter && owner.GetPropertyText(item, state.FourthColumn) != state.TertiaryFilter)
                {
                    return false;
                }

                if (this.Filter != null && state.RangeColumn != null && !this.Filter.Matches(owner.GetPropertyValue(item, state.RangeColumn)))
                {
                    return false;
                }

                return this.SearchText.Length == 0 || owner.GetSearchText(state, item).IndexOf(this.SearchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        private sealed partial class FilterOptionsBuilder
        {
            /// <summary>
            /// The row's primary option: the simulation run it came from.
            /// </summary>
            internal string GetPrimaryValue(object item)
            {
                return this.Owner.GetPropertyText(item, SimulationRunPath);
            }

            internal string GetFourthValue(object item)
            {
                return this.Owner.GetPropertyText(item, this.State.FourthColumn);
            }

            /// <summary>
            /// The row's secondary option: its path label, with the first path column's value as
            /// the number the options are ordered by.
            /// </summary>
            internal LabeledPair<string, double> CreatePathLabel(object item)
            {
                return new LabeledPair<string, double>(this.Owner.GetPathLabel(this.State, item), EvaluationView.ToSortNumber(this.Owner.GetPropertyValue(item, this.State.PathColumn)));
            }
        }

        private sealed partial class DelegateCache
        {
            internal bool HasGridState(ViewSection section)
            {
                return section.GridState != null;
            }

            internal bool HasGrid(ViewSection section)
            {
                return section.Grid != null;
            }

            internal DataGrid GetGrid(ViewSection section)
            {
                return section.Grid;
            }

            internal string GetGroupKey(LabeledPair<string, double> pair)
            {
                return pair.Label;
            }

            internal LabeledPair<string, double> GetFirst(IGrouping<string, LabeledPair<string, double>> group)
            {
                return group.First();
            }

            internal double GetOrderValue(LabeledPair<string, double> pair)
            {
                return pair.Start;
            }

            internal string GetOrderText(LabeledPair<string, double> pair)
            {
                return pair.Label;
            }

            internal string GetDisplayText(LabeledPair<string, double> pair)
            {
                return pair.Label;
            }

            internal long GetFileLength(string path)
            {
                return new FileInfo(path).Length;
            }

            internal string GetFileName(string path)
            {
                return Path.GetFileName(path);
            }

            internal bool IsNotEmpty(string value)
            {
                return !string.IsNullOrEmpty(value);
            }

            /// <summary>
            /// Numbers first in numeric order; text sorts after them (ToSortNumber gives it MaxValue).
            /// </summary>
            internal double GetNumericKey(string value)
            {
                return EvaluationView.ToSortNumber(value);
            }

            internal string GetTextKey(string value)
            {
                return value;
            }

            /// <summary>
            /// A row value that reads as the no-filter marker (compared without case, as the
            /// vehicle-type lists compare it) would stand beside the real marker at the top; it is
            /// ranked after the other values instead.
            /// </summary>
            internal int GetPlaceholderRank(string value)
            {
                return string.Equals(value, LocalizedStrings.GetString(1924627199), StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            }

            /// <summary>
            /// One file's part of the directory fingerprint: its name, length and last write time,
            /// so a file rewritten in place changes the fingerprint too.
            /// </summary>
            internal string FormatFileEntry(string path)
            {
                FileInfo info = new FileInfo(path);
                return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", info.Name, info.Length, info.LastWriteTimeUtc.Ticks);
            }

            /// <summary>
            /// The property path a column shows; generated columns carry it as their sort path.
            /// </summary>
            internal string GetColumnPath(DataGridColumn column)
            {
                return column.SortMemberPath;
            }

            internal bool IsColumnPath(string path)
            {
                return !string.IsNullOrEmpty(path);
            }

            internal NetworkTable SelectLinkEvaluation(NetworkData data)
            {
                return data.GetZones();
            }

            internal NetworkTable SelectLaneSamples(NetworkData data)
            {
                return data.Links;
            }

            internal NetworkTable SelectVolumes(NetworkData data)
            {
                return data.GetNodes();
            }

            internal NetworkTable SelectRunSummaries(NetworkData data)
            {
                return data.GetConnectors();
            }

            internal NetworkTable SelectQueueDetails(NetworkData data)
            {
                return data.GetRunRows();
            }

            internal string GetLinkEvaluationFile(VHelperFile file)
            {
                return file.LinkEvaluationFile;
            }

            internal void SetLinkEvaluationFile(VHelperFile file, string path)
            {
                file.LinkEvaluationFile = path;
            }

            internal string GetLaneSampleFile(VHelperFile file)
            {
                return file.LaneSampleFile;
            }

            internal void SetLaneSampleFile(VHelperFile file, string path)
            {
                file.LaneSampleFile = path;
            }

            internal string GetVolumeFile(VHelperFile file)
            {
                return file.VolumeFile;
            }

            internal void SetVolumeFile(VHelperFile file, string path)
            {
                file.VolumeFile = path;
            }

            internal string GetRunSummaryFile(VHelperFile file)
            {
                return file.RunSummaryFile;
            }

            internal void SetRunSummaryFile(VHelperFile file, string path)
            {
                file.RunSummaryFile = path;
            }

            internal string GetQueueDetailFile(VHelperFile file)
            {
                return file.QueueDetailFile;
            }

            internal void SetQueueDetailFile(VHelperFile file, string path)
            {
                file.QueueDetailFile = path;
            }

            /// <summary>
            /// Measurements are listed by their number, the key of the network's DCMsDictionary.
            /// </summary>
            internal ErrorResult ImportVolumes(VISSIMNetwork targetNetwork, string path, string note)
            {
                ErrorResult result = null;
                this.ImportVolumeFile(targetNetwork, path, note, ref result);
                return result;
            }

            internal ErrorResult ImportRunSummaries(VISSIMNetwork targetNetwork, string path, string note)
            {
                ErrorResult result = null;
                this.ImportRunSummaryFile(targetNetwork, path, note, ref result);
                return result;
            }

            partial void ImportVolumeFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result);

            partial void ImportRunSummaryFile(VISSIMNetwork targetNetwork, string path, string note, ref ErrorResult result);

            internal long GetMeasurementOrder(DataCollectionMeasurement measurement)
            {
                return measurement.ID;
            }

            /// <summary>
            /// Nothing follows the operation in the dialog: RunWithProgress reads its result from the
            /// request once the dialog has closed.
            /// </summary>
            internal Task CreateDialogTask(object result, Action<string> report)
            {
                return Task.CompletedTask;
            }

            /// <summary>
            /// Copy is always available on the result grids.
            /// </summary>
            internal void CanExecuteAlways(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }
    }
}
