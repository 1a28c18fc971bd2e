/*
 * Builds the map's rich tooltips and keeps the connector points a user places along each route of
 * a routing decision. A tooltip is made from a title, a description and a flat label/value array.
 * It is shown as a two-column grid, and a factory and a one-line summary are also stored for each
 * element. Connector points live in reverseRouteLinks, keyed by (routing decision ID, route ID).
 * GetSortedConnectors re-sorts that cache by distance along the route, and the classification,
 * hit-testing, toggling and lookup helpers all read through it. The file also holds thread-safe
 * add/remove for two handler fields and the one-time wiring of radio buttons, tool groups and
 * control events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using VHelper;

namespace Views
{
    // The map's option list items are the option view model (the global OptionItem is another class).
    using OptionItem = global::OptionViewModel;
    public sealed partial class NetworkMapView : UserControl
    {
        /// <summary>
        /// Gives each of the 21 tool radio buttons its tooltip. Each array is read as consecutive
        /// label/value pairs: even indexes are bold labels and odd indexes their texts. For
        /// example, the 18-element array for linkConnectorsRadio becomes 9 grid rows, and the
        /// 10-element array for conflictAreasRadio becomes 5.
        /// </summary>
        private void AssignToolTips()
        {
            this.SetToolTip(this.linkConnectorsRadio, ResourceStrings.GetString(752235653), ResourceStrings.GetString(752026888), new string[] { ResourceStrings.GetString(752026947), ResourceStrings.GetString(752028348), ResourceStrings.GetString(752028411), ResourceStrings.GetString(752028380), ResourceStrings.GetString(752028212), ResourceStrings.GetString(752028216), ResourceStrings.GetString(752028277), ResourceStrings.GetString(752028256), ResourceStrings.GetString(752028583), ResourceStrings.GetString(752028561), ResourceStrings.GetString(752028643), ResourceStrings.GetString(752028637), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752028479), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028538), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.vehicleInputsRadio, ResourceStrings.GetString(752038430), ResourceStrings.GetString(752027798), new string[] { ResourceStrings.GetString(752027685), ResourceStrings.GetString(752027678), ResourceStrings.GetString(752027749), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752027714), ResourceStrings.GetString(752028094), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752028060), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.signalHeadsRadio, ResourceStrings.GetString(752104608), ResourceStrings.GetString(752028135), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752029329), ResourceStrings.GetString(752029410), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029229), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752029288), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.stopSignsRadio, ResourceStrings.GetString(752104631), ResourceStrings.GetString(752029622), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752029447), ResourceStrings.GetString(752029526), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029518), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752028837), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.desiredSpeedRadio, ResourceStrings.GetString(752104537), ResourceStrings.GetString(752028801), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752028780), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752029063), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.reducedSpeedRadio, ResourceStrings.GetString(752104551), ResourceStrings.GetString(752029136), new string[] { ResourceStrings.GetString(752030373), ResourceStrings.GetString(752030363), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752030422), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.detectorsRadio, ResourceStrings.GetString(752104567), ResourceStrings.GetString(752030267), new string[] { ResourceStrings.GetString(752030373), ResourceStrings.GetString(752030594), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752030699), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.nodesRadio, ResourceStrings.GetString(752235657), ResourceStrings.GetString(752030518), new string[] { ResourceStrings.GetString(752029863), ResourceStrings.GetString(752029841), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029948), ResourceStrings.GetString(752029732), ResourceStrings.GetString(752029719), ResourceStrings.GetString(752029820), ResourceStrings.GetString(752029800), ResourceStrings.GetString(752029767), ResourceStrings.GetString(752030137), ResourceStrings.GetString(752030098), ResourceStrings.GetString(752030092), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752030200), ResourceStrings.GetString(752030175), ResourceStrings.GetString(752030005), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156) });
            this.SetToolTip(this.parkingLotsRadio, ResourceStrings.GetString(752104650), ResourceStrings.GetString(752029956), new string[] { ResourceStrings.GetString(752030373), ResourceStrings.GetString(752031483), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752031439), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.vehicleAttributesRadio, ResourceStrings.GetString(752104595), ResourceStrings.GetString(752031253), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752031736), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752031687), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.transitLinesRadio, ResourceStrings.GetString(752041322), ResourceStrings.GetString(752031525), new string[] { ResourceStrings.GetString(752028411), ResourceStrings.GetString(752030882), ResourceStrings.GetString(752030945), ResourceStrings.GetString(752030937), ResourceStrings.GetString(752030752), ResourceStrings.GetString(752030739), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752030729), ResourceStrings.GetString(752030805), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752031136), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752031111) });
            this.SetToolTip(this.busStopsRadio, ResourceStrings.GetString(752104661), ResourceStrings.GetString(752031201), new string[] { ResourceStrings.GetString(752030373), ResourceStrings.GetString(752032444), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752032409), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.dataCollectionRadio, ResourceStrings.GetString(752104485), ResourceStrings.GetString(752032477), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752032654), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752032726), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.travelTimeRadio, ResourceStrings.GetString(752041525), ResourceStrings.GetString(752032550), new string[] { ResourceStrings.GetString(752028411), ResourceStrings.GetString(752031911), ResourceStrings.GetString(752030945), ResourceStrings.GetString(752031877), ResourceStrings.GetString(752031956), ResourceStrings.GetString(752031937), ResourceStrings.GetString(752031782), ResourceStrings.GetString(752031762), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752031870), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752031111) });
            this.SetToolTip(this.queueCountersRadio, ResourceStrings.GetString(752104474), ResourceStrings.GetString(752031812), new string[] { ResourceStrings.GetString(752028411), ResourceStrings.GetString(752032005), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752032086), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.conflictAreasRadio, ResourceStrings.GetString(752025657), ResourceStrings.GetString(752033470), new string[] { ResourceStrings.GetString(752033352), ResourceStrings.GetString(752033702), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752033769), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752033588) });
            this.SetToolTip(this.priorityRulesRadio, ResourceStrings.GetString(752027259), ResourceStrings.GetString(752033552), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752032967), ResourceStrings.GetString(752030945), ResourceStrings.GetString(752032815), ResourceStrings.GetString(752032890), ResourceStrings.GetString(752032850), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752033187), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752033271), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752033253), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752031111) });
            this.SetToolTip(this.obstaclesRadio, ResourceStrings.GetString(752150707), ResourceStrings.GetString(752033069), new string[] { ResourceStrings.GetString(752050692), ResourceStrings.GetString(752050808), ResourceStrings.GetString(752051126), ResourceStrings.GetString(752051115), ResourceStrings.GetString(752051174), ResourceStrings.GetString(752051160), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752029719), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752051002), ResourceStrings.GetString(752050975), ResourceStrings.GetString(752029767), ResourceStrings.GetString(752030137), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752051063), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752031111) });
            this.SetToolTip(this.sectionsRadio, ResourceStrings.GetString(752151380), ResourceStrings.GetString(752051026), new string[] { ResourceStrings.GetString(752029863), ResourceStrings.GetString(752050213), ResourceStrings.GetString(752050179), ResourceStrings.GetString(752050278), ResourceStrings.GetString(752050250), ResourceStrings.GetString(752029719), ResourceStrings.GetString(752029820), ResourceStrings.GetString(752050592), ResourceStrings.GetString(752029767), ResourceStrings.GetString(752030137), ResourceStrings.GetString(752030098), ResourceStrings.GetString(752050586), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752050673), ResourceStrings.GetString(752030175), ResourceStrings.GetString(752050643), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156) });
            this.SetToolTip(this.pavementMarkingsRadio, ResourceStrings.GetString(752104701), ResourceStrings.GetString(752050477), new string[] { ResourceStrings.GetString(752029368), ResourceStrings.GetString(752051744), ResourceStrings.GetString(752029088), ResourceStrings.GetString(752027730), ResourceStrings.GetString(752029380), ResourceStrings.GetString(752029239), ResourceStrings.GetString(752029072), ResourceStrings.GetString(752029190), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752051829), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
            this.SetToolTip(this.routingDecisionsRadio, ResourceStrings.GetString(752051799), ResourceStrings.GetString(752051788), new string[] { ResourceStrings.GetString(752027685), ResourceStrings.GetString(752052161), ResourceStrings.GetString(752052006), ResourceStrings.GetString(752051985), ResourceStrings.GetString(752031782), ResourceStrings.GetString(752052070), ResourceStrings.GetString(752052041), ResourceStrings.GetString(752051366), ResourceStrings.GetString(752051335), ResourceStrings.GetString(752051453), ResourceStrings.GetString(752214226), ResourceStrings.GetString(752051409), ResourceStrings.GetString(752028419), ResourceStrings.GetString(752028156), ResourceStrings.GetString(752027831), ResourceStrings.GetString(752027833) });
        }

        /// <summary>
        /// Registers element a three ways: a factory that builds a fresh ToolTip on demand, a
        /// (title, summary) pair, and an instance set directly on a.ToolTip. Calling it again for
        /// the same element overwrites both dictionary entries because the indexer is used rather
        /// than Add.
        /// </summary>
        private void SetToolTip(FrameworkElement a, string b, string d, string[] i)
        {
            // The lambda captures b, d and i, so every factory call builds a new ToolTip from the
            // same texts instead of handing out the instance attached to a.
            this.toolTipFactories[a] = () => NetworkMapView.BuildToolTip(b, d, i);
            // Stores the title with the condensed single-string form of the pairs, not the full
            // grid.
            this.toolTipSummaries[a] = new KeyValuePair<string, string>(b, NetworkMapView.FormatToolTipLines(i));
            a.ToolTip = NetworkMapView.BuildToolTip(b, d, i);
            // 30000 ms keeps the tooltip open for 30 seconds while the pointer stays on the
            // element.
            ToolTipService.SetShowDuration(a, 30000);
        }

        /// <summary>
        /// Returns a newly built ToolTip for an element registered through SetToolTip, or null for
        /// any other element.
        /// </summary>
        private ToolTip GetToolTip(FrameworkElement a)
        {
            Func<ToolTip> b;
            return this.toolTipFactories.TryGetValue(a, out b) ? b() : null;
        }

        /// <summary>
        /// Condenses the label/value pairs into one string by picking only some of them. It always
        /// picks the pair at index 0. It adds every later pair whose label equals one marker
        /// string, then the last pair whose label contains a second marker string. Each picked pair
        /// becomes label, separator, then the value with its first character lowercased. Example:
        /// six entries, a[2] equal to the first marker and a[4] containing the second, give indexes
        /// {0, 2, 4} and three joined parts.
        /// </summary>
        private static string FormatToolTipLines(string[] a)
        {
            // Index 0 is seeded unconditionally, so the first pair is always first in the result
            // when the array has at least two entries.
            List<int> b = new List<int> { 0 };
            // Walks label indexes 2, 4, 6, … and stops before a label that has no value after it.
            for (int i = 2; i + 1 < a.Length; i += 2)
                if (a[i] == ResourceStrings.GetString(752028419))
                    b.Add(i);
            // Scans backwards from the second-to-last entry in steps of 2. The break keeps only
            // the last matching label, and that index is appended after the forward matches.
            for (int num, di = a.Length - 2; di >= 2; di -= 2)
                if (a[num = di].Contains(ResourceStrings.GetString(752027831)))
                {
                    b.Add(num);
                    break;
                }
            List<string> li = new List<string>();
            foreach (int num2 in b)
            {
                // Skips an index with no following value; this only matters for index 0 when the
                // array holds fewer than two entries.
                if (num2 + 1 < a.Length)
                {
                    string b2 = a[num2];
                    // Lowercases only the value's first character with invariant culture, so the
                    // value reads as a continuation after the label and separator.
                    char c = char.ToLowerInvariant(a[num2 + 1][0]);
                    li.Add(b2 + ResourceStrings.GetString(752235934) + c + a[num2 + 1].Substring(1));
                }
            }
            // Pieces are joined in the order they were picked: index 0, then the forward matches,
            // then the backward match.
            return string.Join(ResourceStrings.GetString(752209506), li);
        }

        /// <summary>
        /// Lays out a tooltip as a bold title, a two-column grid of label/value rows, and an
        /// optional wrapped description in dim gray. The width is capped at 460.
        /// </summary>
        private static ToolTip BuildToolTip(string a, string b, string[] d)
        {
            // The top and bottom margin of 4 separates the grid from the title above and the
            // description below.
            Grid grid = new Grid
            {
                Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
            };
            // Both columns are Auto, so the label column takes the width of the widest label and
            // the value column the width of the widest value.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            // Steps through the pairs. An odd trailing entry has no partner and gets no row.
            for (int i = 0; i + 1 < d.Length; i += 2)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });
                // The 12-unit right margin is the gap between a label and its value.
                TextBlock textBlock = new TextBlock
                {
                    Text = d[i],
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0.0, 1.0, 12.0, 1.0)
                };
                TextBlock textBlock2 = new TextBlock
                {
                    Text = d[i + 1],
                    Margin = new Thickness(0.0, 1.0, 0.0, 1.0)
                };
                // Pair index i maps to row i / 2, so indexes 4 and 5 both land in row 2.
                Grid.SetRow(textBlock, i / 2);
                Grid.SetRow(textBlock2, i / 2);
                // Only the value gets column 1; the label stays in the default column 0.
                Grid.SetColumn(textBlock2, 1);
                grid.Children.Add(textBlock);
                grid.Children.Add(textBlock2);
            }
            StackPanel stackPanel = new StackPanel
            {
                MaxWidth = 460.0
            };
            stackPanel.Children.Add(new TextBlock
            {
                Text = a,
                FontWeight = FontWeights.Bold
            });
            stackPanel.Children.Add(grid);
            // A null or empty description adds no element at all, so no blank line appears under
            // the grid.
            if (!string.IsNullOrEmpty(b))
            {
                stackPanel.Children.Add(new TextBlock
                {
                    Text = b,
                    Foreground = Brushes.DimGray,
                    TextWrapping = TextWrapping.Wrap
                });
            }
            return new ToolTip
            {
                Content = stackPanel
            };
        }

        /// <summary>
        /// Gives connector d's distance along the route, measured from the decision's start
        /// position to the route end b. It returns false when the network cannot place d on that
        /// route. The extra int result of TryLocateOnRoute is discarded.
        /// </summary>
        private bool TryGetRouteDistance(RoutingDecision a, LinkEnd b, ConnectorItem d, out double i)
        {
            return this.CurrentNetwork().TryLocateOnRoute(a.StartLinkID, a.StartDistance, b.ComponentLinkConnector, b.EndLinkID, b.EndDistance, d, out int num, out i);
        }

        /// <summary>
        /// Returns the connectors cached for (decision, route), ordered by ascending route
        /// distance. Connectors that can no longer be located on the route are dropped, and the
        /// cache entry is replaced with the cleaned, sorted list.
        /// </summary>
        private List<ConnectorItem> GetSortedConnectors(RoutingDecision a, LinkEnd b)
        {
            Tuple<long, long> key = Tuple.Create<long, long>(a.ID, b.ID);
            // A missing key or an empty list returns a new empty list and leaves the cache
            // untouched.
            if (!this.reverseRouteLinks.TryGetValue(key, out List<ConnectorItem> list) || list.Count == 0)
                return new List<ConnectorItem>();
            List<Tuple<ConnectorItem, double>> list2 = new List<Tuple<ConnectorItem, double>>();
            // Distances are computed again on every call, so the order follows the current network
            // geometry rather than the order the points were added in.
            foreach (ConnectorItem route in list)
                if (this.TryGetRouteDistance(a, b, route, out double item))
                    list2.Add(Tuple.Create(route, item));
            // OrderBy is stable, so connectors at equal distances keep their cached order.
            List<ConnectorItem> list3 = list2.OrderBy(c => c.Item2).Select(c => c.Item1).ToList<ConnectorItem>();
            this.reverseRouteLinks[key] = list3;
            // Returns a copy so callers such as ToggleRouteConnector can add or remove items
            // without changing the cached list until they write it back.
            return new List<ConnectorItem>(list3);
        }

        /// <summary>
        /// Splits the route around distance d. First is the connector at the greatest distance ≤ d,
        /// and Second is the one at the smallest distance &gt; d. Each cached path point is then
        /// sorted by those bounds into Fixed (≤ First), Trailing (≥ Second) or Candidates (strictly
        /// between). Example: connectors at 10, 40 and 70 with d = 50 give First = 40 and Second =
        /// 70; path points at 30, 55 and 80 go to Fixed, Candidates and Trailing.
        /// </summary>
        private NetworkMapView.ConnectorSelection ClassifyConnectors(RoutingDecision a, LinkEnd b, double d)
        {
            NetworkMapView.ConnectorSelection selection = new NetworkMapView.ConnectorSelection();
            // Starting the bounds at −∞ and +∞ means that with no connector on a side, that bound
            // never limits. With no connectors at all, every path point with a finite distance
            // becomes a Candidate.
            double num = double.NegativeInfinity;
            double num2 = double.PositiveInfinity;
            foreach (ConnectorItem route in this.GetSortedConnectors(a, b))
            {
                double num3;
                // Connectors that fail to locate are ignored and affect neither bound.
                if (this.TryGetRouteDistance(a, b, route, out num3))
                    if (num3 <= d && num3 > num)
                    {
                        selection.First = route;
                        num = num3;
                    }
                    else if (num3 > d && num3 < num2)
                    {
                        selection.Second = route;
                        num2 = num3;
                    }
            }
            // The path points come from GetCachedPaths and are compared against the two bounds
            // found in the loop above.
            foreach (ConnectorItem route2 in this.GetCachedPaths(a.ID, b.ID))
            {
                double num4;
                if (this.TryGetRouteDistance(a, b, route2, out num4))
                    if (num4 <= num)
                        selection.Fixed.Add(route2);
                    else if (num4 >= num2)
                        selection.Trailing.Add(route2);
                    else
                        selection.Candidates.Add(route2);
            }
            return selection;
        }

        /// <summary>
        /// Works out the route split the pointer is over. It returns null when no routing decision
        /// with a route end is selected, or when the hit object is neither an end marker nor a
        /// connector target.
        /// </summary>
        private NetworkMapView.ConnectorSelection HitTestRoute(object a, Point b)
        {
            RoutingDecision bt;
            LinkEnd bfn;
            if (!this.TryGetSelectedDecision(out bt, out bfn) || bfn == null)
                return null;
            // An end marker counts as lying past every connector: d = +∞ makes the farthest
            // connector First and leaves Second null.
            if (a is VISSIMRouteEndMarker)
                return this.ClassifyConnectors(bt, bfn, double.PositiveInfinity);
            if (!(a is NetworkMapView.ConnectorTarget))
                return null;
            // Snaps the screen point onto the route and measures its distance there.
            LinkLocation bjg = this.FindRouteSnapAt(b);
            if (!bjg.IsEmpty() && this.TryGetRouteDistance(bt, bfn, new ConnectorItem(bjg.GetLink().ID, bjg.Distance), out double num))
                return this.ClassifyConnectors(bt, bfn, num);
            // When the point does not snap or cannot be located on the route, it is classified at
            // distance 0, the route's start.
            return this.ClassifyConnectors(bt, bfn, 0.0);
        }

        /// <summary>
        /// Sets both out parameters to their defaults, then lets FindBestInsertionAside fill j, n
        /// and the result through ref parameters.
        /// </summary>
        private PathResult FindBestInsertion(RoutingDecision a, LinkEnd b, NetworkMapView.ConnectorSelection d, ConnectorItem i, out List<ConnectorItem> j, out double n)
        {
            j = default(List<ConnectorItem>);
            n = default(double);
            PathResult result = default(PathResult);
            FindBestInsertionAside(a, b, d, i, ref j, ref n, ref result);
            return result;
        }

        /// <summary>
        /// Adds a connector where the point snaps onto the selected route, or removes the connector
        /// already under the point, and reports which happened through PublishMessage. Nothing
        /// happens without a selected decision and route end, or when the point does not snap.
        /// </summary>
        private void ToggleRouteConnector(Point a)
        {
            LinkEnd bfn;
            RoutingDecision bt;
            if (!this.TryGetSelectedDecision(out bt, out bfn) || bfn == null)
                return;
            LinkLocation bjg = this.FindRouteSnapAt(a);
            if (bjg.IsEmpty())
                return;
            // Works on the sorted copy, so an early return leaves the cache unchanged.
            List<ConnectorItem> list = this.GetSortedConnectors(bt, bfn);
            ConnectorItem ib = this.FindConnectorAt(list, a);
            // Computed before branching because only the add message uses it.
            string text = this.DescribeNearestLink(bjg);
            if (ib != null)
            {
                // Removal takes precedence: a click within the hit tolerance of an existing
                // connector never adds a second one there.
                list.Remove(ib);
                this.PublishMessage(ResourceStrings.GetString(752051237) + NetworkMapView.DescribeConnectorId(this.CurrentNetwork().GetRoad(ib.GetSegmentId()), ib.GetSegmentId()) + ResourceStrings.GetString(752237291));
            }
            else
            {
                // The new connector sits on the snapped link at the snapped distance and is
                // appended unsorted; it gets its place once the list is re-sorted below.
                list.Add(new ConnectorItem(bjg.GetLink().ID, bjg.Distance));
                this.PublishMessage(ResourceStrings.GetString(752051225) + text + ResourceStrings.GetString(752051317) + bt.ID.ToString() + ResourceStrings.GetString(752231661) + bfn.ID.ToString() + ResourceStrings.GetString(752051309));
            }
            // Writing the edited list back must come before the next call, which reads the cache.
            this.reverseRouteLinks[Tuple.Create<long, long>(bt.ID, bfn.ID)] = list;
            // The return value is unused; the call is made for its side effect of re-sorting the
            // cache and dropping connectors that cannot be located, including a just-added one.
            this.GetSortedConnectors(bt, bfn);
            this.RefreshOverlay();
        }

        /// <summary>
        /// Returns the first connector in a that lies within the hit tolerance of screen point b,
        /// or null when the point has no world position. Callers pass sorted lists, so on overlap
        /// the connector nearest the route start wins.
        /// </summary>
        private ConnectorItem FindConnectorAt(IEnumerable<ConnectorItem> a, Point b)
        {
            // The hit tester carries the owner view, the world location and the tolerance into its
            // IsNearConnector predicate.
            NetworkMapView.ConnectorHitTester c = new NetworkMapView.ConnectorHitTester();
            c.Owner = this;
            if (!this.OverlayLayer.TryScreenToWorld(b, out c.Location))
            {
                return null;
            }
            // Turns an 8-pixel radius into world units: at scale 2 the tolerance is 4 units, and
            // at scale 0.5 it is 16. The 1E-09 floor keeps the division finite when the scale is
            // zero or negative.
            c.Tolerance = 8.0 / Math.Max(this.OverlayLayer.GetContentScale(), 1E-09);
            return a.FirstOrDefault(new Func<ConnectorItem, bool>(c.IsNearConnector));
        }

        /// <summary>
        /// True only when a decision and route end are selected and a cached connector lies under
        /// the point. The &amp;&amp; chain skips the lookup as soon as any part fails.
        /// </summary>
        private bool HasConnectorAt(Point a)
        {
            RoutingDecision bt;
            LinkEnd bfn;
            return this.TryGetSelectedDecision(out bt, out bfn) && bfn != null && this.FindConnectorAt(this.GetSortedConnectors(bt, bfn), a) != null;
        }

        /// <summary>
        /// Converts the sorted connectors into link locations for drawing. A null decision or route
        /// end gives an empty list.
        /// </summary>
        private List<LinkLocation> GetConnectorsOnRoute(RoutingDecision a, LinkEnd b)
        {
            List<LinkLocation> list = new List<LinkLocation>();
            if (a == null || b == null)
                return list;
            foreach (ConnectorItem route in this.GetSortedConnectors(a, b))
            {
                // Connectors whose segment ID no longer resolves to a road are skipped rather than
                // added with a null link.
                VISSIMLinkConnector linkConnector = this.CurrentNetwork().GetRoad(route.GetSegmentId());
                if (linkConnector != null)
                    list.Add(new LinkLocation(linkConnector, route.Distance, 0.0));
            }
            return list;
        }

        /// <summary>
        /// Removes cache entries whose routing decision no longer exists in the network or whose
        /// route ID is no longer among that decision's routes.
        /// </summary>
        private void PruneStaleRoutes()
        {
            // Iterates over a snapshot of the keys, because removing entries while enumerating the
            // dictionary's live key collection throws.
            foreach (Tuple<long, long> tuple in this.reverseRouteLinks.Keys.ToList<Tuple<long, long>>())
            {
                RoutingDecision bt;
                if (!this.CurrentNetwork().StaticRoutingDecisions.TryGetValue(tuple.Item1, out bt) || !bt.Routes.ContainsKey(tuple.Item2))
                    this.reverseRouteLinks.Remove(tuple);
            }
        }

        /// <summary>
        /// Maps a selection to a status message: empty for null or no selection, one message when
        /// both First and Second are set, one when only First is set, and a third for any other
        /// selected state.
        /// </summary>
        private static string DescribeRouteState(NetworkMapView.ConnectorSelection a)
        {
            if (a == null || !a.HasSelection())
            {
                return string.Empty;
            }
            if (a.First != null && a.Second != null)
            {
                return ResourceStrings.GetString(752051593);
            }
            if (a.First != null)
            {
                return ResourceStrings.GetString(752051602);
            }
            return ResourceStrings.GetString(752051642);
        }

        /// <summary>
        /// Adds a handler to changedHandler without a lock. It builds the combined delegate from
        /// the value just read and installs it only if the field still holds that value; if another
        /// thread changed it meanwhile, it retries with the newer value.
        /// </summary>
        internal void AddChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = this.changedHandler;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler, using Delegate.Remove. Removing a handler that is
        /// not present leaves the list unchanged, and removing the only handler sets the field to
        /// null.
        /// </summary>
        internal void RemoveChangedHandler(EventHandler a)
        {
            EventHandler eventHandler = this.changedHandler;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Compare-and-swap add for dismissedHandler; a concurrent change makes the loop retry on
        /// the fresh value.
        /// </summary>
        internal void AddDismissedHandler(EventHandler a)
        {
            EventHandler eventHandler = this.dismissedHandler;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.dismissedHandler, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Compare-and-swap removal for dismissedHandler, with the same behavior for missing and
        /// last handlers as RemoveChangedHandler.
        /// </summary>
        internal void RemoveDismissedHandler(EventHandler a)
        {
            EventHandler eventHandler = this.dismissedHandler;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, a);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.dismissedHandler, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Does the one-time setup: the radio-to-tool map, the four tool groups, then event
        /// subscriptions, and finally an initial RefreshToolChecks once both collections exist.
        /// </summary>
        private void InitializeBindings()
        {
            // Each radio button is listed once; a duplicate key in a collection initializer makes
            // Add throw ArgumentException. CreateItem checks descriptor types against these
            // values.
            this.radioSettings = new Dictionary<RadioButton, ButtonInfo>
            {
                {
                    this.linkConnectorsRadio,
                    ButtonInfo.LinkConnectors
                },
                {
                    this.desiredSpeedRadio,
                    ButtonInfo.DesiredSpeedDecisions
                },
                {
                    this.reducedSpeedRadio,
                    ButtonInfo.ReducedSpeedAreas
                },
                {
                    this.conflictAreasRadio,
                    ButtonInfo.ConflictAreas
                },
                {
                    this.priorityRulesRadio,
                    ButtonInfo.PriorityRules
                },
                {
                    this.stopSignsRadio,
                    ButtonInfo.StopSigns
                },
                {
                    this.signalHeadsRadio,
                    ButtonInfo.SignalHeads
                },
                {
                    this.detectorsRadio,
                    ButtonInfo.Detectors
                },
                {
                    this.vehicleInputsRadio,
                    ButtonInfo.VehicleInputs
                },
                {
                    this.routingDecisionsRadio,
                    ButtonInfo.RoutingDecisions
                },
                {
                    this.vehicleAttributesRadio,
                    ButtonInfo.VehicleAttributeDecisions
                },
                {
                    this.parkingLotsRadio,
                    ButtonInfo.ParkingLots
                },
                {
                    this.busStopsRadio,
                    ButtonInfo.BusStops
                },
                {
                    this.transitLinesRadio,
                    ButtonInfo.TransitLines
                },
                {
                    this.nodesRadio,
                    ButtonInfo.Nodes
                },
                {
                    this.dataCollectionRadio,
                    ButtonInfo.DataCollectionPoints
                },
                {
                    this.travelTimeRadio,
                    ButtonInfo.TravelTimeMeasurements
                },
                {
                    this.queueCountersRadio,
                    ButtonInfo.QueueCounters
                },
                {
                    this.sectionsRadio,
                    ButtonInfo.Sections
                },
                {
                    this.pavementMarkingsRadio,
                    ButtonInfo.PavementMarkings
                },
                {
                    this.obstaclesRadio,
                    ButtonInfo.Obstacles
                }
            };
            // Each group bundles a title with its panel, content, expand toggle, icon and pin
            // toggle; the radio buttons are read from the panel's children.
            this.layerEntries = new List<NetworkMapView.LayerEntry>
            {
                NetworkMapView.CreateToolGroup(ResourceStrings.GetString(752051683), this.firstGroupPanel, this.firstGroupContent, this.firstGroupToggle, this.firstGroupIcon, this.firstGroupPinToggle),
                NetworkMapView.CreateToolGroup(ResourceStrings.GetString(752051675), this.secondGroupPanel, this.secondGroupContent, this.secondGroupToggle, this.secondGroupIcon, this.secondGroupPinToggle),
                NetworkMapView.CreateToolGroup(ResourceStrings.GetString(752152476), this.thirdGroupPanel, this.thirdGroupContent, this.thirdGroupToggle, this.thirdGroupIcon, this.thirdGroupPinToggle),
                NetworkMapView.CreateToolGroup(ResourceStrings.GetString(752238827), this.fourthGroupPanel, this.fourthGroupContent, this.fourthGroupToggle, this.fourthGroupIcon, this.fourthGroupPinToggle)
            };
            // Connector selections are routed to OnRefreshRequested.
            this.AddConnectorSelected(new EventHandler(this.OnRefreshRequested));
            // Each popup's Closed event resets its own toggle state.
            this.itemsPopup.Closed += this.ResetToggleState;
            this.groupPopup.Closed += this.ResetOtherToggle;
            this.SizeChanged += this.OnSizeChangedUpdate;
            this.infoPanel.SizeChanged += this.OnPanelResized;
            this.legendPanel.SizeChanged += this.OnMapResized;
            this.legendPanel.IsVisibleChanged += this.OnPropertyChanged;
            this.toolPanel.IsVisibleChanged += this.OnLayerPropertyChanged;
            this.Loaded += this.OnRoutedRefresh;
            this.RefreshToolChecks();
        }

        /// <summary>
        /// Builds a tool group entry from a title and its controls. Only direct RadioButton
        /// children of b are collected, in layout order. right[0] requires at least one such child,
        /// or the indexer throws.
        /// </summary>
        private static NetworkMapView.LayerEntry CreateToolGroup(string a, Panel b, FrameworkElement d, ToggleButton i, Image j, ToggleButton n)
        {
            List<RadioButton> right = b.Children.OfType<RadioButton>().ToList<RadioButton>();
            return new NetworkMapView.LayerEntry
            {
                Filter = a,
                Overlay = b,
                Panel = d,
                Toggle = i,
                Icon = j,
                SecondToggle = n,
                RadioButtons = right,
                FirstRadio = right[0]
            };
        }

        internal void ApplyLinkSelection(IEnumerable<ItemDescriptor> a)
        {
            ApplyLinkSelectionAside(a);
        }

        /// <summary>
        /// Wraps a descriptor in an option item and records it in optionItems. The third argument
        /// is true when the descriptor's type has a radio button in radioSettings, found by a
        /// linear scan of the values.
        /// </summary>
        private OptionItem CreateItem(ItemDescriptor a, bool b)
        {
            OptionItem item = new OptionItem(a, b, this.radioSettings.ContainsValue(a.Type));
            this.optionItems.Add(item);
            return item;
        }

        /// <summary>
        /// Subscribes every item's expanded event to a single CollapseItems handler that sees the
        /// whole list.
        /// </summary>
        private static void SubscribeItems(List<OptionItem> a)
        {
            NetworkMapView.ItemSubscriber subscriber = new NetworkMapView.ItemSubscriber();
            subscriber.Items = a;
            foreach (OptionItem item in subscriber.Items)
            {
                // The handler is created on the first item and then reused, so all items share one
                // delegate bound to the same subscriber; an empty list creates none.
                item.AddExpandedHandler(subscriber.Handler ?? (subscriber.Handler = new EventHandler(subscriber.CollapseItems)));
            }
        }
    }
}
