/*
 * Keeps a fixed set of sixteen-slot parallel arrays: labels, integer counts, periods and indices,
 * double price and range values, and several boolean flags. The constructor creates every array at
 * length 16. The getters return the live arrays, so writing to an element changes this object's
 * state. The internal setters swap in a whole array without checking its length. Code that reads
 * by slot, such as ComputeRange and GetCount, relies on the arrays keeping sixteen entries.
 */
using System;
using System.Diagnostics.CodeAnalysis;

public sealed class PriceSeries : ResettableBase
{
    private int[] counts;
    private string[] labels;
    private double[] opens, highs, lows, closes, volumes;
    private int[] periods;
    private double[] spreads, ranges;
    private bool[] active, enabled, visible, locked, hidden, pinned, marked;
    private int[] indices;
    public PriceSeries()
    {
        // Labels start as empty strings rather than null, so code reading them right after
        // construction never gets null.
        SetLabels(new string[16]);
        for (var i = 0; i < Labels().Length; i++)
        {
            Labels()[i] = string.Empty;
        }
        SetCounts(new int[16]);
        SetOpens(new double[16]);
        SetHighs(new double[16]);
        SetLows(new double[16]);
        SetCloses(new double[16]);
        SetVolumes(new double[16]);
        SetPeriods(new int[16]);
        SetSpreads(new double[16]);
        SetRanges(new double[16]);
        SetActive(new bool[16]);
        SetEnabled(new bool[16]);
        SetVisible(new bool[16]);
        SetLocked(new bool[16]);
        SetHidden(new bool[16]);
        SetMarked(new bool[16]);
        SetPinned(new bool[16]);
        SetIndices(new int[16]);
    }

    public int[] Counts()
    {
        return counts;
    }

    internal void SetCounts(int[] value)
    {
        counts = value;
    }

    public string[] Labels()
    {
        return labels;
    }

    internal void SetLabels(string[] value)
    {
        labels = value;
    }

    public double[] Opens()
    {
        return opens;
    }

    internal void SetOpens(double[] value)
    {
        opens = value;
    }

    public double[] Highs()
    {
        return highs;
    }

    internal void SetHighs(double[] value)
    {
        highs = value;
    }

    public double[] Lows()
    {
        return lows;
    }

    internal void SetLows(double[] value)
    {
        lows = value;
    }

    public double[] Closes()
    {
        return closes;
    }

    internal void SetCloses(double[] value)
    {
        closes = value;
    }

    public double[] Volumes()
    {
        return volumes;
    }

    internal void SetVolumes(double[] value)
    {
        volumes = value;
    }

    public int[] Periods()
    {
        return periods;
    }

    internal void SetPeriods(int[] value)
    {
        periods = value;
    }

    public double[] Spreads()
    {
        return spreads;
    }

    internal void SetSpreads(double[] value)
    {
        spreads = value;
    }

    public double[] Ranges()
    {
        return ranges;
    }

    internal void SetRanges(double[] value)
    {
        ranges = value;
    }

    public bool[] Active()
    {
        return active;
    }

    internal void SetActive(bool[] value)
    {
        active = value;
    }

    public bool[] Enabled()
    {
        return enabled;
    }

    internal void SetEnabled(bool[] value)
    {
        enabled = value;
    }

    public bool[] Visible()
    {
        return visible;
    }

    internal void SetVisible(bool[] value)
    {
        visible = value;
    }

    public bool[] Locked()
    {
        return locked;
    }

    internal void SetLocked(bool[] value)
    {
        locked = value;
    }

    public bool[] Hidden()
    {
        return hidden;
    }

    internal void SetHidden(bool[] value)
    {
        hidden = value;
    }

    public bool[] Pinned()
    {
        return pinned;
    }

    internal void SetPinned(bool[] value)
    {
        pinned = value;
    }

    public bool[] Marked()
    {
        return marked;
    }

    internal void SetMarked(bool[] value)
    {
        marked = value;
    }

    public int[] Indices()
    {
        return indices;
    }

    internal void SetIndices(int[] value)
    {
        indices = value;
    }

    internal override void ClearLabels()
    {
        // Array.Clear sets every label to null, not to the empty strings the constructor wrote.
        // After this call, readers must handle null labels.
        Array.Clear(Labels(), 0, Labels().Length);
    }

    public double ComputeRange(int index)
    {
        // Adds the close and volume values at the same slot. An index outside 0 to 15 throws,
        // since there is no bounds check.
        return Closes()[index] + Volumes()[index];
    }

    public int GetCount(int index)
    {
        // Takes a 1-based index from 1 to 32 and wraps it onto the sixteen slots. For example, 1
        // reads slot 0, 16 reads slot 15 and 17 reads slot 0 again. An index of 0, a negative
        // index or one above 32 returns 0 instead of throwing.
        return index > 0 && index <= 32 ? Counts()[(index - 1) % 16] : 0;
    }
}
