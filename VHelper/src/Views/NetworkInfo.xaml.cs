/*
 * Fills a read-only window with the parking demand of a network. ShowDemand picks the demand
 * object, builds one DataTable of routing decisions and one of real parking lots, and binds their
 * default views to two DataGrids whose columns are generated from the table columns. Both tables
 * share the same vehicle-type columns, which GetVehicleTypeColumnName names once when they are
 * added and again when they are filled, so those two uses must stay in step.
 * OnAutoGeneratingColumn then formats and right-aligns the numeric columns by name.
 */
namespace Views;

using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;


/// <summary>
/// 停车需求详情窗口
/// </summary>
public sealed partial class ParkingDemandWindow : global::System.Windows.Window
{
    public ParkingDemandWindow()
    {
        InitializeComponent();
        KeyboardShortcutBinder.BindKeyDown(this);
        TitleText.Text = LocalizedStrings.GetString(1924342607);
    }

    internal void ShowDemand(VISSIMNetwork network, bool loading)
    {
        // No demand is shown while loading, or unless HasValidDemandVolume is true. A null network
        // yields null, which is not true, so it takes the same branch.
        GlobalSettings2 parkingDemand = loading || network?.HasValidDemandVolume != true ? null : network.ParkingDemand;

        // Both grids are cleared first, so an early return leaves no rows from a previous call.
        DecisionGrid.ItemsSource = null;
        LotGrid.ItemsSource = null;

        if (parkingDemand == null)
        {
            SummaryText.Text = loading ? LocalizedStrings.GetString(1924497386) : LocalizedStrings.GetString(1924343136);
            return;
        }

        DecisionGrid.ItemsSource = BuildDecisionTable(network, parkingDemand).DefaultView;
        LotGrid.ItemsSource = BuildLotTable(network, parkingDemand).DefaultView;

        // Each total adds every inner per-vehicle-type value across all entries; for example,
        // entries {1: 3, 2: 4} and {1: 5} give 12.
        var depart = parkingDemand.GetVolumesByDecision().Values.Sum(values => values.Values.Sum());
        var realLotDepart = parkingDemand.GetUnassignedVolumesByDecision().Values.Sum(values => values.Values.Sum());
        SummaryText.Text = string.Format(LocalizedStrings.GetString(1924343454), DemandBuilder2.FormatFlag(network.DemandVolumeCalculatedBySegment), parkingDemand.GetTimings().GetMinGreen(), parkingDemand.GetTimings().GetMaxGreen()) +
            string.Format(LocalizedStrings.GetString(1924343513), parkingDemand.GetTimings().GetRedClearance()) +
            string.Format(LocalizedStrings.GetString(1924343336), depart, realLotDepart);
    }

