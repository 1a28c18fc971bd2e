/*
 * Turns integer periods into numbered spans, each running from one period to the next integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class Span
{
    public int Number { get; set; }
    public string Start { get; set; }
    public string End { get; set; }

    public static System.Collections.Generic.List<Span> BuildSpans(System.Collections.Generic.IEnumerable<int> periods)
    {
        // Null input gives an empty list; for {5, 3, 5} the output is span 1 from "3" to "4" and
        // span 2 from "5" to "6".
        var distinctPeriods = (periods ?? System.Linq.Enumerable.Empty<int>()).Distinct().OrderBy(x => x).ToList();
        return distinctPeriods.Select((period, index) => new Span
        {
            Number = index + 1,
            Start = period.ToString(),
            End = (period + 1).ToString()
        }).ToList();
    }
}
