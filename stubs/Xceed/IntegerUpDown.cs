// Stand-in for Xceed.Wpf.Toolkit.IntegerUpDown: a whole-number up-down box (see UpDownBase).
using System.Globalization;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?>
    {
        public IntegerUpDown() : base(int.MinValue, int.MaxValue) { }

        protected override bool TryParse(string text, out int? value)
        {
            bool ok = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int parsed);
            value = parsed;
            return ok;
        }

        protected override string Format(int? value) => value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

        protected override int? Step(int? value, int direction)
        {
            long next = (long)(value ?? 0) + direction;
            return (int)System.Math.Max(int.MinValue, System.Math.Min(int.MaxValue, next));
        }
    }
}
