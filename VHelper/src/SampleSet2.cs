/*
 * Keeps timed samples and a separately settable total. Each aggregate filters Items with its own
 * predicate, projects the matches with its own selector and builds statistics from the result.
 */
using System.Collections.Generic;
using VHelper;
using System.Linq;

public sealed partial class SampleSet2
{
    public int Total { get; set; }

    public List<TimedSample> Items { get; } = new List<TimedSample>();

    /// <summary>
    /// Recomputed on every read, so it always reflects the current Items without caching.
    /// </summary>
    public SampleStatistics AggregateFirst
    {
        get { return SampleStatistics.FromSamples(Items.Where(MatchesFirst).Select(SelectFirst)); }
    }

    public SampleStatistics AggregateSecond
    {
        get { return SampleStatistics.FromSamples(Items.Where(MatchesSecond).Select(SelectSecond)); }
    }

    public SampleStatistics AggregateThird
    {
        get { return SampleStatistics.FromSamples(Items.Where(MatchesThird).Select(SelectThird)); }
    }

    public SampleStatistics AggregateFourth
    {
        get { return SampleStatistics.FromSamples(Items.Where(MatchesFourth).Select(SelectFourth)); }
    }
}
