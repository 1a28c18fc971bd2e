/*
 * Holds app-wide static settings and shared helpers: the assembly version, the host name, fixed
 * name strings, and a shared cipher and random source. The static constructor sets hostName once,
 * on first use of the type. If GetHostName throws, it logs a warning and falls back to an empty
 * string.
 */
using System;

internal sealed partial class AppInfo2
{
	public static Version assemblyVersion = typeof(AppInfo2).Assembly.GetName().Version;

	public static string hostName;

	private static DateTime lastCheckTime;

	public static bool isEnabled = true;

	private static readonly string[] vissimNames = new string[2]
	{
		"VISSIM",
		"PTV_Vissim"
	};

	public static string logDirectory = "Patterns of Interests";

	public static string configFileName = "Macroscopic Model";

	public static string serverUrl = "Signal Pattern Editor";

	public static string appKey = "FeNonGeometricModel";

	private static RijndaelStringCipher cipher = new RijndaelStringCipher();

	public static Random randomSource = new Random();

	private static Version cachedVersion;

	static AppInfo2()
	{
		try
		{
			hostName = GetHostName();
		}
		catch (Exception ex)
		{
			AppUtilities.Log.Warn(ex, "Failed to initialize application path in VUtils");
			hostName = string.Empty;
		}
	}
}
