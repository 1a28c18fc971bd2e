/*
 * An immutable pair of a key and a number, such as a zone ID and its position in the zone list.
 */
internal sealed class ZoneIndexKey<T0, T1>
{
    private readonly T0 sortKey;

    private readonly T1 displayNumber;

    public ZoneIndexKey(T0 sortKey, T1 displayNumber)
    {
        this.sortKey = sortKey;
        this.displayNumber = displayNumber;
    }

    public T0 SortKey => sortKey;

    public T1 DisplayNumber => displayNumber;
}
