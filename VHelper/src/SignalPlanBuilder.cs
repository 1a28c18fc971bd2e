/*
 * Collects a signal controller's timing configuration into flat lists of phase, overlap, detector,
 * preemption, transit, sequence and pattern-schedule objects. Create picks a loader from the
 * controller's SignalType and the runtime type of the hardware interface, and Load(GridCellIndex)
 * walks the controller's fixed-size slot tables. For each slot it creates an RBC object, and
 * RbcControllerMapper fills it in before it is appended. The lists start empty and only grow
 * during a load, so a builder whose controller type or interface type does not match is returned
 * with every list empty.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed partial class SignalPlanBuilder
{
    /// <summary>
    /// Set to controller.GlobalSettings() at the end of Load(GridCellIndex), or to the ring-barrier
    /// file's global values by Load(VisualSource); it stays null on a
    /// builder that was never loaded.
    /// </summary>
    internal object patternSource;
    internal readonly List<RBCPhase> Phases = new List<RBCPhase>();
    internal readonly List<RBCOverlapPhase> OverlapPhases = new List<RBCOverlapPhase>();
    internal readonly List<RBCVehDetector> VehicleDetectors = new List<RBCVehDetector>();
    internal readonly List<RBCPedDetector> PedestrianDetectors = new List<RBCPedDetector>();
    internal readonly List<RBCQueueDetector> QueueDetectors = new List<RBCQueueDetector>();
    internal readonly List<RBCSCCommunication> ScCommunications = new List<RBCSCCommunication>();
    internal readonly List<RBCPreempt> Preempts = new List<RBCPreempt>();
    internal readonly List<RBCTransitGlobal> TransitGlobals = new List<RBCTransitGlobal>();
    internal readonly List<RBCTransitSG> TransitSignalGroups = new List<RBCTransitSG>();
    internal readonly List<RBCTransitDetector> TransitDetectors = new List<RBCTransitDetector>();
    internal readonly List<RBCPatternSchedule> PatternSchedules = new List<RBCPatternSchedule>();
    /// <summary>
    /// Unlike the other lists this field is not readonly, so the list reference itself can be
    /// swapped after construction.
    /// </summary>
    internal List<RBCSequence> Sequences = new List<RBCSequence>();
    /// <summary>
    /// One slot per timing pattern: pattern n (1 to 8) is stored at index n - 1. The slots stay
    /// null until a load fills them.
    /// </summary>
    internal readonly object[] signalValues = new object[8];

    public SignalPlanBuilder()
    {
    }

    /// <summary>
    /// Always returns a new builder and never null. A ring-barrier controller is loaded only from a
    /// VisualSource, and an RBC or legacy ring-barrier controller only from a GridCellIndex.
    /// Any other combination leaves the builder unloaded.
    /// </summary>
    internal static SignalPlanBuilder Create(VISSIMSignalController controller, object hardwareInterface) // controller, hardwareInterface
    {
        var viewModel = new SignalPlanBuilder();

        if (controller.SignalType == VISSIMSignalControllerType.RINGBARRIERCONTROLLER)
        {
            if (hardwareInterface is VisualSource prbc)
                viewModel.Load(prbc);
        }
        else if (controller.SignalType == VISSIMSignalControllerType.RBC
              || controller.SignalType == VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER)
        {
            if (hardwareInterface is GridCellIndex bridge)
                viewModel.Load(bridge);
        }

        return viewModel;
    }

    /// <summary>
    /// Turns a null sequence into an empty one, so callers can enumerate the result without a null
    /// check.
    /// </summary>
    private static IEnumerable<T> Nz<T>(IEnumerable<T> value) // value
    {
        return value ?? Enumerable.Empty<T>();
    }

    /// <summary>
    /// Reads the legacy controller's slot tables (moved aside in SignalPlanBuilder.Aside.cs: the
    /// legacy mapper reads tables that stand nowhere); without it a GridCellIndex builder stays
    /// empty.
    /// </summary>
    partial void Load(GridCellIndex controller);
}
