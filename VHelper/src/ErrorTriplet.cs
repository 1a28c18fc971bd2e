/*
 * One grouped run error: its text and two values summarised over the group.
 */
internal sealed class ErrorTriplet<T0, T1, T2>
{
    private readonly T0 error;

    private readonly T1 first;

    private readonly T2 second;

    public ErrorTriplet(T0 error, T1 first, T2 second)
    {
        this.error = error;
        this.first = first;
        this.second = second;
    }

    public T0 Error => error;

    public T1 First => first;

    public T2 Second => second;
}
