/*
 * Holds sixteen slots as parallel arrays, one per field, where the same index means the same slot
 * in every array. The constructor sizes each array to sixteen and fills labels with empty strings;
 * setters swap in whole arrays and getters hand out the live ones. The lookup helpers report
 * 1-based slot positions, which GetIdAt turns back into stored IDs.
 */
using System;

public sealed partial class SlotTable
{
    /// <summary>
    /// After Initialize, entries are null rather than the empty strings set by the constructor.
    /// </summary>
    private string[] Labels;

    private int[] Ids;

    private double[] StartTimes;

    private double[] EndTimes;

    private double[] Lengths;

    private double[] Arrivals;

    private double[] Departures;

    private int[] Counts;

    private double[] Speeds;

    private double[] Weights;

    private bool[] ActiveFlags;

    private bool[] OpenFlags;

    private bool[] ClosedFlags;

    private bool[] ReadyFlags;

    private bool[] HiddenFlags;

    private bool[] DoneFlags;

    private bool[] CheckedFlags;

    private int[] GroupIds;

    public SlotTable()
    {
        Labels = new string[16];
        for (var i = 0; i < Labels.Length; i++)
        {
            Labels[i] = string.Empty;
        }

        Ids = new int[16];
        StartTimes = new double[16];
        EndTimes = new double[16];
        Lengths = new double[16];
        Arrivals = new double[16];
        Departures = new double[16];
        Counts = new int[16];
        Speeds = new double[16];
        Weights = new double[16];
        ActiveFlags = new bool[16];
        OpenFlags = new bool[16];
        ClosedFlags = new bool[16];
        ReadyFlags = new bool[16];
        HiddenFlags = new bool[16];
        DoneFlags = new bool[16];
        CheckedFlags = new bool[16];
        GroupIds = new int[16];
        InitFlagRows();
    }

    /// <summary>
    /// The array is stored without copying or a length check; FindIdIndex and GetIdAt read sixteen
    /// entries and throw on shorter arrays.
    /// </summary>
    internal void SetIds(int[] a)

    {
        Ids = a;
    }

    /// <summary>
    /// Returns the stored array itself, so writes by the caller change the table.
    /// </summary>
    public int[] GetIds()

    {
        return Ids;
    }

    internal void SetLabels(string[] a)

    {
        Labels = a;
    }

    public string[] GetLabels()

    {
        return Labels;
    }

    internal void SetStartTimes(double[] a)

    {
        StartTimes = a;
    }

    public double[] GetStartTimes()

    {
        return StartTimes;
    }

    internal void SetEndTimes(double[] a)

    {
        EndTimes = a;
    }

    public double[] GetEndTimes()

    {
        return EndTimes;
    }

    internal void SetLengths(double[] a)

    {
        Lengths = a;
    }

    public double[] GetLengths()

    {
        return Lengths;
    }

    internal void SetArrivals(double[] a)

    {
        Arrivals = a;
    }

    public double[] GetArrivals()

    {
        return Arrivals;
    }

    internal void SetDepartures(double[] a)

    {
        Departures = a;
    }

    public double[] GetDepartures()

    {
        return Departures;
    }

    internal void SetCounts(int[] a)

    {
        Counts = a;
    }

    public int[] GetCounts()

    {
        return Counts;
    }

    internal void SetSpeeds(double[] a)

    {
        Speeds = a;
    }

    public double[] GetSpeeds()

    {
        return Speeds;
    }

    internal void SetWeights(double[] a)

    {
        Weights = a;
    }

    public double[] GetWeights()

    {
        return Weights;
    }

    internal void SetActiveFlags(bool[] a)

    {
        ActiveFlags = a;
    }

    public bool[] GetActiveFlags()

    {
        return ActiveFlags;
    }

    internal void SetOpenFlags(bool[] a)

    {
        OpenFlags = a;
    }

    public bool[] GetOpenFlags()

    {
        return OpenFlags;
    }

    internal void SetClosedFlags(bool[] a)

    {
        ClosedFlags = a;
    }

    public bool[] GetClosedFlags()

    {
        return ClosedFlags;
    }

