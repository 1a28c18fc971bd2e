/*
 * An immutable pair key of two parts (the corridor editor counts distinct routing decisions by their
 * kind and number with it); equal parts give equal keys.
 */
using System.Collections.Generic;

internal sealed class PairKey<T0, T1>
{
    private readonly T0 first;

    private readonly T1 second;

    public PairKey(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 First => first;

    public T1 Second => second;

    public override bool Equals(object obj)
    {
        PairKey<T0, T1> other = obj as PairKey<T0, T1>;
        return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
    }

    public override int GetHashCode()
    {
        return (954492082 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }
}
