/*
 * Fills a detail panel for one ring-barrier signal controller. Init adds eight ring sections once,
 * each pairing a matrix with a property grid. ShowController clears every earlier binding, builds
 * a plan with SignalPlanBuilder, and binds each table to a grid object filled from one of the
 * plan's lists. Every element given a DataContext is recorded so ClearSelection can unbind it. The
 * stored selection object and the combo box index together drive the preview panel.
 */
using MatrixLib.Matrix;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;
using PropertyGrid = Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid;

namespace Views
{
    public sealed partial class SignalControllerDetailView : UserControl
    {
        /// <summary>
        /// Last selection object passed to ShowController; while it is null, combo box changes are
        /// ignored.
        /// </summary>
        private object objSC;
        /// <summary>
        /// Parallel arrays indexed by ring number minus one; Init fills all eight slots, so later
        /// loops over them see no null entry.
        /// </summary>
        private readonly Expander[] arrExpanderSignalDetail = new Expander[8];
        private readonly MatrixControl[] arrMatrixSubViewModel = new MatrixControl[8];
        private readonly PropertyGrid[] arrPropertySignalHead = new PropertyGrid[8];
        private readonly List<FrameworkElement> listFrameworkElements = new List<FrameworkElement>();

        public SignalControllerDetailView()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            var content = (Grid)Content;
            // Sections are inserted after the controller grid's Expander in child order, and
            // incrementing index keeps them in ring order.
            var index = content.Children.IndexOf((UIElement)controllerPropertyGrid.Parent) + 1;
            for (var j = 1; j <= 8; j++)
            {
                var matrixViewModel = new MatrixControl()
                {
                    Name = "matrixSub" + j,
                    Resources = new ResourceDictionary
                    {
                        Source = new Uri("DataTemplate.xaml", UriKind.Relative)
                    }
                };
                matrixViewModel.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Data"));

                var propertyGrid = new PropertyGrid()
                {
                    Name = "propertyGridSignalHead" + j + "DataZuKongValue"
                };
                Grid.SetColumn(propertyGrid, 1);

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                grid.Children.Add(matrixViewModel);
                grid.Children.Add(propertyGrid);
                var expander = new Expander
                {
                    Name = "expanderSignalHead" + j,
                    Header = "环" + j,
                    IsExpanded = j == 1,
                    Content = grid
                };
                // Row placement is separate from child order. Ring 1 goes to row 4, under the
                // controller grid. Rings 2 to 8 go to rows 8 to 14, between the crossings section
                // at row 7 and the overlap section at row 15; for example, j = 3 gives row 9.
                Grid.SetRow(expander, j == 1 ? 4 : j + 6);
                Grid.SetColumnSpan(expander, 2);
                content.Children.Insert(index++, expander);

                arrExpanderSignalDetail[j - 1] = expander;
                arrMatrixSubViewModel[j - 1] = matrixViewModel;
                arrPropertySignalHead[j - 1] = propertyGrid;
            }
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected; clamping maps that case to ring index 0.
        /// </summary>
        private int GetSignalGroupIndex() => Math.Max(0, controllerComboBox.SelectedIndex);

        private void controllerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (objSC != null)
            {
                ShowMatrix();
            }
        }

        private void ShowMatrix()
        {
            // Only these two selection kinds can be previewed; any other object leaves the preview
            // as ClearSelection reset it.
            if (objSC is GridCellIndex cellIndex)
            {
                phaseDetailPanel.ShowDataSource(cellIndex, GetSignalGroupIndex());
            }
            else if (objSC is VisualSource source)
            {
                phaseDetailPanel.ShowVisualSource(source, GetSignalGroupIndex());
            }
        }

        internal void ClearSelection()
        {
            // Unbinding every recorded element drops the old controller's data from each table,
            // list and ring matrix that UpdateData touched.
            foreach (var frameworkElement in listFrameworkElements)
            {
                frameworkElement.DataContext = null;
            }
            listFrameworkElements.Clear();
            // Crossing cells are built as loose children rather than bound, so they are removed
            // directly.
            valueGrid.Children.Clear();
            controllerPropertyGrid.SelectedObject = null;
            foreach (var propertyGrid in arrPropertySignalHead)
            {
                propertyGrid.SelectedObject = null;
            }
            objSC = null;
            controllerComboBox.IsEnabled = false;
            phaseDetailPanel.ResetPreview();
        }

