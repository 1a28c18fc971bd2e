/*
 * Implements the main editor window's handlers for jumping from listed issues to network objects,
 * for importing and aggregating simulation run error logs, and for file, export, drag-and-drop,
 * closing and settings commands. Issue clicks try a conflict area, then a route, then a set of
 * links, and otherwise fall back to centering on the issue location and parsing an object ID out
 * of the issue text for highlighting. Run error import clears the network's run error list, parses
 * each chosen text file line by line with four regular expressions, and then appends an
 * "All_Files" summary that divides counts by the number of files chosen. Nearly every handler
 * first checks that networkProvider has a current network and does nothing, or shows a message,
 * when it has none.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
    {
        #region Private methods and event handlers

        /// <summary>
        /// Number of files chosen in the most recent run error import, failures included;
        /// AggregateRunErrors divides occurrence counts by it.
        /// </summary>
        private int importedRunFileCount;

        /// <summary>
        /// Handles a click in the issue grid. The three TrySelect helpers run in order through
        /// short-circuit OR, and the first that returns true ends the handler, so a conflict area
        /// wins over a route, and a route over links.
        /// </summary>
        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var issue = errorMessageList.GetItemsGrid().SelectedItem as ConflictIssue;

                if (issue != null)
                {
                    if (networkProvider.CurrentNetwork() != null)
                    {
                        if (this.TrySelectRouteDecision(issue) || this.TrySelectRoute(issue)
                            || this.TrySelectLinks(issue))
                        {
                            return;
                        }

                        // Fallback path: switch to the map tab and center on the issue's point; an
                        // unset (default) point means no position is known, so the map stays where
                        // it is.
                        Point location = issue.GetLocation();

                        if (location != default(Point))
                        {
                            tabControlMain.SelectedIndex = 0;
                            this.MoveNodeToPoint(location);
                        }

                        // The remaining branches pull a numeric ID out of the issue text by fixed
                        // prefixes and separators; a malformed text makes Convert.ToInt64 or the
                        // array index throw, which the catch below reports in a message box.
                        if (issue.Item.StartsWith("Valid signal head,"))
                        {
                            // With an explicit ID, e.g. Item "Valid signal head, ID=42" splits on
                            // "=" into "Valid signal head, ID" and "42", so head 42 is
                            // highlighted, but only while signal heads are shown.
                            if (issue.Item.StartsWith("Valid signal head, ID="))
                            {
                                if (VHelper.Properties.Settings.Default.ShowSignalHead)
                                {
                                    string[] itemParts = issue.Item.Split(new string[] { "=" },
                                        StringSplitOptions.RemoveEmptyEntries);

                                    long signalHeadId = Convert.ToInt64(itemParts[1].Trim());

                                    this.HighlightObject(signalHeadId, ObjectType.SignalHead, ParkingKind.Static);
                                }
                            }
                            else
                            {
                                // Without an ID in Item, the link ID is the first ", "-separated
                                // token after the first "=" in Description, e.g. "Link=17, lane 2"
                                // gives "17, lane 2" and then 17.
                                string[] descriptionParts = issue.Description.Split(new string[] { "=" },
                                    StringSplitOptions.RemoveEmptyEntries);

                                string[] idParts = descriptionParts[1].Split(new string[] { ", " },
                                    StringSplitOptions.RemoveEmptyEntries);

                                long linkId = Convert.ToInt64(idParts[0].Trim());

                                this.HighlightObject(linkId, ObjectType.Link, ParkingKind.Static);
                            }
                        }
                        else if (issue.Item.StartsWith("Invalid link,") ||
                            issue.Item.StartsWith("Invalid link end,"))
                        {
                            // Splitting on ", " puts the ID second, e.g. "Invalid link, 12" gives
                            // "Invalid link" and "12", so link 12 is highlighted.
                            string[] itemParts = issue.Item.Split(new string[] { ", " },
                                StringSplitOptions.RemoveEmptyEntries);

                            long linkId = Convert.ToInt64(itemParts[1].Trim());

                            this.HighlightObject(linkId, ObjectType.Link, ParkingKind.Static);
                        }
                        else if (issue.Item.StartsWith("Invalid lane closure,"))
                        {
                            // The whole text after the first "=" in Description is taken as the
                            // link ID, e.g. "Lane closure on link=5" gives 5.
                            var descriptionParts = issue.Description.Split(new string[] { "=" },
                                StringSplitOptions.RemoveEmptyEntries);

                            long linkId = Convert.ToInt64(descriptionParts[1].Trim());

                            this.HighlightObject(linkId, ObjectType.Link, ParkingKind.Static);
                        }
                        else if (FormatHelper.Contains(issue.Description, "Vehicle input,", StringComparison.CurrentCultureIgnoreCase)
                            || FormatHelper.Contains(issue.Description, "Schedule,", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The link ID is the first ", "-separated token after the text
                            // "Invalid link end,", e.g. "Vehicle input, 3 Invalid link end, 44,
                            // lane 1" gives " 44, lane 1" and then 44.
                            var descriptionParts = issue.Description.Split(new string[] { "Invalid link end," },
                                StringSplitOptions.RemoveEmptyEntries);

                            var idParts = descriptionParts[1].Trim().Split(new string[] { ", " },
                                StringSplitOptions.RemoveEmptyEntries);

                            long linkId = Convert.ToInt64(idParts[0].Trim());

                            this.HighlightObject(linkId, ObjectType.Link, ParkingKind.Static);
                        }
                        else if (issue.Item.StartsWith("OD flow data, Source"))
                        {
                            // The last "="-separated part of Item is used, e.g. "OD flow data,
                            // Source=12" gives 12.
                            string[] itemParts = issue.Item.Split(new string[] { "=" },
                                StringSplitOptions.RemoveEmptyEntries);

                            long linkId = Convert.ToInt64(itemParts[itemParts.Length - 1].Trim());

                            this.HighlightObject(linkId, ObjectType.Link, ParkingKind.Static);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticReporter.AppLog.Error(ex, "Error in DetailsGrid_MouseDoubleClicked");
                MessageBox.Show(this, "An error occurred in displaying the object: " + ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Selects and highlights link connectors named by a "Missing route(s)" or "Missing next
        /// link(s)" issue, and returns false for other issues or when none of the IDs exist in the
        /// network.
        /// </summary>
        private bool TrySelectLinks(ConflictIssue issue)
        {
            // Because && binds tighter than ||, this is true when Item is neither of the two
            // texts, or when the conflicting ID list is null or empty.
            bool notApplicable = issue.Item != "Missing route(s)" &&
                issue.Item != "Missing next link(s)" ||
                issue.GetConflictingIds() == null || issue.GetConflictingIds().Count == 0;

            bool selected;

            if (notApplicable)
            {
                selected = false;
            }
            else
            {
                var network = networkProvider.CurrentNetwork();

                // Duplicate IDs are collapsed and IDs with no entry in network.Links are dropped,
                // so the count below is of real, distinct links.
                var connectors = issue.GetConflictingIds().Distinct().Where(id => network.Links.ContainsKey(id)).Select(id => network.Links[id])
                    .ToList();

                if (connectors.Count == 0)
                {
                    selected = false;
                }
                else
                {
                    tabControlMain.SelectedIndex = 0;

                    // A single link is centered on the issue point; several links have the map
                    // fitted to the bounding box of all their points instead.
                    if (connectors.Count == 1)
                    {
                        this.MoveNodeToPoint(issue.GetLocation());
                    }
                    else
                    {
                        this.SetMapBounds(GeometryHelper.GetBounds(connectors.SelectMany(connector => connector.Points)));
                    }

                    detailTabs.SelectedIndex = 0;
                    // The selection manager is updated first, then the canvas's current selected
                    // visual is cleared so only the highlight of these connectors remains.
                    SelectionManager.SelectConnectors(connectors.Select(connector => connector.ID));
                    networkProvider.SetSelectedVisual(null);
                    networkProvider.Canvas.HighlightConnectors(connectors);
                    selected = true;
                }
            }

            return selected;
        }

        /// <summary>
        /// Succeeds only when the issue can be matched to a conflict area in the current network;
        /// it then centers on the issue, selects the area and shows it.
        /// </summary>
        private bool TrySelectRouteDecision(ConflictIssue issue)
        {
            ConflictArea area = issue.FindConflictArea(networkProvider.CurrentNetwork());

            if (area == null)
            {
                return false;
            }

            tabControlMain.SelectedIndex = 0;
            this.MoveNodeToPoint(issue.GetLocation());
            SelectionManager.SelectItem(area);
            ShowConflictArea(area);
            return true;
        }

        /// <summary>
        /// Selects the route named by the issue's routing type, start decision ID and route ID, and
        /// fits the map to that route. Returns false when any of the three is missing or no
        /// matching decision or route exists.
        /// </summary>
        private bool TrySelectRoute(ConflictIssue issue)
        {
            Route route;

            if (issue.RoutingType == null || issue.GetStartId() == null ||
                issue.RouteID == null)
            {
                return false;
            }

            RoutingDecision decision = null;
            var network = networkProvider.CurrentNetwork();

            // Each routing kind has its own decision dictionary keyed by start ID; any other kind
            // leaves decision null, so the method returns false.
            if (issue.RoutingType.Value == ParkingKind.Static)
            {
                network.StaticRoutingDecisions
                    .TryGetValue(issue.GetStartId().Value, out decision);
            }
            else if (issue.RoutingType.Value == ParkingKind.
                Partial)
            {
                network.PartialRoutingDecisions
                    .TryGetValue(issue.GetStartId().Value, out decision);
            }
            else if (issue.RoutingType.Value == ParkingKind.
                Parking)
            {
                network.ParkingRoutingDecisions
                    .TryGetValue(issue.GetStartId().Value, out decision);
            }

            if (decision == null || !decision.Routes.TryGetValue(issue.RouteID.Value, out route))
            {
                return false;
            }

            SelectionManager.SelectRoute(decision.ID, route.ID,
                issue.RoutingType.Value, true);

            tabControlMain.SelectedIndex = 0;
            this.SetMapBounds(networkProvider.CurrentNetwork().GetBounds(route));
            return true;
        }

        /// <summary>
        /// Scans every visual on the network canvas and selects the first whose Tag holds an object
        /// of the requested kind with the given ID, then stops. The routing type only takes part in
        /// the match for routing decisions; an ID with no visual selects nothing.
        /// </summary>
        protected void HighlightObject(long id, ObjectType objectType, ParkingKind routingType)
        {
            foreach (Visual visual in networkProvider.Canvas.GetVisualHost().Children)
            {
                // ReadLocalValue returns DependencyProperty.UnsetValue when no Tag was set on the
                // visual, so such visuals fail every type test below.
                var tag = visual.ReadLocalValue(FrameworkElement.TagProperty);

                if (objectType == ObjectType.Link)
                {
                    if (tag is LinkModel connector && connector.ID == id)
                    {
                        networkProvider.SetSelectedVisual(null);
                        networkProvider.Canvas.SelectLinkVisual(visual as DrawingVisual);
                        break;
                    }
                }
                else if (objectType == ObjectType.SignalHead)
                {
                    if (tag is VISSIMSignalHead signalHead && signalHead.ID == id)
                    {
                        networkProvider.SetSelectedVisual(null);
                        networkProvider.Canvas.SelectVisual(visual as DrawingVisual);
                        break;
                    }
                }
                else if (objectType == ObjectType.RoutingDecision)
                {
                    if (tag is RoutingDecision decision && decision.ID == id &&
                        decision.RoutingType == routingType)
                    {
                        networkProvider.SetSelectedVisual(null);
                        networkProvider.Canvas.SelectVisual(visual as DrawingVisual);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The grid is cleared, then the network's own error list, then the grid is rebuilt from
        /// that now empty list, so both views agree.
        /// </summary>
        private void OnClearErrorsClick(object sender, RoutedEventArgs e)
        {
            if (networkProvider.CurrentNetwork() == null)
            {
                return;
            }

            ClearErrorMessages();
            networkProvider.CurrentNetwork().ErrorMessages.Clear();
            RefreshErrorMessages();
        }

        /// <summary>
        /// With logOnly set the message is written to the application log only when the Logging
        /// setting is on, and a null message is logged as empty text; otherwise it is shown in a
        /// message box.
        /// </summary>
        private void ShowMessage(string message, bool logOnly, MessageBoxImage image)
        {
            if (logOnly)
            {
                if (VHelper.Properties.Settings.Default.Logging)
                {
                    DiagnosticReporter.AppLog.Error(message ?? string.Empty);
                }
            }
            else
            {
                MessageBox.Show(message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, image);
            }
        }

        /// <summary>
        /// Lets the user pick one or more run result text files, imports each, reports how many
        /// reads succeeded and failed, then builds the "All_Files" summary and refreshes the run
        /// error list.
        /// </summary>
        private void OnImportRunFilesClick(object sender, RoutedEventArgs e)
        {
            if (networkProvider.CurrentNetwork() == null)
            {
                MessageBox.Show(StringTable.Lookup(114418857), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var dialog = new OpenFileDialog();
            dialog.Title = "Import Vissim run result messages";
            dialog.RestoreDirectory = true;
            dialog.Filter = "Text files|*.txt|All files (*.*)|*.*";
            dialog.FilterIndex = 0;
            dialog.DefaultExt = ".txt";
            dialog.Multiselect = true;
            // fileIndex both numbers the files for ImportRunErrorsFromFile's fallback run names
            // and ends up as the count of selected files.
            var fileIndex = 0;

            var successCount = 0;
            var failureCount = 0;

            if (dialog.ShowDialog() == true)
            {
                // Earlier run errors are cleared only after the dialog is confirmed; cancelling
                // returns below and leaves the list, the count and the summary untouched.
                networkProvider.CurrentNetwork().RunErrorMessages.Clear();

                foreach (var fileName in dialog.FileNames)
                {
                    var imported = this.ImportRunErrorsFromFile(fileName, fileIndex);

                    if (imported)
                    {
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                    }

                    fileIndex++;
                }
            }
            else
            {
                return;
            }

            MessageBox.Show(string.Format("Successful file reads = {0}\r\n" +
                "Failed file reads = {1}",
                successCount, failureCount), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Stored before aggregation, because AggregateRunErrors divides by this field; e.g.
            // three files chosen with one failing still divides by 3.
            importedRunFileCount = fileIndex;
            AggregateRunErrors();
            RefreshRunErrorMessages();
        }

        /// <summary>
        /// Cuts the text at the first occurrence of " server " (case-sensitive, with both spaces),
        /// e.g. "Main St server 3" becomes "Main St"; text without it is returned unchanged.
        /// </summary>
        private string StripTrailingTag(string text)
        {
            var tagIndex = text.IndexOf(" server ");

            string result;

            if (tagIndex >= 0)
            {
                result = text.Substring(0, tagIndex);
            }
            else
            {
                result = text;
            }

            return result;
        }

        /// <summary>
        /// Adds one run error entry to the current network for each regex hit in the file, using
        /// the file name as the run name. Returns true when the whole file was read and false after
        /// showing any exception.
        /// </summary>
        private bool ImportRunErrorsFromFile(string filePath, int fileIndex)
        {
            // Fallback run name for paths without a backslash, e.g. "File 2"; otherwise the file
            // name minus a ".txt" ending is used, so "C:\runs\run4.txt" gives "run4".
            string runName = "File " + fileIndex;

            var separatorIndex = filePath.LastIndexOf(@"\");

            if (separatorIndex > -1)
            {
                runName = filePath.Substring(separatorIndex + 1);

                if (runName.
                    EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase))
                {
                    runName = runName.Substring(0, runName.Length - 4);
                }
            }

            try
            {
                var errorPattern = new Regex(
                    @"\s*(\bWarning\b|\bError\b|\bFatal\b)\s*(:?)(what\(\)|problem\(\)|be reproduced\?)(:?)\s*(.*)");

                var runPattern = new Regex(
                    @"\s*^(VISSIM\s*-->\s*ERROR:\s+)(simulation run\(s\)\s+)(.*)");

                var linkPattern = new Regex(
                    @"^\s*(.*)\((\d+)\)(, msg # = (\d+),)*\s*800\s*:.*$");

                var filePattern = new Regex(
                    @"\s*(.*)(.....ic|..... C|..... Weiss Static Config|..... H)\s*/\s*(\d+)");

                // Lines are trimmed and blank ones skipped; every line is tested against all four
                // patterns independently, so one line can add several entries.
                using (var reader = new StreamReader(filePath))
                {
                    while (reader.Peek() >= 0)
                    {
                        var line = reader.ReadLine().Trim();

                        if (!string.IsNullOrEmpty(line))
                        {
                            var errorMatch = errorPattern.Match(line);

                            if (errorMatch.Success)
                            {
                                // The trimmed third capture of the error pattern is appended to
                                // "Sim. second " to form the location text.
                                var second = errorMatch.Groups[3].Value.Trim();

                                networkProvider.CurrentNetwork().AddVISSIMRunError("Error", runName,
                                    "Sim. second " + second, 1.0);
                            }

                            var runMatch = runPattern.Match(line);

                            if (runMatch.Success)
                            {
                                // The trimmed second and third captures of the run pattern fill
                                // the two slots of the message.
                                var runNumber = runMatch.Groups[2].Value.Trim();
                                var runCount = runMatch.Groups[3].Value.Trim();

                                networkProvider.CurrentNetwork().AddVISSIMRunError("Run Command", runName,
                                    "Error encountered in run # " + runNumber + " of " + runCount, 1.0);
                            }

                            var linkMatch = linkPattern.Match(line);

                            // A line like "Main St(42), msg # = 5, 800: text" gives the name "Main
                            // St" and number 42; unlike the other entries, the link number, not
                            // 1.0, is passed as the value.
                            if (linkMatch.Success)
                            {
                                var linkName = StripTrailingTag(linkMatch.Groups[1].Value.Trim());
                                var linkNumber = linkMatch.Groups[2].Value.Trim();

                                networkProvider.CurrentNetwork().AddVISSIMRunError("Invalid Link", runName,
                                    "Link no. " + linkName, Convert.ToInt64(linkNumber));
                            }

                            var fileMatch = filePattern.Match(line);

                            // The three captures of the file pattern are the source text, the
                            // matched suffix and the trailing digits after "/", used to build the
                            // type and message texts.
                            if (fileMatch.Success)
                            {
                                var sourceFile = fileMatch.Groups[1].Value.Trim();
                                var location = fileMatch.Groups[2].Value.Trim();
                                var column = fileMatch.Groups[3].Value.Trim();

                                networkProvider.CurrentNetwork().AddVISSIMRunError(@"File " + sourceFile + StringTable.Lookup(114419451), runName,
                                    "Error encountered in run # " + location + " of " + column, 1.0);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ", " + ex.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Groups all run errors by their Key and Value pair and appends one "All_Files" entry per
        /// group, sorted by type then location. Its value is the number of occurrences divided by
        /// the number of files chosen, e.g. 4 files with the same pair seen 3 times gives 0.75.
        /// </summary>
        private void AggregateRunErrors()
        {
            var network = networkProvider.CurrentNetwork();

            if (network != null && network.RunErrorMessages.Count > 0)
            {
                var groupedErrors = network.RunErrorMessages
                    .GroupBy(message => new { message.Key, message.Value })
                    .Select(group => new
                    {
                        ErrorType = group.Key.Key,
                        Location = group.Key.Value,
                        Count = (double)group.Count()
                    })
                    .OrderBy(error => error.ErrorType)
                    .ThenBy(error => error.Location);

                var fileCount = importedRunFileCount;

                foreach (var error in groupedErrors)
                {
                    network.AddVISSIMRunError(error.ErrorType, "All_Files", error.Location,
                        error.Count / fileCount);
                }
            }
        }

        /// <summary>
        /// Centers the map on the run error picked in the detail grid when it has a location; any
        /// exception is swallowed without a message.
        /// </summary>
        private void OnLinkItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var runError = errorMessageList.GetDetailGrid().SelectedItem as RunErrorMessage;

                if (runError != null)
                {
                    if (networkProvider.CurrentNetwork() != null)
                    {
                        Point location = runError.GetLocation();

                        if (location != default(Point))
                        {
                            tabControlMain.SelectedIndex = 0;
                            this.MoveNodeToPoint(location);
                        }
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Drops all run errors, per-file and "All_Files" entries alike, and refreshes the list.
        /// </summary>
        private void OnResetErrorsClick(object sender, RoutedEventArgs e)
        {
            if (networkProvider.CurrentNetwork() == null)
            {
                return;
            }

            networkProvider.CurrentNetwork().RunErrorMessages.Clear();
            RefreshRunErrorMessages();
        }

        /// <summary>
        /// Turns the run error display flag on; the network is redrawn only when there are run
        /// errors to show, while the status indicators are always updated.
        /// </summary>
        private void OnEnableRunErrorsClick(object sender, RoutedEventArgs e)
        {
            CommandCatalog.IsActive = true;

            if (networkProvider.CurrentNetwork() != null && networkProvider.CurrentNetwork().RunErrorMessages.Count > 0)
            {
                RedrawNetwork();
            }

            UpdateStatusIndicators();
        }

        /// <summary>
        /// Mirror of the enable handler: clears the flag and redraws only when run errors exist.
        /// </summary>
        private void OnDisableRunErrorsClick(object sender, RoutedEventArgs e)
        {
            CommandCatalog.IsActive = false;

            if (networkProvider.CurrentNetwork() != null && networkProvider.CurrentNetwork().RunErrorMessages.Count > 0)
            {
                RedrawNetwork();
            }

            UpdateStatusIndicators();
        }

        /// <summary>
        /// Hands the directory of the open network file to Process.Start; with no current file path
        /// nothing happens.
        /// </summary>
        private void OnOpenFolderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(CurrentFilePath))
            {
                var folder = Path.GetDirectoryName(CurrentFilePath);

                var process = new Process();
                process.StartInfo.FileName = folder;
                process.Start();
            }
        }

        /// <summary>
        /// Writes the current network to a user-chosen .inpx file; the call is ignored while the
        /// window is busy.
        /// </summary>
        private void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            if (networkProvider.CurrentNetwork() == null)
            {
                MessageBox.Show("No open file to save.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = "Save VISSIM Network To";
            dialog.Filter = "VISSIM Files (*.inpx)|*.inpx";
            dialog.FilterIndex = 0;
            dialog.DefaultExt = ".inpx";

            // The suggestion combines the current file's folder with its name without extension,
            // and DefaultExt appends ".inpx", so the dialog proposes the open file itself.
            if (!string.IsNullOrEmpty(CurrentFilePath))
            {
                var folder = Path.GetDirectoryName(CurrentFilePath);

                var fileName = Path.GetFileNameWithoutExtension(CurrentFilePath);

                dialog.FileName = Path.Combine(folder, fileName);
            }

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            NetworkLoader.SaveNetwork(networkProvider.CurrentNetwork(), dialog.FileName);
        }

        /// <summary>
        /// Saves the visible map tab as a PNG sized to the tab control's current actual width and
        /// height.
        /// </summary>
        private void OnExportViewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (networkProvider.CurrentNetwork() == null)
            {
                MessageBox.Show("No open file to save.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            double width;
            double height;

            // Checked before the dialog so an empty second tab is reported without asking for a
            // file name.
            if (tabControlMain.SelectedIndex == 1 && Paths.zoomableCanvas.IsContentEmpty())
            {
                MessageBox.Show("No map image was loaded to export.", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                var dialog = new SaveFileDialog();
                dialog.RestoreDirectory = true;
                dialog.Title = "Save Screenshot As";
                dialog.Filter = "PNG files|*.png";
                dialog.FilterIndex = 0;
                dialog.DefaultExt = ".png";

                if (!string.IsNullOrEmpty(CurrentFilePath))
                {
                    string folder;
                    string fileName;
                    folder = Path.GetDirectoryName(CurrentFilePath);
                    fileName = Path.GetFileNameWithoutExtension(CurrentFilePath);
                    dialog.FileName = Path.Combine(folder, fileName);
                }

                if (dialog.ShowDialog() == true)
                {
                    width = tabControlMain.ActualWidth;
                    height = tabControlMain.ActualHeight;

                    // Tab 0 exports the network canvas and tab 1 the zoomable canvas of Paths.
                    if (tabControlMain.SelectedIndex == 0)
                    {
                        VisualFactory.ExportToImage(dialog.FileName, networkProvider.Canvas, width, height);
                    }
                    else if (tabControlMain.SelectedIndex == 1 && !Paths.zoomableCanvas.IsContentEmpty())
                    {
                        VisualFactory.ExportToImage(dialog.FileName, Paths.zoomableCanvas, width, height);
                    }
                }
            }
        }

        /// <summary>
        /// Passes a fixed step of 0.1 to AppInfo.Zoom.
        /// </summary>
        private void OnZoomInExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AppInfo.Zoom(0.1);
        }

        /// <summary>
        /// Shows the "no drop" effect for anything that is not a file drop, and for drags whose
        /// source is the viewer itself.
        /// </summary>
        private void Viewer_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Opens dropped network files. Only the first file's extension (.inpx or .ppvis,
        /// case-insensitive) is checked, but the whole array is passed on.
        /// </summary>
        private void Viewer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                if (!string.IsNullOrEmpty(files[0]))
                {
                    if (string.Equals(Path.GetExtension(files[0]), ".inpx", StringComparison.CurrentCultureIgnoreCase) ||
                        string.Equals(Path.GetExtension(files[0]), ".ppvis", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Pending edits are committed and the busy indicator and wait cursor set
                        // before the load is queued at ContextIdle priority, so the queued open
                        // runs after the current event and pending higher-priority dispatcher
                        // work.
                        this.CommitPendingEdits();

                        tabControlMain.SelectedIndex = 0;

                        busyIndicator.IsBusy = true;

                        Mouse.OverrideCursor = Cursors.Wait;

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.OpenDroppedFiles(files);
                        }), DispatcherPriority.ContextIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Closing is cancelled outright while busy. Otherwise view settings, window bounds and
        /// state and an encoded UTC timestamp are stored and the settings saved, after which the
        /// data saver is flushed and the results window force-closed.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (isBusy)
            {
                e.Cancel = true;
                return;
            }

            CommitPendingEdits();

            SaveViewSettings();

            VHelper.Properties.Settings.Default.MainRestoreBounds = RestoreBounds;
            VHelper.Properties.Settings.Default.MainWindowState = WindowState;

            VHelper.Properties.Settings.Default.LU =
                AppInfo.Encode(DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssZ"));

            VHelper.Properties.Settings.Default.Save();

            dataSaver?.Flush();
            resultsWindow?.ForceClose();
        }

        /// <summary>
        /// Expands the left navigation when no file is open and the results pane when one is, then
        /// fills the project summaries.
        /// </summary>
        private void OnLoadedRestoreView(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(CurrentFilePath))
            {
                leftNavigation.IsExpanded = true;
            }
            else
            {
                resultsPane.IsExpanded = true;
            }

            UpdateProjectSummaries();

            // The slider handler is attached here, so it is added once per Loaded event.
            opacitySlider.ValueChanged += this.OnBandwidthOverlayChanged;
        }

        /// <summary>
        /// Timer tick that only refreshes the project summaries.
        /// </summary>
        private void OnRefreshTimerTick2(object sender, EventArgs e)
        {
            UpdateProjectSummaries();
        }

        private void OnResultsWindowClick(object sender, RoutedEventArgs e)
        {
            this.ShowResultsWindow();
        }

        /// <summary>
        /// Creates the results window once and reuses it on later calls. Each call switches to the
        /// map tab, passes it the current network, and shows, restores and activates it before
        /// returning it.
        /// </summary>
        internal NetworkImportWindow ShowResultsWindow()
        {
            if (resultsWindow == null)
            {
                resultsWindow = new NetworkImportWindow(networkProvider, this.RefreshAfterImport, this)
                {
                    Owner = this
                };

                // The handler registered here reloads the current file through ReloadCurrentFile.
                resultsWindow.AddNetworkImportedHandler(this.OnResultsWindowClosed);

                Rect workArea = SystemParameters.WorkArea;

                // The window's right edge sits 16 pixels inside this window's right edge, clamped
                // to the work area; e.g. Left 100, ActualWidth 1200 and width 400 on a 1920-wide
                // area give min(884, 1520) = 884.
                resultsWindow.Left = Math.Max(workArea.Left, Math.Min(Left + this.ActualWidth - resultsWindow.Width - 16, workArea.Right - resultsWindow.Width));
                // The top is 64 pixels below this window's top, kept within the work area's top
                // and bottom.
                resultsWindow.Top = Math.Max(workArea.Top, Math.Min(Top + 64, workArea.Bottom - resultsWindow.Height));
            }

            tabControlMain.SelectedIndex = 0;
            resultsWindow.OnNetworkChanged(networkProvider.CurrentNetwork());

            if (!resultsWindow.IsVisible)
            {
                resultsWindow.Show();
            }

            if (resultsWindow.WindowState == WindowState.Minimized)
            {
                resultsWindow.WindowState = WindowState.Normal;
            }

            resultsWindow.Activate();

            return resultsWindow;
        }

        private void OnResultsWindowClosed(object sender, EventArgs e)
        {
            this.ReloadCurrentFile();
        }

        /// <summary>
        /// Re-applies the file at CurrentFilePath to the current network and moves it up in the
        /// recent files list; without a path nothing happens.
        /// </summary>
        public void ReloadCurrentFile()
        {
            if (!string.IsNullOrEmpty(CurrentFilePath))
            {
                this.ApplyNetworkFile(networkProvider.CurrentNetwork(), CurrentFilePath);
                this.UpdateRecentFiles(CurrentFilePath);
            }
        }

        /// <summary>
        /// Sets the network version to 900, marks both the helper file and the links as changed,
        /// then refreshes the run error list with the true flag.
        /// </summary>
        private void OnSetNetworkVersionClick(object sender, RoutedEventArgs e)
        {
            if (networkProvider.CurrentNetwork() != null)
            {
                networkProvider.CurrentNetwork().NetworkVersion = 900;
                VHelperFile.HasUnsavedVISSIMChanges = true;
                networkProvider.CurrentNetwork().LinksChanged = true;
                this.RefreshRunErrorMessages(true);
            }
        }

        /// <summary>
        /// The plain command appends imported settings to the network text file.
        /// </summary>
        private void OnOpenFileClick(object sender, RoutedEventArgs e)
        {
            this.OpenNetworkFile(false);
        }

        /// <summary>
        /// The alternate command replaces the network text file's content.
        /// </summary>
        private void OnOpenFileAltClick(object sender, RoutedEventArgs e)
        {
            this.OpenNetworkFile(true);
        }

        /// <summary>
        /// Imports settings from a chosen text file into the companion text file of the open
        /// network (its path plus ".txt"), appending or replacing by the flag. Requires an open
        /// network with a file path and the user's confirmation; the .inpx file itself is not
        /// touched here.
        /// </summary>
        internal void OpenNetworkFile(bool replace)
        {
            if (string.IsNullOrWhiteSpace(CurrentFilePath) || networkProvider.CurrentNetwork() == null)
            {
                MessageBox.Show("Open a VISSIM network before using network text import.", VHelper.Properties.Settings.Default.Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new OpenFileDialog
            {
                Title = replace ? "Import Network Text Replacements" : "Import Network Text Additions",
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                CheckFileExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };

            var folder = Path.GetDirectoryName(CurrentFilePath);

            // The dialog starts in the network's folder only when that folder still exists.
            if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
            {
                dialog.InitialDirectory = folder;
            }

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            var networkTextPath = CurrentFilePath + ".txt";

            // Full paths are compared case-insensitively, so picking the companion file itself,
            // e.g. "C:\n\a.inpx.txt" for "C:\n\a.inpx", is refused in any spelling.
            if (string.Equals(Path.GetFullPath(dialog.FileName), Path.GetFullPath(networkTextPath), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("The current .inpx.txt file is not used as an import source.", VHelper.Properties.Settings.Default.Title,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var action = replace ? "replace" : "append to";
            var outcome = replace ? "replacing its existing content" : "adding the selected settings to it";

            var answer = MessageBox.Show("Do you want to " + action + " the current .inpx.txt file below using settings from:\r\n" +
                dialog.FileName + "\r\n" + "The current .inpx file is not modified;\r\nonly the .inpx.txt file will be " + outcome + ".",
                replace ? "Import Network Text Replacements" : "Import Network Text Additions",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            var imported = this.ImportNetworkText(dialog.FileName, replace);

            // Success is reported only when ImportNetworkText returns true; a false result shows
            // nothing here.
            if (imported)
            {
                MessageBox.Show(replace
                    ? "The current .inpx.txt file has been updated from the selected replacement settings."
                    : "The selected additional settings have been appended to the current .inpx.txt file.",
                    replace ? "Import Replacements Completed" : "Import Additions Completed",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Opens the project settings dialog modally. Error messages are refreshed and view
        /// settings saved however it closes; the remaining refresh runs only when it returned true.
        /// </summary>
        private void OnProjectSettingsClick(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new ProjectSettingsWindow()
            {
                Owner = this
            };

            var result = settingsWindow.ShowDialog();

            RefreshErrorMessages();
            SaveViewSettings();

            if (result.GetValueOrDefault())
            {
                this.RefreshSummaries();
                SelectionManager.IncrementDataVersion();
                dataPanel.LoadHelperFile(null);
                routeEditor?.ReloadStreetLightOd();

                // A full redraw is needed only when link labels or node result labels are shown in
                // "Address" mode; other changes are covered by the refreshes above.
                var needsRedraw = (VHelper.Properties.Settings.Default.ShowLinkLabel &&
                    VHelper.Properties.Settings.Default.LinkConnectorLabelMode == "Address") ||
                    (VHelper.Properties.Settings.Default.ShowNodeResultLabelsOnMap && NodeDiagramRenderer.ResolveNodeLabel() == "Address");

                if (needsRedraw)
                {
                    RedrawNetwork();
                }
            }
        }

        /// <summary>
        /// Runs the project settings handler only while a project is open.
        /// </summary>
        private void OnProjectSettingsCanExecute(object sender, RoutedEventArgs e)
        {
            if (!HasOpenProject)
            {
                return;
            }

            this.OnProjectSettingsClick(sender, e);
        }

        /// <summary>
        /// Opens the data panel on the link tab with a target chosen from the network's state and
        /// collapses the side panels.
        /// </summary>
        private void OnImportLinksClick(object sender, RoutedEventArgs e)
        {
            if (!HasOpenProject)
            {
                return;
            }

            var network = networkProvider.CurrentNetwork();
            NetworkObjectKind target = NetworkObjectKind.ImportedLinkCounts;

            // If any link connector has a reference link with ID 0, the target stays
            // ImportedLinkCounts; otherwise it is DIAnalysis when any node lacks a zone and
            // ZonalAnalysis when all have one.
            if (!network.LinkConnectorsDict.Values.Any(x => x.ReferenceLinks.ID == 0))
            {
                target = network.Nodes.Values.Any(node => node.Zone == null) ? NetworkObjectKind.DIAnalysis : NetworkObjectKind.ZonalAnalysis;
            }

            dataPanel.LoadHelperFile(VHelperFile);
            dataPanel.SetCurrentTarget(target);

            detailTabs.SelectedItem = linkTabItem;
            this.SetPanelsExpanded(false);
        }

        /// <summary>
        /// Opens the signal window with argument 0 when a project is open.
        /// </summary>
        private void OnRefreshClick3(object sender, RoutedEventArgs e)
        {
            if (HasOpenProject)
            {
                this.ShowSignalWindow(0);
            }
        }

        #endregion
    }
}
