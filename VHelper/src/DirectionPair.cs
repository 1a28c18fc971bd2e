/*
 * Pairs two values immutably so the pair can serve as a dictionary or set key. Equality and
 * hashing use both components through their default comparers, so two separate pair objects with
 * equal parts match.
 */
using System.Collections.Generic;

internal sealed class DirectionPair<T0, T1>
{
    private readonly T0 _direction;
    private readonly T1 _routeId;

    public DirectionPair(T0 a, T1 b)
    {
        _direction = a;
        _routeId = b;
    }

    public T0 Direction
    {
        get
        {
            return _direction;
        }
    }

    public T1 GetSecond()
    {
        return _routeId;
    }

    public override bool Equals(object obj)
    {
        var rhsTmp = obj as DirectionPair<T0, T1>;

        return this == rhsTmp || (rhsTmp != null && EqualityComparer<T0>.Default.Equals(_direction, rhsTmp._direction) && EqualityComparer<T1>.Default.Equals(_routeId, rhsTmp._routeId));
    }

    public override int GetHashCode()
    {
        return ((-289398650 + EqualityComparer<T0>.Default.GetHashCode(_direction)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(_routeId);
    }

    public override string ToString()
    {
        // Null components are passed to the looked-up format string as null, which string.Format
        // writes as empty text.
        return string.Format(RuntimeGuard.Lookup(1924539652), (_direction != null) ? _direction.ToString() : null, (_routeId != null) ? _routeId.ToString() : null);
    }
}
