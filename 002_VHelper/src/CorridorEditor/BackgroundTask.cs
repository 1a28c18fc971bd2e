/*
 * The corridor editor's results window (MainWindow2.ShowResultsWindow): a window that shows the editor's one
 * ReportView (the coding checks and run errors) beside the main window. The editor keeps that view and opens a
 * new BackgroundTask for it each time, so when the window closes, run() hands the view back (a WPF element has
 * one parent at a time) before the next window takes it.
 */
using System.Windows;

namespace CorridorEditor
{
    public sealed class BackgroundTask : Window
    {
        private readonly ReportView view;

        public BackgroundTask(ReportView view)
        {
            this.view = view;
            Title = VHelper.Properties.Settings.Default.Title;
            Width = 900;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Content = view;
        }

        // Releases the hosted report view so that the next results window can show it.
        public void run()
        {
            if (ReferenceEquals(Content, view))
            {
                Content = null;
            }
        }
    }
}
