using System;
using System.Windows;

namespace CorridorEditor
{
	/// <summary>
	/// Converts a value to a Visibility value by comparing its text with the converter parameter.
	/// </summary>
	/// <param name="value">The value to compare.</param>
	/// <param name="targetType">The type of the value to convert.</param>
	/// <param name="parameter">The text that makes the result visible.</param>
	/// <param name="culture">The current culture.</param>
	/// <returns>Visible when the texts match, otherwise Collapsed.</returns>
	[System.Windows.Data.ValueConversion(typeof(string), typeof(Visibility))]
	public sealed class StringToVisibilityConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(Visibility))
				return null;
			else
				return (System.Convert.ToString(value) == System.Convert.ToString(parameter)) ? Visibility.Visible : Visibility.Collapsed;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
