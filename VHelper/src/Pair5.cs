/*
 * Immutable two-value pair whose equality and hash code come from both values through their
 * default comparers, so pairs with equal contents can act as dictionary keys or set members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair5<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public Pair5(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 GetFirst()
    {
        return first;
    }

    public T1 GetSecond()
    {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // A reference match returns true at once; otherwise obj must be the same closed generic
        // type, so a null obj or a pair with other type arguments is never equal.
        return this == obj || (obj is Pair5<T0, T1> other && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second));
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (-1559546251 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return string.Format(RuntimeGuard.Lookup(1924539184), first, second);
    }
}
