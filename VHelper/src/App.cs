/*
 * The program's named resource strings (App.StringResourceManager), read from the same table as
 * LanguageManager.GetString (LanguageManager.resx, where each key's text is its own name).
 */
internal static partial class App
{
    internal static partial class StringResourceManager
    {
        internal static string VB_CAPTION_CONNECTOR_PLUS => LanguageManager.GetString(nameof(VB_CAPTION_CONNECTOR_PLUS));
        internal static string VB_CAPTION_LINK_PLUS => LanguageManager.GetString(nameof(VB_CAPTION_LINK_PLUS));
        internal static string VB_CAPTION_RELATED_NESTED => LanguageManager.GetString(nameof(VB_CAPTION_RELATED_NESTED));
        internal static string VB_ERR_SEGMENT_LANE_COMPARE => LanguageManager.GetString(nameof(VB_ERR_SEGMENT_LANE_COMPARE));
        internal static string VB_MSG_NONEXISTENT_CONNECTOR => LanguageManager.GetString(nameof(VB_MSG_NONEXISTENT_CONNECTOR));
        internal static string VB_MSG_NONEXISTENT_LINK => LanguageManager.GetString(nameof(VB_MSG_NONEXISTENT_LINK));
        internal static string VB_TEXT_FREE_SEGMENT => LanguageManager.GetString(nameof(VB_TEXT_FREE_SEGMENT));
    }
}
