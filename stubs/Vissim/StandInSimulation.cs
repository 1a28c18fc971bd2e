/*
 * Stands in for the simulator's simulation (Vissim.Simulation): keeps its attributes (NumRuns,
 * RandSeed …) and, with no traffic to simulate, ends each continuous run at once, adding the runs
 * to the network's simulation runs.
 */
using System;

namespace VISSIMLIB.StandIn
{
    public class StandInSimulation : StandInObject, ISimulation
    {
        private readonly StandInNet net;

        public StandInSimulation(StandInNet net)
        {
            this.net = net;
        }

        /// <summary>Adds NumRuns runs (one where NumRuns is not set).</summary>
        public void RunContinuous()
        {
            StandInContainer runs = (StandInContainer)net.SimulationRuns;
            int numRuns = this["NumRuns"] == null ? 1 : Convert.ToInt32(this["NumRuns"]);
            for (int i = 0; i < numRuns; i++)
            {
                runs.Insert(runs.Count + 1, new StandInObject());
            }
        }

        // A single step completes no run, and a run ends as soon as it starts: nothing to stop.
        public void RunSingleStep()
        {
        }

        public void Stop()
        {
        }
    }
}
