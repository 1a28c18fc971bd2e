/*
 * Holds one bin number, a list of raw samples and a sorted map of SampleSet2 entries. The getters
 * return the stored collections themselves, so callers fill them in place. GetSummary recomputes
 * SampleStatistics from the current samples on every call.
 */
using System.Collections.Generic;
using VHelper;

public sealed class SampleSet
{
    public int GetBin()
    {
        return bin;
    }

    public void SetBin(int a)
    {
        bin = a;
    }

    public List<double> GetSamples()
    {
        return samples;
    }

    public SortedDictionary<int, SampleSet2> GetEntries()
    {
        return entries;
    }

    public SampleStatistics GetSummary()
    {
        return SampleStatistics.FromSamples(GetSamples());
    }

    private int bin;
    private readonly List<double> samples = new List<double>();
    private readonly SortedDictionary<int, SampleSet2> entries = new SortedDictionary<int, SampleSet2>();
}
