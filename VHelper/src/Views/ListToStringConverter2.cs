/*
 * Joins a List<string> into one string, appending the same localized separator after every item,
 * including the last. Other target types return null, and anything that is not a list returns an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Views;

[ValueConversion(typeof(List<string>), typeof(string))]
public sealed class ListToStringConverter2 : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (targetType != typeof(string))
		{
			return null;
		}
		if (!(value is List<string> list))
		{
			return string.Empty;
		}
		string text = string.Empty;
		foreach (string item in list)
		{
			text = text + item.ToString() + LocalizedStrings.GetString(1924540373);
		}
		return text;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
