/// <summary>
/// Pairs a 64-bit position, read and written through methods, with an int volume property; neither
/// value is checked when set.
/// </summary>
public sealed class VolumeRecord
{
    private long _Position;

    private int _Volume;

    public long GetPosition()
    {
        return this._Position;
    }

    public void SetPosition(long value)
    {
        this._Position= value;
    }

    public int Volume
    {
        get
        {
            return this._Volume;
        }

        set
        {
            this._Volume= value;
        }
    }
}
