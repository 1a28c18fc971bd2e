/*
 * Holds six int positions, two int counts, a list of long ids and two doubles, each behind getter
 * and setter methods with no logic between them. The positions start at -1 and the counts and
 * doubles at 0, so an unset position differs from any zero-based index.
 */
using System.Collections.Generic;

internal sealed class TimingStats
{
    private int firstCount;
    private int secondCount;
    private int firstIndex = -1;
    private int secondIndex = -1;
    private int thirdIndex = -1;
    private int fourthIndex = -1;
    private int fifthIndex = -1;
    private int sixthIndex = -1;
    /// <summary>
    /// Starts as an empty List, so Ids() returns null only after SetIds(null). The list itself is
    /// returned, not a copy.
    /// </summary>
    private IList<long> ids = new List<long>();
    public TimingStats()
    {
    }

    public int FirstIndex()
    {
        return firstIndex;
    }

    public void SetFirstIndex(int value)
    {
        firstIndex = value;
    }

    public int SecondIndex()
    {
        return secondIndex;
    }

    public void SetSecondIndex(int value)
    {
        secondIndex = value;
    }

    public int ThirdIndex()
    {
        return thirdIndex;
    }

    public void SetThirdIndex(int value)
    {
        thirdIndex = value;
    }

    public int FourthIndex()
    {
        return fourthIndex;
    }

    public void SetFourthIndex(int value)
    {
        fourthIndex = value;
    }

    public int FifthIndex()
    {
        return fifthIndex;
    }

    public void SetFifthIndex(int value)
    {
        fifthIndex = value;
    }

    public int SixthIndex()
    {
        return sixthIndex;
    }

    public void SetSixthIndex(int value)
    {
        sixthIndex = value;
    }

    public int FirstCount()
    {
        return firstCount;
    }

    public void SetFirstCount(int value)
    {
        firstCount = value;
    }

    public int SecondCount()
    {
        return secondCount;
    }

    public void SetSecondCount(int value)
    {
        secondCount = value;
    }

    public IList<long> Ids()
    {
        return ids;
    }

    public void SetIds(IList<long> value)
    {
        ids = value;
    }

    /// <summary>
    /// Amount and Value use two separate backing fields, so setting one leaves the other unchanged.
    /// </summary>
    public double Amount() { return amount; }
    public void SetAmount(double value) { amount = value; }
    private double amount;

    /// <summary>
    /// In the getter, value names the field. In the setter, the implicit argument value shadows it,
    /// so this.value is needed to reach the field.
    /// </summary>
    public double Value { get => value; set => this.value = value; }
    private double value;
}
