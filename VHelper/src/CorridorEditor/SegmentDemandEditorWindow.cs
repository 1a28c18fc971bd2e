/*
 * Dialog that lists one editable grid row per segment lane set, showing its demand and capacity
 * scales as percentages, and on OK turns the edited percentages back into scale factors keyed by
 * list position. The constructor fills Rows and binds the window to itself. Ok_Click commits
 * pending grid edits, validates every row and stores only rows whose factors differ from 1. A
 * caller reads GetDemandResults after the dialog closes with a true result; before that it returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CorridorEditor
{
    public sealed partial class SegmentDemandEditorWindow
    {
        #region Members _ _ _
        #region Private fields -

        // 数据格子行列表.
        private readonly ObservableCollection< PathSegmentState > rows;

        /// <summary>
        /// Stays null until Ok_Click succeeds; its keys are positions in the list given to the
        /// constructor.
        /// </summary>
        private Dictionary< int, FactorSet > demandResults; // 修改后的路段流量百分比结果.

        #endregion Private fields


        #region Public properties -

        // 数据格子行列表.
        public ObservableCollection< PathSegmentState > Rows => rows;

        #endregion Public properties
        #endregion Members

        public SegmentDemandEditorWindow( IList< SegmentLaneSet > items,
            IReadOnlyDictionary< int, FactorSet > percent )
        {
            if( items == null )
                throw new ArgumentNullException( StringTable.Lookup( 114306282 ) );

            InitializeComponent();

            rows = new ObservableCollection< PathSegmentState >();

            // 构建编辑格子行.
            for( var i = 0; i < items.Count; i++ ) {
                var seg = items[i].GetSegment();
                FactorSet per = null;
                // A null percent map or a missing key leaves per null, so both percentages fall
                // back to 100.
                if( percent != null ) percent.TryGetValue( i, out per );

                // A stored scale of 0.5 shows as 50, and PathNumber is the 1-based display number
                // of the same position.
                Rows.Add( new PathSegmentState
                {
                    OriginalSegmentIndex = i,
                    PathNumber = i + 1,
                    LinkID = seg.LinkID,
                    SegmentType = seg.SegmentType.ToString(),
                    DemandPercent = (per?.GetPrimaryScale() ?? 1) * 100, // 可能为 null
                    CapacityPercent = (per?.GetSecondaryScale() ?? 1) * 100, // 可能为 null
                } );
            }

            DataContext = this;
        }

        // 确认后的结果.
        public Dictionary< int, FactorSet > GetDemandResults()
        {
            return demandResults;
        }

        private void SetDemandResults( Dictionary< int, FactorSet > results )
        {
            demandResults = results;
        }

        private void ApplyToSelected_Click( object sender , RoutedEventArgs e )
        {
            // 套用到选中的行.
            foreach( var row in SegmentGrid.SelectedItems.Cast< PathSegmentState >().ToList() ) row.ResetPercentages();
        }
        private void ApplyToAll_Click( object sender , RoutedEventArgs e )
        {
            // 套用到所有.
            foreach( var row in Rows ) row.ResetPercentages();
        }
        private void Ok_Click( object sender , RoutedEventArgs e )
        {
            // Both the cell edit and the row edit are committed first, so a value still being
            // typed reaches DemandPercent and CapacityPercent before validation; if either commit
            // fails, the dialog stays open.
            var okCell = SegmentGrid.CommitEdit( DataGridEditingUnit.Cell , true );
            var okRow = SegmentGrid.CommitEdit( DataGridEditingUnit.Row , true );
            if( !okCell || !okRow ) {
                MessageBox.Show( StringTable.Lookup( 114306303 ) , StringTable.Lookup( 114306100 ) , MessageBoxButton.OK ,
                    MessageBoxImage.Exclamation );
                return;
            }

            // 验证并包装输出
            foreach( var row in Rows )
                if( !IsValidPercent( row.DemandPercent ) || !IsValidPercent( row.CapacityPercent ) ) {
                    MessageBox.Show( StringTable.Lookup( 114306064 ) +
                                     string.Format( StringTable.Lookup( 114306124 ) , row.LinkID ) ,
                        StringTable.Lookup( 114306100 ) , MessageBoxButton.OK , MessageBoxImage.Exclamation );
                    return;
                }

            var result = new Dictionary< int, FactorSet >();
            foreach( var row in Rows ) {
                var perPercent = row.DemandPercent / 100d;
                var capPercent = row.CapacityPercent / 100d;

                // Example: 100 and 100 give 1 and 1, so the row is skipped; 100 and 80 give 1 and
                // 0.8, so the row is recorded. An empty dictionary therefore means no row changed.
                if( NumericExtensions.IsWithinTolerance( perPercent , 1 , 1e-06 , false ) &&
                    NumericExtensions.IsWithinTolerance( capPercent , 1 , 1e-06 , false ) ) continue; // 都是 1, 不需要记录.

                var demand = new FactorSet();
                demand.SetPrimaryScale( perPercent );
                demand.SetSecondaryScale( capPercent );
                result[row.OriginalSegmentIndex] = demand;
            }

            this.SetDemandResults( result );

            // 关闭窗口.
            DialogResult = true;
        }

        #region 辅助方法 _ _ _

        private static bool IsValidPercent( double v )
        {
            // Accepts zero and any finite positive value, so percentages above 100 pass; NaN,
            // infinities and negatives fail.
            return !double.IsNaN( v ) && !double.IsInfinity( v ) && v >= 0;
        }

        #endregion 辅助方法
    }
}
