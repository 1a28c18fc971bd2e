/*
 * Window for working on data collection points along a path of link and connector IDs typed into a
 * text box. A PathSelector built over the window's combo boxes, apply button and text box is
 * driven by the selection and click handlers. The build, rename and remove handlers each first
 * call TryGetNetworkAndLinkIds to get the current network and the parsed IDs. Build places DCPs at
 * a fixed spacing along the path, one per lane, grouped under one DCM per position; rename
 * renumbers existing DCPs from their link names; remove deletes the DCPs and DCMs on the listed
 * links after the user confirms. Changes are reported to the owning MainWindow2.
 */
namespace CorridorEditor
{
    public sealed partial class DcpBuilderWindow : System.Windows.Window
    {
        /// <summary>
        /// Owner window; it supplies the network provider and VHelperFile and is told when data
        /// collections change.
        /// </summary>
        private readonly MainWindow2 mainWindow;
        /// <summary>
        /// Null until InitializeSelector runs, which is why the handlers below reach it through ?.
        /// and do nothing before then.
        /// </summary>
        private PathSelector selector;

        public DcpBuilderWindow(MainWindow2 mainWindow)
        {
            this.InitializeComponent();
            this.mainWindow = mainWindow ?? throw new System.ArgumentNullException(StringTable.Lookup(114301909));
            base.Owner = mainWindow;
            // InitializeComponent must run first, because InitializeSelector passes the
            // XAML-created controls to PathSelector.
            this.InitializeSelector();
        }

        private void InitializeSelector()
        {
            this.selector = new PathSelector(this.sourceComboBox, this.targetComboBox, this.applyButton, this.linkIdsTextBox);
            // Seeds the selector with the main window's VHelperFile; later corridor changes call
            // the parameterless overload.
            this.selector.OnCorridorChanged(this.mainWindow.VHelperFile);
        }

        private void SourceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.selector?.OnCorridorChanged();
        }

