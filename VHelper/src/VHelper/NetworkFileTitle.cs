/*
 * Appends the open network file's name to window titles through an attached Show property. Setting
 * Show to true on a window defers the work until SourceInitialized. It then finds the network
 * window by walking the Owner chain, or falls back to the application's first network window.
 * Unless the window is that network window itself, the title is then tracked. Tracking keeps the
 * base title and rebuilds the shown title whenever the network reports a new file path. It unhooks
 * its handlers when the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace VHelper
{
    /// <summary>
    /// Adds the current network filename to a window title.
    /// </summary>
    public static class NetworkFileTitle
    {
        /// <summary>
        /// Shows the network filename in the window title.
        /// </summary>
        public static readonly DependencyProperty ShowProperty =
            DependencyProperty.RegisterAttached(
                "Show",
                typeof(bool),
                typeof(NetworkFileTitle),
                new PropertyMetadata(false, OnShowChanged));

        /// <summary>
        /// Gets a value indicating whether the filename is shown.
        /// </summary>
        public static bool GetShow(DependencyObject d)
        {
            return (bool)d.GetValue(ShowProperty);
        }

        /// <summary>
        /// Sets whether the filename is shown.
        /// </summary>
        public static void SetShow(DependencyObject d, bool value)
        {
            d.SetValue(ShowProperty, value);
        }

        /// <summary>
        /// Applies the title update when the property changes.
        /// </summary>
        private static void OnShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            // Only windows are handled; on any other element the value is stored but has no
            // effect.
            if (window != null && (bool)e.NewValue)
            {
                // Defers the lookup until the window's native handle is created, rather than doing
                // it while the property is set.
                window.SourceInitialized += delegate { UpdateTitle(window); };
            }
        }

        /// <summary>
        /// Returns the title with the network filename appended.
        /// </summary>
        internal static string BuildTitle(string title, string networkFile)
        {
            // For example, title "Routes" with file "nets\a.net" gives "Routes: a.net". A null or
            // empty file returns the title unchanged.
            return string.IsNullOrEmpty(networkFile) ? title : title + ": " + Path.GetFileName(networkFile);
        }

        /// <summary>
        /// Starts keeping the designated window's title in step with its owner network's file.
        /// </summary>
        private static void UpdateTitle(Window window)
        {
            var network = FindDocument(window);
            if (network != null && !ReferenceEquals(network, window))
            {
                TrackTitle(window, network, () => network.CurrentFilePath);
            }
        }

        /// <summary>
        /// Gets the root network window.
        /// </summary>
        internal static Views.MainWindow2 FindDocument(Window window)
        {
            // The walk starts at the window itself, so a network window finds itself.
            for (; window != null; window = window.Owner)
            {
                if (window is Views.MainWindow2 network)
                {
                    return network;
                }
            }
            return CurrentNetwork();
        }

        /// <summary>
        /// Gets the file path of the network that owns the designated element.
        /// </summary>
        internal static string GetCurrentFilePath(DependencyObject d)
        {
            // With no element, or no window hosting it, the application's first network window is
            // used.
            var window = d == null ? null : Window.GetWindow(d);
            var network = window == null ? CurrentNetwork() : FindDocument(window);
            return network?.CurrentFilePath;
        }

        /// <summary>
        /// Gets the current network.
        /// </summary>
        private static Views.MainWindow2 CurrentNetwork()
        {
            // Null when there is no current application or no network window is open.
            return System.Windows.Application.Current?.Windows.OfType<Views.MainWindow2>().FirstOrDefault();
        }

        /// <summary>
        /// Binds the window title.
        /// </summary>
        internal static void TrackTitle(Window window, INotifyPropertyChanged network, Func<string> networkFile)
        {
            var baseTitle = window.Title;
            var pending = false;
            string shownTitle = null;

            void UpdateTitle()
            {
                pending = false;
                shownTitle = BuildTitle(baseTitle, networkFile());
                window.Title = shownTitle;
            }

            void QueueUpdate()
            {
                // Several file path notifications that arrive before the dispatcher runs collapse
                // into one update.
                if (pending)
                {
                    return;
                }

                pending = true;
                // Let the change notification finish before reading the new filename.
                window.Dispatcher.BeginInvoke(UpdateTitle);
            }

            var titleWatch = DependencyPropertyDescriptor.FromProperty(Window.TitleProperty, typeof(Window));
            EventHandler titleChanged = (_, __) => { if (!ReferenceEquals(baseTitle, window.Title) && !ReferenceEquals(shownTitle, window.Title)) { baseTitle = window.Title; UpdateTitle(); } };
            // Only changes to CurrentFilePath queue an update; other property notifications are
            // ignored.
            PropertyChangedEventHandler networkChanged = (_, e) => { if (e.PropertyName == nameof(Views.MainWindow2.CurrentFilePath)) QueueUpdate(); };

            titleWatch.AddValueChanged(window, titleChanged);
            network.PropertyChanged += networkChanged;
            // Unhooking on close stops the network's event and the title descriptor from keeping
            // references to the closed window.
            window.Closed += delegate { titleWatch.RemoveValueChanged(window, titleChanged); network.PropertyChanged -= networkChanged; };
            // Shows the file name at once, without waiting for a change notification.
            UpdateTitle();
        }
    }
}
