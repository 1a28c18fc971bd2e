/*
 * Base of the grids that show a list of signal-controller records (phases, detectors, preempts,
 * transit groups ...) as a matrix. A subclass registers one value provider per column in
 * PopulateCellValueProviderMap; UpdateData then fills Data with one row per column: its key first,
 * then the value that the provider reads from each record. The grid is the DataContext of its
 * matrix view, which binds Data.
 */
using System;
using System.Collections.Generic;

public abstract class GridBase<T>
{
    private readonly List<KeyValuePair<string, Func<T, object>>> cellValueProviders = new List<KeyValuePair<string, Func<T, object>>>();
    private bool populated;

    protected GridBase(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public List<object[]> Data { get; } = new List<object[]>();

    protected abstract void PopulateCellValueProviderMap();

    protected void AddCellValueProvider(string key, Func<T, object> provider)
    {
        cellValueProviders.Add(new KeyValuePair<string, Func<T, object>>(key, provider));
    }

    protected void MapCellValueProvider(string key, Func<T, object> provider) => AddCellValueProvider(key, provider);

    protected void Map(string key, Func<T, object> provider) => AddCellValueProvider(key, provider);

    protected void Register(string key, Func<T, object> provider) => AddCellValueProvider(key, provider);

    protected void WriteColumnFunc<TKey>(TKey column, Func<T, object> provider) => AddCellValueProvider(column.ToString(), provider);

    /// <summary>
    /// The providers are registered on the first call only; a null list leaves every row with its
    /// key alone.
    /// </summary>
    public void UpdateData(List<T> items)
    {
        if (!populated)
        {
            PopulateCellValueProviderMap();
            populated = true;
        }

        Data.Clear();
        foreach (KeyValuePair<string, Func<T, object>> provider in cellValueProviders)
        {
            List<object> row = new List<object> { provider.Key };
            if (items != null)
            {
                foreach (T item in items)
                {
                    row.Add(provider.Value(item));
                }
            }
            Data.Add(row.ToArray());
        }
    }
}
