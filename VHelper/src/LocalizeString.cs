/*
 * Message texts that the corridor analysis window names by a plain key (for example
 * "feasibilitymatrix.status"). They are read from the LanguageManager resource by that key; a key
 * the resource does not hold reads as the key itself, so a message is never empty.
 */
internal static class LocalizeString
{
    internal static string Create(string key)
    {
        return LanguageManager.GetString(key) ?? key;
    }
}
