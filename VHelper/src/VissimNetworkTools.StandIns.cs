/*
 * Stand-in for the behaviour-id filter moved aside in VissimNetworkTools.Aside.cs. Until its body is
 * supplied, GetDrivingBehaviorIds gives no ids, so the capacity run has no behaviour to measure.
 * When VissimNetworkTools.Aside.cs builds, this file goes.
 */
using System;
using VHelper;

internal static partial class VissimNetworkTools
{
    internal static int[] GetDrivingBehaviorIds(VISSIMNetwork a)
    {
        int[] ids = Array.Empty<int>();
        CollectDrivingBehaviorIds(a, ref ids);
        return ids;
    }

    static partial void CollectDrivingBehaviorIds(VISSIMNetwork a, ref int[] ids);
}
