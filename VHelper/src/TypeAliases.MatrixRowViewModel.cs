// The corridor editor's demand grid rows (CorridorDemandWindow, CorridorDemandWindow.DemandGrids) are the OD matrix row view
// model: the same constructor (matrix row, origin label, is-demand row) and Cells. src/MatrixRowViewModel.cs is its
// second copy and stays out of the build.
global using MatrixRowViewModel = VHelper.ODMatrixRowViewModel;
