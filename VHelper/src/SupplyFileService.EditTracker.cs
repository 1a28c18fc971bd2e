/*
 * Moved unchanged out of SupplyFileService.RelocateSupplies: NetworkStateTracker has no MarkChanged
 * taking an id, and several of its members (the signal-control cache's ScheduleRemove, AddItem,
 * InvalidateIds, RemoveId) could stand for it. Out of the build; the declaration in
 * SupplyFileService.cs keeps RelocateSupplies working without it.
 */
using VHelper;

internal static partial class SupplyFileService
{
    static partial void MarkControllerChanged(VISSIMNetwork liveNetwork, SignalControlInfo redirectItem)
    {
            liveNetwork.GetEditTracker().MarkChanged(redirectItem.SignalController.ID);
    }
}
