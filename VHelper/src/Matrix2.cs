/*
 * Eight ramp-meter slots read from a controller save file: two 16-phase masks and two values per
 * meter. The mask lists start empty and are filled in meter order.
 */
using System.Collections.Generic;

public sealed class Matrix2 : ComponentBase
{
    private readonly List<bool[]> _firstMasks;
    private readonly List<bool[]> _secondMasks;
    private readonly int[] _firstValues;
    private readonly int[] _secondValues;

    public Matrix2()
    {
        _firstMasks = new List<bool[]>();
        _secondMasks = new List<bool[]>();
        _firstValues = new int[8];
        _secondValues = new int[8];
    }

    public List<bool[]> GetFirstMasks()
    {
        return _firstMasks;
    }

    public List<bool[]> GetSecondMasks()
    {
        return _secondMasks;
    }

    public int[] GetFirstValues()
    {
        return _firstValues;
    }

    public int[] GetSecondValues()
    {
        return _secondValues;
    }
}
