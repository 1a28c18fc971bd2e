/*
 * Stand-ins for the record import window's calls moved aside in RecordImportWindow.Aside.cs
 * (Window_AutoGenerateExcelImport.xaml.cs). Until they build: after the vehicle records are read,
 * the diagram tab is selected but no time-space diagram is drawn on it; choosing a vehicle record
 * or signal change file does not refresh the main window.
 */
namespace CorridorEditor
{
    public sealed partial class RecordImportWindow
    {
        // draws the time-space diagram of the read records on the main window's diagram view
        partial void ShowTimeSpaceDiagram(VHelper.VISSIMNetwork aVISSIMNetwork);

        // the main window's refresh after the project's record file changed
        partial void RefreshAfterRecordFileChosen();
    }
}
