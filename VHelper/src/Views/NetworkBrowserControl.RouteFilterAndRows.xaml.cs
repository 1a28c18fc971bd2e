/*
 * Filters routing decisions and their routes by search text and a separate filter, shows the
 * matching routes in a grid, and keeps the labels, tooltips, enabled states and hints of the
 * route-editing controls in step with what is typed and selected. The decision-list overload maps
 * each route to its decision, refilters the route view and reports counts. UpdateCountLabels
 * recomputes the totals and passes every route to the route-list overload, which recalculates the
 * buttons. Builder methods turn network and snapshot data into rows for compositions, link counts
 * (one column per start time and vehicle class), turning counts and origin-destination entries.
 * ApplyFilter sets the predicate on the current editor's view, and OnReset restores the type list
 * and then queues focus to the search box.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl : UserControl
    {
        #region Route browser decision/route analysis

        private void OnVehicleInputsLoaded(IList<VehicleInput2> a)
        {
            Dictionary<RouteChoice, VehicleInput2> om = new Dictionary<RouteChoice, VehicleInput2>();
            // Each route is mapped back to the decision that owns it, so the filter can test a
            // route together with its decision; if the same route object sits in two decisions,
            // the last one wins.
            foreach (VehicleInput2 rd in a) { foreach (RouteChoice item in rd.Routes.Values) om[item] = rd; }
            // Pending edits are cancelled before the filter changes, because WPF refuses to
            // refresh a collection view while an edit transaction is open.
            DataGridEdits.CancelEdits(CompositionGrid);
            // The filter keeps only RouteChoice items that appear in the map and pass MatchesRoute
            // with their owning decision, so routes from decisions not in the list drop out.
            DataGridSortHelper.PreserveSortOrder(CompositionGrid, () => routesViewSource.View.Filter = p => p is RouteChoice route && om.TryGetValue(route, out VehicleInput2 decision) && MatchesRoute(route, decision));
            AddColumns(om.Keys);
            // With no decisions a fixed message is shown; with one, its RoutingType and ID (for
            // example "Layer X-4"); otherwise the count, as in "3 layers".
            RoutingDecisionsHeader.Text = a.Count == 0 ? "No matching route layers." : a.Count == 1 ? $"Layer {a[0].RoutingType}-{a[0].ID}" : string.Format(CultureInfo.CurrentCulture, "{0} layers", a.Count);
            // Enumerating the view counts only the items that passed the filter just set.
            RoutesText.Text = string.Format("{0} matching route(s)", routesViewSource.View.Cast<object>().Count());
        }

        /// <summary>
        /// Returns true when the decision's own text matches and routeFilter has no active filter, or when
        /// at least one of its routes passes MatchesRoute; an empty search counts as a text match.
        /// </summary>
        private bool MatchesDecision(VehicleInput2 a) { if (a == null) return false; string s = FilterBox.Text.Trim(); bool textMatches = string.IsNullOrEmpty(s) || MatchesSearch(a, s); return textMatches && !routeFilter.HasActiveFilter() || a.Routes.Values.Any(r => MatchesRoute(r, a)); }
        /// <summary>
        /// A route must first pass routeFilter's filter, and an empty search then accepts it. If the
        /// owning decision matches the search, the route does too. When FilterExpression.Parse
        /// returns an object for the text, the decision result alone decides. Otherwise every
        /// search term must appear in the joined route fields.
        /// </summary>
        private bool MatchesRoute(RouteChoice a, VehicleInput2 b) { if (a == null || !routeFilter.PassesFilter(a)) return false; string s = FilterBox.Text.Trim(); if (string.IsNullOrEmpty(s)) return true; bool dec = b != null && MatchesSearch(b, s); if (dec || FilterExpression.Parse(s) != null) return dec; return ContainsAllTerms(string.Join(" | ", a.ID, a.Name, a.RouteDecisionID, a.RoutingType, a.VehicleClass, a.FractionsString, a.StartLinkID, a.EndLinkID, a.StartDistance, a.EndDistance, a.EndParkingLot, a.Formula, string.Join(" | ", a.FullComponentList)), s); }
        /// <summary>
        /// When FilterExpression.Parse returns an object, only the decision ID is tested against it;
        /// otherwise every term must appear in the joined decision fields.
        /// </summary>
        private static bool MatchesSearch(VehicleInput2 a, string b) { FilterExpression f = FilterExpression.Parse(b); return f != null ? f.Matches(a.ID) : ContainsAllTerms(string.Join(" | ", a.ID, a.Name, a.RoutingType, a.StartLinkID, a.StartDistance, a.VehicleClassString, a.Notes, a.GetLabel()), b); }
        private IEnumerable<RouteChoice> GetMatchingRoutes(VehicleInput2 a) { return a.Routes.Values.Where(r => MatchesRoute(r, a)); }
        /// <summary>
        /// Splits the search on spaces and requires every term to occur case-insensitively, in any
        /// order. For example, "12 truck" matches "12 | Truck lane". Text made only of spaces gives
        /// no terms, and All then returns true.
        /// </summary>
        private static bool ContainsAllTerms(string a, string b) { return b.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).All(t => a.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0); }

        private void UpdateCountLabels()
        {
            // The decision count comes from decisionsViewSource's filtered view once it exists, and from
            // GetRoutingDecisionsByKind before that.
            int decisions = decisionsViewSource == null ? GetRoutingDecisionsByKind().Count : decisionsViewSource.View.Cast<object>().Count(); var routes = GetAllRoutes();
            // Passing the route list selects the RouteChoice overload, which refreshes the edit
            // buttons for all routes.
            RoutingTypeText.Text = string.Format("{0} routing decisions", decisions); CountText.Text = string.Format("{0} loaded | {1} shown | {2} visible", GetRoutingTypeText(), decisions, routes.Count); OnVehicleInputsLoaded(routes);
        }

        /// <summary>
        /// The delete buttons' state for the added routes and decisions; moved aside
        /// (NetworkBrowserControl.Aside.cs): which routes and decisions count as added is lost.
        /// </summary>
        partial void OnVehicleInputsLoaded(IList<RouteChoice> a);


        #region Data browser helpers
        /// <summary>
        /// The rows come from the current editor's ItemsSelector delegate; an empty array is used when network
        /// is null, the delegate is missing or it returns null.
        /// </summary>
        private IEnumerable BuildItemsSource() => network != null ? GetCurrentEditor().ItemsSelector?.Invoke(this) ?? new object[0] : new object[0];



        private static string MakeColumnKey(int a, VehicleClass b) => a.ToString(CultureInfo.InvariantCulture) + " " + b;
        private static string GetCountTypeName(VehicleClass a) => a == VehicleClass.Truck ? "Truck" : a == VehicleClass.GeneralPurpose ? "GP" : a == VehicleClass.Express ? "Express" : "Total";

        private static string FormatTimeInterval(int a, IList<int> b)
        {
            int index = b.IndexOf(a);
            // The interval runs to the next start. For example, with starts [0, 900, 1800], 900
            // gives "900-1800".
            if (index >= 0 && index < b.Count - 1) return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", a, b[index + 1]);
            if (b.Count > 1)
            {
                // The last start, or a value not in the list, borrows the gap between the final
                // two starts: 1800 in the example above gives "1800-2700".
                int step = b[b.Count - 1] - b[b.Count - 2];
                return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", a, a + step);
            }
            // With a single start there is no gap to borrow, so 0 gives "0+".
            return a.ToString(CultureInfo.InvariantCulture) + "+";
        }




        private static string BuildSortKey(string a)
        {
            // Blank input sorts under "ZZ".
            if (string.IsNullOrWhiteSpace(a)) return "ZZ";
            string s = a.Trim().ToUpperInvariant();
            const string phi = "02956782410";
            const string psi = "1201120122";
            // The primary character is the first one; the secondary is the third, or the second
            // when the name has only two characters.
            char primary = s.Length > 0 ? s[0] : 'Z', secondary = s.Length > 2 ? s[2] : s.Length > 1 ? s[1] : 'Z';
            int p = phi.IndexOf(primary), z = psi.IndexOf(secondary);
            // The key is the primary's position in phi, then the secondary's position in psi, then
            // the uppercased name, with 99 for a character not found. For example, "X1Y" gives
            // "9999X1Y".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", p < 0 ? 99 : p, z < 0 ? 99 : z, s);
        }

        private TrafficCompositionRelativeFlowBrowserRow CreateRelativeFlowRow(ItemInfo parent, int vehicleTypeID, int number, System.Collections.Generic.IDictionary<int, VISSIMVehicleType> vehicleTypes)
        {
            // The value that GetCounts holds for this vehicle type becomes the desired speed
            // distribution ID; when no entry exists, the ID stays null and the display text is
            // empty.
            bool hasDrivingBehavior = parent.GetCounts().TryGetValue(vehicleTypeID, out int drivingBehaviorID);
            // A missing weight leaves RelativeFlow null rather than zero, so an absent flow can be
            // told apart from a zero one.
            bool hasFlow = parent.GetWeights().TryGetValue(vehicleTypeID, out float flow);
            return new TrafficCompositionRelativeFlowBrowserRow { CompositionID = parent.ID, Number = number, VehicleTypeID = vehicleTypeID, VehicleTypeDisplay = GetVehicleTypeDisplay(vehicleTypeID, vehicleTypes), DesiredSpeedDistributionID = hasDrivingBehavior ? drivingBehaviorID : null, DesiredSpeedDistributionDisplay = hasDrivingBehavior ? GetSpeedDistributionDisplay(drivingBehaviorID) : string.Empty, RelativeFlow = hasFlow ? flow : null };
        }

        /// <summary>
        /// The result is shown as "id: name" when the type exists with a non-blank name, and as the
        /// bare ID otherwise.
        /// </summary>
        private static string GetVehicleTypeDisplay(int id, System.Collections.Generic.IDictionary<int, VISSIMVehicleType> dict) => dict.TryGetValue(id, out VISSIMVehicleType v) && v != null && !string.IsNullOrWhiteSpace(v.Name) ? id.ToString() + ": " + v.Name : id.ToString(CultureInfo.InvariantCulture);
        private string GetSpeedDistributionDisplay(int id) => network.SpeedDistributions.TryGetValue(id, out SpeedProfile d) && d != null && !string.IsNullOrWhiteSpace(d.Name) ? id.ToString() + ": " + d.Name : id.ToString(CultureInfo.InvariantCulture);

        #endregion
        private void ApplyFilter()
        {
            // DTA matrices are not filtered here at all.
            if (currentEditorKey == NetworkObjectKind.DTAMatrices) return;
            BrowserSection vmOpt = GetCurrentEditor();
            // An editor that supplies its own Reload handles the whole step itself.
            if (vmOpt.Reload != null) { vmOpt.Reload(this); return; }
            if (itemsViewSource == null || itemsViewSource.View == null) return;   // not loaded yet — bail early
            // Edits are committed before the view filter changes, because WPF throws if a view is
            // refreshed during an edit transaction.
            DataGridEdits.CommitEdits(ItemsGrid);
            ItemsGrid.UnselectAll();

            string w = FilterBox.Text.Trim();
            bool hasFilter = !string.IsNullOrEmpty(w);

            if (currentEditorKey == NetworkObjectKind.TransitLines)
            {
                itemsViewSource.View.Filter = p => PassesTransitLineFilter(p, w);
                RefreshTransitLineCount();
                ReselectFirstMatch();
                return;
            }
            if (currentEditorKey == NetworkObjectKind.DTAPaths)
            {
                itemsViewSource.View.Filter = p => PassesDtaPathFilter(p, w);
                RefreshDtaPathCount();
                ReselectFirstMatch();
                return;
            }

            // An empty search clears the filter entirely rather than installing one that accepts
            // everything.
            itemsViewSource.View.Filter = hasFilter ? new Predicate<object>(p => MatchesFilterValue(p, w)) : null;
            ReselectFirstMatch();
        }

        private bool MatchesFilterValue(object a, string b)
        {
            FilterExpression c = FilterExpression.Parse(b);
            // When the text yields an expression, the number to test comes from the editor's IdSelector
            // delegate, or else from INumberedItem.Number; if neither exists, the code falls back
            // to term matching against DescribeRow.
            long? t = c != null ? GetCurrentEditor().IdSelector?.Invoke(a) ?? (a as INumberedItem)?.Number : null;
            return t.HasValue ? c.Matches(t.Value) : ContainsAllTerms(DescribeRow(a), b);
        }

        private void OnReset(object sender, RoutedEventArgs e)
        {
            // isSelecting stays true only while SearchBox is cleared and ResultList's source and selection are
            // reset.
            isSelecting = true;
            SearchBox.Clear();
            ResultList.ItemsSource = sourceItems;
            ResultList.SelectedItem = sourceItems.FirstOrDefault(IsMatchingSelectedType);
            isSelecting = false;
            // BeginInvoke at Input priority defers focusing the search box until work already
            // queued at higher priority has run.
            Dispatcher.BeginInvoke(FocusSearchBox, System.Windows.Threading.DispatcherPriority.Input);
        }
        #endregion
    }
}
