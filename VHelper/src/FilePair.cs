/*
 * An immutable pair of a source file and the destination it is copied to.
 */
internal sealed class FilePair<T0, T1>
{
    private readonly T0 source;

    private readonly T1 destination;

    public FilePair(T0 source, T1 destination)
    {
        this.source = source;
        this.destination = destination;
    }

    public T0 Source => source;

    public T1 Destination()
    {
        return destination;
    }
}
