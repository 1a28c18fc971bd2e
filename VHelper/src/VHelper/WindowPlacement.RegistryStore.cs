/*
 * Remembers a WPF window's position, size and maximized state across runs, under a current-user
 * registry key named by a resource string, with one value per window type name. Setting the
 * attached Remember property to true hooks SourceInitialized to restore and Closing to save.
 * Saving writes the rounded left, top, width, height and state through a resource format string,
 * in the invariant culture. Restoring parses five comma-separated parts, rejects sizes below 50
 * and clamps the rectangle onto a visible screen before applying it. Raw read and write helpers
 * expose the stored strings to other code.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VHelper
{
    /// <summary>
    /// Saves and restores the window position in a CurrentUser registry node.
    /// </summary>
    public static class WindowPlacement
    {
        public static readonly DependencyProperty RememberProperty =
            DependencyProperty.RegisterAttached(ResourceStrings.GetString(752054146), typeof(bool), typeof(WindowPlacement),
                new PropertyMetadata(false, OnRememberChanged));

        public static bool GetRemember(DependencyObject d) { return (bool)d.GetValue(RememberProperty); }

        public static void SetRemember(DependencyObject d, bool value) { d.SetValue(RememberProperty, value); }

        private static void OnRememberChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var window = sender as Window;
            // Only a Window whose new value is true gets handlers. The key is the runtime type
            // name, so all instances of one window class share one stored placement.
            if (window == null || !(bool)e.NewValue) return;
            string key = window.GetType().Name;
            // SourceInitialized fires before the window is first shown, so the restored bounds
            // apply before it appears.
            window.SourceInitialized += (s, _) => Restore(window, key);
            window.Closing += (s, _) => Save(window, key);
        }

        private static void Restore(Window window, string key)
        {
            Rect placement;
            WindowState state;
            // A window already set to Manual keeps its own position, and nothing is restored when
            // no valid value is stored.
            if (window.WindowStartupLocation == WindowStartupLocation.Manual || !TryRead(key, out placement, out state))
                return;
            placement = ClampToScreen(placement);
            // Without Manual, the window's startup location would override the Left and Top set
            // below.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = placement.Left;
            window.Top = placement.Top;
            // Size and maximized state are restored only for resizable windows. A dimension is
            // skipped when SizeToContent controls it, and the restored size never drops below the
            // window's minimum.
            if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                if (window.SizeToContent != SizeToContent.Width && window.SizeToContent != SizeToContent.WidthAndHeight)
                    window.Width = Math.Max(placement.Width, window.MinWidth);
                if (window.SizeToContent != SizeToContent.Height && window.SizeToContent != SizeToContent.WidthAndHeight)
                    window.Height = Math.Max(placement.Height, window.MinHeight);
                if (state == WindowState.Maximized) window.WindowState = WindowState.Maximized;
            }
        }

        private static void Save(Window window, string key)
        {
            // When maximized or minimized, RestoreBounds gives the normal-state rectangle, so the
            // saved size is the one to return to.
            Rect placement = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            // Degenerate bounds are not saved, which leaves the previously stored value in place.
            if (placement.IsEmpty || double.IsNaN(placement.Left) || placement.Width <= 0 || placement.Height <= 0)
                return;

            // A minimized window is stored as Normal, so it never reopens minimized.
            WindowState state = window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            try
            {
                using (RegistryKey target = Registry.CurrentUser.CreateSubKey(ResourceStrings.GetString(752054257)))
                {
                    if (target != null)
                        target.SetValue(key,
                            string.Format(System.Globalization.CultureInfo.InvariantCulture, ResourceStrings.GetString(752054220),
                                Math.Round(placement.Left), Math.Round(placement.Top), Math.Round(placement.Width), Math.Round(placement.Height), state));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so closing the window still proceeds.
                AppLogging.laj.Error(ex, ResourceStrings.GetString(752054054) + key);
            }
        }

        /// <summary>
        /// Reads a raw placement string from the CurrentUser registry node.
        /// </summary>
        internal static string ReadStoredValue(string key)
        {
            try
            {
                using (RegistryKey owner = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(752054257)))
                    return owner?.GetValue(key) as string;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Writes a raw placement string into the CurrentUser registry node.
        /// </summary>
        internal static void WriteStoredValue(string key, string value)
        {
            try
            {
                using (RegistryKey owner = Registry.CurrentUser.CreateSubKey(ResourceStrings.GetString(752054257)))
                {
                    if (owner != null)
                        owner.SetValue(key, value ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                AppLogging.laj.Error(ex, ResourceStrings.GetString(752054132) + key);
            }
        }

        private static bool TryRead(string key, out Rect placement, out WindowState state)
        {
            placement = Rect.Empty;
            state = WindowState.Normal;
            try
            {
                using (RegistryKey owner = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(752054257)))
                {
                    // For example, "100,200,800,600,Maximized" becomes a Rect at (100,200), 800 by
                    // 600, with state Maximized.
                    string[] parts = (owner?.GetValue(key) as string)?.Split(',');
                    if (parts == null || parts.Length != 5) return false;
                    var values = new double[4];
                    for (int i = 0; i < 4; i++)
                    {
                        if (!double.TryParse(parts[i], System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out values[i])) return false;
                    }
                    // A width or height below 50 counts as unreadable, so Restore leaves the
                    // window as it is.
                    if (values[2] < 50 || values[3] < 50) return false;
                    placement = new Rect(values[0], values[1], values[2], values[3]);
                    // An unparseable state leaves the default Normal, and the read still succeeds.
                    Enum.TryParse(parts[4], out state);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        internal static Rect ClampToScreen(Rect placement)
        {
            // The window is kept in place if a strip at most 30 high along its top edge is
            // visible; otherwise it is centred in the primary work area. For example, an
            // off-screen 800 by 600 window in a 1920 by 1040 work area at the origin moves to
            // (560, 220).
            double width = Math.Min(placement.Width, SystemParameters.VirtualScreenWidth);
            double height = Math.Min(placement.Height, SystemParameters.VirtualScreenHeight);
            if (VisibleOnAScreen(new Rect(placement.Left, placement.Top, width, Math.Min(height, 30))))
                return new Rect(placement.Left, placement.Top, width, height);

            Rect work = SystemParameters.WorkArea;
            width = Math.Min(width, work.Width);
            height = Math.Min(height, work.Height);
            return new Rect(work.Left + (work.Width - width) / 2, work.Top + (work.Height - height) / 2, width, height);
        }

        private static bool VisibleOnAScreen(Rect candidate)
        {
            // Converts WinForms pixel bounds to WPF units using the primary screen's ratio: 2880
            // pixels over 1920 units gives 1.5, and that ratio is applied to every screen.
            double scale = System.Windows.Forms.Screen.PrimaryScreen != null && SystemParameters.PrimaryScreenWidth > 0
                ? System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth : 1;
            if (scale <= 0) scale = 1;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                var work = screen.WorkingArea;
                Rect visible = new Rect(work.Left / scale, work.Top / scale,
                    work.Width / scale, work.Height / scale);
                visible.Intersect(candidate);
                // A screen counts when the overlap is at least 80 wide, or the candidate's full
                // width if it is narrower, with positive height.
                if (!visible.IsEmpty && visible.Width >= Math.Min(80, candidate.Width) && visible.Height > 0)
                    return true;
            }
            return false;
        }
    }
}
