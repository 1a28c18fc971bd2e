/*
 * Holds the WPF window's handlers for route cleanup, grid editing, map zoom and OD-matrix work.
 * Grid editing is tracked in two steps: the start of an edit stores a key for the row, and the end
 * of the edit compares against it to set hasEditedValue. ExtractOdMatrix adds up pass-by volumes
 * by origin and destination link and stores them on the network as ExtractedODMatrix.
 * ExportRoutesDialog writes that stored matrix, so extraction must run first for the file to hold
 * current data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VHelper;


namespace CorridorEditor
{
    using Route = global::RouteChoice; // the network's routes (end link, distances, fractions), as RouteChoice holds them
    public sealed partial class MainWindow4 : Window
    {
        #region Button Actions

        private void CountChangedRoutes(object sender, RoutedEventArgs e)
        {
            var network = document.NetworkHost.GetNetwork2();
            int removedCount = 0;

            if (network != null)
            {


                // Walks every route of every static routing decision and counts the routes whose
                // TrimRedundantLinks call returns true.
                foreach (RoutingDecision decision in network.StaticRoutingDecisions.Values)
                {
                    foreach (Route route in decision.Routes.Values)
                    {
                        if(route.TrimRedundantLinks())
                        {
                            removedCount++;
                        }
                    }
                }

                if (removedCount > 0)
                {
                    // Runs only when at least one route changed. It marks the file unsaved,
                    // records static routing in the edit tracker, and refreshes routing before
                    // telling the user.
                    document.VHelperFile.HasUnsavedVISSIMChanges = true;

                    document.NetworkHost.GetNetwork2().GetEditTracker().AddItem(NetworkFeature.StaticRouting);
                    ((AnalysisContext)document).RefreshRouting();
                    System.Windows.MessageBox.Show(string.Format("{0} Routes have been removed", removedCount), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);


                }
            }

            else
                System.Windows.MessageBox.Show("Static Routings haven't been found!", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            rxo();
        }
        #endregion



        #region Methods
        private void OnBeginningEdit(object sender, System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            // Captures the row and its key before the edit, so OnCellEditEnding can tell whether
            // any value really changed.
            currentRow = e.Row.Item as EditorState;
            editOriginalText = BuildRowKey(currentRow);
        }

        private void OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Marking the event handled blocks the typed text, so only all-digit input reaches the
            // cell.
            e.Handled = !IsValidInput(e.Text);
        }

        private void OnPasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            // A paste that has no text format gives null, which IsValidInput rejects, so the paste
            // is cancelled.
            string text = e.DataObject.GetDataPresent(System.Windows.DataFormats.Text) ? e.DataObject.GetData(System.Windows.DataFormats.Text) as string : null;
            if (!IsValidInput(text))
            {
                e.CancelCommand();
            }
        }

        private static bool IsValidInput(string text)
        {
            // Rejects null and empty text. char.IsDigit also accepts other Unicode decimal digits,
            // not only 0-9.
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        private void OnCellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            EditorState entry = e.Row.Item as EditorState;
            // The stored key is used only when the row ending its edit is the one whose edit
            // began. The state is then cleared so it cannot leak into the next edit.
            string previousSignature = ReferenceEquals(entry, currentRow) ? editOriginalText : null;
            currentRow = null;
            editOriginalText = null;

            // Sets the flag only on a committed edit whose key differs. If Find stays "12" and
            // nothing else changes, the keys match and the flag stays unset.
            if (e.EditAction == System.Windows.Controls.DataGridEditAction.Commit
                && entry != null
                && previousSignature != null
                && !string.Equals(previousSignature, BuildRowKey(entry), StringComparison.Ordinal))
            {
                hasEditedValue = true;
            }

            // Queued at Background priority, so rxo runs after the current edit handling on the
            // dispatcher finishes.
            this.Dispatcher.BeginInvoke(
                (Action)rxo,
                System.Windows.Threading.DispatcherPriority.Background);
        }

        private static string BuildRowKey(EditorState entry)
        {
            // The fields are joined with the U+001F separator, so "a"+"bc" and "ab"+"c" give
            // different keys. Null fields become empty, so null and "" count as equal.
            return entry == null
                ? null
                : string.Join("\u001f", new[]
                {
                    entry.Find ?? string.Empty,
                    entry.ReplaceWith ?? string.Empty,
                    entry.VehicleClass ?? string.Empty,
                    entry.Comments ?? string.Empty
                });
        }


        private void ReloadNetwork()
        {
            document.vsh(true);
        }

        private void ApplySearchSelection(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the row from the DataContext of the clicked element, so the same handler
                // can serve every row's button.
                var entry = (sender as FrameworkElement)?.DataContext as EditorState;
                if (entry != null)
                {
                    if (document.NetworkHost.GetNetwork2() != null)
                    {

                        document.net.SelectedIndex = 0;
                        // Splits Find into link IDs with a separator taken from the string table
                        // and drops empty parts. A part that is not numeric makes long.Parse
                        // throw, and the catch below shows that error.
                        string[] split_T = entry.Find.Split(new[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
                        document.SetMapBounds(GeometryHelper.hwd(document.NetworkHost.GetNetwork2(), split_T.Select(long.Parse).ToList()));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }



        private void OnPlaceholderClick(object sender, RoutedEventArgs e)
        {
        }



        private void ExtractOdMatrix(object sender, RoutedEventArgs e)
        {

            string ODStr;
            if (document.NetworkHost.GetNetwork2() != null)
            {
                try
                {
                    // A new dictionary on each run keeps repeated extractions from adding to
                    // earlier totals.
                    document.NetworkHost.GetNetwork2().ExtractedODMatrix = new Dictionary<string, PassByComboVolume>();


                    foreach (KeyValuePair<string, PassByComboVolume> item in document.NetworkHost.GetNetwork2().PassByComboVolumeDict)
                    {
                        var key = item.Key;

                        // A key ending in ".0" loses those two characters before the split, so the
                        // route ID parses as a whole number.
                        if (key.EndsWith(".0"))
                        {
                            var decimalIndex = key.IndexOf(".");
                            key = key.Substring(0, key.Length - 2);

                        }
                        // The first part is the routing decision ID and the second is the route
                        // ID. An unknown ID throws in the lookups below, and the catch then leaves
                        // the matrix only partly filled.
                        var ODLinks = key.Split(new[] { StringTable.Lookup(114327293) }, StringSplitOptions.RemoveEmptyEntries);


                        long Routing_ID = Convert.ToInt64(ODLinks[0]);
                        long Route_Id = Convert.ToInt64(ODLinks[1]);

                        RoutingDecision routingGroup = document.NetworkHost.GetNetwork2().StaticRoutingDecisions[Routing_ID];
                        Route routeData = routingGroup.Routes[Route_Id];

                        long oLinkID = routingGroup.StartLinkID;
                        long dLinkID = routeData.EndLinkID;


                        // The origin is the decision's start link and the destination is the
                        // route's end link. Two routes from link 10 that both end at link 20 add
                        // into the single entry "10->20".
                        ODStr = string.Format("{0}->{1}", oLinkID, dLinkID);

                        if (document.NetworkHost.GetNetwork2().ExtractedODMatrix.ContainsKey(ODStr))
                        {
                            // Volumes for the same origin and destination are combined with
                            // PassByComboVolume's + operator.
                            document.NetworkHost.GetNetwork2().ExtractedODMatrix[ODStr] += item.Value;
                        }

                        else
                        {
                            document.NetworkHost.GetNetwork2().ExtractedODMatrix.Add(ODStr, item.Value);
                        }


                    }

                    System.Windows.MessageBox.Show("Data has been Extracted!", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);

                }

                catch (Exception ex)
                {
                    // Shows the stack trace with the message, so a bad key or ID can be traced.
                    System.Windows.MessageBox.Show(ex.Message + ex.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }


            else
                System.Windows.MessageBox.Show("Static Routings haven't been found!", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);

        }




        private void OnRefreshNetwork(object sender, RoutedEventArgs e)
        {
            var network = document.NetworkHost.GetNetwork2();
        }

        private void ExportRoutesDialog(object sender, RoutedEventArgs e)
        {
            if (document.NetworkHost.GetNetwork2() != null)
            {
                var DLG = new Microsoft.Win32.SaveFileDialog()
                {
                    RestoreDirectory = true,
                    Filter = StringTable.Lookup(114318606),
                    FilterIndex = 0,
                    DefaultExt = StringTable.Lookup(114318617)
                };

                bool? userClickedOK = DLG.ShowDialog();

                // Writes only on an explicit OK. Cancel gives false or null and writes nothing.
                if (userClickedOK == true)
                    WriteOdMatrixFile(DLG.FileName);
            }

            else
                System.Windows.MessageBox.Show("Static Routings haven't been found!", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void WriteOdMatrixFile(string ExportPath)
        {
            try
            {
                var ODList = document.NetworkHost.GetNetwork2().ExtractedODMatrix;

                // Sorted sets drop duplicates and keep IDs in ascending order, which fixes the row
                // and column order of every block.
                var OList = new SortedSet<long>();
                var DList = new SortedSet<long>();

                foreach (var item in ODList.Keys)
                {
                    var tempSplit = item.Split(new[] { StringTable.Lookup(114327293) }, StringSplitOptions.RemoveEmptyEntries);

                    OList.Add(Convert.ToInt64(tempSplit[0]));
                    DList.Add(Convert.ToInt64(tempSplit[1]));
                }


                // Passing false overwrites any existing file. Encoding.Default uses the system's
                // default code page.
                using (TextWriter TW = new StreamWriter(ExportPath, false, Encoding.Default))
                {

                    foreach (VISSIMVehicleType item in document.NetworkHost.GetNetwork2().VehicleTypes)
                    {

                        // Writes one block per vehicle type, then a final block with a null type
                        // that holds total volumes.
                        WriteVehicleTypeBlock(TW, OList, DList, item);

                    }

                    WriteVehicleTypeBlock(TW, OList, DList, null);

                }


                MessageBox.Show("Data has been Exported!", VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message + StringTable.Lookup(114327192) + ex.StackTrace, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }


        private void WriteVehicleTypeBlock(TextWriter TW, SortedSet<long> OList, SortedSet<long> DList, VISSIMVehicleType vehicleType)
        {
            var ODList = document.NetworkHost.GetNetwork2().ExtractedODMatrix;

            // The header starts with default text, or with the type's name and ID. Each
            // destination ID is then appended after a separator.
            string writeline = StringTable.Lookup(114318713);
            if (vehicleType != null)
            {
                writeline = string.Format(StringTable.Lookup(114318669), vehicleType.Name, vehicleType.ID);
            }
            foreach (var D in DList)
            {
                writeline += StringTable.Lookup(114321879) + D.ToString();
            }

            TW.WriteLine(writeline);

            var temp = string.Empty;

            // Each row starts with an origin ID and then holds one cell per destination. With
            // origins {5, 9} and destinations {20, 30}, a block has a header line, two data lines
            // and a blank line.
            foreach (var O in OList)
            {
                temp += O.ToString() + StringTable.Lookup(114321879);

                foreach (var D in DList)
                {
                    // The key format comes from the string table and must produce keys in the same
                    // form that extraction stores.
                    var key = string.Format(StringTable.Lookup(114321392), O, D);

                    if (ODList.ContainsKey(key))
                    {
                        if (vehicleType != null)
                        {
                            // Looks up the volume by the type's ID. A type with no entry throws,
                            // and WriteOdMatrixFile's catch reports the error.
                            temp += string.Format(StringTable.Lookup(114319023), ODList[key].VolumebyVehicleType[vehicleType.ID]);
                        }
                        else
                        {
                            temp += string.Format(StringTable.Lookup(114319023), ODList[key].TotalVolume);

                        }
                    }

                    else
                        temp += StringTable.Lookup(114321879);

                }

                TW.WriteLine(temp);
                // Cleared after each row so the next origin starts a new line.
                temp = string.Empty;

            }

            // A blank line separates one vehicle-type block from the next.
            TW.WriteLine();
        }

        #endregion

        /// <summary>
        /// Describes a worksheet and range. Description joins the two values with text from the
        /// string table.
        /// </summary>
        private sealed class InputFileSource
        {
            public string WorksheetName { get; set; }

            public string RangeAddress { get; set; }

            public string Description
            {
                get
                {
                    return StringTable.Lookup(114327055) + WorksheetName + StringTable.Lookup(114327063) + RangeAddress;
                }
            }
        }

    }



}
