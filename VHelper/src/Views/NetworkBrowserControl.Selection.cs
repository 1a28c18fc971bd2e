/*
 * Lets the user browse a traffic-simulation network by object kind and keeps selections of roads,
 * routes, routing decisions, vehicle input groups and grid items in step with the shown data.
 * Public entry points like SelectRoadById, SelectItem and SelectRoute switch the current kind
 * through ApplyEditorMode, change the grids inside CreateBusyScope, defer scrolling to Loaded
 * dispatcher priority and finally call RaiseSelectionCommitted. Reloads go through LoadNetwork,
 * LoadFile, SwitchMode and RefreshSelection; while IsUpdating is true they only set
 * refreshPending. The state they share is network, document, sourceItems, currentEditorKey,
 * itemsViewSource, selectedLinkIds and selectedRoutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace Views
{
	using Route = global::RouteChoice;
	public sealed partial class NetworkBrowserControl : UserControl, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Backed by the edited field; add and remove use a compare-and-swap loop, so handlers can
		/// be attached from several threads without a lock.
		/// </summary>
		public event RoutedEventHandler ContentChanged
		{
			add
			{
				// Reads the current handler list once; each pass of the loop builds the combined
				// delegate from this snapshot.
				RoutedEventHandler routedEventHandler = edited;
				RoutedEventHandler previous;
				do
				{
					previous = routedEventHandler;
					RoutedEventHandler combined = (RoutedEventHandler)Delegate.Combine(previous, value);
					// CompareExchange stores the combined delegate only if edited still holds the
					// snapshot; it returns what was really there, so a concurrent change repeats
					// the loop with the newer value.
					routedEventHandler = Interlocked.CompareExchange(ref edited, combined, previous);
				}
				while ((object)routedEventHandler != previous);
			}
			remove
			{
				// Same loop as add, but with Delegate.Remove; removing a handler that was never
				// added leaves the list unchanged.
				RoutedEventHandler routedEventHandler = edited;
				RoutedEventHandler previous;
				do
				{
					previous = routedEventHandler;
					RoutedEventHandler combined = (RoutedEventHandler)Delegate.Remove(previous, value);
					routedEventHandler = Interlocked.CompareExchange(ref edited, combined, previous);
				}
				while ((object)routedEventHandler != previous);
			}
		}

		/// <summary>
		/// Backed by applyRequested, using the same lock-free compare-and-swap pattern as
		/// ContentChanged.
		/// </summary>
		public event RoutedEventHandler ViewChanged
		{
			add
			{
				RoutedEventHandler routedEventHandler = applyRequested;
				RoutedEventHandler previous;
				do
				{
					previous = routedEventHandler;
					RoutedEventHandler combined = (RoutedEventHandler)Delegate.Combine(previous, value);
					routedEventHandler = Interlocked.CompareExchange(ref applyRequested, combined, previous);
				}
				while ((object)routedEventHandler != previous);
			}
			remove
			{
				RoutedEventHandler routedEventHandler = applyRequested;
				RoutedEventHandler previous;
				do
				{
					previous = routedEventHandler;
					RoutedEventHandler combined = (RoutedEventHandler)Delegate.Remove(previous, value);
					routedEventHandler = Interlocked.CompareExchange(ref applyRequested, combined, previous);
				}
				while ((object)routedEventHandler != previous);
			}
		}

		/// <summary>
		/// Gets whether an update of the control is in progress.
		/// </summary>
		public bool IsUpdating()
		{
			return updating;
		}

		/// <summary>
		/// Only writes the flag; nothing else happens here, so the callers of IsUpdating decide
		/// whether to defer their work.
		/// </summary>
		private void SetUpdating(bool value)
		{
			updating = value;
		}

		/// <summary>
		/// Specifies which object kinds appear in the browser.
		/// </summary>
		public ScopeKind ActiveScope
		{
			get
			{
				return scope;
			}
			set
			{
				// Setting the same scope again returns early, which avoids a full reload of the
				// list and the grids.
				bool unchanged = scope == value;
				if (unchanged)
				{
					return;
				}
				scope = value;
				// The rebuild runs only once ResultList exists; until then only the scope is
				// stored, and a later LoadTargets uses it. The order matters: the entries and
				// currentEditorKey are set first, then the columns, contents and visibility that
				// depend on them.
				if (ResultList != null)
				{
					LoadTargets();
					ResetGridColumns();
					RefreshGridContents();
					UpdateElementVisibility();
				}
			}
		}

		public int WorkingPeriodStartTime
		{
			get
			{
				return (int)GetValue(WorkingPeriodStartTimeProperty);
			}
			set
			{
				SetValue(WorkingPeriodStartTimeProperty, value);
			}
		}

		/// <summary>
		/// Counts the versions of the data shown; incremented whenever the data is reloaded.
		/// </summary>
		public int CountDataVersion
		{
			get
			{
				return (int)GetValue(CountDataVersionProperty);
			}
			private set
			{
				SetValue(CountDataVersionProperty, value);
			}
		}

		/// <summary>
		/// Gets the currently selected object kind.
		/// </summary>
		public NetworkObjectKind GetMode()
		{
			return currentEditorKey;
		}

		/// <summary>
		/// Selects the object kind with the specified value.
		/// </summary>
		public void SelectTargetByMode(NetworkObjectKind mode)
		{
			// The filter holds the requested kind; its MatchesType compares it with each entry's
			// Type.
			SelectionFilter filter = new SelectionFilter();
			filter.Type = mode;
			// Rebuilds sourceItems first, so the lookup works on entries for the current scope. If
			// the scope has no such kind, FirstOrDefault gives null and that null goes to
			// ApplyEditorMode.
			LoadTargets();
			ApplyEditorMode(sourceItems.FirstOrDefault(filter.MatchesType));
		}

		/// <summary>
		/// Refreshes the displayed properties of all object kinds.
		/// </summary>
		public void ApplyTargets()
		{
			// sourceItems stays null until LoadTargets has run at least once.
			if (sourceItems == null)
			{
				return;
			}
			foreach (ObjectPanel item in sourceItems)
			{
				item.NotifyAllProperties();
			}
		}

		/// <summary>
		/// Gets the text of the last selected routing type.
		/// </summary>
		public string GetRoutingTypeText()
		{
			// Falls back to a localized default text while no routing type has been chosen yet.
			return lastRoutingType?.ToString() ?? LocalizedStrings.GetString(1924286433);
		}

		/// <summary>
		/// Gets the trimmed text of the first filter box.
		/// </summary>
		/// <returns>A string.</returns>
		public string GetFilterText()
		{
			return ValueBox.Text.Trim();
		}

		/// <summary>
		/// Gets the trimmed text of the second filter box.
		/// </summary>
		/// <returns>A string.</returns>
		public string GetSearchText()
		{
			return SecondValueBox.Text.Trim();
		}

		/// <summary>
		/// Gets the selected signal controller.
		/// </summary>
		public VISSIMSignalController GetSelectedSignalController()
		{
			return SectionsGrid.SelectedItem as VISSIMSignalController;
		}

		/// <summary>
		/// Gets the selected vehicle input group.
		/// </summary>
		public VehicleInputBrowserGroup GetSelectedVehicleInputGroup()
		{
			return VehicleInputsGrid.SelectedItem as VehicleInputBrowserGroup;
		}

		private TrafficCompositionBrowserRow GetSelectedCompositionRow()
		{
			return TrafficCompositionsGrid.SelectedItem as TrafficCompositionBrowserRow;
		}

		/// <summary>
		/// Gets the signal controller detail panel.
		/// </summary>
		internal SignalControllerDetailView GetInfoPanel()
		{
			return SignalControllerDetail;
		}

		/// <summary>
		/// Hides the detail panel and shows an error or warning message instead.
		/// </summary>
		internal void ShowMessage(string error, string warning)
		{
			SignalControllerDetail.ClearSelection();
			SignalControllerDetail.Visibility = Visibility.Collapsed;
			// Chooses among three texts: a fixed localized message when error is blank, error
			// wrapped in two localized parts when warning is null, otherwise the warning followed
			// by the error, each preceded by a localized part.
			MessageText.Text = string.IsNullOrWhiteSpace(error) ? LocalizedStrings.GetString(1924310517) : ((warning == null) ? (LocalizedStrings.GetString(1924310122) + error + LocalizedStrings.GetString(1924310454)) : (LocalizedStrings.GetString(1924310428) + warning + LocalizedStrings.GetString(1924552366) + error));
			MessageText.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Gets the cardinality of the current selection.
		/// </summary>
		public int GetSelectedIdCount()
		{
			return selectedLinkIds.Count;
		}

		/// <summary>
		/// Gets a copy of the current selection.
		/// </summary>
		public IList<long> GetSelectedIds()
		{
			// Returns a new list, so a caller that changes it leaves selectedLinkIds untouched.
			return selectedLinkIds.ToList();
		}

		/// <summary>
		/// Gets the road of the current selection if exactly one is selected, otherwise null.
		/// </summary>
		public RoadElement GetSingleSelectedRoad()
		{
			RoadElement road;
			// Returns null when there is no network, when zero or several ids are selected, or
			// when the single id has no road in the network.
			return (network != null && selectedLinkIds.Count == 1) ? (network.TryGetRoad(selectedLinkIds[0], out road) ? road : null) : null;
		}

		/// <summary>
		/// Gets the selected routing decision.
		/// </summary>
		public RoutingDecision GetSelectedRoutingDecision()
		{
			// Returns null outside the RoutingDecisions kind, even if that grid still holds a
			// selected item.
			return (currentEditorKey == NetworkObjectKind.RoutingDecisions) ? (RoutingDecisionsGrid.SelectedItem as RoutingDecision) : null;
		}

		/// <summary>
		/// Gets the selected routes.
		/// </summary>
		public IList<Route> GetSelectedRoutes()
		{
			return selectedRoutes.ToList();
		}

		/// <summary>
		/// Gets the selected items of the main grid that are of type <typeparamref name="T" />.
		/// </summary>
		public IList<T> GetSelectedItems<T>()
		{
			// Items of other types in the selection are skipped by OfType, so a mixed selection
			// gives only the matching part.
			return ItemsGrid.SelectedItems.OfType<T>().ToList();
		}

		public bool IsFirstFilterChecked()
		{
			return FirstFilterCheckBox.IsChecked.GetValueOrDefault();
		}

		public bool IsSecondFilterChecked()
		{
			return TravelTimeCheckBox.IsChecked.GetValueOrDefault();
		}

		public bool IsThirdFilterChecked()
		{
			return ThirdFilterCheckBox.IsChecked.GetValueOrDefault();
		}

		/// <summary>
		/// Gets all the routes of the routing decisions of the current kind.
		/// </summary>
		public IList<Route> GetAllRoutes()
		{
			// Flattens the routes of every routing decision of the current kind through
			// GetDecisionRows; without a network it returns an empty list instead of throwing.
			return (network != null) ? GetRoutingDecisionsByKind().SelectMany(GetDecisionRows).ToList() : new List<Route>();
		}

		/// <summary>
		/// Gets the selected conflict area.
		/// </summary>
		public RoadRef GetSelectedConflictArea()
		{
			return (currentEditorKey == NetworkObjectKind.ConflictAreas) ? (ItemsGrid.SelectedItem as RoadRef) : null;
		}

		/// <summary>
		/// Gets all the routes that match the applied filter text.
		/// </summary>
		public IList<Route> GetFilteredRoutes()
		{
			NetworkMatchFilter filter = new NetworkMatchFilter();
			filter.Panel = this;
			filter.Key = GetFilterText();
			// Gives an empty list when the filter text is blank, contains a certain localized
			// token, or differs from the text last applied to routeFilter; the ordinal comparison
			// is case-sensitive. Only when the typed text equals the applied text are all routes
			// matched against it.
			return (string.IsNullOrWhiteSpace(filter.Key) || filter.Key.Contains(LocalizedStrings.GetString(1924536965)) || !string.Equals(filter.Key, routeFilter.GetAppliedText(), StringComparison.Ordinal)) ? new List<Route>() : GetAllRoutes().Where(filter.Matches).ToList();
		}

		/// <summary>
		/// Selects the road with the given ID.
		/// </summary>
		/// <param name="roadID">The ID of the road to select.</param>
		/// <returns>True if successfully matched and selected, otherwise false.</returns>
		public bool SelectRoadById(long roadID)
		{
			// The context carries the looked-up road into the deferred scroll callback.
			RoadSelectContext context = new RoadSelectContext();
			context.Owner = this;
			if (network == null)
			{
				return false;
			}
			bool notFound = !network.TryGetRoad(roadID, out context.Link);
			if (!notFound)
			{
				// The selection becomes exactly this one id, so any earlier multi-selection is
				// dropped.
				selectedLinkIds.Clear();
				selectedLinkIds.Add(roadID);
				// In other kinds only the id list changes; in ConflictAreas the grid selection is
				// cleared too, so it doesn't show items that no longer fit.
				if (currentEditorKey != NetworkObjectKind.LinkConnectors)
				{
					if (currentEditorKey == NetworkObjectKind.ConflictAreas)
					{
						ClearGridSelection();
					}
					RaiseSelectionCommitted();
				}
				else
				{
					using (CreateBusyScope(false))
					{
						// If the current search hides the road, the search box is cleared and the
						// filter applied again, so the road is in the view before it is selected.
						if (itemsViewSource != null && itemsViewSource.View != null && !itemsViewSource.View.Contains(context.Link))
						{
							SearchBox.Clear();
							ApplyFilter();
						}
						ItemsGrid.SelectedItems.Clear();
						ItemsGrid.SelectedItem = context.Link;
					}
					// Scrolling waits until Loaded priority, so the grid can lay out the rows
					// after the filter change first.
					Dispatcher.BeginInvoke(new Action(context.ScrollToLink), DispatcherPriority.Loaded);
					RaiseSelectionCommitted();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Selects roads based on their IDs.
		/// </summary>
		/// <param name="roadIDs">The IDs of the roads to select.</param>
		/// <returns>True if successfully matched and selected, otherwise false.</returns>
		public bool SelectRoadIds(IEnumerable<long> roadIDs)
		{
			RoadIdsContext context = new RoadIdsContext();
			context.Owner = this;
			if (network == null || sourceItems == null)
			{
				return false;
			}
			// Duplicate ids are removed and unknown ids dropped; for example ids 4, 4 and 99 with
			// no road 99 give one road, number 4.
			context.Roads = roadIDs.Distinct().Select(context.FindRoad).Where((RoadElement road) => road != null).ToList();
			bool none = context.Roads.Count == 0;
			if (none)
			{
				return false;
			}
			// Road selection needs the NetworkObjects entry; if the current scope doesn't offer
			// it, nothing changes and false is returned.
			ObjectPanel panel = sourceItems.FirstOrDefault((ObjectPanel item) => item.Type == NetworkObjectKind.LinkConnectors);
			bool noPanel = panel == null;
			if (noPanel)
			{
				return false;
			}
			selectedLinkIds.Clear();
			// The ids are set before ApplyEditorMode, so the mode switch already sees the new road
			// selection.
			selectedLinkIds.AddRange(from road in context.Roads
				select road.ID);
			ApplyEditorMode(panel);
			using (CreateBusyScope(false))
			{
				// Every found road is added to the grid's multi-selection inside one busy scope,
				// after the old selection has been cleared.
				ItemsGrid.UnselectAll();
				foreach (RoadElement item in context.Roads)
				{
					ItemsGrid.SelectedItems.Add(item);
				}
			}
			Dispatcher.BeginInvoke(new Action(context.ScrollToFirstRoad), DispatcherPriority.Loaded);
			RaiseSelectionCommitted();
			return true;
		}

		/// <summary>
		/// Tries to select the given object, switching to the object kind it belongs to.
		/// </summary>
		/// <param name="item">A value.</param>
		/// <returns>True if fully successful, otherwise false.</returns>
		public bool SelectItem(object item)
		{
			ItemSelectContext context = new ItemSelectContext();
			context.Owner = this;
			// An unknown object or missing data returns false without changing the selection.
			if (network == null || item == null || sourceItems == null)
			{
				return false;
			}
			// The checks run in a fixed order: routing decisions and route end markers go to route
			// selection, lane assignments and roads to road selection, vehicle inputs to group
			// selection; every other object is found through its section's kind.
			RoutingDecision decision = item as RoutingDecision;
			if (decision != null)
			{
				return SelectRouteOfDecision(decision, null);
			}
			VISSIMRouteEndMarker marker = item as VISSIMRouteEndMarker;
			if (marker != null)
			{
				return SelectRoute(marker.RouteDecisionID, marker.RouteID, marker.RoutingType, true);
			}
			// A lane assignment is handled as its link; if GetLink returns null, the object is
			// tried as a road itself.
			RoadElement road = (item as LaneAssignment)?.GetLink() ?? item as RoadElement;
			if (road != null)
			{
				return SelectRoadIds(new long[1] { road.ID });
			}
			context.Entry = item as VehicleInput;
			if (context.Entry != null)
			{
				// Finds the vehicle input's key in the network dictionary; a missing entry leaves
				// a default pair with a null Value, which returns false.
				KeyValuePair<Position2, VehicleInput> entry = network.VehicleInputs.FirstOrDefault(context.MatchesEntry);
				return entry.Value != null && SelectGroupByNumber(entry.Key.Number);
			}
			// Objects that no section claims can't be shown, so false is returned.
			if (!TryGetModeOf(item, out context.Type))
			{
				return false;
			}
			ObjectPanel panel = sourceItems.FirstOrDefault(context.MatchesType);
			if (panel == null)
			{
				return false;
			}
			selectedLinkIds.Clear();
			ApplyEditorMode(panel);
			// The object is looked up in the filtered view; if the search text hides it, the
			// search is cleared and the lookup is repeated once.
			context.Item = FindViewItem(item);
			bool retry = context.Item == null && !string.IsNullOrWhiteSpace(SearchBox.Text);
			if (retry)
			{
				SearchBox.Clear();
				ApplyFilter();
				context.Item = FindViewItem(item);
			}
			if (context.Item == null)
			{
				return false;
			}
			using (CreateBusyScope(false))
			{
				ItemsGrid.UnselectAll();
				ItemsGrid.SelectedItem = context.Item;
			}
			Dispatcher.BeginInvoke(new Action(context.ScrollToItem), DispatcherPriority.Loaded);
			RaiseSelectionCommitted();
			return true;
		}

		/// <summary>
		/// Finds the object in the current view that matches the given value.
		/// </summary>
		/// <param name="item">A value.</param>
		/// <returns>An <see cref="T:System.Object" /> or null.</returns>
		private object FindViewItem(object item)
		{
			ReferenceMatcher matcher = new ReferenceMatcher();
			matcher.Reference = item;
			// Without a binder or view there is nothing to search, so null is returned; otherwise
			// the first view item that ReferenceMatcher accepts for the given object is returned.
			return (itemsViewSource != null && itemsViewSource.View != null) ? itemsViewSource.View.Cast<object>().FirstOrDefault(matcher.MatchesReference) : null;
		}

		/// <summary>
		/// Tries to infer the object kind of a value.
		/// </summary>
		/// <param name="item">A value.</param>
		/// <param name="mode">The matching object kind.</param>
		private static bool TryGetModeOf(object item, out NetworkObjectKind mode)
		{
			ConnectorLookup lookup = new ConnectorLookup();
			lookup.target = item;
			BrowserSection section = Sections.FirstOrDefault(lookup.MatchesTarget);
			// When no section matches, mode is set to NetworkObjects only to fill the out
			// parameter; the false return tells the caller to ignore it.
			mode = ((section != null) ? section.Kind : NetworkObjectKind.LinkConnectors);
			return section != null;
		}

		/// <summary>
		/// Clears the current selection.
		/// </summary>
		public void ClearModeSelection()
		{
			selectedLinkIds.Clear();
			// The grid is cleared only where it holds the selection itself: the road and
			// conflict-area kinds, or when another kind has an active selection.
			if (currentEditorKey == NetworkObjectKind.LinkConnectors || currentEditorKey == NetworkObjectKind.ConflictAreas || HasActiveSelection())
			{
				ClearGridSelection();
			}
			RaiseSelectionCommitted();
		}

		/// <summary>
		/// Clears all selections in the main grid.
		/// </summary>
		private void ClearGridSelection()
		{
			using (CreateBusyScope(true))
			{
				ItemsGrid.UnselectAll();
			}
		}

		/// <summary>
		/// Clears the routing decision selection and the route selection.
		/// </summary>
		public void ClearRouteSelection()
		{
			RoutingDecisionsGrid.UnselectAll();
			// Routes are only cleared when there are any, so no route events are raised for an
			// empty selection.
			if (selectedRoutes.Count > 0)
			{
				ClearRoutes();
			}
		}

		/// <summary>
		/// Clears the current route selection.
		/// </summary>
		public void ClearRoutes()
		{
			selectedRoutes.Clear();
			using (CreateBusyScope(false))
			{
				// CompositionGrid is emptied inside a busy scope before the route grid is
				// refreshed and both events are raised.
				CompositionGrid.UnselectAll();
			}
			RefreshRouteGrid();
			RaiseRoutingSelectionChanged();
			RaiseSelectionCommitted();
		}

		/// <summary>
		/// Selects a route based on the given info.
		/// </summary>
		/// <param name="routeDecisionID">The routing decision ID.</param>
		/// <param name="routeID">The route ID.</param>
		/// <param name="routingType">The routing type.</param>
		/// <param name="routeDecisionEndMarker">If true, the route is selected among the routing decisions.</param>
		/// <returns>True if the route is selected, otherwise false.</returns>
		public bool SelectRoute(long routeDecisionID, long routeID, ZoneType routingType, bool routeDecisionEndMarker)
		{
			RouteSelectContext context = new RouteSelectContext();
			context.decisionId = routeDecisionID;
			context.routingType = routingType;
			context.owner = this;
			// The decision must match both the id and the routing type, since
			// GetAllRoutingDecisions covers decisions of every type.
			RoutingDecision decision = GetAllRoutingDecisions().FirstOrDefault(context.MatchesDecision);
			Route route = null;
			if (decision == null || !decision.Routes.TryGetValue(routeID, out route))
			{
				return false;
			}
			// End markers and the RoutingDecisions kind select the route through its decision in
			// the decision grid; otherwise only the route list and the routing type box change.
			bool viaDecision = routeDecisionEndMarker || currentEditorKey == NetworkObjectKind.RoutingDecisions;
			if (viaDecision)
			{
				return SelectRouteOfDecision(decision, route);
			}
			lastRoutingType = context.routingType;
			// The flag is set around the assignment, so the selection handler of the box knows
			// this change comes from code. First throws InvalidOperationException if no option
			// matches the routing type.
			suppressRoutingChange = true;
			RoutingTypeSelector.SelectedItem = filterOptions.First(context.MatchesRoutingType);
			suppressRoutingChange = false;
			selectedRoutes.Clear();
			selectedRoutes.Add(route);
			RaiseRoutingSelectionChanged();
			RaiseSelectionCommitted();
			return true;
		}

		/// <summary>
		/// Shows the routing decisions and selects the given decision and route.
		/// </summary>
		private bool SelectRouteOfDecision(RoutingDecision decision, Route route)
		{
			// The scope holds the decision in stop and the route, which may be null, in decision;
			// its methods are used as predicates and as the deferred scroll callback.
			DecisionRowScope scope = new DecisionRowScope();
			scope.stop = decision;
			scope.owner = this;
			scope.decision = route;
			if (network == null || sourceItems == null || scope.stop == null)
			{
				return false;
			}
			ObjectPanel panel = sourceItems.FirstOrDefault((ObjectPanel item) => item.Type == NetworkObjectKind.RoutingDecisions);
			if (panel == null)
			{
				return false;
			}
			selectedLinkIds.Clear();
			ApplyEditorMode(panel);
			lastRoutingType = scope.stop.RoutingType;
			suppressRoutingChange = true;
			try
			{
				// Sets the routing type box to the decision's type; the finally block resets the
				// suppression flag even if First throws because no option matches.
				RoutingTypeSelector.SelectedItem = filterOptions.First(scope.MatchesStopRoutingType);
			}
			finally
			{
				suppressRoutingChange = false;
			}
			// An active route filter is cleared when it would hide the target: when no route is
			// given, if none of the decision's routes satisfy MatchesDecisionNode; when a route is
			// given, if routeFilter rejects it.
			if (routeFilter.HasActiveFilter() && ((scope.decision == null) ? (!scope.stop.Routes.Values.Any(scope.MatchesDecisionNode)) : (!routeFilter.PassesFilter(scope.decision))))
			{
				routeFilter.ClearFilter();
			}
			ReloadRoutingDecisions(false, scope.stop, scope.decision);
			// Checks afterwards that ReloadRoutingDecisions really selected the decision and, if given, the
			// route; if not, false is returned and nothing is scrolled.
			if (RoutingDecisionsGrid.SelectedItem != scope.stop || (scope.decision != null && !CompositionGrid.SelectedItems.Contains(scope.decision)))
			{
				return false;
			}
			Dispatcher.BeginInvoke(new Action(scope.ScrollToSelectedRows), DispatcherPriority.Loaded);
			return true;
		}

		/// <summary>
		/// Resets the route selection to all routing decisions.
		/// </summary>
		public void ResetRouteSelection()
		{
			// Passes null to OnVehicleInputsLoaded.
			OnVehicleInputsLoaded((IList<Route>)null);
		}

		/// <summary>
		/// Refreshes the grids of the current object kind while keeping the selection.
		/// </summary>
		public void RefreshSelection()
		{
			// The object counts are updated first, even when the reload itself is deferred.
			DetachTargetHandlers();
			if (IsUpdating())
			{
				// During an update only refreshPending is set; the reload of the grids is left for
				// later.
				refreshPending = true;
				return;
			}
			// Pending cell edits are cancelled in four grids before their data is reloaded.
			DataGridEdits.CancelEdits(ItemsGrid);
			DataGridEdits.CancelEdits(PriorityGrid);
			DataGridEdits.CancelEdits(VehicleInputsGrid);
			DataGridEdits.CancelEdits(VehicleIntervalsGrid);
			if (currentEditorKey == NetworkObjectKind.VehicleInputs)
			{
				ReloadVehicleInputs(true);
				refreshPending = false;
				return;
			}
			if (currentEditorKey == NetworkObjectKind.TrafficCompositions)
			{
				ReloadCompositions(true);
				refreshPending = false;
				return;
			}
			// Roads that were replaced in the network are restored by id, because the old road
			// objects no longer equal the new ones.
			if (currentEditorKey == NetworkObjectKind.LinkConnectors && HasLinkConnectorChanges())
			{
				RestoreRoadSelection();
			}
			else if (HasActiveSelection() && HasTargetSetChanged())
			{
				RestoreSelection();
			}
			else
			{
				if (itemsViewSource != null && itemsViewSource.View != null)
				{
					// If nothing changed, the view is only refreshed, keeping the selection, and
					// then ReselectFirstMatch runs.
					RefreshViewKeepingSelection(itemsViewSource.View);
					ReselectFirstMatch();
				}
				if (currentEditorKey == NetworkObjectKind.LinkConnectors)
				{
					UpdateLaneGrid();
				}
				refreshPending = false;
			}
		}

		/// <summary>
		/// Refreshes the view and restores the user selection.
		/// </summary>
		/// <param name="view">The view to refresh.</param>
		private void RefreshViewKeepingSelection(ICollectionView view)
		{
			List<object> list = ItemsGrid.SelectedItems.Cast<object>().ToList();
			// With zero or one selected item a plain refresh is used and the selection is left to
			// the grid.
			if (list.Count < 2)
			{
				view.Refresh();
				return;
			}
			using (CreateBusyScope(false))
			{
				view.Refresh();
				// If the refresh lost items, the selection is rebuilt from the saved list, keeping
				// only those still in the view.
				if (ItemsGrid.SelectedItems.Count != list.Count)
				{
					ItemsGrid.SelectedItems.Clear();
					foreach (object item in list.Where((object selected) => view.Contains(selected)))
					{
						ItemsGrid.SelectedItems.Add(item);
					}
				}
			}
			// Example: three items were selected and one is now filtered out; two are added back,
			// 2 is not 3, so OnScopeSelectionChanged is called directly to pass on the smaller
			// selection.
			if (ItemsGrid.SelectedItems.Count != list.Count)
			{
				OnScopeSelectionChanged(ItemsGrid, null);
			}
		}

		/// <summary>
		/// Gets whether the displayed roads differ from the roads of the network.
		/// </summary>
		private bool HasLinkConnectorChanges()
		{
			ICollection<RoadElement> collection = itemsViewSource?.Source as ICollection<RoadElement>;
			// True when the count differs from LinkConnectorsDict or any shown road's id is
			// missing or maps to another instance; for example 10 shown against 11 in the network
			// is true at once.
			return collection != null && network != null && (collection.Count != network.LinkConnectorsDict.Count || collection.Any((RoadElement road) => { RoadElement current = null; return !network.TryGetRoad(road.ID, out current) || road != current; }));
		}

		/// <summary>
		/// Gets whether the displayed objects differ from the objects of the current kind.
		/// </summary>
		private bool HasTargetSetChanged()
		{
			// Without a binder source or a network, no change is reported and the ordinary refresh
			// path is used.
			List<object> list = (itemsViewSource?.Source as IEnumerable)?.Cast<object>().ToList();
			if (list == null || network == null)
			{
				return false;
			}
			List<object> list2 = GetActiveSelectionItems().ToList();
			// Compares the shown objects with GetActiveSelectionItems by count and by set
			// equality, so a different order alone counts as no change.
			return list.Count != list2.Count || !new HashSet<object>(list2).SetEquals(list);
		}

		/// <summary>
		/// Reloads the grid contents while keeping the selected objects.
		/// </summary>
		private void RestoreSelection()
		{
			// The selected objects are saved before RefreshGridContents replaces the grid items.
			HashSet<object> hashSet = new HashSet<object>(ItemsGrid.SelectedItems.Cast<object>());
			using (CreateBusyScope(false))
			{
				RefreshGridContents();
				// Items are copied with ToList before the loop, so adding to SelectedItems doesn't
				// change the collection being looped over.
				foreach (object item in ItemsGrid.Items.Cast<object>().ToList())
				{
					if (hashSet.Contains(item))
					{
						ItemsGrid.SelectedItems.Add(item);
					}
				}
			}
			RaiseSelectionCommitted();
		}

		/// <summary>
		/// Reloads the grid contents while keeping the selected roads by their IDs.
		/// </summary>
		private void RestoreRoadSelection()
		{
			// Selected roads are saved by id, since after a reload the grid may hold new road
			// objects with the same ids.
			HashSet<long> hashSet = new HashSet<long>(ItemsGrid.SelectedItems.OfType<RoadElement>().Select((RoadElement road) => road.ID));
			using (CreateBusyScope(false))
			{
				RefreshGridContents();
				foreach (RoadElement item in ItemsGrid.Items.OfType<RoadElement>())
				{
					if (hashSet.Contains(item.ID))
					{
						ItemsGrid.SelectedItems.Add(item);
					}
				}
			}
			RaiseSelectionCommitted();
		}

		/// <summary>
		/// Reloads an object kind; if it is the current one, its grids are refreshed.
		/// </summary>
		public void SwitchMode(NetworkObjectKind mode)
		{
			LoadTargets();
			// The kind is reloaded even when it isn't current; only the current kind refreshes its
			// grids.
			BrowserSection section = GetEditor(mode);
			bool isCurrent = currentEditorKey == mode;
			if (isCurrent && IsUpdating())
			{
				refreshPending = true;
			}
			else if (isCurrent)
			{
				// The section's Reload comes first, then its Reset; without either
				// the columns and contents are rebuilt.
				if (section.Reload != null)
				{
					section.Reload(this);
				}
				else if (section.Reset != null)
				{
					section.Reset(this);
				}
				else
				{
					ResetGridColumns();
					RefreshGridContents();
				}
				refreshPending = false;
			}
			// OnSetFlag runs in every case and is told whether the kind is the current one.
			section.OnSetFlag?.Invoke(this, isCurrent);
		}

		/// <summary>
		/// Reloads the routing decisions.
		/// </summary>
		public void ShowRoutingDecisions()
		{
			SwitchMode(NetworkObjectKind.RoutingDecisions);
		}

		/// <summary>
		/// Increments the data version.
		/// </summary>
		public void IncrementDataVersion()
		{
			CountDataVersion++;
		}

		/// <summary>
		/// Takes over a new data file and reloads the affected object kind.
		/// </summary>
		/// <param name="file">The new file, or null to keep the current one.</param>
		public void LoadFile(VHelperFile file)
		{
			IncrementDataVersion();
			// The version goes up and the rows are reset before the document changes, so the whole
			// reload uses the new version.
			ResetBrowserRows();
			if (file != null)
			{
				document = file;
			}
			// The two imported kinds reload themselves when they are current; every other current
			// kind leads to a reload of kind 15.
			int kind = ((currentEditorKey == NetworkObjectKind.ImportedTurningCounts || currentEditorKey == NetworkObjectKind.ImportedStreetLightOD) ? ((int)currentEditorKey) : 15);
			SwitchMode((NetworkObjectKind)kind);
		}

		/// <summary>
		/// Removes the selected routes that no longer belong to a routing decision.
		/// </summary>
		private void RemoveMissingRoutes()
		{
			if (selectedRoutes.Count == 0)
			{
				return;
			}
			ExcludedNodeFilter filter = new ExcludedNodeFilter();
			// filter.Excluded holds every route of the current decisions; RemoveAll with
			// IsNotExcluded drops selected routes missing from that set.
			filter.Excluded = new HashSet<Route>(GetRoutingDecisionsByKind().SelectMany((RoutingDecision decision) => decision.Routes.Values));
			bool removed = selectedRoutes.RemoveAll(filter.IsNotExcluded) > 0;
			// Both events are raised only when at least one route was removed.
			if (removed)
			{
				RaiseRoutingSelectionChanged();
				RaiseSelectionCommitted();
			}
		}

		/// <summary>
		/// Shows or collapses the busy indicator.
		/// </summary>
		/// <param name="visible">True to show the indicator, otherwise false.</param>
		public void SetBusyIndicator(bool visible)
		{
			BusyIndicator.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
		}

		/// <summary>
		/// Takes over a new network and file and resets the whole control.
		/// </summary>
		/// <param name="network">The new network.</param>
		/// <param name="file">The new file.</param>
		public void LoadNetwork(VISSIMNetwork network, VHelperFile file)
		{
			// Every selection, binder view, filter and matrix cache is reset before the new data
			// is loaded, so nothing from the old network stays in view.
			this.network = network;
			document = file;
			selectedLinkIds.Clear();
			selectedRoutes.Clear();
			itemsViewSource = null;
			decisionsViewSource = null;
			routesViewSource = null;
			signalControllerBinder.ItemsView = null;
			vehicleInputBinder.ItemsView = null;
			compositionFlowBinder.ItemsView = null;
			routeFilter.ClearFilter();
            SecondValueBox.Clear();
			transitLineFilter.ClearFilter();
			dtaPathFilter.ClearFilter();
			lastMatrixKey = null;
			lastMatrixValue = 0.0;
			matrixRows.Clear();
			zoneColumns.Clear();
			MatrixSelector.ItemsSource = null;
			MatrixGrid.Columns.Clear();
			compositionBinder.ItemsView = null;
			vehicleIntervalBinder.ItemsView = null;
			SearchBox.Clear();
			ClearItemSources();
			// Marks a refresh as pending; it stays set when IsUpdating causes RefreshGridContents
			// to be skipped below.
			refreshPending = true;
			// Entries are rebuilt before the columns and contents, because those depend on
			// currentEditorKey, which LoadTargets may change.
			LoadTargets();
			ResetGridColumns();
			if (!IsUpdating())
			{
				RefreshGridContents();
			}
			UpdateElementVisibility();
			RaiseSelectionCommitted();
		}

		/// <summary>
		/// Gets all grids that display the main objects of an object kind.
		/// </summary>
		private IEnumerable<DataGrid> GetDataGrids()
		{
			// Returns a new array on each call; TrafficCompositionsGrid and the other secondary grids
			// are not part of it.
			return new DataGrid[6] { ItemsGrid, PriorityGrid, RoutingDecisionsGrid, CompositionGrid, VehicleInputsGrid, VehicleIntervalsGrid };
		}

		/// <summary>
		/// Cancels pending edits and clears the items of all grids.
		/// </summary>
		private void ClearItemSources()
		{
			// Edits are cancelled first, so no open cell edit is left on the items that are about
			// to be removed.
			foreach (DataGrid grid in GetDataGrids())
			{
				DataGridEdits.CancelEdits(grid);
			}
			using (CreateBusyScope(true))
			{
				ItemsGrid.ItemsSource = null;
				RoutingDecisionsGrid.ItemsSource = null;
				CompositionGrid.ItemsSource = null;
				VehicleInputsGrid.ItemsSource = null;
				VehicleIntervalsGrid.ItemsSource = null;
				TrafficCompositionsGrid.ItemsSource = null;
				compositionFlowGrid.ItemsSource = null;
				SectionsGrid.ItemsSource = null;
				detailGrid.ItemsSource = null;
				// The signal controller label gets its localized default text again together with
				// the cleared sources.
				signalGroupCountText.Text = LocalizedStrings.GetString(1924310495);
				MatrixGrid.ItemsSource = null;
			}
		}

		/// <summary>
		/// Creates the list of object kinds shown in the browser.
		/// </summary>
		private void LoadTargets()
		{
			// sourceItems is replaced even when the new list is empty; in that case the current
			// kind and the list control stay as they were.
			sourceItems = GetTargetsOfScope(scope);
			if (!sourceItems.Any())
			{
				return;
			}
			// If the current kind isn't offered in this scope, the first entry's kind becomes
			// current.
			if (!sourceItems.Any(IsStopOfSelectedType))
			{
				currentEditorKey = sourceItems[0].Type;
			}
			foreach (ObjectPanel item in sourceItems)
			{
				InvokeTypeHandler(item);
				// Each entry is configured by its section and reports changes to
				// NotifyInputsChanged.
				item.AddChangedHandler(NotifyInputsChanged);
			}
			ResultList.ItemsSource = sourceItems;
			ShowSelectedInput();
		}

		/// <summary>
		/// Updates the object counts of the browser list.
		/// </summary>
		private void DetachTargetHandlers()
		{
			if (sourceItems == null)
			{
				return;
			}
			foreach (ObjectPanel item in sourceItems)
			{
				// Every entry's count is set again from GetModeCount for its kind.
				item.SetCount(GetModeCount(item.Type));
			}
			// Only the entry matched by IsSignalOfSelectedType also gets its count label updated.
			ObjectPanel panel = sourceItems.FirstOrDefault(IsSignalOfSelectedType);
			if (panel != null)
			{
				UpdateCountLabel(panel);
			}
		}

		/// <summary>
		/// Creates the entries of the object kinds within the given scope.
		/// </summary>
		/// <param name="scope">The scope to convert.</param>
		private List<ObjectPanel> GetTargetsOfScope(ScopeKind scope)
		{
			CorridorTypeMatcher matcher = new CorridorTypeMatcher();
			matcher.TypeFilter = scope;
			matcher.Owner = this;
			// Each section whose kind belongs to the scope becomes an ObjectPanel; the order of
			// Sections is kept.
			return Sections.Where(matcher.MatchesType).Select(matcher.CreateRow).ToList();
		}

		/// <summary>
		/// Creates the entries of the network object kinds with their handlers set.
		/// </summary>
		public IList<ObjectPanel> GetNetworkObjects()
		{
			// Builds new entries with the same setup as LoadTargets, but leaves the control's own
			// list and current kind untouched.
			List<ObjectPanel> list = GetTargetsOfScope(ScopeKind.NetworkObjects);
			foreach (ObjectPanel item in list)
			{
				InvokeTypeHandler(item);
				item.AddChangedHandler(NotifyInputsChanged);
			}
			return list;
		}

		/// <summary>
		/// Sets the handlers of the given entry.
		/// </summary>
		/// <param name="panel">The entry.</param>
		private static void InvokeTypeHandler(ObjectPanel panel)
		{
			// Sections without ConfigurePanel leave the entry unchanged.
			GetEditor(panel.Type).OnSelect?.Invoke(panel);
		}

		/// <summary>
		/// Sets the visibility and colour handlers of the given entry.
		/// </summary>
		/// <param name="panel">The entry.</param>
		/// <param name="key">The setting key of the colour.</param>
		/// <param name="getEnabled">Gets the entry's enabled state.</param>
		/// <param name="setEnabled">Sets the entry's enabled state.</param>
		/// <param name="defaultColor">The default colour of the entry.</param>
		private static void BindTargetProperty(ObjectPanel panel, string key, Func<bool> getEnabled, Action<bool> setEnabled, Color defaultColor)
		{
			// The closure keeps the setting key and the default colour used by the colour getter
			// and setter.
			ColorAccessorClosure closure = new ColorAccessorClosure();
			closure.Key = key;
			closure.Color = defaultColor;
			panel.SetShowObjectsAccessors(getEnabled, setEnabled);
			// No third colour accessor is set for this kind of entry.
			panel.SetObjectColorAccessors(closure.GetColor, closure.SetColor, null);
		}

		/// <summary>
		/// Sets the visibility, label and colour handlers of the given entry.
		/// </summary>
		/// <param name="panel">The entry.</param>
		/// <param name="key">The setting key.</param>
		/// <param name="getEnabled">Gets the entry's enabled state.</param>
		/// <param name="setEnabled">Sets the entry's enabled state.</param>
		/// <param name="getColor">Gets the entry's colour.</param>
		private static void BindTargetPropertyWithColorGetter(ObjectPanel panel, string key, Func<bool> getEnabled, Action<bool> setEnabled, Func<Color> getColor)
		{
			ColorBindingWithGetterContext context = new ColorBindingWithGetterContext();
			context.SettingKey = key;
			context.ColorProvider = getColor;
			// Passes six accessors: the caller's visibility pair, a flag pair and a colour pair
			// from the context, which uses the setting key and the colour provider.
			panel.SetLabelAccessors(getEnabled, setEnabled, context.GetFlag, context.SetFlag, context.GetColor, context.SetColor);
		}
	}
}
