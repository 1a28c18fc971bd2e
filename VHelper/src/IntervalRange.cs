/*
 * Stores a start and a finish value exactly as given at construction, without comparing them.
 * Callers fill the ValueSnapshot member list through the live list that GetMembers returns.
 */
using System.Collections.Generic;

internal sealed class IntervalRange
{
    private readonly double startValue;

    private readonly double finishValue;

    private readonly List<ValueSnapshot> members = new List<ValueSnapshot>();

    internal IntervalRange(double start, double finish)
    {
        startValue = start;
        finishValue = finish;
    }

    internal double GetStart()
    {
        return startValue;
    }

    internal double GetFinish()
    {
        return finishValue;
    }

    internal List<ValueSnapshot> GetMembers()
    {
        return members;
    }
}
