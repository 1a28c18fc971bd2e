/*
 * The signal-group copies of RbcControllerMapper: a ring-barrier controller's vehicle and
 * pedestrian signal groups written onto a phase row.
 */
using VHelper;

public static partial class RbcControllerMapper
{
    /// <summary>
    /// Times are divided by ten. Yellow takes the Yellow value when it is positive and otherwise
    /// falls back to Amber. When both are zero or negative, p.Yellow keeps whatever it had before.
    /// </summary>
    public static void ApplyVehicleSignalGroup(RBCPhase p, VehicleSignalGroup item)
    {
        p.IsDualEntry = item.DualEntry;
        p.Number = item.ID;
        p.Max1 = item.MaxGreen1 / 10.0;
        p.Max2 = item.MaxGreen2 / 10.0;
        p.Max3 = item.MaxGreen3 / 10.0;
        p.IsMaxRecalls = item.MaxRecall;
        p.MinGreen = item.MinGreen / 10.0;
        p.IsMinRecalls = item.MinRecall;
        p.SGName = item.Name;
        p.RedClearance = item.RedClearance / 10.0;
        p.IsStartUp = item.StartUp;
        p.VehExtension = item.VehExtension / 10.0;
        if (item.Yellow > 0)
        {
            p.Yellow = item.Yellow / 10.0;
            return;
        }

        if (item.Amber > 0)
        {
            p.Yellow = item.Amber / 10.0;
        }
    }

    /// <summary>
    /// The pedestrian ID written here becomes the key that BuildRbcPhases uses to match pedestrian
    /// pattern entries.
    /// </summary>
    public static void ApplyPedSignalGroup(RBCPhase p, PedestrianSignalGroup item)
    {
        p.FDW = item.FlashingDontWalk / 10.0;
        p.PedSGNumber = item.ID;
        p.IsPedRecalls = item.PedRecall;
        p.Walk = item.Walk / 10.0;
    }
}
