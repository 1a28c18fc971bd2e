// VHelper.KeyedValue
using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    /// <summary>Pairs a position key with a numeric value.</summary>
    internal sealed class KeyedValue
    {
        /// <summary>
        /// Both fields are set once in the constructor and exposed read-only, so an instance never
        /// changes.
        /// </summary>
        private readonly Position2 key;

        private readonly double value;

        public KeyedValue(Position2 key, double value)
        {
            this.key = key;
            this.value = value;
        }

        public Position2 Key
        {
            get { return this.key; }
        }

        public double Value
        {
            get { return this.value; }
        }
    }

    /// <summary>Summarizes a set of numeric samples.</summary>
    public sealed class SampleStatistics
    {
        private readonly int count;

        private readonly double mean;

        private readonly double min;

        private readonly double max;

        public SampleStatistics(int count, double mean, double min, double max)
        {
            this.count = count;
            this.mean = mean;
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// A shared all-zero instance. Only its count of 0 tells it apart from real samples that
        /// are all zero.
        /// </summary>
        public static readonly SampleStatistics Empty = new SampleStatistics(0, 0, 0, 0);

        public int GetCount()
        {
            return this.count;
        }

        public double Mean
        {
            get { return this.mean; }
        }

        public double GetMin()
        {
            return this.min;
        }

        public double Max
        {
            get { return this.max; }
        }

        public static SampleStatistics FromSamples(IEnumerable<double> values)
        {
            // The input is enumerated once into a list. Average, Min and Max would otherwise each
            // enumerate it again, and they throw on an empty sequence.
            List<double> sample = values.ToList();
            // Example: samples 2, 4 and 9 give count 3, mean 5, min 2 and max 9. No samples
            // returns Empty.
            return sample.Count == 0
                ? Empty
                : new SampleStatistics(sample.Count, sample.Average(), sample.Min(), sample.Max());
        }
    }
}
