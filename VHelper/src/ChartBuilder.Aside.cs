/*
 * Part of the timing chart moved aside unchanged, out of the build (ChartBuilder.cs calls it
 * through a partial-method stand-in): the bars of the legacy ring-sequence grid. It fills each bar
 * through RbcControllerMapper.ApplyLegacyPhaseBasics, which reads controller tables (tsa, asez,
 * ...) that stand nowhere, and reads RingSequence, BarrierFlags, PhaseCount and Splits, which
 * stand nowhere on the legacy controller model either.
 */
using VHelper;

public sealed partial class ChartBuilder
{
    partial void BuildStripesFromGrid(
        GridCellIndex controller,
        int mode)
    {
        // Scans four rings of sixteen sequence slots; barrierIndex restarts at 0 for every ring,
        // so each ring counts barriers on its own.
        for (int ringIndex = 0; ringIndex < 4; ringIndex++)
        {
            int barrierIndex = 0;

            for (int phase16Index = 0; phase16Index < 16; phase16Index++)
            {
                // Sequence entries are 1-based phase numbers, so subtracting 1 gives an index into
                // the 16-entry phase arrays; an entry of 0 becomes -1 and is skipped.
                int raw = controller.Signals().RingSequence()[ringIndex, phase16Index] - 1;

                if (raw >= 0 && raw < 16 && controller.Discharge().PhaseCount()[raw] > 0)
                {
                    RBCPhase role = new RBCPhase();
                    RbcControllerMapper.ApplyLegacyPhaseBasics(role, controller, raw);

                    // Mode 0 uses the phase's own Max1 plus yellow plus red clearance; any other
                    // mode reads that pattern's split for the phase.
                    double dll = mode == 0
                        ? role.Max1 + role.Yellow + role.RedClearance
                        : ReadKShiftStripeWhiteTime(controller, mode, raw);
                    AddInterval(
                        ringIndex,
                        barrierIndex,
                        role,
                        dll);
                }

                // The barrier flag is checked for every slot, including empty or skipped ones, so
                // later phases in the ring move to the next barrier.
                if (controller.Signals().BarrierFlags()[phase16Index])
                {
                    barrierIndex++;
                }
            }
        }
    }

    private static double ReadKShiftStripeWhiteTime(
        GridCellIndex controller,
        int mode,
        int rawOne)
    {
        // Only patterns 1 to 8 are read; any other mode yields 0, and AddInterval then drops the
        // phase.
        return mode >= 1 && mode <= 8
            ? controller.GetPattern(mode).Splits()[rawOne]
            : 0;
    }
}
