// Stand-in for Xceed.Wpf.Toolkit.DoubleUpDown: a decimal-number up-down box (see UpDownBase).
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : UpDownBase<double?>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(double?), typeof(DoubleUpDown), new PropertyMetadata((double?)1.0));

        public DoubleUpDown() : base(double.MinValue, double.MaxValue) { }

        /// <summary>The step of the arrow keys and the mouse wheel.</summary>
        public double? Increment
        {
            get => (double?)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        protected override bool TryParse(string text, out double? value)
        {
            bool ok = double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double parsed) && !double.IsNaN(parsed);
            value = parsed;
            return ok;
        }

        protected override string Format(double? value) => value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

        protected override double? Step(double? value, int direction) => (value ?? 0.0) + direction * (Increment ?? 1.0);
    }
}
