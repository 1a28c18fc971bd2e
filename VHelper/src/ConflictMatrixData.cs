/*
 * Holds working data in integer arrays sized to ten slots, lists of sixteen-flag rows and a peak
 * counter, plus a converter that maps an integer flag to WPF visibility. Each array or list has an
 * internal setter and a public getter that share the same reference, so callers edit the stored
 * data in place. The constructor seeds starting values, Initialize zeroes the arrays and empties
 * the lists, and the peak only grows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

public sealed class ConflictMatrixData : ComponentBase
{
    /// <summary>
    /// Sizes each array built in the constructor and bounds the loops in the constructor and
    /// Initialize; arrays given to the setters keep their own length.
    /// </summary>
    private int capacity = 10;
    private int[] startIndices;
    private int[] selfWeights;
    private int[] groupIds;
    private List<bool[]> forwardSets;
    private List<bool[]> reverseSets;
    private int[] slotA;
    private int[] slotB;
    private int[] slotC;
    private int[] slotD;
    private int[] slotE;
    private int[] slotF;
    private int[] slotG;
    private List<bool[]> setsA;
    private List<bool[]> setsB;
    private List<bool[]> setsC;
    private List<bool[]> setsD;
    /// <summary>
    /// Running maximum fed through SetPeakValue; Initialize leaves it as it is.
    /// </summary>
    private int peakValue;

    public ConflictMatrixData()
    {
        this.startIndices = new int[this.capacity];
        this.selfWeights = new int[this.capacity];
        this.groupIds = new int[this.capacity];
        this.forwardSets = new List<bool[]>();
        this.reverseSets = new List<bool[]>();
        this.slotA = new int[this.capacity];
        this.slotB = new int[this.capacity];
        this.slotC = new int[this.capacity];
        this.slotD = new int[this.capacity];
        this.slotE = new int[this.capacity];
        this.slotF = new int[this.capacity];
        this.slotG = new int[this.capacity];
        this.setsA = new List<bool[]>();
        this.setsB = new List<bool[]>();
        this.setsC = new List<bool[]>();
        this.setsD = new List<bool[]>();
        // Builds ten rows in each set list, one per slot, each with sixteen flags, so rows are
        // indexed 0 to 9 and columns 0 to 15.
        for (int i = 0; i < this.capacity; i++)
        {
            this.selfWeights[i] = 1;
            this.forwardSets.Add(new bool[16]);
            this.setsA.Add(new bool[16]);
            this.setsB.Add(new bool[16]);
            this.setsC.Add(new bool[16]);
            this.setsD.Add(new bool[16]);
            // Reverse rows start as a diagonal: row i has only column i set, e.g. row 3 is true at
            // index 3 and false elsewhere, while forward and lettered rows start all false.
            bool[] item = new bool[16];
            for (int j = 0; j < 16; j++)
            {
                item[j] = j == i;
            }
            this.reverseSets.Add(item);
        }
        this.peakValue = 0;
    }
    internal void SetStartIndices(int[] value)
    {
        this.startIndices = value;
    }

    public int[] GetStartIndices()
    {
        return this.startIndices;
    }

    internal void SetSelfWeights(int[] value)
    {
        this.selfWeights = value;
    }

    public int[] GetSelfWeights()
    {
        return this.selfWeights;
    }

    internal void SetGroupIds(int[] value)
    {
        this.groupIds = value;
    }

    public int[] GetGroupIds()
    {
        return this.groupIds;
    }

    internal void SetForwardSets(List<bool[]> value)
    {
        this.forwardSets = value;
    }

    public List<bool[]> GetForwardSets()
    {
        return this.forwardSets;
    }

    internal void SetReverseSets(List<bool[]> value)
    {
        this.reverseSets = value;
    }

    public List<bool[]> GetReverseSets()
    {
        return this.reverseSets;
    }

    internal void SetSlotA(int[] value)
    {
        this.slotA = value;
    }

    public int[] GetSlotA()
    {
        return this.slotA;
    }

    internal void SetSlotB(int[] value)
    {
        this.slotB = value;
    }

    public int[] GetSlotB()
    {
        return this.slotB;
    }

    internal void SetSlotC(int[] value)
    {
        this.slotC = value;
    }

    public int[] GetSlotC()
    {
        return this.slotC;
    }

    internal void SetSlotD(int[] value)
    {
        this.slotD = value;
    }

    public int[] GetSlotD()
    {
        return this.slotD;
    }

    internal void SetSlotF(int[] value)
    {
        this.slotF = value;
    }

    public int[] GetSlotF()
    {
        return this.slotF;
    }

    internal void SetSlotG(int[] value)
    {
        this.slotG = value;
    }

    public int[] GetSlotG()
    {
        return this.slotG;
    }

    internal void SetSetsA(List<bool[]> value)
    {
        this.setsA = value;
    }

    public List<bool[]> GetSetsA()
    {
        return this.setsA;
    }

    internal void SetSetsB(List<bool[]> value)
    {
        this.setsB = value;
    }

    public List<bool[]> GetSetsB()
    {
        return this.setsB;
    }

    internal void SetSetsC(List<bool[]> value)
    {
        this.setsC = value;
    }

    public List<bool[]> GetSetsC()
    {
        return this.setsC;
    }

    public int GetCapacity()
    {
        return this.capacity;
    }

    /// <summary>
    /// Keeps the larger of the stored and the given value: starting from 0, calls with 5 then 3
    /// leave 5, and values at or below zero never change the initial 0.
    /// </summary>
    public void SetPeakValue(int value)
    {
        if (value > this.peakValue)
        {
            this.peakValue = value;
        }
    }

    public int GetPeakValue()
    {
        return this.peakValue;
    }

    /// <summary>
    /// Returns to an empty state rather than the constructed one: arrays become all zeros and every
    /// set list drops to zero rows, so code that indexes rows must add them again first.
    /// </summary>
    internal override void Initialize()
    {
        Array.Clear(this.GetGroupIds(), 0, this.GetGroupIds().Length);
        Array.Clear(this.GetStartIndices(), 0, this.GetStartIndices().Length);
        Array.Clear(this.GetSelfWeights(), 0, this.GetSelfWeights().Length);
        this.GetForwardSets().Clear();
        this.GetReverseSets().Clear();
        Array.Clear(this.GetSlotB(), 0, this.GetSlotB().Length);
        Array.Clear(this.GetSlotC(), 0, this.GetSlotC().Length);
        Array.Clear(this.GetSlotD(), 0, this.GetSlotD().Length);
        this.GetSetsA().Clear();
        this.GetSetsB().Clear();
        this.GetSetsC().Clear();
        this.GetSetsD().Clear();
        Array.Clear(this.GetSlotF(), 0, this.GetSlotF().Length);
        Array.Clear(this.GetSlotG(), 0, this.GetSlotG().Length);
        Array.Clear(this.GetSlotA(), 0, this.GetSlotA().Length);
        // Restores the weight of 1 that the constructor also sets, for slots 0 to 9; the self
        // weights array must hold at least capacity entries.
        for (int i = 0; i < this.capacity; i++)
        {
            this.selfWeights[i] = 1;
        }
    }

    public List<bool[]> GetSetsD()
    {
        return this.setsD;
    }

    internal void SetSetsD(List<bool[]> value)
    {
        this.setsD = value;
    }
}

/// <summary>
/// One-way converter: an integer equal to 1 shows the element, and any other number collapses it.
/// </summary>
[ValueConversion(typeof(int), typeof(Visibility))]
public sealed class FlagToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
    {
        // Binding to a target other than Visibility yields null instead of a value.
        if (targetType != typeof(Visibility))
        {
            return null;
        }
        // Convert.ToInt32 turns a null value into 0, so null collapses; a value it cannot convert,
        // such as a non-numeric string, throws.
        return System.Convert.ToInt32(value) == 1 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Reverse conversion is not provided, so bind this converter only in the source-to-target
    /// direction.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
