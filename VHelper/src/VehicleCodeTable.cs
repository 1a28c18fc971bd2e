/*
 * Builds a fixed table of vehicle codes in three runs of ten, plus five ten-slot groups left at
 * zero and sixteen selection flags that start false. The getters return the live arrays, so
 * callers change the table in place, and only the internal setters can swap in other arrays.
 * VehicleCodes is a flat public list filled once by the constructor. It holds copies of the int
 * values, so later array edits do not change it.
 */
using System.Collections.Generic;

public sealed class VehicleCodeTable : ResettableBase
{
    public List<int> VehicleCodes;

    private int[] firstGroup;

    private int[] secondGroup;

    private int[] thirdGroup;

    private int[] reservedGroup1;

    private int[] reservedGroup2;

    private int[] reservedGroup3;

    private int[] reservedGroup4;

    private int[] reservedGroup5;

    private bool[] selectionFlags;

    public VehicleCodeTable()
    {
        SetReservedGroup1(new int[10]);
        SetFirstGroup(new int[10]);
        SetSecondGroup(new int[10]);
        SetThirdGroup(new int[10]);
        SetReservedGroup2(new int[10]);
        SetReservedGroup3(new int[10]);
        SetReservedGroup4(new int[10]);
        SetReservedGroup5(new int[10]);
        SetSelectionFlags(new bool[16]);
        VehicleCodes = new List<int>();
        // The loop length comes from the second group, so the first and third groups must be at
        // least as long. All three have ten slots here.
        for (int i = 0; i < GetSecondGroup().Length; i++)
        {
            // Slot i gets 401+i, 411+i and 421+i, so the groups hold 401–410, 411–420 and 421–430.
            GetFirstGroup()[i] = 401 + i;
            GetSecondGroup()[i] = 411 + i;
            GetThirdGroup()[i] = 421 + i;
            // Codes are added one slot at a time rather than one group at a time: 401, 411, 421,
            // 402, 412, 422 and so on, 30 entries in all.
            VehicleCodes.Add(GetFirstGroup()[i]);
            VehicleCodes.Add(GetSecondGroup()[i]);
            VehicleCodes.Add(GetThirdGroup()[i]);
        }
    }

    public int[] GetFirstGroup()
    {
        return firstGroup;
    }

    internal void SetFirstGroup(int[] value)
    {
        firstGroup = value;
    }

    public int[] GetSecondGroup()
    {
        return secondGroup;
    }

    internal void SetSecondGroup(int[] value)
    {
        secondGroup = value;
    }

    public int[] GetThirdGroup()
    {
        return thirdGroup;
    }

    internal void SetThirdGroup(int[] value)
    {
        thirdGroup = value;
    }

    public int[] GetReservedGroup1()
    {
        return reservedGroup1;
    }

    internal void SetReservedGroup1(int[] value)
    {
        reservedGroup1 = value;
    }

    public int[] GetReservedGroup2()
    {
        return reservedGroup2;
    }

    internal void SetReservedGroup2(int[] value)
    {
        reservedGroup2 = value;
    }

    public int[] GetReservedGroup3()
    {
        return reservedGroup3;
    }

    internal void SetReservedGroup3(int[] value)
    {
        reservedGroup3 = value;
    }

    public int[] GetReservedGroup4()
    {
        return reservedGroup4;
    }

    internal void SetReservedGroup4(int[] value)
    {
        reservedGroup4 = value;
    }

    public int[] GetReservedGroup5()
    {
        return reservedGroup5;
    }

    internal void SetReservedGroup5(int[] value)
    {
        reservedGroup5 = value;
    }

    public bool[] GetSelectionFlags()
    {
        return selectionFlags;
    }

    internal void SetSelectionFlags(bool[] value)
    {
        selectionFlags = value;
    }
}
