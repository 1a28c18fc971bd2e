/*
 * The user-agent header the program's web look-ups send (the same product token the elevation
 * client in GeoCoordinateMath sends).
 */
internal static partial class AppInfo
{
	internal static string GetUserAgent()
	{
		return "VHelper-VISSIM";
	}
}
