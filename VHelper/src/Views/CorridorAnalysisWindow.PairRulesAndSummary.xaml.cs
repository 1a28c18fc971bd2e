/*
 * Builds the text shown in the window's result box and manages the per-pair rules that exclude a
 * zone-to-zone demand or fix it at a value for the selected corridor and demand class. Refreshing
 * the summary writes a header, then a report from one of two branches: a HOT branch that reuses or
 * prepares a feasibility scenario, or a general-purpose branch that calculates demands from the
 * calibration result. Rule state lives on SelectedCorridor and is read through CorridorRuleLookup.
 * The selected pair is kept as two zone keys, fileNameFilter for the origin and destinationZoneKey
 * for the destination. Grid context menus, the rule list and the detail panel all write those keys
 * and then call UpdateZoneLabels to redraw the pair details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Collects the window's current selections into one CorridorContext; when no working file
        /// is loaded the start time falls back to 0.
        /// </summary>
        private global::CorridorContext BuildAssignmentRequest()
        {
            // Evaluated once so that SetIsEnabled and the result condition below always agree,
            // even if path eligibility could change between two calls.
            bool hasEligiblePaths = HasEligibleDemandPaths();
            var request = new global::CorridorContext();
            request.SetNetwork(GetNetwork());
            request.SetCorridorDefinition(SelectedCorridor);
            request.SetDemandClass(SelectedCorridorDemandClass);
            request.SetSettings(SelectedVehicleClass);
            request.SetRecords(GetDisplayZones(true));
            request.SetSecondaryRecords(CorridorODZones);
            request.SetOptions(_corridorRouter);
            request.SetIsEnabled(hasEligiblePaths);
            request.SetMode(SelectedCountTargetType);
            request.SetState(_calibrationResult);
            request.SetIndex(VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0);
            // A matching HOT result is attached only for a general-purpose request that has
            // eligible paths; every other request carries null here.
            request.SetResult(SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose && hasEligiblePaths
                ? FindMatchingResult(CorridorDemandClass.HOT, true, true)
                : null);
            return request;
        }

        /// <summary>
        /// Returns a message instead of a report when there is no network or no eligible demand
        /// path, and then picks the HOT or the general-purpose branch.
        /// </summary>
        internal string BuildCorridorReport()
        { string __result = default; BuildCorridorReportAside(ref __result); return __result; }

        /// <summary>
        /// Header lines come first and the report is appended after one blank line; s adds a line
        /// only when it is not blank, and TrimEnd drops trailing line breaks.
        /// </summary>
        private string BuildSummaryText(string s)
        {
            var text = new StringBuilder(RuntimeGuard.Lookup(1924449697));
            text.AppendLine();
            text.AppendLine(RuntimeGuard.Lookup(1924449694) + DateTime.Now.ToString(RuntimeGuard.Lookup(1924449672), CultureInfo.CurrentCulture));
            // With no selected corridor a placeholder replaces the name and corridor type.
            text.AppendLine(RuntimeGuard.Lookup(1924449776) + (SelectedCorridor != null ? SelectedCorridor.Name + RuntimeGuard.Lookup(1924536494) + SelectedCorridor.CorridorType.ToString() + RuntimeGuard.Lookup(1924536465) : RuntimeGuard.Lookup(1924459703)));

            // The period shows the start and end times only when a working file is loaded.
            string periodText = VHelperFile == null
                ? RuntimeGuard.Lookup(1924656390)
                : VHelperFile.WorkingPeriodStartTime.ToString() + RuntimeGuard.Lookup(1924544803) + GetEndTime().ToString();
            text.AppendLine(RuntimeGuard.Lookup(1924449763) + periodText);

            text.AppendLine(RuntimeGuard.Lookup(1924449755) + SelectedCorridorDemandClass.ToString());

            string vehicleClassText = SelectedVehicleClass == null
                ? RuntimeGuard.Lookup(1924459703)
                : SelectedVehicleClass.Name + RuntimeGuard.Lookup(1924449581) + SelectedVehicleClass.ID.ToString() + RuntimeGuard.Lookup(1924536465);
            text.AppendLine(RuntimeGuard.Lookup(1924449591) + vehicleClassText);

            text.AppendLine(RuntimeGuard.Lookup(1924449553) + (string.IsNullOrWhiteSpace(ODMEStatus) ? RuntimeGuard.Lookup(1924449542) : ODMEStatus));

            if (!string.IsNullOrWhiteSpace(s))
            {
                text.AppendLine(RuntimeGuard.Lookup(1924449635) + s);
            }

            text.AppendLine();
            // Arterial corridors use BuildReportText; every other corridor uses
            // BuildCorridorReport.
            text.Append(IsArterialCorridor ? BuildReportText() : BuildCorridorReport());
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// Does nothing while RouteTextBox is null; a failure while building the text is logged,
        /// and a short fallback is shown in its place.
        /// </summary>
        private void RefreshSummary(string s, bool selectResultTab)
        {
            if (RouteTextBox == null)
            {
                return;
            }

            try
            {
                RouteTextBox.Text = BuildSummaryText(s);
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924449619));
                // The fallback keeps the exception message and the extra text s (an empty string
                // when s is null), so the user still sees why the report is missing.
                RouteTextBox.Text = RuntimeGuard.Lookup(1924449697) + Environment.NewLine + RuntimeGuard.Lookup(1924449962) + ex.Message + Environment.NewLine + Environment.NewLine + (s ?? string.Empty);
            }

            // The result tab is selected only on request and only when both tab controls exist.
            if (selectResultTab && VolumeTabs != null && InnerTab_Result != null)
            {
                VolumeTabs.SelectedItem = InnerTab_Result;
            }
        }

        private void OnRefreshClicked(object sender, RoutedEventArgs e)
        {
            RefreshSummary(null, true);
        }

        /// <summary>
        /// Refuses to run while ODME is running and warns when there is no corridor or no file.
        /// After a confirmation whose default answer is No, it saves the start time and then
        /// removes the corridor's stored ODME results.
        /// </summary>
        private void OnRunOdmeClicked2(object sender, RoutedEventArgs e)
        {
            if (IsODMERunning)
            {
                _ = MessageBox.Show(this, RuntimeGuard.Lookup(1924450017), RuntimeGuard.Lookup(1924449813), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (SelectedCorridor == null || VHelperFile == null)
            {
                ShowAnalysisWarning();
                return;
            }

            // An unnamed corridor is shown by its id, formatted with the invariant culture.
            string corridorName = !string.IsNullOrWhiteSpace(SelectedCorridor.Name)
                ? SelectedCorridor.Name
                : RuntimeGuard.Lookup(1924554371) + SelectedCorridor.Id.ToString(CultureInfo.InvariantCulture);

            MessageBoxResult result = MessageBox.Show(
                this,
                RuntimeGuard.Lookup(1924449804) + corridorName + RuntimeGuard.Lookup(1924449883) + Environment.NewLine + Environment.NewLine + RuntimeGuard.Lookup(1924450213),
                RuntimeGuard.Lookup(1924449813),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // If the start time cannot be saved, the method returns before any result is removed.
            if (!TryPersistStartTime(SelectedCorridor.Id, RuntimeGuard.Lookup(1924449813)))
            {
                return;
            }

            // The number of removed calculations is passed to the status message, together with
            // the corridor name.
            int removedODMECalculations = VHelperFile.RemoveCorridorODMEResults(SelectedCorridor.Id);
            ResetState();
            WindowStatus = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924450162), corridorName, removedODMECalculations);
        }

        /// <summary>
        /// Skipped while the window is closing, so that state is not rebuilt on a window that is
        /// going away.
        /// </summary>
        internal void ResetIfIdle()
        {
            if (_isClosing)
            {
                return;
            }

            ResetState();
            WindowStatus = RuntimeGuard.Lookup(1924450457);
        }

        /// <summary>
        /// Clears the cached scenario and analysis and the matrix visuals before the zones and the
        /// matrix are rebuilt, so the rebuild never reads stale results. The run button is updated
        /// last, after the statuses and the progress have been reset.
        /// </summary>
        private void ResetState()
        {
            _scenarioData = null;
            _analysisResult = null;
            ClearZoneCache();
            ClearOdCellVisuals();
            ClearFeasibilityMatrix();
            ClearResultMatrix();
            RefreshGeneralPurposeZones();
            RebuildStreetLightOdMatrix();
            UpdateZoneStatus();
            UpdateDemandMappingStatus();
            FeasibilityMatrixStatus = RuntimeGuard.Lookup(1924450508);
            ODMEResultMatrixStatus = RuntimeGuard.Lookup(1924450317);
            ODMEStatus = RuntimeGuard.Lookup(1924441771);
            ODMEProgress = 0;
            UpdateRunButtonState();
        }

        public string ODPairRuleSummary
        {
            get
            {
                // A missing corridor counts as zero rules instead of querying the lookup.
                int ruleCount = SelectedCorridor == null ? 0 : GetRulesForClass(SelectedCorridorDemandClass).Count();
                string className = SelectedCorridorDemandClass == CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413);
                // Chooses among three wordings: one for no rules, one for a single rule, and one
                // that starts with the rule count.
                switch (ruleCount)
                {
                    case 0: return RuntimeGuard.Lookup(1924556386) + className + RuntimeGuard.Lookup(1924450705);
                    case 1: return RuntimeGuard.Lookup(1924450700) + className + RuntimeGuard.Lookup(1924450807);
                    default: return ruleCount.ToString() + RuntimeGuard.Lookup(1924540373) + className + RuntimeGuard.Lookup(1924450705);
                }
            }
        }

        private IEnumerable<CorridorODPairRule> GetRulesForClass(CorridorDemandClass demandClass)
        {
            return CorridorRuleLookup.GetPairRulesForClass(SelectedCorridor, demandClass);
        }

        /// <summary>
        /// Turns both zones into keys and matches on the keys, so rules are stored and found by
        /// zone key rather than by object reference.
        /// </summary>
        private CorridorODPairRule FindRule(NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
        {
            return FindRuleByKeys(GetZoneKey(origin), GetZoneKey(destination), demandClass);
        }

        private CorridorODPairRule FindRuleByKeys(string originKey, string destinationKey, CorridorDemandClass demandClass)
        {
            return CorridorRuleLookup.FindPairRuleByKeys(SelectedCorridor, originKey, destinationKey, demandClass);
        }

        /// <summary>
        /// Passes the corridor, the zone order and both positions to
        /// CorridorRuleLookup.IsPairExcluded and returns the negation of its answer.
        /// </summary>
        private bool IsPairAllowed(IList<NetworkElement> corridorZonesOrder, int originIndex, int destinationIndex, CorridorDemandClass demandClass)
        {
            return !CorridorRuleLookup.IsPairExcluded(
                SelectedCorridor,
                corridorZonesOrder,
                originIndex,
                destinationIndex,
                demandClass);
        }

        /// <summary>
        /// Returns false for null zones, for an origin that does not accept origins or a
        /// destination that does not accept destinations, for the same zone at both ends, when
        /// there is no router, and for restricted arterial pairs.
        /// </summary>
        private bool IsZonePairReachable(NetworkElement origin, NetworkElement destination)
        { bool __result = default; IsZonePairReachableAside(origin, destination, ref __result); return __result; }

        /// <summary>
        /// Rules are sorted by origin key and then by destination key, using ordinal comparison.
        /// For example, the pairs 9→1, 10→2 and 10→1 come out as 10→1, 10→2, 9→1, because "1" sorts
        /// before "9" character by character.
        /// </summary>
        private string JoinRuleKeys(CorridorDemandClass demandClass)
        {
            return string.Join(
                RuntimeGuard.Lookup(1924552366),
                GetRulesForClass(demandClass)
                    .OrderBy(rule => rule.OriginZoneKey, StringComparer.Ordinal)
                    .ThenBy(rule => rule.DestinationZoneKey, StringComparer.Ordinal)
                    .Select(rule => rule.OriginZoneKey + RuntimeGuard.Lookup(1924552924) + rule.DestinationZoneKey));
        }

        /// <summary>
        /// Adds typed zone targets for the given start time after the rule keys. Arterial
        /// corridors, and corridors without typed targets, contribute an empty list, so only the
        /// rule summary is returned.
        /// </summary>
        private string DescribeTypedTargets(CorridorDemandClass demandClass, int startTime)
        { string __result = default; DescribeTypedTargetsAside(demandClass, startTime, ref __result); return __result; }

        /// <summary>
        /// With no rules for the class, validation succeeds without loading any zones; otherwise
        /// the zones must load. The first invalid rule sets error and stops the check.
        /// </summary>
        private bool ValidateRules(out string error)
        {
            error = null;

            var rules = GetRulesForClass(SelectedCorridorDemandClass).ToList();
            if (rules.Count == 0)
            {
                return true;
            }

            if (!LoadCorridorZones(false))
            {
                error = RuntimeGuard.Lookup(1924450767);
                return false;
            }

            // Pair keys seen so far. A second rule with the same origin and destination makes Add
            // return false and fails validation.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // Keys of the non-null corridor zones, compared ordinally. Every rule end must be one
            // of these keys.
            var zoneKeys = new HashSet<string>(CorridorODZones.Where(z => z != null).Select(GetZoneKey), StringComparer.Ordinal);

            foreach (var rule in rules)
            {
                string pairKey = rule.OriginZoneKey + RuntimeGuard.Lookup(1924552366) + rule.DestinationZoneKey;
                // A fixed value must be finite and not negative: 0 passes, while -1, NaN and
                // infinity fail. Excluded rules skip this value check.
                bool invalidRule = string.IsNullOrWhiteSpace(rule.OriginZoneKey)
                    || string.IsNullOrWhiteSpace(rule.DestinationZoneKey)
                    || !seen.Add(pairKey)
                    || !Enum.IsDefined(typeof(CorridorODPairRuleMode), rule.Mode)
                    || (rule.Mode == CorridorODPairRuleMode.FixedValue && (rule.FixedValue < 0 || double.IsNaN(rule.FixedValue) || double.IsInfinity(rule.FixedValue)));

                if (invalidRule)
                {
                    error = RuntimeGuard.Lookup(1924450658);
                    return false;
                }

                if (!zoneKeys.Contains(rule.OriginZoneKey) || !zoneKeys.Contains(rule.DestinationZoneKey))
                {
                    error = RuntimeGuard.Lookup(1924451053);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Toggles the detail panel, and the splitter follows its visibility. Showing rebuilds the
        /// rule list (which also updates the button) and takes the pair from the selected
        /// feasibility cell; hiding only updates the button text.
        /// </summary>
        private void OnToggleDetails(object sender, RoutedEventArgs e)
        {
            if (detailsPanel == null)
            {
                return;
            }

            bool show = detailsPanel.Visibility != Visibility.Visible;
            detailsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            ColumnSplitter.Visibility = detailsPanel.Visibility;
            if (show)
            {
                RebuildRuleList();
                SelectFromMatrixCell(FeasibilityMatrixGrid);
            }
            else
            {
                UpdateToggleButton();
            }
        }

        private void UpdateToggleButton()
        {
            if (Btn_ODPairRules == null)
            {
                return;
            }

            // The button shows the rule count for the current class, and its prefix depends on
            // whether the panel is visible.
            int ruleCount = SelectedCorridor == null ? 0 : GetRulesForClass(SelectedCorridorDemandClass).Count();
            bool shouldShow = detailsPanel != null && detailsPanel.Visibility == Visibility.Visible;
            Btn_ODPairRules.Content = (shouldShow ? RuntimeGuard.Lookup(1924450909) : RuntimeGuard.Lookup(1924450920)) + RuntimeGuard.Lookup(1924450886) + ruleCount.ToString() + RuntimeGuard.Lookup(1924536465);
        }

        private void OnOpenPairsClicked(object sender, RoutedEventArgs e)
        {
            ShowPairsTab();
        }

        /// <summary>
        /// Runs the feasibility computation only when no feasibility keys are cached yet, then
        /// opens the matrix tab with the detail panel and a fresh rule list.
        /// </summary>
        private void ShowPairsTab()
        {
            if (_feasibilityZoneKeys == null)
            {
                ComputeFeasibility();
            }
            VolumeTabs.SelectedItem = ODZoneMatrix;
            detailsPanel.Visibility = Visibility.Visible;
            ColumnSplitter.Visibility = Visibility.Visible;
            RebuildRuleList();
        }

        /// <summary>
        /// Gives each of the three grids its own menu, which is rebuilt every time it opens so that
        /// it reflects the current cell and rules. The right-button preview selects the clicked
        /// cell before the menu opens, which makes that cell the menu's target.
        /// </summary>
        private void HookGridContextMenus()
        {
            foreach (DataGrid grid in new DataGrid[] { demandGrid, FeasibilityMatrixGrid, ResultGrid })
            {
                ContextMenu menu = new ContextMenu();
                // The lambda captures the grid and the menu of this iteration, because a foreach
                // variable is fresh on each pass.
                menu.Opened += (object s, RoutedEventArgs e) => BuildGridContextMenu(menu, grid);
                grid.ContextMenu = menu;
                grid.PreviewMouseRightButtonDown += OnGridPreviewRightButtonDown;
            }
        }

        /// <summary>
        /// Climbs from the clicked element to its DataGridCell, using the visual tree for visuals
        /// and the logical tree otherwise. A click outside any cell leaves the selection unchanged.
        /// </summary>
        private static void OnGridPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            DependencyObject original = e.OriginalSource as DependencyObject;
            while (original != null && !(original is DataGridCell))
            {
                original = (original is Visual) ? VisualTreeHelper.GetParent(original) : LogicalTreeHelper.GetParent(original);
            }
            DataGridCell dataGridCell = original as DataGridCell;
            if (dataGridCell == null)
            {
                return;
            }
            grid.CurrentCell = new DataGridCellInfo(dataGridCell);
            // In cell selection modes every other cell is deselected so that only the clicked cell
            // is selected; full-row mode keeps its row selection.
            if (grid.SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                grid.UnselectAllCells();
                dataGridCell.IsSelected = true;
            }
        }

        /// <summary>
        /// Items are cleared first because the menu is rebuilt on every open. The selected cell's
        /// keys are resolved to zones in the display order, and a pair is valid only when both
        /// zones are found, accept the origin and destination roles, and differ.
        /// </summary>
        private void BuildGridContextMenu(ContextMenu contextMenu, DataGrid currentGrid)
        {
            contextMenu.Items.Clear();
            NetworkElement selectedOriginZone = null;
            NetworkElement selectedDestinationZone = null;
            ODMatrixCellViewModel cell;

            if (TryGetSelectedDemandCell(currentGrid, out cell))
            {
                List<NetworkElement> corridorZonesOrder = GetDisplayZones(false);
                selectedOriginZone = corridorZonesOrder.FirstOrDefault(zone => GetZoneKey(zone) == cell.OriginZone);
                selectedDestinationZone = corridorZonesOrder.FirstOrDefault(zone => GetZoneKey(zone) == cell.DestinationZone);
            }

            bool hasValidSelectedZones = selectedOriginZone != null
                && selectedDestinationZone != null
                && selectedOriginZone.AcceptsOrigin()
                && selectedDestinationZone.AcceptsDestination()
                && selectedOriginZone.ZoneId != selectedDestinationZone.ZoneId;

            string className = SelectedCorridorDemandClass == CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413);
            // A rule is looked up only for a valid pair, so the header and the check marks never
            // describe an invalid selection.
            CorridorODPairRule currentRule = hasValidSelectedZones
                ? FindRule(selectedOriginZone, selectedDestinationZone, SelectedCorridorDemandClass)
                : null;

            bool canModifyRules = CanChangeCorridors;
            // True only for the result grid; the exclude handler passes it to ApplyOdPairRule.
            bool list = currentGrid == ResultGrid;
            MenuItem header = new MenuItem
            {
                Header = hasValidSelectedZones
                    ? className + RuntimeGuard.Lookup(1924451202) + selectedOriginZone.ZoneId.ToString() + RuntimeGuard.Lookup(1924552924) + selectedDestinationZone.ZoneId.ToString() + (currentRule == null ? string.Empty : (currentRule.Mode == CorridorODPairRuleMode.Excluded ? RuntimeGuard.Lookup(1924451299) : RuntimeGuard.Lookup(1924451313) + currentRule.FixedValue.ToString(RuntimeGuard.Lookup(1924557093), CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924536465)))
                    : RuntimeGuard.Lookup(1924451250)
            };
            // The header only shows information: the class, the pair and any current rule with its
            // fixed value. It cannot be clicked.
            header.IsEnabled = false;
            contextMenu.Items.Add(header);
            MenuItem exclude = new MenuItem
            {
                Header = RuntimeGuard.Lookup(1924451294),
                IsEnabled = hasValidSelectedZones && canModifyRules,
                IsChecked = currentRule?.Mode == CorridorODPairRuleMode.Excluded,
                ToolTip = RuntimeGuard.Lookup(1924451273)
            };
            // The handlers use the zones resolved when the menu opened, so they act on that pair
            // even if the grid selection changes before the click.
            exclude.Click += (object s, RoutedEventArgs e) =>
            {
                SelectZonePair(selectedOriginZone, selectedDestinationZone);
                // An exclusion carries a value of 0; the value is only checked for fixed-value
                // rules.
                ApplyOdPairRule(CorridorODPairRuleMode.Excluded, 0d, list);
            };
            contextMenu.Items.Add(exclude);
            MenuItem edit = new MenuItem
            {
                Header = RuntimeGuard.Lookup(1924451091),
                IsEnabled = hasValidSelectedZones && canModifyRules,
                ToolTip = RuntimeGuard.Lookup(1924451188)
            };
            edit.Click += (object s, RoutedEventArgs e) =>
            {
                SelectZonePair(selectedOriginZone, selectedDestinationZone);
                ShowPairsTab();
            };
            contextMenu.Items.Add(edit);
            // Enabled only when the pair already has a rule. Its click selects the pair and opens
            // the pairs tab, the same as the edit item.
            MenuItem useDefaultOrRemove = new MenuItem
            {
                Header = RuntimeGuard.Lookup(1924451149),
                IsEnabled = currentRule != null && canModifyRules
            };
            useDefaultOrRemove.Click += (object s, RoutedEventArgs e) =>
            {
                SelectZonePair(selectedOriginZone, selectedDestinationZone);
                ShowPairsTab();
            };
            contextMenu.Items.Add(useDefaultOrRemove);
            contextMenu.Items.Add(new Separator());
            // Always enabled, and shows the number of rules for the current class.
            MenuItem showRules = new MenuItem
            {
                Header = RuntimeGuard.Lookup(1924451516) + GetRulesForClass(SelectedCorridorDemandClass).Count().ToString() + RuntimeGuard.Lookup(1924536465)
            };
            showRules.Click += (object s, RoutedEventArgs e) => ShowPairsTab();
            contextMenu.Items.Add(showRules);
        }

        /// <summary>
        /// Stores the origin key in fileNameFilter and the destination key in destinationZoneKey,
        /// the two fields that UpdateZoneLabels and RebuildRuleList read.
        /// </summary>
        private void SelectZonePair(NetworkElement origin, NetworkElement destination)
        {
            fileNameFilter = GetZoneKey(origin);
            destinationZoneKey = GetZoneKey(destination);
            UpdateZoneLabels();
        }

        /// <summary>
        /// Does nothing while the detail panel is hidden, so grid selection changes cost no work
        /// then.
        /// </summary>
        private void SelectFromMatrixCell(DataGrid grid)
        {
            ODMatrixCellViewModel row;
            if (detailsPanel == null || detailsPanel.Visibility != Visibility.Visible)
            {
                return;
            }
            if (TryGetSelectedDemandCell(grid, out row))
            {
                SelectZonesByKey(row.OriginZone, row.DestinationZone);
            }
        }

        /// <summary>
        /// Keys that do not match a display zone leave the current pair unchanged instead of
        /// clearing it.
        /// </summary>
        private void SelectZonesByKey(string originKey, string destinationKey)
        {
            List<NetworkElement> corridorZonesOrder = GetDisplayZones(false);
            NetworkElement originZone = corridorZonesOrder.FirstOrDefault(zone => GetZoneKey(zone) == originKey);
            NetworkElement destinationZone = corridorZonesOrder.FirstOrDefault(zone => GetZoneKey(zone) == destinationKey);
            if (originZone == null || destinationZone == null)
            {
                return;
            }
            fileNameFilter = GetZoneKey(originZone);
            destinationZoneKey = GetZoneKey(destinationZone);
            UpdateZoneLabels();
        }

        private void OnRuleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set while RebuildRuleList replaces the items, so selection events raised by that
            // rebuild do not overwrite the stored pair.
            if (_suppressODPairRuleList)
            {
                return;
            }
            ODPairSummary row = ruleList.SelectedItem as ODPairSummary;
            if (row == null)
            {
                return;
            }
            fileNameFilter = row.GetRule().OriginZoneKey;
            destinationZoneKey = row.GetRule().DestinationZoneKey;
            UpdateZoneLabels();
        }

        private void RebuildRuleList()
        {
            if (ruleList == null)
            {
                return;
            }

            // GroupBy keeps the first zone for each key, so duplicate keys cannot make
            // ToDictionary throw. For example, two zones with key "5" map to the first of them.
            Dictionary<string, NetworkElement> zonesByKey = CorridorODZones
                .Where(z => z != null)
                .GroupBy(GetZoneKey)
                .ToDictionary(g => g.Key, g => g.First());
            List<ODPairSummary> list = GetRulesForClass(SelectedCorridorDemandClass)
                .OrderBy(rule => rule.OriginZoneKey, StringComparer.Ordinal)
                .ThenBy(rule => rule.DestinationZoneKey, StringComparer.Ordinal)
                .Select(rule =>
                {
                    // A rule whose key is not among the corridor zones still gets a row, with a
                    // null zone at that end.
                    var row = new ODPairSummary
                    {
                        OriginZone = zonesByKey.TryGetValue(rule.OriginZoneKey, out NetworkElement originZone) ? originZone : null,
                        DestinationZone = zonesByKey.TryGetValue(rule.DestinationZoneKey, out NetworkElement destinationZone) ? destinationZone : null
                    };
                    row.SetRule(rule);
                    return row;
                })
                .ToList();

            // The flag is reset in finally so that an exception while binding cannot leave
            // selection handling switched off.
            _suppressODPairRuleList = true;
            try
            {
                ruleList.ItemsSource = list;
                // Selects the row for the stored pair again after the rebuild, or nothing when no
                // rule matches it.
                ruleList.SelectedItem = list.FirstOrDefault(r => r.GetRule().OriginZoneKey == fileNameFilter && r.GetRule().DestinationZoneKey == destinationZoneKey);
            }
            finally
            {
                _suppressODPairRuleList = false;
            }
            UpdateToggleButton();
            NotifyPropertyChanged(RuntimeGuard.Lookup(1924451476));
            ODPairRule_CurrentScope.Text = RuntimeGuard.Lookup(1924617705) + (SelectedCorridorDemandClass == CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413)) + RuntimeGuard.Lookup(1924451468) + list.Count.ToString() + RuntimeGuard.Lookup(1924536465);
            UpdateZoneLabels();
        }

        /// <summary>
        /// Shows the details of the stored pair: the demand from the calibration result, whether
        /// the pair is reachable, and the current rule. When either zone is not found, placeholder
        /// texts are shown and the target box keeps its old value.
        /// </summary>
        private void UpdateZoneLabels()
        { UpdateZoneLabelsAside(); }
    }
}
