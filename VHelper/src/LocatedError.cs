/*
 * One grouped run error: its two key parts and the distance along the link where it occurred.
 */
internal sealed class LocatedError<T0, T1, T2>
{
    private readonly T0 first;

    private readonly T1 second;

    private readonly T2 distance;

    public LocatedError(T0 first, T1 second, T2 distance)
    {
        this.first = first;
        this.second = second;
        this.distance = distance;
    }

    public T0 First => first;

    public T1 Second => second;

    public T2 Distance => distance;
}