        private void TargetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.selector?.OnPathChanged();
        }

        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.selector?.ShowLinkConnectorSequence();
        }

        private void BuildButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!this.TryGetNetworkAndLinkIds(out VHelper.VISSIMNetwork network, out string[] linkIds))
            {
                return;
            }

            try
            {
                // IDs are handed out one after another from this setting, and the first DCP at
                // each position also gives its DCM its ID.
                long nextDcpId = VHelper.Properties.Settings.Default.BuildDCPStartID;

                if (nextDcpId <= 0L)
                {
                    this.ShowError(StringTable.Lookup(114301914));
                    return;
                }

                // The interval setting is in feet and is converted to meters before it is compared
                // with the path lengths.
                double interval = UnitConverter.FeetToMeters(VHelper.Properties.Settings.Default.BuildDCPDistInterval);
                if (interval <= 0d)
                {
                    this.ShowError(StringTable.Lookup(114301798));
                    return;
                }

                (double[] cumulativeLengths, System.Collections.Generic.List<double> linkLengths, _) = PathUtilities.BuildPathLengths(network, linkIds);
                // The code treats cumulativeLengths[i] as the path distance at the end of link i
                // and linkLengths[i] as that link's own length; an empty result means there is
                // nothing to place points on.
                if (cumulativeLengths.Length == 0)
                {
                    this.ShowError(StringTable.Lookup(114302114));
                    return;
                }

                // New items are collected here and added to the network only after the loop, so an
                // error return inside the loop leaves the network's dictionaries unchanged.
                var newDcps = new System.Collections.Generic.List<DataCollectionPoint>();
                var newDcms = new System.Collections.Generic.List<DcmEntry>();


                // The start distance is clamped to at least 0.5 ft before conversion, so a zero or
                // negative setting still starts just past the beginning of the path.
                double distance = UnitConverter.FeetToMeters(System.Math.Max(VHelper.Properties.Settings.Default.BuildDCPStartDistance, 0.5));
                
                
                // Steps by the interval until the end of the path; distance can also be moved
                // forward inside the body, and later steps continue from that moved value.
                for (; distance <= cumulativeLengths[cumulativeLengths.Length - 1]; distance += interval)
                {
                    int index = 0;
                    // Finds the first link whose end is at or beyond distance. Example: with
                    // cumulative lengths 100, 112 and 250, a distance of 105 gives index 1.
                    for (; index < cumulativeLengths.Length && distance > cumulativeLengths[index]; index++)
                    {
                    }
                    // Stops placing points when no link ID matches the index that was found.
                    if (index >= linkIds.Length)
                    {
                        break;
                    }

                    long linkId = System.Int64.Parse(linkIds[index], System.Globalization.CultureInfo.InvariantCulture);
                    if (!network.LinkConnectorsDict.TryGetValue(linkId, out VISSIMLinkConnector link))
                    {
                        this.ShowError(StringTable.Lookup(114302098) + linkId.ToString() + StringTable.Lookup(114302191));
                        return;
                    }

                    // With the connector option checked, a point that falls on a connector is
                    // moved onto the link that follows it.
                    if (this.connectorCheckBox.IsChecked.GetValueOrDefault() && network.IsConnector(linkId))
                    {
                        if (index >= linkIds.Length - 1) // not the last one, to make sure can have link and connector pair
                        {
                            break;
                        }
                        // Sets distance to 2 past the connector's end. Example: a connector ending
                        // at 120 with distance 115 gives 122, so the point lands 2 into the next
                        // link.
                        distance += cumulativeLengths[index] - distance + 2;
                        index++;
                        linkId = System.Int64.Parse(linkIds[index], System.Globalization.CultureInfo.InvariantCulture);
                        if (!network.LinkConnectorsDict.TryGetValue(linkId, out link))
                        {
                            this.ShowError(StringTable.Lookup(114302098) + linkId.ToString() + StringTable.Lookup(114302191));
                            return;
                        }
                    }

                    // The DCM takes the ID the first lane's DCP will get; it is checked against
                    // both the network and the items already pending in this run.
                    long dcmId = nextDcpId;
                    if (network.DCMsDictionary.ContainsKey(dcmId) || System.Linq.Enumerable.Any(newDcms, existing => existing.ID == dcmId))
                    {
                        this.ShowError(StringTable.Lookup(114302154) + dcmId.ToString() + StringTable.Lookup(114302004));
                        return;
                    }


                    // Converts path distance to a position on the link. Example: a cumulative end
                    // of 250, a link length of 138 and a distance of 200 give an offset of 50 and
                    // a position of 88.
                    double offsetFromEnd = cumulativeLengths[index] - distance;
                    double position = linkLengths[index] - offsetFromEnd;

                    // When the previous link is in network.Connectors, the position is raised to
                    // at least that connector's GetSpeed() value plus 1.0.
                    if (index > 0)
                    {
                        long previousLinkId = System.Int64.Parse(linkIds[index - 1], System.Globalization.CultureInfo.InvariantCulture);
                        if (network.Connectors.TryGetValue(System.Convert.ToInt32(previousLinkId), out RoadSegment connector) && position < connector.GetSpeed() + 1.0)
                        {
                            position = connector.GetSpeed() + 1.0;
                        }
                    }

                    var dcm
                    = new DcmEntry
                    {
                        ID = dcmId,
                        LinkID = linkId,
                        Position = position
                    };


                    // One DCP per lane, with consecutive IDs. Example: start ID 1000 on a
                    // three-lane link gives DCPs 1000, 1001 and 1002 under DCM 1000, and the next
                    // position starts at 1003.
                    for (int lane = 1; lane <= link.NumofLanes; lane++)
                    {
                        if (network.DCPsDictionary.ContainsKey(nextDcpId) || System.Linq.Enumerable.Any(newDcps, existing => existing.ID == nextDcpId))
                        {
                            this.ShowError(StringTable.Lookup(114301965) + nextDcpId.ToString() + StringTable.Lookup(114302004));
                            return;
                        }

                        var dcp
                        = new DataCollectionPoint
                        {
                            ID = nextDcpId,
                            LinkID = linkId,
                            LaneID = lane,
                            PositionDistance = position
                        };

                        newDcps.Add(dcp);

                        dcm.DCPIDsList.Add(dcp.ID);

                        nextDcpId++;
                    }

                    newDcms.Add(dcm);
                }

                // Nothing was placed, for example because the start distance is past the end of
                // the path; this is reported as information and the network is left unchanged.
                if (newDcps.Count == 0)
                {
                    System.Windows.MessageBox.Show(this, StringTable.Lookup(114302061), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }


                foreach (DataCollectionPoint dcp in newDcps)
                {
                    network.DCPsDictionary.Add(dcp.ID, dcp);
                }

                foreach (DcmEntry dcm in newDcms)
                {
                    network.DCMsDictionary.Add(dcm.ID, dcm);
                }

                this.mainWindow.MarkDataCollectionsChanged(true);

                // Each count is followed by a looked-up suffix that is left empty when the count
                // is 1.
                System.Windows.MessageBox.Show(this, string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    StringTable.Lookup(114302394),
                    newDcps.Count,
                    newDcps.Count == 1 ? string.Empty : StringTable.Lookup(114302401),
                    newDcms.Count,
                    newDcms.Count == 1 ? string.Empty : StringTable.Lookup(114302401)),
                    VHelper.Properties.Settings.Default.Title,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
            }
            catch (System.Exception ex)
            {
                // Any exception, such as a link ID that fails to parse, is shown as an error
                // instead of escaping the handler.
                this.ShowError(ex.Message);
            }
        }

        private void RenameButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.TryGetNetworkAndLinkIds(out VHelper.VISSIMNetwork network, out string[] linkIds))
            {
                return;
            }

            try
            {
                // numberOffset is the first number used for the current link; it carries over from
                // link to link, so numbering keeps running along the path.
                int renamedCount = 0;
                int numberOffset = 1;

                foreach (string linkIdText in linkIds)
                {
                    long linkId = System.Int64.Parse(linkIdText, System.Globalization.CultureInfo.InvariantCulture);
                    // The indexer throws for an ID that is not in the network; the catch below
                    // reports it.
                    VISSIMLinkConnector link = network.LinkConnectorsDict[linkId];

                    for (int lane = 1; lane <= link.NumofLanes; lane++)
                    {
                        System.Collections.Generic.List<DataCollectionPoint> dcps = network.GetDCPsbyLinkIDLaneID(System.Convert.ToInt32(linkId), lane);
                        for (int index = 0; index < dcps.Count; index++)
                        {
                            // The base name is the link name up to the first separator; it stays
                            // whole when the separator is absent or sits at position 0.
                            string baseName = link.Name ?? string.Empty;
                            int separatorIndex = baseName.IndexOf(StringTable.Lookup(114302409), System.StringComparison.Ordinal);
                            if (separatorIndex > 0)
                            {
                                baseName = baseName.Substring(0, separatorIndex);
                            }

                            // The name is the base name, the separator and a running number.
                            // Example: offset 4 and the second DCP on a lane give the number 5.
                            dcps[index].Name = baseName + StringTable.Lookup(114302409)
                                               + (index + numberOffset).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            renamedCount++;
                        }

                        // The offset advances once per link, by the count on its last lane, so
                        // every lane of a link starts from the same number. Example: two lanes
                        // with three DCPs each at offset 1 are both numbered 1 to 3, and the next
                        // link starts at 4.
                        if (lane == link.NumofLanes)
                        {
                            numberOffset += dcps.Count;
                        }
                    }
                }

                // The owner is told only when something was renamed, and here with false, where
                // build and remove pass true.
                if (renamedCount > 0)
                {
                    this.mainWindow.MarkDataCollectionsChanged(false);
                }

                System.Windows.MessageBox.Show(this, string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    StringTable.Lookup(114302417),
                    renamedCount,
                    renamedCount == 1 ? string.Empty : StringTable.Lookup(114302401)),
                    VHelper.Properties.Settings.Default.Title,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
            }
            catch (System.Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!this.TryGetNetworkAndLinkIds(out VHelper.VISSIMNetwork network, out string[] linkIdTexts))
            {
                return;
            }


            // The IDs go into a set for fast lookup while every DCP and DCM is scanned.
            var linkIds = new System.Collections.Generic.HashSet<long>(
                System.Linq.Enumerable.Select(linkIdTexts, text => System.Int64.Parse(text, System.Globalization.CultureInfo.InvariantCulture)));

            // DCPs and DCMs are each selected by their own LinkID, not through a DCM's DCP list.
            System.Collections.Generic.List<DataCollectionPoint> dcpsToRemove = System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Where(network.DCPsDictionary.Values, dcp => linkIds.Contains(dcp.LinkID)));

            var dcpIds = new System.Collections.Generic.HashSet<long>(
                System.Linq.Enumerable.Select(dcpsToRemove, dcp => dcp.ID));

            System.Collections.Generic.List<DcmEntry> dcmsToRemove = System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Where(network.DCMsDictionary.Values, dcm => linkIds.Contains(dcm.LinkID)));


            // Only the DCP count is checked, so when no DCP matches, DCMs on those links are left
            // in place.
            if (dcpsToRemove.Count == 0)
            {
                System.Windows.MessageBox.Show(this, StringTable.Lookup(114302210), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            // Nothing is removed unless the user answers Yes.
            if (System.Windows.MessageBox.Show(this, string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    StringTable.Lookup(114302278),
                    dcpsToRemove.Count,
                    dcpsToRemove.Count == 1 ? string.Empty : StringTable.Lookup(114302401),
                    dcmsToRemove.Count,
                    dcmsToRemove.Count == 1 ? string.Empty : StringTable.Lookup(114302401)),
                    VHelper.Properties.Settings.Default.Title,
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }


            foreach (DataCollectionPoint dcp in dcpsToRemove)
            {
                network.DCPsDictionary.Remove(dcp.ID);
            }

            foreach (DcmEntry dcm in dcmsToRemove)
            {
                network.DCMsDictionary.Remove(dcm.ID);
            }

            this.mainWindow.MarkDataCollectionsChanged(true);
        }

        private bool TryGetNetworkAndLinkIds(out VHelper.VISSIMNetwork network, out string[] linkIds)
        {
            network = this.mainWindow.networkProvider.CurrentNetwork();
            // Assigned before any return, so the out parameter is set on every path.
            linkIds = new string[0];

            // With no current network the method returns false without showing a message.
            if (network == null)
            {
                return false;
            }

            string text = ((System.Windows.Controls.TextBox)this.linkIdsTextBox).Text.Trim();
            if (text.Length == 0)
            {
                this.ShowError(StringTable.Lookup(114302613));
                return false;
            }

            (bool isValid, string message) = PathUtilities.ValidatePathString(network, text);
            if (!isValid)
            {
                this.ShowError(StringTable.Lookup(114302708) + message + StringTable.Lookup(114315568));
                return false;
            }

            // Once validation passes, the text is split on the separator, and empty entries from
            // repeated separators are dropped.
            linkIds = text.Split(new string[] { StringTable.Lookup(114327192) }, System.StringSplitOptions.RemoveEmptyEntries);
            return true;
        }

        private void LinkIdsTextBox_Pasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            // The paste is cancelled unless the data has a string form that
            // DiagnosticReporter.IsValidIdList accepts.
            if (!e.DataObject.GetDataPresent(typeof(string)) || !DiagnosticReporter.IsValidIdList((string)e.DataObject.GetData(typeof(string))))
            {
                e.CancelCommand();
            }
        }

        private void ShowError(string message)
        {
            // Errors are shown modal to this window, with the stop icon and the configured title.
            System.Windows.MessageBox.Show(this, message
                                            , VHelper.Properties.Settings.Default.Title
                                            , System.Windows.MessageBoxButton.OK
                                            , System.Windows.MessageBoxImage.Hand);
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
