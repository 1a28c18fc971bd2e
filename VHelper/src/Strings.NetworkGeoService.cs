/*
 * The named UI strings of the map-area export and the OpenStreetMap download (NetworkGeoService),
 * read from the LanguageManager table by key name like the rest of Strings.
 */
internal static partial class Strings
{
    internal static string BboxInvalid => LanguageManager.GetString(nameof(BboxInvalid));
    internal static string BboxOutOfWorldCoordinateRange => LanguageManager.GetString(nameof(BboxOutOfWorldCoordinateRange));
    internal static string InvalidOsmRoot => LanguageManager.GetString(nameof(InvalidOsmRoot));
    internal static string MalformedXml => LanguageManager.GetString(nameof(MalformedXml));
    internal static string NetworkOfflineOrSomething => LanguageManager.GetString(nameof(NetworkOfflineOrSomething));
    internal static string NoNetworkLoaded => LanguageManager.GetString(nameof(NoNetworkLoaded));
    internal static string OverpassHttpError => LanguageManager.GetString(nameof(OverpassHttpError));
    internal static string OverpassHttpError400 => LanguageManager.GetString(nameof(OverpassHttpError400));
    internal static string OverpassHttpError429 => LanguageManager.GetString(nameof(OverpassHttpError429));
    internal static string OverpassHttpError504 => LanguageManager.GetString(nameof(OverpassHttpError504));
    internal static string OverpassHttpError5XX => LanguageManager.GetString(nameof(OverpassHttpError5XX));
    internal static string ToDo => LanguageManager.GetString(nameof(ToDo));
    internal static string TryAgain => LanguageManager.GetString(nameof(TryAgain));
}
