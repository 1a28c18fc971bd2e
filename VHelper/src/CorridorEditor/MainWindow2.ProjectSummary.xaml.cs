/*
 * Builds the project overview that the window shows and runs the crossing-override actions.
 * RefreshSummaries computes three network count strings, then calls UpdateProjectSummaries, which
 * fills the project-level strings and file status lines and raises PropertyChanged for all of them
 * at once. When no network is loaded, every summary falls back to a dash or a "Not loaded" style
 * text. Conflict-area overrides are stored in VHelperFile.GradeSeparatedCrossings, and each change
 * is followed by a clear-and-recheck of conflict-area diagnostics. The grade-separated crossing
 * editor is a modal window built in code, whose controls and handlers live on a
 * CrossingEditorContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
    {
        private void OnRunCheckClicked(object sender, RoutedEventArgs e)
        {
            // Without both a file path and a loaded network there is nothing to check, so the
            // click is ignored.
            if (!HasOpenProject)
                return;
            OnOpenInfoWindow(sender, e);
        }

        private void OnRefreshClicked(object sender, RoutedEventArgs e)
        {
            // Uses the same guard as the check button, so the signal window opens only for an open
            // project.
            if (!HasOpenProject)
                return;
            ShowSignalWindow(1);
        }

        /// <summary>
        /// True only when a non-blank file path is set and the provider returns a network; a
        /// provider that is null also counts as no project.
        /// </summary>
        public bool HasOpenProject =>
            !string.IsNullOrWhiteSpace(CurrentFilePath) &&
            networkProvider?.CurrentNetwork() != null;

        // ==================== 项目概览属性 ====================
        public string ProjectNameSummary { get; private set; } = null;
        /// <summary>
        /// These summaries have private setters that raise no notification, so the UI sees new
        /// values only after UpdateProjectSummaries raises PropertyChanged for each of them at its
        /// end.
        /// </summary>
        public string ProjectVersionSummary { get; private set; } = null;
        public string ProjectTrafficDataSummary { get; private set; } = null;
        public string ProjectRoutingSummary { get; private set; } = null;
        public string ProjectCorridorSummary { get; private set; } = null;
        public string ProjectODMESummary { get; private set; } = null;
        public string ProjectVissimFileStatus { get; private set; } = null;
        public string ProjectSettingsFileStatus { get; private set; } = null;
        public string ProjectDatabaseFileStatus { get; private set; } = null;
        public string ProjectDatabaseContentsSummary { get; private set; } = null;

        private void OnShowProjectClicked(object sender, RoutedEventArgs e)
        {
            // Needs only a file path, not a loaded network, because the preview window is given
            // just the path.
            if (string.IsNullOrWhiteSpace(CurrentFilePath))
                return;

            // Show is non-modal, so the preview stays open beside this window; Owner keeps it on
            // top of this window and closes it along with this window.
            new TablePreviewWindow(CurrentFilePath) { Owner = this }.Show();
        }

        // ==================== 刷新 ====================
        public string TurningCountSummary
        {
            // The value is stored in the selectedNetworkName field, and setting it raises
            // PropertyChanged straight away instead of waiting for the batch at the end of
            // UpdateProjectSummaries.
            get => selectedNetworkName;
            private set
            {
                selectedNetworkName = value;
                RaisePropertyChanged(nameof(TurningCountSummary));
            }
        }
        public string LinkCountSummary
        {
            get => linkCountText;
            private set
            {
                linkCountText = value;
                RaisePropertyChanged(nameof(LinkCountSummary));
            }
        }

        public string StreetLightSummary
        {
            get => selectedZoneName;
            private set
            {
                selectedZoneName = value;
                RaisePropertyChanged(nameof(StreetLightSummary));
            }
        }

        private void RefreshSummaries()
        {
            var network = networkProvider?.CurrentNetwork();

            // With no network, the three count summaries reset to an em dash, but the project
            // summaries are still rebuilt so the name and file status lines stay current.
            if (network == null)
            {
                TurningCountSummary = "\u2014";
                LinkCountSummary = "\u2014";
                StreetLightSummary = "\u2014";

                UpdateProjectSummaries();
                return;
            }

            // Counts nodes that have turning movements; the distinct figure joins every FromLinkNo
            // in each node's movement keys with the node's own LinkNo, so a link seen at several
            // nodes is counted once.
            var turningCount = network.Nodes.Values.Count(n => n.HasTurningMovements());
            var turningDistinct = network.Nodes.Values
                .SelectMany(n => n.TurningMovements.Keys.Select(k => k.FromLinkNo).Concat(new[] { n.LinkNo }))
                .Distinct().Count();
            // Link intervals are connectors with speed data; the distinct figure pools each
            // connector's LinkNo and RelatedLinkNo. For example, two connectors 5→7 and 7→9 give
            // {5,7,9}, which is 3 links.
            var linkCount = network.LinkConnectorsDict.Values.Count(wn => wn.HasLinkSpeedData());
            var linkDistinct = network.LinkConnectorsDict.Values
                .SelectMany(l => new[] { l.LinkNo, l.RelatedLinkNo() })
                .Distinct().Count();

            // A zero count shows a dash instead of "0 links, 0 intersections", even when the
            // distinct figure is not zero.
            TurningCountSummary = turningCount > 0
                ? $"{turningDistinct} links, {turningCount} intersections"
                : "\u2014";
            LinkCountSummary = linkCount > 0
                ? $"{linkDistinct} links, {linkCount} intervals"
                : "\u2014";

            // StreetLight data counts only when it exists and has a positive zone dimension; for
            // example, 40 zones and 1,200 records read "40 zones, 1200 records".
            StreetLightSummary = VHelperFile?.StreetLightODData != null
                && VHelperFile.StreetLightODData.ZoneDimension() > 0
                    ? $"{VHelperFile.StreetLightODData.ZoneDimension()} zones, {VHelperFile.StreetLightODData.RecordCount()} records"
                    : "\u2014";

            UpdateProjectSummaries();
        }


        private void UpdateProjectSummaries()
        {
            var network = networkProvider?.CurrentNetwork();
            // Same test as HasOpenProject, evaluated once against the network fetched here so that
            // all the strings below agree.
            bool hasNetwork =
                !string.IsNullOrWhiteSpace(CurrentFilePath) &&
                network != null;

            ProjectNameSummary = string.IsNullOrWhiteSpace(CurrentFilePath)
                ? "\u2014"
                : Path.GetFileName(CurrentFilePath);

            // A missing VHelperFile shows format version 0 rather than hiding the version line.
            ProjectVersionSummary = hasNetwork
                ? string.Format(
                    CultureInfo.CurrentCulture,
                    "VISSIM {0} | VHelper {1}",
                    network.VissimVersion,
                    VHelperFile?.VHelperFileFormatVersion ?? 0)
                : "\u2014";

            // Every count falls back to 0 through ?? when there is no network, so the format calls
            // below never touch a null network.
            int vissimLinkCount = network?.LinkConnectorsDict.Values
                .Count(LinkConnectorExtension.HasLinkSpeedData) ?? 0;
            int vissimLinkDistinct = network?.LinkConnectorsDict.Values
                .SelectMany(LinkConnectorExtension.GetOrderedLinkAndRelatedLinkNo)
                .Distinct()
                .Count() ?? 0;
            int vissimTurnCount = network?.Nodes.Values
                .Count(NodeExtension.HasTurningMovements) ?? 0;
            int vissimTurnDistinct = network?.Nodes.Values
                .SelectMany(NodeExtension.GetOrderedFromAndToForTMs)
                .Distinct()
                .Count() ?? 0;
            // The number of decisions is the sum of item counts over the static, partial and
            // parking dictionaries, held as a long. For example, static sets of 3 and 4 plus one
            // partial set of 5 give "3 decision sets, 12 route decisions".
            long routingDecisionCount = network != null
                ? network.StaticRoutingDecisions.Values.Sum(item => item.Count)
                + network.PartialRoutingDecisions.Values.Sum(item => item.Count)
                + network.ParkingRoutingDecisions.Values.Sum(item => item.Count)
                : 0L;
            int routeCount = network != null
                ? network.StaticRoutingDecisions.Count
                + network.PartialRoutingDecisions.Count
                + network.ParkingRoutingDecisions.Count
                : 0;

            ProjectRoutingSummary = hasNetwork
                ? string.Format(CultureInfo.CurrentCulture, "{0:N0} decision sets, {1:N0} route decisions", routeCount, routingDecisionCount)
                : "Not loaded";

            int streetLightLinkCount = VHelperFile?.StreetLightODData?.ZoneDimension() ?? 0;
            int streetLightRecordCount = VHelperFile?.StreetLightODData?.RecordCount() ?? 0;
            // The format picks arguments by index: {1}/{0} prints the link-speed interval count
            // over the distinct link count, and {5}/{4} prints StreetLight records over zone
            // dimension. For example, 12 intervals on 30 links and 900 records over 40 zones read
            // "12/30 ...; StreetLight: 900/40".
            ProjectTrafficDataSummary = hasNetwork
                ? string.Format(
                    CultureInfo.CurrentCulture,
                    "{1:N0}/{0:N0} existing turn/link speeds; StreetLight: {5:N0}/{4:N0}",
                    vissimLinkDistinct,
                    vissimLinkCount,
                    vissimTurnDistinct,
                    vissimTurnCount,
                    streetLightLinkCount,
                    streetLightRecordCount)
                : "Not loaded";
            // Only corridors with no EndAtVhdTime are counted. A null VHelperFile or null list
            // becomes an empty list, and the summary then shows the plain text "0".
            var corridors = VHelperFile?.FreewayCorridors?
                .Where(item => item.EndAtVhdTime is null)
                .ToList() ?? new List<FreewayCorridorDefinition>();
            int enabledCorridorCount = corridors.Count(item => item.Enabled);
            int disabledCorridorCount = corridors.Count(item => !item.Enabled);
            ProjectCorridorSummary = corridors.Count > 0
                ? string.Format(CultureInfo.CurrentCulture, "{0:N0} enabled, {1:N0} disabled", enabledCorridorCount, disabledCorridorCount)
                : "0";

            int generatedAssignmentDefinitionCount = VHelperFile?.GeneratedZoneAssignments?.Count(item => !item.IsRetired) ?? 0;
            int odmeResultCount = VHelperFile?.CorridorODMEResults?.Count(item => item.Enabled) ?? 0;

            // Built even without a network, because both counts come only from VHelperFile and
            // default to 0.
            ProjectODMESummary = string.Format(
                CultureInfo.CurrentCulture,
                "Zone assignments: {0:N0} enabled; last run: {1:N0} enabled",
                generatedAssignmentDefinitionCount,
                odmeResultCount);

            // The settings file sits beside the project file with ".vHelperFile" appended to the
            // full name. Both paths stay null without a project, and DescribeFile shows null as
            // "not set".
            string settingsPath = string.IsNullOrWhiteSpace(CurrentFilePath)
                ? null
                : CurrentFilePath + ".vHelperFile";
            string databasePath = string.IsNullOrWhiteSpace(CurrentFilePath)
                ? null
                : NetworkDatabase.ResolveDatabasePath(CurrentFilePath);

            ProjectVissimFileStatus = DescribeFile(CurrentFilePath);
            ProjectSettingsFileStatus = DescribeFile(settingsPath);
            ProjectDatabaseFileStatus = DescribeFile(databasePath);

            // Prints turn-movement and link counts as {0}/{1}, then StreetLight records over zone
            // dimension as {3}/{2}, followed by enabled ODME results.
            ProjectDatabaseContentsSummary = hasNetwork
                ? string.Format(
                    CultureInfo.CurrentCulture,
                    "{0:N0}/{1:N0} turn/link speeds; StreetLight: {3:N0}/{2:N0}; ODME results: {4:N0}",
                    vissimTurnCount,
                    vissimLinkCount,
                    streetLightLinkCount,
                    streetLightRecordCount,
                    odmeResultCount)
                : "No connected VISSIM network";


            // 通知所有概览属性
            RaisePropertyChanged(nameof(HasOpenProject));
            // These properties have no notifying setters, so each name must be raised here;
            // leaving one out leaves its binding showing the old text.
            RaisePropertyChanged(nameof(ProjectNameSummary));
            RaisePropertyChanged(nameof(ProjectVersionSummary));
            RaisePropertyChanged(nameof(ProjectRoutingSummary));
            RaisePropertyChanged(nameof(ProjectTrafficDataSummary));
            RaisePropertyChanged(nameof(ProjectCorridorSummary));
            RaisePropertyChanged(nameof(ProjectODMESummary));
            RaisePropertyChanged(nameof(ProjectVissimFileStatus));
            RaisePropertyChanged(nameof(ProjectSettingsFileStatus));
            RaisePropertyChanged(nameof(ProjectDatabaseFileStatus));
            RaisePropertyChanged(nameof(ProjectDatabaseContentsSummary));
        }

        // ✅ v7.1.5：单个文件单行状态摘要
        private static string DescribeFile(string path)
        {
            // A blank or null path returns a fixed "not set" line before any file system call is
            // made.
            if (string.IsNullOrWhiteSpace(path))
                return "— not set";

            // Any exception from the file lookups, such as a path that cannot be read, is turned
            // into an "Unavailable" line so the summary refresh cannot fail here.
            try
            {
                string name = Path.GetFileName(path);
                if (!File.Exists(path))
                    return name + " | Missing";

                var info = new FileInfo(path);

                // The modification time is the local LastWriteTime in a fixed year-month-day
                // layout. The size comes from FormatFileSize, for example "project.inpx | 2.4 MB |
                // 2024-...".
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "{0} | {1} | {2:yyyy-MM-dd HH:mm:ss}",
                    info.Name,
                    FormatFileSize(info.Length),
                    info.LastWriteTime);
            }
            catch (Exception)
            {
                return Path.GetFileName(path) + " | Unavailable";
            }
        }



        private static string FormatFileSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            // Negative lengths are clamped to 0, so the loop and the format always see a
            // non-negative value.
            double value = Math.Max(0L, bytes);
            int unitIndex = 0;

            // Divides by 1024 until the value is below 1024 or the GB unit is reached. For
            // example, 1,536 bytes become 1.5 KB, and 5 TB stays as 5120 GB.
            while (value >= 1024.0 && unitIndex < units.Length - 1)
            {
                value /= 1024.0;
                unitIndex++;
            }

            // Bytes and any value of 10 or more show no decimals, while smaller scaled values keep
            // one. So 15,360 bytes read "15 KB" and 1,536 bytes read "1.5 KB".
            string format = unitIndex == 0 || value >= 10.0 ? "0" : "0.0";
            return value.ToString(format, CultureInfo.CurrentCulture) + " " + units[unitIndex];
        }


        /// <summary>
        /// Compares the network by reference and the path by ordinal string equality, so it is true
        /// only when both still match what the window currently holds.
        /// </summary>
        private bool IsCurrentNetwork(VHelper.VISSIMNetwork network, string path) =>
            ReferenceEquals(networkProvider.CurrentNetwork(), network) &&
            CurrentFilePath == path;


        private void SetPendingOsmPath(string path)
        {
            // Keeps the text in lastMessage and hands it to the error list's notice, together with
            // the automatic OSM download setting; that setting counts as true when there is no
            // VHelperFile.
            lastMessage = path;
            errorMessageList.SetNotice(VHelperFile?.AutomaticallyDownloadCrossingOsm ?? true, path);
        }


        private void ReportLoadError(VHelper.VISSIMNetwork network, Exception ex)
        {
            // Records an Error-severity diagnostic against the network carrying the exception
            // message and a recovery hint, with no location or linked objects. The notice then
            // changes to a failure text, and the list is redrawn.
            DiagnosticReporter.Report(
                network,
                "OSM crossing download did not complete.",
                ex.Message,
                "Open the External Data panel and download the OSM crossing file for this network, or import an existing OSM XML file.",
                default(Point),
                null,
                null,
                null,
                null,
                null,
                false,
                null,
                IssueSeverity.Error,
                null);
            SetPendingOsmPath("OSM download failed");
            RefreshErrorMessages();
        }


        private void ClearAndRecheckConflicts()
        {
            var network = networkProvider.CurrentNetwork();
            if (network == null)
                return;

            // Only conflict-area diagnostics are removed from the network before the check runs
            // again, so issues in other categories stay in ErrorMessages across the recheck.
            ClearErrorMessages();
            network.ErrorMessages.RemoveAll(item => item is DiagnosticIssue diagnostic &&
                                                   diagnostic.Category == DiagnosticIssueCategory.ConflictArea);
            network.CheckCoding_ConflictAreas();
            RefreshErrorMessages();
        }

        private void OnApplyCrossingOverrideClicked(object sender, RoutedEventArgs e)
        {
            var network = networkProvider.CurrentNetwork();
            // The selected grid row must be a ConflictIssue whose conflict area can be found in
            // the current network; any other selection, or none, ends the handler.
            var area = (errorMessageList.GetItemsGrid().SelectedItem as ConflictIssue)?.FindConflictArea(network);
            if (area == null)
                return;

            // A null geometry signature ends the handler, so every stored override carries a
            // signature.
            var signature = ConnectionAnalyzer.GetGeometrySignature(network, area);
            if (signature == null)
                return;

            // When the two roads already share link lanes, the pair is only reported as
            // grade-separated and no override is added.
            if (ConnectorConflictChecker.ShareLinkLanes(network.GetRoad(area.LinkNo()), network.GetRoad(area.RelatedLinkNo())))
            {
                // Dialogs prefer ownerWindow as their parent and fall back to this window when it
                // is null.
                Window infoOwner = (Window)ownerWindow ?? this;
                MessageBox.Show(infoOwner, "The selected pair is already recognized as grade-separated.", "Already Grade-Separated", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Window owner = (Window)ownerWindow ?? this;
            if (MessageBox.Show(owner, string.Format("Force conflict area {0} to be excluded from conflict checks?", area.ID) + "\r\n\r\nProject-level geometry exclusion.", "Force Grade-Separated Crossing", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // The override list is created on first use, because the project file may hold none.
            if (VHelperFile.GradeSeparatedCrossings == null)
                VHelperFile.GradeSeparatedCrossings = new List<ConflictCrossingOverride>();

            // Entries that Matches reports for this link pair are removed before the new one is
            // added, which keeps a single override per pair when the button is used again.
            VHelperFile.GradeSeparatedCrossings.RemoveAll(item => item.Matches(area.LinkNo(), area.RelatedLinkNo()));
            VHelperFile.GradeSeparatedCrossings.Add(new ConflictCrossingOverride
            {
                ConflictAreaID = area.ID,
                LinkA = area.LinkNo(),
                LinkB = area.RelatedLinkNo(),
                GeometrySignature = signature
            });
            // Reruns the conflict-area check after the list changes, so the list shown is rebuilt
            // with the new override stored.
            ClearAndRecheckConflicts();
        }

        private void ShowCrossingEditorWindow(object sender, RoutedEventArgs e)
        {
            var context = new CrossingEditorContext();
            context.Owner = this;
            // The editor does not open in expert mode or without an open project, even though the
            // context has already been created.
            if (isExpertMode || !HasOpenProject)
                return;

            context.Network = networkProvider.CurrentNetwork();
            if (context.Network == null)
                return;

            // The dialog is owned by ownerWindow when it is set, otherwise by this window, and it
            // opens centered on that owner.
            context.OwnerWindow = new Window
            {
                Title = "Grade-Separated Crossings",
                Owner = (Window)ownerWindow ?? this,
                Icon = this.Icon,
                Width = 790,
                Height = 520,
                MinWidth = 640,
                MinHeight = 420,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The DockPanel layout relies on the order in which children are added. The header
            // docks top and the footer docks bottom, and the tab control, added last, fills the
            // space left over.
            var root = new DockPanel { Margin = new Thickness(14) };
            context.OwnerWindow.Content = root;

            var header = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            header.Children.Add(new TextBlock
            {
                Text = "Link pairs listed here are excluded from the conflict-area crossing check. Review each override before running the simulation.",
                TextWrapping = TextWrapping.Wrap
            });
            context.EnableOptionCheckBox = new CheckBox
            {
                Content = "I have reviewed the crossing-issue checker findings.",
                Margin = new Thickness(0, 8, 0, 0),
                ToolTip = "Apply after the crossing-issue checker page has been reviewed."
            };
            // A two-way binding with the PropertyChanged trigger writes the acknowledgement into
            // VHelperFile as soon as the box is toggled, not when focus leaves it.
            context.EnableOptionCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("CrossingIssueCheckerAcknowledged")
            {
                Source = VHelperFile,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            header.Children.Add(context.EnableOptionCheckBox);

            context.StatusText = new TextBlock
            {
                Foreground = Brushes.DimGray,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0)
            };
            header.Children.Add(context.StatusText);

            var buttonRow = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            header.Children.Add(buttonRow);

            context.OpenFileButton = new Button { Content = "Open OSM File...", Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 6, 0) };
            context.ReloadButton = new Button { Content = "Reload", Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 6, 0) };
            // The button captioned "Edit" is the one stored as RemoveOverrideButton and is wired
            // to OnBeginEditClick further down; the footer's "Save" button is AddOverrideButton
            // and is wired to OnEndEditClick.
            context.RemoveOverrideButton = new Button { Content = "Edit", Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 6, 0) };
            DockPanel.SetDock(context.OpenFileButton, Dock.Left);
            buttonRow.Children.Add(context.OpenFileButton);
            DockPanel.SetDock(context.ReloadButton, Dock.Left);
            buttonRow.Children.Add(context.ReloadButton);
            DockPanel.SetDock(context.RemoveOverrideButton, Dock.Left);
            buttonRow.Children.Add(context.RemoveOverrideButton);

            header.Children.Add(new TextBlock
            {
                Text = "Double-click a crossing to add it as an override.",
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            });

            var linksText = new TextBlock
            {
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            linksText.Inlines.Add("See also: ");
            var conflictAreaLink = new Hyperlink(new Run("Conflict areas")) { NavigateUri = new Uri("https://docs.example/conflict-areas") };
            var osmLink = new Hyperlink(new Run("OSM data")) { NavigateUri = new Uri("https://docs.example/osm-data") };
            // Both help links pass navigation to the error list's handler, because a Hyperlink
            // outside a navigation host does nothing with its NavigateUri by itself.
            conflictAreaLink.RequestNavigate += errorMessageList.OnHelpLinkNavigate;
            osmLink.RequestNavigate += errorMessageList.OnHelpLinkNavigate;
            linksText.Inlines.Add(conflictAreaLink);
            linksText.Inlines.Add(" | ");
            linksText.Inlines.Add(osmLink);
            header.Children.Add(linksText);

            var footer = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);

            var removeButton = new Button { Content = "Remove", Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 8, 0) };
            context.AddOverrideButton = new Button { Content = "Save", Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 8, 0) };
            var close = new Button { Content = "Close", Padding = new Thickness(16, 3, 16, 3), IsCancel = true };
            footer.Children.Add(removeButton);
            footer.Children.Add(context.AddOverrideButton);
            footer.Children.Add(close);

            context.MainTabs = new TabControl();
            root.Children.Add(context.MainTabs);
            context.CrossingsGrid = CreateGrid();
            context.OverridesGrid = CreateGrid();
            context.MainTabs.Items.Add(new TabItem { Header = "Crossings", Content = context.CrossingsGrid });
            context.MainTabs.Items.Add(new TabItem { Header = "Overrides", Content = context.OverridesGrid });

            // The refresh action and the source subscription are set up before the first refresh.
            // The Closed event routes to OnUnloaded, the handler paired with the PropertyChanged
            // subscription made here.
            context.RefreshAction = context.RefreshGrids;
            context.SourceFile = VHelperFile;
            context.SourceFilePropertyHandler = context.OnSourcePropertyChanged;
            context.SourceFile.PropertyChanged += context.SourceFilePropertyHandler;
            context.OwnerWindow.Closed += context.OnUnloaded;
            // The grids are filled once before the button handlers are attached and the modal loop
            // starts.
            context.RefreshAction();
            context.OpenFileButton.Click += context.OnOpenFileClick;
            context.ReloadButton.Click += context.OnResetClick;
            removeButton.Click += context.OnRemoveOverrideClick;
            context.SetBusyAction = context.RunReloadAsync;
            context.AddOverrideButton.Click += context.OnEndEditClick;
            context.RemoveOverrideButton.Click += context.OnBeginEditClick;
            close.Click += context.OnCloseClick;
            context.CrossingsGrid.MouseDoubleClick += context.OnCrossingDoubleClick;
            // ShowDialog blocks until the editor closes, so this method returns only after all
            // editing in it is finished.
            context.OwnerWindow.ShowDialog();
        }
    }

}
