/*
 * Language.Get: the message texts BoundaryAssociations names by key ("Common.MsgBoxCaption...",
 * "NetworkODME.Results.Completion..."), read from the LanguageManager table like Strings; a key
 * the table does not hold reads as its own name.
 */
namespace VHelper
{
    internal static class Language
    {
        internal static string Get(string key)
        {
            return LanguageManager.GetString(key) ?? key;
        }
    }
}
