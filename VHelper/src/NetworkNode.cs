/*
 * The vertex of the assignment graph (TrafficAssignment, DynamicUserEquilibrium): a node id with a
 * location, a distance and a flag. It stood beside the corridor demand helpers under the corridor
 * zone's class name.
 */
using System;

/// <summary>
/// Holds a link id with a point, a distance and a settable flag. Equality and hashing use only ID,
/// while ordering uses only Distance, so two nodes at the same distance compare as 0 even when
/// their ids differ.
/// </summary>
public sealed class NetworkNode : IComparable<NetworkNode>
{
    private bool _flag = false;

    public NetworkNode() { }

    public NetworkNode(long a)
    {
        ID = a;
    }

    public long ID { get; set; }

    public System.Windows.Point Location { get; set; }

    public double Distance { get; set; }

    public bool GetFlag()
    {
        return _flag;
    }

    public void SetFlag(bool value)
    {
        _flag = value;
    }

    public override bool Equals(object obj)
    {
        NetworkNode b;

        if (obj == null)
        {
            return false;
        }

        b = obj as NetworkNode;

        if (b == null)
        {
            return false;
        }
        else
        {
            return ID == b.ID;
        }
    }

    public override int GetHashCode()
    {
        var id = ID;
        return id.GetHashCode();
    }

    public int CompareTo(NetworkNode other)
    {
        if (other == null)
        {
            return 1;
        }

        return Distance.CompareTo(other.Distance);
    }
}
