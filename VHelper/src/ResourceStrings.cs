/*
 * ResourceStrings: the program's hidden-string table. Its table is not shipped: each look-up returns
 * the number it was given, as text, and never a decoded string.
 */
using System.Globalization;

internal static class ResourceStrings
{
    internal static string Get(long id)
    {
        return Lookup(id);
    }

    internal static string GetString(long id)
    {
        return Lookup(id);
    }

    internal static string Lookup(long id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
