/*
 * Records, for each long key, a snapshot of the value the key held when it was first scheduled,
 * and classifies each key by comparing that snapshot with what the supplied getter returns now.
 * Changes to the record go through the tracker's Mutate callback. A repeated request for a key
 * already recorded, or for an All flag already set, schedules a tracker reset instead. Relocation
 * detection pairs a snapshot with another key whose current value matches it.
 */
using MapControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;

internal sealed partial class ChangeTrackingCache
{
    private readonly NetworkStateTracker _tracker;

    private readonly Func<long, object> _getCurrent;

    private bool _all;

    /// <summary>
    /// A null snapshot means the key held nothing when it was recorded, so a value that appears
    /// there later reads as Added.
    /// </summary>
    private readonly Dictionary<long, object> _stored = new Dictionary<long, object>();

    internal ChangeTrackingCache(NetworkStateTracker tracker, Func<long, object> getCurrent)
    {
        _tracker = tracker;
        _getCurrent = getCurrent;
    }

    public bool All { get => _all; private set => _all = value; }

    public bool IsEmpty() => (_stored.Count == 0) && !All;

    public IEnumerable<long> GetSortedKeys() => (from i in _stored.Keys orderby i select i).ToList();

    public bool Contains(long vid) => _stored.ContainsKey(vid);

    /// <summary>
    /// Compares the snapshot with the current value by reference. Null and null gives None, null
    /// and a value gives Added, a value and null gives Removed, the same object gives Unchanged,
    /// and anything else gives Changed. Unrecorded keys are None.
    /// </summary>
    public EntryState GetState(long vid)
    {
        if (!_stored.TryGetValue(vid, out var stored))
            return EntryState.None;

        var current = _getCurrent(vid);

        if (stored == null)
            return (current == null) ? EntryState.None : EntryState.Added;
        else if (current == null)
            return EntryState.Removed;
        else
            return (stored == current ? EntryState.Unchanged : EntryState.Changed);
    }

    public bool IsRemoved(long vid) => GetState(vid) == EntryState.Removed;

    public IEnumerable<long> GetRemovedKeys() => _stored.Keys.Where(IsRemoved).ToList();

    public bool IsAddedOrChanged(long vid)
    {
        EntryState state = GetState(vid);
        return (state == EntryState.Added || (state == EntryState.Changed));
    }

    public bool IsChanged(long vid) => GetState(vid) == EntryState.Changed;

    internal object GetStoredValue(long vid) => _stored.TryGetValue(vid, out object stored) ? stored : null;

    /// <summary>
    /// Example: key 3 was stored as A and now holds nothing, while key 7 now holds A. The first
    /// pass maps A to 7, and the second pass finds A for key 3 and yields 3 -&gt; 7. Only keys
    /// whose current value differs from their snapshot take part. Matching uses ObjectKeyComparer,
    /// and if several keys now hold equal values, the last one enumerated wins.
    /// </summary>
    public IReadOnlyDictionary<long, long> GetRelocatedKeys()
    {
        Dictionary<object, long> byCurrent = new Dictionary<object, long>(ObjectKeyComparer.Instance);


        foreach (KeyValuePair<long, object> entry in _stored)
        {
            object current = _getCurrent(entry.Key);

            if ((current != null) && (current != entry.Value))
            {
                byCurrent[current] = entry.Key;
            }
        }

        Dictionary<long, long> dictionary = new Dictionary<long, long>();

        foreach (KeyValuePair<long, object> entry in _stored)
        {
            long target = 0L;

            if (entry.Value != null && _getCurrent(entry.Key) != entry.Value && byCurrent.TryGetValue(entry.Value, out target) && target != entry.Key)
            {
                dictionary[entry.Key] = target;
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Only the first request for a key takes a snapshot, so the stored value stays the one seen at
    /// that first request.
    /// </summary>
    internal void ScheduleRemove(long vid)
    {
        if (!_stored.ContainsKey(vid))
            _tracker.Mutate(() => _stored[vid] = _getCurrent(vid));
        else
            _tracker.ScheduleReset();
    }

    internal void ScheduleMarkAll()
    {
        if (!All)
            _tracker.Mutate(MarkAll);
        else
            _tracker.ScheduleReset();
    }

    /// <summary>
    /// Drops every snapshot and the All flag, after which IsEmpty returns true.
    /// </summary>
    internal void Reset()
    {
        _stored.Clear();
        All = false;
    }

    private void MarkAll() => All = true;

    private sealed partial class ObjectKeyComparer : IEqualityComparer<object>
    {
        public static readonly ObjectKeyComparer Instance = new ObjectKeyComparer();

        public new bool Equals(object x, object y) => ReferenceEquals(x, y);

        public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
}
