/*
 * Guards that windows call before a licensed action, under the names the main window and the
 * analysis windows use; each is the bool form of the one check in AppInfo2 (true = locked).
 * Cleanup runs as the main window closes and saves the encoded last-used time, as the other
 * version's main window does at the same point.
 */
using System;
using VHelper.Properties;

internal static class ShutdownHelper
{
	internal static bool IsBusy(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsThrottled(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsBlocked(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsShuttingDown(double level) => AppInfo2.IsFeatureLocked(level);

	/// <summary>
	/// The caller saves the settings afterwards.
	/// </summary>
	internal static void Cleanup()
	{
		Settings.Default.LU = AppInfo2.Encode(DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ssZ"));
	}
}
