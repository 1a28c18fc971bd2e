/*
 * Holds ordering and offset arrays and six lists of sixteen-flag rows as working data. Each field
 * has an internal setter and a public getter that share the same reference, so callers change the
 * stored data in place. The constructor sizes everything to the class-wide limit of ten, and
 * Initialize zeroes the arrays and empties the lists.
 */
using System.Collections.Generic;

public sealed class PhaseMatrixData : ComponentBase
{
    /// <summary>
    /// Static, so every instance shares it; it sets array lengths and row counts in the constructor
    /// only.
    /// </summary>
    private static int sizeLimit = 10;
    private int[] orderIndices;
    private List<bool[]> leftSets;
    private List<bool[]> rightSets;
    private List<bool[]> thirdSets;
    private int[] offsets;
    private List<bool[]> sourceSets;
    private List<bool[]> targetSets;
    private List<bool[]> mergedSets;

    public PhaseMatrixData()
    {
        this.orderIndices = new int[sizeLimit];
        this.leftSets = new List<bool[]>();
        this.rightSets = new List<bool[]>();
        this.thirdSets = new List<bool[]>();
        this.offsets = new int[sizeLimit];
        this.sourceSets = new List<bool[]>();
        this.targetSets = new List<bool[]>();
        this.mergedSets = new List<bool[]>();
        // Gives each list ten rows of sixteen false flags, indexed 0 to 9 by row and 0 to 15 by
        // column.
        for (int i = 0; i < sizeLimit; i++)
        {
            this.leftSets.Add(new bool[16]);
            this.rightSets.Add(new bool[16]);
            this.thirdSets.Add(new bool[16]);
            this.sourceSets.Add(new bool[16]);
            this.targetSets.Add(new bool[16]);
            this.mergedSets.Add(new bool[16]);
        }
    }

    internal void SetOrderIndices(int[] value)
    {
        this.orderIndices = value;
    }

    public int[] GetOrderIndices()
    {
        return this.orderIndices;
    }

    internal void SetLeftSets(List<bool[]> value)
    {
        this.leftSets = value;
    }

    public List<bool[]> GetLeftSets()
    {
        return this.leftSets;
    }

    internal void SetRightSets(List<bool[]> value)
    {
        this.rightSets = value;
    }

    public List<bool[]> GetRightSets()
    {
        return this.rightSets;
    }

    internal void SetThirdSets(List<bool[]> value)
    {
        this.thirdSets = value;
    }

    public List<bool[]> GetThirdSets()
    {
        return this.thirdSets;
    }

    internal void SetOffsets(int[] value)
    {
        this.offsets = value;
    }

    public int[] GetOffsets()
    {
        return this.offsets;
    }

    internal void SetSourceSets(List<bool[]> value)
    {
        this.sourceSets = value;
    }

    public List<bool[]> GetSourceSets()
    {
        return this.sourceSets;
    }

    internal void SetTargetSets(List<bool[]> value)
    {
        this.targetSets = value;
    }

    public List<bool[]> GetTargetSets()
    {
        return this.targetSets;
    }

    internal void SetMergedSets(List<bool[]> value)
    {
        this.mergedSets = value;
    }

    public List<bool[]> GetMergedSets()
    {
        return this.mergedSets;
    }

    public int GetSizeLimit()
    {
        return sizeLimit;
    }

    /// <summary>
    /// Leaves the arrays at their current length with all zeros, but every list ends with zero rows
    /// rather than the ten built by the constructor, so rows must be added again before indexing.
    /// </summary>
    internal override void Initialize()
    {
        // Works on whatever arrays and lists the setters last stored, reached through the getters.
        System.Array.Clear(this.GetOrderIndices(), 0, this.GetOrderIndices().Length);
        this.GetLeftSets().Clear();
        this.GetRightSets().Clear();
        this.GetThirdSets().Clear();
        System.Array.Clear(this.GetOffsets(), 0, this.GetOffsets().Length);
        this.GetSourceSets().Clear();
        this.GetTargetSets().Clear();
        this.GetMergedSets().Clear();
    }
}
