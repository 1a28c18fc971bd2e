/*
 * Matches ordered word phrases against a token list, and splits, truncates and converts
 * separator-delimited strings. ContainsAllPhrases drives the matching. It either hands the whole
 * text to ContainsAllSegments, which needs one contiguous run, or splits it on commas and calls
 * FindSequenceFrom once per phrase. After each match it moves the search start past that match.
 * CollapseWhitespace normalizes each phrase before it is split into words.
 */
using System;
using System.Collections.Generic;

internal static class TokenMatcher
{
    public static bool ContainsAllPhrases(List<string> tokens, string phrases)
    {
        // When the lookup marker is absent, the whole text is treated as one contiguous sequence
        // instead of comma-separated phrases; phrases must be non-null.
        if (!phrases.Contains(RuntimeGuard.Lookup(1924536965)))
            return ContainsAllSegments(tokens, phrases);

        // Phrases must be found in order and may not overlap, because each search starts right
        // after the previous match. Example: tokens [a, b, c, d] with phrases "a b, c" match "a b"
        // at 0 and "c" at 2, so the result is true; "c, a" fails because no "a" follows index 3.
        int start = 0;
        foreach (string phrase in phrases.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] words = CollapseWhitespace(phrase.Trim()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A phrase that is only whitespace is skipped rather than failing the match.
            if (words.Length == 0) continue;
            int index = FindSequenceFrom(tokens, words, start);
            if (index < 0) return false;
            start = index + words.Length;
        }

        return true;
    }

    /// <summary>
    /// Returns the first index at or after start where every element of sequence equals the token
    /// at the same offset, or -1 if there is none. A negative start is treated as 0, and a sequence
    /// longer than the remaining tokens yields -1 without any comparison.
    /// </summary>
    public static int FindSequenceFrom(List<string> tokens, string[] sequence, int start)
    {
        for (int i = Math.Max(0, start); i <= tokens.Count - sequence.Length; i++)
        {
            int matched = 0;
            while (matched < sequence.Length && sequence[matched] == tokens[i + matched])
                matched++;
            if (matched == sequence.Length) return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns true only when sequence occurs as one contiguous run. An empty sequence never
    /// reaches the inner return, so it yields false.
    /// </summary>
    public static bool ContainsSequence(List<string> tokens, string[] sequence)
    {
        for (int start = 0; start <= tokens.Count - sequence.Length; start++)
        {
            for (int offset = 0, i = start; offset < sequence.Length; offset++, i++)
            {
                if (sequence[offset] != tokens[i]) break;
                if (offset == sequence.Length - 1) return true;
            }
        }

        return false;
    }

    public static bool ContainsAllSegments(List<string> tokens, string text)
    {
        return ContainsSequence(tokens, text.Split(new[] { RuntimeGuard.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Drops leading whitespace and turns each run of whitespace characters into a single space; a
    /// trailing run still leaves one space. Example: "  a \t b " becomes "a b ". The output is
    /// never longer than the input, so a buffer of text.Length is enough.
    /// </summary>
    internal static string CollapseWhitespace(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;

        int length = 0;
        char[] buffer = new char[text.Length];
        bool inWhitespace = false;
        foreach (char ch in text.ToCharArray())
        {
            if (char.IsWhiteSpace(ch))
            {
                if (!inWhitespace)
                {
                    if (length > 0) buffer[length++] = ' ';
                    inWhitespace = true;
                }
            }
            else
            {
                inWhitespace = false;
                buffer[length++] = ch;
            }
        }

        return new string(buffer, 0, length);
    }

    /// <summary>
    /// Keeps at most maxSegments non-empty segments, rejoined with the separator. The lookup suffix
    /// is appended only when some segments were dropped.
    /// </summary>
    public static string TruncateSegments(string text, int maxSegments)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;

        string result = string.Empty;
        string[] segments = text.Split(new[] { RuntimeGuard.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < segments.Length; i++)
        {
            if (i >= maxSegments) break;
            result = result + segments[i] + RuntimeGuard.Lookup(1924540373);
        }

        return segments.Length > maxSegments
            ? result.Trim() + RuntimeGuard.Lookup(1924344881)
            : result.Trim();
    }

    /// <summary>
    /// Each trimmed part is converted with Convert.ChangeType, which uses the current culture and
    /// throws when a part cannot be converted. Null or empty text gives an empty list.
    /// </summary>
    public static List<T> SplitConverted<T>(this string text, string extraSeparator)
    {
        List<T> result = new List<T>();
        if (!string.IsNullOrEmpty(text))
        {
            List<string> separators = new List<string> { RuntimeGuard.Lookup(1924540373) };
            if (!string.IsNullOrEmpty(extraSeparator))
                separators.Add(extraSeparator);
            string[] separatorArray = separators.ToArray();
            foreach (string part in text.Split(separatorArray, StringSplitOptions.RemoveEmptyEntries))
            {
                result.Add((T)Convert.ChangeType(part.Trim(), typeof(T)));
            }
        }

        return result;
    }
}
