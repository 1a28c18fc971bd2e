/*
 * Builds the network browser panel: filtered grids for signal controllers, vehicle input groups
 * with their intervals, and traffic compositions with their relative flows, plus short display
 * labels for link names and map positions for items. InitializeBrowsers must run first, because it
 * creates the binders that the Reload methods later run against the trimmed search box text. After
 * each reload the binder refreshes its count text, element visibility is updated and a
 * selection-committed notification is raised. WireGridEvents hooks edit, delete-key and paste
 * handling into the grids and their context menus. Lane-count edits pass through
 * ApplyLaneCountEdit. Delegates used as selectors are created once and kept in shared static
 * caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using VHelper;

namespace Views
{
	public sealed partial class NetworkBrowserControl : UserControl, IComponentConnector, IStyleConnector
	{
		
		/// <summary>
		/// Tries the patterns in a fixed order and the first match wins. Null or blank input gives
		/// an empty string, and a name no pattern matches comes back trimmed without its trailing
		/// dots. For example "transferSignalStd_12." is trimmed to "transferSignalStd_12" and
		/// becomes "TSS12".
		/// </summary>
		internal static string FormatLinkLabel(string text)
		{
			checked
			{
				string result;
				if (string.IsNullOrWhiteSpace(text))
				{
					result = string.Empty;
				}
				else
				{
					NetworkBrowserControl.LinkNameParser parser = new NetworkBrowserControl.LinkNameParser();
					// Trailing periods are removed before matching so the "$" anchors in the
					// patterns still match; "channel_3_default.." is tested as
					// "channel_3_default".
					parser.Text = text.Trim().TrimEnd(new char[]
					{
						'.'
					});
					// Each branch tests parser.Text through this delegate, and the assignment
					// inside each condition keeps the match whose groups that branch reads.
					Func<string, Match> func = new Func<string, Match>(parser.MatchPattern);
					Match match;
					if ((match = func("^transferSignalStd_(\\d+)$")).Success)
					{
						// Group 1 holds only digits, so the whitespace TrimEnd leaves "TSS" plus
						// the number.
						result = ("TSS" + match.Groups[1].Value).TrimEnd(Array.Empty<char>());
					}
					else if (func("^transferSignalExt_")
.Success)
					{
						// Only the prefix is tested, so every name starting with it maps to this
						// one label.
						result = "ExtendedTransferSignal";
					}
					else if ((match = func("^channel_(\\d+)_default(_(\\d+)_.*)?$")).Success)
					{
						// Traced example: "channel_4_default_2_x" gives group 1 "4", group 2
						// "_2_x" and group 3 "2", so the label is the prefix followed by
						// "4-_2_x-2cd". Without the optional tail, as in "channel_4_default", only
						// the prefix and "4" remain.
						result = "デフォルトCH" + match.Groups[1].Value + (match.Groups[2].Success ? "-" + match.Groups[2].Value + "-" + match.Groups[3].Value + "cd" : string.Empty);
					}
					else if ((match = func("^(channel_(\\d+))__(.+)$")).Success)
					{
						// Group 1 is the whole "channel_N" text and group 2 is N. For
						// "channel_7__foo" the label ends in "channel_7-7", and the part after the
						// double underscore is not used.
						result = "願示CH" + match.Groups[1].Value + "-" + match.Groups[2].Value;
					}
					else if ((match = func("^(SIG-BAR|HOMAREA|PEDLIGHT)-default$")).Success)
					{
						result = "デフォルト" + match.Groups[1].Value;
					}
					else if ((match = func("^(DVT-BEEP|DVT-Vibration)-default$")).Success)
					{
						result = "default" + match.Groups[1].Value;
					}
					else if ((match = func("^HOMAREA-AutoBusStop-姫路.*_(\\d+)_(\\d+)_\\d+s$")).Success)
					{
						// The two captured numbers come before the final "_<n>s" suffix; a name
						// ending in "_30_2_10s" yields a label ending in "30cd-2".
						result = "自動走行バス実験設定-" + match.Groups[1].Value + "cd-" + match.Groups[2].Value;
					}
					else if ((match = func("^DVT-BEEP__DVTBeep_avoid_conflict$")).Success)
					{
						// This pattern has no capture group, so Groups[1].Value is empty and the
						// label is the fixed text alone.
						result = "DVT-BEEP-互いに衝突しない" + match.Groups[1].Value;
					}
					else if ((match = func("^VTF_DynamicSpeedControl_示あり_國定$")).Success)
					{
						// As above, there is no group 1 here, so the label is the fixed text.
						result = "動的速度制御-示あり" + match.Groups[1].Value;
					}
					else
					{
						result = parser.Text;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Sections are looked up in the static sectionsByKind by kind, so every control instance shares the
		/// same section objects.
		/// </summary>
		internal static NetworkBrowserControl.BrowserSection GetEditor(NetworkObjectKind kind)
		{
			return NetworkBrowserControl.sectionsByKind[kind];
		}

		private NetworkBrowserControl.BrowserSection GetCurrentEditor()
		{
			return NetworkBrowserControl.sectionsByKind[this.currentEditorKey];
		}

		/// <summary>
		/// Puts the typed provider and location selector inside a CellValueSource&lt;T&gt; so the
		/// section's untyped count, list and convert delegates reach typed data. With no predicate
		/// given, a type test for T is used, cached once per T in TypeCache&lt;T&gt;. With no item
		/// selector the provider's own list is used, sorting defaults to "Name", and a text
		/// formatter is made only when textSelector is supplied.
		/// </summary>
		private static NetworkBrowserControl.BrowserSection CreateSection<T>(NetworkObjectKind kind, string header, NetworkElementProvider<T> source, string title, DrawStyle fill, AlignmentMode alignment, Func<NetworkBrowserControl, IEnumerable<ColumnSpec>> columnsSelector, Func<T, object[]> textSelector, NetworkBrowserControl.ColumnHandler columnHandler, Action<ObjectPanel> colorRules, Func<VHelper.VISSIMNetwork, T, TimedSample2> locationSelector, Func<NetworkBrowserControl, IEnumerable> itemsSelector, Func<object, bool> predicate, bool flag, string[] sortProperties, Func<Brush> brushFactory, Action<NetworkBrowserControl, bool> onSetFlag, Func<NetworkBrowserControl, FrameworkElement[]> extraElements) where T :  class, INumberedItem
		{
			NetworkBrowserControl.CellValueSource<T> valueSource = new NetworkBrowserControl.CellValueSource<T>();
			valueSource.Source = source;
			valueSource.ItemFactory = locationSelector;
			return new NetworkBrowserControl.BrowserSection
			{
				Kind = kind,
				Header = header,
				Source = valueSource.Source,
				Title = title,
				Fill = fill,
				BrushFactory = brushFactory,
				DisplayMode = alignment,
				OnSetFlag = onSetFlag,
				ToolbarFactory = extraElements,
				Predicate = (predicate ?? ((NetworkBrowserControl.TypeCache<T>.Predicate != null) ? NetworkBrowserControl.TypeCache<T>.Predicate : (NetworkBrowserControl.TypeCache<T>.Predicate = new Func<object, bool>(NetworkBrowserControl.TypeCache<T>.Instance.IsT0)))),
				CountSelector = new Func<NetworkBrowserControl, int>(valueSource.CountItems),
				ItemsSelector = (itemsSelector ?? new Func<NetworkBrowserControl, IEnumerable>(valueSource.ListItems)),
				KeyColumns = (sortProperties ?? new string[]
				{
					"Name"
				}),
				ColumnsSelector = columnsSelector,
				IsEditable = flag,
				TextSelector = ((textSelector != null) ? NetworkBrowserControl.CreateValueFormatter<T>(textSelector) : null),
				Handler = columnHandler,
				OnSelect = colorRules,
				SampleFactory = new Func<VHelper.VISSIMNetwork, object, TimedSample2>(valueSource.ConvertItem)
			};
		}

		/// <summary>
		/// Captures the selector in a scope object and returns an untyped formatter that ignores
		/// nothing but the typing of its argument.
		/// </summary>
		private static Func<object, string> CreateValueFormatter<T>(Func<T, object[]> valuesSelector) where T :  class
		{
			NetworkBrowserControl.CellTextScope<T> scope = new NetworkBrowserControl.CellTextScope<T>();
			scope.valuesSelector = valuesSelector;
			return new Func<object, string>(scope.FormatCellText);
		}

		/// <summary>
		/// The two conditions are wrapped in evaluators and applied together by ApplyColors each
		/// time the returned action is run on a panel.
		/// </summary>
		private static Action<ObjectPanel> CreateColorRule(Expression<Func<bool>> firstCondition, Color firstColor, Expression<Func<bool>> secondCondition, Func<Color> secondColor)
		{
			NetworkBrowserControl.ColorRuleBuilder builder = new NetworkBrowserControl.ColorRuleBuilder();
			builder.firstColor = firstColor;
			builder.secondColorFunc = secondColor;
			builder.firstBinding = new NetworkBrowserControl.ConditionEvaluator(firstCondition);
			builder.secondBinding = new NetworkBrowserControl.ConditionEvaluator(secondCondition);
			return new Action<ObjectPanel>(builder.ApplyColors);
		}

		/// <summary>
		/// Gives the panel getter/setter pairs for object visibility, object colour and label
		/// settings. Each delegate is created on first use and then reused from the static cache,
		/// so repeated calls allocate nothing new.
		/// </summary>
		private static void ApplyColorRules(ObjectPanel panel)
		{
			panel.SetShowObjectsAccessors((NetworkBrowserControl.DelegateCache.GetBoolA != null) ? NetworkBrowserControl.DelegateCache.GetBoolA : (NetworkBrowserControl.DelegateCache.GetBoolA = new Func<bool>(NetworkBrowserControl.DelegateCache.Instance.GetShowLinkConnectors)), (NetworkBrowserControl.DelegateCache.SetBoolA != null) ? NetworkBrowserControl.DelegateCache.SetBoolA : (NetworkBrowserControl.DelegateCache.SetBoolA = new Action<bool>(NetworkBrowserControl.DelegateCache.Instance.SetShowLinkConnectors)));
			ApplyLinkObjectColor(panel);
			panel.SetLabelAccessors((NetworkBrowserControl.DelegateCache.GetBoolB != null) ? NetworkBrowserControl.DelegateCache.GetBoolB : (NetworkBrowserControl.DelegateCache.GetBoolB = new Func<bool>(NetworkBrowserControl.DelegateCache.Instance.GetShowLinkLabel)), (NetworkBrowserControl.DelegateCache.SetBoolB != null) ? NetworkBrowserControl.DelegateCache.SetBoolB : (NetworkBrowserControl.DelegateCache.SetBoolB = new Action<bool>(NetworkBrowserControl.DelegateCache.Instance.SetShowLinkLabel)), (NetworkBrowserControl.DelegateCache.GetBoolC != null) ? NetworkBrowserControl.DelegateCache.GetBoolC : (NetworkBrowserControl.DelegateCache.GetBoolC = new Func<bool>(NetworkBrowserControl.DelegateCache.Instance.GetUseDefaultLabelColor)), (NetworkBrowserControl.DelegateCache.SetBoolC != null) ? NetworkBrowserControl.DelegateCache.SetBoolC : (NetworkBrowserControl.DelegateCache.SetBoolC = new Action<bool>(NetworkBrowserControl.DelegateCache.Instance.SetUseDefaultLabelColor)), (NetworkBrowserControl.DelegateCache.GetColorB != null) ? NetworkBrowserControl.DelegateCache.GetColorB : (NetworkBrowserControl.DelegateCache.GetColorB = new Func<Color>(NetworkBrowserControl.DelegateCache.Instance.GetLinkLabelColor)), (NetworkBrowserControl.DelegateCache.SetColorA != null) ? NetworkBrowserControl.DelegateCache.SetColorA : (NetworkBrowserControl.DelegateCache.SetColorA = new Action<Color>(NetworkBrowserControl.DelegateCache.Instance.SetLinkLabelColor)));
		}

		/// <summary>
		/// The selection-committed notification is raised only when changed is true; false does
		/// nothing.
		/// </summary>
		private static void RefreshOnChange(NetworkBrowserControl control, bool changed)
		{
			checked
			{
				if (changed)
				{
					control.RaiseSelectionCommitted();
				}
			}
		}

		/// <summary>
		/// A route choice maps to its bounding rectangle as a zone, and a vehicle input maps to the
		/// point at StartDistance along its start link. Any other object, or an input whose start
		/// link is not in the network, gives null, so callers must handle a null location.
		/// </summary>
		private static TimedSample2 GetItemLocation(VHelper.VISSIMNetwork network, object item)
		{
			checked
			{
				RouteChoice route = item as RouteChoice;
				TimedSample2 result;
				if (route != null)
				{
					result = new TimedSample2
					{
						Zone = network.GetBounds(route)
					};
				}
				else
				{
					VehicleInput2 input = item as VehicleInput2;
					LinkModel road;
					if (input != null && network.TryGetRoad(input.StartLinkID, out road))
					{
						result = new TimedSample2
						{
							Position = new Point?(road.GetPointAtDistance(input.StartDistance))
						};
					}
					else
					{
						result = null;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Both links must resolve in the network, otherwise the result is null.
		/// </summary>
		private static TimedSample2 GetLinkConnectionLocation(VHelper.VISSIMNetwork network, LinkSettings connection)
		{
			checked
			{
				NetworkBrowserControl.LaneRangeScope scope = new NetworkBrowserControl.LaneRangeScope();
				TimedSample2 result;
				LinkModel link;
				LinkModel link2;
				if (!network.TryGetRoad(connection.Link1, out link) || !network.TryGetRoad(connection.Link2, out link2))
				{
					result = null;
				}
				else
				{
					// The tuple holds two parallel per-lane lists, Item1 and Item2, read below as
					// the start and end of each lane's span.
					scope.ranges = RoadGeometry.GetLaneSpanBounds(link, link2);
					// FirstOrDefault yields 0 when no lane index passes IsLaneInRange, so lane 0
					// is used in that case.
					int num = Enumerable.FirstOrDefault<int>(Enumerable.Range(0, scope.ranges.Item1.Count), new Func<int, bool>(scope.IsLaneInRange));
					// A span with end greater than start gives its midpoint on Link1: 10 to 30
					// gives 20. An empty or reversed span, such as 30 to 30, falls back to half of
					// Link1's length, so a length of 80 gives 40.
					result = TimedSample2.Create(connection.Link1, (scope.ranges.Item2[num] > scope.ranges.Item1[num]) ? (scope.ranges.Item1[num] + scope.ranges.Item2[num]) / 2.0 : (link.Length / 2.0));
				}
				return result;
			}
		}

		/// <summary>
		/// The busy indicator is requested only when showBusy is true and selectingFromCode is set; the reload
		/// methods below all pass false.
		/// </summary>
		private NetworkBrowserControl.BusyScope CreateBusyScope(bool showBusy)
		{
			return new NetworkBrowserControl.BusyScope(this, showBusy && this.selectingFromCode);
		}

		/// <summary>
		/// Creates the five binders stored in signalControllerBinder to compositionFlowBinder, so it must run before any Reload method
		/// uses them. Grid binders pull items from their own source with a filter and key selector.
		/// The two list binders instead show the children of the parent rows handed to them through
		/// UpdateItems.
		/// </summary>
		private void InitializeBrowsers()
		{
			NetworkBrowserControl control = this;
			NetworkBrowserControl.FilteredGridBinder<VISSIMSignalController, long> signalBinder = new NetworkBrowserControl.FilteredGridBinder<VISSIMSignalController, long>();
			signalBinder.Grid = this.SectionsGrid;
			signalBinder.CountLabel = this.signalControllerLabel;
			signalBinder.SingularLabel = "CellEditWidthSample_IdOnly";
			signalBinder.PluralLabel = "CellEditWidthSample_IdOnly";
			signalBinder.ItemSource = new Func<IEnumerable<VISSIMSignalController>>(this.GetSignalControllers);
			signalBinder.SortPropertyNames = new string[]
			{
				"Name"
			};
			signalBinder.FilterMatcher = new Func<VISSIMSignalController, string, bool>(NetworkBrowserControl.MatchesSignalFilter);
			Func<VISSIMSignalController, long> signalKeySelector;
			// The key selector is taken from the shared cache and created only on the first call.
			if ((signalKeySelector = NetworkBrowserControl.DelegateCache.SignalControllerKeyB) == null)
			{
				signalKeySelector = (NetworkBrowserControl.DelegateCache.SignalControllerKeyB = new Func<VISSIMSignalController, long>(NetworkBrowserControl.DelegateCache.Instance.GetNumber));
			}
			signalBinder.KeySelector = signalKeySelector;
			control.signalControllerBinder = signalBinder;
			NetworkBrowserControl control2 = this;
			NetworkBrowserControl.FilteredGridBinder<VehicleInputBrowserGroup, string> inputBinder = new NetworkBrowserControl.FilteredGridBinder<VehicleInputBrowserGroup, string>();
			inputBinder.Grid = this.VehicleInputsGrid;
			inputBinder.CountLabel = this.vehicleGroupLabel;
			inputBinder.SingularLabel = "CellEditWidthSample_NameOnly";
			inputBinder.PluralLabel = "CellEditWidthSample_NameOnly";
			inputBinder.ItemSource = new Func<IEnumerable<VehicleInputBrowserGroup>>(this.GetVehicleInputGroups);
			// Input groups sort by AllBrowserName first and then by Name within equal values.
			inputBinder.SortPropertyNames = new string[]
			{
				"AllBrowserName",
				"Name"
			};
			inputBinder.FilterMatcher = new Func<VehicleInputBrowserGroup, string, bool>(NetworkBrowserControl.MatchesInputGroupFilter);
			Func<VehicleInputBrowserGroup, string> inputKeySelector;
			if ((inputKeySelector = NetworkBrowserControl.DelegateCache.InputGroupLabel) == null)
			{
				inputKeySelector = (NetworkBrowserControl.DelegateCache.InputGroupLabel = new Func<VehicleInputBrowserGroup, string>(NetworkBrowserControl.DelegateCache.Instance.GetGroupId));
			}
			inputBinder.KeySelector = inputKeySelector;
			control2.vehicleInputBinder = inputBinder;
			NetworkBrowserControl control3 = this;
			// This binder has no item source of its own; its rows come from ChildSelector applied
			// to the groups passed in OnVehicleInputsLoaded.
			NetworkBrowserControl.FilteredListBinder<VehicleInputBrowserGroup, VehicleInputIntervalBrowserRow> intervalBinder = new NetworkBrowserControl.FilteredListBinder<VehicleInputBrowserGroup, VehicleInputIntervalBrowserRow>();
			intervalBinder.Grid = this.VehicleIntervalsGrid;
			intervalBinder.ChildSelector = (NetworkBrowserControl.DelegateCache.InputGroupIntervals ?? (NetworkBrowserControl.DelegateCache.InputGroupIntervals = new Func<VehicleInputBrowserGroup, IEnumerable<VehicleInputIntervalBrowserRow>>(NetworkBrowserControl.DelegateCache.Instance.GetIntervals)));
			intervalBinder.SortPropertyNames = new string[]
			{
				"IntervalBrowserName",
				"StartTime",
				"EndTime"
			};
			intervalBinder.CountLabel = this.vehicleIntervalLabel;
			intervalBinder.EmptyLabel = "IntervalCell-Time";
			// SingleItemLabel gives the caption text for a lone parent group, and CountFormat is
			// the label key used for the count.
			intervalBinder.SingleItemLabel = (NetworkBrowserControl.DelegateCache.InputGroupName ?? (NetworkBrowserControl.DelegateCache.InputGroupName = new Func<VehicleInputBrowserGroup, string>(NetworkBrowserControl.DelegateCache.Instance.GetGroupName)));
			intervalBinder.CountFormat = "IntervalCell-MaxOfAllStr";
			intervalBinder.VisibleCountLabel = this.vehicleIntervalCountLabel;
			intervalBinder.SingularLabel = "CellEditLineEditBox";
			intervalBinder.PluralLabel = "IntervalCell-AllButton";
			control3.vehicleIntervalBinder = intervalBinder;
			NetworkBrowserControl control4 = this;
			NetworkBrowserControl.FilteredGridBinder<TrafficCompositionBrowserRow, int> compositionBinder = new NetworkBrowserControl.FilteredGridBinder<TrafficCompositionBrowserRow, int>();
			compositionBinder.Grid = this.TrafficCompositionsGrid;
			compositionBinder.CountLabel = this.compositionLabel;
			compositionBinder.SingularLabel = "CellEditWidthSample_FIDAndName";
			compositionBinder.PluralLabel = "CellEditWidthSample_FIDOnly";
			compositionBinder.ItemSource = new Func<IEnumerable<TrafficCompositionBrowserRow>>(this.BuildTrafficCompositionRows);
			compositionBinder.SortPropertyNames = new string[]
			{
				"Name"
			};
			compositionBinder.FilterMatcher = new Func<TrafficCompositionBrowserRow, string, bool>(NetworkBrowserControl.MatchesCompositionFilter);
			Func<TrafficCompositionBrowserRow, int> compositionKeySelector;
			if ((compositionKeySelector = NetworkBrowserControl.DelegateCache.CompositionRowOrder) == null)
			{
				compositionKeySelector = (NetworkBrowserControl.DelegateCache.CompositionRowOrder = new Func<TrafficCompositionBrowserRow, int>(NetworkBrowserControl.DelegateCache.Instance.GetCompositionId));
			}
			compositionBinder.KeySelector = compositionKeySelector;
			control4.compositionBinder = compositionBinder;
			NetworkBrowserControl control5 = this;
			// Mirrors the interval binder: relative-flow rows are the children of the composition
			// rows.
			NetworkBrowserControl.FilteredListBinder<TrafficCompositionBrowserRow, TrafficCompositionRelativeFlowBrowserRow> flowBinder = new NetworkBrowserControl.FilteredListBinder<TrafficCompositionBrowserRow, TrafficCompositionRelativeFlowBrowserRow>();
			flowBinder.Grid = this.compositionFlowGrid;
			flowBinder.ChildSelector = (NetworkBrowserControl.DelegateCache.CompositionRelativeRows ?? (NetworkBrowserControl.DelegateCache.CompositionRelativeRows = new Func<TrafficCompositionBrowserRow, IEnumerable<TrafficCompositionRelativeFlowBrowserRow>>(NetworkBrowserControl.DelegateCache.Instance.GetRelativeFlows)));
			flowBinder.SortPropertyNames = new string[]
			{
				"RFlowBrowserName",
				"TimeIntervalStr"
			};
			flowBinder.CountLabel = this.compositionFlowLabel;
			flowBinder.EmptyLabel = "PerInterval-Cell";
			flowBinder.SingleItemLabel = (NetworkBrowserControl.DelegateCache.CompositionRowLabel ?? (NetworkBrowserControl.DelegateCache.CompositionRowLabel = new Func<TrafficCompositionBrowserRow, string>(NetworkBrowserControl.DelegateCache.Instance.GetCompositionName)));
			flowBinder.CountFormat = "PerInterval-MaxOfAllStr";
			flowBinder.VisibleCountLabel = this.compositionFlowText;
			flowBinder.SingularLabel = "CellEditLineEditBox";
			flowBinder.PluralLabel = "PerInterval-AllButton";
			control5.compositionFlowBinder = flowBinder;
		}

		/// <summary>
		/// The signal binder reloads with the trimmed search text and no completion callback.
		/// Signal groups, count text and visibility follow. Routing listeners are notified only
		/// when notifyRouting is true, while selection-committed is always raised.
		/// </summary>
		private void ReloadSignalControllers(bool reload, bool notifyRouting)
		{
			using (NetworkBrowserControl.BusyScope busyScope = this.CreateBusyScope(false))
			{
				this.signalControllerBinder.Refresh(reload, this.FilterBox.Text.Trim(), null);
			}
			this.RefreshSignalGroups();
			this.signalControllerBinder.UpdateCountText(this.CountText);
			this.UpdateElementVisibility();
			checked
			{
				if (notifyRouting)
				{
					this.RaiseRoutingChanged();
				}
				this.RaiseSelectionCommitted();
			}
		}

		private void ReloadVehicleInputs(bool reload)
		{
			// Pending edits in both input grids are committed before their rows are reloaded.
			DataGridEdits.CommitEdits(this.VehicleInputsGrid);
			DataGridEdits.CommitEdits(this.VehicleIntervalsGrid);
			using (NetworkBrowserControl.BusyScope busyScope = this.CreateBusyScope(false))
			{
				this.vehicleInputBinder.Refresh(reload, this.FilterBox.Text.Trim(), new Action<IList<VehicleInputBrowserGroup>>(this.OnVehicleInputsLoaded));
			}
			this.vehicleInputBinder.UpdateCountText(this.CountText);
			this.UpdateElementVisibility();
			this.RaiseSelectionCommitted();
		}

		/// <summary>
		/// Runs as the reload callback: it commits interval edits, rebuilds the options for compositionColumn,
		/// then hands the new groups to the interval binder so the child list follows them.
		/// </summary>
		private void OnVehicleInputsLoaded(IList<VehicleInputBrowserGroup> groups)
		{
			DataGridEdits.CommitEdits(this.VehicleIntervalsGrid);
			this.compositionColumn.ItemsSource = this.BuildVehicleTypeOptions();
			this.vehicleIntervalBinder.UpdateItems(groups);
		}

		/// <summary>
		/// Uses the same busy, count, visibility and notification steps as the other reloads, with
		/// the composition binder.
		/// </summary>
		private void ReloadCompositions(bool reload)
		{
			using (NetworkBrowserControl.BusyScope busyScope = this.CreateBusyScope(false))
			{
				this.compositionBinder.Refresh(reload, this.FilterBox.Text.Trim(), new Action<IList<TrafficCompositionBrowserRow>>(this.OnVehicleInputsLoaded));
			}
			this.compositionBinder.UpdateCountText(this.CountText);
			this.UpdateElementVisibility();
			this.RaiseSelectionCommitted();
		}

		/// <summary>
		/// Adds the handler without a lock. The compare-exchange succeeds only if linksSelected still holds
		/// the value read, and otherwise the loop retries with the newer value, so concurrent
		/// subscribers are not lost.
		/// </summary>
		internal void AddConflictMarkersChanged(EventHandler<LinkIdsEventArgs> handler)
		{
			EventHandler<LinkIdsEventArgs> eventHandler = this.linksSelected;
			for (;;)
			{
				EventHandler<LinkIdsEventArgs> eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<LinkIdsEventArgs>>(ref this.linksSelected, (EventHandler<LinkIdsEventArgs>)Delegate.Combine(eventHandler2, handler), eventHandler2);
				if (object.ReferenceEquals(eventHandler, eventHandler2))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same retry loop for removal; removing a handler that is not subscribed leaves the list
		/// unchanged.
		/// </summary>
		internal void RemoveConflictMarkersChanged(EventHandler<LinkIdsEventArgs> handler)
		{
			EventHandler<LinkIdsEventArgs> eventHandler = this.linksSelected;
			for (;;)
			{
				EventHandler<LinkIdsEventArgs> eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<LinkIdsEventArgs>>(ref this.linksSelected, (EventHandler<LinkIdsEventArgs>)Delegate.Remove(eventHandler2, handler), eventHandler2);
				if (object.ReferenceEquals(eventHandler, eventHandler2))
				{
					break;
				}
			}
		}

		/// <summary>
		/// The wirer object holds this control for its menu and command callbacks. Paste items and
		/// separators are inserted at the top of the existing context menus, and each menu's Opened
		/// event refreshes its items. The Loaded event triggers a refresh, and columns are bound
		/// last.
		/// </summary>
		private void WireGridEvents()
		{
			NetworkBrowserControl.GridEventWirer wirer = new NetworkBrowserControl.GridEventWirer();
			wirer.Owner = this;
			this.ItemsGrid.BeginningEdit += new EventHandler<DataGridBeginningEditEventArgs>(this.OnBeginningEdit);
			this.ItemsGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(this.OnCellEditEnding);
			this.ItemsGrid.PreviewKeyDown += new KeyEventHandler(this.OnPreviewDelete);
			this.vehicleGroupNameColumn.Binding = new Binding("Name")
			{
				Mode = BindingMode.TwoWay,
				Converter = NetworkBrowserControl.BindingConverters.Instance
			};
			checked
			{
				Binding binding = new Binding("Link1Name")
				{
					Mode = BindingMode.TwoWay,
					Converter = NetworkBrowserControl.BindingConverters.Instance,
					StringFormat = "F1"
				};
				// Format "F1" shows one decimal place, so 12.345 displays as "12.3".
				this.intervalColumn.Binding = binding;
				this.compositionColumn.SelectedValueBinding = new Binding("Link2Behavior")
				{
					Mode = BindingMode.TwoWay,
					Converter = NetworkBrowserControl.BindingConverters.Instance
				};
				// Clipboard copies read Link2Behavior directly, without the display converter.
				this.compositionColumn.ClipboardContentBinding = new Binding("Link2Behavior");
				this.VehicleInputsGrid.CellEditEnding += new EventHandler<DataGridCellEditEndingEventArgs>(this.OnInputNameEdited);
				this.VehicleInputsGrid.PreviewKeyDown += new KeyEventHandler(this.HandleLinkDeleteKey);
				this.WireIntervalEdits(wirer);
				ContextMenu contextMenu = this.ItemsGrid.ContextMenu;
				this.routeMenuItem = new MenuItem
				{
					InputGestureText = "Ctrl+V"
				};
				this.routeMenuItem.Click += new RoutedEventHandler(wirer.OnCommandClick);
				this.routeMenuSeparator = new Separator();
				// Indices 0 and 1 place the paste item and its separator ahead of the menu's
				// existing entries.
				contextMenu.Items.Insert(0, this.routeMenuItem);
				contextMenu.Items.Insert(1, this.routeMenuSeparator);
				contextMenu.Opened += new RoutedEventHandler(wirer.UpdateEditMenu);
				ContextMenu contextMenu2 = this.VehicleInputsGrid.ContextMenu;
				wirer.MainMenuItem = new MenuItem
				{
					InputGestureText = "Ctrl+V"
				};
				wirer.MainMenuItem.Click += new RoutedEventHandler(wirer.OnEditClick);
				contextMenu2.Items.Insert(0, wirer.MainMenuItem);
				contextMenu2.Items.Insert(1, new Separator());
				contextMenu2.Opened += new RoutedEventHandler(wirer.UpdateMainMenu);
				WireSecondaryMenu(wirer);
				this.Loaded += new RoutedEventHandler(wirer.OnRefreshRequested);
				this.BindColumns();
			}
		}

		/// <summary>
		/// Null gives "NoSelection"; otherwise a SegmentProfile is labelled "Link" and anything
		/// else "Connector", followed by the ID in the current culture, so ID 42 on a segment gives
		/// "Link42".
		/// </summary>
		private static string DescribeRoad(LinkModel road)
		{
			string result;
			if (road == null)
			{
				result = "NoSelection";
			}
			else
			{
				result = ((road is SegmentProfile) ? "Link" : "Connector") + road.ID.ToString(CultureInfo.CurrentCulture);
			}
			return result;
		}


		/// <summary>
		/// The preview handler sees the press first. The second handler is registered with
		/// handledEventsToo set to true, so pending selection is flushed even when the grid marks
		/// the event handled.
		/// </summary>
		private void AttachMouseSelection(DataGrid grid, Action onComplete)
		{
			NetworkBrowserControl.GridMouseSelector selector = new NetworkBrowserControl.GridMouseSelector();
			selector.grid = grid;
			selector.onComplete = onComplete;
			selector.owner = this;
			selector.pendingItems = null;
			selector.clickedItems = null;
			selector.cell = null;
			selector.selectAction = new Action<List<object>>(selector.SyncSelection);
			selector.grid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(selector.OnGridPreviewMouseDown);
			selector.grid.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(selector.FlushPendingSelection), true);
		}

		/// <summary>
		/// Tests start itself first, then walks up, using the visual tree for Visual and Visual3D
		/// nodes and the logical tree for others, such as content elements. The walk stops before
		/// stopAt or at the root and returns null when no T is found.
		/// </summary>
		private static T FindVisualAncestor<T>(DependencyObject start, DependencyObject stopAt) where T : DependencyObject
		{
			while (start != null && start != stopAt)
			{
				if (start is T)
				{
					return (T)((object)start);
				}
				start = (((start is Visual) || (start is Visual3D)) ? VisualTreeHelper.GetParent(start) : LogicalTreeHelper.GetParent(start));
			}
			return default(T);
		}

		/// <summary>
		/// The returned handler carries the key selector and edit action in a scope object tied to
		/// this control.
		/// </summary>
		private Action<DataGridCellEditEndingEventArgs> CreateCellEditHandler<T>(Func<T, long> keySelector, Action<T, List<long>, DataGridCellEditEndingEventArgs> editAction) where T : class
		{
			NetworkBrowserControl.EditHandlerScope<T> scope = new NetworkBrowserControl.EditHandlerScope<T>();
			scope.editAction = editAction;
			scope.owner = this;
			scope.keySelector = keySelector;
			return new Action<DataGridCellEditEndingEventArgs>(scope.ApplyEdit);
		}

		private Action<DataGridCellEditEndingEventArgs> CreateRoadCellEditHandler(Action<LinkModel, List<long>, DataGridCellEditEndingEventArgs> editAction)
		{
			return this.CreateCellEditHandler<LinkModel>((NetworkBrowserControl.DelegateCache.LinkKeyA ?? (NetworkBrowserControl.DelegateCache.LinkKeyA = new Func<LinkModel, long>(NetworkBrowserControl.DelegateCache.Instance.GetLinkId))), editAction);
		}


		/// <summary>
		/// Measures each text that passes the filter with the grid's typeface and DPI and returns
		/// the widest. DefaultIfEmpty makes an empty input return 0.0 instead of letting Max throw.
		/// </summary>
		private double MeasureTextWidth(IEnumerable<string> texts)
		{
			checked
			{
				double result;
				NetworkBrowserControl.TextWidthMeasurer measurer = new NetworkBrowserControl.TextWidthMeasurer();
				measurer.owner = this;
				measurer.typeface = new Typeface(this.ItemsGrid.FontFamily, this.ItemsGrid.FontStyle, this.ItemsGrid.FontWeight, this.ItemsGrid.FontStretch);
				measurer.pixelsPerDip = VisualTreeHelper.GetDpi(this.ItemsGrid).PixelsPerDip;
				result = Enumerable.Max(Enumerable.DefaultIfEmpty<double>(Enumerable.Select<string, double>(Enumerable.Where<string>(texts, NetworkBrowserControl.DelegateCache.TextFilterA ?? (NetworkBrowserControl.DelegateCache.TextFilterA = new Func<string, bool>(NetworkBrowserControl.DelegateCache.Instance.IsNotEmpty))), new Func<string, double>(measurer.MeasureWidth)), 0.0));
				return result;
			}
		}

		/// <summary>
		/// Returns 1 only when a network is loaded and its ShortDistanceUnit is 1; a missing
		/// network gives 0.
		/// </summary>
		private int GetDistanceUnitIndex()
		{
			VHelper.VISSIMNetwork network = this.network;
			int result;
			if (network != null && network.ShortDistanceUnit == 1)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		private string GetDistanceUnitLabel()
		{
			return UnitConverter.ShortDistanceLabel(this.GetDistanceUnitIndex());
		}

		/// <summary>
		/// The factory is created on first request and reused afterwards.
		/// </summary>
		private NetworkBrowserControl.ContextMenuFactory GetContextMenuFactory()
		{
			return this.contextMenuFactory ?? (this.contextMenuFactory = new NetworkBrowserControl.ContextMenuFactory(new Func<int>(this.GetPrecision)));
		}


		private Style CreateRowStyle()
		{
			return GridColumnFactory2.CreateRowStyle(new Binding("Name"), null, "IntervalCell-AllButton", this.GetCellStyle(), false);
		}

		/// <summary>
		/// Despite its name, this sets read-only state: a column with no spec, or whose spec has no
		/// cell-edit-ending handling, becomes read-only.
		/// </summary>
		private void GetSelectedItems()
		{
			checked
			{
				foreach (DataGridColumn dataGridColumn in this.ItemsGrid.Columns)
				{
					ColumnSpec spec = GetSpec(dataGridColumn);
					dataGridColumn.IsReadOnly = spec == null || !spec.HasCellEditEnding();
				}
			}
		}

		/// <summary>
		/// Merges the network's link behavior types, as an id-to-name map, with the type ids the
		/// links actually use. Without a network both arguments are null.
		/// </summary>
		private IList<NetworkBrowserControl.TypeOption> GetLinkBehaviorTypeOptions()
		{
			VHelper.VISSIMNetwork network = this.network;
			Dictionary<int, string> optionDict = (network != null) ? Enumerable.ToDictionary<KeyValuePair<int, VehicleTypeMix>, int, string>(network.LinkBehaviorTypes, ((NetworkBrowserControl.DelegateCache.KeyedOrderA != null) ? NetworkBrowserControl.DelegateCache.KeyedOrderA : (NetworkBrowserControl.DelegateCache.KeyedOrderA = new Func<KeyValuePair<int, VehicleTypeMix>, int>(NetworkBrowserControl.DelegateCache.Instance.GetKey))), ((NetworkBrowserControl.DelegateCache.KeyedLabelA != null) ? NetworkBrowserControl.DelegateCache.KeyedLabelA : (NetworkBrowserControl.DelegateCache.KeyedLabelA = new Func<KeyValuePair<int, VehicleTypeMix>, string>(NetworkBrowserControl.DelegateCache.Instance.GetName)))) : null;
			VHelper.VISSIMNetwork network2 = this.network;
			IEnumerable<int> optionTypes = (network2 != null) ? Enumerable.Select<LinkModel, int>(network2.LinkConnectorsDict.Values, ((NetworkBrowserControl.DelegateCache.LinkOrderA != null) ? NetworkBrowserControl.DelegateCache.LinkOrderA : (NetworkBrowserControl.DelegateCache.LinkOrderA = new Func<LinkModel, int>(NetworkBrowserControl.DelegateCache.Instance.GetBehaviorTypeId)))) : null;
			return MergeTypeOptions(optionDict, optionTypes);
		}

		/// <summary>
		/// Same merge for display types and the display type ids used by links.
		/// </summary>
		private IList<NetworkBrowserControl.TypeOption> GetDisplayTypeOptions()
		{
			VHelper.VISSIMNetwork network = this.network;
			Dictionary<int, string> optionDict = (network != null) ? Enumerable.ToDictionary<KeyValuePair<int, DisplayStyle>, int, string>(network.DisplayTypes, ((NetworkBrowserControl.DelegateCache.KeyedOrderB != null) ? NetworkBrowserControl.DelegateCache.KeyedOrderB : (NetworkBrowserControl.DelegateCache.KeyedOrderB = new Func<KeyValuePair<int, DisplayStyle>, int>(NetworkBrowserControl.DelegateCache.Instance.GetKey))), ((NetworkBrowserControl.DelegateCache.KeyedLabelB != null) ? NetworkBrowserControl.DelegateCache.KeyedLabelB : (NetworkBrowserControl.DelegateCache.KeyedLabelB = new Func<KeyValuePair<int, DisplayStyle>, string>(NetworkBrowserControl.DelegateCache.Instance.GetName)))) : null;
			VHelper.VISSIMNetwork network2 = this.network;
			IEnumerable<int> optionTypes = (network2 != null) ? Enumerable.Select<LinkModel, int>(network2.LinkConnectorsDict.Values, ((NetworkBrowserControl.DelegateCache.LinkOrderB != null) ? NetworkBrowserControl.DelegateCache.LinkOrderB : (NetworkBrowserControl.DelegateCache.LinkOrderB = new Func<LinkModel, int>(NetworkBrowserControl.DelegateCache.Instance.GetDisplayTypeId)))) : null;
			return MergeTypeOptions(optionDict, optionTypes);
		}
	}
}
