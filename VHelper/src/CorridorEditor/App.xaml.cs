/*
 * Sets up the application at startup: registers a handler for unhandled exceptions and switches
 * the current and default thread cultures to invariant before the base startup runs.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace CorridorEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += this.OnAppUnhandledException;
            ApplyCultureSettings();
            base.OnStartup(e);
        }

        internal static void ApplyCultureSettings()
        {
            // Both are set: the default applies to threads created later, and the current-thread
            // setting covers the UI thread, which already exists.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private void OnAppUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
    }
}
