/*
 * Returns the first element of an array or list, or the type's default when it is empty, and
 * reports whether a list has any items. Each helper throws ArgumentNullException for a null
 * collection instead of treating null as empty.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
    internal static T FirstOrDefaultArray<T>(T[] values)
    {
        if (values == null)
        {
            throw new ArgumentNullException(nameof(values));
        }

        // For an empty int[] this returns 0, and for an empty string[] it returns null.
        return values.Length == 0 ? default(T) : values[0];
    }

    internal static T FirstOrDefaultList<T>(List<T> values)
    {
        if (values == null)
        {
            throw new ArgumentNullException(nameof(values));
        }

        return values.Count == 0 ? default(T) : values[0];
    }

    internal static bool HasItems<T>(List<T> values)
    {
        if (values == null)
        {
            throw new ArgumentNullException(nameof(values));
        }

        return values.Count > 0;
    }
}
