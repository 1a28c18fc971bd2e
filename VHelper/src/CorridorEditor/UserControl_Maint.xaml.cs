/*
 * Switches the data browser grid to another kind of network object and rebuilds its columns for
 * that kind. OnSelectionChanged records the picked kind in currentKind, clears the search box and
 * closes the popup. When the kind really changes, it runs ResetColumns and then
 * RefreshSelectedDataKind under the isRefreshing flag, re-selects link connectors by id, and
 * raises change events. ResetColumns empties the grid and adds text columns through AddColumn and
 * AddConvertedColumn. For link connectors it also builds nameColumn, whose header and binding
 * RefreshVolumeColumn fills in from the demand volume settings and isAggregated; that method does
 * nothing until ResetColumns has created the column.
 */
using System;
using System.Linq;

namespace CorridorEditor
{
    /// <summary>
    /// DataBrowserControl.xaml 的交互逻辑
    /// </summary>
    public sealed partial class DataBrowserControl
    {
        #region Items Popup

        /// <summary>
        /// 改变DataGrid
        /// </summary>
        private void OnSelectionChanged(DisplayItem item)
        {
            // A null item returns at once, so the kind, the search text and the popup state all
            // stay as they were.
            if (item == null) return;

            // The previous kind is kept before currentKind is overwritten, so the event checks
            // further down can look at both sides of the switch.
            var oldType = currentKind;
            // This is worked out before the assignment below. Picking Nodes while Nodes is already
            // shown gives false, which skips the column rebuild and goes to the else branch.
            var typeChanged = currentKind != item.Type;
            currentKind = item.Type;

            // 清空搜索和关闭popup
            SearchBox.Clear();
            // The search box is cleared and the popup closed on every non-null pick, whether or
            // not the kind changed.
            SelectDefaultItem();
            // The popup is closed before any reload work starts, so it is already shut while the
            // grid is rebuilt.
            FilterPopup.IsPopupOpen = false;

            // Only a real change of kind rebuilds the columns and raises notifications. Re-picking
            // the same kind reloads rows only while isEditing is set.
            if (typeChanged)
            {
                // 保存要恢复的选中项
                var idsToSelect = selectedIds.ToList();

                // 刷新期间设置标志
                isRefreshing = true;
                // The ids were copied into a new list just above, so changes to selectedIds while
                // the grid reloads do not alter the ids restored below. isRefreshing stays true
                // for the whole rebuild, including the selection added back to
                // DataGrid.SelectedItems.
                try
                {
                    // 设置新的列
                    ResetColumns();

                    // 加载新数据
                    RefreshSelectedDataKind();

                    // 如果需要选中特定项
                    if (currentKind == NetworkObjectKind.LinkConnectors)
                    {
                        // Ids are restored only when the new kind is LinkConnectors. Each saved id
                        // is looked up as a link connector, and the matching objects are added to
                        // the grid's selection one by one.
                        foreach (var id in idsToSelect)
                        {
                            // If network is null, nothing is selected. TryGetValue skips ids that
                            // have no entry in LinkConnectorsDict without throwing, so ids that do
                            // not resolve are dropped silently.
                            if (network != null && network.LinkConnectorsDict.TryGetValue(id, out var lc))
                                DataGrid.SelectedItems.Add(lc);
                        }

                        // 异步滚动到第一个选中项，避免阻塞
                        if (DataGrid.SelectedItem != null)
                        {
                            // Scrolling is queued at Loaded priority, so it runs after the grid
                            // has laid out its new rows rather than inside this handler. It is
                            // queued only when at least one connector was re-selected. The
                            // returned DispatcherOperation is discarded.
                            _ = this.Dispatcher.BeginInvoke(new Action(ScrollToSelectedItem), System.Windows.Threading.DispatcherPriority.Loaded);
                        }
                    }
                }
                finally
                {
                    // Clearing the flag in finally means an exception from ResetColumns or the
                    // reload cannot leave isRefreshing stuck at true.
                    isRefreshing = false;
                }

                // 通知相关内容变化
                if (oldType == NetworkObjectKind.TravelTimeMeasurements || currentKind == NetworkObjectKind.TravelTimeMeasurements)
                    this.RaiseTravelTimeChanged();
                // Like the travel time check above, each event fires when its kind is either left
                // or entered. For example, TransitLines to Nodes raises the transit lines event,
                // while Nodes to Detectors raises none of the three.
                if (oldType == NetworkObjectKind.TransitLines || currentKind == NetworkObjectKind.TransitLines)
                    this.RaiseTransitLinesChanged();
                // Two checks can fire on one switch. TravelTimeMeasurements to DTAPaths raises
                // both the travel time event and the DTA paths event.
                if (oldType == NetworkObjectKind.DTAPaths || currentKind == NetworkObjectKind.DTAPaths)
                    this.RaiseDtaPathsChanged();

                // This runs after the grid has been rebuilt, the selection restored and the
                // notifications raised, and only when the kind changed.
                RefreshAfterKindChange();
            }
            else
            {
                // 切换到同一类型，编辑中则重新加载
                if (isEditing)
                    RefreshSelectedDataKind();
            }
        }

