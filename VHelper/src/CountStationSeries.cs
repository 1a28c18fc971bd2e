/*
 * The daily profile of one count station built by CountStationHelper.BuildProfile: the station,
 * the bucket size (SampleCount) and count step (SampleOffset), the window's step starts (Counts)
 * with a flag for each that marks an active step (ValidFlags), and one AnimationState per day
 * (Samples), whose OffsetY holds that day's mean per bucket.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed partial class CountStationSeries
{
    private CountStation countStation;
    private int sampleCount;
    private int sampleOffset;
    private readonly List<int> counts = new List<int>();
    private readonly List<bool> validFlags = new List<bool>();
    private readonly List<AnimationState> samples = new List<AnimationState>();

    internal CountStation GetCountStation()
    {
        return countStation;
    }

    internal void SetCountStation(CountStation value)
    {
        countStation = value;
    }

    internal int GetSampleCount()
    {
        return sampleCount;
    }

    internal void SetSampleCount(int value)
    {
        sampleCount = value;
    }

    internal int GetSampleOffset()
    {
        return sampleOffset;
    }

    internal void SetSampleOffset(int value)
    {
        sampleOffset = value;
    }

    internal List<int> GetCounts()
    {
        return counts;
    }

    internal List<bool> GetValidFlags()
    {
        return validFlags;
    }

    internal List<AnimationState> GetSamples()
    {
        return samples;
    }

    /// <summary>
    /// The largest daily mean over the smallest: 1 when the days agree, 0 with no days or a day
    /// whose mean is not positive.
    /// </summary>
    internal double GetRelativeSpread()
    {
        if (samples.Count == 0)
        {
            return 0d;
        }
        double lowest = samples.Min(s => s.GetOffsetY());
        return lowest <= 0d ? 0d : samples.Max(s => s.GetOffsetY()) / lowest;
    }
}
