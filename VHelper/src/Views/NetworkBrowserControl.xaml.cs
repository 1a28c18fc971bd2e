/*
 * Turns ColumnSpec descriptions into grid columns and attaches each spec to its column through
 * SpecProperty, so that row text and exports can later be rebuilt from the spec's binding path.
 * InitializeGrids pairs four grids with export contexts that name a linked detail grid and an item
 * selector, gives every grid a Copy binding and a context menu, and then inserts extra menu items
 * at fixed positions. BuildClipboardText uses a context to flatten each parent row together with
 * its linked items into rows for DataGridExporter.FormatRows. Corridor OD zone rows are cached in
 * corridorZoneRows under the key from ComputeCacheKey and are rebuilt when that key changes or
 * ResetBrowserRows clears it, and at most one background view reset is queued through the
 * dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using VHelper;

namespace Views
{
    using Route = global::RouteChoice;
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>
        /// Reads back the spec that AddColumns stored on the column. A null column, or a column
        /// that was not built through AddColumns, yields null, and DescribeRow filters those out.
        /// </summary>
        internal static ColumnSpec GetSpec(DataGridColumn column)
        {
            return (ColumnSpec)column?.GetValue(SpecProperty);
        }

        /// <summary>
        /// This is the only factory that produces Binding2.Text. BuildColumn has no explicit case
        /// for it, so it falls to the default branch, which is the one place Format and Alignment
        /// are both used.
        /// </summary>
        private static ColumnSpec CreateFullSpec(string header, string path, double width, string format, string alignment)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Text,
                Header = header,
                Path = path,
                Width = width,
                Format = format,
                Alignment = alignment
            };
        }

        /// <summary>
        /// Despite the name, this factory produces Binding2.CheckBox, which BuildColumn hands to
        /// GridColumnFactory2.CreateCheckBoxColumn.
        /// </summary>
        private static ColumnSpec CreateTextSpec(string header, string path, double width)
        {
            return new ColumnSpec
            {
                Binding = Binding2.CheckBox,
                Header = header,
                Path = path,
                Width = width
            };
        }

        /// <summary>
        /// The header tooltip travels in StringFormat, and the Badge branch of BuildColumn copies
        /// it into BadgeColumn.HeaderToolTip.
        /// </summary>
        private static ColumnSpec CreateTooltipSpec(string header, string path, double width, string headerToolTip)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Badge,
                Header = header,
                Path = path,
                Width = width,
                StringFormat = headerToolTip
            };
        }

        /// <summary>
        /// The converter key is stored in the Tooltip field. The Converted branch of BuildColumn
        /// looks it up with Application.FindResource, which throws when the key is absent.
        /// </summary>
        private static ColumnSpec CreateConvertedSpec(string header, string path, double width, string converterKey)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Converted,
                Header = header,
                Path = path,
                Width = width,
                Tooltip = converterKey
            };
        }

        /// <summary>
        /// Format becomes the ConverterParameter of the distance converter, and the header gets the
        /// current distance unit label appended.
        /// </summary>
        private static ColumnSpec CreateParameterSpec(string header, string path, double width, string format)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Distance,
                Header = header,
                Path = path,
                Width = width,
                Format = format
            };
        }

        /// <summary>
        /// StringFormat is not used as a binding format. BuildReadOnlyColumn passes it to
        /// GridColumnFactory2.CreateRowStyle when it builds the cell style.
        /// </summary>
        private static ColumnSpec CreateListSpec(string header, string path, double width, string stringFormat)
        {
            return new ColumnSpec
            {
                Binding = Binding2.ReadOnly,
                Header = header,
                Path = path,
                Width = width,
                StringFormat = stringFormat
            };
        }

        /// <summary>
        /// The binding is two-way through BindingConverters.Instance. The callback is only stored
        /// in the spec here and is not wired to any grid event in this method.
        /// </summary>
        private static ColumnSpec CreateEditableSpec(string header, string path, double width, Action<DataGridCellEditEndingEventArgs> cellEditEnding)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Editable,
                Header = header,
                Path = path,
                Width = width,
                CellEditEnding = cellEditEnding
            };
        }

        /// <summary>
        /// The width is fixed at 105 and the format comes from a localized resource. Because the
        /// binding kind is EditableDistance, the value is converted in both directions with the
        /// unit label added to the header.
        /// </summary>
        private static ColumnSpec CreateEditableTextSpec(string header, string path, Action<DataGridCellEditEndingEventArgs> cellEditEnding)
        {
            return new ColumnSpec
            {
                Binding = Binding2.EditableDistance,
                Header = header,
                Path = path,
                Width = 105d,
                Format = LocalizedStrings.GetString(1924417675),
                CellEditEnding = cellEditEnding
            };
        }

        /// <summary>
        /// The items source is used both as the combo options and to size the column in
        /// BuildComboColumn. A null source is treated as empty there.
        /// </summary>
        private static ColumnSpec CreateChoiceSpec(string header, string path, double width, IEnumerable itemsSource, Action<DataGridCellEditEndingEventArgs> cellEditEnding)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Choice,
                Header = header,
                Path = path,
                Width = width,
                ItemsSource = itemsSource,
                CellEditEnding = cellEditEnding
            };
        }

        /// <summary>
        /// No header, path or width is set. BuildColumn calls ColumnFactory directly, so the
        /// factory must be non-null and responsible for the whole column.
        /// </summary>
        private static ColumnSpec CreateCustomSpec(Func<DataGridColumn> columnFactory, Action<DataGridCellEditEndingEventArgs> cellEditEnding)
        {
            return new ColumnSpec
            {
                Binding = Binding2.Custom,
                ColumnFactory = columnFactory,
                CellEditEnding = cellEditEnding
            };
        }

        /// <summary>
        /// A fresh handler instance captures this panel and the editing flag, so each call yields
        /// an independent commit callback. The same localized string serves as both the header and
        /// the binding path.
        /// </summary>
        private ColumnSpec CreateToggleSpec(bool isEditing)
        {
            CellEditCommitHandler handler = new CellEditCommitHandler();
            handler.Panel = this;
            handler.IsEditing = isEditing;
            return CreateEditableSpec(LocalizedStrings.GetString(1924535721), LocalizedStrings.GetString(1924535721), 160d, handler.CommitCellEdit);
        }

        /// <summary>
        /// The handler keeps the column key so that its edit-ending callback can tell which column
        /// was edited. The path is caller-supplied while the header is fixed.
        /// </summary>
        private ColumnSpec CreateEditSpec(string path, string columnKey)
        {
            CellEditEndHandler handler = new CellEditEndHandler();
            handler.Owner = this;
            handler.ColumnKey = columnKey;
            return CreateEditableTextSpec(LocalizedStrings.GetString(1924419983), path, handler.HandleCellEditEnding);
        }

        /// <summary>
        /// Edits in this column end in RefreshRowDefaults and not in a per-column handler.
        /// </summary>
        private ColumnSpec CreateActionSpec(string path)
        {
            return CreateEditableTextSpec(LocalizedStrings.GetString(1924298319), path, RefreshRowDefaults);
        }

        /// <summary>
        /// The header and the binding path come from two different localized strings. Width is 70,
        /// and edits are routed to ValidateEditedCell.
        /// </summary>
        private ColumnSpec BuildHeaderSpec()
        {
            return CreateEditableSpec(LocalizedStrings.GetString(1924288219), LocalizedStrings.GetString(1924288200), 70d, ValidateEditedCell);
        }

        /// <summary>
        /// Columns are appended in the order of the specs. Storing the spec before the column is
        /// added means GetSpec can find it as soon as the column is present.
        /// </summary>
        private void AddColumns(IEnumerable<ColumnSpec> specs)
        {
            foreach (ColumnSpec spec in specs)
            {
                DataGridColumn column = BuildColumn(spec);
                column.SetValue(SpecProperty, spec);
                if (spec.IsReadOnly)
                {
                    // This replaces any CellStyle that BuildColumn set, including the one
                    // BuildReadOnlyColumn creates.
                    column.CellStyle = CreateRowStyle();
                }

                ItemsGrid.Columns.Add(column);
            }
        }

        /// <summary>
        /// Maps a spec's Binding kind to a concrete column. Kinds without a case, such as Text,
        /// produce a plain pixel-width text column built from Format and Alignment.
        /// </summary>
        private DataGridColumn BuildColumn(ColumnSpec spec)
        {
            DataGridColumn column;
            switch (spec.Binding)
            {
                case Binding2.CheckBox:
                    column = GridColumnFactory2.CreateCheckBoxColumn(spec.Header, spec.Path, spec.Width);
                    break;
                case Binding2.Badge:
                    column = new BadgeColumn
                    {
                        Header = spec.Header,
                        Value = new Binding(spec.Path) { Mode = BindingMode.OneWay },
                        Width = new DataGridLength(spec.Width),
                        HeaderToolTip = spec.StringFormat
                    };
                    break;
                // StatusBadge reuses spec slots: Style feeds Good, CellTemplate feeds Warning and
                // EditTemplate feeds Muted. None of the factories in this class set these.
                case Binding2.StatusBadge:
                    column = new BadgeColumn
                    {
                        Header = spec.Header,
                        Value = new Binding(spec.Path),
                        Badge = LocalizedStrings.GetString(1924559049),
                        Good = spec.Style,
                        Warning = spec.CellTemplate,
                        Muted = spec.EditTemplate,
                        Width = new DataGridLength(spec.Width)
                    };
                    break;
                // FindResource throws if the key is missing. A resource that exists but is not an
                // IValueConverter becomes a null converter because of the as cast.
                case Binding2.Converted:
                    column = new DataGridTextColumn
                    {
                        Header = spec.Header,
                        Binding = new Binding(spec.Path)
                        {
                            Mode = BindingMode.OneWay,
                            Converter = Application.Current.FindResource(spec.Tooltip) as IValueConverter
                        },
                        Width = new DataGridLength(spec.Width)
                    };
                    break;
                // The header is the spec header plus the unit label between two localized strings.
                // The object from GetContextMenuFactory must be an IValueConverter, or the cast
                // throws. Sorting uses the raw path, not the converted text.
                case Binding2.Distance:
                    column = new DataGridTextColumn
                    {
                        Header = spec.Header + LocalizedStrings.GetString(1924536494) + GetDistanceUnitLabel() + LocalizedStrings.GetString(1924536465),
                        Binding = new Binding(spec.Path)
                        {
                            Mode = BindingMode.OneWay,
                            Converter = GetContextMenuFactory(),
                            ConverterParameter = spec.Format
                        },
                        Width = new DataGridLength(spec.Width),
                        SortMemberPath = spec.Path
                    };
                    break;
                // This branch matches Distance except that the binding is two-way, so edited text
                // is converted back through the same converter with the same parameter.
                case Binding2.EditableDistance:
                    column = new DataGridTextColumn
                    {
                        Header = spec.Header + LocalizedStrings.GetString(1924536494) + GetDistanceUnitLabel() + LocalizedStrings.GetString(1924536465),
                        Binding = new Binding(spec.Path)
                        {
                            Mode = BindingMode.TwoWay,
                            Converter = GetContextMenuFactory(),
                            ConverterParameter = spec.Format
                        },
                        Width = new DataGridLength(spec.Width),
                        SortMemberPath = spec.Path
                    };
                    break;
                case Binding2.Editable:
                    column = new DataGridTextColumn
                    {
                        Header = spec.Header,
                        Binding = new Binding(spec.Path)
                        {
                            Mode = BindingMode.TwoWay,
                            Converter = BindingConverters.Instance
                        },
                        Width = new DataGridLength(spec.Width),
                        SortMemberPath = spec.Path
                    };
                    break;
                case Binding2.Choice:
                    column = BuildComboColumn(spec);
                    break;
                case Binding2.ReadOnly:
                    column = BuildReadOnlyColumn(spec);
                    break;
                case Binding2.Custom:
                    column = spec.ColumnFactory();
                    break;
                default:
                    column = GridColumnFactory2.CreateTextColumn(spec.Header, spec.Path, spec.Width, spec.Format, spec.Alignment, DataGridLengthUnitType.Pixel);
                    break;
            }

            return column;
        }

        /// <summary>
        /// Selection is bound two-way by value, while clipboard copies take the raw bound value
        /// one-way. The value and display member names come from localized resources.
        /// </summary>
        private DataGridComboBoxColumn BuildComboColumn(ColumnSpec spec)
        {
            DataGridComboBoxColumn column = new DataGridComboBoxColumn
            {
                Header = spec.Header,
                ItemsSource = spec.ItemsSource,
                SelectedValuePath = LocalizedStrings.GetString(1924535370),
                DisplayMemberPath = LocalizedStrings.GetString(1924503148),
                SelectedValueBinding = new Binding(spec.Path)
                {
                    Mode = BindingMode.TwoWay,
                    Converter = BindingConverters.Instance
                },
                ClipboardContentBinding = new Binding(spec.Path) { Mode = BindingMode.OneWay },
                SortMemberPath = spec.Path
            };

            // The header is measured with the options so that a long header also widens the
            // column.
            IEnumerable options = spec.ItemsSource ?? Enumerable.Empty<object>();
            IEnumerable<string> optionTexts = options.Cast<object>()
                .Select<object, string>(DelegateCache.Instance.FormatOptionText)
                .Concat(new[] { spec.Header });
            // Width is the larger of spec.Width and the measured text plus 30, with the measured
            // part capped at 360. For example, spec.Width 80 and text 200 give 230, text 400 gives
            // 360, and spec.Width 500 stays 500.
            column.Width = new DataGridLength(Math.Max(spec.Width, Math.Min(MeasureTextWidth(optionTexts) + 30d, 360d)));
            return column;
        }

        private DataGridTextColumn BuildReadOnlyColumn(ColumnSpec spec)
        {
            // spec.Alignment is passed in the alignment position of CreateTextColumn, and the cell
            // style built below draws on spec.StringFormat.
            DataGridTextColumn column = GridColumnFactory2.CreateTextColumn(spec.Header, spec.Path, spec.Width, null, spec.Alignment, DataGridLengthUnitType.Pixel);
            column.IsReadOnly = true;
            column.CellStyle = GridColumnFactory2.CreateRowStyle(new Binding(spec.Path), null, spec.StringFormat, GetCellStyle(), false);
            return column;
        }

        /// <summary>
        /// The grid's own CellStyle is preferred, then the implicit DataGridCell style from
        /// resources. The result is null when neither exists.
        /// </summary>
        private Style GetCellStyle()
        {
            return ItemsGrid.CellStyle ?? TryFindResource(typeof(DataGridCell)) as Style;
        }

        /// <summary>
        /// An editor section with a TextSelector fully decides the text. Otherwise the values of
        /// every column that carries a spec are joined in column order, and columns without a spec
        /// are skipped.
        /// </summary>
        private string DescribeRow(object row)
        {
            CellValueClosure closure = new CellValueClosure();
            closure.owner = this;
            closure.item = row;
            BrowserSection section = GetCurrentEditor();
            if (section.TextSelector != null)
            {
                return section.TextSelector(closure.item);
            }

            return string.Join(LocalizedStrings.GetString(1924540373), ItemsGrid.Columns
                .Select(GetSpec)
                .Where(DelegateCache.Instance.HasColumnSpec)
                .Select<ColumnSpec, object>(closure.GetColumnValue)
                .ToArray());
        }

        /// <summary>
        /// Follows a dotted property path by reflection. For example, "A.B" resolves A on the
        /// item's runtime type, then B on A's declared type, and the resolved chain is cached in
        /// propertyPathCache per item type and path.
        /// </summary>
        private object ReadPropertyPath(object item, string bindingPath)
        {
            if (item == null)
            {
                return null;
            }

            Tuple<Type, string> cacheKey = Tuple.Create(item.GetType(), bindingPath);
            PropertyInfo[] propertyPath;
            if (!propertyPathCache.TryGetValue(cacheKey, out propertyPath))
            {
                List<PropertyInfo> resolvedPropertyPath = new List<PropertyInfo>();
                Type currentType = item.GetType();
                foreach (string propertyName in bindingPath.Split('.'))
                {
                    PropertyInfo propertyInfo = currentType?.GetProperty(propertyName);
                    // A missing property or an indexed property makes the whole path unresolvable.
                    // The null result is cached too, so later calls return null without reflecting
                    // again.
                    if (propertyInfo == null || propertyInfo.GetIndexParameters().Length > 0)
                    {
                        resolvedPropertyPath = null;
                        break;
                    }

                    resolvedPropertyPath.Add(propertyInfo);
                    // The next lookup uses the declared property type, so properties that exist
                    // only on a runtime subtype of an intermediate value are not found.
                    currentType = propertyInfo.PropertyType;
                }

                propertyPath = resolvedPropertyPath == null ? null : resolvedPropertyPath.ToArray();
                propertyPathCache[cacheKey] = propertyPath;
            }

            if (propertyPath == null)
            {
                return null;
            }

            object currentValue = item;
            for (int propertyIndex = 0; propertyIndex < propertyPath.Length; propertyIndex++)
            {
                // A null anywhere along the chain ends the walk with null and does not throw.
                if (currentValue == null)
                {
                    return null;
                }

                currentValue = propertyPath[propertyIndex].GetValue(currentValue);
            }

            return currentValue;
        }

        /// <summary>
        /// exportContexts must be filled before the loop below, because CreateGridContextMenu reads it to
        /// choose each menu hint.
        /// </summary>
        private void InitializeGrids()
        {
            exportContexts = new Dictionary<DataGrid, ExportContextScope>
            {
                [VehicleInputsGrid] = new ExportContextScope
                {
                    sourceFile = LocalizedStrings.GetString(1924543059),
                    itemName = LocalizedStrings.GetString(1924441413),
                    copyLabel = LocalizedStrings.GetString(1924441430),
                    copyDetail = LocalizedStrings.GetString(1924288059),
                    linkedGrid = VehicleIntervalsGrid,
                    linkedColumn = componentColumn,
                    itemsSelector = DelegateCache.Instance.GetVehicleInputItems
                },
                [TrafficCompositionsGrid] = new ExportContextScope
                {
                    sourceFile = LocalizedStrings.GetString(1924288029),
                    itemName = LocalizedStrings.GetString(1924541494),
                    copyLabel = LocalizedStrings.GetString(1924541472),
                    copyDetail = LocalizedStrings.GetString(1924288015),
                    linkedGrid = compositionFlowGrid,
                    linkedColumn = flowColumn,
                    itemsSelector = DelegateCache.Instance.GetFlowItems
                },
                [RoutingDecisionsGrid] = new ExportContextScope
                {
                    sourceFile = LocalizedStrings.GetString(1924288097),
                    itemName = LocalizedStrings.GetString(1924541524),
                    copyLabel = LocalizedStrings.GetString(1924541540),
                    copyDetail = LocalizedStrings.GetString(1924288086),
                    linkedGrid = CompositionGrid,
                    linkedColumn = pathColumn,
                    itemsSelector = GetSortedRoutes
                },
                [SectionsGrid] = new ExportContextScope
                {
                    sourceFile = LocalizedStrings.GetString(1924633267),
                    itemName = LocalizedStrings.GetString(1924288064),
                    copyLabel = LocalizedStrings.GetString(1924288435),
                    copyDetail = LocalizedStrings.GetString(1924288429),
                    linkedGrid = detailGrid,
                    itemsSelector = DelegateCache.Instance.GetDetailItems
                }
            };

            foreach (DataGrid dataGrid in new[] { ItemsGrid, RoutingDecisionsGrid, CompositionGrid, VehicleInputsGrid, VehicleIntervalsGrid, TrafficCompositionsGrid, compositionFlowGrid, SectionsGrid, detailGrid })
            {
                // Copy on every grid goes through ExecuteRowCommand and is enabled by
                // DelegateCache.CanExecuteCopy, overriding the DataGrid's built-in copy.
                dataGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, ExecuteRowCommand, DelegateCache.Instance.CanExecuteCopy));
                dataGrid.ContextMenu = CreateGridContextMenu(dataGrid);
            }

            // These calls need the context menus assigned in the loop above, because
            // AddGridMenuItems inserts into ItemsGrid.ContextMenu.
            AddGridMenuItems(RoutingDecisionsGrid, LocalizedStrings.GetString(1924518103), LocalizedStrings.GetString(1924552316), GetRunButton, ApplyPrimaryAction);
            AddGridMenuItems(CompositionGrid, LocalizedStrings.GetString(1924541512), LocalizedStrings.GetString(1924541509), GetScenarioButton, ApplySecondaryAction);
            WireGridEvents();
            AddRouteMenuItems();
        }

        /// <summary>
        /// Builds the two menu items inside a MenuClosure that keeps the grid, labels, button
        /// getter and callback. The items therefore reach that state through the closure's handlers
        /// and not through fields on the panel.
        /// </summary>
        private void AddGridMenuItems(DataGrid ItemsGrid, string defaultLabel, string itemLabel, Func<Button> buttonGetter, Action onInvoked)
        {
            MenuClosure closure = new MenuClosure();
            closure.ItemsGrid = ItemsGrid;
            closure.Owner = this;
            closure.OnInvoked = onInvoked;
            closure.DefaultLabel = defaultLabel;
            closure.ButtonProvider = buttonGetter;
            closure.ItemLabel = itemLabel;
            ContextMenu contextMenu = closure.ItemsGrid.ContextMenu;
            closure.ReRouteMenuItem = new MenuItem { Header = LocalizedStrings.GetString(1924285204) + closure.DefaultLabel };
            closure.ReRouteMenuItem.Click += closure.OnRouteDecisionClick;
            closure.EditMenuItem = new MenuItem { Header = LocalizedStrings.GetString(1924288388) + closure.ItemLabel, InputGestureText = LocalizedStrings.GetString(1924288509) };
            closure.EditMenuItem.Click += closure.OnActionClick;
            // Inserting at 0, 1 and 2 places the two actions and a separator above the items
            // DataGridExporter already created.
            contextMenu.Items.Insert(0, closure.ReRouteMenuItem);
            contextMenu.Items.Insert(1, closure.EditMenuItem);
            contextMenu.Items.Insert(2, new Separator());
            // Headers are refreshed on every open, so they reflect the grid's state at that moment
            // rather than at setup.
            contextMenu.Opened += closure.RefreshMenuHeaders;
        }

        private ContextMenu CreateGridContextMenu(DataGrid dataGrid)
        {
            ExportContextScope context;
            // Grids without an export context, such as ItemsGrid and CompositionGrid, get a fixed
            // localized hint. Grids with a context combine copyLabel and copyDetail.
            string menuHint = exportContexts.TryGetValue(dataGrid, out context)
                ? context.copyLabel + LocalizedStrings.GetString(1924540373) + context.copyDetail
                : LocalizedStrings.GetString(1924642220);
            return DataGridExporter.CreateContextMenu(dataGrid, CopyGridToClipboard, menuHint);
        }

        /// <summary>
        /// Subscriptions are forwarded to the statusChanged delegate field.
        /// </summary>
        public event EventHandler<string> StatusChanged
        {
            add { statusChanged += value; }
            remove { statusChanged -= value; }
        }

        /// <summary>
        /// Returns null while an update is in progress. An editor section's GridSelector takes
        /// precedence; otherwise ItemsGrid is used only while it is visible.
        /// </summary>
        private DataGrid GetActiveGrid()
        {
            if (IsUpdating())
            {
                return null;
            }

            BrowserSection section = GetCurrentEditor();
            if (section.GridSelector != null)
            {
                return section.GridSelector(this);
            }

            return ItemsGrid.Visibility == Visibility.Visible ? ItemsGrid : null;
        }

        private void UpdateMenuButtons()
        {
            bool showButton = GetActiveGrid() != null;
            // Both buttons always share one visibility, taken from whether a grid is currently
            // active.
            CopyButton.Visibility = showButton ? Visibility.Visible : Visibility.Collapsed;
            MenuButton.Visibility = CopyButton.Visibility;
        }

        private void OnCopyClicked(object sender, RoutedEventArgs e)
        {
            DataGrid targetGrid = GetActiveGrid();
            if (targetGrid != null)
            {
                // The flag is true only when at least one row is selected in the target grid.
                CopyGridToClipboard(targetGrid, targetGrid.SelectedItems.Count > 0);
            }
        }

        private void OnMenuButtonClicked(object sender, RoutedEventArgs e)
        {
            DataGrid targetGrid = GetActiveGrid();
            if (targetGrid == null)
            {
                return;
            }

            // A new menu is built on each click, so it holds only the exporter's items and not
            // those added by AddGridMenuItems or AddRouteMenuItems.
            ContextMenu cellMenu = CreateGridContextMenu(targetGrid);
            cellMenu.PlacementTarget = MenuButton;
            cellMenu.Placement = PlacementMode.Bottom;
            cellMenu.IsOpen = true;
        }

        /// <summary>
        /// context must be non-null and have a linkedGrid. Headers are the main grid's header
        /// texts, then the binding paths of the linked columns, then any extra link headers.
        /// </summary>
        private string BuildClipboardText(DataGrid sourceGrid, ExportContextScope context, IList<object> items)
        {
            ColumnFormatScope scope = new ColumnFormatScope();
            scope.context = context;
            List<DataGridColumn> columns = DataGridExporter.GetExportableColumns(sourceGrid);
            List<DataGridColumn> linkedColumns = DataGridExporter.GetExportableColumns(scope.context.linkedGrid).Where(scope.IsNotKeyColumn).ToList();
            IEnumerable<string> headerTexts = columns.Select<DataGridColumn, string>(scope.GetColumnHeaderText)
                .Concat(linkedColumns.Select<DataGridColumn, string>(DelegateCache.Instance.GetBindingPath))
                .Concat(GetLinkHeaders(scope.context.linkedGrid));

            List<IEnumerable<string>> tableRows = new List<IEnumerable<string>>();
            foreach (object item in items)
            {
                ColumnTextScope rowScope = new ColumnTextScope();
                rowScope.item = item;
                List<string> rowCells = columns.Select<DataGridColumn, string>(rowScope.GetColumnText).ToList();
                // A null item list from the selector is treated as empty.
                IEnumerable linkedItems = scope.context.itemsSelector(rowScope.item) ?? Enumerable.Empty<object>();
                List<object> linkedItemsList = linkedItems.Cast<object>().ToList();
                if (linkedItemsList.Count == 0)
                {
                    // A parent with no linked items still produces one row, holding only its own
                    // cells.
                    tableRows.Add(rowCells);
                }

                // Each linked item repeats the parent cells. For example, a parent with 3 linked
                // items yields 3 rows that share the same leading cells, followed by each item's
                // own values.
                foreach (object linkedItem in linkedItemsList)
                {
                    CellClosure cellScope = new CellClosure();
                    cellScope.Item = linkedItem;
                    tableRows.Add(rowCells
                        .Concat(linkedColumns.Select<DataGridColumn, string>(cellScope.GetColumnText))
                        .Concat(GetSegmentFields(scope.context.linkedGrid, cellScope.Item)));
                }
            }

            return DataGridExporter.FormatRows(headerTexts, tableRows);
        }

        /// <summary>
        /// Only CompositionGrid contributes four extra header names. These line up with the four
        /// values from GetSegmentFields.
        /// </summary>
        private IEnumerable<string> GetLinkHeaders(DataGrid targetGrid)
        {
            return targetGrid == CompositionGrid
                ? new[] { LocalizedStrings.GetString(1924300158), LocalizedStrings.GetString(1924300137), LocalizedStrings.GetString(1924300454), LocalizedStrings.GetString(1924288260) }
                : Array.Empty<string>();
        }

        private IEnumerable<string> GetSegmentFields(DataGrid targetGrid, object item)
        {
            // Values are produced only for Route items in CompositionGrid: start link ID, the
            // start and end distances formatted with one localized format string, and the full
            // component list joined by a separator.
            Route route = item as Route;
            if (targetGrid != CompositionGrid || route == null)
            {
                return Array.Empty<string>();
            }

            return new[]
            {
                route.StartLinkID.ToString(CultureInfo.CurrentCulture),
                route.StartDistance.ToString(LocalizedStrings.GetString(1924608954), CultureInfo.CurrentCulture),
                route.EndDistance.ToString(LocalizedStrings.GetString(1924608954), CultureInfo.CurrentCulture),
                string.Join(LocalizedStrings.GetString(1924540373), route.FullComponentList)
            };
        }

        /// <summary>
        /// A path that already starts with the prefix, compared case-insensitively, is kept as it
        /// is. Otherwise the prefix and a separator are put in front. The check does not look for
        /// the separator itself, so any path that merely begins with the prefix text is left
        /// unchanged.
        /// </summary>
        private static string JoinPathPart(string prefix, string path)
        {
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path : prefix + LocalizedStrings.GetString(1924540373) + path;
        }

        /// <summary>
        /// Subscriptions are forwarded to the itemSelected delegate field.
        /// </summary>
        public event EventHandler<ItemEventArgs3> RefreshRequested
        {
            add { itemSelected += value; }
            remove { itemSelected -= value; }
        }

        /// <summary>
        /// ItemsGrid's menu must already hold at least two items, since inserting at index 2 throws when
        /// fewer exist. The corridor item and its separator are kept in extraMenuItem and extraMenuSeparator.
        /// </summary>
        private void AddRouteMenuItems()
        {
            ContextMenu contextMenu = ItemsGrid.ContextMenu;
            extraMenuItem = new MenuItem { Header = LocalizedStrings.GetString(1924288372) };
            extraMenuItem.Click += RaiseCorridorSelected;
            extraMenuSeparator = new Separator();
            contextMenu.Items.Insert(2, extraMenuItem);
            contextMenu.Items.Insert(3, extraMenuSeparator);
            // Visibility of the corridor item is recomputed each time the menu opens.
            contextMenu.Opened += UpdateCorridorVisibility;
        }


        /// <summary>
        /// Clearing both fields makes the next GetBrowserRows rebuild regardless of the key. A view
        /// refresh is queued only when the corridor editor is showing.
        /// </summary>
        public void ResetBrowserRows()
        {
            corridorZoneRows = null;
            corridorFilterText = null;

            if (currentEditorKey == NetworkObjectKind.CorridorODZones)
            {
                RequestRefresh();
            }
        }

        private void RequestRefresh()
        {
            // While corridorLoaded is set, further requests are dropped, so at most one reset is pending.
            // This method only sets the flag and never clears it.
            if (corridorLoaded)
            {
                return;
            }

            corridorLoaded = true;
            // Background priority lets the reset run after pending higher-priority work on the
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(ResetCorridorView), DispatcherPriority.Background);
        }

    }
}
