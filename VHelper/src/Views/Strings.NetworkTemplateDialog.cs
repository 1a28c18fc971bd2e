/*
 * The named UI strings of the new-network dialog (Strings.X), read from the LanguageManager table
 * like the main window's in Strings.cs: each key's text is its own name.
 */
internal static partial class Strings
{
    internal static string CreateNetworkFileNameInvalid => LanguageManager.GetString(nameof(CreateNetworkFileNameInvalid));
    internal static string CreateNetworkFolderInvalid => LanguageManager.GetString(nameof(CreateNetworkFolderInvalid));
    internal static string CreateNetworkPathInvalid => LanguageManager.GetString(nameof(CreateNetworkPathInvalid));
    internal static string CreateNetworkTemplateMissing => LanguageManager.GetString(nameof(CreateNetworkTemplateMissing));
    internal static string IndependentNetworkDuplicateWarning => LanguageManager.GetString(nameof(IndependentNetworkDuplicateWarning));
}
