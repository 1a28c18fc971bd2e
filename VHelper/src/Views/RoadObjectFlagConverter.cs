/*
 * Returns true for an enabled NetworkElement that DemandFlowHelper counts as a placeholder path,
 * or an enabled standard connector whose volume IsNearInclusive places at 0. Anything that is not
 * an element gives false, and conversion back throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Views
{
    public sealed class RoadObjectFlagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value is NetworkElement element) ? false
                : ((element.IsEnabled && DemandFlowHelper.IsPlaceholderPath(element)) | (element.IsEnabled && element.IsStandardConnector && element.GetVolume() != null && FloatingPointExtensions.IsNearInclusive(element.GetVolume().Value, 0d, 1e-06d, false)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
