/// <summary>
/// Holds an integer level, read and written through a same-named method pair, and a double share
/// property.
/// </summary>
public sealed class ShareRecord
{
    private int level;
    private double share;

    public int Level()
    {
        return this.level;
    }

    public void Level(int value)
    {
        this.level = value;
    }

    public double Share
    {
        get { return this.share; }
        set { this.share = value; }
    }
}
