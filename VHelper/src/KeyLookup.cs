/*
 * Holds four candidate key strings, each resolved once through RuntimeGuard.Lookup when the class
 * is initialised, and kept in a fixed order.
 */
using System.Collections.Generic;

public static partial class KeyLookup
{
    public static readonly IReadOnlyList<string> CandidateKeys = new string[]
    {
        RuntimeGuard.Lookup(1924552899),
        RuntimeGuard.Lookup(1924596226),
        RuntimeGuard.Lookup(1924596343),
        RuntimeGuard.Lookup(1924552709)
    };
}
