/// <summary>
/// Immutable record of an index, a weight and an arbitrary payload object, all set once in the
/// constructor and read back through getters.
/// </summary>
internal sealed class ValueSnapshot
{
    private readonly int index;
    private readonly double weight;
    private readonly object payload;

    internal ValueSnapshot(int index, double weight, object payload)
    {
        this.index = index;
        this.weight = weight;
        this.payload = payload;
    }

    internal int GetIndex()
    {
        return index;
    }

    internal double GetWeight()
    {
        return weight;
    }

    internal object GetPayload()
    {
        return payload;
    }
}
