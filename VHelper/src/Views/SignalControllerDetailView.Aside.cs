/*
 * Parts of the signal-controller detail view moved aside unchanged, out of the build
 * (SignalControllerDetailView.xaml.cs calls them through partial-method stand-ins):
 * - the tables whose grids stand out of the build: RbcPhaseTable2, RbcPreemptSheet and
 *   TransitSignalGroupGrid stand nowhere; RbcTransitSgMap (RbcTransitSgMap.cs)
 *   reads members no record holds; PhaseCellValueProvider, RbcDetectorColumns,
 *   QueueDetectorColumns, RbcPreemptColumnMap and RBCTransitDetectorGrid call column readers whose
 *   bodies are lost, and their column counts (26, 12, 6, 9, 17) match no record's member count, so
 *   which member each column reads would be a guess;
 * - the legacy controller's crossing table: its headers read Discharge().GetValues(), and the
 *   legacy discharge table (PriceSeries) holds several arrays and no GetValues.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views
{
    public sealed partial class SignalControllerDetailView
    {
        partial void UpdateOtherTables(SignalPlanBuilder objRbc, List<RBCPhase> listPhaseRings, List<RBCPreempt> listPreempt, List<RBCTransitSG> listStageSG)
        {
            UpdateData(secondaryPhaseMatrix, new RbcPhaseTable2("所选环"), listPhaseRings);
            // Every ring matrix reads the same phase list through its own provider, which is built
            // with the ring number j.
            for (var j = 1; j <= 8; j++)
            {
                //phase
                UpdateData(arrMatrixSubViewModel[j - 1], new PhaseCellValueProvider("环" + j, j), listPhaseRings);
            }
            //检测器设置
            UpdateData(vehDetectorMatrix, new RbcDetectorColumns("动态检测器设置"), objRbc.VehicleDetectors);
            //排队检测器设置
            UpdateData(queueDetectorMatrix, new QueueDetectorColumns("排队检测器设置"), objRbc.QueueDetectors);
            UpdateData(preemptMatrix4, new RbcPreemptSheet("优先"), listPreempt);
            UpdateData(preemptMatrix6, new RbcPreemptColumnMap("铁路优先"), listPreempt);
            UpdateData(transitSgMatrix2, new RbcTransitSgMap("公交优先设置"), listStageSG);
            UpdateData(transitSgMatrix3, new TransitSignalGroupGrid("公交优先设置"), listStageSG);
            UpdateData(transitDetectorMatrix, new RBCTransitDetectorGrid("铁路优先"), objRbc.TransitDetectors);
        }

        /// <summary>
        /// Builds a lower-triangular table. Row 0 holds sixteen headers from the discharge values,
        /// column 0 holds headers for values 1 to 15, and each cell below the diagonal shows one
        /// crossing matrix entry.
        /// </summary>
        partial void ShowCrossings(GridCellIndex source)
        {
            var corner = new TextBlock();
            Grid.SetRow(corner, 0);
            Grid.SetColumn(corner, 0);
            corner.Text = "Phase";
            valueGrid.Children.Add(corner);

            for (var column = 0; column < 16; column++)
            {
                var header = new TextBlock();
                Grid.SetRow(header, 0);
                Grid.SetColumn(header, column + 1);
                // Column header c shows discharge value c in grid column c + 1, leaving column 0
                // for the row headers.
                header.Text = AppUtilities.PositiveNumber(source.Discharge().GetValues()[column]);
                header.HorizontalAlignment = HorizontalAlignment.Center;
                valueGrid.Children.Add(header);
            }

            // Row headers start at value 1 because value 0 has no entry below the diagonal.
            for (var row = 1; row < 16; row++)
            {
                var header = new TextBlock();
                Grid.SetRow(header, row);
                Grid.SetColumn(header, 0);
                header.Text = AppUtilities.PositiveNumber(source.Discharge().GetValues()[row]);
                valueGrid.Children.Add(header);
            }

            // For column <= row, each cell reads matrix[row + 1, column], the entries strictly
            // below the diagonal. For example, row 0 gives one cell at grid row 1, column 1
            // showing matrix[1, 0], and row 14 gives fifteen cells for matrix[15, 0..14].
            for (var row = 0; row < 15; row++)
            {
                for (var column = 0; column <= row; column++)
                {
                    var cell = new TextBlock();
                    Grid.SetRow(cell, row + 1);
                    Grid.SetColumn(cell, column + 1);
                    cell.Text = source.Crossings().GetMatrix()[row + 1, column].ToString();
                    cell.HorizontalAlignment = HorizontalAlignment.Center;
                    valueGrid.Children.Add(cell);
                }
            }
        }
    }
}
