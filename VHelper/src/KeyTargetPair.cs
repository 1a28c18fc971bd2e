/*
 * An immutable key and target pair with value equality, so two separately built pairs with equal
 * parts match as dictionary keys or set members.
 */
using System;
using System.Collections.Generic;

internal sealed class KeyTargetPair<TKey, TTarget>
{
    private readonly TKey key;

    private readonly TTarget target;

    public KeyTargetPair(TKey key, TTarget target)
    {
        this.key = key;
        this.target = target;
    }

    public TKey Key => key;

    public TTarget Target => target;

    public override bool Equals(object obj)
    {
        KeyTargetPair<TKey, TTarget> other = obj as KeyTargetPair<TKey, TTarget>;
        // With no operator overload, != compares references, so the same instance is equal
        // straight away. Null or another type gives false, and otherwise both parts are compared
        // with their default comparers.
        if (this != other)
        {
            if (other != null)
            {
                return EqualityComparer<TKey>.Default.Equals(key, other.key) && EqualityComparer<TTarget>.Default.Equals(target, other.target);
            }

            return false;
        }

        return true;
    }

    public override int GetHashCode()
    {
        // Combines the hashes of both parts, so pairs that are equal under Equals always share a
        // hash code.
        return (954492082 + EqualityComparer<TKey>.Default.GetHashCode(key)) * -1521134295 + EqualityComparer<TTarget>.Default.GetHashCode(target);
    }

    public override string ToString()
    {
        return $"({Key}, {Target})";
    }
}
