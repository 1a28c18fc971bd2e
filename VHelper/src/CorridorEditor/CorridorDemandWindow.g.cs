#pragma warning disable 1591

namespace CorridorEditor {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using VHelper;
    using VHelper.Properties;


    /// <summary>
    /// CorridorDemandWindow
    /// </summary>
    public sealed partial class CorridorDemandWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        public ObservableCollection<KeyValuePair<FreewayPathType, string>> PathTypeOptions {
            get {
                return pathTypeItems;
            }
            private set {
                pathTypeItems = value;
            }
        }

        private bool ValidateCorridorPath(VISSIMNetwork network, out string sequence) {
            sequence = string.Empty;
            if (network == null) {
                MessageBox.Show(this, StringTable.Lookup(114353844), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (SelectedCorridor == null) {
                MessageBox.Show(this, StringTable.Lookup(114379039), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            FreewayPathDefinition path = SelectedCorridor.GetGeneralPurposePath();
            if (path == null) {
                MessageBox.Show(this, StringTable.Lookup(114379086), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            sequence = path.LinkConnectorSequence?.Trim() ?? string.Empty;
            return ValidateConnectorSequence(network, sequence);
        }

        private bool ValidateConnectorSequence(VISSIMNetwork network, string sequence) {
            if (string.IsNullOrEmpty(sequence)) {
                MessageBox.Show(StringTable.Lookup(114379404), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            var (isValid, message) = PathUtilities.ValidatePathString(network, sequence);
            if (!isValid) {
                MessageBox.Show(StringTable.Lookup(114379491) + message + StringTable.Lookup(114379461), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private void OnCreateConnectorDecisionsClick(object sender, RoutedEventArgs e) {
            VISSIMNetwork network = networkHost.networkProvider.CurrentNetwork();
            if (network == null) {
                MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string sequence;
            if (!ValidateCorridorPath(network, out sequence)) {
                return;
            }
            string resolved = PathUtilities.ResolvePathString(network, sequence);
            string[] ids = resolved.Split(new string[] { StringTable.Lookup(114327192) }, StringSplitOptions.RemoveEmptyEntries);
            int flaggedCount = 0;
            networkHost.BeginUpdate();
            try {
                foreach (string id in ids) {
                    var connector = network.Connectors?[Convert.ToInt64(id)];
                    if (connector != null) {
                        if (connector.LaneChangeDistance == 200d && !connector.IsLaneChangeDistancePerLane && connector.LaneChangeDistanceDistributionID == 0) {
                            flaggedCount++;
                            DiagnosticReporter.Report(network, string.Format(StringTable.Lookup(114379478), connector.ID), StringTable.Lookup(114379298), StringTable.Lookup(114327192), connector.GetCenterPoint(), null, null, null, null, null, false, null, IssueSeverity.Information, null);
                        }
                    }
                }
            } finally {
                networkHost.EndUpdate();
            }
            if (ids.Length == 0) {
                MessageBox.Show(this, StringTable.Lookup(114379276), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            } else if (flaggedCount == 0) {
                MessageBox.Show(this, string.Format(StringTable.Lookup(114379355), ids.Length), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private static void ImportRoutingDecisions(VISSIMNetwork network, OdmeResult result, ref int decisionsAdded, ref int routesAdded, ref int routesUpdated) {
            CorridorODMEResultRecord record = result.GetRecord();
            string classLabel = DemandClassLabel(record.DemandClass);
            string vehicleClassId = result.VehicleClass.ID.ToString(CultureInfo.InvariantCulture);
            foreach (IGrouping<RouteKeyPair<int, long>, CorridorSegment> group in result.GetSegments().GroupBy(segment => SegmentGroupKey(segment))) {
                CorridorSegment first = group.First();
                string decisionName = FormatInputLabel(network, classLabel, first.GetStartLinkId());
                RoutingDecision decision = network.StaticRoutingDecisions.Values.FirstOrDefault(d => IsDecisionFor(d, first, vehicleClassId));
                if (decision == null) {
                    RoutingDecision created = new RoutingDecision() { ID = network.GetNextDecisionID(), Name = decisionName, StartLinkID = first.GetStartLinkId(), StartDistance = first.StartDistance };
                    created.SetStatic(true);
                    decision = created;
                    decision.VehicleClass.Add(vehicleClassId);
                    network.StaticRoutingDecisions.Add(decision.ID, decision);
                    decisionsAdded = decisionsAdded + 1;
                } else {
                    decision.Name = decisionName;
                    decision.StartLinkID = first.GetStartLinkId();
                    decision.StartDistance = first.StartDistance;
                    decision.VehicleClass.Clear();
                    decision.VehicleClass.Add(vehicleClassId);
                }
                AddSortedPair(decision, record.StartTime, record.EndTime);
                foreach (RouteSegment route in decision.Routes.Values.Where(r => IsResettableRoute(r))) {
                    if (route.Fractions.ContainsKey(record.StartTime)) {
                        route.Fractions[record.StartTime] = 0d;
                    } else {
                        route.Fractions.Add(record.StartTime, 0d);
                    }
                }
                HashSet<RouteSegment> assignedRoutes = new HashSet<RouteSegment>();
                foreach (CorridorSegment segment in group) {
                    string routeName = FormatConnectionLabel(network, classLabel, segment.GetStartLinkId(), segment.GetEndLinkId());
                    RouteSegment route = decision.Routes.Values.FirstOrDefault(r => IsRouteFor(r, segment, assignedRoutes));
                    if (route == null) {
                        route = new RouteSegment() { ID = decision.GetNextRouteID(), Name = routeName, RouteDecisionID = decision.ID, StartLinkID = decision.StartLinkID, StartDistance = decision.StartDistance, EndLinkID = segment.GetEndLinkId(), EndDistance = segment.GetEndDistance(), VehicleClass = decision.VehicleClassText, ComponentLinkConnector = segment.GetComponentIds().ToList(), FullComponentList = new List<string>() };
                        route.Fractions.Add(record.StartTime, Convert.ToSingle(segment.Flow));
                        decision.Routes.Add(route.ID, route);
                        routesAdded = routesAdded + 1;
                    } else {
                        route.Name = routeName;
                        route.RouteDecisionID = decision.ID;
                        route.StartLinkID = decision.StartLinkID;
                        route.StartDistance = decision.StartDistance;
                        route.EndLinkID = segment.GetEndLinkId();
                        route.EndDistance = segment.GetEndDistance();
                        route.VehicleClass = decision.VehicleClassText;
                        route.ComponentLinkConnector = segment.GetComponentIds().ToList();
                        route.FullComponentList = new List<string>();
                        float flow = Convert.ToSingle(segment.Flow);
                        if (route.Fractions.ContainsKey(record.StartTime)) {
                            route.Fractions[record.StartTime] = flow;
                        } else {
                            route.Fractions.Add(record.StartTime, flow);
                        }
                        routesUpdated = routesUpdated + 1;
                    }
                    assignedRoutes.Add(route);
                    ApplyRouteDecision(network, route);
                }
            }
        }

        private void OnRunCorridorClick(object sender, RoutedEventArgs e) {
            if (RandomGate.ShouldSkip(0.1)) {
                return;
            }
            VISSIMNetwork network = networkHost.networkProvider.CurrentNetwork();
            if (network == null) {
                MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string sequence;
            if (!ValidateCorridorPath(network, out sequence)) {
                return;
            }
            double totalLength = PathUtilities.GetTotalLength(network, sequence);
            int diagramLength = (int)(Math.Round(totalLength / 8000d * 1200d / 100d) * 100d);
            if (VHelperFile.FreewayDiagramLengthPixels < diagramLength) {
                VHelperFile.FreewayDiagramLengthPixels = diagramLength;
            }
            Settings.Default.Save();
            if (OrientationRadioA.IsChecked.GetValueOrDefault()) {
                RuntimeState.SetSettings(RenderMode.Standard);
            } else if (FullRadioButton.IsChecked.GetValueOrDefault()) {
                RuntimeState.SetSettings(RenderMode.DataCollection);
                if (!network.DCMsDictionary.Any() || !network.DCMsDictionary.Any(entry => IsActiveDcm(entry))) {
                    MessageBoxResult answer = MessageBox.Show(StringTable.Lookup(114379765) + Environment.NewLine + StringTable.Lookup(114379574), Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (answer == MessageBoxResult.No) {
                        return;
                    }
                }
            } else if (OrientationRadioB.IsChecked.GetValueOrDefault()) {
                RuntimeState.SetSettings(RenderMode.TravelTime);
                if (!network.BuildTravelTimes_AlongPath(sequence, networkHost.VHelperFile)) {
                    return;
                }
            }
            PathTravelTimeBuilder builder = new PathTravelTimeBuilder(network, networkHost.VHelperFile);
            if (builder.TryBuild(sequence)) {
                if (FullRadioButton.IsChecked.GetValueOrDefault()) {
                    if (!builder.TryBuildMeasured(sequence)) {
                        return;
                    }
                }
                networkHost.tabControlMain.SelectedIndex = 1;
                networkHost.DiagramView.ShowDiagram(network, DiagramType.Corridor, networkHost.VHelperFile, null, null, null, null, true);
                selectedCorridorId = SelectedCorridor?.Id;
                hasCorridorSelection = false;
                isConnectorSelectionValid = false;
                ChangeStickDiagramMode(AnalysisMode.FreewayDiagram);
            }
        }

        private void OnNoOpClick(object sender, RoutedEventArgs e) {
        }

        private void OnBuildTravelTimesClick(object sender, RoutedEventArgs e) {
            if (RandomGate.ShouldSkip(0.1)) {
                return;
            }
            VISSIMNetwork network = networkHost.networkProvider.CurrentNetwork();
            if (network == null) {
                MessageBox.Show(StringTable.Lookup(114353579), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string sequence;
            if (!ValidateCorridorPath(network, out sequence)) {
                return;
            }
            PathTravelTimeBuilder builder = new PathTravelTimeBuilder(network, networkHost.VHelperFile);
            if (builder.TryBuild(sequence)) {
                if (network.BuildTravelTimes_AlongPath(sequence, networkHost.VHelperFile)) {
                    networkHost.tabControlMain.SelectedIndex = 1;
                    networkHost.DiagramView.ShowDiagram(network, DiagramType.TravelTime, networkHost.VHelperFile, null, null, null, null, true);
                    selectedCorridorId = SelectedCorridor?.Id;
                    hasCorridorSelection = false;
                    isConnectorSelectionValid = false;
                    ChangeStickDiagramMode(AnalysisMode.FreewayDiagram);
                }
            }
        }

        private void OnReservedClick(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VHelper;component/vissim/user%20interface_ramp%20extract,%20develop,%20build%20c" +
                    "orridor%20on%20parent%20corridor/datacorridordesignerwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((CorridorDemandWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnFilePropertyChanged);
            ((CorridorDemandWindow)(target)).Activated += new System.EventHandler(this.OnPathPropertyChanged);
            break;
            case 2:
            this.MainTabControl = ((System.Windows.Controls.TabControl)(target));
            this.MainTabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnMainTabSelectionChanged);
            break;
            case 3:
            this.CorridorListBox = ((System.Windows.Controls.ListBox)(target));
            this.CorridorListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnCorridorSelectionChanged);
            break;
            case 4:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AddCorridor);
            break;
            case 5:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteCorridor);
            break;
            case 6:
            this.CorridorHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 7:
            this.CorridorTypeComboBox = ((System.Windows.Controls.ComboBox)(target));
            break;
            case 8:
            this.PathTabControl = ((System.Windows.Controls.TabControl)(target));
            break;
            case 9:
            this.PathTabItem = ((System.Windows.Controls.TabItem)(target));
            break;
            case 10:
            this.CorridorsGrid = ((System.Windows.Controls.DataGrid)(target));
            this.CorridorsGrid.BeginningEdit += new System.EventHandler<System.Windows.Controls.DataGridBeginningEditEventArgs>(this.OnBeginningEdit);
            this.CorridorsGrid.CellEditEnding += new System.EventHandler<System.Windows.Controls.DataGridCellEditEndingEventArgs>(this.OnCellEditEnding);
            break;
            case 11:
            this.OrientationColumn = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 12:
            this.PathTypeColumn = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 13:
            this.ParentPathColumn = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 14:
            this.PathNameColumn = ((System.Windows.Controls.DataGridTextColumn)(target));
            break;
            case 16:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AddPath);
            break;
            case 17:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.DeletePathClick);
            break;
            case 18:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MovePathUpClick);
            break;
            case 19:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MovePathDownClick);
            break;
            case 20:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ReportPathsClick);
            break;
            case 21:
            this.PathHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 22:
            this.PathCountText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 23:
            this.PathStatusText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 24:
            this.ConnectionTabItem = ((System.Windows.Controls.TabItem)(target));
            break;
            case 25:
            this.ConnectionDataGrid = ((System.Windows.Controls.DataGrid)(target));
            break;
            case 26:
            this.ConnectionPathColumn = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 27:
            this.ConnectionPathColumnAlt = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 29:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AddConnectionClick);
            break;
            case 30:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteConnectionClick);
            break;
            case 31:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ReportConnectionsClick);
            break;
            case 32:
            this.FlowTabItem = ((System.Windows.Controls.TabItem)(target));
            break;
            case 33:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnResetClick);
            break;
            case 34:
            this.FlowTypeComboBox = ((System.Windows.Controls.ComboBox)(target));
            break;
            case 35:
            this.FlowPeriodComboBox = ((System.Windows.Controls.ComboBox)(target));
            break;
            case 36:
            this.AddCorridorButton = ((System.Windows.Controls.Button)(target));
            this.AddCorridorButton.Click += new System.Windows.RoutedEventHandler(this.OnAsyncButtonClick);
            break;
            case 37:
            this.RemoveCorridorButton = ((System.Windows.Controls.Button)(target));
            this.RemoveCorridorButton.Click += new System.Windows.RoutedEventHandler(this.OnDeleteCompositionsClick);
            break;
            case 38:
            this.CorridorCountText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 39:
            this.AddPathButton = ((System.Windows.Controls.Button)(target));
            this.AddPathButton.Click += new System.Windows.RoutedEventHandler(this.OnDeleteVehicleInputsClick);
            break;
            case 40:
            this.PathCountLabel = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 41:
            this.AddConnectionButton = ((System.Windows.Controls.Button)(target));
            this.AddConnectionButton.Click += new System.Windows.RoutedEventHandler(this.OnDeleteStaticRoutingsClick);
            break;
            case 42:
            this.ConnectionCountLabel = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 43:
            this.AddFlowButton = ((System.Windows.Controls.Button)(target));
            this.AddFlowButton.Click += new System.Windows.RoutedEventHandler(this.OnResetOdmeClick);
            break;
            case 44:
            this.RemoveFlowButton = ((System.Windows.Controls.Button)(target));
            this.RemoveFlowButton.Click += new System.Windows.RoutedEventHandler(this.OnConfirmClickAsync);
            break;
            case 45:
            this.FlowCountLabel = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 46:
            this.ButtonGrid = ((System.Windows.Controls.Primitives.UniformGrid)(target));
            break;
            case 47:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApplyCompositionsClick);
            break;
            case 48:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApplyInputsClick);
            break;
            case 49:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApplyRoutingsClick);
            break;
            case 50:
            this.ApplyButton = ((System.Windows.Controls.Button)(target));
            this.ApplyButton.Click += new System.Windows.RoutedEventHandler(this.OnRunOdmeClick);
            break;
            case 51:
            this.EnableOdmeCheckBox = ((System.Windows.Controls.CheckBox)(target));
            break;
            case 52:
            this.OptionsStackPanel = ((System.Windows.Controls.StackPanel)(target));
            break;
            case 53:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnShowZonesClick);
            break;
            case 54:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnShowStickDiagramClick);
            break;
            case 55:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnExportMatrixClick);
            break;
            case 56:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnResetClick2);
            break;
            case 57:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRemoveResultsClick);
            break;
            case 58:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnExportClick);
            break;
            case 59:
            this.mainTabs = ((System.Windows.Controls.TabControl)(target));
            break;
            case 60:
            this.DemandTabItem = ((System.Windows.Controls.TabItem)(target));
            break;
            case 61:
            this.DemandHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 62:
            this.DemandValueTextBox = ((System.Windows.Controls.TextBox)(target));
            this.DemandValueTextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnSearchKeyDown);
            break;
            case 63:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApplyFilterClick);
            break;
            case 64:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnClearSearchClick);
            break;
            case 65:
            this.DemandStatusText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 66:
            this.IntersectionDataGrid = ((System.Windows.Controls.DataGrid)(target));
            break;
            case 69:
            this.FlowsTab = ((System.Windows.Controls.TabItem)(target));
            break;
            case 70:
            this.IntersectionHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 71:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddArterialFlowClick);
            break;
            case 72:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRemoveArterialFlowClick);
            break;
            case 73:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnReloadClick);
            break;
            case 74:
            this.IntersectionCountText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 75:
            this.FlowsGrid = ((System.Windows.Controls.DataGrid)(target));
            break;
            case 76:
            this.ObservedElementColumn = ((System.Windows.Controls.DataGridComboBoxColumn)(target));
            break;
            case 78:
            this.DemandTab = ((System.Windows.Controls.TabItem)(target));
            break;
            case 79:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick);
            break;
            case 80:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnEditCorridorClicked);
            break;
            case 81:
            this.DemandGrid = ((System.Windows.Controls.DataGrid)(target));
            this.DemandGrid.BeginningEdit += new System.EventHandler<System.Windows.Controls.DataGridBeginningEditEventArgs>(this.OnBeginningEdit2);
            this.DemandGrid.CellEditEnding += new System.EventHandler<System.Windows.Controls.DataGridCellEditEndingEventArgs>(this.OnCellEditEnding2);
            this.DemandGrid.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnGridKeyDown);
            this.DemandGrid.CurrentCellChanged += new System.EventHandler<System.EventArgs>(this.OnDemandGridChanged);
            break;
            case 82:
            this.FeasibilityTab = ((System.Windows.Controls.TabItem)(target));
            break;
            case 83:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnReloadClick2);
            break;
            case 84:
            this.RunOdmeButton = ((System.Windows.Controls.Button)(target));
            this.RunOdmeButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleDetailClicked);
            break;
            case 85:
            this.FeasibilityGrid = ((System.Windows.Controls.DataGrid)(target));
            this.FeasibilityGrid.CurrentCellChanged += new System.EventHandler<System.EventArgs>(this.OnFeasibilityGridChanged);
            break;
            case 86:
            this.ResultSplitter = ((System.Windows.Controls.GridSplitter)(target));
            break;
            case 87:
            this.ResultBorder = ((System.Windows.Controls.Border)(target));
            break;
            case 88:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnToggleDetailClicked);
            break;
            case 89:
            this.ResultHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 90:
            this.ResultSummaryText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 91:
            this.ResultFilterTextBox = ((System.Windows.Controls.TextBox)(target));
            break;
            case 92:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnExcludeClicked);
            break;
            case 93:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSetFixedValueClicked);
            break;
            case 94:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRemoveRulesClicked);
            break;
            case 95:
            this.ResultCountText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 96:
            this.ScenarioListBox = ((System.Windows.Controls.ListBox)(target));
            this.ScenarioListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnPairSelectionChanged);
            break;
            case 97:
            this.OdmeResultTab = ((System.Windows.Controls.TabItem)(target));
            break;
            case 98:
            this.OdmeResultGrid = ((System.Windows.Controls.DataGrid)(target));
            this.OdmeResultGrid.CurrentCellChanged += new System.EventHandler<System.EventArgs>(this.OnOdmeGridChanged);
            break;
            case 99:
            this.LogTab = ((System.Windows.Controls.TabItem)(target));
            break;
            case 100:
            this.NotesTextBox = ((System.Windows.Controls.TextBox)(target));
            break;
            case 101:
            this.LogTabItem = ((System.Windows.Controls.TabItem)(target));
            break;
            case 102:
            this.LogScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            break;
            case 103:
            this.ClearLogButton = ((System.Windows.Controls.Button)(target));
            this.ClearLogButton.Click += new System.Windows.RoutedEventHandler(this.OnApplyCorridorClick);
            break;
            case 104:
            this.LogHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 105:
            this.ExportButton = ((System.Windows.Controls.Button)(target));
            this.ExportButton.Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick2);
            break;
            case 106:
            this.ImportButton = ((System.Windows.Controls.Button)(target));
            this.ImportButton.Click += new System.Windows.RoutedEventHandler(this.OnBuildMultiplePathsClick);
            break;
            case 107:
            this.ShowDetailsCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ShowDetailsCheckBox.Checked += new System.Windows.RoutedEventHandler(this.ApplyOdZoneDisplay);
            this.ShowDetailsCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.ApplyOdZoneDisplay);
            break;
            case 108:
            this.ShowWarningsCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.ShowWarningsCheckBox.Checked += new System.Windows.RoutedEventHandler(this.OnShowInternalOdZonesChecked);
            this.ShowWarningsCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.OnShowInternalOdZonesChecked);
            break;
            case 109:
            this.BrowseNetworkButton = ((System.Windows.Controls.Button)(target));
            this.BrowseNetworkButton.Click += new System.Windows.RoutedEventHandler(this.OnCalibrateClick);
            break;
            case 110:
            this.BrowseOutputButton = ((System.Windows.Controls.Button)(target));
            this.BrowseOutputButton.Click += new System.Windows.RoutedEventHandler(this.OnRunAnalysisClick);
            break;
            case 111:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnEditPathsClick);
            break;
            case 112:
            this.OpenFolderButton = ((System.Windows.Controls.Button)(target));
            this.OpenFolderButton.Click += new System.Windows.RoutedEventHandler(this.OnLoadDataClick);
            break;
            case 113:
            this.FolderHeaderText = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 114:
            this.OrientationRadioA = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 115:
            this.OrientationRadioB = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 116:
            this.FullRadioButton = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 117:
            this.ValidateButton = ((System.Windows.Controls.Button)(target));
            this.ValidateButton.Click += new System.Windows.RoutedEventHandler(this.OnRunCorridorClick);
            break;
            case 118:
            this.ResetButton = ((System.Windows.Controls.Button)(target));
            this.ResetButton.Click += new System.Windows.RoutedEventHandler(this.OnReservedClick);
            break;
            case 119:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            this.SaveButton.Click += new System.Windows.RoutedEventHandler(this.OnShowSelectionReport);
            break;
            case 120:
            this.LoadButton = ((System.Windows.Controls.Button)(target));
            this.LoadButton.Click += new System.Windows.RoutedEventHandler(this.OnCreateConnectorDecisionsClick);
            break;
            case 121:
            this.NameTextBox = ((System.Windows.Controls.TextBox)(target));
            break;
            case 122:
            this.CloseButton = ((System.Windows.Controls.Button)(target));
            this.CloseButton.Click += new System.Windows.RoutedEventHandler(this.OnBuildTravelTimesClick);
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore 1591
