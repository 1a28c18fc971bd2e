/*
 * Saves a dialog's normal-state rectangle and maximised flag in the current user's registry when
 * it closes, and applies them again when the window next initialises. Setting the attached Key on
 * a Window subscribes two handlers. SourceInitialized runs ApplyPlacement, which reads the stored
 * string with TryReadPlacement and pulls it back onto a monitor with ClampToScreen. Closing runs
 * RecordPlacement, which hands the bounds to SaveRegistryPlacement. Every value sits under one
 * shared subkey, one named value per key, which LoadRegistryValue and SaveRegistryValue also use.
 * Registry failures are logged or treated as absent rather than thrown.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace VHelper
{
    /// <summary>
    /// Persists and restores a <see cref="Window"/> geometry via a declarative
    /// attached property. Persistence is opt-in: only windows that carry
    /// <c>local:WindowPlacement.Key</c> are affected.
    ///
    /// Placements are stored per key in the current user's registry as the
    /// rounded Left, Top, Width and Height plus the window state. A restored
    /// placement is kept as long as its top strip is sufficiently visible on
    /// some monitor's working area; otherwise the window is centred on the
    /// primary working area.
    /// </summary>
    public static class WindowPlacement
    {
        /// <summary>
        /// The default is null and OnKeyChanged is the callback, so setting a non-blank key in XAML
        /// or code is all a window needs to opt in.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached("Key", typeof(string), typeof(WindowPlacement),
                new PropertyMetadata(null, OnKeyChanged));

        /// <summary>Reads the persistence key off a <see cref="DependencyObject"/> (see <see cref="KeyProperty"/>).</summary>
        public static string GetKey(DependencyObject d) => (string)d.GetValue(KeyProperty);
        /// <summary>Sets the persistence key on a <see cref="DependencyObject"/> (see <see cref="KeyProperty"/>).</summary>
        public static void SetKey(DependencyObject d, string value) => d.SetValue(KeyProperty, value);

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are attached only to a Window, and only on a change from a blank key to a
            // non-blank one. Renaming a key keeps the existing pair, whose lambdas call GetKey
            // when they fire. Each later change from blank to non-blank adds another pair.
            if (!(d is Window window) || !string.IsNullOrWhiteSpace((string)e.OldValue) || string.IsNullOrWhiteSpace((string)e.NewValue))
                return;

            // SourceInitialized fires after Left/Top/Width/Height and
            // WindowState are already applied (from XAML/default placement),
            // but before the window is shown.
            window.SourceInitialized += (s, a) => ApplyPlacement(window, GetKey(window));

            // If a Closing handler that ran earlier has already cancelled the close, nothing is
            // recorded.
            window.Closing += (s, a) =>
            {
                if (!a.Cancel) RecordPlacement(window, GetKey(window));
            };
        }

        // --- core: apply / capture / store / clamp ---------------------------

        private static void ApplyPlacement(Window window, string key)
        {
            // A window whose startup location is already Manual keeps its own position. Switching
            // a centred window to Manual stops WPF from re-centring it over the restored Left and
            // Top.
            if (window.WindowStartupLocation != WindowStartupLocation.Manual
                && TryReadPlacement(key, out var savedRect, out var savedState))
            {
                Rect r = ClampToScreen(savedRect);
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = r.Left;
                window.Top = r.Top;

                // Size and maximised state are restored only for resizable windows, so a
                // fixed-size dialog gets just its position. A dimension managed by SizeToContent
                // is left to layout. A saved size below the current MinWidth or MinHeight is
                // raised to that minimum.
                if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    if (window.SizeToContent != SizeToContent.Width && window.SizeToContent != SizeToContent.WidthAndHeight)
                        window.Width = Math.Max(r.Width, window.MinWidth);
                    if (window.SizeToContent != SizeToContent.Height && window.SizeToContent != SizeToContent.WidthAndHeight)
                        window.Height = Math.Max(r.Height, window.MinHeight);

                    // Position and size are set first, so they become the bounds the window
                    // returns to from maximised.
                    if (savedState == WindowState.Maximized)
                        window.WindowState = WindowState.Maximized;
                }
            }
        }

        private static void RecordPlacement(Window window, string key)
        {
            // A maximised or minimised window saves RestoreBounds, the rectangle it returns to,
            // rather than its current on-screen size.
            Rect bounds = (window.WindowState == WindowState.Normal)
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;

            // RestoreBounds can be Rect.Empty and Left can be NaN. Bounds like these, or a zero or
            // negative size, leave the previously stored value untouched.
            if (bounds.IsEmpty || double.IsNaN(bounds.Left) || bounds.Width <= 0 || bounds.Height <= 0)
                return;

            // Minimised is stored as Normal, so a window never reopens minimised.
            var state = (window.WindowState == WindowState.Maximized) ? WindowState.Maximized : WindowState.Normal;
            SaveRegistryPlacement(key, bounds, state);
        }

        /// <summary>
        /// Writes one placement value: comma-joined rounded Left, Top, Width,
        /// Height and a WindowState enum name.
        /// </summary>
        internal static void SaveRegistryPlacement(string key, Rect bounds, WindowState state)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(@"Software\VHelper\WindowPlacement"))
                {
                    // Example: bounds (119.6, 80.2, 640, 480.5), maximised, are written as
                    // "120,80,640,480,Maximized". Math.Round sends halves to the even number, and
                    // the invariant culture keeps the text parseable by TryReadPlacement in any
                    // locale.
                    subKey?.SetValue(key, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                        Math.Round(bounds.Left), Math.Round(bounds.Top),
                        Math.Round(bounds.Width), Math.Round(bounds.Height), state));
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than thrown because this runs inside the Closing
                // handler.
                AppUtilities.Log.Error(ex, @"Failed to save window placement for " + key);
            }
        }

        /// <summary>
        /// Reads back the raw string stored for <paramref name="key"/>, or null
        /// when there is none or the registry cannot be read.
        /// </summary>
        internal static string LoadRegistryValue(string key)
        {
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\VHelper\WindowPlacement"))
                {
                    return subKey?.GetValue(key) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores <paramref name="value"/> for <paramref name="key"/>; a null
        /// value is stored as an empty string.
        /// </summary>
        internal static void SaveRegistryValue(string key, string value)
        {
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(@"Software\VHelper\WindowPlacement"))
                {
                    if (subKey == null) return;

                    subKey.SetValue(key, value ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Error(ex, @"Failed to clear window placement for " + key);
            }
        }

        /// <summary>
        /// Reads back a stored placement, rejecting anything malformed, with a
        /// width or height below 50 DIP, or unreadable rather than throwing.
        /// </summary>
        internal static bool TryReadPlacement(string key, out Rect bounds, out WindowState state)
        {
            // Both outs are set before any early return, so a failure leaves Rect.Empty and
            // Normal.
            bounds = Rect.Empty; state = WindowState.Normal;
            if (string.IsNullOrWhiteSpace(key)) return false;
            try
            {
                using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\VHelper\WindowPlacement"))
                {
                    var parts = (subKey?.GetValue(key) as string)?.Split(',');
                    // Exactly five comma-separated fields are required, and the first four must
                    // parse as invariant-culture floating-point numbers.
                    if (parts == null || parts.Length != 5) return false;

                    var values = new double[4];
                    for (int i = 0; i < 4; i++)
                        if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return false;

                    // A stored Width/Height below 50 DIP is treated as absent.
                    if (values[2] < 50 || values[3] < 50) return false;

                    bounds = new Rect(values[0], values[1], values[2], values[3]);
                    // The state field does not affect the result: a name that fails to parse
                    // leaves state at Normal and true is still returned. Example:
                    // "120,80,640,480,Maximized" gives (120,80,640,480) and Maximized, while a
                    // stored width of 40 returns false.
                    Enum.TryParse(parts[4], out state);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        internal static Rect ClampToScreen(Rect bounds)
        {
            // The size is first capped to the virtual screen, which spans all monitors.
            double w = Math.Min(bounds.Width, SystemParameters.VirtualScreenWidth);
            double h = Math.Min(bounds.Height, SystemParameters.VirtualScreenHeight);

            // The top strip of the window (at most 30 DIP tall) must be
            // sufficiently visible on some monitor for the saved position
            // to be kept.
            Rect headerRegion = new Rect(bounds.Left, bounds.Top, w, Math.Min(h, 30));
            // The strip is the top 30 DIP, or the whole window if it is shorter. On a pass, the
            // saved position is kept together with the capped size.
            if (IsAnyMonitorWorkAreaSufficientlyIntersected(headerRegion))
                return new Rect(bounds.Left, bounds.Top, w, h);

            // Otherwise centre it on the primary monitor's work area.
            Rect work = SystemParameters.WorkArea;
            w = Math.Min(w, work.Width);
            h = Math.Min(h, work.Height);
            // Example: an 800 × 600 window saved at Left 3000, with only a 1920 × 1040 work area
            // at (0,0), has no overlap, so it is placed at (560, 220). A window larger than the
            // work area is shrunk to fit before centring.
            return new Rect(work.Left + (work.Width - w) / 2, work.Top + (work.Height - h) / 2, w, h);
        }

        /// <summary>
        /// True if <paramref name="region"/>'s intersection with any attached
        /// monitor's working area is non-empty, at least 80 DIP wide (or the
        /// whole <paramref name="region"/>'s width, whichever is smaller) and
        /// of positive height.
        /// </summary>
        private static bool IsAnyMonitorWorkAreaSufficientlyIntersected(Rect region)
        {
            double dipPerWpfUnit;
            System.Windows.Forms.Screen primary = System.Windows.Forms.Screen.PrimaryScreen;
            // The primary screen's pixel width divided by WPF's DIP width gives the factor that
            // turns WinForms pixel rectangles into DIP, for example 2880 / 1920 = 1.5. This one
            // primary-screen factor is applied to every monitor.
            dipPerWpfUnit = (primary != null && SystemParameters.PrimaryScreenWidth > 0)
                ? primary.Bounds.Width / SystemParameters.PrimaryScreenWidth
                : 1.0;
            if (dipPerWpfUnit <= 0)
                dipPerWpfUnit = 1.0;

            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                var wa = screen.WorkingArea;
                Rect screenDip = new Rect(wa.Left / dipPerWpfUnit, wa.Top / dipPerWpfUnit,
                                          wa.Width / dipPerWpfUnit, wa.Height / dipPerWpfUnit);
                // Intersect changes screenDip in place and leaves Rect.Empty when there is no
                // overlap.
                screenDip.Intersect(region);
                // Rects that share only an edge intersect with zero height, which the height test
                // rejects. A region 60 DIP wide must be fully visible horizontally, while a wider
                // one needs 80 DIP.
                if (!screenDip.IsEmpty && screenDip.Width >= Math.Min(80, region.Width) && screenDip.Height > 0)
                    return true;
            }
            return false;
        }
    }
}
