/*
 * Turns a plain WPF TextBox into a search box through attached properties: a gray placeholder
 * drawn in an adorner while the box is empty, Escape to clear the text, and Ctrl+F to jump to a
 * window's primary box. Setting Placeholder hooks the box's load, text and visibility events, so
 * Adorn adds, removes or redraws the adorner whenever one of them changes, and it also installs
 * the Escape handler. EnterApplies makes Escape replay a Return key press after clearing.
 * IsPrimary registers the box, once it is loaded, in a static per-window list that the window's
 * Ctrl+F handler walks in registration order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VHelper
{
    public static class SearchBox
    {
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.RegisterAttached(
                "Placeholder",
                typeof(string),
                typeof(SearchBox),
                new PropertyMetadata(null, OnPlaceholderChanged));

        /// <summary>
        /// When true, clearing with Escape also raises a synthetic Return press, so whatever
        /// handles Enter on the box runs again on the now empty text.
        /// </summary>
        public static readonly DependencyProperty EnterAppliesProperty =
            DependencyProperty.RegisterAttached(
                "EnterApplies",
                typeof(bool),
                typeof(SearchBox),
                new PropertyMetadata(false));

        public static string GetPlaceholder(DependencyObject d)
        {
            return (string)d.GetValue(PlaceholderProperty);
        }

        public static void SetPlaceholder(DependencyObject d, string value)
        {
            d.SetValue(PlaceholderProperty, value);
        }

        public static bool GetEnterApplies(DependencyObject d)
        {
            return (bool)d.GetValue(EnterAppliesProperty);
        }

        public static void SetEnterApplies(DependencyObject d, bool value)
        {
            d.SetValue(EnterAppliesProperty, value);
        }

        private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox textBox)) { return; }
            // Handlers are attached only on the first change from null to a value, so later
            // placeholder changes reuse them and just reach the Adorn call below.
            if (e.OldValue == null && e.NewValue != null)
            {
                textBox.Loaded += (_, _) => Adorn(textBox);
                textBox.TextChanged += (_, _) => Adorn(textBox);
                textBox.IsVisibleChanged += (_, _) => Adorn(textBox);
                textBox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnEscapePressed));
            }
            // Runs on every change, so a new or removed placeholder shows at once if the box is
            // already in a visual tree.
            Adorn(textBox);
        }

        private static void OnEscapePressed(object sender, KeyEventArgs e)
        {
            // Only a bare, unhandled Escape counts; Shift+Escape, or an Escape already consumed
            // elsewhere, passes through untouched.
            if (e.Handled || e.Key != Key.Escape || Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            var textBox = (TextBox)sender;
            // Escape in an empty box is left unhandled so it can still reach outer handlers, such
            // as a dialog's cancel.
            if (textBox.Text.Length == 0)
            {
                return;
            }

            e.Handled = true;
            textBox.Clear();

            if (GetEnterApplies(textBox))
            {
                var presentationSource = PresentationSource.FromVisual(textBox);
                // A box with no presentation source can't carry routed key input, so the text is
                // cleared but no Enter is replayed.
                if (presentationSource == null)
                {
                    return;
                }

                // Mimics a real Return press: the tunnelling preview event first, then the
                // bubbling KeyDown only if nothing handled the preview.
                var enter = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, Key.Return)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent
                };
                textBox.RaiseEvent(enter);
                if (!enter.Handled)
                {
                    textBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, Key.Return)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    });
                }
            }
        }

        private static void Adorn(TextBox textBox)
        {
            var layer = AdornerLayer.GetAdornerLayer(textBox);
            // The layer is null until the box sits under an adorner decorator in a live tree; the
            // Loaded hook calls Adorn again later.
            if (layer == null) { return; }
            var adorner = layer.GetAdorners(textBox)?.OfType<PlaceholderAdorner>().FirstOrDefault();
            // The placeholder is shown only while the box is visible and empty and has a non-empty
            // placeholder; for example, typing one character makes this false and the adorner is
            // removed.
            bool shouldAdd = textBox.IsVisible && textBox.Text.Length == 0 && !string.IsNullOrEmpty(GetPlaceholder(textBox));
            if (shouldAdd && adorner == null)
            {
                layer.Add(new PlaceholderAdorner(textBox));
            }
            else if (!shouldAdd && adorner != null)
            {
                layer.Remove(adorner);
            }
            else
            {
                // State unchanged: an existing adorner is redrawn so that a changed placeholder
                // string shows; with no adorner this does nothing.
                adorner?.InvalidateVisual();
            }
        }

        public static readonly DependencyProperty IsPrimaryProperty =
            DependencyProperty.RegisterAttached(
                "IsPrimary",
                typeof(bool),
                typeof(SearchBox),
                new PropertyMetadata(false, OnIsPrimaryChanged));

        /// <summary>
        /// Holds each window's primary boxes in registration order; the boxes are held weakly, so
        /// this list alone doesn't keep a text box alive.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Window, System.Collections.Generic.List<WeakReference<TextBox>>>
            s_primaryBoxesByWindow = new();

        public static bool GetIsPrimary(DependencyObject d)
        {
            return (bool)d.GetValue(IsPrimaryProperty);
        }

        public static void SetIsPrimary(DependencyObject d, bool value)
        {
            d.SetValue(IsPrimaryProperty, value);
        }

        private static void OnIsPrimaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true registers; setting it to false leaves an existing registration
            // in place.
            if (!(d is TextBox tb) || !(bool)e.NewValue) { return; }
            // Window.GetWindow needs the box inside a window's tree, so registration waits for
            // Loaded unless the box is already loaded, and the handler removes itself so it runs
            // once per set.
            void onLoaded(object _, RoutedEventArgs __)
            {
                tb.Loaded -= onLoaded;
                var window = Window.GetWindow(tb);
                if (window == null) { return; }
                if (!s_primaryBoxesByWindow.TryGetValue(window, out var list))
                {
                    list = new System.Collections.Generic.List<WeakReference<TextBox>>();
                    s_primaryBoxesByWindow[window] = list;
                    window.Closed += OnWindowClosed;
                }
                // Drops dead references and any earlier entry for this same box, so re-registering
                // moves the box to the end instead of listing it twice.
                list.RemoveAll(w => !w.TryGetTarget(out var t) || ReferenceEquals(t, tb));
                list.Add(new WeakReference<TextBox>(tb));
                window.PreviewKeyDown += OnWindowPreviewKeyDown;
            }
            tb.Loaded += onLoaded;
            if (tb.IsLoaded) { onLoaded(tb, null); }
        }

        private static void OnWindowClosed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= OnWindowClosed;
            window.PreviewKeyDown -= OnWindowPreviewKeyDown;
            s_primaryBoxesByWindow.Remove(window);
        }

        private static void OnWindowPreviewKeyDown(object sender, KeyEventArgs args)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+F and other combinations are
            // ignored.
            if (args.Key != Key.F || Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }

            // The key is marked handled only when a box actually took focus; otherwise Ctrl+F
            // keeps routing to other handlers.
            if (FocusPrimaryTextBox((Window)sender))
            {
                args.Handled = true;
            }
        }

        internal static bool FocusPrimaryTextBox(Window window)
        {
            if (window == null || !s_primaryBoxesByWindow.TryGetValue(window, out var list)) { return false; }
            // The first live box that is visible and enabled wins, so earlier registrations take
            // priority over later ones.
            foreach (var weak in list)
            {
                if (weak.TryGetTarget(out var tb) && tb.IsVisible && tb.IsEnabled)
                {
                    tb.Focus();
                    Keyboard.Focus(tb);
                    // Selecting all lets the next typed query replace the old one.
                    tb.SelectAll();
                    return true;
                }
            }
            return false;
        }

        private sealed class PlaceholderAdorner : Adorner
        {
            private readonly TextBox _box;
            public PlaceholderAdorner(TextBox box) : base(box)
            {
                _box = box;
                // Clicks pass through the drawn text to the TextBox underneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                var text = GetPlaceholder(_box);
                // Checked again at render time, because the adorner can be drawn after text
                // arrives but before Adorn removes it.
                if (string.IsNullOrEmpty(text) || _box.Text.Length > 0) { return; }
                var typeface = new Typeface(_box.FontFamily, FontStyles.Normal, FontWeights.Normal, _box.FontStretch);
                var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, _box.FlowDirection, typeface, _box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    MaxLineCount = 1,
                    Trimming = TextTrimming.CharacterEllipsis
                };
                // Text starts inside the border and padding, plus 2 pixels; for example, border 1
                // and padding 4 on both sides of a box 100 wide give x = 7 and a width of 100 - 7
                // - 1 - 4 - 2 = 86.
                double x = _box.BorderThickness.Left + _box.Padding.Left + 2;
                double availableWidth = Math.Max(0, _box.ActualWidth - x - _box.BorderThickness.Right - _box.Padding.Right - 2);
                if (availableWidth <= 0) { return; }
                ft.MaxTextWidth = availableWidth;
                // Centres the single line vertically, clamped to 0 so that text taller than the
                // box starts at the top instead of above it.
                double y = Math.Max(0, (_box.ActualHeight - ft.Height) / 2);
                dc.DrawText(ft, new Point(x, y));
            }
        }
    }
}
