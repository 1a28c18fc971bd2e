/// <summary>
/// Immutable record of a ring number with start and end values, set once by the internal
/// constructor and only read afterwards.
/// </summary>
public sealed class RingBand
{
    private readonly int _Ring;
    private readonly int _Start;
    private readonly int _End;

    internal RingBand(int ring, int start, int end)
    {
        _Ring = ring;
        _Start = start;
        _End = end;
    }

    public int Ring => _Ring;

    public int Start()
    {
        return _Start;
    }

    public int End()
    {
        return _End;
    }
}
