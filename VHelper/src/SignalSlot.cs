/// <summary>
/// Immutable value built only through its three factory methods. A group or index of -1 means it is
/// absent, and only ForGroup sets a non-zero offset. default(SignalSlot) has group 0, so HasGroup
/// is true for it.
/// </summary>
internal struct SignalSlot
{
    private readonly int group;

    private readonly int index;

    private readonly int offset;

    private SignalSlot(int group, int index, int offset)
    {
        this.group = group;
        this.index = index;
        this.offset = offset;
    }

    public int GetGroup()
    {
        return group;
    }

    public int GetIndex()
    {
        return index;
    }

    public int GetOffset()
    {
        return offset;
    }

    public bool HasGroup()
    {
        return GetGroup() >= 0;
    }

    public static SignalSlot None()
    {
        return new SignalSlot(-1, -1, 0);
    }

    public static SignalSlot ForIndex(int index)
    {
        return new SignalSlot(-1, index, 0);
    }

    public static SignalSlot ForGroup(int group, int offset)
    {
        return new SignalSlot(group, -1, offset);
    }

    /// <summary>
    /// A place in a link's evaluation: the start of the evaluated segment (-1 when the link's own
    /// values are meant) and the lane (0 for the whole link). The segment goes in the group, so
    /// HasGroup tells whether simulation results are read, and the lane in the offset.
    /// </summary>
    public static SignalSlot FromPosition(int segmentStart, int laneId)
    {
        return new SignalSlot(segmentStart, -1, laneId);
    }

    public int GetIntervalIndex()
    {
        return GetGroup();
    }

    public int GetClassKey()
    {
        return GetOffset();
    }

    public bool UsesSimulationResults()
    {
        return HasGroup();
    }
}
