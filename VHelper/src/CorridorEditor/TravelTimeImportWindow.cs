/*
 * Builds travel time measurements for the owner's current VISSIMNetwork from a path of link IDs,
 * then reports what was added. LinkSelectionHelper fills the start and end combo boxes and the
 * node list box from the corridor. The Build button reads that path and then takes one of two
 * routes. In name mode it imports from the file chosen with Browse. In list mode, BuildAlongPath
 * turns consecutive nodes along the path into measurements, adds the ones that are not duplicates
 * to the network, and marks the file as changed. ShowResults writes the report text that the Copy
 * and Clear buttons then work on.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CsvHelper;
using VHelper;

namespace CorridorEditor
{
    /// <summary>
    /// Build Travel Times Window.
    /// </summary>
    public sealed partial class TravelTimeImportWindow : Window
    {
        #region Private Variables

        /// <summary>
        /// Stays null until InitializeSelection runs, so the selection and refresh handlers use
        /// null-conditional calls and do nothing before then.
        /// </summary>
        private LinkSelectionHelper linkSelection;
        /// <summary>
        /// Supplies the VHelperFile and the network provider, and is told to refresh after
        /// measurements are added.
        /// </summary>
        private readonly MainWindow2 mainWindow;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="owner">The owner window.</param>
        public TravelTimeImportWindow(MainWindow2 owner)
        {
            // Must run first, because InitializeSelection passes the XAML-created controls to
            // LinkSelectionHelper.
            InitializeComponent();

            //Set the owner.
            mainWindow = owner ?? throw new ArgumentNullException(StringTable.Lookup(114466159));
            Owner = owner;

            // Runs only after mainWindow is set, because it reads mainWindow.VHelperFile.
            InitializeSelection();
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Sets up the link selection controls.
        /// </summary>
        private void InitializeSelection()
        {
            // The helper owns the four controls from here on, and the handlers below only forward
            // their events to it.
            linkSelection = new LinkSelectionHelper(startComboBox, endComboBox, refreshButton, nodeListBox);
            // Loads the corridor from the owner's current file so the boxes are filled when the
            // window opens.
            linkSelection.OnCorridorChanged(mainWindow.VHelperFile);
        }

        /// <summary>
        /// Occurs when one of items in the drop down boxes is selected.
        /// </summary>
        private void StartComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            linkSelection?.OnCorridorChanged();
        }

        /// <summary>
        /// Occurs when the second combo drop down box is selected.
        /// </summary>
        private void EndComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            linkSelection?.OnPathChanged();
        }

        /// <summary>
        /// Occurs when the refresh button is clicked.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            linkSelection?.ShowLinkConnectorSequence();
        }

        /// <summary>
        /// Occurs when the Build button is clicked.
        /// </summary>
        private void BuildButton_Click(object sender, RoutedEventArgs e)
        {
            // When AppInfo.bvk(0.1) is true, the handler returns without building and without
            // showing a message.
            if (AppInfo.bvk(0.1))
            {
                return;
            }

            // The node list box holds the link path as text. Trimming it makes a whitespace-only
            // entry count as empty in the check below.
            string path = nodeListBox.Text.Trim();

            VHelper.VISSIMNetwork network = mainWindow.networkProvider.CurrentNetwork();
            // The network is checked before the input, so a missing network is reported even when
            // the path is empty too.
            if (network == null)
            {
                MessageBox.Show(StringTable.Lookup(114353844), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Check for valid input.
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show(StringTable.Lookup(114466164), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Determine the start ID.
            long startID = VHelper.Properties.Settings.Default.BuildTTStartID;

            //Determine build type.
            if (nameModeRadio.IsChecked == true)
            {
                // In name mode this box holds the file path picked with Browse, not a list of
                // names.
                string list = nameFilterBox.Text.Trim();
                if (string.IsNullOrEmpty(list))
                {
                    MessageBox.Show(StringTable.Lookup(114466488), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                ImportFromFile(network, path, list, startID);
            }
            else if (listModeRadio.IsChecked == true)
            {
                // The node and link name boxes are optional filters, and an empty box skips its
                // filter.
                BuildAlongPath(network, path, nodeNameBox.Text.Trim(), linkNameBox.Text.Trim(), startID);
            }
        }

        /// <summary>
        /// Turns the link path into one measurement between each pair of neighbouring nodes. The
        /// IDs start at nextID, and the results are added to the network and reported.
        /// </summary>
        private void BuildAlongPath(VHelper.VISSIMNetwork network, string linkList, string nodeNames, string linkNames, long nextID)
        {
            // Each token must be a whole number, or Convert.ToInt64 throws. An ID with no entry in
            // LinkConnectorsDict is left out of the connectors, but it is still passed to
            // GetOrderedNodeIDsAlongPath.
            List<string> linkIDs = new List<string>(linkList.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries));
            List<VISSIMLinkConnector> connectors = new List<VISSIMLinkConnector>();
            foreach (string text in linkIDs)
            {
                long linkID = Convert.ToInt64(text);
                if (network.LinkConnectorsDict.ContainsKey(linkID))
                {
                    connectors.Add(network.LinkConnectorsDict[linkID]);
                }
            }

            // The order of nodes along the path sets which nodes are paired below.
            List<long> nodeIDs = network.GetOrderedNodeIDsAlongPath(linkIDs);
            if (!string.IsNullOrEmpty(nodeNames))
            {
                List<string> nodeNameList = new List<string>(nodeNames.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries));
                // Matches node IDs as text and keeps the path order. For example, with nodes 10,
                // 20 and 30 and a name list holding 10 and 30, node 20 is dropped and 10 is paired
                // directly with 30.
                nodeIDs = nodeIDs.Where(candidate => nodeNameList.Contains(candidate.ToString())).ToList();
            }

            if (!string.IsNullOrEmpty(linkNames))
            {
                List<string> linkNameList = new List<string>(linkNames.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries));
                // The reverse of the filter above: any node ID that appears in the link name list
                // is removed.
                nodeIDs = nodeIDs.Where(candidate => !linkNameList.Contains(candidate.ToString())).ToList();
            }

            List<LinkRecord4> pathNodes = new List<LinkRecord4>();
            // pathNodes stays index-aligned with nodeIDs, and the name built at 167 relies on
            // that.
            foreach (long nodeID in nodeIDs)
            {
                // Each node snaps to the nearest of the path's connectors, which supplies the
                // link, lane and position used for the measurement ends.
                pathNodes.Add(network.Nodes[nodeID].FindNearestLink(connectors));
            }

            List<TravelTimeMeasurement> measurements = new List<TravelTimeMeasurement>();
            // N nodes give N-1 measurements, so three nodes give two, and fewer than two nodes
            // give none.
            for (int i = 0; i < pathNodes.Count - 1; ++i)
            {
                VISSIMLinkConnector startLink = network.LinkConnectorsDict[pathNodes[i].LinkID];
                VISSIMLinkConnector endLink = network.LinkConnectorsDict[pathNodes[i + 1].LinkID];
                // Lane and position are turned into a distance along the link, which is what
                // AddMeasurement stores and clamps.
                double startPos = startLink.GetDistanceAlong(pathNodes[i].GetLane(), pathNodes[i].GetPosition());
                double endPos = endLink.GetDistanceAlong(pathNodes[i + 1].GetLane(), pathNodes[i + 1].GetPosition());
                // nextID takes the returned value each time, so every measurement in the batch
                // gets a different, increasing ID.
                nextID = AddMeasurement(network, nextID, string.Format(StringTable.Lookup(114466559), nodeIDs[i], nodeIDs[i + 1]), startLink, startPos, endLink, endPos, measurements);
            }

            List<string> messages = new List<string>();
            // count is the number actually added, and duplicates is the number skipped because
            // they matched existing measurements.
            int count = AddMeasurementsToNetwork(network, measurements, messages, out int duplicates);
            // The owner is notified and the file marked unsaved only when at least one measurement
            // was added.
            if (count > 0)
            {
                mainWindow.nja();
                mainWindow.VHelperFile.HasUnsavedVISSIMChanges = true;
                network.TravelTimesChanged = true;
            }

            // Runs whether or not anything was added.
            mainWindow.ResetRoutingSelection();

            // Checks how many measurements were built, not how many were added, so this note
            // appears only when no node pairs were found.
            if (measurements.Count == 0)
            {
                messages.Add(StringTable.Lookup(114466506));
            }

            // The mapping, invalid-ID and parse error counts are passed as zero because this route
            // never produces them.
            ShowResults(StringTable.Lookup(114466320), StringTable.Lookup(114466420), measurements.Count, count, 0, duplicates, 0, 0, messages);
        }

        /// <summary>
        /// Returns an empty string for a null array, an index out of range or a null element, so
        /// callers never have to check for null.
        /// </summary>
        private static string GetField(string[] pKeyParts, int index)
        {
            if (pKeyParts == null || index < 0 || index >= pKeyParts.Length)
            {
                return string.Empty;
            }

            return pKeyParts[index] ?? string.Empty;
        }

        /// <summary>
        /// Uses invariant culture, so "1.5" parses whatever the user's locale is. NaN and infinity
        /// are rejected even though float.TryParse accepts them.
        /// </summary>
        private static bool TryParseCoordinate(string latStr, out float result)
        {
            return float.TryParse(latStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) && !float.IsNaN(result) && !float.IsInfinity(result);
        }

        private static string DescribePoint(string label, float lat, float lon, System.Windows.Point vissimPoint, System.Windows.Point point, VISSIMLinkConnector link)
        {
            string linkText = (link == null) ? StringTable.Lookup(114392787) : string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.Lookup(114473906), link is ConnectorRecord ? StringTable.Lookup(114480407) : StringTable.Lookup(114327379), link.ID);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.Lookup(114463707), label, lat, lon, vissimPoint.X, vissimPoint.Y, point.X, point.Y, linkText);
        }

        /// <summary>
        /// Moves nextID upward past IDs already in the network. For example, if 100 and 101 are
        /// taken, starting at 100 gives ID 102 and returns 103. Positions are limited to between 0
        /// and 0.05 short of the link end, so on a link of length 50, a position of 60 becomes
        /// 49.95 and -3 becomes 0.
        /// </summary>
        private long AddMeasurement(VHelper.VISSIMNetwork network, long nextID, string key, VISSIMLinkConnector fromLink, double fromPos, VISSIMLinkConnector toLink, double toPos, List<TravelTimeMeasurement> buildList)
        {
            while (network.TravelTimeMeasurements.ContainsKey(nextID))
            {
                ++nextID;
            }

            buildList.Add(new TravelTimeMeasurement()
            {
                ID = nextID,
                Name = key,
                StartLinkID = fromLink.ID,
                StartLinkPos = AppUtilities.Clamp(fromPos, 0, fromLink.Length - 0.05),
                EndLinkID = toLink.ID,
                EndLinkPos = AppUtilities.Clamp(toPos, 0, toLink.Length - 0.05)
            });

            return nextID + 1;
        }

        private long AddMeasurement(VHelper.VISSIMNetwork network, long nextID, string key, VISSIMLinkConnector fromLink, System.Windows.Point fromPoint, VISSIMLinkConnector toLink, System.Windows.Point toPoint, List<TravelTimeMeasurement> buildList)
        {
            double fromPos = fromLink.GetDistanceToPoint(fromPoint);
            double toPos = toLink.GetDistanceToPoint(toPoint);
            return AddMeasurement(network, nextID, key, fromLink, fromPos, toLink, toPos, buildList);
        }

        private List<TravelTimeMeasurement> OrderByLinks(List<TravelTimeMeasurement> buildList, string linkList)
        {
            if (string.IsNullOrEmpty(linkList))
            {
                return buildList;
            }

            List<long> availableIds = buildList.Select(b => b.ID).OrderBy(id => id).ToList();

            List<TravelTimeMeasurement> ordered = new List<TravelTimeMeasurement>();
            string[] split = linkList.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in split)
            {
                ordered.AddRange(buildList.Where(b => !ordered.Contains(b) && b.Name.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries).Contains(token)).OrderBy(b => b.StartLinkPos).ToList());
            }

            for (int i = 0; i < ordered.Count; ++i)
            {
                ordered[i].ID = availableIds[i];
            }

            return ordered;
        }

        /// <summary>
        /// A measurement counts as a duplicate when an existing one has the same start link, start
        /// position, end link and end position, compared exactly. IDs and names are ignored. Each
        /// measurement is checked against the network after earlier ones are added, so two
        /// identical measurements in the same batch leave one added and one duplicate.
        /// </summary>
        private int AddMeasurementsToNetwork(VHelper.VISSIMNetwork network, IEnumerable<TravelTimeMeasurement> measurements, IList<string> messages, out int duplicates)
        {
            int added = 0;
            duplicates = 0;

            foreach (TravelTimeMeasurement measurement in measurements)
            {
                // Scans every existing measurement, so the cost grows with network size times
                // batch size.
                if (network.TravelTimeMeasurements.Any(existing => existing.Value.StartLinkID == measurement.StartLinkID && existing.Value.StartLinkPos == measurement.StartLinkPos && existing.Value.EndLinkID == measurement.EndLinkID && existing.Value.EndLinkPos == measurement.EndLinkPos))
                {
                    ++duplicates;
                    if (messages != null)
                    {
                        // Messages are optional, but the duplicates count is updated even when
                        // messages is null.
                        messages.Add(StringTable.Lookup(114463924) + measurement.Name + StringTable.Lookup(114463881));
                    }
                    continue;
                }

                network.TravelTimeMeasurements.Add(measurement.ID, measurement);
                ++added;
            }

            return added;
        }

        /// <summary>
        /// Builds a plain-text report of the counts and any non-blank messages, and fills the
        /// summary line with the added, mapping and invalid-ID counts.
        /// </summary>
        private void ShowResults(string title, string source, int rowCount, int addedCount, int errMapping, int duplicateCount, int errInvalidID, int errParse, IEnumerable<string> messages)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(title);
            text.AppendLine(StringTable.Lookup(114463987) + source);
            text.AppendLine(StringTable.Lookup(114463940) + DateTime.Now.ToString(StringTable.Lookup(114391427), System.Globalization.CultureInfo.CurrentCulture));
            text.AppendLine();
            text.AppendLine(string.Format(StringTable.Lookup(114463954), rowCount));
            text.AppendLine(string.Format(StringTable.Lookup(114463807), addedCount));
            text.AppendLine(string.Format(StringTable.Lookup(114463772), errMapping));
            text.AppendLine(string.Format(StringTable.Lookup(114463867), duplicateCount));
            text.AppendLine(string.Format(StringTable.Lookup(114464174), errInvalidID));
            text.AppendLine(string.Format(StringTable.Lookup(114464131), errParse));

            // A null message sequence is treated as empty, and blank lines are dropped before the
            // section header is decided.
            List<string> lines = messages?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList() ?? new List<string>();
            if (lines.Count > 0)
            {
                text.AppendLine();
                text.AppendLine(StringTable.Lookup(114464228));
                text.AppendLine(new string('-', 80));
                foreach (string line in lines)
                {
                    text.AppendLine(line);
                }
            }

            // TrimEnd removes the line break left by the last AppendLine.
            resultText.Text = text.ToString().TrimEnd();
            summaryText.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, StringTable.Lookup(114464246), addedCount, errMapping, errInvalidID);
            // The details open only when something went wrong, or when nothing was processed but
            // messages explain why.
            resultExpander.IsExpanded = errMapping > 0 || duplicateCount > 0 || errInvalidID > 0 || errParse > 0 || (rowCount == 0 && lines.Count > 0);
        }

        /// <summary>
        /// Occurs when the Copy to Clipboard button is clicked.
        /// </summary>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied when the report is empty. An information box appears only when the
            // clipboard write fails.
            if (!string.IsNullOrWhiteSpace(resultText.Text) && !ClipboardHelper.TrySetClipboardText(resultText.Text))
            {
                MessageBox.Show(this, StringTable.Lookup(114368394), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Occurs when the Clear button is clicked.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            resultText.Clear();
            // Puts the summary back to its initial text and collapses the details.
            summaryText.Text = StringTable.Lookup(114464071);
            resultExpander.IsExpanded = false;
        }

        /// <summary>
        /// Occurs when the Cancel button is clicked.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Occurs when the Browse button is clicked.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one file can be picked, and its path goes into nameFilterBox, which name mode
            // reads as its input.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = StringTable.Lookup(114464095),
                RestoreDirectory = true,
                Filter = StringTable.Lookup(114481795),
                Multiselect = false, FilterIndex = 1, DefaultExt = StringTable.Lookup(114318617)
            };

            if (dialog.ShowDialog() == true)
            {
                nameFilterBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Occurs when text is pasted into one of the number boxes.
        /// </summary>
        private void NumberBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is allowed only when it is text that AppUtilities.IsDigitText accepts.
            // Anything else, including non-text data, is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!AppUtilities.IsDigitText(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        #endregion
    }
}
