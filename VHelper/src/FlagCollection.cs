/*
 * Keeps five parallel lists of 16-slot flag arrays, for lanes, turns, links, signals and
 * detectors, plus a maximum value that only rises. Each list is seeded with initialCount arrays at
 * construction. Reset empties all five lists without seeding them again and leaves the maximum
 * unchanged, so afterwards each list holds zero arrays, not initialCount.
 */
using System.Collections.Generic;

public sealed class FlagCollection : ResettableBase
{
    /// <summary>
    /// Static, so every instance seeds the same number of arrays, and GetInitialCount reports this
    /// shared value.
    /// </summary>
    private static int initialCount = 10;

    private int maxValue;
    private List<bool[]> laneFlags;
    private List<bool[]> turnFlags;
    private List<bool[]> linkFlags;
    private List<bool[]> signalFlags;
    private List<bool[]> detectorFlags;

    /// <summary>
    /// The lists are assigned before seeding because the loop reaches them through the getters.
    /// Each list gets initialCount (10) separate all-false arrays of 16.
    /// </summary>
    public FlagCollection()
    {
        SetLaneFlags(new List<bool[]>());
        SetTurnFlags(new List<bool[]>());
        SetLinkFlags(new List<bool[]>());
        SetSignalFlags(new List<bool[]>());
        SetDetectorFlags(new List<bool[]>());
        for (int i = 0; i < initialCount; i++)
        {
            GetLaneFlags().Add(new bool[16]);
            GetTurnFlags().Add(new bool[16]);
            GetLinkFlags().Add(new bool[16]);
            GetSignalFlags().Add(new bool[16]);
            GetDetectorFlags().Add(new bool[16]);
        }
        maxValue = 0;
    }

    public List<bool[]> GetLaneFlags()
    {
        return laneFlags;
    }

    internal void SetLaneFlags(List<bool[]> value)
    {
        laneFlags = value;
    }

    public List<bool[]> GetTurnFlags()
    {
        return turnFlags;
    }

    internal void SetTurnFlags(List<bool[]> value)
    {
        turnFlags = value;
    }

    public List<bool[]> GetLinkFlags()
    {
        return linkFlags;
    }

    internal void SetLinkFlags(List<bool[]> value)
    {
        linkFlags = value;
    }

    public List<bool[]> GetSignalFlags()
    {
        return signalFlags;
    }

    internal void SetSignalFlags(List<bool[]> value)
    {
        signalFlags = value;
    }

    public List<bool[]> GetDetectorFlags()
    {
        return detectorFlags;
    }

    internal void SetDetectorFlags(List<bool[]> value)
    {
        detectorFlags = value;
    }

    public int GetInitialCount()
    {
        return initialCount;
    }

    public void SetMaxValue(int value)
    {
        // Keeps the largest value seen. Starting from 5, SetMaxValue(3) leaves 5 and
        // SetMaxValue(8) raises it to 8.
        if (value > maxValue)
            maxValue = value;
    }

    public int GetMaxValue()
    {
        return maxValue;
    }

    /// <summary>
    /// After this, GetInitialCount still reports the seeding size even though every list is empty.
    /// </summary>
    internal override void Reset()
    {
        GetLaneFlags().Clear();
        GetTurnFlags().Clear();
        GetLinkFlags().Clear();
        GetDetectorFlags().Clear();
        GetSignalFlags().Clear();
    }
}