    internal void SetReadyFlags(bool[] a)

    {
        ReadyFlags = a;
    }

    public bool[] GetReadyFlags()

    {
        return ReadyFlags;
    }

    internal void SetHiddenFlags(bool[] a)

    {
        HiddenFlags = a;
    }

    public bool[] GetHiddenFlags()

    {
        return HiddenFlags;
    }

    internal void SetCheckedFlags(bool[] a)

    {
        CheckedFlags = a;
    }

    public bool[] GetCheckedFlags()

    {
        return CheckedFlags;
    }

    internal void SetDoneFlags(bool[] a)

    {
        DoneFlags = a;
    }

    public bool[] GetDoneFlags()

    {
        return DoneFlags;
    }

    internal void SetGroupIds(int[] a)

    {
        GroupIds = a;
    }

    public int[] GetGroupIds()

    {
        return GroupIds;
    }

    /// <summary>
    /// Arrays are cleared in place, keeping their lengths, so arrays already handed out by getters
    /// see the zeroes too.
    /// </summary>
    internal override void Initialize()
    {
        Array.Clear(Ids, 0, Ids.Length);
        Array.Clear(Labels, 0, Labels.Length);
        Array.Clear(StartTimes, 0, StartTimes.Length);
        Array.Clear(EndTimes, 0, EndTimes.Length);
        Array.Clear(Lengths, 0, Lengths.Length);
        Array.Clear(Arrivals, 0, Arrivals.Length);
        Array.Clear(Departures, 0, Departures.Length);
        Array.Clear(Counts, 0, Counts.Length);
        Array.Clear(Speeds, 0, Speeds.Length);
        Array.Clear(Weights, 0, Weights.Length);
        Array.Clear(ActiveFlags, 0, ActiveFlags.Length);
        Array.Clear(OpenFlags, 0, OpenFlags.Length);
        Array.Clear(ClosedFlags, 0, ClosedFlags.Length);
        Array.Clear(ReadyFlags, 0, ReadyFlags.Length);
        Array.Clear(HiddenFlags, 0, HiddenFlags.Length);
        Array.Clear(DoneFlags, 0, DoneFlags.Length);
        Array.Clear(CheckedFlags, 0, CheckedFlags.Length);
        Array.Clear(GroupIds, 0, GroupIds.Length);
    }


    /// <summary>
    ///     Find the index of movable number
    /// </summary>
    public int FindIdIndex(int movableNumber)
    {
        // Zero marks an empty slot, so searching for 0 returns -1; a match returns the 1-based
        // position, for example Ids[2] equal to 7 makes FindIdIndex(7) return 3.
        for (var i = 0; i < 16; i++)
        {
            var a = Ids[i];
            if (a == movableNumber && a != 0)
            {
                return i + 1;
            }
        }

        return -1;
    }


    /// <summary>
    ///     Find the index of count
    /// </summary>
    public int FindCountIndex(int count)
    {
        // Same rule as FindIdIndex: zero never matches and the first match wins.
        for (var i = 0; i < 16; i++)
        {
            var a = Counts[i];
            if (a == count && a != 0)
            {
                return i + 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Only strictly positive IDs count, and the loop covers the whole array rather than a fixed
    /// sixteen.
    /// </summary>
    public int CountPositiveIds()
    {
        var count = 0;
        foreach (var item in GetIds())
        {
            if (item > 0)
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// num is a 0-based index, unlike the 1-based positions returned by the finders; an index
    /// outside either array throws.
    /// </summary>
    public double GetArrivalPlusDeparture(int num)
    {
        return GetArrivals()[num] + GetDepartures()[num];
    }

    /// <summary>
    ///     Get the movable number based on selected index
    /// </summary>
    public int GetIdAt(int result)
    {
        // Positions 1 to 16 map to Ids[0] to Ids[15], and 17 to 32 wrap onto the same slots, so 19
        // gives (18 % 16) = 2 and Ids[2]; zero, negatives and values above 32 give 0, which also
        // covers the -1 from a failed FindIdIndex.
        return result > 0 && result <= 32 ? GetIds()[(result - 1) % 16] : 0;
    }
}
