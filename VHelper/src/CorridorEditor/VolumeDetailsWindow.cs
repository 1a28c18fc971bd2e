/*
 * Shows the vehicle-input volumes of a VISSIM network result in a grid whose columns are generated
 * from a DataTable, with one column per vehicle type and extra columns when counted by segment.
 * LoadNetwork rebuilds the table, groups its rows by link ID into rowsByLink, and writes a status
 * line and a summary. SelectLink and ClearSelection use that grouping to highlight every row of
 * one link. selectedLinkId is shared by selection, double-click and reloads, so a chosen link
 * stays highlighted when the same network is loaded again. Double-clicking a row hands its link ID
 * to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    /// <summary> 车辆输入表格数据对话框。 </summary>
    public sealed partial class VolumeDetailsWindow
    {
        #region 自定义局部变量 _ _ _

        /// <summary>
        /// May be null, in which case double-click does nothing.
        /// </summary>
        private readonly Action< long > linkChosen; // 双击行, 期望在输出路段的 VISSIM 窗口中选择该行的路段.

        /// <summary>
        /// Maps each link ID to all grid rows carrying it, since one link may own several rows.
        /// Replaced on every load, so lookups never reach rows of an earlier table.
        /// </summary>
        private Dictionary< long , List< DataRowView > > rowsByLink = new Dictionary< long , List< DataRowView > >();
        private VISSIMNetwork currentNetwork; // 车辆输入数据的路网实例, 可能为 null.

        private long? selectedLinkId; // VISSIM 或本窗口选中的 Link ID, 可能为 null.

        #endregion 自定义局部变量
        public VolumeDetailsWindow( VISSIMNetwork network , Action< long > whenSegmentChosen ,
            bool calculatedBySegment = false )
        {
            InitializeComponent();

            linkChosen = whenSegmentChosen;

            // The constructor's flag is passed as isBlankSegmentResult, while the by-segment
            // choice comes from the saved application setting.
            this.LoadNetwork( network , VHelper.Properties.Settings.Default.CalcVolumeBySegment , calculatedBySegment );
        }

        /// <summary> 显示车辆输入。 </summary>
        /// <param name="network"> VISSIM 路网的分析结果, 可能为 null. </param>
        /// <param name="bySegment"> 为 true 表示按路段统计, 为 false 按路径统计. </param>
        /// <param name="isBlankSegmentResult"> 为 true 表示空白路段的结果. </param>
        internal void LoadNetwork( VISSIMNetwork network , bool bySegment , bool isBlankSegmentResult )
        {
            // 初始化.
            if( currentNetwork != network ) selectedLinkId = null;
            // The check above must run before this assignment: a different network clears the
            // remembered link, while reloading the same instance keeps it for reselection at the
            // end.
            currentNetwork = network;
            var unit = DemandReportBuilder.BoolText( bySegment );
            Title = StringTable.Lookup( 114372780 ) + unit;
            rowsByLink.Clear();

            // With no network, the grid, status and summary are emptied and no table is built.
            if( network == null ) {
                // 未计算车辆输入.
                VolumeGrid.ItemsSource = null;
                DemandStatusText.Text = StringTable.Lookup( 114372763 );
                SummaryBlock.Text = string.Empty;

                return;
            }

            // 获取车型列表, 按车型代码排序.
            var vehTypes = network.VehicleTypes.OrderBy( i => i.ID ).ToList();

            // 显示表格.
            var table = BuildTable( network , vehTypes ,
                bySegment ,
                isBlankSegmentResult );

            var view = table.DefaultView;
            // Groups by the first column BuildTable adds, which holds the link ID as a long.
            // Grouping the view rather than the table gives SelectedItems the same DataRowView
            // objects the grid displays.
            rowsByLink = view.Cast< DataRowView >().GroupBy( r => Convert.ToInt64( r[StringTable.Lookup( 114319286 )] ) )
                .ToDictionary( g => g.Key , g => g.ToList() );
            VolumeGrid.ItemsSource = view;

            // 显示状态栏说明.
            if( isBlankSegmentResult ) DemandStatusText.Text = StringTable.Lookup( 114372815 );
            else if( !network.HasValidDemandVolume )
                DemandStatusText.Text = StringTable.Lookup( 114372618 );
            else {
                var showUnit = DemandReportBuilder.BoolText( network.DemandVolumeCalculatedBySegment );
                DemandStatusText.Text = string.Format( StringTable.Lookup( 114372703 ) , showUnit , network.DemandVolumeStartTime,
                    network.DemandVolumeEndTime );

                // When the volumes were computed in a different mode from the one displayed, a
                // note naming both modes is appended; when the modes match and the view is by
                // segment, another note is appended. A warning with the understated link count, or
                // a fixed phrase when that count is zero, may follow.
                if( network.DemandVolumeCalculatedBySegment != bySegment ) {
                    DemandStatusText.Text += StringTable.Lookup( 114373092 ) + unit + StringTable.Lookup( 114373116 ) + showUnit +
                                StringTable.Lookup( 114373073 );
                } else if( bySegment ) {
                    DemandStatusText.Text += StringTable.Lookup( 114372925 );
                }

                // 输出路段未完全覆盖所有路段的警告语(箭头路段仅对地图输出需要提示)
                if( network.DemandVolumeWarning != null )
                    DemandStatusText.Text += StringTable.Lookup( 114372970 ) +
                                ( network.DemandVolumeUnderstatedLinkIDs.Count > 0
                                    ? network.DemandVolumeUnderstatedLinkIDs.Count + StringTable.Lookup( 114373351 )
                                    : StringTable.Lookup( 114373280 ) ) + StringTable.Lookup( 114373326 );
            }

            // An empty view shows one fixed text. Otherwise, for example, 3 links, 7 rows and 4
            // vehicle types give the link count, then the row count (only in segment mode), then
            // the type count, each followed by a looked-up label.
            SummaryBlock.Text = view.Count == 0
                ? StringTable.Lookup( 114373136 )
                : rowsByLink.Count + StringTable.Lookup( 114373158 ) + ( bySegment ? view.Count + StringTable.Lookup( 114373175 ) : string.Empty ) +
                  vehTypes.Count + StringTable.Lookup( 114373125 );

            // 尝试保持选中原来的 Link ID.
            if( selectedLinkId.HasValue && rowsByLink.ContainsKey( selectedLinkId.Value ) ) this.SelectLink( selectedLinkId.Value );
        }

        /// <summary> 选择该路段的所有行. </summary>
        /// <param name="linkID"> 该路段的 Link ID. </param>
        /// <returns> <paramref name="linkID"/> 存在, 返回 true, 否则返回 false(不改变选择). </returns>
        public bool SelectLink( long linkID )
        {
            // The ID is remembered even when no row matches, so a later load that contains it can
            // reselect it.
            selectedLinkId = linkID;
            // An unknown ID clears the grid's selection and returns false.
            if( !rowsByLink.TryGetValue( linkID , out var rows ) ) {
                VolumeGrid.UnselectAll();
                VolumeGrid.SelectedCells.Clear();
                return false;
            }

            // Cells and items are cleared before adding, so rows of a previously chosen link do
            // not stay selected.
            VolumeGrid.SelectedCells.Clear();
            VolumeGrid.SelectedItems.Clear();
            foreach( var v in rows ) VolumeGrid.SelectedItems.Add( v );

            // After layout passes, bring first selected cell into view.
            Dispatcher.BeginInvoke( new Action( () =>
            {
                // Deferred to Loaded priority so the new selection exists in the grid's cells
                // after layout; the count check covers a selection emptied before the callback
                // runs.
                if( VolumeGrid.SelectedCells.Count > 0 ) {
                    var cell = VolumeGrid.SelectedCells[0];
                    VolumeGrid.CurrentCell = cell;
                    VolumeGrid.ScrollIntoView( cell.Item , cell.Column ); // 'cell' here is DataGridCellInfo
                }
            } ) , DispatcherPriority.Loaded );

            return true;
        }

        /// <summary> 取消所有选择. </summary>
        public void ClearSelection()
        {
            // Forgetting the ID stops LoadNetwork from reselecting it on the next load.
            selectedLinkId = null;
            VolumeGrid.UnselectAll();
            VolumeGrid.SelectedCells.Clear();
        }

        // 构造表格.
        private static DataTable BuildTable( VISSIMNetwork network , IReadOnlyCollection< VISSIMVehicleType > vehTypes
            , bool isBySegment , bool isBlankSegmentResult )
        {
            var table = new DataTable();
            var unitD = UnitConverter.ShortDistanceLabel( network.ShortDistanceUnit );

            // Column order is the link ID, a text column, five segment-only columns, a double
            // column, then one double column per vehicle type in the given order.
            table.Columns.Add(StringTable.Lookup( 114319286 ), typeof( long ));
            table.Columns.Add(StringTable.Lookup( 114315841 ), typeof( string ));

            if( isBySegment ) {
                table.Columns.Add(StringTable.Lookup( 114302550 ), typeof( int ));
                // The distance unit label is embedded in these two column names, which
                // AutoGeneratingColumn recognises by their looked-up prefixes.
                table.Columns.Add(StringTable.Lookup( 114299367 ) + unitD + StringTable.Lookup( 114318631 ), typeof( double ));
                table.Columns.Add(StringTable.Lookup( 114299369 ) + unitD + StringTable.Lookup( 114318631 ), typeof( double ));
                table.Columns.Add(StringTable.Lookup( 114302898 ), typeof( string ));
                table.Columns.Add(StringTable.Lookup( 114302859 ), typeof( string ));
            }

            table.Columns.Add(StringTable.Lookup( 114299389 ), typeof( double ));
            foreach( var v in vehTypes ) table.Columns.Add( VehicleTypeColumnName( v ) , typeof( double ) );

            // When DemandReportBuilder reports an issue, the table keeps its columns but gets no
            // rows, so the grid still shows headers and the summary shows its empty text.
            if( DemandReportBuilder.DemandVolumeIssue( network , isBySegment , isBlankSegmentResult ) != null ) return table;

            AddLinkRows( table , network , vehTypes , isBySegment , isBlankSegmentResult , unitD );

            return table;
        }

        // 车型列名.
        private static string VehicleTypeColumnName( VISSIMVehicleType t )
        {
            // A blank name gives a looked-up prefix plus the ID; otherwise the ID, a separator and
            // the name.
            return string.IsNullOrWhiteSpace( t.Name ) ? StringTable.Lookup( 114373239 ) + t.ID : t.ID + StringTable.Lookup( 114315807 ) + t.Name;
        }

        #region 事件处理

        // 根据列类型设置一个基本宽度和样式.
        private void VolumeGrid_AutoGeneratingColumn( object sender , DataGridAutoGeneratingColumnEventArgs e )
        {
            if( e.Column is not DataGridTextColumn column ) return;

            if( e.PropertyType == typeof( double ) ) {
                // Distance columns are found by the same prefixes used to build their names in
                // BuildTable, and they get a different number format from other double columns.
                var isDistance = e.PropertyName.StartsWith(StringTable.Lookup( 114299367 )) ||
                                 e.PropertyName.StartsWith(StringTable.Lookup( 114299369 ));
                ( (Binding)column.Binding ).StringFormat = isDistance ? StringTable.Lookup( 114312955 ) : StringTable.Lookup( 114314433 );
                column.ElementStyle = (Style)FindResource(StringTable.Lookup( 114373187 ));
                column.Width = new DataGridLength( 110 );
            } else if( e.PropertyName == StringTable.Lookup( 114319286 ) || e.PropertyName == StringTable.Lookup( 114302550 ) ) {
                column.Width = new DataGridLength( 80 );
            } else if( e.PropertyName == StringTable.Lookup( 114315841 ) ) {
                column.Width = new DataGridLength( 180 );
            } else if( e.PropertyName == StringTable.Lookup( 114302898 ) || e.PropertyName == StringTable.Lookup( 114302859 ) ) {
                column.Width = new DataGridLength( 180 );
                var style = new Style( typeof( TextBlock ) );
                style.Setters.Add( new Setter( TextBlock.TextTrimmingProperty , TextTrimming.CharacterEllipsis ) );
                // Long text is cut with an ellipsis, and a tooltip bound to the TextBlock itself
                // through a RelativeSource Self binding can show the whole value.
                style.Setters.Add( new Setter( ToolTipProperty , new Binding(StringTable.Lookup( 114373212 )) { RelativeSource = new RelativeSource( RelativeSourceMode.Self ) } ) );
                column.ElementStyle = style;
            }
        }

        // 双击数据行, 发送路段搜寻请求.
        private void VolumeGrid_MouseDoubleClick( object sender , MouseButtonEventArgs e )
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            // Walks from the clicked element up to its DataGridRow; clicks outside a row, on rows
            // not backed by a DataRowView, or with no callback set are ignored.
            if( !( ( dependencyObject == null ? null : ItemsControl.ContainerFromElement( VolumeGrid , dependencyObject ) ) is
                DataGridRow { Item: DataRowView row } ) ||
                linkChosen == null )
                return;

            // The ID is stored before the callback runs, so the choice survives a later
            // LoadNetwork of the same network.
            selectedLinkId = Convert.ToInt64( row[StringTable.Lookup( 114319286 )] );
            linkChosen( selectedLinkId.Value );
        }

        #endregion 事件处理
    }
}
