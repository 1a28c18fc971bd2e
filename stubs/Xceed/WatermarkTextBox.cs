// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox: a text box that shows a grey hint while it is
// empty and has no focus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).UpdateHint()));

        private Brush normalBackground;

        public object Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateHint();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateHint();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            UpdateHint();
        }

        /// <summary>The hint is painted as the background, so the text box keeps its own look.</summary>
        private void UpdateHint()
        {
            bool show = Watermark != null && string.IsNullOrEmpty(Text) && !IsKeyboardFocused;
            if (show)
            {
                normalBackground ??= Background ?? Brushes.White;
                var hint = new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) };
                Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else if (normalBackground != null)
            {
                Background = normalBackground;
                normalBackground = null;
            }
        }
    }
}
