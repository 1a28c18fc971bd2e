/*
 * The corridor editor's licence guards (each the bool form of the one check in AppInfo2, true =
 * locked) and its update check, which reads the newest version through AppInfo2.
 */
using System;

internal static class RandomGate
{
	internal static Version buz => AppInfo2.assemblyVersion;

	internal static bool bvk(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool Check(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool ShouldSkip(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsHit(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool Hit(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool ShouldPreventReentrancy(double level) => AppInfo2.IsFeatureLocked(level);

	internal static Version ttj(string file) => AppInfo2.CheckForUpdate(file);

	internal static Version bvk(string file, string baseUrl) => AppInfo2.CheckForUpdateQuietly(file, baseUrl);
}
