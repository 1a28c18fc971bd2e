/*
 * Turns a bool into one of two localized texts. A parameter such as "a|b" replaces both, splitting
 * only at the first bar, so "a|b|c" gives "a" and "b|c". A parameter without a bar keeps the
 * defaults. A null value counts as false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Views;

[ValueConversion(typeof(bool), typeof(string))]
public sealed class BoolToTextConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string text = LocalizedStrings.GetString(1924554104);
		string text2 = LocalizedStrings.GetString(1924554083);
		if (parameter is string text3 && !string.IsNullOrWhiteSpace(text3))
		{
			string[] parts = text3.Split(new char[] { '|' }, 2);
			if (parts.Length == 2)
			{
				text = parts[0];
				text2 = parts[1];
			}
		}
		return System.Convert.ToBoolean(value) ? text : text2;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
