/*
 * Stores settings for simulation runs as private fields behind pass-through properties. No setter
 * checks or changes its value, so zero or negative numbers are kept exactly as assigned. Four
 * fields start with non-default values: one core, resolution 10, and UseAllCores and
 * UseMaxSimSpeed both true. Every other number starts at zero.
 */
namespace VHelper
{
    public class VISSIMSimulationSetting
    {
        private int m_NumCores = 1;

        public int NumCores
        {
            get { return this.m_NumCores; }
            set { this.m_NumCores = value; }
        }

        private int m_NumRuns;

        public int NumRuns
        {
            get { return this.m_NumRuns; }
            set { this.m_NumRuns = value; }
        }

        private int m_RandomSeed;

        /// <summary>
        /// This property's name is shorter than its field, m_RandomSeed. RandSeedIncr, SimBreakAt,
        /// SimPeriod, SimRes and SimSpeed do the same, so match each property to its field by the
        /// getter, not by the name.
        /// </summary>
        public int RandSeed
        {
            get { return this.m_RandomSeed; }
            set { this.m_RandomSeed = value; }
        }

        private int m_RandomSeedIncrement;

        public int RandSeedIncr
        {
            get { return this.m_RandomSeedIncrement; }
            set { this.m_RandomSeedIncrement = value; }
        }

        private int m_SimulationBreakAt;

        public int SimBreakAt
        {
            get { return this.m_SimulationBreakAt; }
            set { this.m_SimulationBreakAt = value; }
        }

        private int m_SimulationPeriod;

        public int SimPeriod
        {
            get { return this.m_SimulationPeriod; }
            set { this.m_SimulationPeriod = value; }
        }


        private int m_SimulationResolution = 10;

        public int SimRes
        {
            get { return this.m_SimulationResolution; }
            set { this.m_SimulationResolution = value; }
        }

        /// <summary>
        /// The only float setting here. It starts at 0, while UseMaxSimSpeed starts true.
        /// </summary>
        private float m_SimulationSpeed;

        public float SimSpeed
        {
            get { return this.m_SimulationSpeed; }
            set { this.m_SimulationSpeed = value; }
        }

        

        private bool m_UseAllCores = true;

        public bool UseAllCores
        {
            get { return this.m_UseAllCores; }
            set { this.m_UseAllCores = value; }
        }

        private bool m_UseMaxSimSpeed = true;

        public bool UseMaxSimSpeed
        {
            get { return this.m_UseMaxSimSpeed; }
            set { this.m_UseMaxSimSpeed = value; }
        }

        private int m_StartTm;

        public int StartTm
        {
            get { return this.m_StartTm; }
            set { this.m_StartTm = value; }
        }

    }
}
