/*
 * The program's named resource strings (App.StringResourceManager). The resource table is not
 * part of the sources, so each entry returns its own name as its text.
 */
internal static partial class App
{
    internal static partial class StringResourceManager
    {
        internal static string VB_CAPTION_CONNECTOR_PLUS => nameof(VB_CAPTION_CONNECTOR_PLUS);
        internal static string VB_CAPTION_LINK_PLUS => nameof(VB_CAPTION_LINK_PLUS);
        internal static string VB_CAPTION_RELATED_NESTED => nameof(VB_CAPTION_RELATED_NESTED);
        internal static string VB_ERR_SEGMENT_LANE_COMPARE => nameof(VB_ERR_SEGMENT_LANE_COMPARE);
        internal static string VB_MSG_NONEXISTENT_CONNECTOR => nameof(VB_MSG_NONEXISTENT_CONNECTOR);
        internal static string VB_MSG_NONEXISTENT_LINK => nameof(VB_MSG_NONEXISTENT_LINK);
        internal static string VB_TEXT_FREE_SEGMENT => nameof(VB_TEXT_FREE_SEGMENT);
    }
}
