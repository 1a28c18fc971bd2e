/*
 * Folds estimated origin-destination results into per-link demand, marks which zone pairs are
 * feasible, and keeps three matrix grids in step with the fields behind them. BuildCorridorGroups
 * pairs each named freeway corridor with its network links. Link-id collection and row building
 * both use those groups. TryBuildCorridorRows adds general-purpose row totals into each flow
 * group's destination demand, and AccumulateLinkDemand merges the groups into link records sorted
 * by id. For each matrix, the Load methods store data and call a Refresh, and Clear resets the
 * same fields and grid state that the Refresh resets. Export reads whichever matrix belongs to the
 * selected tab and writes it through BuildCsvText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window
    {
        /// <summary>
        /// Pairs each corridor with the links CorridorBuilder2 loads for it from the network. A
        /// null b keeps every corridor; otherwise only ids in b are kept. Corridors with a blank
        /// name are always dropped, even when b lists their id.
        /// </summary>
        private List<KeyValuePair<FreewayCorridorDefinition, List<NetworkElement>>> BuildCorridorGroups(VHelper.VISSIMNetwork a, ISet<int> b)
        {
            return VHelperFile
                .FreewayCorridors
                .Where(x => !string.IsNullOrWhiteSpace(x.Name) && (b == null || b.Contains(x.Id)))
                .Select(x => new KeyValuePair<FreewayCorridorDefinition, List<NetworkElement>>(x, CorridorBuilder2.LoadCorridorLinks(a, VHelperFile, x)))
                .ToList();
        }

        /// <summary>
        /// Returns the end labels of every corridor link that LinkConnectionResolver matches to an
        /// OD zone's parent id, taken over every corridor group and every zone. Blank labels are
        /// skipped, but duplicates are kept: a label matched for two zones or two corridors appears
        /// twice. With no network or no zones, the result is an empty list.
        /// </summary>
        private List<string> CollectCorridorLinkIds(ISet<int> a)
        {
            var list = new List<string>();
            var network = GetNetwork();
            var corridorODZones = this.FilterArterialOdZones(a);
            if (network == null ||
                corridorODZones.Count == 0)
            {
                return list;
            }

            foreach (var kv in this.BuildCorridorGroups(network, a))
            {
                foreach (var zone in corridorODZones)
                {
                    // Every zone must carry a parent id, because .Value on an empty nullable
                    // throws InvalidOperationException.
                    list.AddRange(LinkConnectionResolver.FilterLinksByConnector(network, zone.GetParentId().Value, kv.Value)
                        .Select(x => x.GetEndLabel())
                        .Where(x => !string.IsNullOrWhiteSpace(x)));
                }
            }

            return list;
        }

        /// <summary>
        /// Returns true with an empty d when there is nothing to build: no network, no result a, or
        /// no zones. Returns false with a message in e only when a's own row totals cannot be
        /// built, or when a corridor that still has matching links has no usable general-purpose
        /// result. Groups added to d before a failure are left in the list.
        /// </summary>
        private bool TryBuildCorridorRows(
            VHelper.VISSIMNetwork network,
            CorridorODMEResultRecord a,
            ISet<int> b,
            ISet<string> c,
            out List<CorridorOdGroup> d,
            out string e)
            { d = default; e = default; bool __result = default; TryBuildCorridorRowsAside(network, a, b, c, ref d, ref e, ref __result); return __result; }

        /// <summary>
        /// First tries the ODME results. It finds the corridor by the zone's parent id and matches
        /// an origin-accepting link by end label, ignoring case. Then it sums that zone's
        /// coefficient from the general-purpose and HOT results. Only when neither class gives a
        /// coefficient does it fall back to the road's default capacity for target.
        /// </summary>
        private double GetCorridorDemand(VHelper.VISSIMNetwork network, NetworkElement corridorZone, int target, int representative)
        {
            var corridor = VHelperFile.FreewayCorridors.FirstOrDefault(x => x.Id == corridorZone.GetParentId());
            if (corridor != null && !string.IsNullOrWhiteSpace(corridorZone.GetEndLabel()))
            {
                var corridorZones = CorridorBuilder2.LoadCorridorLinks(network, VHelperFile, corridor);
                var matchedZone = corridorZones.FirstOrDefault(x => x.AcceptsOrigin() && string.Equals(x.GetEndLabel(), corridorZone.GetEndLabel(), StringComparison.OrdinalIgnoreCase));
                double total = 0;
                var loadedAnyMatrix = false;
                foreach (var demandClass in new[] { VHelper.CorridorDemandClass.GeneralPurpose, VHelper.CorridorDemandClass.HOT })
                {
                    // target and representative fill the start-time and end-time arguments that
                    // other lookups in this window fill with period times.
                    var result = VHelperFile.GetCorridorODMEResult(corridor.Id, demandClass, target, representative);
                    if (matchedZone != null &&
                        result != null &&
                        CorridorOdmeApplier.TryBuildRowTotals(result, corridorZones, out var coefficients, out _, true) &&
                        coefficients.TryGetValue(matchedZone.ZoneId, out var coefficient))
                    {
                        total += coefficient;
                        loadedAnyMatrix = true;
                    }
                }

                // A found total of 0 is still returned, so a zero coefficient does not fall
                // through to the capacity fallback.
                if (loadedAnyMatrix)
                {
                    return total;
                }
            }

            // The fallback needs a start node id, a road for it and a map item keyed by target. If
            // any is missing, or the capacity is null, the result is 0.
            var targetMatch = corridorZone.GetStartNodeId() != null &&
                              network.TryGetRoad(corridorZone.GetStartNodeId().Value, out var targetRoad) &&
                              targetRoad.GetMapItems().TryGetValue(target, out var targetMatrix)
                ? targetMatrix.GetDefaultCapacity() ?? 0
                : 0;
            return targetMatch;
        }

        /// <summary>
        /// Merges every group that passes avfo() into the record whose LinkId equals the group's
        /// CorridorId, creating the record if needed. For example, two groups with CorridorId 7 and
        /// demands 10 and 4 give one record 7 with forward volume 14, on top of any volume it
        /// already had. Zone ids are appended without removing duplicates. The list ends sorted by
        /// link id in ascending order.
        /// </summary>
        internal static void AccumulateLinkDemand(List<LinkRecord3> a, IEnumerable<CorridorOdGroup> b)
        { AccumulateLinkDemandAside(a, b); }

        /// <summary>
        /// Builds routes for each flow from the run context's start distance and the flow's demand
        /// merged by zone, then appends the routes to the results' vehicles. The first flow that
        /// fails returns false with its message, and vehicles added for earlier flows stay in
        /// results.
        /// </summary>
        private bool AddRouteAssignments(
            VHelper.VISSIMNetwork network,
            OdmeResultHolder results,
            IEnumerable<CorridorOdGroup> flows,
            out string errorMessage)
        {
            errorMessage = string.Empty;
            var patterns = CreateRunContext(network);
            foreach (var flow in flows)
            {
                if (!LinkConnectionResolver.TryBuildFlowRoutes(
                        network,
                        flow.CorridorId,
                        patterns.GetStartDistance(flow.CorridorId),
                        flow.MergeDemandsByZone(),
                        out var projectedFlows,
                        out errorMessage))
                {
                    return false;
                }

                results.GetVehicles().AddRange(projectedFlows);
            }

            return true;
        }

        /// <summary>
        /// Order matters: the street-light OD matrix is rebuilt before the zones load, and zones
        /// are read only after loading succeeds. Zones, network and odPairFilter must all be present. A
        /// null VHelperFile makes the start time 0, and the scenario comes from
        /// CorridorDemandBuilder.TryBuild.
        /// </summary>
        internal bool TryPrepareFeasibility(out ScenarioData scenario, out List<NetworkElement> zones, out string errorMessage)
        {
            scenario = null;
            zones = new List<NetworkElement>();
            errorMessage = string.Empty;
            RebuildStreetLightOdMatrix();
            if (!LoadCorridorZones(false))
            {
                errorMessage = LocalizeString.Create("feasibilitymatrix.zonesnotloaded");
                return false;
            }

            zones = GetDisplayZones(true);
            var network = GetNetwork();
            if (zones.Count == 0 || network == null || odPairFilter == null)
            {
                errorMessage = LocalizeString.Create("feasibilitymatrix.missinginput");
                return false;
            }

            var startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
            return new CorridorDemandBuilder(network, SelectedCorridor, odPairFilter, startTime, odMatrixData, this.GetZonesForDemandClass(VHelper.CorridorDemandClass.HOT, true))
                .TryBuild(zones, out scenario, out errorMessage);
        }

        /// <summary>
        /// Missing zones, result, weights or offsets make this return silently. Otherwise the link
        /// demand is written into the zones, and Items.Refresh makes the bound grid rows show the
        /// new values before the summary updates.
        /// </summary>
        private void ShowOdResults(IList<NetworkElement> zones, AnalysisResult result)
        {
            if (zones == null || result == null || result.GetWeights() == null || result.GetOffsets() == null)
            {
                return;
            }

            CorridorDemandBuilder.ApplyLinkDemand(zones, result, HasEligibleDemandPaths(), GetCorridorLinkIds());
            if (OdZoneGrid != null)
            {
                OdZoneGrid.Items.Refresh();
            }

            UpdateSummaryText();
        }

        /// <summary>
        /// isLoading2 stays set for the whole rebuild. The finally block clears it even when a
        /// refresh throws.
        /// </summary>
        public void LoadOdMatrix(IList<string> rowLabels, double[,] values, bool[,] locked, double?[] rowExpansion, double?[] columnExpansion, bool isReadOnly)
        {
            isLoading2 = true;
            try
            {
                odMatrixData = new CalibrationResult(rowLabels, values, locked, rowExpansion, columnExpansion, isReadOnly);
                RefreshOdMatrixGrid();
                RefreshMatrixTotals();
                UpdateZoneLabels();
            }
            finally
            {
                isLoading2 = false;
            }
        }

        /// <summary>
        /// The result matrix never has locks and is always read-only. Expansions become nullable
        /// arrays, and the cache key is taken when the matrix is loaded.
        /// </summary>
        public void LoadResultMatrix(IList<string> rowLabels, double[,] values, double[] rowExpansion, double[] columnExpansion)
        {
            resultMatrixData = new CalibrationResult(rowLabels, values, null, ToNullableArray(rowExpansion), ToNullableArray(columnExpansion), true);
            resultCacheKey = BuildResultCacheKey();
            RefreshResultGrid();
        }

        /// <summary>
        /// Labels and values must describe a square matrix of one row and one column per label.
        /// Otherwise it throws before any field changes. Labels are copied and values cloned, so
        /// later changes to the caller's arrays do not reach the grid.
        /// </summary>
        private void SetFeasibilityMatrix(IList<string> rowLabels, double[,] values)
        {
            if (rowLabels == null)
            {
                throw new ArgumentNullException(nameof(rowLabels));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            var zoneCount = rowLabels.Count;
            if (values.GetLength(0) != zoneCount ||
                values.GetLength(1) != zoneCount)
            {
                throw new ArgumentException(LocalizeString.Create("feasibilitymatrix.shapemessage"), nameof(values));
            }

            feasibilityRowLabels = rowLabels.ToList();
            feasibilityMatrix = (double[,])values.Clone();
            RefreshFeasibilityGrid();
        }

        /// <summary>
        /// Builds a 0/1 matrix over the displayed zones: 1 means the pair is allowed and reachable.
        /// Rows for zones that cannot be origins, columns that cannot be destinations, and the
        /// diagonal all stay 0. For example, with A as origin only, B as both and C as destination
        /// only, row C is all zeros and row A is [0, r(A,B), r(A,C)], where r is reachability.
        /// </summary>
        private void ComputeFeasibility()
        {
            LoadCorridorZones(true);
            var zones = GetDisplayZones(ShowEligibleFeasibilityZonesOnly);
            if (zones.Count == 0)
            {
                ClearFeasibilityMatrix();
                FeasibilityMatrixStatus = LocalizeString.Create("feasibilitymatrix.nozones");
                return;
            }

            if (odPairFilter == null)
            {
                ClearFeasibilityMatrix();
                FeasibilityMatrixStatus = LocalizeString.Create("feasibilitymatrix.noroute");
                return;
            }

            var rowLabels = zones.Select(x => x.GetEndLabel()).ToList();
            var matrix = new double[zones.Count, zones.Count];
            for (var row = 0; row < zones.Count; row++)
            {
                var origin = zones[row];
                if (!origin.AcceptsOrigin())
                {
                    continue;
                }

                for (var column = 0; column < zones.Count; column++)
                {
                    var destination = zones[column];
                    if (!destination.AcceptsDestination() || origin.ZoneId == destination.ZoneId)
                    {
                        continue;
                    }

                    // A missing rule gives a null Mode, which counts as not excluded. Only rules
                    // for the selected demand class are considered.
                    var excluded = this.FindRule(origin, destination, SelectedCorridorDemandClass)?.Mode == CorridorODPairRuleMode.Excluded;
                    // Exclusion is checked first, so reachability is not tested for an excluded
                    // pair.
                    matrix[row, column] = excluded || !this.IsZonePairReachable(origin, destination) ? 0 : 1;
                }
            }

            // The grid is set before the rule list is rebuilt and before VolumeTabs switches to
            // aljr.
            this.SetFeasibilityMatrix(rowLabels, matrix);
            RebuildRuleList();
            if (VolumeTabs != null)
            {
                VolumeTabs.SelectedItem = aljr;
            }

            // No culture is passed, so the status text is formatted with the current culture. A
            // null vehicle class shows the localized all-classes text.
            FeasibilityMatrixStatus = string.Format(
                LocalizeString.Create("feasibilitymatrix.status"),
                zones.Count,
                SelectedVehicleClass?.Name ?? LocalizeString.Create("allvehicleclasses"),
                SelectedCorridorDemandClass,
                ShowEligibleFeasibilityZonesOnly ? LocalizeString.Create("eligiblezonesonly") : LocalizeString.Create("allzones"));
        }

        /// <summary>
        /// Pending edits are cancelled before the columns and item source go away. The same fields
        /// are reset here as at the start of RefreshOdMatrixGrid.
        /// </summary>
        private void ClearOdMatrix()
        {
            DataGridEdits.CancelEdits(demandGrid);
            odMatrixData = null;
            demandGrid.Columns.Clear();
            demandGrid.ItemsSource = null;
            odMatrixRows.Clear();
            columnIndexes.Clear();
            columnSumsRow = null;
            columnTargetsRow = null;
            lastCellVisualKey = null;
        }

        /// <summary>
        /// Resets the same fields and grid state that RefreshFeasibilityGrid clears before it
        /// rebuilds.
        /// </summary>
        private void ClearFeasibilityMatrix()
        {
            feasibilityRowLabels = null;
            feasibilityMatrix = null;
            feasibilitySumsRow = null;
            FeasibilityMatrixGrid.Columns.Clear();
            FeasibilityMatrixGrid.ItemsSource = null;
            feasibilityRows.Clear();
        }

        /// <summary>
        /// Resets the same fields and grid state that RefreshResultGrid clears, and also the cache
        /// key set by LoadResultMatrix.
        /// </summary>
        private void ClearResultMatrix()
        {
            resultMatrixData = null;
            resultCacheKey = null;
            resultSumsRow = null;
            resultTargetsRow = null;
            ResultGrid.Columns.Clear();
            ResultGrid.ItemsSource = null;
            resultMatrixRows.Clear();
        }

        /// <summary>
        /// Null gives null. Otherwise the length is kept and every entry has a value, so no cell
        /// becomes empty.
        /// </summary>
        private static double?[] ToNullableArray(double[] values)
        {
            if (values == null)
            {
                return null;
            }

            var result = new double?[values.Length];
            for (var index = 0; index < values.Length; index++)
            {
                result[index] = values[index];
            }

            return result;
        }

        /// <summary>
        /// Adds every cell, row by row. A matrix with zero rows or columns gives 0.
        /// </summary>
        private static double SumMatrix(double[,] values)
        {
            var sum = 0d;
            for (var row = 0; row < values.GetLength(0); row++)
            {
                for (var column = 0; column < values.GetLength(1); column++)
                {
                    sum += values[row, column];
                }
            }

            return sum;
        }

        /// <summary>
        /// Returns null while no OD matrix is loaded.
        /// </summary>
        public bool[,] GetExcludedPairs()
        {
            return odMatrixData != null ? odMatrixData.CloneAdjacency() : null;
        }

        private void OnComputeClick(object sender, RoutedEventArgs e)
        {
            ComputeFeasibility();
        }

        /// <summary>
        /// Checks for data, then shows the save dialog, then writes the file, so the dialog never
        /// opens for an empty tab. The default file name is the corridor name, or the localized
        /// network text, followed by the matrix name, with invalid characters replaced. The file is
        /// written as UTF-8 with a byte-order mark. Write errors are logged and shown, not
        /// rethrown.
        /// </summary>
        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            if (!TryGetExportData(out var suggestedName, out var rowLabels, out var values, out var rowExpansion, out var columnExpansion))
            {
                MessageBox.Show(
                    this,
                    LocalizeString.Create("odmematrixcoverage.exportnodata"),
                    LocalizeString.Create("report"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var corridorName = SelectedCorridor != null && !string.IsNullOrWhiteSpace(SelectedCorridor.Name)
                ? SelectedCorridor.Name
                : LocalizeString.Create("network");
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = LocalizeString.Create("odmematrixcoverage.exportprompt") + suggestedName,
                Filter = LocalizeString.Create("csvfilter"),
                DefaultExt = LocalizeString.Create("csvfileextension"),
                AddExtension = true,
                OverwritePrompt = true,
                FileName = SanitizeFileName(corridorName + " " + suggestedName) + LocalizeString.Create("csvfileextension")
            };

            if (saveFileDialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                var csv = BuildCsvText(rowLabels, values, rowExpansion, columnExpansion);
                File.WriteAllText(saveFileDialog.FileName, csv, new System.Text.UTF8Encoding(true));
                WindowStatus = suggestedName + LocalizeString.Create("odmematrixcoverage.exportsuccess") + saveFileDialog.FileName;
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Error(ex, LocalizeString.Create("odmematrixcoverage.exporterrortitle"));
                MessageBox.Show(
                    this,
                    LocalizeString.Create("odmematrixcoverage.exporterrormessage") + Environment.NewLine + ex.Message,
                    LocalizeString.Create("report"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Tabs aliq, alje, aljk and alke have nothing to export. The aljr tab exports a copy of
        /// the feasibility matrix with no expansions. ResultMatrixTab exports resultMatrixData, and every other
        /// tab, including no selection, exports odMatrixData.
        /// </summary>
        private bool TryGetExportData(
            out string suggestedName,
            out IList<string> rowLabels,
            out double[,] values,
            out double?[] rowExpansion,
            out double?[] columnExpansion)
        {
            suggestedName = String.Empty;
            rowLabels = null;
            values = null;
            rowExpansion = null;
            columnExpansion = null;

            var selectedTab = VolumeTabs?.SelectedItem;
            if (ReferenceEquals(selectedTab, aliq) ||
                ReferenceEquals(selectedTab, alje) ||
                ReferenceEquals(selectedTab, aljk) ||
                ReferenceEquals(selectedTab, alke))
            {
                return false;
            }

            if (ReferenceEquals(selectedTab, aljr))
            {
                if (feasibilityRowLabels == null ||
                    feasibilityMatrix == null)
                {
                    return false;
                }

                suggestedName = LocalizeString.Create("odmematrixcoverage.feasibilityportion");
                rowLabels = feasibilityRowLabels.ToList();
                values = (double[,])feasibilityMatrix.Clone();
                return true;
            }

            CalibrationResult source;
            if (ReferenceEquals(selectedTab, ResultMatrixTab))
            {
                suggestedName = LocalizeString.Create("corridorodmematrixcoverage.csvportion");
                source = resultMatrixData;
            }
            else
            {
                suggestedName = LocalizeString.Create("odmematrixcoverage.odcutportion");
                source = odMatrixData;
            }

            if (source == null)
            {
                return false;
            }

            rowLabels = source.GetNames().ToList();
            values = source.CloneDistances();
            if (source.HasLowerBounds())
            {
                // The array is sized by source.NameCount(), and BuildCsvText requires that length to
                // equal the label count.
                rowExpansion = new double?[source.NameCount()];
                for (var index = 0; index < source.NameCount(); index++)
                {
                    rowExpansion[index] = source.GetLowerBound(index);
                }
            }

            if (source.HasUpperBounds())
            {
                columnExpansion = new double?[source.NameCount()];
                for (var index = 0; index < source.NameCount(); index++)
                {
                    columnExpansion[index] = source.GetUpperBound(index);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a header row, then one row per zone holding its values, its row sum and, if
        /// present, its row expansion. After that comes a sum row of column sums and the grand
        /// total, then an optional column-expansion row. For example, [[1,2],[3,4]] gives row sums
        /// 3.0 and 7.0, column sums 4.0 and 6.0, and a grand total of 10.0. Shape is checked first,
        /// so a mismatched matrix or expansion throws before any text is built.
        /// </summary>
        private static string BuildCsvText(
            IList<string> rowLabels,
            double[,] values,
            double?[] rowExpansion,
            double?[] columnExpansion)
        {
            if (rowLabels == null)
            {
                throw new ArgumentNullException(nameof(rowLabels));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            var zoneCount = rowLabels.Count;
            if (values.GetLength(0) != zoneCount ||
                values.GetLength(1) != zoneCount)
            {
                throw new ArgumentException(LocalizeString.Create("odmematrixcoverage.exportmatrixshapemessage"), nameof(values));
            }

            if (rowExpansion != null &&
                rowExpansion.Length != zoneCount)
            {
                throw new ArgumentException(LocalizeString.Create("exportrowlabelsizemessage"), nameof(rowExpansion));
            }

            if (columnExpansion != null &&
                columnExpansion.Length != zoneCount)
            {
                throw new ArgumentException(LocalizeString.Create("odmematrixcoverage.exportexpansionsizemessage"), nameof(columnExpansion));
            }

            var csv = new System.Text.StringBuilder();
            var header = new List<string> { LocalizeString.Create("odmematrixcoverage.odheaderlabel") };
            header.AddRange(rowLabels);
            header.Add(LocalizeString.Create("odsum"));
            if (rowExpansion != null)
            {
                header.Add(LocalizeString.Create("odmatrixportionexpansion"));
            }

            AppendCsvLine(csv, header);
            var columnSums = new double[zoneCount];
            var grandTotal = 0d;
            for (var row = 0; row < zoneCount; row++)
            {
                var rowValues = new List<string> { rowLabels[row] };
                var rowSum = 0d;
                for (var column = 0; column < zoneCount; column++)
                {
                    var value = values[row, column];
                    rowValues.Add(FormatNumber(value));
                    rowSum += value;
                    columnSums[column] += value;
                }

                grandTotal += rowSum;
                rowValues.Add(FormatNumber(rowSum));
                if (rowExpansion != null)
                {
                    rowValues.Add(FormatNullable(rowExpansion[row]));
                }

                AppendCsvLine(csv, rowValues);
            }

            var columnHeader = new List<string> { LocalizeString.Create("odsum") };
            columnHeader.AddRange(columnSums.Select(FormatNumber));
            columnHeader.Add(FormatNumber(grandTotal));
            if (rowExpansion != null)
            {
                // Under the row-expansion column, the sum row holds the sum of the row expansions,
                // with empty entries skipped.
                columnHeader.Add(FormatNumber(SumValues(rowExpansion)));
            }

            AppendCsvLine(csv, columnHeader);

            if (columnExpansion != null)
            {
                var totals = new List<string> { LocalizeString.Create("odmatrixportionexpansion") };
                for (var columnIndex = 0; columnIndex < zoneCount; columnIndex++)
                {
                    totals.Add(FormatNullable(columnExpansion[columnIndex]));
                }

                // The column-expansion total goes under the sum column. An empty cell follows it
                // when a row-expansion column exists, so the row stays as wide as the header.
                totals.Add(FormatNumber(SumValues(columnExpansion)));
                if (rowExpansion != null)
                {
                    totals.Add(string.Empty);
                }

                AppendCsvLine(csv, totals);
            }

            return csv.ToString();
        }

        /// <summary>
        /// Empty entries are skipped, and a null array sums to 0.
        /// </summary>
        private static double SumValues(double?[] values)
        {
            var sum = 0d;
            foreach (var value in values ?? Array.Empty<double?>())
            {
                if (value.HasValue)
                {
                    sum += value.Value;
                }
            }

            return sum;
        }

        /// <summary>
        /// Always writes at least one and at most four decimals, with a '.' point and no grouping,
        /// whatever the user's culture. For example, 3 gives 3.0, 2.123456 gives 2.1235 and 1234.5
        /// gives 1234.5.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString("0.0###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty value becomes an empty CSV cell, not 0.
        /// </summary>
        private static string FormatNullable(double? value)
        {
            return value.HasValue ? FormatNumber(value.Value) : string.Empty;
        }

        /// <summary>
        /// A field containing a comma, quote, CR or LF is wrapped in quotes, and its inner quotes
        /// are doubled, so a"b becomes "a""b". A null field is written as empty. Every line ends
        /// with AppendLine's newline.
        /// </summary>
        private static void AppendCsvLine(System.Text.StringBuilder csv, IEnumerable<string> values)
        {
            var first = true;
            foreach (var value in values)
            {
                if (!first)
                {
                    csv.Append(',');
                }

                var text = value ?? string.Empty;
                if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                {
                    csv.Append('"');
                    csv.Append(text.Replace("\"", "\"\""));
                    csv.Append('"');
                }
                else
                {
                    csv.Append(text);
                }

                first = false;
            }

            csv.AppendLine();
        }

        /// <summary>
        /// Each character that Path.GetInvalidFileNameChars reports, path separators included,
        /// becomes '_'. For example, North/South OD becomes North_South OD. A name that is empty or
        /// all whitespace after this falls back to the localized default name.
        /// </summary>
        private static string SanitizeFileName(string a)
        {
            var b = a ?? string.Empty;
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                b = b.Replace(c, '_');
            }

            return string.IsNullOrWhiteSpace(b) ? LocalizeString.Create("odmatrixcoveragecsvdefaultsuggestedfilename") : b;
        }

        /// <summary>
        /// Resets everything before rebuilding, so a null matrix leaves an empty grid that only
        /// shows the not-found status.
        /// </summary>
        private void RefreshOdMatrixGrid()
        {
            DataGridEdits.CancelEdits(demandGrid);
            demandGrid.Columns.Clear();
            demandGrid.ItemsSource = null;
            demandGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            odMatrixRows.Clear();
            columnIndexes.Clear();
            columnSumsRow = null;
            columnTargetsRow = null;
            lastCellVisualKey = null;

            var portion = odMatrixData;
            if (portion == null)
            {
                ODMatrixStatus = LocalizeString.Create("odmematrixcoverage.notfound");
                return;
            }

            var next = new GridBinder();
            next.SetGrid(demandGrid);
            next.Rows = odMatrixRows;
            next.SetColumnHeaders(portion.GetNames());
            // The explicit delegate types choose which overload of the matrix method group is bound.
            next.SetValueGetter(new Func<int, int, double>(portion.GetDistance));
            next.SetCellEnabled(new Func<int, int, bool>(portion.IsAdjacent));
            next.SetColumnFactory(new Func<string, int, DataGridColumn>(CreateTemplateColumn));
            next.SetColumnInitializer(new Action<DataGridColumn, int>(SetColumnIndex));
            next.SetCellInitializer(new Action<ODMatrixCellViewModel>(SubscribeCell));
            next.SetTitle(LocalizeString.Create("odspecification"));
            // Expansion getters are passed only when the matrix reports having them. Otherwise
            // null is passed, so no expansion is bound.
            next.SetRowTotalGetter(portion.HasLowerBounds() ? new Func<int, double?>(portion.GetLowerBound) : null);
            next.SetColumnTotalGetter(portion.HasUpperBounds() ? new Func<int, double?>(portion.GetUpperBound) : null);
            // BuildMatrixGrid fills columnSumsRow and columnTargetsRow. ClearOdMatrix and the start of this method null
            // them again.
            BuildMatrixGrid(next, out columnSumsRow, out columnTargetsRow);
        }

        /// <summary>
        /// Copies the matrix reference into a local. The cell lambda then reads the array that was
        /// current when the grid was built, even if the field is later cleared or replaced.
        /// </summary>
        private void RefreshFeasibilityGrid()
        {
            FeasibilityMatrixGrid.Columns.Clear();
            FeasibilityMatrixGrid.ItemsSource = null;
            FeasibilityMatrixGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            feasibilityRows.Clear();
            feasibilitySumsRow = null;
            if (feasibilityRowLabels == null || feasibilityMatrix == null)
            {
                FeasibilityMatrixStatus = LocalizeString.Create("noeligiblecorridorzone");
                return;
            }

            var values = feasibilityMatrix;
            var next = new GridBinder();
            next.SetGrid(FeasibilityMatrixGrid);
            next.Rows = feasibilityRows;
            next.SetColumnHeaders(feasibilityRowLabels);
            next.SetValueGetter(new Func<int, int, double>((row, column) => values[row, column]));
            next.SetColumnFactory(new Func<string, int, DataGridColumn>(CreateTemplateColumn));
            next.SetTitle(LocalizeString.Create("odspecification"));
            // The feasibility grid is read-only, and no expansion or total getters are passed to
            // it.
            next.SetIsReadOnly(true);
            BuildMatrixGrid(next, out feasibilitySumsRow, out _);
        }

        /// <summary>
        /// Unlike the OD grid, this grid uses FindColumnByHeader to make columns and is always
        /// read-only. The status reports NameCount() and the total that BuildMatrixGrid returns,
        /// formatted with the current culture.
        /// </summary>
        private void RefreshResultGrid()
        {
            ResultGrid.Columns.Clear();
            ResultGrid.ItemsSource = null;
            ResultGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            resultMatrixRows.Clear();
            resultSumsRow = null;
            resultTargetsRow = null;
            var portion = resultMatrixData;
            if (portion == null)
            {
                ODMEResultMatrixStatus = LocalizeString.Create("odmeresultmatrixstatusnotfound");
                return;
            }

            var next = new GridBinder();
            next.SetGrid(ResultGrid);
            next.Rows = resultMatrixRows;
            next.SetColumnHeaders(portion.GetNames());
            next.SetValueGetter(new Func<int, int, double>(portion.GetDistance));
            next.SetColumnFactory(new Func<string, int, DataGridColumn>(FindColumnByHeader));
            next.SetTitle(LocalizeString.Create("odspecification"));
            next.SetRowTotalGetter(portion.HasLowerBounds() ? new Func<int, double?>(portion.GetLowerBound) : null);
            next.SetColumnTotalGetter(portion.HasUpperBounds() ? new Func<int, double?>(portion.GetUpperBound) : null);
            next.SetGrandTotalGetter(new Func<double>(portion.SumLowerBounds));
            next.SetMaxValueGetter(new Func<double>(portion.SumUpperBounds));
            next.SetIsReadOnly(true);
            var total = BuildMatrixGrid(next, out resultSumsRow, out resultTargetsRow);
            ODMEResultMatrixStatus = string.Format(
                LocalizeString.Create("odmeresultmatrixstatus"),
                portion.NameCount(),
                total);
        }
    }
}
