/*
 * Multi-binding converter that gives true when its first two values have the same string form.
 */
namespace CorridorEditor
{
    public sealed class EqualityValueConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only bool targets are supported; any other target gets null.
            if (targetType != typeof(bool))
            {
                return null;
            }

            // Convert.ToString turns null into an empty string, so null and "" compare equal.
            return System.Convert.ToString(values[0]) == System.Convert.ToString(values[1]) ? true : false;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
