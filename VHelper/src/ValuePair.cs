/*
 * Immutable left and right pair compared by value through the default comparers of both types, fit
 * for use as keys in dictionaries and sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class ValuePair<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 left;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 right;

    [DebuggerHidden]
    public ValuePair(T0 left, T1 right)
    {
        this.left = left;
        this.right = right;
    }

    public T0 GetLeft()
    {
        return left;
    }

    public T1 GetRight()
    {
        return right;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        return this == obj || (obj is ValuePair<T0, T1> other && EqualityComparer<T0>.Default.Equals(left, other.left) && EqualityComparer<T1>.Default.Equals(right, other.right));
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The left hash is offset by a constant and multiplied before the right hash is added, so
        // swapping left and right usually changes the hash; overflow wraps in the default
        // unchecked context.
        return (-1599106276 + EqualityComparer<T0>.Default.GetHashCode(left)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(right);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return string.Format(RuntimeGuard.Lookup(1924539810), left, right);
    }
}
