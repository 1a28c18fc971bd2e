/*
 * An immutable (node, link, time) triple that groups queue-counter records; equal parts give equal
 * keys.
 */
using System.Collections.Generic;

internal sealed class NodeLinkTimeKey<T0, T1, T2>
{
    private readonly T0 node;

    private readonly T1 link;

    private readonly T2 time;

    public NodeLinkTimeKey(T0 node, T1 link, T2 time)
    {
        this.node = node;
        this.link = link;
        this.time = time;
    }

    public T0 Node => node;

    public T1 Link => link;

    public T2 Time => time;

    public override bool Equals(object obj)
    {
        NodeLinkTimeKey<T0, T1, T2> other = obj as NodeLinkTimeKey<T0, T1, T2>;
        return other != null && EqualityComparer<T0>.Default.Equals(node, other.node) && EqualityComparer<T1>.Default.Equals(link, other.link) && EqualityComparer<T2>.Default.Equals(time, other.time);
    }

    public override int GetHashCode()
    {
        return ((954492082 + EqualityComparer<T0>.Default.GetHashCode(node)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(link)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(time);
    }
}
