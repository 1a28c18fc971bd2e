using System.Windows;
using System.Windows.Input;

namespace CorridorEditor
{
    // The window's command guards (bound in its constructor); each allows what its command's handler
    // would go on with: the same busy checks and the same network or file it needs.
    public sealed partial class MainWindow2
    {
        // OnOpenFolderExecuted opens the folder of the current file.
        private void CanOpenWorkDirectory(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(CurrentFilePath);
        }

        // OnSaveExecuted saves the loaded network, not while busy.
        private void CanExportGeoJson(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy && networkProvider.CurrentNetwork() != null;
        }

        // OnExportViewExecuted exports the view of a loaded network.
        private void CanExportImage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = networkProvider.CurrentNetwork() != null;
        }

        // Saving writes the current file.
        private void CanSaveFile(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(CurrentFilePath);
        }

        private void CanSaveAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(CurrentFilePath);
        }

        // OnStatisticsClick shows the loaded network's statistics, not while busy.
        private void CanShowStats(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy && networkProvider.CurrentNetwork() != null;
        }

        // OnPrintClick prints the view, not while busy.
        private void CanPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy && networkProvider.CurrentNetwork() != null;
        }

        // OpenHelp opens its window when the editor is not busy.
        private void CanShowTimeSpaceDiagram(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy;
        }

        // RunDiagnosticsAsync and RunVissimDiagnostics run on a loaded network, one at a time.
        private void CanCalculateVolume(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy && !isRunningDiagnostics && networkProvider.CurrentNetwork() != null;
        }

        private void CanCalculateSpeed(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsBusy && !isRunningDiagnostics && networkProvider.CurrentNetwork() != null;
        }
    }
}
