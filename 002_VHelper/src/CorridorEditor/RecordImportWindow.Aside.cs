/*
 * Moved aside unchanged from Window_AutoGenerateExcelImport.xaml.cs (the other version's lines,
 * written there against its own main window): the main window's diagram view drew the time-space
 * diagram through Paths.odt, and the window refreshed through njr. The main window in the build
 * (Views.MainWindow2) holds neither: its diagram view (NetworkView) has no odt, and njr stands in
 * no file, with several refreshes fitting. Out of the build; RecordImportWindow.StandIns.cs holds
 * the stand-ins.
 */
using MainWindow2 = Views.MainWindow2;

namespace CorridorEditor
{
    public sealed partial class RecordImportWindow
    {
        partial void ShowTimeSpaceDiagram(VHelper.VISSIMNetwork aVISSIMNetwork)
        {
        _Window1.Paths.odt(
          aVISSIMNetwork,
          DiagramType.TimeSpaceDiagram,
          _Window1.VHelperFile, null, null, null, null, true);
        }

        partial void RefreshAfterRecordFileChosen()
        {
        _Window1.njr();
        }
    }
}