    /// <summary>
    /// Cells are set by column name, so the names added here are reused verbatim below.
    /// Vehicle-type columns go in ID order, before the final string column. Entries are sorted by
    /// key, and those with no matching routing decision are skipped, so the table can hold fewer
    /// rows than GetVolumesByDecision has entries.
    /// </summary>
    internal static DataTable BuildDecisionTable(VISSIMNetwork network, GlobalSettings2 parkingDemand)
    {
        var table = new DataTable();
        table.Columns.Add(LocalizedStrings.GetString(1924288097), typeof(long));
        table.Columns.Add(LocalizedStrings.GetString(1924535721), typeof(string));
        table.Columns.Add(LocalizedStrings.GetString(1924343398), typeof(long));
        // This header includes the unit label and begins with the same string that
        // OnAutoGeneratingColumn tests, which gives this column its own number format.
        var startDistanceColumn = LocalizedStrings.GetString(1924419996) + UnitConverter.ShortDistanceLabel(network.ShortDistanceUnit) + LocalizedStrings.GetString(1924536465);
        table.Columns.Add(startDistanceColumn, typeof(double));
        table.Columns.Add(LocalizedStrings.GetString(1924343391), typeof(double));
        table.Columns.Add(LocalizedStrings.GetString(1924343735), typeof(double));
        AddVehicleTypeColumns(table, network);
        table.Columns.Add(LocalizedStrings.GetString(1924343720), typeof(string));

        foreach (var item in parkingDemand.GetVolumesByDecision().OrderBy(item => item.Key))
        {
            if (!network.ParkingRoutingDecisions.TryGetValue(item.Key, out var decision))
            {
                continue;
            }

            var row = table.NewRow();
            row[LocalizedStrings.GetString(1924288097)] = item.Key;
            row[LocalizedStrings.GetString(1924535721)] = decision.Name ?? string.Empty;
            row[LocalizedStrings.GetString(1924343398)] = decision.StartLinkID;
            // The stored distance is passed through FromMetersIfImperial for the network's
            // ShortDistanceUnit, matching the unit label in the header.
            row[startDistanceColumn] = UnitConverter.FromMetersIfImperial(decision.StartDistance, network.ShortDistanceUnit);
            row[LocalizedStrings.GetString(1924343391)] = item.Value.Values.Sum();
            row[LocalizedStrings.GetString(1924343735)] = parkingDemand.GetUnassignedVolumesByDecision()[item.Key].Values.Sum();
            row[LocalizedStrings.GetString(1924343720)] = parkingDemand.GetDescriptionsByDecision()[item.Key];
            FillVehicleTypeValues(row, network, item.Value);
            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    /// Follows the same pattern for lots: keys are sorted, and lots missing from
    /// network.ParkingLots or not of type REALPARKINGSPACE are left out. The total column is the
    /// sum over vehicle types.
    /// </summary>
    internal static DataTable BuildLotTable(VISSIMNetwork network, GlobalSettings2 parkingDemand)
    {
        var table = new DataTable();
        table.Columns.Add(LocalizedStrings.GetString(1924343687), typeof(long));
        table.Columns.Add(LocalizedStrings.GetString(1924535721), typeof(string));
        table.Columns.Add(LocalizedStrings.GetString(1924343689), typeof(double));
        AddVehicleTypeColumns(table, network);

        foreach (var item in parkingDemand.GetVolumesByLot().OrderBy(item => item.Key))
        {
            if (!network.ParkingLots.TryGetValue(item.Key, out var lot))
            {
                continue;
            }

            if (lot.LotType != ParkingLotType.REALPARKINGSPACE)
            {
                continue;
            }

            var row = table.NewRow();
            row[LocalizedStrings.GetString(1924343687)] = item.Key;
            row[LocalizedStrings.GetString(1924535721)] = lot.Name ?? string.Empty;
            row[LocalizedStrings.GetString(1924343689)] = item.Value.Values.Sum();
            FillVehicleTypeValues(row, network, item.Value);
            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    /// The column name joins the ID and the name, so types with distinct IDs get distinct columns
    /// even when their names match. A null name uses a fallback text.
    /// </summary>
    private static string GetVehicleTypeColumnName(VISSIMVehicleType type)
    {
        return type.ID + LocalizedStrings.GetString(1924558216) + (type.Name ?? LocalizedStrings.GetString(1924400340));
    }

    private static void AddVehicleTypeColumns(DataTable table, VISSIMNetwork network)
    {
        foreach (var type in network.VehicleTypes.OrderBy(type => type.ID))
        {
            table.Columns.Add(GetVehicleTypeColumnName(type), typeof(double));
        }
    }

    /// <summary>
    /// Every vehicle-type column is filled, with 0 for types missing from depart; for example,
    /// depart {1: 3} with types 1 and 2 writes 3 and 0. Iteration order does not matter, because
    /// cells are addressed by name.
    /// </summary>
    private static void FillVehicleTypeValues(DataRow row, VISSIMNetwork network, IReadOnlyDictionary<int, double> depart)
    {
        foreach (var type in network.VehicleTypes)
        {
            row[GetVehicleTypeColumnName(type)] = depart.TryGetValue(type.ID, out var value) ? value : 0;
        }
    }

    /// <summary>
    /// Replaces each generated binding with one that BindingFactory.CreateBinding builds from the
    /// column name, and shows that name as the header.
    /// </summary>
    private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        if (e.Column is DataGridBoundColumn boundColumn)
        {
            boundColumn.Binding = BindingFactory.CreateBinding(e.PropertyName, null);
        }

        e.Column.Header = e.PropertyName;

        // Double columns get a format chosen by header prefix: the start-distance column gets one
        // format and every other double column gets another. An element style also right-aligns
        // their text.
        if (e.PropertyType == typeof(double) && e.Column is DataGridTextColumn textColumn)
        {
            textColumn.Binding = BindingFactory.CreateBinding(e.PropertyName, e.PropertyName.StartsWith(LocalizedStrings.GetString(1924419996)) ?
                LocalizedStrings.GetString(1924553205) : LocalizedStrings.GetString(1924584663));
            var style = new global::System.Windows.Style(typeof(global::System.Windows.Controls.TextBlock));
            style.Setters.Add(new global::System.Windows.Setter(global::System.Windows.Controls.TextBlock.TextAlignmentProperty,
                global::System.Windows.TextAlignment.Right));
            textColumn.ElementStyle = style;
        }
    }
}
