/*
 * An immutable pair of two parts that groups run-error messages; equal parts give equal keys.
 */
using System.Collections.Generic;

internal sealed class ErrorKey<T0, T1>
{
    private readonly T0 first;

    private readonly T1 second;

    public ErrorKey(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 First => first;

    public T1 Second => second;

    public override bool Equals(object obj)
    {
        ErrorKey<T0, T1> other = obj as ErrorKey<T0, T1>;
        return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
    }

    public override int GetHashCode()
    {
        return (954492082 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }
}
