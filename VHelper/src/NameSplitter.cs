/*
 * Converts identifiers into lowercase words separated by spaces and ranks them against a fixed
 * list of known words. SplitWords walks the characters once. It turns runs of characters that are
 * not letters or digits into single spaces, and it asks IsWordBoundary where camel case and digit
 * runs should split. GetSuffixRank splits the name, then checks the words against KnownSuffixes in
 * array order. HasKnownSuffix only tests whether any rank was found.
 */
using System;
using System.Text;

/// <summary>
/// Разбиение идентификаторов на слова в нижнем регистре и ранжирование по известным словам.
/// </summary>
internal static class NameSplitter
{
    /// <summary>
    /// Entry order sets priority: the entry at index i yields rank 2i or 2i+1, so earlier entries
    /// rank lower.
    /// </summary>
    private static readonly string[] KnownSuffixes = new string[]
    {
        RuntimeGuard.Lookup(1924523440),
        RuntimeGuard.Lookup(1924523450),
        RuntimeGuard.Lookup(1924523436),
        RuntimeGuard.Lookup(1924523419),
        RuntimeGuard.Lookup(1924523404),
        RuntimeGuard.Lookup(1924523507)
    };

    /// <summary>
    /// Делит имя на слова по разделителям, смене регистра и границам цифр.
    /// </summary>
    internal static string SplitWords(string name)
    {
        string text = name ?? string.Empty;
        StringBuilder stringBuilder = new StringBuilder();
        bool pendingSpace = false;
        for (int i = 0; i < text.Length; i++)
        {
            char current = text[i];
            if (!char.IsLetterOrDigit(current))
            {
                // A separator requests a space only when text has already been written. Leading
                // separators therefore add nothing, runs of separators collapse to one space, and
                // trailing separators add nothing because the space is written only before the
                // next kept character.
                pendingSpace = stringBuilder.Length > 0;
                continue;
            }

            // The boundary test applies only directly after a letter or digit, since after a
            // separator the space is already pending. At the last character, next is taken as a
            // space.
            if (i > 0 && stringBuilder.Length > 0 && char.IsLetterOrDigit(text[i - 1]) && IsWordBoundary(text[i - 1], current, i + 1 < text.Length ? text[i + 1] : ' '))
            {
                pendingSpace = true;
            }

            if (pendingSpace)
            {
                stringBuilder.Append(' ');
            }

            pendingSpace = false;
            stringBuilder.Append(char.ToLowerInvariant(current));
        }

        return stringBuilder.ToString();
    }

    private static bool IsWordBoundary(char previous, char current, char next)
    {
        // Any change between digit and non-digit splits. For example, "HTTPServer2Id" traces to
        // "http server 2 id".
        if (char.IsDigit(previous) != char.IsDigit(current))
        {
            return true;
        }

        if (!char.IsUpper(current))
        {
            return false;
        }

        // A lowercase letter followed by a capital splits, as in "laneId" → "lane id". Between two
        // capitals, a split happens only when the next character is lowercase, so the last capital
        // of a run starts the new word: "HTTPServer" → "http server".
        return char.IsLower(previous) || (char.IsUpper(previous) && char.IsLower(next));
    }

    internal static bool HasKnownSuffix(string name)
    {
        return GetSuffixRank(name) != int.MaxValue;
    }

    /// <summary>
    /// Ранг имени: чётный при полном совпадении с известным словом, нечётный при вхождении слова,
    /// int.MaxValue, если совпадений нет.
    /// </summary>
    internal static int GetSuffixRank(string name)
    {
        string words = SplitWords(name);
        // A null name, an empty name or one made only of separators gets no rank.
        if (words.Length == 0)
        {
            return int.MaxValue;
        }

        // The word string and each known word are wrapped in the same lookup text before IndexOf,
        // so a known word is matched together with those surrounding characters.
        string padded = RuntimeGuard.Lookup(1924540373) + words + RuntimeGuard.Lookup(1924540373);
        for (int i = 0; i < KnownSuffixes.Length; i++)
        {
            // An entry is tested for an exact match before containment, but entries are tried in
            // order. If the words contain entry 0 and exactly equal entry 2, the rank is 1, not 4.
            if (string.Equals(words, KnownSuffixes[i], StringComparison.Ordinal))
            {
                return i * 2;
            }

            if (padded.IndexOf(RuntimeGuard.Lookup(1924540373) + KnownSuffixes[i] + RuntimeGuard.Lookup(1924540373), StringComparison.Ordinal) >= 0)
            {
                return i * 2 + 1;
            }
        }

        return int.MaxValue;
    }
}
