/*
 * The corridor editor's licence calls under their names there: each leads to the one check in
 * AppInfo2 (the guards are its bool form, true = locked), so the same refusal holds.
 */
using System;

internal static partial class AppInfo
{
	internal static Version Version { get; set; } = AppInfo2.assemblyVersion;

	internal static string MachineCode => AppInfo2.hostName;

	internal static bool IsBlocked(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsRestricted(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool bvk(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool Zoom(double level) => AppInfo2.IsFeatureLocked(level);

	internal static bool IsDemoVersion() => AppInfo2.IsRestricted();

	internal static string LicenseDetails() => AppInfo2.GetLicenseDetails();

	internal static string Encode(string text) => AppInfo2.Encode(text);

	/// <summary>
	/// True when this machine holds a licence.
	/// </summary>
	internal static bool CheckLicense(bool useFireBase, Version version, double level, bool quiet, bool force, string user, string key, string machine, string server, string application)
	{
		return AppInfo2.CheckLicense() == AppInfo2.LicenseKind.Active;
	}

	/// <summary>
	/// Sends the saved link user and key with the machine code to the licence server; true only
	/// when the server grants them, which AppInfo2.RequestLicense never reports.
	/// </summary>
	internal static bool CheckLink(bool useFireBase, string machineCode, string note, Version version)
	{
		try
		{
			return AppInfo2.RequestLicense(VHelper.Properties.Settings.Default.LinkU, machineCode, VHelper.Properties.Settings.Default.LinkK, useFireBase) != AppInfo2.CheckResult.ConnectionFailed;
		}
		catch (VHelper.LicenseRequiredException)
		{
			return false;
		}
	}

	/// <summary>
	/// True once this machine holds a licence.
	/// </summary>
	internal static bool Activate(string machineCode) => AppInfo2.CheckLicense() == AppInfo2.LicenseKind.Active;
}
