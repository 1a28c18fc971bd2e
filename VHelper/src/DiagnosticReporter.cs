/*
 * The other version's name for the shared helpers in AppUtilities: the application log, number
 * formatting and the text checks. Each leads to the AppUtilities helper that the main version
 * calls for the same job; a dictionary comparison stands beside them (the review-issue members
 * are in DiagnosticReporter.Issues.cs, beside the network model they need).
 */
using System.Collections.Generic;
using System.Linq;

internal static partial class DiagnosticReporter
{
	internal static NLog.Logger AppLog => AppUtilities.Log;

	/// <summary>
	/// The number in the format the precision setting names (NodeLabelPrecision,
	/// SpeedHeatmapValuePrecision).
	/// </summary>
	internal static string FormatValue(double value, string precision) => AppUtilities.FormatWithUnit(value, precision);

	internal static string FormatDouble(double value, string precision) => AppUtilities.FormatWithUnit(value, precision);

	internal static bool IsNumberAtStart(string text) => AppUtilities.IsNumeric(text);

	/// <summary>
	/// A pasted list of IDs passes the same digit check as the main version's ID boxes.
	/// </summary>
	internal static bool IsValidIdList(string text) => AppUtilities.IsDigitText(text);

	/// <summary>
	/// True when both dictionaries hold the same keys with equal values.
	/// </summary>
	internal static bool HaveSameEntries<TKey, TValue>(Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
	{
		return first.Count == second.Count && first.All(item => second.TryGetValue(item.Key, out TValue value) && EqualityComparer<TValue>.Default.Equals(item.Value, value));
	}
}
