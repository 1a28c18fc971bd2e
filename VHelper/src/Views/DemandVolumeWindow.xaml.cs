/*
 * Shows a network's demand volumes per link in a grid backed by a DataTable whose columns are
 * built at runtime: link number, name, optional segment cut and split columns, total volume, then
 * one column per vehicle type. Populate rebuilds the table, the index from link id to rows, the
 * title and both status texts, and may be called again on an open window. SelectLink and a row
 * double-click both store the link id in expectedLinkIdToSelect, so a later Populate with the same
 * network object selects that link again. Column formats and widths are set as WPF generates each
 * column, and the OK button passes the window to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace Views;

/// <summary>
/// Window that lists the demand volumes of a network's links.
/// </summary>
public sealed partial class DemandVolumeWindow : Window
{
    /// <summary>
    /// The callback for a double-clicked row.
    /// </summary>
    private readonly Action<long>? onRowClick;

    /// <summary>
    /// The callback for the confirm button.
    /// </summary>
    private readonly Action<Window>? onCopyTable;

    /// <summary>
    /// The network.
    /// </summary>
    private VISSIMNetwork? network;

    /// <summary>
    /// The expected link id to select.
    /// </summary>
    private long? expectedLinkIdToSelect;

    /// <summary>
    /// The link ID to data row map.
    /// </summary>
    private Dictionary<long, List<DataRowView>> LinkIDToDataRows = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="DemandVolumeWindow"/> class.
    /// </summary>
    public DemandVolumeWindow(VISSIMNetwork? vn,
                              Action<long>? onRowClick,
                              bool showDistributionColumns = false,
                              Action<Window>? onCopyTable = null)
    {
        // The constructor fills the grid right away; with no network, segment mode falls back to
        // false and Populate shows the empty state.
        InitializeComponent();
        KeyboardShortcutBinder.BindKeyDown(this);
        this.onRowClick = onRowClick;
        this.onCopyTable = onCopyTable;
        Populate(vn, vn?.ProjectSettings.CalcVolumeBySegment ?? false, showDistributionColumns);
    }

    internal void Populate(VISSIMNetwork? InputVISSIMNetwork, bool calcVolBySegment, bool createDistributionColumns)
    {
        // A stored selection is kept only when the same network object is shown again; a different
        // network, or null, forgets it.
        if (!ReferenceEquals(network, InputVISSIMNetwork))
            expectedLinkIdToSelect = null;

        network = InputVISSIMNetwork;

        // segmentType is reused below in the note shown when the stored data was built in the
        // other segment mode.
        string segmentType = DemandBuilder2.FormatFlag(calcVolBySegment);
        Title = LocalizedStrings.GetString(1924497335) + segmentType;


        // OK is enabled only when a callback exists and validation returns null, which means the
        // volumes are usable.
        confirmButton.IsEnabled = onCopyTable is not null && DemandBuilder2.ValidateDemandVolume(InputVISSIMNetwork, calcVolBySegment, createDistributionColumns) is null;

        LinkIDToDataRows.Clear();
        // The index was cleared just above, so an early return for a null network leaves no stale
        // link rows behind.
        if (InputVISSIMNetwork is null)
        {
            volumeGrid.ItemsSource = null;
            tableStatsTb.Text = LocalizedStrings.GetString(1924497286);
            demandVolStatusTb.Text = string.Empty;
            return;
        }

        // Vehicle types are sorted by ID so their columns appear in ID order; the same list sets
        // the type count in the status text.
        var orderedVehTypes = InputVISSIMNetwork.VehicleTypes.OrderBy(v => v.ID).ToList();

        var demandDT = buildDemandTable(InputVISSIMNetwork, orderedVehTypes, calcVolBySegment, createDistributionColumns);

        var demandDV = demandDT.DefaultView;

        // In segment mode a link can produce several rows, one per segment, so each link id maps
        // to a list; a link with 3 segments gives 3 rows under one key.
        LinkIDToDataRows = demandDV.Cast<DataRowView>()
            .GroupBy(r => Convert.ToInt64(r["Link No."]))
            .ToDictionary(g => g.Key, g => g.ToList());

        volumeGrid.ItemsSource = demandDV;

        if (createDistributionColumns)
            tableStatsTb.Text = LocalizedStrings.GetString(1924497386);
        else if (!InputVISSIMNetwork.HasValidDemandVolume)
        {
            tableStatsTb.Text = LocalizedStrings.GetString(1924497169);
        }
        else
        {
            // show segment mode and adjust if needed
            string dataSegment = DemandBuilder2.FormatFlag(InputVISSIMNetwork.DemandVolumeCalculatedBySegment);
            tableStatsTb.Text = string.Format(LocalizedStrings.GetString(1924497242), dataSegment, InputVISSIMNetwork.DemandVolumeStartTime, InputVISSIMNetwork.DemandVolumeEndTime);
            // A note is added when the stored volumes were calculated in a different segment mode
            // than the one requested; when the modes match and segment mode is on, a different
            // note is added instead.
            if (InputVISSIMNetwork.DemandVolumeCalculatedBySegment != calcVolBySegment)
                tableStatsTb.Text += LocalizedStrings.GetString(1924481167) + segmentType + LocalizedStrings.GetString(1924481255) + dataSegment + LocalizedStrings.GetString(1924481240);
            else
                if (calcVolBySegment)
                tableStatsTb.Text += LocalizedStrings.GetString(1924481060);

            // The warning note gives the number of understated links when there are any, otherwise
            // a general text.
            if (InputVISSIMNetwork.DemandVolumeWarning is not null)
                tableStatsTb.Text += LocalizedStrings.GetString(1924481137) +
                                         (InputVISSIMNetwork.DemandVolumeUnderstatedLinkIDs.Count > 0 ?
                                         InputVISSIMNetwork.DemandVolumeUnderstatedLinkIDs.Count + LocalizedStrings.GetString(1924481410) :
                                         LocalizedStrings.GetString(1924481099)) + LocalizedStrings.GetString(1924481493);
        }

        // With no rows a single message is shown; otherwise the text combines the number of
        // distinct links, the row count (segment mode only) and the number of vehicle types.
        demandVolStatusTb.Text = demandDV.Count == 0 ? LocalizedStrings.GetString(1924481321) :
            LinkIDToDataRows.Count + LocalizedStrings.GetString(1924481485) +
            (calcVolBySegment ? demandDV.Count + LocalizedStrings.GetString(1924491799) : string.Empty) +
            orderedVehTypes.Count + LocalizedStrings.GetString(1924481330);

        // Reselects the remembered link only if the rebuilt table still contains it.
        if (expectedLinkIdToSelect is not null && LinkIDToDataRows.ContainsKey(expectedLinkIdToSelect.Value))
            SelectLink(expectedLinkIdToSelect.Value);
    }

    public bool SelectLink(long vissimLinkId)
    {
        // The id is stored even when it is not found, so a later Populate that contains the link
        // selects it.
        expectedLinkIdToSelect = vissimLinkId;
        // An unknown id clears any selection and returns false.
        if (!LinkIDToDataRows.TryGetValue(vissimLinkId, out var linkDataRows))
        {
            volumeGrid.UnselectAll();
            volumeGrid.SelectedCells.Clear();
            return false;
        }

        // Both selection collections are cleared first so only this link's rows stay selected; in
        // segment mode every segment row of the link is selected.
        volumeGrid.SelectedCells.Clear();
        volumeGrid.SelectedItems.Clear();
        foreach (var item in linkDataRows)
            volumeGrid.SelectedItems.Add(item);

        // Scrolling is queued at Loaded priority, which runs after render, so it happens once the
        // grid has laid out any newly assigned rows.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            volumeGrid.ScrollIntoView(linkDataRows[0]);
        }), DispatcherPriority.Loaded);

        return true;
    }

    public void ClearSelection()
    {
        // Forgetting the id stops the next Populate from selecting the link again.
        expectedLinkIdToSelect = null;
        volumeGrid.UnselectAll();
        volumeGrid.SelectedCells.Clear();
    }

    /// <summary>
    /// Dynamically generate a DataTable of link demand volumes for the given VISSIMNetwork object.
    /// </summary>
    private static DataTable buildDemandTable(VISSIMNetwork? vn, IReadOnlyCollection<VISSIMVehicleType> orderedVehTypes, bool calcVolBySegment, bool createDistributionColumns)
    {
        var dt = new DataTable();

        // add required columns
        dt.Columns.Add("Link No.", typeof(long));
        dt.Columns.Add("Name", typeof(string));
        // The distance label is part of the start and end column names, so row filling below has
        // to build the same names.
        var distUnits = UnitConverter.ShortDistanceLabel(vn!.ShortDistanceUnit);
        if (calcVolBySegment)
        {
            dt.Columns.Add("NumofCuts", typeof(int));
            dt.Columns.Add("StartPoint" + distUnits, typeof(double));
            dt.Columns.Add("EndPoint" + distUnits, typeof(double));
            dt.Columns.Add("xSplit", typeof(string));
            dt.Columns.Add("ySplit", typeof(string));
        }
        // Link Volume comes after the segment columns and before the vehicle-type columns, which
        // sets the column order in the grid.
        dt.Columns.Add("Link Volume", typeof(double));
        // add vehicle classes as columns
        foreach (var typ in orderedVehTypes)
            dt.Columns.Add(buildVehColHeaderText(typ), typeof(double));

        // if there are no valid demand volumes, then don't add demand volumes
        if (DemandBuilder2.ValidateDemandVolume(vn, calcVolBySegment, createDistributionColumns) is not null) return dt;

        // add a row for each link; vehicle types without a volume get 0
        foreach (var link in DemandBuilder2.BuildLinkDemandRows(vn, calcVolBySegment, false))
        {
            // Cells that are never assigned stay DBNull, which happens for start or end points
            // when a segment has none.
            var row = dt.NewRow();
            row["Link No."] = link.ID;
            row["Name"] = link.Name;
            row["Link Volume"] = link.DemandVolumeTotal;

            foreach (var typ in orderedVehTypes)
                row[buildVehColHeaderText(typ)] = link.VolumebyVehicleType.TryGetValue(typ.ID, out var val) ? val : 0;
            if (calcVolBySegment)
            {
                row["NumofCuts"] = link.VehicleClass!.Value;

                if (link.Start is not null)
                    row["StartPoint" + distUnits] = UnitConverter.FromMetersIfImperial(link.Start.Value, vn.ShortDistanceUnit);
                if (link.End is not null)
                    row["EndPoint" + distUnits] = UnitConverter.FromMetersIfImperial(link.End.Value, vn.ShortDistanceUnit);

                row["xSplit"] = link.GetConnectorsValue();

                row["ySplit"] = link.GetFlowDistributionValue();
            }
            dt.Rows.Add(row);
        }
        return dt;

    }

    /// <summary>
    /// Column creation and row filling both call this, so a header and its cell key always match; a
    /// type with a blank name gets a prefix plus its ID, otherwise the ID, a separator and the
    /// name.
    /// </summary>
    private static string buildVehColHeaderText(VISSIMVehicleType typ) => string.IsNullOrWhiteSpace(typ.Name)
        ? LocalizedStrings.GetString(1924481280) + typ.ID : typ.ID + LocalizedStrings.GetString(1924558216) + typ.Name;

    /// <summary>
    /// Handles the AutoGeneratingColumn event of the grid.
    /// </summary>
    private void volumeGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        // Each bound column gets a binding from BindingFactory with no format; double columns are
        // given a formatted binding further down.
        if (e.Column is DataGridBoundColumn boundColumn)
            boundColumn.Binding = BindingFactory.CreateBinding(e.PropertyName, null);

        // The header is the raw DataTable column name, including the unit text in the distance
        // column names.
        e.Column.Header = e.PropertyName;

        if (e.Column is not DataGridTextColumn textColumn)
            return;

        if (e.PropertyType == typeof(double))
        {
            // Distance columns are found by the same name prefixes used in buildDemandTable and
            // get a different format from volume columns.
            var isDist = e.PropertyName.StartsWith("StartPoint") || e.PropertyName.StartsWith("EndPoint");

            textColumn.Binding = BindingFactory.CreateBinding(e.PropertyName, isDist ? LocalizedStrings.GetString(1924553205) : LocalizedStrings.GetString(1924548024));
            textColumn.ElementStyle = (Style)FindResource("centeredText");

            textColumn.Width = new DataGridLength(110);
            return;
        }

        // Only text columns reach this point; columns that are not double get a fixed width chosen
        // by name.
        if (e.PropertyName is "Link No." or "NumofCuts")
            textColumn.Width = new DataGridLength(80);
        else if (e.PropertyName == "Name")
            textColumn.Width = new DataGridLength(180);
        else if (e.PropertyName is "xSplit" or "ySplit")
        {
            textColumn.Width = new DataGridLength(180);
            // Split text is cut off with an ellipsis, and a tooltip bound to the TextBlock's own
            // Text shows the full value.
            var ttStyle = new Style(typeof(TextBlock));
            ttStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            ttStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("Text")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self)
            }));
            textColumn.ElementStyle = ttStyle;
        }
    }

    /// <summary>
    /// Handles the Click event of the confirm button.
    /// </summary>
    private void confirmButton_Click(object sender, RoutedEventArgs e) =>
        onCopyTable?.Invoke(this);

    /// <summary>
    /// Handles the MouseDoubleClick event of the grid.
    /// </summary>
    private void volumeGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        DataRowView? drv = null;
        // The row is found from the element that was clicked; a double-click on a header or on
        // empty space finds no row and is ignored.
        if (e.OriginalSource is DependencyObject src &&
            ItemsControl.ContainerFromElement(volumeGrid, src) is DataGridRow { Item: DataRowView view })
            drv = view;

        if (drv is null || onRowClick is null)
            return;

        // Storing the id lets the callback trigger a Populate and still get this link reselected.
        expectedLinkIdToSelect = Convert.ToInt64(drv["Link No."]);

        onRowClick.Invoke(expectedLinkIdToSelect!.Value);
    }
}
