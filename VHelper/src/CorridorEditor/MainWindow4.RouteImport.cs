/*
 * Edits the static routing of the loaded network from the main window, either by merging routing
 * decisions or by importing route rows. One handler merges listed decisions into upstream
 * decisions: each upstream route that ends shortly before a listed decision is replaced by one
 * route per route of that decision, with fractions rescaled, and then the listed decision is
 * deleted. Two apply handlers parse semicolon-separated text pasted or loaded into text boxes and
 * pass each valid row to route-building methods, while five import buttons send a chosen CSV file
 * to a loader and refresh the rule summaries. The path helpers chain shortest paths between
 * successive existing node or link/connector ids, caching segments in a dictionary the caller
 * owns, and splice each new segment onto the route built so far. Every method reads the network
 * through document.NetworkHost.GetNetwork2(), and the handlers stop when it is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VHelper;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace CorridorEditor
{
  public sealed partial class MainWindow4 : Window, IComponentConnector, IStyleConnector
  {
    /// <summary>
    /// Merges each comma-separated decision id in ParameterFirstBox into the upstream decisions
    /// whose routes end within a distance before it, read from ParameterSecondBox. When such an
    /// upstream route is found, a copy of it is made for each downstream route. The old upstream
    /// route and its end marker are then removed, and the downstream decision is deleted. The
    /// document is reloaded only if at least one merge happened.
    /// </summary>
    private void OnRemoveRoutesClick(object sender, RoutedEventArgs e)
    {
      bool flag = RandomGate.bvk(0.1);
      if (!flag)
      {
        // With no network loaded, the click does nothing and shows no message.
        bool flag2 = document.NetworkHost.GetNetwork2() == null;
        if (!flag2)
        {
          string text = string.Empty;
          string text2 = string.Empty;
          VISSIMNetwork vISSIMNetwork = document.NetworkHost.GetNetwork2();
          double num;
          // A distance that does not parse as a number ends the handler silently, before anything
          // is changed.
          if (!double.TryParse(((TextBox)ParameterSecondBox).Text.Trim(), out num))
          {
            return;
          }
          num = UnitConverter.gmm(num);
          string[] array = ((TextBox)ParameterFirstBox).Text
            .Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
          // Ids that are not integers, or that are not keys of StaticRoutingDecisions, are skipped
          // without a message.
          foreach (string text3 in array)
          {
            long num2;
            if (!long.TryParse(text3, out num2))
            {
              continue;
            }
            RoutingDecision decision = (vISSIMNetwork.StaticRoutingDecisions.ContainsKey(num2) ? vISSIMNetwork.StaticRoutingDecisions[num2] : null);
            if (decision == null)
            {
              continue;
            }
            // The search window runs from num before the decision's start up to its start, on the
            // start link only. For example, a decision at 120 with a window of 50 collects static
            // route end markers between 70 and 120.
            List<RouteEndMarker> routeEndMarkersbetweenDistance = vISSIMNetwork.GetRouteEndMarkersbetweenDistance(decision.StartLinkID, decision.StartDistance - num, decision.StartDistance, ParkingKind.Static);
            foreach (RouteEndMarker item in routeEndMarkersbetweenDistance)
            {
              // The marker's decision id is used as a direct index, so every marker returned in
              // the window must belong to a decision still present in StaticRoutingDecisions.
              RoutingDecision upstreamDecision = vISSIMNetwork.StaticRoutingDecisions[item.RouteDecisionID];
              // Only upstream decisions with the same ii1i1i1IIlll value as the downstream
              // decision are merged; markers of any other decision are left untouched.
              if (upstreamDecision.ii1i1i1IIlll != decision.ii1i1i1IIlll)
              {
                continue;
              }
              RouteSegment upstreamRoute = upstreamDecision.Routes[item.RouteID];
              // Totals each fraction key across all routes of the downstream decision. For
              // example, routes A {1: 30} and B {1: 10} give {1: 40}; these totals are the
              // denominators for rescaling below.
              SortedDictionary<int, double> sortedDictionary = new SortedDictionary<int, double>();
              foreach (KeyValuePair<long, RouteSegment> value2 in decision.Routes)
              {
                foreach (KeyValuePair<int, double> fraction in value2.Value.Fractions)
                {
                  if (sortedDictionary.ContainsKey(fraction.Key))
                  {
                    sortedDictionary[fraction.Key] += fraction.Value;
                  }
                  else
                  {
                    // Starting the total at zero and then adding gives the same result as storing
                    // the first value directly.
                    sortedDictionary[fraction.Key] = 0.0;
                    sortedDictionary[fraction.Key] += fraction.Value;
                  }
                }
              }
              // Each downstream route yields one new upstream route that reaches the downstream
              // route's end, so the upstream decision takes over the downstream split.
              foreach (KeyValuePair<long, RouteSegment> route in decision.Routes)
              {
                RouteSegment newRoute = new RouteSegment();
                newRoute.ID = upstreamDecision.tsx();
                newRoute.RouteDecisionID = upstreamDecision.ID;
                newRoute.StartLinkID = upstreamDecision.StartLinkID;
                newRoute.StartDistance = upstreamDecision.StartDistance;
                newRoute.EndLinkID = route.Value.EndLinkID;
                newRoute.VehicleClass = upstreamDecision.ii1i1i1IIlll;
                foreach (KeyValuePair<int, double> fraction2 in upstreamRoute.Fractions)
                {
                  int key = fraction2.Key;
                  // Splits the upstream flow in proportion to the downstream shares. Using the
                  // totals above with an upstream fraction of 60, A gets 60*30/40 = 45 and B gets
                  // 60*10/40 = 15, so the pair still sums to 60. Every key of the upstream route
                  // must also exist in each downstream route and in the totals.
                  newRoute.Fractions[key] = upstreamRoute.Fractions[key] * route.Value.Fractions[key] / sortedDictionary[key];
                }
                newRoute.EndDistance = route.Value.EndDistance;
                // The component chain is the upstream route's components, then the link where it
                // ended, then the downstream route's components. This joins the two paths through
                // the shared link.
                newRoute.ComponentLinkConnector.AddRange(upstreamRoute.ComponentLinkConnector);
                newRoute.ComponentLinkConnector.Add(upstreamRoute.EndLinkID);
                newRoute.ComponentLinkConnector.AddRange(route.Value.ComponentLinkConnector);
                newRoute.FullComponentList = new List<string>();
                upstreamDecision.Routes.Add(newRoute.ID, newRoute);
                // The downstream route's end marker on its end link is removed, because that route
                // disappears together with its decision.
                if (vISSIMNetwork.LinkConnectorsDict.ContainsKey(route.Value.EndLinkID))
                {
                  foreach (RouteEndMarker item2 in vISSIMNetwork.LinkConnectorsDict[route.Value.EndLinkID].upl())
                  {
                    if (item2.RouteDecisionID == decision.ID && item2.RouteID == route.Value.ID && item2.RoutingType == ParkingKind.Static)
                    {
                      vISSIMNetwork.LinkConnectorsDict[route.Value.EndLinkID].upl().Remove(item2);
                      // The loop stops right after the removal, so the enumeration never continues
                      // over the changed collection.
                      break;
                    }
                  }
                }
                // A marker for the new route is placed at the downstream route's end position, on
                // the same link, to take the place of the marker just removed.
                RouteEndMarker endMarker = new RouteEndMarker();
                endMarker.RouteDecisionID = newRoute.RouteDecisionID;
                endMarker.RouteID = newRoute.ID;
                endMarker.LinkID = newRoute.EndLinkID;
                endMarker.Distance = newRoute.EndDistance;
                if (vISSIMNetwork.LinkConnectorsDict.ContainsKey(route.Value.EndLinkID))
                {
                  vISSIMNetwork.LinkConnectorsDict[route.Value.EndLinkID].upl().Add(endMarker);
                }
              }
              // Records the replaced upstream route as "decision-route", with each entry prefixed
              // by a comma, for the summary message.
              text2 += "," + string.Format("{0}-{1}", item.RouteDecisionID, item.RouteID);
              // The downstream decision is removed on its first merge only; the ContainsKey check
              // stops later matching markers from removing it again or listing it twice. The local
              // variable still holds it for those later markers.
              if (vISSIMNetwork.StaticRoutingDecisions.ContainsKey(num2))
              {
                vISSIMNetwork.StaticRoutingDecisions.Remove(num2);
                text = text + "," + num2;
              }
              // The marker was found on the downstream decision's start link, so it is removed
              // from that link's list along with the old upstream route.
              upstreamDecision.Routes.Remove(item.RouteID);
              vISSIMNetwork.LinkConnectorsDict[decision.StartLinkID].upl().Remove(item);
            }
          }
          // text2 is non-empty only if some upstream route was replaced. Only then are the changes
          // flagged, recorded for StaticRouting, and the file reloaded.
          if (!string.IsNullOrEmpty(text2))
          {
            document.VHelperFile.HasUnsavedVISSIMChanges = true;
            document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
            MessageBox.Show(
              "Deleted Routing Decisions: " + text.Trim() + "." + Environment.NewLine + "And the corresponding Routes: " + text2.Trim() + " have been deleted. You can now save the .VHelper file and/or Overwrite the VISSIM .INPX file using the icons at the top of the VISSIM Controls dockpane. If you have any open VISSIM instances linked to this network your VISSIM edits will be lost."
              , Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            document.ReloadCurrentFile();
          }
          else
          {
            MessageBox.Show("Nothing could be deleted."
              , Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            ((AnalysisContext)document).RefreshRouting();
          }
        }
      }
    }

    /// <summary>
    /// Reads a settings file in which a line starting with LINK_COL names the columns and the next
    /// non-empty line holds the values. It returns the LN value (upper-cased, with "Connectors" as
    /// the default), the JUNCTIONID and JUNCTION values, and the two parts of FROM_ID. If several
    /// header and data pairs appear, each later pair overwrites the values set by earlier ones.
    /// </summary>
    private Tuple<string, string, string, int, int> ParseSettingsFile(string path)
    {
      bool flag = false;
      string text = "Connectors";
      StreamReader streamReader = new StreamReader(path);
      int num = 0;
      // This value is returned as the second FROM_ID part whenever no data row supplies a part
      // after a dash.
      int num2 = 99999;
      string id = string.Empty;
      string text7 = string.Empty;
      int num5 = -1;
      int num6 = -1;
      int num7 = -1;
      int num8 = -1;
      try
      {
        while (streamReader.Peek() >= 0)
        {
          string text13 = streamReader.ReadLine().Trim(' ');
          if (string.IsNullOrEmpty(text13))
          {
            continue;
          }
          if (text13.StartsWith("LINK_COL", StringComparison.CurrentCultureIgnoreCase))
          {
            // The first nine characters are skipped before splitting, so column indexes count from
            // the first name after the LINK_COL prefix and its separator.
            string[] array = text13.Substring(9).Split(new string[1] { ";" }, StringSplitOptions
              .None);
            for (int i = 0; i < array.Length; i++)
            {
              if (array[i].Trim() == "LN")
              {
                num5 = i;
              }
              else if (array[i].Trim() == "FROM_ID")
              {
                num6 = i;
              }
              else if (array[i].Trim() == "JUNCTIONID")
              {
                num7 = i;
              }
              else if (array[i].Trim() == "JUNCTION")
              {
                num8 = i;
              }
            }
            // Arms the reader so that only the very next non-empty line is read as data; lines
            // seen before any header are ignored.
            flag = true;
          }
          else
          {
            if (!flag)
            {
              continue;
            }
            // Data rows are split without the prefix, so indexes line up with the header. For
            // example, header "LINK_COL;LN;FROM_ID" and row "ramp;10-20" give "RAMP", 10 and 20.
            string[] array2 = text13.Split(new string[1] { ";" }, StringSplitOptions.None);
            if (num5 > -1 && num5 < array2.Length)
            {
              text = array2[num5].Trim().ToUpper();
            }
            // An empty LN cell, or a missing LN column whose default was cleared, falls back to
            // "Connectors".
            if (string.IsNullOrEmpty(text))
            {
              text = "Connectors";
            }
            if (num6 > -1 && num6 < array2.Length)
            {
              string text10 = array2[num6].Trim();
              if (!string.IsNullOrEmpty(text10))
              {
                string[] array3 = text10.Split(new char[1] { '-' }, StringSplitOptions.None);
                // A FROM_ID value without a dash sets only the first part, so the second keeps its
                // earlier value. Non-numeric parts make Convert throw; the finally block still
                // disposes the reader.
                num = Convert.ToInt32(array3[0]);
                if (array3.Length > 1)
                {
                  num2 = Convert.ToInt32(array3[1]);
                }
              }
            }
            if (num7 > -1 && num7 < array2.Length)
            {
              id = array2[num7].Trim();
            }
            if (num8 > -1 && num8 < array2.Length)
            {
              text7 = array2[num8].Trim();
            }
            // Disarming here means any further rows after the first data row are ignored until
            // another LINK_COL header appears.
            flag = false;
          }
        }
      }
      finally
      {
        ((IDisposable)streamReader).Dispose();
      }
      return Tuple.Create(text, id, text7, num, num2);
    }

    /// <summary>
    /// Builds a link route through the listed nodes in order. Each existing node is paired with the
    /// nearest later node that exists, and the shortest path between the two is appended. For
    /// example, with nodes 5, 7, 9 where 7 is missing, only the path from 5 to 9 is produced.
    /// </summary>
    private List<long> BuildNodeRoute(Dictionary<string, List<long>> pathCache, string[] nodeIds, List<int> firstFilter, List<int> secondFilter, string destinationNodeId, string pathOption, string
      label, int rowNumber)
    {
      List<long> list = new List<long>();
      // The filters are folded into the cache key, so lookups made with different filters never
      // share a cached path.
      string text = ((firstFilter == null) ? string.Empty : string.Join(";", firstFilter));
      string text2 = ((secondFilter == null) ? string.Empty : string.Join(";", secondFilter));
      for (int j2 = 0; j2 < nodeIds.Length - 1; j2++)
      {
        long num = Convert.ToInt64(nodeIds[j2]);
        if (!document.NetworkHost.GetNetwork2().Nodes.ContainsKey(num))
        {
          continue;
        }
        for (int k2 = j2 + 1; k2 < nodeIds.Length; k2++)
        {
          long num2 = Convert.ToInt64(nodeIds[k2]);
          if (!document.NetworkHost.GetNetwork2().Nodes.ContainsKey(num2))
          {
            continue;
          }
          // The destination flag is true only when the end node equals destinationNodeId. It is
          // part of both the key and the search.
          bool flag = num2.ToString() == destinationNodeId;
          string text3 = string.Format("{0}-{1}{2}{3}{4}{5}", num, num2, pathOption, flag, text, text2);
          List<long> list2;
          if (pathCache.ContainsKey(text3))
          {
            // A copy is taken because JoinRouteSegments may trim the segment it receives; editing
            // the cached list would corrupt later lookups.
            list2 = new List<long>(pathCache[text3]);
          }
          else
          {
            list2 = document.NetworkHost.GetNetwork2().FindShortestPathBetweenNodeBoundaries(num, num2, firstFilter, secondFilter, flag, pathOption).Path;
            // The cache also stores a copy, for the same reason: list2 itself may be trimmed when
            // it is joined.
            pathCache[text3] = new List<long>(list2);
          }
          // A pair with no path is reported and contributes nothing; the route continues from the
          // next node.
          if (list2.Count == 0)
          {
            DiagnosticReporter.Report(document.NetworkHost.GetNetwork2(), "Shortest Path - " + label, $"Could not find a path from node {num} to {num2}. VHelper has decided to remove the transition option between {num} and {num2}.", $"Could not find a path from node {num}.");
          }
          else
          {
            // The splice runs only once the route already has content. If it fails, the problem is
            // reported, but the segment is appended anyway.
            if (list.Count > 0 && !JoinRouteSegments(list, list2))
            {
              DiagnosticReporter.Report(document.NetworkHost.GetNetwork2(), "Shortest Path - " + label, $"Could not find a path from previously determined node or connected destination to node {num2}. VHelper has decided to remove the transition option between {num} and {num2}.", $"Could not find a path from node {num}.");
            }
            list.AddRange(list2);
          }
          // Stops after the first existing later node, so each start node produces at most one
          // segment.
          break;
        }
      }
      return list;
    }

    /// <summary>
    /// Splices tail onto head in place, and may also trim tail's front. Both lists must be
    /// non-empty. It returns false only when head is not adjacent to tail and neither trimming
    /// search finds a connection; the caller appends tail afterwards.
    /// </summary>
    private bool JoinRouteSegments(List<long> head, List<long> tail)
    {
      // The shared junction element is dropped from head so that it appears only once after the
      // caller appends tail.
      if (head[head.Count - 1] == tail[0])
      {
        head.RemoveAt(head.Count - 1);
      }
      if (head.Count > 0)
      {
        long startLinkID = head[head.Count - 1];
        long endLinkID = tail[0];
        // When head's end and tail's start are not adjacent, trailing elements of head are trimmed
        // first; tail's leading elements are trimmed only if that fails.
        if (!PathUtilities.AreLinkConnectorAdjacent(document.NetworkHost.GetNetwork2(), startLinkID, endLinkID))
        {
          Tuple<bool, int> tuple = FindBackwardIndex(head, endLinkID);
          bool item = tuple.Item1;
          int item2 = tuple.Item2;
          Tuple<bool, int> tuple2 = FindForwardIndex(tail, startLinkID);
          bool item3 = tuple2.Item1;
          int item4 = tuple2.Item2;
          if (item)
          {
            // Removes the item2 elements that follow the last head element from which tail's start
            // can be reached.
            head.RemoveRange(head.Count - item2, item2);
          }
          else
          {
            if (!item3)
            {
              return false;
            }
            tail.RemoveRange(0, item4);
          }
          if (head.Count > 0 && tail.Count > 0)
          {
            startLinkID = head[head.Count - 1];
            endLinkID = tail[0];
            // Bridges any remaining gap between the new ends with the tcb result. A null result
            // leaves the two ends unbridged, and the method still returns true.
            List<long> list = document.NetworkHost.GetNetwork2().tcb(startLinkID, endLinkID);
            if (list != null)
            {
              head.AddRange(list);
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Walks path from its end and returns how many trailing elements lie after the last element
    /// with a shortest path to targetId of 1 to 11 elements. For example, in [a, b, c], if only b
    /// qualifies the result is (true, 1), and the caller drops c.
    /// </summary>
    private Tuple<bool, int> FindBackwardIndex(List<long> path, long targetId)
    {
      int num = 0;
      for (int num2 = path.Count - 1; num2 >= 0; num2--)
      {
        List<long> found = document.NetworkHost.GetNetwork2().FindShortestPathBetweenElements(path[num2], null, null, targetId, false, string.Empty, null).Path;
        if (found.Count > 0 && found.Count < 12)
        {
          // num counts the elements already passed, which equals the number of elements after
          // index num2.
          return Tuple.Create(item1: true, num);
        }
        num++;
      }
      // No element qualified, so the caller falls back to trimming the other list or reports
      // failure.
      return Tuple.Create(item1: false, 0);
    }

    /// <summary>
    /// Mirrors FindBackwardIndex from the front: it returns how many leading elements of path come
    /// before the first one reachable from sourceId. A result of (true, 0) means path's first
    /// element already qualifies.
    /// </summary>
    private Tuple<bool, int> FindForwardIndex(List<long> path, long sourceId)
    {
      int num = 0;
      for (int num2 = 0; num2 < path.Count; num2++)
      {
        List<long> found = document.NetworkHost.GetNetwork2().FindShortestPathBetweenElements(sourceId, null, null, path[num2], false, string.Empty, null).Path;
        if (found.Count > 0 && found.Count < 12)
        {
          return Tuple.Create(item1: true, num);
        }
        num++;
      }
      return Tuple.Create(item1: false, 0);
    }

    /// <summary>
    /// Same pairing scheme as BuildNodeRoute, but ids are checked against LinkConnectorsDict and
    /// searched element to element. The ends are simply concatenated, with no adjacency repair and
    /// no reporting. A pair with no path adds nothing.
    /// </summary>
    private List<long> BuildLinkConnectorRoute(Dictionary<string, List<long>> pathCache, string[] elementIds, List<int> firstFilter, List<int> secondFilter, string cacheSuffix)
    {
      List<long> list = new List<long>();
      for (int k = 0; k < elementIds.Length - 1; k++)
      {
        long num = Convert.ToInt64(elementIds[k]);
        if (!document.NetworkHost.GetNetwork2().LinkConnectorsDict.ContainsKey(num))
        {
          continue;
        }
        for (int l = k + 1; l < elementIds.Length; l++)
        {
          long num2 = Convert.ToInt64(elementIds[l]);
          if (!document.NetworkHost.GetNetwork2().LinkConnectorsDict.ContainsKey(num2))
          {
            continue;
          }
          string text = $"{num}-{num2}-{cacheSuffix}";
          // Unlike BuildNodeRoute, the cached list is used directly; this method only reads it
          // through AddRange, so the cache is not altered.
          List<long> path = (pathCache.ContainsKey(text) ? pathCache[text] : (pathCache[text] = document.NetworkHost.GetNetwork2().FindShortestPathBetweenElements(num, firstFilter, secondFilter, num2, true, string.Empty, null).Path));
          // When the previous segment ends on the element where the new one starts, the duplicate
          // is dropped from the route built so far.
          if (list.Count > 0 && path.Count > 0 && list[list.Count - 1] == path[0])
          {
            list.RemoveAt(list.Count - 1);
          }
          list.AddRange(path);
          break;
        }
      }
      return list;
    }

    /// <summary>
    /// Loads a CSV file through LoadRequiredThroughLinks. The summaries and the label animation run
    /// only when a file was chosen and the loader returned true.
    /// </summary>
    private void OnImportStage2Click(object sender, RoutedEventArgs e)
    {
      if (document.NetworkHost.GetNetwork2() != null)
      {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "Select CSV File including SourceID COL and DestinationID COL to Import";
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
        openFileDialog.FilterIndex = 0;
        openFileDialog.DefaultExt = ".csv";
        // ShowDialog returns a nullable bool, so a cancelled or closed dialog counts as false, and
        // the short-circuit keeps the loader from running.
        if (openFileDialog.ShowDialog().GetValueOrDefault() && LoadRequiredThroughLinks(openFileDialog.FileName))
        {
          RefreshRuleSummaries();
          if (base.FindResource("Anm_ImageFadeInHide") is Storyboard storyboard)
          {
            RequiredThroughLabel.BeginStoryboard(storyboard);
          }
        }
      }
      else
      {
        MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Same flow as the other import stages, with LoadLinkClosures and LinkClosureLabel.
    /// </summary>
    private void OnImportStage1Click(object sender, RoutedEventArgs e)
    {
      if (document.NetworkHost.GetNetwork2() != null)
      {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "Select CSV file with LN COL and FROM_ID COL to Import";
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
        openFileDialog.FilterIndex = 0;
        openFileDialog.DefaultExt = ".csv";
        if (openFileDialog.ShowDialog().GetValueOrDefault() && LoadLinkClosures(openFileDialog.FileName))
        {
          RefreshRuleSummaries();
          if (base.FindResource("Anm_ImageFadeInHide") is Storyboard storyboard)
          {
            LinkClosureLabel.BeginStoryboard(storyboard);
          }
        }
      }
      else
      {
        MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Same flow, with LoadRouteStartPositionOverrides and RouteStartLabel.
    /// </summary>
    private void OnImportStage3Click(object sender, RoutedEventArgs e)
    {
      if (document.NetworkHost.GetNetwork2() != null)
      {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "Select CSV File including LN_from COL to Import";
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
        openFileDialog.FilterIndex = 0;
        openFileDialog.DefaultExt = ".csv";
        if (openFileDialog.ShowDialog().GetValueOrDefault() && LoadRouteStartPositionOverrides(openFileDialog.FileName))
        {
          RefreshRuleSummaries();
          if (base.FindResource("Anm_ImageFadeInHide") is Storyboard storyboard)
          {
            RouteStartLabel.BeginStoryboard(storyboard);
          }
        }
      }
      else
      {
        MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Same flow, with LoadRoutePositionOverrides and RouteEndLabel.
    /// </summary>
    private void OnImportStage4Click(object sender, RoutedEventArgs e)
    {
      if (document.NetworkHost.GetNetwork2() != null)
      {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "Select CSV File including LN_to COL to Import";
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
        openFileDialog.FilterIndex = 0;
        openFileDialog.DefaultExt = ".csv";
        if (openFileDialog.ShowDialog().GetValueOrDefault() && LoadRoutePositionOverrides(openFileDialog.FileName))
        {
          RefreshRuleSummaries();
          if (base.FindResource("Anm_ImageFadeInHide") is Storyboard storyboard)
          {
            RouteEndLabel.BeginStoryboard(storyboard);
          }
        }
      }
      else
      {
        MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Same flow, with LoadDestinationOverrides and DestinationLabel.
    /// </summary>
    private void OnImportStage5Click(object sender, RoutedEventArgs e)
    {
      if (document.NetworkHost.GetNetwork2() != null)
      {
        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "Select CSV File with LN_to COL and FROM_ID COL";
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
        openFileDialog.FilterIndex = 0;
        openFileDialog.DefaultExt = ".csv";
        if (openFileDialog.ShowDialog().GetValueOrDefault() && LoadDestinationOverrides(openFileDialog.FileName))
        {
          RefreshRuleSummaries();
          if (base.FindResource("Anm_ImageFadeInHide") is Storyboard storyboard)
          {
            DestinationLabel.BeginStoryboard(storyboard);
          }
        }
      }
      else
      {
        MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Refuses to close while isBusy is set. With unsaved edits, Cancel keeps the window open and
    /// OK saves through SaveRules, and a failed save also keeps the window open. Every close that
    /// goes ahead then runs ReloadNetwork followed by BuildAutoGenerateSettings.
    /// </summary>
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
      if (isBusy)
      {
        e.Cancel = true;
        MessageBox.Show(this, "Cannot close this window, currently importing CSV file to add Routing Decisions and Routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return;
      }
      if (hasEditedValue)
      {
        MessageBoxResult messageBoxResult = MessageBox.Show("If you DO NOT want to save the text from the text box please use the clear button in the section before proceeding. ", Title, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
        if (messageBoxResult == MessageBoxResult.Cancel)
        {
          e.Cancel = true;
          return;
        }
        if (messageBoxResult == MessageBoxResult.OK && !SaveRules())
        {
          e.Cancel = true;
          return;
        }
      }
      ReloadNetwork();
      BuildAutoGenerateSettings();
    }

    /// <summary>
    /// Copies the whole file into ExcelPathBox, where it can be edited before OnApplyRoutesClick
    /// parses it line by line.
    /// </summary>
    private void OnBrowseRoutesFileClick(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
      openFileDialog.Title = "Select CSV File";
      openFileDialog.RestoreDirectory = true;
      openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
      openFileDialog.FilterIndex = 0;
      openFileDialog.DefaultExt = ".csv";
      if (openFileDialog.ShowDialog().GetValueOrDefault())
      {
        ExcelPathBox.Text = File.ReadAllText(openFileDialog.FileName);
      }
    }

    /// <summary>
    /// Adds routes to an existing static decision for each comma-separated source. A source reads
    /// as a link id, with optional ";classes", optional "%fraction" and an optional trailing "-".
    /// For example, "12;3%0.5-" gives link 12, classes "3", fraction 0.5 and a false flag. Ids that
    /// do not start with a number, or that name no decision, are ignored.
    /// </summary>
    private void ApplyRoutingDecision(string decisionId, string sourceList, string routeOptions, string fullComponents)
    {
      if (!DiagnosticReporter.IsNumberAtStart(decisionId))
      {
        return;
      }
      VISSIMNetwork vISSIMNetwork = document.NetworkHost.GetNetwork2();
      long num = Convert.ToInt64(decisionId);
      RoutingDecision decision = (vISSIMNetwork.StaticRoutingDecisions.ContainsKey(num) ? vISSIMNetwork.StaticRoutingDecisions[num] : null);
      if (decision == null)
      {
        return;
      }
      string[] array = sourceList.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string text in array)
      {
        bool flag = true;
        string sourceWhereClause = text.Trim();
        long laneFromID = 0L;
        string classNumbers = string.Empty;
        if (sourceWhereClause.EndsWith("-", ignoreCase: true, System.Globalization.CultureInfo.CurrentCulture))
        {
          // The trailing dash is removed first, so it cannot end up inside the fraction or class
          // text parsed below.
          sourceWhereClause = sourceWhereClause.Substring(0, sourceWhereClause.Length - 1);
          flag = false;
        }
        // Without a percent part, the fraction defaults to 1.0.
        double num2 = 1.0;
        if (sourceWhereClause.Contains("%"))
        {
          int num3 = sourceWhereClause.IndexOf('%');
          num2 = Convert.ToDouble(sourceWhereClause.Substring(num3 + 1).Trim());
          sourceWhereClause = sourceWhereClause.Substring(0, num3).Trim();
        }
        if (sourceWhereClause.Contains(";"))
        {
          // Empty parts are removed, so "12;" would leave a single part, and indexing the class
          // part would then throw; the caller's catch reports it.
          string[] array2 = sourceWhereClause.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
          laneFromID = Convert.ToInt64(array2[0].Trim());
          classNumbers = array2[1].Trim();
        }
        else
        {
          laneFromID = Convert.ToInt64(sourceWhereClause);
        }
        AddRouteFromSource(vISSIMNetwork, decision, laneFromID, classNumbers, flag, routeOptions, fullComponents, num2);
      }
    }

    /// <summary>
    /// Applies each line of ExcelPathBox as "decision;sources;routeOptions;fullComponents", where
    /// the last two fields are optional. An empty field between semicolons is dropped by the split,
    /// so the later fields move one place left.
    /// </summary>
    private void OnApplyRoutesClick(object sender, RoutedEventArgs e)
    {
      bool flag = RandomGate.bvk(0.1);
      if (!flag)
      {
        bool flag2 = document.NetworkHost.GetNetwork2() != null;
        if (!flag2)
        {
          MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }
        try
        {
          string[] array = ExcelPathBox.Text
            .Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
          foreach (string text in array)
          {
            string text2 = text.Trim();
            if (string.IsNullOrEmpty(text2))
            {
              continue;
            }
            string[] array2 = text2.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (array2.Length != 0)
            {
              array2[0] = array2[0].Trim();
            }
            if (array2.Length > 1)
            {
              array2[1] = array2[1].Trim();
            }
            if (array2.Length > 2)
            {
              array2[2] = array2[2].Trim();
            }
            if (array2.Length > 3)
            {
              array2[3] = array2[3].Trim();
            }
            // Rows without a decision id and a source list are skipped silently.
            if (array2.Length < 2 || string.IsNullOrEmpty(array2[0]) || string.IsNullOrEmpty(array2[1]))
            {
              continue;
            }
            // Converts the "Cl:" notation to the separators ApplyRoutingDecision parses. For
            // example, "12,Cl:3%Cl:0.5" becomes "12;3%0.5", which means link 12, class 3 and
            // fraction 0.5.
            string text3 = global::System.Text.RegularExpressions.Regex.Replace(array2[1], ",Cl:", ";");
            text3 = global::System.Text.RegularExpressions.Regex.Replace(text3, "%Cl:", "%");
            string[] array3 = array2[1].Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (array3.Any((string x) => x.Contains(";")))
            {
              MessageBox.Show("Please do not seperate class specific fractions with a semicolon. Use a 'Cl:' to indicate class specific allocation. There is a row of CSV data with errors in the CSV data. Please match CSV data to VISSIM Data. Error at row: " + Environment.NewLine + text2, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
              continue;
            }
            string text4 = string.Empty;
            string fullComponents = string.Empty;
            if (array2.Length > 2)
            {
              text4 = array2[2];
            }
            if (array2.Length > 3)
            {
              fullComponents = array2[3];
            }
            ApplyRoutingDecision(array2[0], text3, text4, fullComponents);
          }
          // Changes are flagged after the loop, however many rows were actually applied.
          document.VHelperFile.HasUnsavedVISSIMChanges = true;
          document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
          ((AnalysisContext)document).RefreshRouting();
        }
        catch (Exception ex)
        {
          // Any exception ends the whole batch. Rows applied before it stay applied, but the
          // change flag, edit tracker and routing refresh are skipped.
          MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    /// <summary>
    /// Copies the whole file into ExcelSheetBox for OnApplyLinkConnectorsClick to parse.
    /// </summary>
    private void OnBrowseLinkConnectorsFileClick(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
      openFileDialog.Title = "Select CSV File";
      openFileDialog.RestoreDirectory = true;
      openFileDialog.Filter = "Text V_Helper Files (*.csv)| *.csv";
      openFileDialog.FilterIndex = 0;
      openFileDialog.DefaultExt = ".csv";
      if (openFileDialog.ShowDialog().GetValueOrDefault())
      {
        ExcelSheetBox.Text = File.ReadAllText(openFileDialog.FileName);
      }
    }

    /// <summary>
    /// Applies each line of ExcelSheetBox as three required integer fields plus two optional text
    /// fields, passed to AddLinkConnectorRoute. Lines with fewer than three non-empty fields are
    /// skipped, and the split also drops empty fields here.
    /// </summary>
    private void OnApplyLinkConnectorsClick(object sender, RoutedEventArgs e)
    {
      bool flag = RandomGate.bvk(0.1);
      if (!flag)
      {
        bool flag2 = document.NetworkHost.GetNetwork2() != null;
        if (!flag2)
        {
          MessageBox.Show("Open or create a .VHelper file before trying to create new routing decisions and routes.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }
        try
        {
          string[] array = ExcelSheetBox.Text
            .Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
          foreach (string text in array)
          {
            if (string.IsNullOrEmpty(text))
            {
              continue;
            }
            string[] array2 = text.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (array2.Length != 0)
            {
              array2[0] = array2[0].Trim();
            }
            if (array2.Length > 1)
            {
              array2[1] = array2[1].Trim();
            }
            if (array2.Length > 2)
            {
              array2[2] = array2[2].Trim();
            }
            if (array2.Length > 2 && !string.IsNullOrEmpty(array2[0]) && !string.IsNullOrEmpty(array2[1]) && !string.IsNullOrEmpty(array2[2]))
            {
              string empty = string.Empty;
              string empty2 = string.Empty;
              if (array2.Length > 3)
              {
                empty = array2[3];
              }
              if (array2.Length > 4)
              {
                empty2 = array2[4];
              }
              // Convert.ToInt64 throws on a non-numeric field; the catch below shows the message,
              // and the remaining lines are not processed.
              AddLinkConnectorRoute(Convert.ToInt64(array2[0]), Convert.ToInt64(array2[1]), Convert.ToInt64(array2[2]), empty, empty2);
            }
          }
          // As in OnApplyRoutesClick, the changes are flagged and routing refreshed once, after
          // all lines have been processed.
          document.VHelperFile.HasUnsavedVISSIMChanges = true;
          document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
          ((AnalysisContext)document).RefreshRouting();
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }
  }
}
