/*
 * Holds a network's record batches and names, an optional limit and render settings. It also gives
 * flattened and summed views of the link records. The getters return the live lists, so the totals
 * always reflect their current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class NetworkDataSet
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int? limit;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RenderSettings2 settings = RenderSettings2.Create();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<RecordBatch> links = new List<RecordBatch>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<string> names = new List<string>();

    public NetworkDataSet() { }

    internal int? GetLimit()
    {
        return limit;
    }

    internal void SetLimit(int? value)
    {
        limit = value;
    }

    internal RenderSettings2 GetSettings()
    {
        return settings;
    }

    internal void SetSettings(RenderSettings2 value)
    {
        settings = value;
    }

    internal List<RecordBatch> GetLinks()
    {
        return links;
    }

    internal List<string> GetNames()
    {
        return names;
    }

    /// <summary>
    /// The sequence is lazy and reads the batch list each time it is enumerated, so later changes
    /// to the list show up.
    /// </summary>
    internal IEnumerable<LinkRecord> FlattenEntries()
    {
        return Enumerable.SelectMany<RecordBatch, LinkRecord>(GetLinks(), NetworkDelegateCache.EntriesSelector ?? (NetworkDelegateCache.EntriesSelector = new Func<RecordBatch, IEnumerable<LinkRecord>>(NetworkDelegateCache.Instance.GetRecords)));
    }

    internal int SumEntryQuantities()
    {
        // An empty set of batches gives 0. A total past int.MaxValue throws OverflowException
        // because Enumerable.Sum checks int overflow.
        return Enumerable.Sum<LinkRecord>(FlattenEntries(), NetworkDelegateCache.QuantitySelector ?? (NetworkDelegateCache.QuantitySelector = new Func<LinkRecord, int>(NetworkDelegateCache.Instance.CountPrimaryConflicts)));
    }

    internal int SumEntryCapacities()
    {
        return Enumerable.Sum<LinkRecord>(FlattenEntries(), NetworkDelegateCache.CapacitySelector ?? (NetworkDelegateCache.CapacitySelector = new Func<LinkRecord, int>(NetworkDelegateCache.Instance.CountSecondaryConflicts)));
    }

    [Serializable]
    private sealed partial class NetworkDelegateCache
    {
        /// <summary>
        /// Created on first use and reused by every data set.
        /// </summary>
        public static Func<RecordBatch, IEnumerable<LinkRecord>> EntriesSelector;
        public static Func<LinkRecord, int> QuantitySelector;
        public static Func<LinkRecord, int> CapacitySelector;
        public static readonly NetworkDelegateCache Instance = new NetworkDelegateCache();

        public NetworkDelegateCache() { }

        internal IEnumerable<LinkRecord> GetRecords(RecordBatch batch) => batch.Records;

        internal int CountPrimaryConflicts(LinkRecord record) => record.CountPrimaryConflicts();

        internal int CountSecondaryConflicts(LinkRecord record) => record.CountSecondaryConflicts();
    }
}