        /// <summary>
        /// 按照想要查看的ItemType改变DataGrid
        /// </summary>
        private void ResetColumns()
        {
            // 先解绑数据
            DataGrid.ItemsSource = null;

            // ItemsSource was set to null first, so the grid holds no rows while its column set is
            // emptied and rebuilt.
            DataGrid.Columns.Clear();

            // 之前保存的流量列，此刻已被清空
            nameColumn = null;

            // nameColumn was reset to null above, and only the LinkConnectors case assigns it
            // again. For every other kind it stays null, so RefreshVolumeColumn returns early
            // until link connectors are shown again.
            var itemType = currentKind;
            {
                // A kind with no case here leaves the grid with no columns and no ItemsSource,
                // just like the excluded kinds below.
                switch (itemType)
                {
                    #region 排除的几种ItemType

                    // These five kinds return straight away and leave the grid with no columns.
                    // Anything shown for them is handled outside this method.
                    case NetworkObjectKind.RoutingDecisions:
                    case NetworkObjectKind.TrafficCompositions:
                    case NetworkObjectKind.DTAMatrices:
                    case NetworkObjectKind.VehicleInputs:
                    case NetworkObjectKind.SignalControllers:
                        return;

                    #endregion 排除的几种ItemType

                    #region 根据ItemType重新设置列

                    // Many cases begin with the same pattern: one string-table key used as both
                    // header and binding path at a fixed width, then a star-sized column with
                    // weight 1.0. The star column takes whatever width the fixed-pixel columns
                    // leave over.
                    case NetworkObjectKind.LinkConnectors:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        // AddMainGridValueColumn is placed third, between the two leading columns
                        // and nameColumn, so its column sits at that position in the grid.
                        AddMainGridValueColumn();
                        // nameColumn is created with only a width and a sort path and no header or
                        // binding. The int 175 converts implicitly to a DataGridLength in pixels.
                        // Its header and binding are supplied by RefreshVolumeColumn two lines
                        // down.
                        nameColumn = new System.Windows.Controls.DataGridTextColumn
                        {
                            Width = 175,
                            SortMemberPath = StringTable.Lookup(114408703)
                        };
                        // The column is added to the grid before RefreshVolumeColumn fills it, so
                        // it keeps this fourth position among the columns.
                        DataGrid.Columns.Add(nameColumn);
                        // The stored isAggregated is passed in, so a rebuild keeps whichever
                        // aggregated mode was last set through RefreshVolumeColumn.
                        RefreshVolumeColumn(isAggregated);
                        AddColumn(StringTable.Lookup(114408658), StringTable.Lookup(114408486), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114408501), StringTable.Lookup(114408449), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114425750), StringTable.Lookup(114408472), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        // The fifth argument is a format string applied to the cell binding. The
                        // null sort path leaves sorting on the column's own binding path.
                        AddColumn(StringTable.Lookup(114408564), StringTable.Lookup(114408521), 120d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114408864), StringTable.Lookup(114408881), 70d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114408863), StringTable.Lookup(114408939), 120d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114408912), StringTable.Lookup(114408758), 135d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114408810), StringTable.Lookup(114408783), 140d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409090), StringTable.Lookup(114409090), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114409109), StringTable.Lookup(114409109), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409190), StringTable.Lookup(114409205), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        break;

                    // Two shared leading columns are followed by two fixed 85-pixel columns. The
                    // star column absorbs the rest of the width.
                    case NetworkObjectKind.Nodes:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114409190), StringTable.Lookup(114409155), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409174), StringTable.Lookup(114408997), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        break;

                    // Only the two shared leading columns are used here, so the star column fills
                    // everything after the first 90 pixels.
                    case NetworkObjectKind.VISSIMZones:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        break;

                    // The second column is a fixed 180 pixels instead of star-sized.
                    // AddKeyedColumns then appends its columns after the three fixed ones.
                    case NetworkObjectKind.ImportedLinkCounts:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 180d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409018), StringTable.Lookup(114408975), 125d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddKeyedColumns();
                        break;

                    // The first column binds to a different key than its header. The two formatted
                    // columns use a different format key than most other kinds. AddNamedColumns
                    // appends its columns last.
                    case NetworkObjectKind.ImportedTurningCounts:
                        AddColumn(StringTable.Lookup(114408976), StringTable.Lookup(114368655), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 160d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409058), StringTable.Lookup(114409058), 130d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409077), StringTable.Lookup(114301127), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
                        AddColumn(StringTable.Lookup(114409029), StringTable.Lookup(114301143), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
                        AddNamedColumns();
                        break;

                    // No star column is used here. The fixed widths add up to
                    // 200+140+110+125+110+120+90 = 895 pixels, whatever the grid width.
                    case NetworkObjectKind.ImportedStreetLightOD:
                        AddColumn(StringTable.Lookup(114409047), StringTable.Lookup(114409381), 200d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409396), StringTable.Lookup(114409396), 140d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409348), StringTable.Lookup(114409362), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409441), StringTable.Lookup(114409466), 125d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409428), StringTable.Lookup(114409253), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409271), StringTable.Lookup(114409272), 120d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409226), StringTable.Lookup(114409226), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114353264), null);
                        break;

                    // The fifth column pairs a format string with the shared leading columns. The
                    // remaining columns are fixed-width.
                    case NetworkObjectKind.DataCollectionPoints:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114409246), StringTable.Lookup(114385735), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409335), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        break;

                    // The leading column is 75 pixels here instead of 90. The last two columns
                    // carry different format keys.
                    case NetworkObjectKind.Detectors:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114409280), StringTable.Lookup(114409299), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409304), StringTable.Lookup(114405558), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409586), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        // The header of this column is the key that other kinds use as a binding
                        // path, and its binding goes to a different path.
                        AddColumn(StringTable.Lookup(114405509), StringTable.Lookup(114409090), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        break;

                    // All columns are fixed and no star column is used. The widths total
                    // 75+145+85+110+85+110+105+110+90+90+130 = 1135 pixels.
                    case NetworkObjectKind.ConflictAreas:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114316185), StringTable.Lookup(114405524), 145d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405612), StringTable.Lookup(114405631), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405571), StringTable.Lookup(114405595), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114405418), StringTable.Lookup(114405437), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405377), StringTable.Lookup(114405401), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114405480), StringTable.Lookup(114405443), 105d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405468), StringTable.Lookup(114405802), 110d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405816), StringTable.Lookup(114405768), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        AddColumn(StringTable.Lookup(114405862), StringTable.Lookup(114405879), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        AddColumn(StringTable.Lookup(114405830), StringTable.Lookup(114405849), 130d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        break;

                    // The star column comes second. Two columns carry a format key, and the rest
                    // show values with default conversion.
                    case NetworkObjectKind.Obstacles:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114425750), StringTable.Lookup(114408472), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114425827), StringTable.Lookup(114425827), 70d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405684), StringTable.Lookup(114405684), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        AddColumn(StringTable.Lookup(114405639), StringTable.Lookup(114405649), 105d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114312955), null);
                        AddColumn(StringTable.Lookup(114405730), StringTable.Lookup(114405749), 70d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405698), StringTable.Lookup(114405715), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        break;

                    // Three columns share one format key. The last two fixed columns bind to paths
                    // that differ from their headers.
                    case NetworkObjectKind.PavementMarkings:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114409018), StringTable.Lookup(114406062), 120d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409586), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114409090), StringTable.Lookup(114409090), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114406020), StringTable.Lookup(114406020), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114406024), StringTable.Lookup(114406114), 105d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406131), StringTable.Lookup(114406088), 135d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        break;

                    // This is the shared leading pair plus four fixed columns, two of them
                    // formatted with the same key.
                    case NetworkObjectKind.BusStops:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409586), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114409090), StringTable.Lookup(114409090), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        break;

                    // The last column uses a format key that no other kind in this switch uses.
                    case NetworkObjectKind.ParkingLots:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114409018), StringTable.Lookup(114405924), 125d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409586), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114409090), StringTable.Lookup(114409090), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114405942), StringTable.Lookup(114405947), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114314480), StringTable.Lookup(114314480), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405902), StringTable.Lookup(114405914), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114406007), null);
                        break;

                    // The int widths convert to double when passed to AddColumn. The star column
                    // is placed last here, so it absorbs the width left after the first three
                    // columns.
                    case NetworkObjectKind.QueueCounters:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409246), StringTable.Lookup(114385683), 110, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114298468), 90, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114372555), StringTable.Lookup(114406014), 1, System.Windows.Controls.DataGridLengthUnitType.Star);
                        break;

                    // The last two columns show converted values, and both resolve the same
                    // converter resource key. One is fixed at 150 pixels, and the other is
                    // star-sized and takes the remainder.
                    case NetworkObjectKind.TransitLines:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 180d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405964), StringTable.Lookup(114405979), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406313), StringTable.Lookup(114406330), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406282), StringTable.Lookup(114406375), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        // The converter is looked up in the application resources at the moment
                        // the column is built, not when cells render.
                        AddConvertedColumn(StringTable.Lookup(114406389), StringTable.Lookup(114406338), 150d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114417845));
                        AddConvertedColumn(StringTable.Lookup(114337347), StringTable.Lookup(114406352), 1d, System.Windows.Controls.DataGridLengthUnitType.Star, StringTable.Lookup(114417845));
                        break;

                    // Four fixed columns are followed by one star-sized converted column, whose
                    // converter key differs from the one used for transit lines.
                    case NetworkObjectKind.DTAPaths:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 75d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406195), StringTable.Lookup(114406148), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406166), StringTable.Lookup(114406169), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406253), StringTable.Lookup(114406265), 180d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddConvertedColumn(StringTable.Lookup(114406230), StringTable.Lookup(114406582), 1d, System.Windows.Controls.DataGridLengthUnitType.Star, StringTable.Lookup(114406529));
                        break;

                    // The column set is the same as the first five of Obstacles, except for a
                    // 90-pixel leading column.
                    case NetworkObjectKind.Sections:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114425750), StringTable.Lookup(114408472), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114425827), StringTable.Lookup(114425827), 70d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114405730), StringTable.Lookup(114405749), 70d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        break;

                    // The last two columns each set only one of the optional arguments: one has a
                    // format and no sort path, the other a sort path and no format.
                    case NetworkObjectKind.DesiredSpeedDecisions:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114298468), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114313266), StringTable.Lookup(114406631), 140d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406651), StringTable.Lookup(114301127), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
                        // A null format leaves the value shown with default conversion, while
                        // sorting uses the separate path passed as the sixth argument rather than
                        // the displayed binding.
                        AddColumn(StringTable.Lookup(114406602), StringTable.Lookup(114406619), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, null, StringTable.Lookup(114301143));
                        break;

                    // This matches DesiredSpeedDecisions except for the format key on the fifth
                    // column and an extra formatted column after it.
                    case NetworkObjectKind.ReducedSpeedAreas:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114327093), StringTable.Lookup(114385735), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114409586), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114409090), StringTable.Lookup(114409090), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114313266), StringTable.Lookup(114406631), 140d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406651), StringTable.Lookup(114301127), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
                        AddColumn(StringTable.Lookup(114406602), StringTable.Lookup(114406619), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, null, StringTable.Lookup(114301143));
                        break;

                    // Three kind-specific columns come before the shared leading pair, so the star
                    // column is the fifth column rather than the second.
                    case NetworkObjectKind.SignalHeads:
                        AddColumn(StringTable.Lookup(114305888), StringTable.Lookup(114406454), 85d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406403), StringTable.Lookup(114406416), 95d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406508), StringTable.Lookup(114406470), 120d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 80d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114406482), StringTable.Lookup(114385683), 100d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114368549), StringTable.Lookup(114368554), 65d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114409586), StringTable.Lookup(114298468), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        break;

                    // Two formatted columns alternate with plain ones. These columns are in place
                    // before the travel time event is raised in OnSelectionChanged.
                    case NetworkObjectKind.TravelTimeMeasurements:
                        AddColumn(StringTable.Lookup(114319286), StringTable.Lookup(114319286), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114315841), StringTable.Lookup(114315841), 1.0, System.Windows.Controls.DataGridLengthUnitType.Star);
                        AddColumn(StringTable.Lookup(114405964), StringTable.Lookup(114405979), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406829), StringTable.Lookup(114406840), 105d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        AddColumn(StringTable.Lookup(114406313), StringTable.Lookup(114406330), 90d, System.Windows.Controls.DataGridLengthUnitType.Pixel);
                        AddColumn(StringTable.Lookup(114406282), StringTable.Lookup(114406805), 105d, System.Windows.Controls.DataGridLengthUnitType.Pixel, StringTable.Lookup(114296274), null);
                        break;

                    #endregion 根据ItemType重新设置列
                }
            }
        }

        /// <summary>
        /// 添加DataGridColumn
        /// </summary>
        private void AddColumn(string header, string bindingPath,
            double width, System.Windows.Controls.DataGridLengthUnitType widthUnit,
            string stringFormat = null, string sortMemberPath = null)
        {
            // The binding is one-way, so text edited in a cell is never pushed back to the bound
            // object.
            var bn = new System.Windows.Data.Binding(bindingPath)
            {
                Mode = System.Windows.Data.BindingMode.OneWay
            };
            // A null or empty format leaves StringFormat unset, and the value is shown with
            // default conversion.
            if (!string.IsNullOrEmpty(stringFormat))
            {
                bn.StringFormat = stringFormat;
            }

            // The width pairs a number with a unit. (90, Pixel) is a fixed 90 pixels, while (1.0,
            // Star) takes a share of the space left after the pixel columns.
            var column = new System.Windows.Controls.DataGridTextColumn
            {
                Header = header,
                Binding = bn,
                Width = new System.Windows.Controls.DataGridLength(width, widthUnit)
            };

            // Without an explicit sort path, the DataGridTextColumn sorts by its binding path.
            if (!string.IsNullOrEmpty(sortMemberPath))
            {
                column.SortMemberPath = sortMemberPath;
            }

            // Columns are appended, so the order of calls in ResetColumns is the left-to-right
            // order on screen.
            DataGrid.Columns.Add(column);
        }

        /// <summary>
        /// The flag is stored before the null check, so a call made while another kind is shown
        /// still sets the mode the next link connector rebuild will use.
        /// </summary>
        public void RefreshVolumeColumn(bool aggregated)
        {
            isAggregated = aggregated;

            // nameColumn is null whenever the grid shows anything other than link connectors, or
            // before the first rebuild, and in that case there is nothing more to update.
            if (nameColumn == null) return;

            // A null result is treated below as "no issue". Any other string is shown as the
            // header's tooltip.
            string volumeIssue
                = DemandReportBuilder.DemandVolumeIssue(network,
                    VHelper.Properties.Settings.Default.CalcVolumeBySegment,
                    aggregated);

            // The header's base text depends only on the CalcVolumeBySegment setting and not on
            // the aggregated flag.
            string headerText = VHelper.Properties.Settings.Default.CalcVolumeBySegment ? StringTable.Lookup(114299519) : StringTable.Lookup(114406884);
            // The header is a TextBlock so that it can carry a tooltip. With no issue, the base
            // text is followed by network's demand start and end times placed into a format
            // string, and the tooltip depends on the setting. With an issue, a fixed suffix is
            // appended and the issue text becomes the tooltip.
            nameColumn.Header = new System.Windows.Controls.TextBlock()
            {
                Text = headerText
                       + (volumeIssue == null
                          ? string.Format(StringTable.Lookup(114406857), network.DemandVolumeStartTime, network.DemandVolumeEndTime)
                          : StringTable.Lookup(114406908)),
                ToolTip = volumeIssue
                          ?? (VHelper.Properties.Settings.Default.CalcVolumeBySegment
                              ? StringTable.Lookup(114406753)
                              : StringTable.Lookup(114406702))
            };
            // In aggregated mode the binding source is an empty string, so every row shows a blank
            // cell whatever the row object holds. Otherwise the binding uses the same path as the
            // column's SortMemberPath, and TargetNullValue shows a null value as blank. Sorting
            // uses that path in both modes.
            nameColumn.Binding = aggregated
                ? (System.Windows.Data.BindingBase)new System.Windows.Data.Binding
                {
                    Source = string.Empty
                }
                : new System.Windows.Data.Binding(StringTable.Lookup(114408703))
                {
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    StringFormat = StringTable.Lookup(114296274),
                    TargetNullValue = string.Empty
                };
        }

        /// <summary>
        /// 添加转换值的Column
        /// </summary>
        private void AddConvertedColumn(string header, string bindingPath, double width, System.Windows.Controls.DataGridLengthUnitType widthUnit, string converterKey)
        {
            // FindResource throws if the key is not found. If the resource is found but is not an
            // IValueConverter, the as-cast gives null and the value is shown unconverted. No
            // format or sort path is set, so sorting uses the binding path.
            this.DataGrid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(bindingPath)
                {
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    Converter =
                        System.Windows.Application.Current.FindResource(converterKey) as System.Windows.Data.IValueConverter
                },
                Width = new System.Windows.Controls.DataGridLength(width, widthUnit)
            });
        }

        #endregion Items Popup
    }
}
