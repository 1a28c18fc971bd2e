/*
 * Moved aside unchanged from ConflictWindow.xaml.cs (out of the build): the Analyze button's handler
 * runs SSAMConflict.AnalyzeTrafficConflicts, which stands nowhere (nothing tells what the analysis
 * writes into the _analysis.geojson file). ConflictWindow.xaml wires the button's Click to it again
 * once it builds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class ConflictWindow
    {
        private void OnAnalyzeTrafficConflicts(object sender, RoutedEventArgs e)
        {
            if (AppInfo2.IsDoubleEvent(0.1))
                return;

            string FileName = this.ReportPathBox.Text;

            // Checked again because the button's state was set at the last text change, and the
            // file can disappear after that.
            if (!File.Exists(FileName))
            {
                MessageDialogs.ShowInfo(this, "File not found");
                return;
            }

            // Assigned here because assignments inside a lambda do not count toward definite
            // assignment.
            long NTrafficConflicts = 0L;
            bool Completed;

            try
            {
                Completed = ProgressDialog.RunWithProgress(this, "Analyze Traffic Conflicts ...", System.IO.Path.GetFileName(FileName), "Analyzing ...", (d, token) =>
                {
                    NTrafficConflicts = SSAMConflict.AnalyzeTrafficConflicts(FileName, d, token);
                });
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, "Analysis of traffic conflicts failed", ex);
                return;
            }

            // A false result ends without the result message.
            if (!Completed)
                return;

            // The name in the message is built from the input path; for example,
            // C:\data\run.geojson gives C:\data\run_analysis.geojson.
            string OutputFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FileName), System.IO.Path.GetFileNameWithoutExtension(FileName) + "_analysis.geojson");

            var MessageBoxText = string.Format("{0:N0} traffic conflicts written to {1}", NTrafficConflicts, System.IO.Path.GetFileName(OutputFileName)) + Environment.NewLine + Environment.NewLine + "Open folder?";
            if (MessageDialogs.ShowMessage(this, MessageBoxText, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.None) != MessageBoxResult.Yes)
                return;

            // "/select," opens Explorer with the file highlighted, and the quotes keep a path with
            // spaces as one argument.
            Process.Start("explorer.exe", "/select, \"" + OutputFileName + "\"");
        }
    }
}
