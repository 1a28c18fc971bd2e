/*
 * DcpGenerationWindow, moved unchanged out of LaneSelectionWindow.xaml.cs (which holds the image
 * width dialog): it reads a route of link ids through TryGetInput, then generates, renames or
 * deletes data collection points and measurements on those links, applying every change through
 * the analysis context. A PathSelectionController fills the link id box from the two combo boxes
 * and is refreshed whenever the window is activated or the session's file changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Window for creating and editing data collection points.
    /// </summary>
    public sealed partial class DcpGenerationWindow : Window, INotifyPropertyChanged
    {
        private readonly NetworkSession session;
        private readonly AnalysisContext analysisContext;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler propertyChanged;
        private PathSelectionController pathController;

        /// <summary>
        /// InitializeComponent runs first because the controller is built from the combo boxes,
        /// button and text box it creates. The file-changed handler added here is removed again in
        /// OnClosed.
        /// </summary>
        internal DcpGenerationWindow(NetworkSession session, AnalysisContext context)
        {
            InitializeComponent();
            this.session = session ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924399243));
            analysisContext = context ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924399356));
            DataContext = this;
            InitializePathController();
            this.session.AddFileChangedHandler(OnFileChanged);
            Activated += OnActivated;
            Closed += OnClosed;
        }

        /// <summary>
        /// The event is stored in the private propertyChanged field so that OnFileChanged can raise
        /// it directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => propertyChanged += value;
            remove => propertyChanged -= value;
        }

        public VHelper.VHelperFile VHelperFile => session.GetHelperFile();

        /// <summary>
        /// Raises PropertyChanged so bindings reread the helper file, then reloads the path
        /// controller from the new file.
        /// </summary>
        private void OnFileChanged(object sender, EventArgs e)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(RuntimeGuard.Lookup(1924399329)));
            pathController.Refresh(VHelperFile);
        }

        private void InitializePathController()
        {
            pathController = new PathSelectionController(SourceComboBox, TargetComboBox, GenerateButton, LinkIdsTextBox);
            pathController.Refresh(VHelperFile);
        }

        /// <summary>
        /// The null check is needed because SelectionChanged can fire during InitializeComponent,
        /// before pathController exists.
        /// </summary>
        private void OnSourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pathController?.OnCorridorChanged();
        }

        private void OnTargetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pathController?.OnPathChanged();
        }

        private void OnShowSequenceClick(object sender, RoutedEventArgs e)
        {
            pathController?.ShowLinkConnectorSequence();
        }
    }

    /// <summary>
    /// Window for generating data collection points along selected network roads.
    /// </summary>
    public sealed partial class DcpGenerationWindow
    {
        /// <summary>
        /// Reads the route, checks the helper file settings, builds all points and measurements in
        /// memory, and applies them as a single edit only when building ended without error and
        /// produced at least one point.
        /// </summary>
        private void OnGenerateClick(object sender, RoutedEventArgs e)
        {
            bool flag = TryGetInput(out VHelper.VISSIMNetwork network, out string[] linkIds);
            if (!flag)
            {
                return;
            }

            try
            {
                long num = VHelperFile.BuildDCPStartID;
                // The starting DCP id must be positive; later ids count upward from it.
                bool flag2 = num <= 0L;
                if (flag2)
                {
                    ShowError(RuntimeGuard.Lookup(1924399315));
                    return;
                }

                // The interval is stored in feet and converted to meters, and it must stay
                // positive or the position loop would never advance.
                double num2 = UnitConverter.FeetToMeters(VHelperFile.BuildDCPDistInterval);
                bool flag3 = num2 <= 0.0;
                if (flag3)
                {
                    ShowError(RuntimeGuard.Lookup(1924399135));
                    return;
                }

                List<LanePosition> list = new List<LanePosition>();
                List<DataCollectionMeasurement> list2 = new List<DataCollectionMeasurement>();
                // The start distance is raised to at least 0.5 before the feet-to-meters
                // conversion.
                string text = BuildDcpPositions(
                    network,
                    linkIds,
                    num,
                    num2,
                    UnitConverter.FeetToMeters(
                        Math.Max(VHelperFile.BuildDCPStartDistance, 0.5)),
                    IncludeConnectors.IsChecked == true,
                    list,
                    list2);
                // A non-null result is an error message, and in that case nothing is applied.
                bool flag4 = text != null;
                if (flag4)
                {
                    ShowError(text);
                    return;
                }

                bool flag5 = list.Count == 0;
                if (flag5)
                {
                    MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924399195));
                    return;
                }

                // The change notification and the summary message only follow an edit that IsValid
                // accepts.
                bool flag6 = !analysisContext
                    .RunOperation(
                        this,
                        editor => editor.AddDataCollectionPoints(list, list2))
                    .IsValid();
                bool flag7 = flag6;
                if (!flag7)
                {
                    analysisContext
                        .ShowCategory(NetworkObjectKind.DataCollectionPoints);
                    MessageDialogs.ShowInfo(
                        this,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            RuntimeGuard.Lookup(1924399604),
                            list.Count,
                            list.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211),
                            list2.Count,
                            list2.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the network or the edit are shown as an error message
                // instead of ending the handler.
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Walks the route from startDistance to the route's total length in steps of interval and
        /// fills points and measurements. Returns null on success or an error message, and may
        /// leave partial results in the lists when it fails. Each step makes one measurement plus
        /// one point per lane of its link, with consecutive ids starting at nextDcpId; the
        /// measurement takes the id of its first point. Example: start id 100 on a three-lane link
        /// gives points 100, 101 and 102 and measurement 100, and the next step starts at 103.
        /// </summary>
        internal static string BuildDcpPositions(
            VHelper.VISSIMNetwork network,
            string[] linkIds,
            long nextDcpId,
            double interval,
            double startDistance,
            bool includeConnectors,
            List<LanePosition> points,
            List<DataCollectionMeasurement> measurements)
        {
            PathProfile profile = PathProfile.Create(network, linkIds.AsEnumerable());
            // Prefix sums of link lengths along the route; the last entry is the route's total
            // length and bounds the loop.
            double[] laneCenterDistances = profile.GetLinkLengthPrefixes().ToArray();
            List<double> markingOffsets = profile.GetLinkSegments().Select(segment => segment.End).ToList();

            bool flag = laneCenterDistances.Length == 0;
            if (flag)
            {
                return RuntimeGuard.Lookup(1924399423);
            }

            double num = startDistance;
            double num2 = laneCenterDistances[laneCenterDistances.Length - 1];

            for (; num <= num2; num += interval)
            {
                int index = 0;
                // Finds the first link whose prefix is at least the current distance. Example:
                // prefixes [100, 250] and distance 180 give index 1.
                while (index < laneCenterDistances.Length && num > laneCenterDistances[index])
                {
                    index++;
                }

                // Stops when the distance maps past the last link id.
                bool flag2 = index >= linkIds.Length;
                if (flag2)
                {
                    break;
                }

                long num3 = long.Parse(linkIds[index], CultureInfo.InvariantCulture);
                bool flag3 = !network.TryGetRoad(num3, out LinkModel road);
                if (flag3)
                {
                    return RuntimeGuard.Lookup(1924399375) + num3.ToString() + RuntimeGuard.Lookup(1924399480);
                }

                // With the checkbox ticked, a step that falls on a connector moves to 2 units past
                // that connector's prefix and uses the next link. All later steps are then offset
                // from that point, and the walk ends when the connector is the last link.
                bool flag4 = includeConnectors && network.IsConnector(num3);
                if (flag4)
                {
                    bool flag5 = index >= linkIds.Length - 1;
                    if (flag5)
                    {
                        break;
                    }

                    num += (laneCenterDistances[index] - num) + 2.0;
                    index++;
                    num3 = long.Parse(linkIds[index], CultureInfo.InvariantCulture);
                    bool flag6 = !network.TryGetRoad(num3, out road);
                    if (flag6)
                    {
                        return RuntimeGuard.Lookup(1924399375) + num3.ToString() + RuntimeGuard.Lookup(1924399480);
                    }
                }

                long dcpId = nextDcpId;
                // The measurement id must not exist already in the network or among the
                // measurements built so far.
                bool flag7 = network.DCMsDictionary.ContainsKey(dcpId) || measurements.Any(m => m.ID == dcpId);
                bool flag8 = flag7;
                if (flag8)
                {
                    return RuntimeGuard.Lookup(1924399431) + dcpId.ToString() + RuntimeGuard.Lookup(1924399789);
                }

                // Distance left to the end of the link's prefix, subtracted from the segment end
                // to give the position on the link. Example: prefix 250, distance 180 and segment
                // end 150 give 150 − 70 = 80.
                double markingDistance = laneCenterDistances[index] - num;
                double num4 = markingOffsets[index] - markingDistance;
                bool flag9 = index > 0;
                if (flag9)
                {
                    long key = long.Parse(linkIds[index - 1], CultureInfo.InvariantCulture);
                    // When the previous link id is found among the connectors, the position is
                    // kept at least 1 past that connector's EndDistance. Convert.ToInt32 throws
                    // for ids outside the int range.
                    bool flag10 = network.Connectors.TryGetValue(Convert.ToInt32(key), out SegmentProfile connector) && num4 < connector.EndDistance() + 1.0;
                    bool flag11 = flag10;
                    if (flag11)
                    {
                        num4 = connector.EndDistance() + 1.0;
                    }
                }

                DataCollectionMeasurement measurement = new DataCollectionMeasurement();
                measurement.ID = dcpId;
                measurement.LinkID = num3;
                measurement.Position = num4;
                int num5 = 1;
                for (; num5 <= road.NumofLanes; num5++)
                {
                    // Each point id is checked against the network and the points built so far, so
                    // an id clash ends the whole build with a message.
                    bool flag12 = network.DCPsDictionary.ContainsKey(nextDcpId) || points.Any(p => p.ID == nextDcpId);
                    bool flag13 = flag12;
                    if (flag13)
                    {
                        return RuntimeGuard.Lookup(1924399770) + nextDcpId.ToString() + RuntimeGuard.Lookup(1924399789);
                    }

                    LanePosition point = new LanePosition();
                    point.ID = nextDcpId;
                    point.LinkID = num3;
                    point.LaneID = num5;
                    point.PositionDistance = num4;
                    points.Add(point);
                    measurement.DCPIDsList.Add(point.ID);
                    long num6 = nextDcpId;
                    nextDcpId = num6 + 1L;
                }

                measurements.Add(measurement);
            }

            return null;
        }

        /// <summary>
        /// Builds the new names first and shows the count only if no edit was needed or the rename
        /// edit was valid; an empty map skips the edit and reports 0.
        /// </summary>
        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            bool flag = !TryGetInput(out VHelper.VISSIMNetwork network, out string[] linkIds);
            if (!flag)
            {
                try
                {
                    Dictionary<long, string> dictionary = BuildLaneNameMap(network, linkIds);
                    int num = dictionary.Count;
                    bool flag3 = num > 0 && !analysisContext.RunOperation(
                        this,
                        editor => editor.RenameDataCollectionPoints(dictionary)).IsValid();
                    bool flag4 = flag3;
                    if (!flag4)
                    {
                        MessageDialogs.ShowInfo(
                            this,
                            string.Format(
                                CultureInfo.CurrentCulture,
                                RuntimeGuard.Lookup(1924399866),
                                num,
                                num == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)));
                    }
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps each existing point id on the route to the road name, cut before the first
        /// occurrence of the looked-up separator (only when that separator is not at the start),
        /// plus the separator and a running number. Within a lane, points are numbered from the
        /// counter upward. After the last lane of a link, the counter advances by that lane's point
        /// count. Example: two lanes with three points each are both numbered 1–3, and the next
        /// link starts at 4. A later id with the same key overwrites the earlier name.
        /// </summary>
        internal static Dictionary<long, string> BuildLaneNameMap(VHelper.VISSIMNetwork network, string[] linkIds)
        {
            Dictionary<long, string> dictionary = new Dictionary<long, string>();
            int num = 1;
            foreach (string text in linkIds)
            {
                long key = long.Parse(text, CultureInfo.InvariantCulture);
                LinkModel road = network.GetRoad(key);
                int num2 = 1;
                for (; num2 <= road.NumofLanes; num2++)
                {
                    List<LanePosition> dcPsbyLinkIDLaneID = network.GetDCPsbyLinkIDLaneID(Convert.ToInt32(key), num2);
                    for (int num3 = 0; num3 < dcPsbyLinkIDLaneID.Count; num3++)
                    {
                        string text2 = road.Name ?? string.Empty;
                        int num4 = text2.IndexOf(RuntimeGuard.Lookup(1924399819), StringComparison.Ordinal);
                        bool flag = num4 > 0;
                        if (flag)
                        {
                            text2 = text2.Substring(0, num4);
                        }

                        dictionary[dcPsbyLinkIDLaneID[num3].ID] = text2 + RuntimeGuard.Lookup(1924399819) + (num3 + num).ToString(CultureInfo.InvariantCulture);
                    }

                    bool flag2 = num2 == road.NumofLanes;
                    if (flag2)
                    {
                        num += dcPsbyLinkIDLaneID.Count;
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Selects every point on the route's links and every measurement that refers to any of
        /// them, asks for confirmation showing both counts, and notifies listeners only when the
        /// delete edit is committed.
        /// </summary>
        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            bool flag = !TryGetInput(out VHelper.VISSIMNetwork network, out string[] linkIds);
            if (!flag)
            {
                HashSet<long> selectedLinkIds = new HashSet<long>(linkIds.Select(id => long.Parse(id, CultureInfo.InvariantCulture)));
                List<LanePosition> selectedPoints = network.DCPsDictionary
                    .Values.Where(p => selectedLinkIds.Contains(p.LinkID))
                    .ToList();
                HashSet<long> selectedDcpIds = new HashSet<long>(selectedPoints.Select(p => p.ID));
                List<DataCollectionMeasurement> selectedMeasurements = network.DCMsDictionary
                    .Values.Where(m => m.DCPIDsList.Any(selectedDcpIds.Contains))
                    .ToList();
                bool flag2 = selectedPoints.Count == 0;
                if (flag2)
                {
                    MessageDialogs.ShowInfo(this, RuntimeGuard.Lookup(1924399667));
                }
                else
                {
                    bool flag3 = !MessageDialogs.ConfirmYesNo(
                        this,
                        string.Format(
                            CultureInfo.CurrentCulture,
                            RuntimeGuard.Lookup(1924399735),
                            selectedPoints.Count,
                            selectedPoints.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211),
                            selectedMeasurements.Count,
                            selectedMeasurements.Count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)));
                    bool flag4 = flag3;
                    if (!flag4)
                    {
                        bool isCommitted = analysisContext.RunOperation(
                            this,
                            editor => editor.DeleteDataCollectionPoints(selectedDcpIds)).IsValid();
                        bool flag5 = isCommitted;
                        if (flag5)
                        {
                            analysisContext.ShowCategory(NetworkObjectKind.DataCollectionPoints);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills network and linkIds and reports whether an action can go ahead. linkIds is always
        /// an empty array when the result is false. A missing network returns false without any
        /// message, while empty or invalid text shows an error.
        /// </summary>
        private bool TryGetInput(out VHelper.VISSIMNetwork network, out string[] linkIds)
        {
            network = session.GetNetwork();
            linkIds = new string[0];
            bool flag = network == null;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                string text = LinkIdsTextBox.Text.Trim();
                bool flag2 = text.Length == 0;
                if (flag2)
                {
                    ShowError(RuntimeGuard.Lookup(1924400038));
                    result = false;
                }
                else
                {
                    (bool, string) validation = NetworkHelpers.ValidateRouteIds(network, text);
                    bool isValid = validation.Item1;
                    string errorMessage = validation.Item2;
                    bool flag3 = !isValid;
                    if (flag3)
                    {
                        ShowError(RuntimeGuard.Lookup(1924400001) + errorMessage + RuntimeGuard.Lookup(1924545334));
                        result = false;
                    }
                    else
                    {
                        // The text is split on the looked-up separator and empty entries are
                        // dropped, so repeated separators yield no blank ids.
                        linkIds = text.Split(new string[]
                        {
                            RuntimeGuard.Lookup(1924540373)
                        }, StringSplitOptions.RemoveEmptyEntries);
                        result = true;
                    }
                }
            }

            return result;
        }

        private void ShowError(string message)
        {
            MessageDialogs.ShowError(this, message);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reloads the path choices each time the window is activated.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            pathController.Refresh(VHelperFile);
        }

        /// <summary>
        /// Removes the handler added in the constructor and releases the analysis context once the
        /// window is closed.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            session.RemoveFileChangedHandler(OnFileChanged);
            ReleaseAnalysisContext();
        }

        partial void ReleaseAnalysisContext();
    }
}
