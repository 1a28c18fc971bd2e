// Stand-in for Xceed.Wpf.Toolkit.BusyIndicator: while IsBusy, its content is greyed out and takes no
// input.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (BusyIndicator)d;
            bool busy = (bool)e.NewValue;
            indicator.IsHitTestVisible = !busy;
            indicator.Opacity = busy ? 0.5 : 1.0;
        }
    }
}
