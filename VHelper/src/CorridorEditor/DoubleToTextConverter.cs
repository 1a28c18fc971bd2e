using System;
using System.Globalization;
using System.Windows.Data;

namespace CorridorEditor
{
    /// <summary>
    /// 值转换器，将数值转换为带单位的文本。
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public sealed class DoubleToTextConverter : IValueConverter
    {
        /// <summary>
        /// 将数值转换为带单位的字符串。
        /// </summary>
        /// <param name="value">数值。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">单位参数。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>带单位的文本。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return StringTable.Lookup(114318639) + FormatHelper.bus(UnitConverter.gml(System.Convert.ToDouble(value)), 2) + StringTable.Lookup(114327192) + System.Convert.ToString(parameter) + StringTable.Lookup(114318631);
        }

        /// <summary>
        /// 从带单位的文本转换回数值（不支持）。
        /// </summary>
        /// <param name="value">文本值。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">参数。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>数值。</returns>
        /// <exception cref="NotSupportedException">始终抛出，该转换不可逆。</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
