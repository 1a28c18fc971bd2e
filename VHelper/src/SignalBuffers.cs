/*
 * Ten per-detector-station slots read from a controller save file: the offset flag, the start,
 * end and middle IDs, the speed, volume and occupancy settings, the count and the active flag.
 */
public sealed class SignalBuffers : ComponentBase
{
    private int[] _offsets;
    private int[] _startIds;
    private int[] _endIds;
    private int[] _middleIds;
    private int[] _speeds;
    private int[] _volumes;
    private int[] _occupancies;
    private int[] _counts;
    private bool[] _active;

    public SignalBuffers()
    {
        _offsets = new int[10];
        _startIds = new int[10];
        _endIds = new int[10];
        _middleIds = new int[10];
        _speeds = new int[10];
        _volumes = new int[10];
        _occupancies = new int[10];
        _counts = new int[10];
        _active = new bool[10];
    }

    public int[] GetOffsets()
    {
        return _offsets;
    }

    public int[] GetStartIds()
    {
        return _startIds;
    }

    public int[] GetEndIds()
    {
        return _endIds;
    }

    public int[] GetMiddleIds()
    {
        return _middleIds;
    }

    public int[] GetSpeeds()
    {
        return _speeds;
    }

    public int[] GetVolumes()
    {
        return _volumes;
    }

    public int[] GetOccupancies()
    {
        return _occupancies;
    }

    public int[] GetCounts()
    {
        return _counts;
    }

    public bool[] GetActive()
    {
        return _active;
    }
}
