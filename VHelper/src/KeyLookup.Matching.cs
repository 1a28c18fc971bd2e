/*
 * Resolves a class name typed or chosen by the user to one of the candidate keys.
 */
using System;
using System.Linq;

public static partial class KeyLookup
{
    /// <summary>
    /// The candidate key equal to the trimmed name, ignoring case, in the candidates' own
    /// spelling; null for a blank name or one that matches no candidate.
    /// </summary>
    public static string FindMatchingKey(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        string trimmed = name.Trim();
        return CandidateKeys.FirstOrDefault(key => string.Equals(key, trimmed, StringComparison.OrdinalIgnoreCase));
    }
}
