/*
 * Gives TextBox elements search-box behavior through three attached properties whose change
 * callbacks subscribe handlers on the box. When Placeholder is set, the box's load, text and
 * visibility events call RefreshAdorner, which adds, removes or redraws one PlaceholderAdorner in
 * the box's adorner layer. The same callback hooks the Escape handling, which reads EnterApplies
 * only after the text has been cleared. FocusRegisteredTextBox looks a window up in a static map
 * of weak references and focuses the first usable box it finds there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VHelper
{
    /// <summary>
    /// Attached behavior for a WPF <see cref="TextBox"/> used as a search box.
    /// An adorner shows a placeholder while the text box is empty, Escape clears
    /// the text, and Ctrl+F focuses the window's registered primary search box.
    /// </summary>
    public static partial class SearchBox
    {
        /// <summary>
        /// Any non-null value, including an empty string, hooks the handlers, but RefreshAdorner
        /// and OnRender treat an empty string as nothing to show.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.RegisterAttached(
                "Placeholder",
                typeof(string),
                typeof(SearchBox),
                new PropertyMetadata(default(string), OnPlaceholderChanged));

        /// <summary>When true, clearing the text with Escape also raises an Enter key
        /// press on the text box so the filter is applied again.</summary>
        public static readonly DependencyProperty EnterAppliesProperty =
            DependencyProperty.RegisterAttached(
                "EnterApplies",
                typeof(bool),
                typeof(SearchBox),
                new PropertyMetadata(false));

        public static string GetPlaceholder(DependencyObject d)
            => (string)d.GetValue(PlaceholderProperty);

        public static void SetPlaceholder(DependencyObject d, string value)
            => d.SetValue(PlaceholderProperty, value);

        public static bool GetEnterApplies(DependencyObject d)
            => (bool)d.GetValue(EnterAppliesProperty);

        public static void SetEnterApplies(DependencyObject d, bool value)
            => d.SetValue(EnterAppliesProperty, value);

        /// <summary>
        /// Only a change to true does anything in the callback; setting it back to false leaves
        /// earlier subscriptions in place.
        /// </summary>
        public static readonly DependencyProperty IsPrimaryProperty =
            DependencyProperty.RegisterAttached(
                "IsPrimary",
                typeof(bool),
                typeof(SearchBox),
                new PropertyMetadata(false, OnIsPrimaryChanged));

        public static bool GetIsPrimary(DependencyObject d)
            => (bool)d.GetValue(IsPrimaryProperty);

        public static void SetIsPrimary(DependencyObject d, bool value)
            => d.SetValue(IsPrimaryProperty, value);

        /// <summary>
        /// Keyed by window, with weak references so a registered box does not stay alive through
        /// this map; references whose target is gone are skipped at lookup.
        /// </summary>
        private static readonly Dictionary<Window, List<WeakReference<TextBox>>> _primaryTextBoxesByWindow =
            new Dictionary<Window, List<WeakReference<TextBox>>>();

        private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox tb)) { return; }
            // Subscribing only on the null to non-null transition keeps a change from one text to
            // another from adding a second set of handlers.
            bool oldAttached = e.OldValue != null;
            bool newAttached = e.NewValue != null;
            if (!oldAttached && newAttached)
            {
                tb.Loaded += (s, _) => RefreshAdorner((TextBox)s);
                tb.TextChanged += (s, _) => RefreshAdorner((TextBox)s);
                tb.IsVisibleChanged += (s, _) => RefreshAdorner((TextBox)s);
                tb.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            }
            // Runs on every change so new text, or a change back to null, redraws or removes the
            // adorner at once; before the box is in a tree the layer is null and the Loaded
            // handler covers it.
            RefreshAdorner(tb);
        }

        private static void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled) { return; }
            if (e.Key != Key.Escape) { return; }
            // Escape combined with any modifier, such as Shift, is left alone.
            if (Keyboard.Modifiers != ModifierKeys.None) { return; }

            var tb = (TextBox)sender;
            // An already empty box leaves Escape unhandled so it keeps routing to other handlers.
            if (tb.Text.Length == 0) { return; }

            e.Handled = true;

            tb.Clear();

            if (GetEnterApplies(tb))
            {
                var source = PresentationSource.FromVisual(tb);
                // Without a presentation source the text stays cleared but no Enter is raised.
                if (source == null) { return; }

                // Mirrors real key input: the tunneling preview event is raised first, and the
                // bubbling KeyDown only if no preview handler marked it handled.
                var previewEnter = new KeyEventArgs(
                    Keyboard.PrimaryDevice,
                    source,
                    0,
                    Key.Return)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent
                };

                tb.RaiseEvent(previewEnter);

                if (!previewEnter.Handled)
                {
                    var enter = new KeyEventArgs(
                        Keyboard.PrimaryDevice,
                        source,
                        0,
                        Key.Return)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };

                    tb.RaiseEvent(enter);
                }
            }
        }

        private static void RefreshAdorner(TextBox tb)
        {
            // Null when no adorner decorator is above the box, typically before it is loaded.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(tb);
            if (layer == null) { return; }

            Adorner existing = layer.GetAdorners(tb)?
                .OfType<PlaceholderAdorner>()
                .FirstOrDefault();

            // Three outcomes: add when it should show and none exists, remove when it should not
            // show but one exists, otherwise redraw any existing adorner so its text stays
            // current.
            bool shouldShow = tb.IsVisible && tb.Text.Length == 0
                              && !string.IsNullOrEmpty(GetPlaceholder(tb));

            if (shouldShow && existing == null)
            {
                layer.Add(new PlaceholderAdorner(tb));
            }
            else if (!shouldShow && existing != null)
            {
                layer.Remove(existing);
            }
            else
            {
                existing?.InvalidateVisual();
            }
        }

        private static void OnIsPrimaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox tb) || !(bool)e.NewValue) { return; }
            // Registers on every later load and also right away if the box is already loaded,
            // since Loaded would not fire again then.
            tb.Loaded += (_, __) => RegisterPrimaryTextBox(tb);
            if (tb.IsLoaded) { RegisterPrimaryTextBox(tb); }
        }

        private static void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F) { return; }
            if (Keyboard.Modifiers != ModifierKeys.Control) { return; }

            // Only marks the event handled when a box took focus, so Ctrl+F otherwise continues
            // routing.
            bool handled = FocusRegisteredTextBox((Window)sender);
            if (handled) { e.Handled = true; }
        }

        internal static bool FocusRegisteredTextBox(Window owner)
        {
            // A window with no registered boxes, or a null window, yields false.
            if (owner == null || !_primaryTextBoxesByWindow.TryGetValue(owner, out List<WeakReference<TextBox>> references))
            { return false; }

            // Boxes are tried in list order; the first live, visible and enabled one wins.
            foreach (WeakReference<TextBox> reference in references)
            {
                if (!reference.TryGetTarget(out TextBox textbox)) { continue; }
                if (!textbox.IsVisible || !textbox.IsEnabled) { continue; }

                textbox.Focus();
                Keyboard.Focus(textbox);
                // Selecting the existing query lets the next keystrokes replace it.
                textbox.SelectAll();
                return true;
            }

            return false;
        }

        private sealed class PlaceholderAdorner : Adorner
        {
            private readonly TextBox _tb;

            public PlaceholderAdorner(TextBox tb) : base(tb)
            {
                _tb = tb;
                // Clicks pass through the placeholder to the text box underneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                string text = SearchBox.GetPlaceholder(_tb);
                // Rechecked here because a redraw can run after text was typed.
                if (string.IsNullOrEmpty(text) || _tb.Text.Length > 0) { return; }

                var typeface = new Typeface(_tb.FontFamily, FontStyles.Normal, FontWeights.Normal, _tb.FontStretch);
                var ft = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    _tb.FlowDirection,
                    typeface,
                    _tb.FontSize,
                    Brushes.Gray,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    MaxLineCount = 1,
                    Trimming = TextTrimming.CharacterEllipsis
                };

                // Example: left border 1 and left padding 2 give x = 5; with width 100, right
                // border 1 and right padding 2, maxWidth = 100 - 5 - 1 - 2 - 2 = 90.
                double x = _tb.BorderThickness.Left + _tb.Padding.Left + 2;
                double maxWidth = Math.Max(0, _tb.ActualWidth - x - _tb.BorderThickness.Right - _tb.Padding.Right - 2);
                if (maxWidth <= 0) { return; }

                ft.MaxTextWidth = maxWidth;
                // Centers vertically: height 24 with text height 16 gives y = 4; text taller than
                // the box is clamped to y = 0.
                double y = Math.Max(0, (_tb.ActualHeight - ft.Height) / 2);
                dc.DrawText(ft, new Point(x, y));
            }
        }
    }
}
