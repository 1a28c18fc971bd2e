/*
 * Collects the results of parsing one file and keeps equally spaced time frames of keyed counts.
 * ParseReport holds a path, seven integer counters set by callers, a warning list and a key tally
 * that callers build up with IncrementKeyCount. Summary formats all of these into one line.
 * FrameSeries holds frames of keyed values plus a separate list of backup frames, and works out
 * each frame's time from the start time and the interval. Both classes only store values: nothing
 * checks that the counters agree with each other or that an index is in range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// Итог разбора одного файла: путь, счётчики, предупреждения и число вхождений ключей.
/// </summary>
public sealed class ParseReport
{
    private string _path;

    private int _errorCount;

    private int _itemCount;

    private int _rowCount;

    private int _columnCount;

    private int _skippedCount;

    private int _lineCount;

    private readonly List<string> _warnings = [];

    /// <summary>
    /// Keys compare ordinally ignoring case, so "Lane" and "lane" share one count, and enumerating
    /// the map returns keys in that case-insensitive sorted order.
    /// </summary>
    private readonly SortedDictionary<string, int> _keyCounts = new SortedDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public string GetFilePath()
    {
        return _path;
    }

    public void SetFilePath(string value)
    {
        _path = value;
    }

    public int GetErrorCount()
    {
        return _errorCount;
    }

    public void SetErrorCount(int value)
    {
        _errorCount = value;
    }

    public int GetItemCount()
    {
        return _itemCount;
    }

    public void SetItemCount(int value)
    {
        _itemCount = value;
    }

    public int GetRowCount()
    {
        return _rowCount;
    }

    public void SetRowCount(int value)
    {
        _rowCount = value;
    }

    public int GetColumnCount()
    {
        return _columnCount;
    }

    public void SetColumnCount(int value)
    {
        _columnCount = value;
    }

    public int GetSkippedCount()
    {
        return _skippedCount;
    }

    public void SetSkippedCount(int value)
    {
        _skippedCount = value;
    }

    public int GetLineCount()
    {
        return _lineCount;
    }

    public void SetLineCount(int value)
    {
        _lineCount = value;
    }

    /// <summary>
    /// Предупреждения разбора файла.
    /// </summary>
    public List<string> Warnings => _warnings;

    /// <summary>
    /// Число вхождений каждого ключа без учёта регистра.
    /// </summary>
    public SortedDictionary<string, int> GetKeyCounts()
    {
        return _keyCounts;
    }

    /// <summary>
    /// Увеличивает счётчик вхождений ключа на единицу.
    /// </summary>
    /// <param name="key">Ключ.</param>
    internal void IncrementKeyCount(string key)
    {
        // TryGetValue leaves value at 0 for a missing key, so a new key is stored as 1 and an
        // existing count of 3 becomes 4. A null key throws from the dictionary.
        GetKeyCounts().TryGetValue(key, out var value);
        GetKeyCounts()[key] = value + 1;
    }

    /// <summary>
    /// Сводка по файлу со счётчиками и числом предупреждений.
    /// </summary>
    public string Summary
    {
        get
        {
            // Path.GetFileName keeps only the name part of the path. The format receives seven
            // arguments in this order: name, errors, items, rows, columns, skipped, lines. Numbers
            // are formatted with the current culture, so they follow the user's settings.
            string summary = string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924170278), Path.GetFileName(GetFilePath()), GetErrorCount(), GetItemCount(), GetRowCount(), GetColumnCount(), GetSkippedCount(), GetLineCount());
            // The warning text is added only when at least one warning exists, so a file without
            // warnings gives just the counter line.
            if (Warnings.Count > 0)
            {
                summary = summary + RuntimeGuard.Lookup(1924170693) + Warnings.Count + RuntimeGuard.Lookup(1924170698);
            }

            return summary;
        }
    }
}

/// <summary>
/// Ряд кадров с равным шагом по времени; каждый кадр хранит значения по ключам.
/// </summary>
public sealed class FrameSeries
{
    private DateTime _startTime;

    private TimeSpan _interval;

    /// <summary>
    /// Each frame maps a key to its value, and the frame at index i starts at GetTimeAt(i).
    /// </summary>
    private readonly List<Dictionary<string, int>> _frames = [];

    /// <summary>
    /// Nothing here keeps the backup list the same length as _frames, so an index valid for one
    /// list may be out of range for the other.
    /// </summary>
    private readonly List<Dictionary<string, int>> _backupFrames = [];

    public DateTime GetStartTime()
    {
        return _startTime;
    }

    public void SetStartTime(DateTime value)
    {
        _startTime = value;
    }

    public TimeSpan GetInterval()
    {
        return _interval;
    }

    public void SetInterval(TimeSpan value)
    {
        _interval = value;
    }

    public List<Dictionary<string, int>> GetFrames()
    {
        return _frames;
    }

    public List<Dictionary<string, int>> GetBackupFrames()
    {
        return _backupFrames;
    }

    public int GetFrameCount()
    {
        return GetFrames().Count;
    }

    /// <summary>
    /// Время начала кадра с указанным номером.
    /// </summary>
    public DateTime GetTimeAt(int index)
    {
        // The interval is multiplied in ticks and added to the start. With a 5-minute interval,
        // index 3 gives start plus 15 minutes, and a negative index gives a time before the start.
        return GetStartTime().Add(TimeSpan.FromTicks(GetInterval().Ticks * index));
    }

    /// <summary>
    /// Значение ключа в кадре или 0, если ключа нет.
    /// </summary>
    public int GetValueAt(int index, string key)
    {
        // An index out of range throws from List. A missing key returns 0, so an absent key and a
        // stored zero look the same.
        return GetFrames()[index].TryGetValue(key, out var value) ? value : 0;
    }

    /// <summary>
    /// Значение ключа в резервном кадре или 0, если ключа нет.
    /// </summary>
    public int GetBackupValueAt(int index, string key)
    {
        return GetBackupFrames()[index].TryGetValue(key, out var value) ? value : 0;
    }

    /// <summary>
    /// Сумма значений перечисленных ключей в кадре.
    /// </summary>
    public int GetTotalOf(int index, IEnumerable<string> keys)
    {
        // Every key goes through GetValueAt, so missing keys add 0. An empty key sequence gives 0,
        // and a key listed twice is counted twice.
        return keys.Sum((string key) => GetValueAt(index, key));
    }
}
