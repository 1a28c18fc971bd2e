/*
 * WPF value converter that shows a boolean as one of two texts. The defaults come from the string
 * table, and a binding parameter of the form "TrueText|FalseText" replaces both. It only converts
 * one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CorridorEditor
{
    /// <summary>
    /// 布尔值转换器。
    /// 将布尔值转换为对应的文本（支持自定义为 "TrueText|FalseText"）。
    /// </summary>
    [ValueConversion(typeof(bool), typeof(string))]
    public sealed class BoolToTextConverter : IValueConverter
    {
        /// <summary>
        /// 布尔值转换为文本。
        /// </summary>
        /// <param name="value">布尔值。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">参数（格式 "TrueText|FalseText"）。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>对应的文本。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Default texts, kept when the parameter is missing, blank or has no '|' separator.
            string trueText = StringTable.Lookup(114312898), falseText = StringTable.Lookup(114312905);
            string format = parameter as string;
            if (!string.IsNullOrWhiteSpace(format))
            {
                // The count of 2 makes only the first '|' split, so "Yes|No|Maybe" gives true text
                // "Yes" and false text "No|Maybe".
                string[] parts = format.Split(new[] { '|' }, 2);
                // A parameter without '|' yields a single part and leaves both defaults in place.
                if (parts.Length == 2)
                {
                    trueText = parts[0];
                    falseText = parts[1];
                }
            }
            // System.Convert.ToBoolean turns null into false, parses strings such as "True", and
            // throws on text it cannot parse.
            return System.Convert.ToBoolean(value) ? trueText : falseText;
        }

        /// <summary>
        /// 文本转换回布尔值（不支持）。
        /// </summary>
        /// <param name="value">文本值。</param>
        /// <param name="targetType">目标类型。</param>
        /// <param name="parameter">参数。</param>
        /// <param name="culture">区域与文化信息。</param>
        /// <returns>布尔值。</returns>
        /// <exception cref="NotSupportedException">始终抛出，该转换不可逆。</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must not write back to the source.
            throw new NotSupportedException();
        }
    }
}
