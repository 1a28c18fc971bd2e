using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CorridorEditor
{
    /// <summary>
    /// 行号转换器。
    /// 将 DataGrid 中的数据项转换为行号（从 1 开始）。
    /// </summary>
    public sealed class RowNumberConverter : IMultiValueConverter
    {
        /// <summary>
        /// 数据项转换为行号。
        /// </summary>
        /// <param name="values">绑定值数组（第一个为数据项，第二个为 DataGrid）。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">转换参数。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>行号字符串。</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] is null) return string.Empty;
            var grid = values[1] as DataGrid;
            if (grid is null) return string.Empty;
            int index = grid.Items.IndexOf(values[0]);
            if (index < 0) return string.Empty;
            return (index + 1).ToString(culture);
        }

        /// <summary>
        /// 行号转换回数据项（不支持）。
        /// </summary>
        /// <param name="value">值。</param>
        /// <param name="targetTypes">目标类型。</param>
        /// <param name="parameter">转换参数。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>绑定值数组。</returns>
        /// <exception cref="NotSupportedException">始终抛出，该转换不可逆。</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
