/*
 * The other version's name for the shared helpers in AppUtilities: the application log, number
 * formatting, the text checks, the connectivity check and the small calculations. Each member
 * leads to the AppUtilities helper that the main version calls for the same job (the review-issue
 * members are in DiagnosticReporter.Issues.cs, beside the network model they need).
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

	/// <summary>
	/// The number of decimal places the value carries.
	/// </summary>
	internal static int GetDecimalPlaces(double value) => AppUtilities.GetDecimalPlaces(value);

	/// <summary>
	/// Whether this machine is online (the cached check).
	/// </summary>
	internal static bool IsOnline() => AppUtilities.RefreshConnectivity(false);

	internal static bool IsNumberAtStart(string text) => AppUtilities.IsNumeric(text);

	/// <summary>
	/// A pasted list of IDs passes the same digit check as the main version's ID boxes.
	/// </summary>
	internal static bool IsValidIdList(string text) => AppUtilities.IsDigitText(text);

	/// <summary>
	/// A name cleaned of the characters AppUtilities.RemoveMatches removes.
	/// </summary>
	internal static string RemoveMatches(string text) => AppUtilities.RemoveMatches(text);

	/// <summary>
	/// The longest part the path shares with the base path, which the caller cuts off.
	/// </summary>
	internal static string LongestCommonSubstring(string path, string basePath) => AppUtilities.LongestCommonSubstring(path, basePath);

	/// <summary>
	/// The distance along the path: the path distance at the link plus the distance on the link,
	/// less the link's offset (-1 when the link is in neither).
	/// </summary>
	internal static double GetDistanceAlongPath(Dictionary<long, double> pathDistances, Dictionary<long, double> linkOffsets, double distance, long linkId) => AppUtilities.ComputeDelta(pathDistances, linkOffsets, distance, linkId);

	/// <summary>
	/// True when both dictionaries hold the same keys with equal values.
	/// </summary>
	internal static bool HaveSameEntries<TKey, TValue>(Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
	{
		return first.Count == second.Count && first.All(item => second.TryGetValue(item.Key, out TValue value) && EqualityComparer<TValue>.Default.Equals(item.Value, value));
	}
}