        internal void ShowController(VISSIMSignalController _sc, object _objSC)
        {
            // Every call starts from a cleared panel, so a null controller leaves the panel empty
            // and the combo box disabled.
            ClearSelection();
            if (_sc == null)
            {
                return;
            }
            objSC = _objSC;
            controllerComboBox.IsEnabled = _objSC is GridCellIndex || _objSC is VisualSource;
            // Only the three ring-barrier types are filled; any other type keeps the cleared
            // panel, although objSC stays set.
            if (_sc.SignalType == VISSIMSignalControllerType.RBC
                || _sc.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER
                || _sc.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
            {
                var objRbc = SignalPlanBuilder.Create(_sc, _objSC);
                if (objRbc.patternSource != null)
                {
                    controllerPropertyGrid.SelectedObject = objRbc.patternSource;
                }
                for (var j = 0; j < 8; j++)
                {
                    if (objRbc.signalValues[j] != null)
                    {
                        arrPropertySignalHead[j].SelectedObject = objRbc.signalValues[j];
                    }
                }
                // The crossing table is drawn only for the two types other than
                // RINGBARRIERCONTROLLER, and only when the selection is a GridCellIndex, which
                // supplies the crossing data.
                if (_sc.SignalType != VISSIMSignalControllerType.RINGBARRIERCONTROLLER && _objSC is GridCellIndex cellIndex)
                {
                    ShowCrossings(cellIndex);
                }
                UpdateAllRbc(objRbc);
                ShowMatrix();
            }
        }

        private void UpdateAllRbc(SignalPlanBuilder objRbc)
        {
            var listPhaseRings = objRbc.Phases;
            var listPreempt = objRbc.Preempts;
            var listStageSG = objRbc.TransitSignalGroups;
            //all phase
            UpdateData(allPhaseMatrix, new PhaseGrid("所有相位"), listPhaseRings);
            UpdateData(overlapPhaseMatrix, new OverlapPhaseSheet("所有叠加相位"), objRbc.OverlapPhases);
            //行人检测器设置
            UpdateData(pedDetectorMatrix, new PedDetectorGrid("行人检测器设置"), objRbc.PedestrianDetectors);
            //SC 通讯
            UpdateData(scCommunicationMatrix, new RbcscCommunicationCellMap("SC通讯设置"), objRbc.ScCommunications);
            //优先
            UpdateData(preemptMatrix1, new RbcPreemptCellProvider("优先"), listPreempt);
            UpdateData(preemptMatrix2, new RbcPreemptGrid("优先"), listPreempt);
            UpdateData(preemptMatrix3, new RbcPreemptSheet2("优先"), listPreempt);
            UpdateData(preemptMatrix5, new RbcPreemptTable("优先"), listPreempt);
            //公交优先
            UpdateData(transitGlobalMatrix, new RbcTransitGlobalGrid("公交优先"), objRbc.TransitGlobals);
            //Transit SG
            UpdateData(transitSgMatrix1, new TransitSignalGroupGrid2("公交优先设置"), listStageSG);
            UpdateData(phaseMatrix3, new RbcPhaseGrid("Transit SG Phase "), listPhaseRings);
            UpdateData(phaseMatrix4, new RbcPhaseTable("Transit SG Phase "), listPhaseRings);
            UpdateOtherTables(objRbc, listPhaseRings, listPreempt, listStageSG);
            // Sequences and pattern schedules use the object overload because those ListViews bind
            // ItemsSource to the DataContext itself.
            UpdateData(globalValuesList, objRbc.Sequences);
            UpdateData(transitValuesList, objRbc.PatternSchedules);
        }

        /// <summary>
        /// The grid object is filled before it is bound, so the control sees populated data when
        /// its DataContext changes.
        /// </summary>
        private void UpdateData<T>(FrameworkElement frameworkElement, GridBase<T> dataTemplateValues, List<T> list)
        {
            dataTemplateValues.UpdateData(list);
            UpdateData(frameworkElement, dataTemplateValues);
        }

        private void UpdateData(FrameworkElement frameworkElement, object obj)
        {
            frameworkElement.DataContext = obj;
            listFrameworkElements.Add(frameworkElement);
        }

        /// <summary>
        /// The legacy controller's crossing table (moved aside in SignalControllerDetailView.Aside.cs:
        /// its headers read a phase-number list that the legacy controller model does not hold).
        /// </summary>
        partial void ShowCrossings(GridCellIndex source);

        /// <summary>
        /// The tables whose grids stand out of the build (moved aside in
        /// SignalControllerDetailView.Aside.cs): their column readers are lost or their grid classes
        /// stand nowhere.
        /// </summary>
        partial void UpdateOtherTables(SignalPlanBuilder objRbc, List<RBCPhase> listPhaseRings, List<RBCPreempt> listPreempt, List<RBCTransitSG> listStageSG);
    }
}
