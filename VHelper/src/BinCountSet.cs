/*
 * Holds six independent sets of integer bin counters, each set starting as sixteen zeros.
 */
using System.Diagnostics;

public sealed class BinCountSet : ResettableBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mFirstBinCounts;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mSecondBinCounts;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mThirdBinCounts;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mFourthBinCounts;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mFifthBinCounts;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] mSixthBinCounts;

    /// <summary>
    /// Each array starts with 16 zero-filled slots; the setters below can later swap in arrays of
    /// any length.
    /// </summary>
    public BinCountSet()
    {
        FirstBinCounts(new int[16]);
        SecondBinCounts(new int[16]);
        ThirdBinCounts(new int[16]);
        FourthBinCounts(new int[16]);
        FifthBinCounts(new int[16]);
        SixthBinCounts(new int[16]);
    }

    /// <summary>
    /// Each getter returns the stored array itself, so writing into it changes the counts held
    /// here.
    /// </summary>
    public int[] FirstBinCounts()
    {
        return mFirstBinCounts;
    }

    /// <summary>
    /// Replaces the array outright with no copy and no length check; the other five setters work
    /// the same way.
    /// </summary>
    internal void FirstBinCounts(int[] aCounts)
    {
        mFirstBinCounts = aCounts;
    }

    public int[] SecondBinCounts()
    {
        return mSecondBinCounts;
    }

    internal void SecondBinCounts(int[] aCounts)
    {
        mSecondBinCounts = aCounts;
    }

    public int[] ThirdBinCounts()
    {
        return mThirdBinCounts;
    }

    internal void ThirdBinCounts(int[] aCounts)
    {
        mThirdBinCounts = aCounts;
    }

    public int[] FourthBinCounts()
    {
        return mFourthBinCounts;
    }

    internal void FourthBinCounts(int[] aCounts)
    {
        mFourthBinCounts = aCounts;
    }

    public int[] FifthBinCounts()
    {
        return mFifthBinCounts;
    }

    internal void FifthBinCounts(int[] aCounts)
    {
        mFifthBinCounts = aCounts;
    }

    public int[] SixthBinCounts()
    {
        return mSixthBinCounts;
    }

    internal void SixthBinCounts(int[] aCounts)
    {
        mSixthBinCounts = aCounts;
    }
}
