/*
 * Fills a window with parking demand tables for a network. ShowParkingDemand checks whether usable
 * demand exists, clears both grids, and either shows a status message or rebuilds both tables and
 * a summary line. BuildDecisionTable and BuildLotTable both add one double column per vehicle
 * type, using the same helper for column names so that each row can be filled by name. When the
 * grids auto-generate their columns, OnAutoGeneratingColumn formats and right-aligns the numeric
 * ones.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;

namespace CorridorEditor
{
    /// <summary>
    /// Shows the parking demand of a network per parking routing decision and per real parking lot.
    /// </summary>
    public sealed partial class ParkingReportWindow : Window
    {
        public ParkingReportWindow()
        {
            InitializeComponent();
            NoteText.Text = StringTable.Lookup(114446089);
        }

        internal void ShowParkingDemand(VISSIMNetwork network, bool isOutdated)
        {
            // Demand is used only when it is not marked outdated, the network is non-null and
            // HasValidDemandVolume is exactly true. A null network therefore gives null demand
            // instead of throwing.
            GlobalSettings2 demand = !isOutdated && network?.HasValidDemandVolume == true ? network.ParkingDemand : null;
            // Both grids are cleared before the early return, so a failed refresh never leaves
            // tables from an earlier call on screen.
            DecisionGrid.ItemsSource = null;
            LotGrid.ItemsSource = null;

            if (demand == null)
            {
                SummaryText.Text = isOutdated ? StringTable.Lookup(114372815) : StringTable.Lookup(114442542);
                return;
            }

            DecisionGrid.ItemsSource = BuildDecisionTable(network, demand).DefaultView;
            LotGrid.ItemsSource = BuildLotTable(network, demand).DefaultView;

            // The totals cover every entry in the demand dictionaries. BuildDecisionTable skips
            // decisions that are missing from the network, so these sums can be larger than the
            // sum of the grid rows.
            double firstTotal = demand.GetVolumesByDecision().Values.Sum(volumes => volumes.Values.Sum());
            double secondTotal = demand.GetUnassignedVolumesByDecision().Values.Sum(volumes => volumes.Values.Sum());

            SummaryText.Text = string.Format(StringTable.Lookup(114442616), DemandReportBuilder.BoolText(network.DemandVolumeCalculatedBySegment), demand.GetTimings().GetMinGreen(), demand.GetTimings().GetMaxGreen())
                + string.Format(StringTable.Lookup(114442887), demand.GetTimings().GetRedClearance())
                + string.Format(StringTable.Lookup(114442998), firstTotal, secondTotal);
        }

        internal static DataTable BuildDecisionTable(VISSIMNetwork network, GlobalSettings2 demand)
        {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.Lookup(114442784), typeof(long));
            table.Columns.Add(StringTable.Lookup(114315841), typeof(string));
            table.Columns.Add(StringTable.Lookup(114409246), typeof(long));

            // The column name includes the short-distance unit label. OnAutoGeneratingColumn
            // recognises this column by the leading part of its name and gives it its own number
            // format.
            string distanceColumn = StringTable.Lookup(114442801) + UnitConverter.ShortDistanceLabel(network.ShortDistanceUnit) + StringTable.Lookup(114318631);
            table.Columns.Add(distanceColumn, typeof(double));
            table.Columns.Add(StringTable.Lookup(114442752), typeof(double));
            table.Columns.Add(StringTable.Lookup(114442776), typeof(double));
            AddVehicleTypeColumns(table, network);
            table.Columns.Add(StringTable.Lookup(114442877), typeof(string));

            // Rows are sorted by ascending decision key. A key with no matching routing decision
            // in the network gets no row.
            foreach (KeyValuePair<long, Dictionary<int, double>> entry in demand.GetVolumesByDecision().OrderBy(pair => pair.Key))
            {
                RoutingDecision decision;
                if (!network.ParkingRoutingDecisions.TryGetValue(entry.Key, out decision))
                {
                    continue;
                }

                DataRow row = table.NewRow();
                row[StringTable.Lookup(114442784)] = entry.Key;
                row[StringTable.Lookup(114315841)] = decision.Name ?? string.Empty;
                row[StringTable.Lookup(114409246)] = decision.StartLinkID;
                // The start distance is converted through FromMetersIfImperial, so that it matches
                // the unit named in the column header.
                row[distanceColumn] = UnitConverter.FromMetersIfImperial(decision.StartDistance, network.ShortDistanceUnit);
                row[StringTable.Lookup(114442752)] = entry.Value.Values.Sum();
                // The unassigned and description dictionaries are indexed by the same key as the
                // volume entry being processed.
                row[StringTable.Lookup(114442776)] = demand.GetUnassignedVolumesByDecision()[entry.Key].Values.Sum();
                row[StringTable.Lookup(114442877)] = demand.GetDescriptionsByDecision()[entry.Key];
                FillVehicleTypeValues(row, network, entry.Value);
                table.Rows.Add(row);
            }

            return table;
        }

        internal static DataTable BuildLotTable(VISSIMNetwork network, GlobalSettings2 demand)
        {
            DataTable table = new DataTable();
            table.Columns.Add(StringTable.Lookup(114442824), typeof(long));
            table.Columns.Add(StringTable.Lookup(114315841), typeof(string));
            table.Columns.Add(StringTable.Lookup(114442846), typeof(double));
            AddVehicleTypeColumns(table, network);

            foreach (KeyValuePair<long, Dictionary<int, double>> entry in demand.GetVolumesByLot().OrderBy(pair => pair.Key))
            {
                VISSIMParkingLot lot;
                if (!network.ParkingLots.TryGetValue(entry.Key, out lot))
                {
                    continue;
                }

                // Only lots whose type is REALPARKINGSPACE are listed. Other lot types are dropped
                // even when they have demand.
                if (lot.LotType != ParkingLotType.REALPARKINGSPACE)
                {
                    continue;
                }

                DataRow row = table.NewRow();
                row[StringTable.Lookup(114442824)] = entry.Key;
                row[StringTable.Lookup(114315841)] = lot.Name ?? string.Empty;
                row[StringTable.Lookup(114442846)] = entry.Value.Values.Sum();
                FillVehicleTypeValues(row, network, entry.Value);
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// AddVehicleTypeColumns and FillVehicleTypeValues both build names through this method, so
        /// the header and the cell lookup always agree. A vehicle type with a null Name uses a
        /// lookup string instead.
        /// </summary>
        private static string VehicleTypeColumnName(VISSIMVehicleType vehicleType)
        {
            return vehicleType.ID.ToString() + StringTable.Lookup(114315807) + (vehicleType.Name ?? StringTable.Lookup(114302563));
        }

        private static void AddVehicleTypeColumns(DataTable table, VISSIMNetwork network)
        {
            // The columns are added in ascending ID order to fix their display order. The fill
            // step can loop in any order because it writes cells by name.
            foreach (VISSIMVehicleType vehicleType in network.VehicleTypes.OrderBy(type => type.ID))
            {
                table.Columns.Add(VehicleTypeColumnName(vehicleType), typeof(double));
            }
        }

        private static void FillVehicleTypeValues(DataRow row, VISSIMNetwork network, IReadOnlyDictionary<int, double> volumes)
        {
            foreach (VISSIMVehicleType vehicleType in network.VehicleTypes)
            {
                double volume;
                // A vehicle type missing from the volume dictionary is written as 0. This means
                // every vehicle-type cell holds a number and none is left as DBNull.
                row[VehicleTypeColumnName(vehicleType)] = volumes.TryGetValue(vehicleType.ID, out volume) ? volume : 0d;
            }
        }

        /// <summary>
        /// Columns that are not double, or that are not text columns, keep the default settings.
        /// </summary>
        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataGridTextColumn column = e.PropertyType == typeof(double) ? e.Column as DataGridTextColumn : null;
            if (column == null)
            {
                return;
            }

            ((Binding)column.Binding).StringFormat = e.PropertyName.StartsWith(StringTable.Lookup(114442801)) ? StringTable.Lookup(114312955) : StringTable.Lookup(114296274);
            // A new right-alignment style is created for each numeric column, applied to the
            // cells' TextBlock display elements.
            Style style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            column.ElementStyle = style;
        }
    }
}
