/*
 * Setting Show to true on a Window waits for SourceInitialized, finds its NetworkWindow by walking
 * the Owner chain, and falls back to the application's main window. The window's title then gets
 * the file name of CurrentFilePath appended. BindWindowTitle keeps the window's current title as
 * the base and rebuilds the full title whenever the source raises PropertyChanged or someone else
 * sets Title. Its listeners are removed when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Views;

namespace VHelper
{
    /// <summary>
    /// Attached behavior that appends the owning network window's open network file
    /// to a child window's title while the child is open; remains correct when a
    /// later network is opened in the same network window.
    /// </summary>
    public static class NetworkFileTitle
    {
        public static readonly DependencyProperty ShowProperty =
            DependencyProperty.RegisterAttached(
                "Show",
                typeof(bool),
                typeof(NetworkFileTitle),
                new PropertyMetadata(false, OnShowChanged));

        public static bool GetShow(DependencyObject d) => (bool)d.GetValue(ShowProperty);
        public static void SetShow(DependencyObject d, bool value) => d.SetValue(ShowProperty, value);

        private static void OnShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window window) || !(bool)e.NewValue) { return; }
            window.SourceInitialized += (_, __) => SuffixTitle(window);
        }

        internal static string BuildTitle(string baseTitle, string path)
        {
            // Example: base "Routes" and path "C:\nets\a.inpx" give "Routes && a.inpx"; a null or
            // empty path leaves the base unchanged.
            return string.IsNullOrEmpty(path)
                ? baseTitle
                : baseTitle + " && " + System.IO.Path.GetFileName(path);
        }

        private static void SuffixTitle(Window window)
        {
            NetworkWindow main = FindOwningNetworkWindow(window);
            // A window with no network window above it, or the network window itself, keeps its
            // title untouched.
            if (main == null || ReferenceEquals(main, window)) { return; }
            // The path is read afresh on each apply, so a network opened later in the same window
            // replaces the old file name.
            BindWindowTitle(window, main, () => main.CurrentFilePath);
        }

        internal static NetworkWindow FindOwningNetworkWindow(Window child)
        {
            Window walk = child;
            while (walk != null)
            {
                if (walk is NetworkWindow m) { return m; }
                walk = walk.Owner;
            }
            return Application.Current?.MainWindow as NetworkWindow;
        }

        internal static string GetCurrentFilePath(DependencyObject d)
        {
            // A null element, or one not in any window, falls back to the main window.
            Window w = d == null ? null : Window.GetWindow(d);
            NetworkWindow main = w == null
                ? Application.Current?.MainWindow as NetworkWindow
                : FindOwningNetworkWindow(w);
            return main?.CurrentFilePath;
        }

        /// <summary>
        /// Re-applies the network-file suffix when the window's own Title or the
        /// source changes, and detaches listeners when the window is closed.
        /// </summary>
        internal static void BindWindowTitle(
            Window window, INotifyPropertyChanged source, Func<string> compose)
        {
            // The title at bind time becomes the base that the suffix is added to.
            string baseTitle = window.Title;
            bool applying = false;
            Action apply = null;

            apply = () =>
            {
                // Setting Title inside apply raises the Title value-changed handler, and this flag
                // stops that from recursing.
                if (applying) { return; }
                applying = true;
                try
                {
                    window.Title = BuildTitle(baseTitle, compose());
                }
                finally
                {
                    applying = false;
                }
            };

            var desc = DependencyPropertyDescriptor.FromProperty(
                Window.TitleProperty, typeof(Window));
            EventHandler ownHandler = (_, __) =>
            {
                // Changes made by apply are ignored here; any other change becomes the new base.
                // For example, setting Title to "Edit" yields "Edit && a.inpx".
                if (applying) { return; }
                baseTitle = window.Title;
                apply();
            };
            // Any property change on the source re-applies the title, not only a change to the
            // path.
            PropertyChangedEventHandler mainHandler = (_, __) => apply();

            desc.AddValueChanged(window, ownHandler);
            source.PropertyChanged += mainHandler;

            window.Closed += (_, __) =>
            {
                // Unhooking on Closed stops the descriptor and the source from holding handlers
                // that reference the closed window.
                desc.RemoveValueChanged(window, ownHandler);
                source.PropertyChanged -= mainHandler;
            };

            // The suffix is applied right away, without waiting for the first change.
            apply();
        }
    }
}
