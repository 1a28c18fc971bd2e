/*
 * Nested helpers of the network browser control, each holding a few captured values and exposing
 * one or two methods that serve as delegates. Some are filter predicates for collection views.
 * Some are callbacks handed to RouteBuilder that either pick links or set one field on a sample,
 * settings or data object and return true. Others are context-menu handlers that recompute a menu
 * item's enabled state, header and tooltip from the grid selection each time they run. The two
 * generic binders build a CollectionViewSource, add ascending sorts in array order, optionally
 * attach a filter and bind the grid to the resulting view, after which count labels read that
 * filtered view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VHelper;

namespace Views
{
    using Route = global::RouteChoice;
    using RouteBuilder = global::NetworkEditor;
    public sealed partial class NetworkBrowserControl : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        private sealed partial class ContextMenuHandlers {
            /// <summary>
            /// Only two editor kinds react: LinkConnectors refreshes the lane grid and
            /// PriorityRules refreshes the priority view; any other kind leaves the display
            /// untouched.
            /// </summary>
            internal void OnModeChanged(object sender, System.EventArgs e) {
                bool isConnectors = Owner.currentEditorKey == NetworkObjectKind.LinkConnectors;
                if (isConnectors) {
                    Owner.UpdateLaneGrid();
                }
                else {
                    bool isPriorityRules = Owner.currentEditorKey == NetworkObjectKind.PriorityRules;
                    if (isPriorityRules) {
                        Owner.UpdatePriorityView();
                    }
                }
            }
        }
        /// <summary>
        /// Captures the text filter state so the same predicate can be attached to several grid
        /// views.
        /// </summary>
        private sealed class RouteFilter {
            public bool ApplyFilter;
            public NetworkBrowserControl Owner;
            public string FilterText;
            public RouteFilter() {
            }
            /// <summary>
            /// When ApplyFilter is false the text check is skipped, but the vehicle route filter is
            /// always consulted; the as cast hands it null for any item that is not a VehicleRoute.
            /// </summary>
            internal bool MatchesLinkFilter(object item) {
                return (!ApplyFilter || Owner.MatchesFilterValue(item, FilterText)) && Owner.transitLineFilter.PassesFilter(item as VehicleRoute);
            }
            /// <summary>
            /// Same two-stage check as MatchesLinkFilter, but the second stage is the route filter
            /// applied to the item as a global Route, or null for other types.
            /// </summary>
            internal bool MatchesPriorityFilter(object item) {
                return (!ApplyFilter || Owner.MatchesFilterValue(item, FilterText)) && Owner.dtaPathFilter.PassesFilter(item as global::Route);
            }
            /// <summary>
            /// Text-only variant that ignores ApplyFilter, so it always filters by FilterText.
            /// </summary>
            internal bool MatchesTextFilter(object item) {
                return Owner.MatchesFilterValue(item, FilterText);
            }
        }
        /// <summary>
        /// Shared state for the route-decision grid's context menu; the handlers read the grid at
        /// click or open time, so headers reflect the selection at that moment.
        /// </summary>
        private sealed class MenuClosure {
            public DataGrid ItemsGrid;
            public NetworkBrowserControl Owner;
            public Action OnInvoked;
            public MenuItem ReRouteMenuItem;
            public string DefaultLabel;
            public Func<Button> ButtonProvider;
            public MenuItem EditMenuItem;
            public string ItemLabel;
            public MenuClosure() {
            }
            internal void OnRouteDecisionClick(object sender, RoutedEventArgs e) {
                // CurrentItem is preferred, and SelectedItem is used only when there is no current
                // item.
                object item = ItemsGrid.CurrentItem ?? ItemsGrid.SelectedItem;
                bool hasItem = item != null;
                if (hasItem) {
                    // Raises row activation as a RoutingDecisions event for the chosen item; with
                    // no item or no subscribers nothing happens.
                    Owner.rowActivated?.Invoke(Owner, new ItemEventArgs3(NetworkObjectKind.RoutingDecisions, item));
                }
            }
            internal void OnActionClick(object sender, RoutedEventArgs e) {
                OnInvoked.Invoke();
            }
            internal void RefreshMenuHeaders(object sender, RoutedEventArgs e) {
                object item = ItemsGrid.CurrentItem ?? ItemsGrid.SelectedItem;
                // A current item that is not also among the selected items disables the menu
                // entry, as does having no item.
                ReRouteMenuItem.IsEnabled = item != null && ItemsGrid.SelectedItems.Contains(item);
                // Header depends on the item type: a RoutingDecision appends its ID; a Route
                // appends its decision ID, a separator and its own ID (decision 4, route 2 gives
                // prefix, 4, separator, 2); anything else, including null, appends DefaultLabel.
                ReRouteMenuItem.Header = (
                    (item as RoutingDecision != null) ? LocalizedStrings.GetString(1924285296) + ((RoutingDecision)item).ID.ToString() :
                    ((item as Route == null) ? LocalizedStrings.GetString(1924285204) + DefaultLabel :
                    LocalizedStrings.GetString(1924285189) + ((Route)item).RouteDecisionID.ToString() + LocalizedStrings.GetString(1924544803) + ((Route)item).ID.ToString())
                );
                // The provider is called on every menu open, so the button's current state and
                // tooltip are used.
                Button button = ButtonProvider();
                int count = ItemsGrid.SelectedItems.Count;
                // The edit entry mirrors the button: a missing or disabled button disables it.
                EditMenuItem.IsEnabled = (button != null) && button.IsEnabled;
                // Exactly one selected row uses the prefix plus DefaultLabel; zero or several rows
                // use the count format with ItemLabel, for example 3 rows gives the format filled
                // with 3 and ItemLabel.
                EditMenuItem.Header = ((count == 1) ? LocalizedStrings.GetString(1924542103) + DefaultLabel : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285264), count, ItemLabel));
                // A null button leaves the tooltip null.
                EditMenuItem.ToolTip = (button?.ToolTip);
            }
        }
        /// <summary>
        /// Captures one row item so a column-to-text function can be passed to exporting code.
        /// </summary>
        private sealed class CellClosure {
            public object Item;
            public CellClosure() {
            }
            internal string GetColumnText(DataGridColumn column) {
                return DataGridExporter.GetCellText(column, Item);
            }
        }
        /// <summary>
        /// Binds a grid to a sorted, optionally filtered view of T0 items; T1 is the key type used
        /// to test selection.
        /// </summary>
        private sealed class FilteredGridBinder<T0, T1> where T0 : class {
            public DataGrid Grid;
            public TextBlock CountLabel;
            public string SingularLabel;
            public string PluralLabel;
            public Func<IEnumerable<T0>> ItemSource;
            public string[] SortPropertyNames;
            public Func<T0, string, bool> FilterMatcher;
            public Func<T0, T1> KeySelector;
            public CollectionViewSource ItemsView;
            public FilteredGridBinder() {
            }
            /// <summary>
            /// Enumerates the filtered view on every read, so the cost grows with the row count;
            /// returns 0 before ApplyBinding has created ItemsView.
            /// </summary>
            public int Count => ItemsView == null ? 0 : System.Linq.Enumerable.Count(System.Linq.Enumerable.Cast<object>(ItemsView.View));
            /// <summary>
            /// Writes the count into CountLabel and into target; a count of 1 picks SingularLabel,
            /// while 0 or 2 and more pick PluralLabel.
            /// </summary>
            /// <summary>
            /// Binds the grid to a fresh, filtered and sorted view when reload is set or no view
            /// exists yet, and otherwise only refilters the view it has. The rows that were
            /// selected before stay selected, and onLoaded then gets the rows the view shows.
            /// </summary>
            internal void Refresh(bool reload, string filterText, Action<IList<T0>> onLoaded) {
                var setup = new BindingSetup();
                setup.Owner = this;
                setup.FilterText = filterText;
                setup.SelectedKeys = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<T0>(Grid.SelectedItems), KeySelector));
                if (reload || ItemsView == null) {
                    setup.ApplyBinding();
                }
                else {
                    ItemsView.View.Filter = string.IsNullOrEmpty(filterText) ? null : (setup.FilterPredicate ?? new Predicate<object>(setup.PassesTextFilter));
                }
                List<T0> shown = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<T0>(ItemsView.View));
                foreach (T0 item in System.Linq.Enumerable.Where(shown, setup.IsKeySelected)) {
                    Grid.SelectedItems.Add(item);
                }
                onLoaded?.Invoke(shown);
            }
            public void UpdateCountText(TextBlock target) {
                int count = Count;
                CountLabel.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924286052), count);
                target.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924547729), count, (count == 1) ? SingularLabel : PluralLabel);
            }

            /// <summary>
            /// Per-binding state: the filter text, an optional custom predicate and the keys
            /// treated as selected.
            /// </summary>
            internal sealed class BindingSetup {
                public NetworkBrowserControl.FilteredGridBinder<T0, T1> Owner;
                public string FilterText;
                public List<T1> SelectedKeys;
                public Predicate<object> FilterPredicate;

                public BindingSetup() {
                }

                /// <summary>
                /// Each call invokes ItemSource again and replaces ItemsView, so earlier sort
                /// descriptions and filters are discarded.
                /// </summary>
                internal void ApplyBinding() {
                    Owner.ItemsView = new CollectionViewSource
                    {
                        Source = Owner.ItemSource.Invoke()
                    };
                    // Sorts are added in array order, so the first name is the primary sort key
                    // and later ones break ties.
                    foreach (string propertyName in Owner.SortPropertyNames)
                    {
                        Owner.ItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
                    }
                    // A filter is attached only for non-empty FilterText; otherwise every item
                    // shows. A supplied FilterPredicate takes precedence over the text matcher.
                    if (!string.IsNullOrEmpty(FilterText))
                    {
                        Owner.ItemsView.View.Filter = FilterPredicate ?? new Predicate<object>(PassesTextFilter);
                    }
                    // The grid is bound to the view, not the raw source, so the sorting and
                    // filtering take effect.
                    Owner.Grid.ItemsSource = Owner.ItemsView.View;
                }

                internal bool PassesTextFilter(object item) {
                    // Items that are not T0 reach FilterMatcher as null through the as cast.
                    return Owner.FilterMatcher.Invoke(item as T0, FilterText);
                }

                internal bool IsKeySelected(T0 item) {
                    // Linear search of the list, so the cost scales with the number of selected
                    // keys.
                    return SelectedKeys.Contains(Owner.KeySelector.Invoke(item));
                }
            }
        }
        /// <summary>
        /// Every row built here shares the same Lane and Ratio; only the route's decision ID and
        /// route ID vary.
        /// </summary>
        private sealed class ApproachFlowBuilder {
            public int Lane;
            public double Ratio;
            public List<DecisionRecord> Records;
            public ApproachFlowBuilder() {
            }
            internal DecisionRecord CreateFlowRow(Route route) {
                return new DecisionRecord(route.RouteDecisionID, route.ID, Lane, Ratio);
            }
            /// <summary>
            /// Hands the prepared Records to RouteBuilder.ApplyChanges as one batch.
            /// </summary>
            internal RoutePlanResult BuildFlowSelection(RouteBuilder builder) {
                return builder.SetRouteRelativeFlows(Records) ?? ValidationResult.Valid(builder.GetEventLog().GetUndoDescription(), null);
            }
        }
        /// <summary>
        /// Wires grid commands and context-menu refreshes to the owning control.
        /// </summary>
        private sealed partial class GridEventWirer {
            public NetworkBrowserControl Owner;
            public MenuItem MainMenuItem;
            public MenuItem SecondaryMenuItem;
            public GridEventWirer() {
            }
            internal void OnCommandClick(object sender, RoutedEventArgs e) {
                Owner.ApplySelectionAction();
            }
            /// <summary>
            /// The selection entry and its separator are shown for the connector editor or when a
            /// selection is active, and hidden otherwise.
            /// </summary>
            internal void UpdateEditMenu(object sender, RoutedEventArgs e) {
                bool isConnectors = Owner.currentEditorKey == NetworkObjectKind.LinkConnectors;
                bool hasSelection = Owner.HasActiveSelection();
                Owner.routeMenuItem.Visibility = (isConnectors | hasSelection) ? Visibility.Visible : Visibility.Collapsed;
                Owner.routeMenuSeparator.Visibility = Owner.routeMenuItem.Visibility;
                int count = Owner.ItemsGrid.SelectedItems.Count;
                // Even when visible, the entry stays disabled until at least one road row is
                // selected.
                Owner.routeMenuItem.IsEnabled = (isConnectors | hasSelection) && (count > 0);
                if (hasSelection)
                {
                    // With an active selection, one row gives prefix, selection name, separator
                    // and selected number; several rows give the count format with the editor's
                    // source detail. The count still comes from the roads grid.
                    Owner.routeMenuItem.Header = ((count == 1) ? string.Concat(LocalizedStrings.GetString(1924542103), Owner.GetActiveSelectionName(), LocalizedStrings.GetString(1924540373), Owner.GetSelectedNumber().ToString()) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285264), count, Owner.GetCurrentEditor().GetSourceDetail()));
                }
                else
                {
                    // Without an active selection, one row describes the selected road (null if
                    // the item is not a RoadElement); several rows use a count-only format.
                    Owner.routeMenuItem.Header = ((count == 1) ? (LocalizedStrings.GetString(1924542103) + NetworkBrowserControl.DescribeRoad(Owner.ItemsGrid.SelectedItem as RoadElement)) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285651), count));
                }
            }
            internal void OnEditClick(object sender, RoutedEventArgs e) {
                Owner.ApplySelectionAction();
            }
            internal void UpdateMainMenu(object sender, RoutedEventArgs e) {
                int count = Owner.VehicleInputsGrid.SelectedItems.Count;
                MainMenuItem.IsEnabled = count > 0;
                // One selected input shows the group ID; if no group is returned, the
                // null-conditional yields null and the concatenation adds nothing.
                MainMenuItem.Header = ((count == 1) ? (LocalizedStrings.GetString(1924285553) + Owner.GetSelectedVehicleInputGroup()?.ID) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285485), count));
            }
            internal void OnRefreshRequested(object sender, System.EventArgs e) {
                // Any refresh request reruns the toolbar state update.
                Owner.UpdateToolbarState();
            }
        }
        private sealed class RowFactory {
            public ItemInfo Context;
            public CompositionRowScope Owner;
            public RowFactory() {
            }
            /// <summary>
            /// The column index is shifted by one, so grid column 0 becomes 1 in the relative-flow
            /// row.
            /// </summary>
            internal TrafficCompositionRelativeFlowBrowserRow CreateCompositionRow(int row, int column) {
                return Owner.owner.CreateRelativeFlowRow(Context, row, column + 1, Owner.vehicleTypes);
            }
        }
        /// <summary>
        /// Holds a link ID list and an index for a distribution edit; it has no behaviour of its
        /// own.
        /// </summary>
        private sealed partial class DistributionEditState {
            public List<long> LinkIds;
            public int Index;
            public DistributionEditState() {
            }
        }
        private sealed class RouteDecisionMatcher {
            public NetworkBrowserControl Owner;
            public RoutingDecision Selection;
            public RouteDecisionMatcher() {
            }
            internal bool MatchesSelection(Route route) {
                // Binds the selected routing decision so the owner's matcher can be used as a
                // single-argument predicate over routes.
                return Owner.MatchesRoute(route, Selection);
            }
        }
        private sealed class TextOptionBuilder {
            public string ExcludedId;
            public TextOptionBuilder() {
            }
            internal bool IsNotExcluded(TextOption option) {
                // String inequality compares by value, so only options whose ID equals ExcludedId
                // are dropped.
                return option.ID != ExcludedId;
            }
        }
        private sealed class CorridorTypeMatcher {
            public ScopeKind TypeFilter;
            public NetworkBrowserControl Owner;
            public CorridorTypeMatcher() {
            }
            internal bool MatchesType(BrowserSection section) {
                // Keeps only Sections whose mode equals the captured filter.
                return section.Mode == TypeFilter;
            }
            /// <summary>
            /// Each row takes the section's kind and header, plus a count the owner computes for
            /// that kind.
            /// </summary>
            internal RoadEntry CreateRow(NetworkBrowserControl.BrowserSection section) => new RoadEntry(section.Kind, section.Header, Owner.GetModeCount(section.Kind));
        }
        private sealed class DetectorSelection {
            public ColumnHandler Owner;
            public List<long> LinkIds;
            public int Index;
            public DetectorSelection() {
            }
            internal RoutePlanResult BuildDetectorSelection(RouteBuilder builder) {
                // Forwards to the column handler's intStep with the captured link IDs and index.
                return Owner.intStep(builder, LinkIds, Index);
            }
        }
        private sealed class TypeOptionFilter {
            public int ExcludedTypeId;
            public TypeOptionFilter() {
            }
            internal bool IsNotExcludedType(TypeOption option) {
                // Drops only the option whose ID equals ExcludedTypeId.
                return option.ID != this.ExcludedTypeId;
            }
        }
        private sealed class FilterByKeywords {
            public string[] Keywords;
            public FilterByKeywords() {
            }
            internal bool MatchesKeywords(VehicleRoute route) {
                // A null route never matches; otherwise the result comes from ContainsLinkSequence
                // with the keyword array.
                return route != null && route.ContainsLinkSequence(Keywords, true);
            }
        }
        private sealed class StopSignNameUpdater {
            public string NameValue;
            public StopSignNameUpdater() {
            }
            internal bool ApplyStopSignName(VISSIMStopSign stopSign, RouteBuilder.TimeIntervalData data) {
                // Every stop sign gets the same name in its interval data.
                data.name = NameValue;
                return true;
            }
        }
        /// <summary>
        /// Same role as CellClosure: captures one row item so a column can be turned into text for
        /// export.
        /// </summary>
        private sealed class ColumnTextProvider2 {
            public object Item;
            public ColumnTextProvider2() {
            }
            internal string GetColumnText(DataGridColumn column) {
                return DataGridExporter.GetCellText(column, Item);
            }
        }
        /// <summary>
        /// Flattens parent items of type T0 into child rows of type T1 and shows two counts, one of
        /// parents and one of visible rows.
        /// </summary>
        private sealed class FilteredListBinder<T0, T1> {
            public DataGrid Grid;
            public Func<T0, IEnumerable<T1>> ChildSelector;
            public string[] SortPropertyNames;
            public TextBlock CountLabel;
            public TextBlock VisibleCountLabel;
            public string EmptyLabel;
            public string CountFormat;
            public Func<T0, string> SingleItemLabel;
            public string SingularLabel;
            public string PluralLabel;
            public CollectionViewSource ItemsView;
            public FilteredListBinder() {
            }
            public void UpdateItems(IList<T0> items) {
                var loader = new ItemsLoader();
                loader.Owner = this;
                loader.Source = items;
                // LoadItems runs inside DataGridSortHelper.PreserveSortOrder for Grid instead of
                // being called directly.
                DataGridSortHelper.PreserveSortOrder(Grid, new Action(loader.LoadItems));
                // This label counts parents, not rows: 0 shows EmptyLabel, 1 shows that parent's
                // own label, and more use CountFormat.
                CountLabel.Text = ((loader.Source.Count == 0) ? EmptyLabel : ((loader.Source.Count == 1) ? SingleItemLabel.Invoke(loader.Source[0]) : string.Format(CultureInfo.CurrentCulture, CountFormat, loader.Source.Count)));
                // This counts the child rows in the view; two parents with three children each
                // give 2 in CountLabel and 6 here. ItemsView must already be set, as LoadItems
                // does.
                int visibleCount = System.Linq.Enumerable.Count(System.Linq.Enumerable.Cast<object>(ItemsView.View));
                VisibleCountLabel.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924547729), visibleCount, (visibleCount == 1) ? SingularLabel : PluralLabel);
            }
            internal sealed class ItemsLoader {
                public NetworkBrowserControl.FilteredListBinder<T0, T1> Owner;
                public IList<T0> Source;
                public Func<T0, bool> ItemPredicate;

                public ItemsLoader() {
                }

                /// <summary>
                /// Parents whose child selector returns null are skipped unless ItemPredicate is
                /// set. ToList takes a snapshot, so later changes to the children do not appear
                /// until the next load.
                /// </summary>
                internal void LoadItems() {
                    Owner.ItemsView = new CollectionViewSource
                    {
                        Source = Source.Where(ItemPredicate ?? new Func<T0, bool>(HasChildren)).SelectMany(Owner.ChildSelector).ToList()
                    };
                    // Sorts are applied in array order, the first being primary.
                    foreach (string propertyName in Owner.SortPropertyNames)
                    {
                        Owner.ItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
                    }
                    Owner.Grid.ItemsSource = Owner.ItemsView.View;
                }

                internal bool HasChildren(T0 item) {
                    // ChildSelector runs here and again in SelectMany, so it is called twice for
                    // each kept parent.
                    return Owner.ChildSelector.Invoke(item) != null;
                }
            }
        }
        private sealed class RoadIdsContext {
            public NetworkBrowserControl Owner;
            public List<RoadElement> Roads;

            public RoadIdsContext() {
            }

            internal RoadElement FindRoad(long roadId) {
                RoadElement road;
                // Returns null when the road network has no road with that ID.
                return Owner.network.TryGetRoad(roadId, out road) ? road : null;
            }

            internal void ScrollToFirstRoad() {
                // Roads must be non-empty; an empty list throws on the index.
                Owner.ItemsGrid.ScrollIntoView(Roads[0]);
            }
        }
        /// <summary>
        /// Tracks a search box's applied text and predicate and keeps its apply and clear buttons
        /// in step.
        /// </summary>
        private sealed class FilterState<T0> where T0 : class {
            private readonly TextBox SearchBox;
            private readonly System.Windows.Controls.Primitives.ButtonBase ApplyButton;
            private readonly System.Windows.Controls.Primitives.ButtonBase ClearButton;
            private readonly Func<string, Predicate<T0>> PredicateFactory;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string AppliedText = string.Empty;

            /// <summary>
            /// Null means no filter is active and every item passes.
            /// </summary>
            private Predicate<T0> ActivePredicate;

            /// <summary>
            /// Button clicks are wired only when applyAction is given, and text changes only when
            /// textChangedAction is given; otherwise the caller must drive the filter itself.
            /// </summary>
            internal FilterState(TextBox searchBox, System.Windows.Controls.Primitives.ButtonBase applyButton, System.Windows.Controls.Primitives.ButtonBase clearButton, Func<string, Predicate<T0>> predicateFactory, Action applyAction = null, Action textChangedAction = null) {
                var handlers = new SearchBoxHandlers();
                handlers.ApplyAction = applyAction;
                handlers.TextChangedAction = textChangedAction;
                handlers.Owner = this;
                SearchBox = searchBox;
                ApplyButton = applyButton;
                ClearButton = clearButton;
                PredicateFactory = predicateFactory;
                bool hasApplyAction = handlers.ApplyAction != null;
                if (hasApplyAction) {
                    applyButton.Click += new RoutedEventHandler(handlers.OnApplyClick);
                    clearButton.Click += new RoutedEventHandler(handlers.OnClearClick);
                }
                bool hasTextChangedAction = handlers.TextChangedAction != null;
                if (hasTextChangedAction) {
                    searchBox.TextChanged += new TextChangedEventHandler(handlers.OnTextChanged);
                }
            }

            internal string GetSearchText() {
                // Comparisons and stored filters always use the trimmed text.
                return SearchBox.Text.Trim();
            }

            internal string GetAppliedText() {
                return AppliedText;
            }

            private void SetAppliedText(string text) {
                AppliedText = text;
            }

            internal bool HasActiveFilter() {
                return ActivePredicate != null;
            }

            internal bool PassesFilter(T0 item) {
                return this.ActivePredicate == null || ActivePredicate.Invoke(item);
            }

            /// <summary>
            /// Blank or whitespace-only text returns false and leaves the current filter unchanged.
            /// Otherwise the trimmed text is stored and a new predicate is built, for example "
            /// A12 " is stored as "A12".
            /// </summary>
            internal bool TryApplyFilter() {
                string text = GetSearchText();
                bool isEmpty = string.IsNullOrEmpty(text);
                bool applied;
                if (isEmpty) {
                    applied = false;
                }
                else {
                    SetAppliedText(text);
                    this.ActivePredicate = PredicateFactory.Invoke(text);
                    applied = true;
                }
                return applied;
            }

            /// <summary>
            /// Resets the applied text and the predicate, then empties the box.
            /// </summary>
            internal void ClearFilter() {
                SetAppliedText(string.Empty);
                this.ActivePredicate = null;
                SearchBox.Clear();
            }

            internal void UpdateButtonStates() {
                string text = GetSearchText();
                bool hasText = !string.IsNullOrEmpty(text);
                // Apply is enabled only for non-empty trimmed text that differs ordinally from the
                // applied text: with "A12" applied, typing "A12 " leaves it disabled while clear
                // stays enabled.
                ApplyButton.IsEnabled = (hasText && !string.Equals(text, GetAppliedText(), System.StringComparison.Ordinal));
                ClearButton.IsEnabled = (hasText || !string.IsNullOrEmpty(GetAppliedText()));
            }
            internal sealed class SearchBoxHandlers
            {
                public Action ApplyAction;
                public Action TextChangedAction;
                public NetworkBrowserControl.FilterState<T0> Owner;

                public SearchBoxHandlers() {
                }

                internal void OnApplyClick(object sender, RoutedEventArgs e) {
                    // The refresh action runs only when a filter was actually applied, so clicking
                    // with an empty box does nothing.
                    bool applied = Owner.TryApplyFilter();
                    if (applied)
                    {
                        ApplyAction.Invoke();
                    }
                }

                internal void OnClearClick(object sender, RoutedEventArgs e) {
                    // Clearing always refreshes, even when no filter was active.
                    Owner.ClearFilter();
                    ApplyAction.Invoke();
                }

                internal void OnTextChanged(object sender, TextChangedEventArgs e) {
                    TextChangedAction.Invoke();
                }
            }
        }
        private sealed class LinkModeFilter {
            public long RoadId;
            public bool IncludeChildren;
            public List<int> LaneNumbers;
            public LinkModeFilter() {
            }
            internal RoutePlanResult BuildLinkModeSelection(RouteBuilder builder) {
                // Passes the road ID, the child flag and the lane numbers straight to
                // RouteBuilder.ApplyChanges.
                return builder.ApplyChanges(RoadId, IncludeChildren, LaneNumbers);
            }
        }
        private sealed class LinkIdFilter {
            public List<long> LinkIds;
            public string NameFilter;
            public LinkIdFilter() {
            }
            internal RoutePlanResult BuildNamedSelection(RouteBuilder builder) {
                // Passes the link IDs and the name filter to ApplyNamedChanges.
                return builder.ApplyNamedChanges(LinkIds, NameFilter);
            }
        }
        private sealed class RoadContainsFilter {
            public int TypeId;
            public RoadContainsFilter() {
            }
            internal bool ContainsRoute(RoadElement road) {
                // A null road never matches; otherwise it tests whether TypeId is a key in the
                // road's type map.
                return road != null && road.GetTypeIdsByKey().ContainsKey(TypeId);
            }
        }
    }
}
