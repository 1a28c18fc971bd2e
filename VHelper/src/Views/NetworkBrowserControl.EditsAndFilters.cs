/*
 * Code-behind for the side panel that lists network objects, builds their grid columns and handles
 * edits, deletes and filters. Edit handlers check the event first, then capture the key and new
 * value in a small closure and pass it to RunOnDispatcher, which posts the builder step at
 * Background priority so it runs after the current grid event has finished. Which controls apply,
 * and what the Delete button shows, depend on the shared currentEditorKey, displayMode and the
 * active editor's selection. Signal-group option texts and TryParseRange use the same localized
 * separator, so an option picked in a grid parses back into two numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using VHelper;

namespace Views
{
	using Route = global::RouteChoice;
	using RouteBuilder = global::NetworkEditor;
	public sealed partial class NetworkBrowserControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		/// <summary>
		/// Removes the lanes (road id to lane numbers); moved aside (NetworkBrowserControl.Aside.cs):
		/// its closure and edit session are lost.
		/// </summary>
		partial void ApplyVehicleTypeMap(Dictionary<long, IList<int>> counts);


		private void HandleDeleteKeyDown(object sender, KeyEventArgs e)
		{
			// Delete typed inside a cell's TextBox is left alone so it edits text instead of
			// removing rows. Any held modifier, or an empty PriorityGrid selection, also makes the
			// key do nothing here.
			if (IsTextBoxSource(e) || e.Key != Key.Delete || Keyboard.Modifiers != ModifierKeys.None || PriorityGrid.SelectedItems.Count == 0)
			{
				return;
			}
			ApplyLaneSelection();
			// Marking the key handled stops it from routing on to other handlers once the
			// selection has been applied.
			e.Handled = true;
		}

		/// <summary>
		/// Null and empty lists both give empty text. Otherwise the numbers are ordered by the
		/// cached key selector and joined with a localized separator.
		/// </summary>
		private static string FormatVehicleTypeList(List<int> numbers)
		{
			if (numbers != null)
			{
				return (numbers.Count == 0) ? string.Empty : string.Join(LocalizedStrings.GetString(1924542309), numbers.OrderBy(DelegateCache.IntIdentityB ?? (DelegateCache.IntIdentityB = new Func<int, int>(DelegateCache.Instance.InvokeIntIdentityB))));
			}
			return string.Empty;
		}

		/// <summary>
		/// Zero means no group is selected, which SelectGroupByNumber also rejects as a target.
		/// </summary>
		internal long GetSelectedGroupNumber()
		{
			return GetSelectedVehicleInputGroup()?.Number ?? 0;
		}

		/// <summary>
		/// Returns true only when the group ends up as the single selected row. It returns false
		/// without a network, for number 0, without an items view, or when the group is still
		/// missing after the search text has been cleared.
		/// </summary>
		internal bool SelectGroupByNumber(long number)
		{
			GroupNumberMatcher matcher = new GroupNumberMatcher();
			matcher.number = number;
			if (network == null || matcher.number == 0L)
			{
				return false;
			}
			// The lookup below reads vehicleInputBinder.ItemsView, so the panel is switched to
			// vehicle inputs first when another kind is shown.
			if (currentEditorKey != NetworkObjectKind.VehicleInputs)
			{
				SelectTargetByMode(NetworkObjectKind.VehicleInputs);
			}
			if (vehicleInputBinder.ItemsView == null)
			{
				return false;
			}
			VehicleInputBrowserGroup vehicleInputBrowserGroup = vehicleInputBinder.ItemsView.View.Cast<VehicleInputBrowserGroup>().FirstOrDefault(matcher.MatchesGroupNumber);
			// The first lookup only sees rows that pass the current search text. The text is
			// cleared and the filter reapplied only when the box is non-blank, so a miss on an
			// unfiltered view returns false without touching the filter.
			if (vehicleInputBrowserGroup == null && !string.IsNullOrWhiteSpace(InputsFilterBox.Text))
			{
				InputsFilterBox.Clear();
				ApplyFilter();
				vehicleInputBrowserGroup = vehicleInputBinder.ItemsView.View.Cast<VehicleInputBrowserGroup>().FirstOrDefault(matcher.MatchesGroupNumberAgain);
			}
			if (vehicleInputBrowserGroup == null)
			{
				return false;
			}
			// An existing single selection of this group is left untouched, so no selection change
			// is raised.
			if (VehicleInputsGrid.SelectedItem == vehicleInputBrowserGroup && VehicleInputsGrid.SelectedItems.Count == 1)
			{
				return true;
			}
			// Clearing first collapses any multi-selection to the one group.
			VehicleInputsGrid.SelectedItems.Clear();
			VehicleInputsGrid.SelectedItem = vehicleInputBrowserGroup;
			VehicleInputsGrid.ScrollIntoView(vehicleInputBrowserGroup);
			return true;
		}

		/// <summary>
		/// With no network both sources are null and go to MergeTypeOptions as they are.
		/// ToDictionary throws if two compositions give the same key.
		/// </summary>
		private IList<TypeOption> BuildVehicleTypeOptions()
		{
			Dictionary<int, string> source = network?.VehicleCompositions.ToDictionary(
				DelegateCache.KeyedOrderC ?? (DelegateCache.KeyedOrderC = new Func<KeyValuePair<int, ItemInfo>, int>(DelegateCache.Instance.InvokeKeyedOrderC)),
				DelegateCache.KeyedLabelC ?? (DelegateCache.KeyedLabelC = new Func<KeyValuePair<int, ItemInfo>, string>(DelegateCache.Instance.InvokeKeyedLabelC)));
			IEnumerable<int> source2 = network?.VehicleInputs.Values
				.Where(DelegateCache.ItemFilterA ?? (DelegateCache.ItemFilterA = new Func<RoutingNodeEntry, bool>(DelegateCache.Instance.InvokeItemFilterA)))
				.Select(DelegateCache.ItemOrderA ?? (DelegateCache.ItemOrderA = new Func<RoutingNodeEntry, int>(DelegateCache.Instance.InvokeItemOrderA)));
			return MergeTypeOptions(source, source2);
		}

		/// <summary>
		/// Only a committed edit of the name column on a vehicle input group row counts. The
		/// trimmed text is compared with the current name, with null taken as empty, so typing " A
		/// " over "A" queues nothing. The closure keeps the text as typed.
		/// </summary>
		private void OnInputNameEdited(object sender, DataGridCellEditEndingEventArgs e)
		{
			LinkKeyClosure closure = new LinkKeyClosure();
			VehicleInputBrowserGroup group = e.Row.Item as VehicleInputBrowserGroup;
			if (e.EditAction != DataGridEditAction.Commit || group == null || e.Column != vehicleGroupNameColumn)
			{
				return;
			}
			closure.Key = group.Number;
			closure.Text = ((TextBox)e.EditingElement).Text;
			if (closure.Text.Trim() != (group.Name ?? string.Empty))
			{
				RunOnDispatcher(closure.BuildLinkKey);
			}
		}

		/// <summary>
		/// Uses the same guard as the lanes Delete handler, but checks VehicleInputsGrid and
		/// removes rows through DeleteSelection.
		/// </summary>
		private void HandleLinkDeleteKey(object sender, KeyEventArgs e)
		{
			if (IsTextBoxSource(e) || e.Key != Key.Delete || Keyboard.Modifiers != ModifierKeys.None || VehicleInputsGrid.SelectedItems.Count == 0)
			{
				return;
			}
			DeleteSelection();
			e.Handled = true;
		}

		/// <summary>
		/// Array positions fix the column order. Stop-sign labels feed the signal-group options so
		/// that values already on stop signs stay selectable. Edits of that column are routed by
		/// key to ApplyStopSignEdit. Without a network the labels are null, and
		/// BuildSignalGroupOptions treats null as empty.
		/// </summary>
		private IEnumerable<ColumnSpec> BuildInputSettings()
		{
			ColumnSpec[] specs = new ColumnSpec[7];
			specs[0] = CreateFullSpec(LocalizedStrings.GetString(1924298297), LocalizedStrings.GetString(1924535370), 70.0, null, null);
			specs[1] = CreateToggleSpec(true);
			specs[2] = CreateFullSpec(LocalizedStrings.GetString(1924298275), LocalizedStrings.GetString(1924298269), 95.0, null, LocalizedStrings.GetString(1924484073));
			specs[3] = CreateEditSpec(LocalizedStrings.GetString(1924411629), LocalizedStrings.GetString(1924291918));
			specs[4] = CreateTextSpec(LocalizedStrings.GetString(1924292283), LocalizedStrings.GetString(1924292245), 90.0);
			IEnumerable<string> stopSignLabels = network?.StopSigns.Values.Select(DelegateCache.StopSignLabel ?? (DelegateCache.StopSignLabel = new Func<VISSIMStopSign, string>(DelegateCache.Instance.InvokeStopSignLabel)));
			specs[5] = CreateChoiceSpec(LocalizedStrings.GetString(1924292229), LocalizedStrings.GetString(1924292235), 110.0, BuildSignalGroupOptions(stopSignLabels), CreateCellEditHandler<VISSIMStopSign>(DelegateCache.StopSignKey ?? (DelegateCache.StopSignKey = new Func<VISSIMStopSign, long>(DelegateCache.Instance.InvokeStopSignKey)), ApplyStopSignEdit));
			specs[6] = CreateTextSpec(LocalizedStrings.GetString(1924292326), LocalizedStrings.GetString(1924292290), 180.0);
			return specs;
		}

		private bool HasActiveSelection()
		{
			return GetCurrentEditor().Source != null;
		}

		private string GetActiveSelectionName()
		{
			return GetCurrentEditor().GetSourceName();
		}

		private IEnumerable<object> GetActiveSelectionItems()
		{
			// The network is passed as it is, so the editor's Source sees null when no network is
			// loaded.
			return GetCurrentEditor().Source.GetItems(network);
		}

		internal static long GetItemNumber(object item)
		{
			// Null items and items that are not INumberedItem give 0.
			return (item as INumberedItem)?.Number ?? 0;
		}

		private long GetSelectedNumber()
		{
			return GetItemNumber(ItemsGrid.SelectedItem);
		}

		internal object GetSingleSelectedItem()
		{
			// Returns null for multi-row or empty selections, and whenever the current editor has
			// no Selection.
			if (HasActiveSelection() && ItemsGrid.SelectedItems.Count == 1)
			{
				return ItemsGrid.SelectedItem;
			}
			return null;
		}

		/// <summary>
		/// Every parameter is captured in BulkEditState, because ApplyToSelectedRows only takes the
		/// event args and a callback. ApplyCellEdit then reads the column, flag and action from
		/// that state.
		/// </summary>
		private void ApplyBulkEdit(DataGridCellEditEndingEventArgs editArgs, Func<RouteBuilder, List<long>, double, RoutePlanResult> editAction, bool editFlag, string columnName)
		{
			BulkEditState state = new BulkEditState();
			state.owner = this;
			state.columnName = columnName;
			state.editArgs = editArgs;
			state.editFlag = editFlag;
			state.editAction = editAction;
			ApplyToSelectedRows(state.editArgs, state.ApplyCellEdit);
		}


		/// <summary>
		/// The first option has empty text so a cell can be cleared. Controller/group pairs follow,
		/// with text made of controller ID, the localized separator and group ID (controller 3,
		/// group 2 gives "3", separator, "2"), and the group name as the second value. Extra values
		/// come last.
		/// </summary>
		private List<TextOption> BuildSignalGroupOptions(IEnumerable<string> values)
		{
			List<TextOption> list = new List<TextOption>
			{
				new TextOption(string.Empty, null)
			};
			IEnumerable<VISSIMSignalController> controllers = network?.SignalControllers.Values;
			// Controllers and their groups are each ordered by cached key selectors, so the option
			// order does not depend on dictionary order.
			foreach (VISSIMSignalController controller in (controllers ?? Enumerable.Empty<VISSIMSignalController>()).OrderBy(DelegateCache.SignalControllerKeyC ?? (DelegateCache.SignalControllerKeyC = new Func<VISSIMSignalController, long>(DelegateCache.Instance.InvokeSignalControllerKeyC))))
			{
				foreach (VISSIMSignalGroup group in controller.SignalGroups.Values.OrderBy(DelegateCache.SignalGroupKeyB ?? (DelegateCache.SignalGroupKeyB = new Func<VISSIMSignalGroup, long>(DelegateCache.Instance.InvokeSignalGroupKeyB))))
				{
					list.Add(new TextOption(controller.ID.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924558216) + group.ID.ToString(CultureInfo.CurrentCulture), group.Name));
				}
			}
			// Each distinct extra value is appended only when filter.IsNotExcluded holds for every
			// option in the list, and the list includes values appended in earlier passes.
			foreach (string value in (values ?? Enumerable.Empty<string>()).Distinct())
			{
				DistinctValueFilter filter = new DistinctValueFilter();
				filter.ExcludedId = value;
				if (list.All(filter.IsNotExcluded))
				{
					list.Add(new TextOption(filter.ExcludedId, null));
				}
			}
			return list;
		}

		/// <summary>
		/// Splits on the same separator used for the option texts and drops empty parts. Null or
		/// empty text gives zero parts and returns true with both numbers 0. Exactly two integer
		/// parts return true, so the "3", separator, "2" option gives 3 and 2. A single number or
		/// three parts return false. If only the second part fails, first keeps its parsed value.
		/// </summary>
		private static bool TryParseRange(string text, out long first, out long second)
		{
			first = 0L;
			second = 0L;
			string[] array = (text ?? string.Empty).Split(new string[1] { LocalizedStrings.GetString(1924558216) }, StringSplitOptions.RemoveEmptyEntries);
			return array.Length == 0 || (array.Length == 2 && long.TryParse(array[0], NumberStyles.Integer, CultureInfo.CurrentCulture, out first) && long.TryParse(array[1], NumberStyles.Integer, CultureInfo.CurrentCulture, out second));
		}

		private void UpdateToolbarState()
		{
			// Does nothing while DeleteButton is not available.
			if (!(DeleteButton == null))
			{
				bool flag = currentEditorKey == NetworkObjectKind.LinkConnectors;
				bool flag2 = currentEditorKey == NetworkObjectKind.VehicleInputs;
				bool flag3 = HasActiveSelection();
				// The button is shown only in displayMode 0, and only for link connectors, vehicle
				// inputs or an editor that has a selection.
				DeleteButton.Visibility = ((displayMode == 0 && (flag || flag2 || flag3)) ? Visibility.Visible : Visibility.Collapsed);
				// Link connectors and editor selections count rows in ItemsGrid, vehicle inputs
				// count rows in VehicleInputsGrid, and any other kind counts 0, which disables the
				// button.
				int num = (flag || flag3) ? ItemsGrid.SelectedItems.Count : (flag2 ? VehicleInputsGrid.SelectedItems.Count : 0);
				DeleteButton.IsEnabled = num > 0;
				string text = flag ? LocalizedStrings.GetString(1924280522) : (flag3 ? GetCurrentEditor().GetSourceDetail() : LocalizedStrings.GetString(1924541449));
				// With nothing selected the tooltip wraps the kind text in a fixed prefix and
				// suffix. Otherwise it formats the count, using a singular label or the active
				// selection's name when exactly one row is selected. The editor-selection case is
				// checked before the link-connector case here, but after it in the text above.
				DeleteButton.ToolTip = ((num == 0) ? (LocalizedStrings.GetString(1924281003) + text + LocalizedStrings.GetString(1924292353)) : (flag3 ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924292503), num, (num == 1) ? GetActiveSelectionName() : text) : (flag ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924292600), num, (num == 1) ? LocalizedStrings.GetString(1924280367) : text) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924292503), num, (num == 1) ? LocalizedStrings.GetString(1924541469) : text))));
			}
		}

		private void OnDeleteClicked(object sender, RoutedEventArgs e)
		{
			DeleteSelection();
		}

		/// <summary>
		/// Each FilterState ties a text box, an apply button and a clear button to a predicate
		/// factory. The route filter has no callbacks and is applied through OnFilterApplied. The
		/// other two reapply the filter and refresh their count text.
		/// </summary>
		private void InitializeFilters()
		{
			routeFilter = new FilterState<Route>(ValueBox, ApplyValueFilterButton, ClearValueFilterButton, DelegateCache.NodeNamePredicate ?? (DelegateCache.NodeNamePredicate = new Func<string, Predicate<Route>>(DelegateCache.Instance.InvokeNodeNamePredicate)), null, null);
			transitLineFilter = new FilterState<VehicleRoute>(TransitLineFilterBox, TransitLineApplyButton, TransitLineClearButton, DelegateCache.LanePredicate ?? (DelegateCache.LanePredicate = new Func<string, Predicate<VehicleRoute>>(DelegateCache.Instance.InvokeLanePredicate)), ApplyFilter, RefreshTransitLineCount);
			dtaPathFilter = new FilterState<global::Route>(DtaPathFilterBox, DtaPathApplyButton, DtaPathClearButton, DelegateCache.NodePredicateB ?? (DelegateCache.NodePredicateB = new Func<string, Predicate<global::Route>>(DelegateCache.Instance.InvokeNodePredicateB)), ApplyFilter, RefreshDtaPathCount);
		}

		private void RefreshTransitLineCount()
		{
			UpdateCountText(transitLineFilter, TransitLineCountText, NetworkObjectKind.TransitLines, DelegateCache.NetworkCountA ?? (DelegateCache.NetworkCountA = new Func<VISSIMNetwork, int>(DelegateCache.Instance.InvokeNetworkCountA)));
		}

		private void RefreshDtaPathCount()
		{
			UpdateCountText(dtaPathFilter, DtaPathCountText, NetworkObjectKind.DTAPaths, DelegateCache.NetworkCountB ?? (DelegateCache.NetworkCountB = new Func<VISSIMNetwork, int>(DelegateCache.Instance.InvokeNetworkCountB)));
		}

		/// <summary>
		/// Writes the shown count and the total. Shown counts the rows of itemsViewSource only
		/// while this kind is on screen, else 0, and total is 0 without a network, so 12 visible of
		/// 40 renders as the localized format with 12 and 40.
		/// </summary>
		private void UpdateCountText<T>(FilterState<T> filter, TextBlock countText, NetworkObjectKind kind, Func<VISSIMNetwork, int> totalCount) where T : class
		{
			if (filter == null)
			{
				return;
			}
			filter.UpdateButtonStates();
			// Counting walks the whole filtered view each time.
			int num = (currentEditorKey == kind && itemsViewSource != null && itemsViewSource.View != null) ? itemsViewSource.View.Cast<object>().Count() : 0;
			countText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924292453), num, (network == null) ? 0 : totalCount(network));
		}

		private void OnFilterApplied(object sender, RoutedEventArgs e)
		{
			// The list is rebuilt only when the filter reports that it applied.
			if (routeFilter.TryApplyFilter())
			{
				ShowRoutingDecisions();
			}
		}

		private void OnFilterCleared(object sender, RoutedEventArgs e)
		{
			routeFilter.ClearFilter();
			// SecondValueBox is not part of routeFilter, so it is emptied here as a separate step.
			SecondValueBox.Clear();
			ShowRoutingDecisions();
		}

		internal void AddConflictMarkersChanged(EventHandler<SelectorEventArgs> handler)
		{
			// Lock-free subscribe: the new delegate list is swapped in only if the field still
			// holds the list it was built from. Otherwise the loop retries with the latest value,
			// so handlers added at the same time are not lost.
			EventHandler<SelectorEventArgs> eventHandler = selectorChanged;
			EventHandler<SelectorEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<SelectorEventArgs> value = (EventHandler<SelectorEventArgs>)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectorChanged, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		internal void RemoveConflictMarkersChanged(EventHandler<SelectorEventArgs> handler)
		{
			// Mirrors the add loop. Removing a handler that is not subscribed leaves the list
			// unchanged and ends after one pass.
			EventHandler<SelectorEventArgs> eventHandler = selectorChanged;
			EventHandler<SelectorEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<SelectorEventArgs> value = (EventHandler<SelectorEventArgs>)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref selectorChanged, value, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		private void WireBindingsAndCommands()
		{
			// Both name columns use the same localized binding path and shared converter, and are
			// two-way so grid edits reach the bound item.
			decisionNameColumn.Binding = new Binding(LocalizedStrings.GetString(1924535721))
			{
				Mode = BindingMode.TwoWay,
				Converter = BindingConverters.Instance
			};
			routeNameColumn.Binding = new Binding(LocalizedStrings.GetString(1924535721))
			{
				Mode = BindingMode.TwoWay,
				Converter = BindingConverters.Instance
			};
			// Paste on CompositionGrid is handled by this panel rather than by the grid's default
			// behaviour.
			CompositionGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, HandleExecuted, HandleCanExecute));
		}

		/// <summary>
		/// Edit steps all come through here. Background priority is below input and rendering, so
		/// the builder runs after the current event and any pending layout have finished.
		/// </summary>
		private void RunOnDispatcher(Func<RouteBuilder, RoutePlanResult> builder)
		{
			DeferredActionInvoker invoker = new DeferredActionInvoker();
			invoker.Panel = this;
			invoker.Builder = builder;
			Dispatcher.BeginInvoke(new Action(invoker.InvokeDeferred), DispatcherPriority.Background);
		}

		private void RaiseStatusMessage(string message)
		{
			// Does nothing when no one is subscribed.
			statusChanged?.Invoke(this, message);
		}

		internal RouteBundle BuildSelectionKey()
		{
			// Decisions are stored as routing type and ID pairs, and selected routes as RouteKey
			// values.
			RouteBundle bundle = new RouteBundle();
			foreach (RoutingDecision item in GetSelectedDecisions())
			{
				bundle.TypeTotals.Add(Tuple.Create(item.RoutingType, item.ID));
			}
			foreach (Route routeChoice in selectedRoutes)
			{
				bundle.RouteKeys.Add(RouteKey.Of(routeChoice));
			}
			return bundle;
		}

		/// <summary>
		/// Rebuilds the interval columns from the distinct, ordered integers that the cached
		/// selector takes from each route.
		/// </summary>
		private void AddColumns(IEnumerable<RouteChoice> routes)
		{
			List<int> keys = routes
				.SelectMany(DelegateCache.NodeLanes ?? (DelegateCache.NodeLanes = new Func<RouteChoice, IEnumerable<int>>(DelegateCache.Instance.InvokeNodeLanes)))
				.Distinct()
				.OrderBy(DelegateCache.IntIdentityC ?? (DelegateCache.IntIdentityC = new Func<int, int>(DelegateCache.Instance.InvokeIntIdentityC)))
				.ToList();
			// An empty key set, or the same keys as before, leaves the existing columns in place,
			// so an empty route list does not remove them.
			if (keys.Count == 0 || keys.SequenceEqual(zoneNumbers))
			{
				return;
			}
			foreach (DataGridColumn column in addedColumns)
			{
				CompositionGrid.Columns.Remove(column);
			}
			addedColumns.Clear();
			zoneNumbers.Clear();
			// If routeFlowColumn is missing, IndexOf gives -1 and the columns go in at the front.
			int insertAt = CompositionGrid.Columns.IndexOf(routeFlowColumn) + 1;
			for (int index = 0; index < keys.Count; index++)
			{
				int key = keys[index];
				// Each header runs from its key to the next one, and the last uses a localized end
				// label. Keys 0, 900 and 1800 give 0–900, 900–1800 and 1800–end.
				string next = index + 1 < keys.Count ? keys[index + 1].ToString(CultureInfo.CurrentCulture) : LocalizedStrings.GetString(1924422335);
				// The converter parameter tells the shared converter which key's entry in the
				// bound collection this column reads and writes.
				Binding binding = new Binding(LocalizedStrings.GetString(1924292440))
				{
					Mode = BindingMode.TwoWay,
					Converter = SortedDictionaryValueConverter.Instance,
					ConverterParameter = key
				};
				DataGridTextColumn textColumn = new DataGridTextColumn
				{
					Header = LocalizedStrings.GetString(1924292424) + key.ToString(CultureInfo.CurrentCulture) + LocalizedStrings.GetString(1924555694) + next,
					Binding = binding,
					ClipboardContentBinding = binding,
					Width = new DataGridLength(95.0),
					SortMemberPath = null,
					CanUserSort = false
				};
				CompositionGrid.Columns.Insert(insertAt + index, textColumn);
				addedColumns.Add(textColumn);
				zoneNumbers.Add(key);
			}
		}

		internal static bool TryParseNumber(string text, out double value)
		{
			// Null is treated as empty and fails to parse. Text matching the localized pattern has
			// a localized substring removed first.
			text = (text ?? string.Empty).Trim();
			if (Regex.IsMatch(text, LocalizedStrings.GetString(1924309177)))
			{
				text = text.Replace(LocalizedStrings.GetString(1924536965), string.Empty);
			}
			// NumberStyles.Float allows no thousands separators. With a comma-decimal current
			// culture, "1.5" fails the first parse and then succeeds as 1.5 in the invariant
			// culture.
			return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		private void CancelNonEditableRouteEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			RoutingDecision decision = e.Row.Item as RoutingDecision;
			// Only static decisions can be edited. Any other row is cancelled and the user gets a
			// status message.
			if (decision == null || decision.RoutingType != ZoneType.Static)
			{
				e.Cancel = true;
				RaiseStatusMessage(LocalizedStrings.GetString(1924309037));
			}
		}

		private void OnLabelCellEdited(object sender, DataGridCellEditEndingEventArgs e)
		{
			KeyTextScope scope = new KeyTextScope();
			RoutingDecision decision = e.Row.Item as RoutingDecision;
			TextBox textBox = e.EditingElement as TextBox;
			// Only a committed edit of the name column through a TextBox counts. As with vehicle
			// inputs, whitespace-only changes queue nothing.
			if (e.EditAction != DataGridEditAction.Commit || decision == null || textBox == null || e.Column != decisionNameColumn)
			{
				return;
			}
			scope.key = decision.ID;
			scope.text = textBox.Text;
			if (scope.text.Trim() != (decision.Name ?? string.Empty))
			{
				RunOnDispatcher(scope.BuildKeyTextStep);
			}
		}

		private void CancelRouteEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			Route route = e.Row.Item as Route;
			// Routes follow the same static-only rule as decisions, but show their own message.
			if (route == null || route.RoutingType != ZoneType.Static)
			{
				e.Cancel = true;
				RaiseStatusMessage(LocalizedStrings.GetString(1924309214));
			}
		}

		private static bool IsTextBoxSource(KeyEventArgs e)
		{
			return e.OriginalSource is TextBox;
		}

		/// <summary>
		/// Walks up from the event source to the nearest DataGridCell. Elements that are not
		/// visuals have no visual parent, so the logical parent is used for them. Returns false
		/// when no cell is found.
		/// </summary>
		private static bool IsEditableCell(object source)
		{
			DependencyObject dependencyObject = source as DependencyObject;
			while (dependencyObject != null && !(dependencyObject is DataGridCell))
			{
				dependencyObject = ((!(dependencyObject is Visual) && !(dependencyObject is Visual3D)) ? LogicalTreeHelper.GetParent(dependencyObject) : VisualTreeHelper.GetParent(dependencyObject));
			}
			DataGridCell dataGridCell = dependencyObject as DataGridCell;
			return dataGridCell != null && !dataGridCell.IsReadOnly;
		}

		private void OnVehicleCheckChanged(object sender, RoutedEventArgs e)
		{
			LinkModeFilter filter = new LinkModeFilter();
			CheckBox checkBox = (CheckBox)sender;
			RoutingDecision decision = checkBox.DataContext as RoutingDecision;
			if (decision == null)
			{
				return;
			}
			// An indeterminate checkbox counts as unchecked.
			filter.IncludeChildren = checkBox.IsChecked.GetValueOrDefault();
			// Puts the checkbox back to its bound value, so the click does not show as a change
			// until the queued step updates the source.
			BindingOperations.GetBindingExpression(checkBox, ToggleButton.IsCheckedProperty)?.UpdateTarget();
			if (decision.RoutingType != ZoneType.Static)
			{
				RaiseStatusMessage(LocalizedStrings.GetString(1924309037));
				return;
			}
			filter.LaneNumbers = ParseVehicleClasses(decision);
			// Unchecking with no parsed classes opens the popup for picking types instead of
			// queueing a change.
			if (!filter.IncludeChildren && filter.LaneNumbers.Count == 0)
			{
				ShowPopup(checkBox, decision, false);
			}
			else
			{
				filter.RoadId = decision.ID;
				RunOnDispatcher(filter.BuildLinkModeSelection);
			}
		}

		private void OnVehicleTypesClicked(object sender, RoutedEventArgs e)
		{
			FrameworkElement frameworkElement = (FrameworkElement)sender;
			RoutingDecision decision = frameworkElement.DataContext as RoutingDecision;
			if (decision != null)
			{
				if (decision.RoutingType != ZoneType.Static)
				{
					RaiseStatusMessage(LocalizedStrings.GetString(1924309037));
				}
				else
				{
					// Only static decisions open the popup, which receives the decision's
					// AllVehTypes value.
					ShowPopup(frameworkElement, decision, decision.AllVehTypes);
				}
			}
		}

		/// <summary>
		/// Entries that are not integers in the invariant culture are skipped without error, so
		/// {"10","x","20"} gives [10, 20].
		/// </summary>
		private static List<int> ParseVehicleClasses(RoutingDecision decision)
		{
			List<int> list = new List<int>();
			foreach (string item in decision.VehicleClass)
			{
				if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
				{
					list.Add(result);
				}
			}
			return list;
		}
	}
}
