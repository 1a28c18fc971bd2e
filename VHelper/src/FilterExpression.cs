/*
 * The number filter of the browser's search boxes: text made only of numbers and ranges
 * ("12", "3-7", "1, 4 9-11") selects the objects whose number it names; any other text is not
 * such a filter (Parse gives null) and the callers search it as free text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal sealed class FilterExpression
{
    private readonly List<Tuple<long, long>> ranges;

    private FilterExpression(List<Tuple<long, long>> ranges)
    {
        this.ranges = ranges;
    }

    /// <summary>
    /// The filter the text names, or null when the text is empty or holds anything other than
    /// numbers and ranges separated by commas, semicolons or spaces.
    /// </summary>
    public static FilterExpression Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var ranges = new List<Tuple<long, long>>();
        foreach (string part in text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            long first;
            long last;
            int dash = part.IndexOf('-', 1);
            if (dash < 0)
            {
                if (!long.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out first))
                    return null;
                last = first;
            }
            else if (!long.TryParse(part.Substring(0, dash), NumberStyles.Integer, CultureInfo.InvariantCulture, out first)
                || !long.TryParse(part.Substring(dash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out last))
            {
                return null;
            }
            ranges.Add(first <= last ? Tuple.Create(first, last) : Tuple.Create(last, first));
        }
        return ranges.Count == 0 ? null : new FilterExpression(ranges);
    }

    /// <summary>Whether the number is one the filter names.</summary>
    public bool Matches(long number)
    {
        foreach (Tuple<long, long> range in ranges)
        {
            if (number >= range.Item1 && number <= range.Item2)
                return true;
        }
        return false;
    }
}
