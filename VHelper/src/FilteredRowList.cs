/*
 * One result table of a NetworkData: the rows of one kind, each known by the key its selector
 * gives, so a row loaded or added again under a key that is already there replaces the older
 * one in its place. LoadRows replaces the whole table; the optional prepare function (sorting or
 * merging the loaded rows) runs first, and subclasses then index the rows in OnRowsLoaded.
 * ResetRows empties the table and calls OnRowsReset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VHelper;

public class FilteredRowList<T> : NetworkTable, IEnumerable<T>
{
    private readonly NetworkData owner;
    private readonly Func<T, string> keySelector;
    private readonly Func<IEnumerable<T>, List<T>> prepare;
    private List<T> rows = new List<T>();
    private Dictionary<string, int> indexByKey = new Dictionary<string, int>();

    internal FilteredRowList(NetworkData owner, Func<T, string> keySelector, Func<IEnumerable<T>, List<T>> prepare)
    {
        this.owner = owner;
        this.keySelector = keySelector;
        this.prepare = prepare;
    }

    public VISSIMNetwork GetNetwork()
    {
        return owner.GetNetwork();
    }

    internal NetworkData GetOwner()
    {
        return owner;
    }

    public IReadOnlyList<T> Rows => rows;

    public int Count => rows.Count;

    public IList GetRows()
    {
        return rows;
    }

    public void Add(T row)
    {
        string key = keySelector(row);
        if (indexByKey.TryGetValue(key, out int index))
        {
            rows[index] = row;
        }
        else
        {
            indexByKey.Add(key, rows.Count);
            rows.Add(row);
        }
    }

    public void LoadRows(IEnumerable<T> records)
    {
        ClearRows();
        foreach (T row in prepare != null ? prepare(records) : records)
        {
            Add(row);
        }

        OnRowsLoaded(rows);
    }

    public void ResetRows()
    {
        ClearRows();
        OnRowsReset();
    }

    private void ClearRows()
    {
        rows = new List<T>();
        indexByKey = new Dictionary<string, int>();
    }

    protected virtual void OnRowsLoaded(List<T> values)
    {
    }

    protected virtual void OnRowsReset()
    {
    }

    public IEnumerator<T> GetEnumerator()
    {
        return rows.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
