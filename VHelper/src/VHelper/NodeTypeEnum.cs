namespace VHelper
{
    /// <summary>
    /// Values of SynchroNode.NodeType that the flow calculation tells apart.
    /// </summary>
    internal enum NodeTypeEnum
    {
        RegularNode = 0,
        Split = 2,
        Merge = 3,
        Diverge = 4
    }
}
