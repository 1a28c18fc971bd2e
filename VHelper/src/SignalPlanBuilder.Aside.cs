/*
 * Part of the signal plan builder moved aside unchanged, out of the build (SignalPlanBuilder.cs
 * calls it through a partial-method stand-in): the legacy controller's load. Every row is filled
 * by RbcControllerMapper's legacy methods (ApplyLegacy*), which read controller tables (tsa,
 * asez, xiu, ...) that stand nowhere, and it reads PhaseActivation, OlpActivation,
 * VehicleDetectorState, PedDetNumOfStates, IndividualPatternSchedule and GetPattern(n).GetData(),
 * which stand nowhere on the legacy controller model either.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed partial class SignalPlanBuilder
{
    /// <summary>
    /// Each table is read by slot index. Some tables add an entry only when the slot's activation
    /// or state value is positive; others add one for every slot.
    /// </summary>
    partial void Load(GridCellIndex controller)
    {
        // Only slots with a positive activation value become phases, so list positions do not
        // match slot numbers. For example, if only slots 0 and 2 are active, Phases[1] comes from
        // slot 2.
        for (int j = 0; j < 16; j++)
            if (controller.Discharge().PhaseActivation()[j] > 0)
            {
                RBCPhase rbcphase = new RBCPhase();
                RbcControllerMapper.ApplyLegacyPhaseBasics(rbcphase, controller, j);
                RbcControllerMapper.ApplyLegacyPhaseExtras(rbcphase, controller, j);
                // The do-while runs the pattern mapper for pattern numbers 1 through 8, eight
                // calls per phase, after the basic and extra phase settings and before the TSP
                // settings.
                int num10 = 1;
                do
                {
                    RbcControllerMapper.ApplyLegacyPatternSettings(rbcphase, controller, j, num10);
                    num10++;
                } while (num10 <= 8);
                RbcControllerMapper.ApplyTspPhaseSettings(rbcphase, controller, j);
                this.Phases.Add(rbcphase);
            }

        for (int k = 0; k < 16; k++)
            if (controller.Corridors().OlpActivation()[k] > 0)
            {
                RBCOverlapPhase rbcoverlapPhase = new RBCOverlapPhase();
                RbcControllerMapper.ApplyLegacyOverlap(rbcoverlapPhase, controller, k);
                this.OverlapPhases.Add(rbcoverlapPhase);
            }

        for (int l = 0; l < 64; l++)
            if (controller.Demand().VehicleDetectorState()[l] > 0)
            {
                RBCVehDetector rbcvehDetector = new RBCVehDetector();
                RbcControllerMapper.ApplyLegacyVehDetector(rbcvehDetector, controller, l);
                this.VehicleDetectors.Add(rbcvehDetector);
            }

        for (int m = 0; m < 16; m++)
            if (controller.Tolerances().PedDetNumOfStates()[m] > 0)
            {
                RBCPedDetector rbcpedDetector = new RBCPedDetector();
                RbcControllerMapper.ApplyLegacyPedDetector(rbcpedDetector, controller, m);
                this.PedestrianDetectors.Add(rbcpedDetector);
            }

        // Queue detectors, SC communications and preempts are added for every slot with no
        // activation check, so these lists always end up with 16, 16 and 10 entries.
        for (int n = 0; n < 16; n++)
        {
            RBCQueueDetector rbcqueueDetector = new RBCQueueDetector();
            RbcControllerMapper.ApplyLegacyQueueDetector(rbcqueueDetector, controller, n);
            this.QueueDetectors.Add(rbcqueueDetector);
        }

        for (int num = 0; num < 16; num++)
        {
            RBCSCCommunication rbcSCCommunication = new RBCSCCommunication();
            RbcControllerMapper.ApplyLegacyScComm(rbcSCCommunication, controller, num);
            this.ScCommunications.Add(rbcSCCommunication);
        }

        for (int num2 = 0; num2 < 10; num2++)
        {
            RBCPreempt rbcpreempt = new RBCPreempt();
            RbcControllerMapper.ApplyLegacyPreempt(rbcpreempt, controller, num2);
            this.Preempts.Add(rbcpreempt);
        }

        // Exactly one transit global entry is added per load.
        RBCTransitGlobal rbctransitGlobal = new RBCTransitGlobal();
        RbcControllerMapper.ApplyLegacyTransitGlobal(rbctransitGlobal, controller);
        this.TransitGlobals.Add(rbctransitGlobal);
        for (int num3 = 0; num3 < 8; num3++)
        {
            RBCTransitSG rbctransitSG = new RBCTransitSG();
            RbcControllerMapper.ApplyLegacyTransitSg(rbctransitSG, controller, num3);
            this.TransitSignalGroups.Add(rbctransitSG);
        }

        for (int num4 = 0; num4 < 8; num4++)
        {
            RBCTransitDetector rbctransitDetector = new RBCTransitDetector();
            RbcControllerMapper.ApplyLegacyTransitDetector(rbctransitDetector, controller, num4);
            this.TransitDetectors.Add(rbctransitDetector);
        }

        for (int num5 = 0; num5 < 4; num5++)
        {
            // Each sequence name is a looked-up prefix followed by a 1-based suffix, so the four
            // names end in 1 through 4.
            RBCSequence rbcsequence = new RBCSequence(RuntimeGuard.Lookup(1924353163) + (num5 + 1).ToString());
            RbcControllerMapper.ApplyLegacySequence(rbcsequence, controller, num5);
            this.Sequences.Add(rbcsequence);
        }

        for (int num6 = 0; num6 < 8; num6++)
        {
            // Row 0 and row 1 of column num6 in the schedule array become the two constructor
            // strings. ClampPatternSchedule then adjusts the schedule using its index.
            RBCPatternSchedule rbcpatternSchedule = new RBCPatternSchedule(controller.Forecasts().IndividualPatternSchedule()[0, num6].ToString(), controller.Forecasts().IndividualPatternSchedule()[1, num6].ToString());
            RbcControllerMapper.ClampPatternSchedule(rbcpatternSchedule, num6);
            this.PatternSchedules.Add(rbcpatternSchedule);
        }

        this.patternSource = controller.GlobalSettings();
        // The loop is 1-based to match GetPattern's pattern numbers and shifts by one when storing
        // into the zero-based array.
        for (int num7 = 1; num7 <= 8; num7++)
        {
            this.signalValues[num7 - 1] = controller.GetPattern(num7).GetData();
        }
    }
}
