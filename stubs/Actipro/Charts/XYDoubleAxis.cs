// Stand-in for ActiproSoftware.Windows.Controls.Charts.XYDoubleAxis: a numeric axis of an XYChart
// with a title; Minimum and Maximum fix its range, left unset they follow the data.
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Charts
{
    public class XYDoubleAxis : Freezable
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(XYDoubleAxis));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double?), typeof(XYDoubleAxis));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double?), typeof(XYDoubleAxis));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new XYDoubleAxis();
    }
}
