/*
 * Moved aside unchanged from VissimNetworkTools.cs: the behaviour-id filter. It tests each
 * behaviour's AffectsLatDirection through rj.rll; neither the member nor the obfuscated test stands
 * in the project under a certain name. Out of the build; VissimNetworkTools.StandIns.cs holds its
 * stand-in.
 */
using System.Linq;
using VHelper;

internal static partial class VissimNetworkTools
{
    /// <summary>
    /// Collects the IDs of behaviour types whose AffectsLatDirection value passes rj.rll, in the
    /// dictionary's enumeration order.
    /// </summary>
    internal static int[] GetDrivingBehaviorIds(VISSIMNetwork a)
    {
        return (
            (
                from kvp in a.DrivingBehaviorTypes
                where rj.rll(kvp.Value.AffectsLatDirection)
                select kvp.Value.ID
            )
        ).ToArray();
    }
}
