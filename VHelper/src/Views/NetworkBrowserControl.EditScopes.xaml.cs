/*
 * Turns cell edits and selections in the browser grids into steps on the network editor. Each edit
 * handler reads the new value, drops a single-row edit that leaves the value unchanged, and stores
 * the row ids and the parsed value in a small nested scope object. That object's method, which
 * returns a ValidationResult, goes to RunOnDispatcher to run against a NetworkEditor. Some steps
 * pass the editor a per-object callback that copies the stored value into a data record. Other
 * nested types hold predicates for filtering views by currentEditorKey or routing type, converters
 * for distance and dictionary cells, builders for imported rows, and helpers that keep grid
 * selection and context-menu state in sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl : UserControl
    {
        #region Event handlers
        /// <summary>
        /// The new value comes from the editing ComboBox's SelectedValue. It is split by
        /// TryParseRange into the scope's minValue and maxValue, which BuildStopRoutingStep later
        /// copies into each stop sign's time interval.
        /// </summary>
        private void ApplyStopSignEdit(VISSIMStopSign stopSign, List<long> ids, DataGridCellEditEndingEventArgs e)
        {
            var scope = new StopRoutingScope { keys = ids };
            string value = (e.EditingElement as ComboBox)?.SelectedValue as string;

            // Nothing runs if there is no selection, if TryParseRange fails, or if one row is
            // edited and keeps its current key. Every selected row is still updated when several
            // are edited, even if this row already had the value.
            if (value == null ||
                (scope.keys.Count == 1 && value == stopSign.SignalGroupKey) ||
                !TryParseRange(value, out scope.minValue, out scope.maxValue))
                return;

            RunOnDispatcher(scope.BuildStopRoutingStep);
        }



        private void HandleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Print();
            // Marking the command handled keeps it from routing further up the element tree after
            // printing.
            e.Handled = true;
        }

        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only while the composition grid's current cell sits in one of
            // the columns held in addedColumns (the interval columns).
            e.CanExecute = addedColumns.Contains(CompositionGrid.CurrentCell.Column);
            e.Handled = true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Keeps only options whose routing type equals lastRoutingType, so the result changes
        /// whenever that field does.
        /// </summary>
        private bool MatchesRoutingFilter(RoutingOption option)
        {
            return option.RoutingType == lastRoutingType;
        }

        private IEnumerable<RouteChoice> GetDecisionRows(RoutingDecision decision)
        {
            return GetMatchingRoutes(decision);
        }

        /// <summary>
        /// This predicate and the other IsXOfSelectedType helpers are identical: a panel passes
        /// only when its Type equals currentEditorKey.
        /// </summary>
        private bool IsStopOfSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }

        private bool IsSignalOfSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }

        private bool IsLaneOfSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }

        private bool IsVehicleOfSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }

        private void ScrollStopGridToSelection()
        {
            ItemsGrid.ScrollIntoView(ItemsGrid.SelectedItem);
        }

        private void InitializeLaneView()
        {
            // The view wraps the routing decisions returned by GetRoutingDecisionsByKind. Its
            // sorts and filter are set before it becomes the grid's ItemsSource.
            decisionsViewSource = new CollectionViewSource
            {
                Source = GetRoutingDecisionsByKind()
            };

            // The first SortDescription added is the primary key. The second only orders rows
            // whose first key is equal, so swapping these two lines changes the row order.
            decisionsViewSource.SortDescriptions.Add(new SortDescription(LocalizedStrings.GetString(1924314185), ListSortDirection.Ascending));
            decisionsViewSource.SortDescriptions.Add(new SortDescription(LocalizedStrings.GetString(1924535370), ListSortDirection.Ascending));
            // Every item in the view is kept or hidden by FilterLaneRows. Changing the filter
            // conditions needs a view refresh before the grid shows the change.
            decisionsViewSource.View.Filter = FilterLaneRows;

            RoutingDecisionsGrid.ItemsSource = decisionsViewSource.View;
        }

        private bool FilterLaneRows(object obj)
        {
            // An item that is not a RoutingDecision is passed on as null.
            return MatchesDecision(obj as RoutingDecision);
        }

        private bool IsMatchingSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }

        private void FocusSearchBox()
        {
            SearchBox.Focus();
        }

        private void ScrollSelectedStopIntoView()
        {
            ItemsGrid.ScrollIntoView(ItemsGrid.SelectedItem);
        }

        private bool IsDetectorOfSelectedType(ObjectPanel panel)
        {
            return panel.Type == currentEditorKey;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Bundles an edit callback, the owning control and a function that gives the long key of a
        /// row of type T.
        /// </summary>
        private sealed class EditHandlerScope<T> where T : class
        {
            public Action<T, List<long>, DataGridCellEditEndingEventArgs> editAction;
            public NetworkBrowserControl owner;
            public Func<T, long> keySelector;

            /// <summary>
            /// Runs the edit for the edited row with the keys of every selected row of its type
            /// when the edited row is selected, otherwise with its own key alone.
            /// </summary>
            internal void ApplyEdit(DataGridCellEditEndingEventArgs e)
            {
                T item = e.Row.Item as T;
                if (item == null)
                {
                    return;
                }
                List<T> rows = owner.ItemsGrid.SelectedItems.Contains(item) ? owner.ItemsGrid.SelectedItems.OfType<T>().ToList() : new List<T> { item };
                editAction(item, rows.Select(keySelector).Distinct().ToList(), e);
            }
        }


        private sealed class FieldFilterScope
        {
            public string fieldValue;

            /// <summary>
            /// Per-measurement callback: writes the captured text into Name and always returns
            /// true.
            /// </summary>
            internal bool ApplyFieldValue(TravelTimeMeasurement measurement, NetworkEditor.TravelTimeData data)
            {
                data.name = fieldValue;
                return true;
            }
        }

        private sealed class MatrixFilterScope
        {
            public VISSIMMatrix matrix;

            internal bool MatchesMatrix(MatrixEntry entry)
            {
                // VISSIMMatrix defines no ==, so this is a reference comparison and only the exact matrix
                // instance matches, not an equal copy.
                return entry.GetMatrix() == matrix;
            }
        }


        private sealed class CellTextScope<T> where T : class
        {
            public Func<T, object[]> valuesSelector;

            /// <summary>
            /// Rows of another type give an empty string. Otherwise the values from valuesSelector
            /// are joined with a localized separator.
            /// </summary>
            internal string FormatCellText(object obj)
            {
                T row = obj as T;

                return row != null ? string.Join(LocalizedStrings.GetString(1924540373), valuesSelector(row)) : string.Empty;
            }
        }


        private sealed class LaneNumberScope
        {
            public int laneNumber;

            internal bool ApplyLaneNumber(Detector detector, NetworkEditor.DetectorData data)
            {
                data.laneNumber = laneNumber;
                return true;
            }
        }

        private sealed class ConnectorLookup
        {
            public object target;

            internal bool MatchesTarget(BrowserSection section)
            {
                // A section with no Predicate never matches, which avoids calling a null delegate.
                return section.Predicate != null && section.Predicate(target);
            }
        }

        private sealed partial class ConditionEvaluator
        {
            internal readonly Func<bool> getter;
            internal readonly Action<bool> setter;

            /// <summary>
            /// Turns a property expression such as () =&gt; obj.Flag into a compiled getter and a
            /// setter for that property.
            /// </summary>
            internal ConditionEvaluator(Expression<Func<bool>> expression)
            {
                var scope = new PropertyInfoScope();
                getter = expression.Compile();
                // The body must be a plain member access to a property. Any other expression shape
                // makes one of these casts throw InvalidCastException in the constructor.
                scope.propertyInfo = (PropertyInfo)((MemberExpression)expression.Body).Member;
                setter = scope.SetValue;
            }

            internal sealed partial class PropertyInfoScope
            {
                public PropertyInfo propertyInfo;
            }
        }

        private sealed class AttributeBinder
        {
            public string attributeName;
            public UserAttributeColumnFactory owner;

            /// <summary>
            /// The edit must come from a TextBox editor, because the cast throws for any other
            /// editing element. The raw text is stored without trimming or parsing.
            /// </summary>
            internal void ApplyStopEdit(LinkModel link, List<long> ids, DataGridCellEditEndingEventArgs e)
            {
                var step = new StopEditStep
                {
                    binder = this,
                    keys = ids,
                    text = ((TextBox)e.EditingElement).Text
                };
                // The step goes through the factory's Owner control, so it uses the same
                // dispatcher path as the control's own edits.
                owner.Owner.RunOnDispatcher(step.BuildStopEditStep);
            }
        }


        private sealed class SignalEditScope
        {
            public DataGridCellEditEndingEventArgs editArgs;
            public CellEditCommitHandler owner;

            internal void ApplySignalEdit(List<long> ids, string text)
            {
                // The step function comes from the handler of the panel's current editor at the
                // moment the edit ends, not when the column was built.
                var step = new TextStepScope
                {
                    keys = ids,
                    text = text,
                    stepSet = owner.Panel.GetCurrentEditor().Handler
                };

                // A single-row edit is skipped when the text equals the row's display text. A row
                // without INumberedItem compares against an empty string, so clearing such a cell
                // is also skipped.
                if (owner.IsEditing && step.keys.Count == 1 &&
                    step.text == ((editArgs.Row.Item as INumberedItem)?.Name ?? string.Empty))
                    return;

                // Editors without a text step quietly ignore the edit.
                if (step.stepSet.textStep != null)
                    owner.Panel.RunOnDispatcher(step.BuildTextStep);
            }
        }

        private sealed class TurningCountScope
        {
            public Intersection node;
            public TurningCountRowProjector projector;

            internal ImportedTurningCountBrowserRow CreateTurningCountRow(Segment2 segment)
            {
                // Period uses the segment's label when it has one. A blank or whitespace label is
                // replaced by the start and end times, formatted in invariant culture so the text
                // does not change with the user's locale.
                var row = new ImportedTurningCountBrowserRow
                {
                    NodeID = node.ID,
                    Name = node.Name,
                    Period = string.IsNullOrWhiteSpace(segment.Label())
                        ? string.Format(CultureInfo.InvariantCulture, LocalizedStrings.GetString(1924544414), segment.StartTime, segment.EndTime)
                        : segment.Label(),
                    StartTime = segment.StartTime,
                    EndTime = segment.EndTime
                };

                // Every known movement gets a null entry first, so each movement column can bind
                // to a key even when the segment has no count for it.
                foreach (string movement in projector.SelectedNames)
                    row.MovementValues[movement] = null;

                if (segment.GetLookup() == null)
                    return row;

                // Counts from the lookup overwrite those nulls. A movement missing from
                // SelectedNames is still added as an extra key.
                foreach (KeyValuePair<string, int> pair in segment.GetLookup())
                    row.MovementValues[pair.Key] = pair.Value;

                return row;
            }
        }



        private sealed class CellValueClosure
        {
            public NetworkBrowserControl owner;
            public object item;

            internal object GetColumnValue(ColumnSpec spec)
            {
                // Reads the value at the column's property path from the captured row item.
                return owner.ReadPropertyPath(item, spec.Path);
            }
        }

        private sealed class GridMouseSelector
        {
            public DataGrid grid;
            public Action onComplete;
            public NetworkBrowserControl owner;
            public List<object> pendingItems;
            public List<object> clickedItems;
            public DataGridCell cell;
            public Action<List<object>> selectAction;

            /// <summary>
            /// Adds the given items to the grid's selection without clearing the current one. If
            /// every item is already selected, nothing happens and onComplete is not called. An
            /// empty list counts as all selected.
            /// </summary>
            internal void SyncSelection(List<object> items)
            {
                if (items.All(grid.SelectedItems.Contains))
                    return;

                if (onComplete == null)
                {
                    foreach (object item in items.Where(IsNotSelected))
                        grid.SelectedItems.Add(item);
                }
                else
                {
                    // Adding items one by one raises a selection event for each. The busy scope
                    // wraps the loop, and onComplete runs once after the scope has been disposed.
                    BusyScope busy = owner.CreateBusyScope(false);
                    try
                    {
                        foreach (object item in items.Where(IsNotSelectedItem))
                            grid.SelectedItems.Add(item);
                    }
                    finally
                    {
                        busy.Dispose();
                    }
                    // onComplete is skipped if adding an item throws, because the exception leaves
                    // the method after the finally block.
                    onComplete();
                }
            }

            internal bool IsNotSelected(object item)
            {
                return !grid.SelectedItems.Contains(item);
            }

            internal bool IsNotSelectedItem(object item)
            {
                return !grid.SelectedItems.Contains(item);
            }

            /// <summary>
            /// Takes the pending list and clears the field before calling selectAction, so each
            /// pending list is applied at most once, even if the action sets a new one.
            /// </summary>
            internal void FlushPendingSelection(object sender, MouseButtonEventArgs e)
            {
                List<object> pending = pendingItems;
                pendingItems = null;

                if (pending != null)
                    selectAction(pending);
            }

            /// <summary>
            /// A plain press on a row that is part of a multiple selection keeps that selection:
            /// the selected items are held as pending, and FlushPendingSelection puts back what the
            /// grid's own handling of the press drops.
            /// </summary>
            internal void OnGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                pendingItems = null;
                cell = FindVisualAncestor<DataGridCell>(e.OriginalSource as DependencyObject, grid);
                if (cell == null || Keyboard.Modifiers != ModifierKeys.None)
                    return;
                clickedItems = grid.SelectedItems.Cast<object>().ToList();
                if (clickedItems.Count > 1 && clickedItems.Contains(cell.DataContext))
                    pendingItems = clickedItems;
            }
        }

        private sealed class ColumnFormatScope
        {
            public ExportContextScope context;

            /// <summary>
            /// Used to leave the key column out when columns are gathered for export.
            /// </summary>
            internal bool IsNotKeyColumn(DataGridColumn column)
            {
                return column != context.linkedColumn;
            }

            internal string GetColumnHeaderText(DataGridColumn column)
            {
                // Prefixes each exported header with the source file name, for example a source
                // file plus a column header joined by JoinPathPart.
                return JoinPathPart(context.sourceFile, DataGridExporter.GetColumnHeaderText(column));
            }
        }

        /// <summary>
        /// One delegate per value kind that an editor column can write: text, two double variants,
        /// int, or keys only. Any of them may be null, so callers check the one they need before
        /// calling it.
        /// </summary>
        internal sealed class ColumnHandler
        {
            public Func<NetworkEditor, List<long>, string, ValidationResult> textStep;
            public Func<NetworkEditor, List<long>, double, ValidationResult> doubleStep;
            public Func<NetworkEditor, List<long>, double, ValidationResult> doubleStep2;
            public Func<NetworkEditor, List<long>, int, ValidationResult> intStep;
            public Func<NetworkEditor, List<long>, ValidationResult> actionStep;
        }

        private sealed class RouteItemScope
        {
            public List<DecisionRecord> decisions;

            internal ValidationResult BuildRouteItemsStep(NetworkEditor editor)
            {
                return editor.SetRouteRelativeFlows(decisions) ?? ValidationResult.Valid(editor.GetEventLog().GetUndoDescription(), null);
            }
        }


        private sealed class DecisionFilterScope
        {
            public string text;
            public NetworkBrowserControl owner;

            internal bool MatchesText(RouteChoice route)
            {
                // Matches a route when TryFindLinkSequence finds the captured text in it.
                return route.TryFindLinkSequence(text);
            }

            internal bool MatchesSelectedDecision(RouteChoice route)
            {
                // With no selectedRoutes set, no route matches.
                return owner.selectedRoutes != null && owner.selectedRoutes.Contains(route);
            }
        }

        private sealed class CellEditHandler
        {
            public NetworkBrowserControl owner;
            public int index;
            public List<long> keys;
        }

        private sealed class StopRoutingScope
        {
            public List<long> keys;
            public long minValue;
            public long maxValue;

            /// <summary>
            /// The label passed to Edit depends only on whether minValue is zero. ApplyStopRouting
            /// then writes both bounds into each stop sign's interval.
            /// </summary>
            internal ValidationResult BuildStopRoutingStep(NetworkEditor editor)
            {
                return editor.ChangeStopSigns(keys,
                    minValue == 0L ? LocalizedStrings.GetString(1924494697) : LocalizedStrings.GetString(1924285410),
                    ApplyStopRouting);
            }

            internal bool ApplyStopRouting(VISSIMStopSign stopSign, NetworkEditor.TimeIntervalData data)
            {
                data.startTime = minValue;
                data.endTime = maxValue;
                return true;
            }
        }

        private sealed class NameSetScope
        {
            public string name;

            internal void ApplyName(LinkConnector connector)
            {
                connector.Name = name;
            }
        }

        private sealed class ItemsSourceScope
        {
            public NetworkBrowserControl owner;
            public IEnumerable items;
            public BrowserSection sortInfo;

            internal void ApplyItemsSource()
            {
                // Each call makes a new CollectionViewSource and replaces itemsViewSource, so earlier
                // sorts and filters on the old view are not carried over.
                owner.itemsViewSource = new CollectionViewSource { Source = items };
                owner.ItemsGrid.ItemsSource = owner.itemsViewSource.View;

                // Each sort path is added ascending, in the section's order, which makes the first
                // path the primary key.
                foreach (string path in sortInfo.KeyColumns)
                    owner.ItemsGrid.Items.SortDescriptions.Add(new SortDescription(path, ListSortDirection.Ascending));
            }
        }


        private sealed class ColorRuleBuilder
        {
            public ConditionEvaluator firstBinding;
            public Color firstColor;
            public ConditionEvaluator secondBinding;
            public Func<Color> secondColorFunc;

            internal void ApplyColors(ObjectPanel panel)
            {
                // The panel type's string form is the key under which both color bindings are
                // registered.
                string key = panel.Type.ToString();
                BindTargetProperty(panel, key, firstBinding.getter, firstBinding.setter, firstColor);
                // The second binding gets a color function, not a fixed Color, so its color is
                // resolved by BindTargetPropertyWithColorGetter.
                BindTargetPropertyWithColorGetter(panel, key, secondBinding.getter, secondBinding.setter, secondColorFunc);
            }
        }



        private sealed class RouteSelectContext
        {
            public long decisionId;
            public ZoneType routingType;
            public NetworkBrowserControl owner;

            internal bool MatchesDecision(RoutingDecision decision)
            {
                // Both the ID and the routing type must match, so a decision with the same ID but
                // another routing type is not selected.
                return decision.ID == decisionId && decision.RoutingType == routingType;
            }

            internal bool MatchesRoutingType(RoutingOption option)
            {
                return option.RoutingType == owner.lastRoutingType;
            }
        }

        /// <summary>
        /// Shows a distance in the selected unit; NaN becomes an empty text.
        /// </summary>
        private sealed class ContextMenuFactory : IValueConverter
        {
            /// <summary>
            /// Called on every conversion, so a change of distance unit shows up the next time a
            /// binding updates.
            /// </summary>
            private readonly Func<int> scaleProvider;

            internal ContextMenuFactory(Func<int> flag)
            {
                scaleProvider = flag;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                IConvertible number = value as IConvertible;

                if (number != null)
                {
                    double d = number.ToDouble(CultureInfo.InvariantCulture);

                    string format = parameter as string;
                    // A non-NaN value is converted from meters only when the unit index marks
                    // imperial. It is then formatted with the format string passed as parameter,
                    // or a localized default format, in the binding's culture.
                    string result = double.IsNaN(d) ? string.Empty : UnitConverter.FromMetersIfImperial(d, this.scaleProvider()).ToString(format ?? LocalizedStrings.GetString(1924566194), culture);

                    return result;
                }

                return string.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The converter is one-way. Binding.DoNothing leaves the source property unchanged
                // when the target is edited.
                return Binding.DoNothing;
            }
        }

        private sealed class StopEditStep
        {
            public List<long> keys;
            public string text;
            public AttributeBinder binder;

            internal ValidationResult BuildStopEditStep(NetworkEditor editor)
            {
                // Writes the raw text to the user attribute named by the binder on every keyed
                // object.
                return editor.Edit(keys, binder.attributeName, text);
            }
        }


        private sealed class TextStepScope
        {
            public ColumnHandler stepSet;
            public List<long> keys;
            public string text;

            internal ValidationResult BuildTextStep(NetworkEditor editor)
            {
                // textStep may be null. SignalEditScope checks it before scheduling this step.
                return stepSet.textStep(editor, keys, text);
            }
        }


        private sealed class StepInvokeScope
        {
            public Func<NetworkEditor, List<long>, ValidationResult> step;
            public List<long> keys;

            internal ValidationResult InvokeStep(NetworkEditor editor)
            {
                return step(editor, keys);
            }
        }


        private sealed class DecisionMatchScope
        {
            public RoutingDecision stop;
            public NetworkBrowserControl owner;

            internal bool MatchesStop(RouteChoice route)
            {
                // Defers to the owner's MatchesRoute with the captured decision.
                return owner.MatchesRoute(route, stop);
            }
        }

        private sealed class ColumnTextScope
        {
            public object item;

            internal string GetColumnText(DataGridColumn column)
            {
                return DataGridExporter.GetCellText(column, item);
            }
        }

        /// <summary>
        /// Settings shared by one export pass: source names for headers, the grid, the key column
        /// to exclude, and a function that gives child items for each row.
        /// </summary>
        private sealed class ExportContextScope
        {
            public string sourceFile;
            public string sourcePath;
            public string worksheet;
            public string title;
            public string itemName;
            public string copyLabel;
            public string copyDetail;
            public DataGrid linkedGrid;
            public DataGridColumn linkedColumn;
            public Func<object, IEnumerable> itemsSelector;
        }

        private sealed class KeyTextScope
        {
            public long key;
            public string text;

            internal ValidationResult BuildKeyTextStep(NetworkEditor editor)
            {
                return editor.Edit(key, text);
            }
        }

        private sealed class LaneRangeScope
        {
            public Tuple<List<double>, List<double>, List<double>, List<double>> ranges;

            /// <summary>
            /// True only when Item2 is strictly greater than Item1 at that index. For example 10
            /// and 25 gives true, while 10 and 10 gives false. The index must be valid for both
            /// lists or the indexer throws.
            /// </summary>
            internal bool IsLaneInRange(int index)
            {
                return ranges.Item2[index] > ranges.Item1[index];
            }
        }

        private sealed class CompositionRowScope
        {
            public NetworkBrowserControl owner;
            public Dictionary<int, VISSIMVehicleType> vehicleTypes;

            internal TrafficCompositionBrowserRow CreateCompositionRow(ItemInfo composition)
            {
                var factory = new RowFactory { Owner = this, Context = composition };

                // Type ids are the union of the keys with weights and the keys with counts, sorted
                // ascending. For example weights {10, 20} and counts {20, 30} give [10, 20, 30],
                // each with one relative-flow row.
                List<int> typeIds = factory.Context.GetWeights().Keys
                    .Union(factory.Context.GetCounts().Keys)
                    .Distinct()
                    .OrderBy(id => id)
                    .ToList();

                return new TrafficCompositionBrowserRow
                {
                    Composition = factory.Context,
                    RelativeFlows = typeIds.Select<int, TrafficCompositionRelativeFlowBrowserRow>(factory.CreateCompositionRow).ToList()
                };
            }
        }

        private sealed class TextWidthMeasurer
        {
            public Typeface typeface;
            public NetworkBrowserControl owner;
            public double pixelsPerDip;

            /// <summary>
            /// The width of the text in the main grid's font: its typeface and size at the
            /// grid's DPI scale (pixelsPerDip pixels per DIP).
            /// </summary>
            internal double MeasureWidth(string text)
            {
                return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, owner.ItemsGrid.FontSize, Brushes.Black, pixelsPerDip).Width;
            }
        }

        private sealed class BulkEditState
        {
            public NetworkBrowserControl owner;
            public string columnName;
            public DataGridCellEditEndingEventArgs editArgs;
            public bool editFlag;
            public Func<NetworkEditor, List<long>, double, ValidationResult> editAction;

            internal void ApplyCellEdit(List<long> ids, string text)
            {
                var request = new ProcessLaunchClosure { Request = this, Keys = ids };
                double number;

                // Input that does not parse as a number shows a status message naming the expected
                // distance unit, and the column name when one is set. No step runs.
                if (!TryParseNumber(text, out number))
                {
                    owner.RaiseStatusMessage(columnName == null
                        ? string.Concat(LocalizedStrings.GetString(1924285390), owner.GetDistanceUnitLabel(), LocalizedStrings.GetString(1924545334))
                        : string.Concat(LocalizedStrings.GetString(1924285392), columnName, LocalizedStrings.GetString(1924576896), owner.GetDistanceUnitLabel(), LocalizedStrings.GetString(1924545334)));
                    return;
                }

                object item = editArgs.Row.Item;
                double current;

                // The current value comes from the row's link position or its scalar source. It is
                // 0 when the row item implements neither interface.
                if (!editFlag)
                {
                    var source = item as AlternateScalarSource;
                    current = source != null ? source.Length : 0d;
                }
                else
                {
                    var position = item as ILinkPosition;
                    current = position != null ? position.Position : 0d;
                }

                // The current value is formatted the same way the cell shows it, so a single-row
                // edit that retypes the displayed text is skipped. Text that differs only in form,
                // such as 12.50 against 12.5, is still applied.
                if (request.Keys.Count == 1 &&
                    text == (string)owner.GetContextMenuFactory().Convert(current, typeof(string), LocalizedStrings.GetString(1924417675), CultureInfo.CurrentCulture))
                    return;

                // The user's number is in the selected unit and is converted back to meters before
                // it is stored for the step.
                request.Ratio = UnitConverter.ToMetersIfImperial(number, owner.GetDistanceUnitIndex());

                if (editAction != null)
                    owner.RunOnDispatcher(request.Invoke3);
            }
        }

        private sealed class DistanceSetScope
        {
            public double distance;

            internal void ApplyDistance(LinkConnector connector)
            {
                connector.Distance = distance;
            }
        }

        private sealed class RouteDecisionScope
        {
            public RouteChoice decision;

            internal bool MatchesRouteDecision(RoutingDecision routingDecision)
            {
                // Finds the routing decision that owns a route by matching both its ID and its
                // routing type.
                return routingDecision.ID == decision.RouteDecisionID && routingDecision.RoutingType == decision.RoutingType;
            }
        }





        private sealed class DecisionRowScope
        {
            public RoutingDecision stop;
            public NetworkBrowserControl owner;
            public RouteChoice decision;

            internal bool MatchesStopRoutingType(RoutingOption option)
            {
                return option.RoutingType == stop.RoutingType;
            }

            internal bool MatchesDecisionNode(RouteChoice route)
            {
                return owner.routeFilter.PassesFilter(route);
            }

            internal void ScrollToSelectedRows()
            {
                // Scrolls the decision grid to the stop, and the composition grid to the route
                // choice only when one is set.
                owner.RoutingDecisionsGrid.ScrollIntoView(stop);

                if (decision != null)
                    owner.CompositionGrid.ScrollIntoView(decision);
            }
        }

        private sealed class CollectionLookupConverter : IValueConverter
        {
            /// <summary>
            /// Stateless, so one shared instance can serve every binding.
            /// </summary>
            internal static readonly CollectionLookupConverter instance = new CollectionLookupConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var d = value as Dictionary<string, string>;

                string result;
                // A null parameter looks up the empty key. A value that is not a string
                // dictionary, or a key that is missing, shows an empty string.
                if (d == null || !d.TryGetValue(parameter as string ?? string.Empty, out result))
                {
                    result = string.Empty;
                }
                return result;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        private sealed class GroupNumberMatcher
        {
            public long number;

            internal bool MatchesGroupNumber(VehicleInputBrowserGroup group)
            {
                return group.Number == number;
            }

            internal bool MatchesGroupNumberAgain(VehicleInputBrowserGroup group)
            {
                return group.Number == number;
            }
        }


        private sealed partial class ContextMenuHandlers
        {
            public NetworkBrowserControl Owner;
            public MenuItem menuItem;

            internal void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                Owner.UpdateButtonStates();
            }

            internal void RefreshStopGrid()
            {
                // Reruns the scope selection handler as if the stop grid's selection had changed,
                // with null event args.
                Owner.OnScopeSelectionChanged(Owner.ItemsGrid, null);
            }

            internal void RefreshSignalGrid()
            {
                Owner.OnDecisionsSelectionChanged(Owner.CompositionGrid, null);
            }

            internal void OnExecuteSelectAll(object sender, ExecutedRoutedEventArgs e)
            {
                Owner.CopyGridToClipboard(Owner.PriorityGrid, true);
                e.Handled = true;
            }

            internal void OnCanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
            {
                // The command is available only while at least one lane row is selected.
                e.CanExecute = Owner.PriorityGrid.SelectedItems.Count > 0;
                e.Handled = true;
            }

            internal void OnLoadedRefresh(object sender, RoutedEventArgs e)
            {
                Owner.ApplyLaneSelection();
            }

            internal void UpdateSelectionHeader(object sender, RoutedEventArgs e)
            {
                int count = Owner.PriorityGrid.SelectedItems.Count;
                // With no selected rows the item is disabled. One row uses the singular header,
                // and any other count, zero included, is put into the plural format.
                menuItem.IsEnabled = count > 0;
                menuItem.Header = count == 1
                    ? LocalizedStrings.GetString(1924285372)
                    : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924285011), count);
            }
        }
        #endregion
    }
}
