/*
 * Holds the settings for a simulation run as mutable properties with defaults. It derives a
 * clock-style start time, a one-line summary for display and a comma-joined signature, and it
 * checks the values against the fixed limits at the end of the class. Validate returns the message
 * of the first rule that fails, or null when all pass. Clone is a shallow copy, but every member
 * is a value type or an immutable string, so the copy can be edited without changing the original.
 */
using System;
using System.Globalization;
using System.Linq;

namespace VHelper
{
    public class VISSIMSimulationSetting
    {
        public int NumCores { get; set; } = 1;
        public int NumRuns { get; set; }
        public int RandSeed { get; set; }
        public int RandSeedIncr { get; set; }
        public int SimBreakAt { get; set; }
        public int SimPeriod { get; set; }
        public int SimRes { get; set; } = 10;
        public float SimSpeed { get; set; }
        public bool UseAllCores { get; set; } = true;
        public bool UseMaxSimSpeed { get; set; } = true;
        public int StartTm { get; set; }

        /// <summary>
        /// Hours are not wrapped, so StartTm 3725 gives "01:02:05" and a value of 86400 or more
        /// gives hours of 24 or above, which Validate rejects.
        /// </summary>
        public string StartTimeText =>
            string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}", StartTm / 3600, (StartTm % 3600) / 60, StartTm % 60);
        public string Comment { get; set; } = string.Empty;
        /// <summary>
        /// Uses the current culture, adds the plural "s" unless NumRuns is exactly 1, and shows
        /// SimSpeed only when UseMaxSimSpeed is false.
        /// </summary>
        public string Summary =>
            string.Format(
                CultureInfo.CurrentCulture,
                "{0} sec with {1} time steps per sec, seed {2}, {3} run{4} at {5}",
                SimPeriod,
                SimRes,
                RandSeed,
                NumRuns,
                NumRuns == 1 ? string.Empty : "s",
                UseMaxSimSpeed ? "max speed" : "simul. speed " + SimSpeed.ToString("0.##", CultureInfo.CurrentCulture));

        public bool RetroSync { get; set; }
        public double VolumeIncrDynAssign { get; set; }
        public VISSIMSimulationSetting Clone() => (VISSIMSimulationSetting)MemberwiseClone();
        /// <summary>
        /// Fields are joined in a fixed order with invariant formatting, so equal settings give
        /// equal strings under any locale. Floats are rounded to one decimal, so values that differ
        /// only beyond it compare equal, and a null Comment becomes empty.
        /// </summary>
        public string Signature =>
            string.Join(
                ",",
                NumCores,
                NumRuns,
                RandSeed,
                RandSeedIncr,
                SimBreakAt,
                SimPeriod,
                SimRes,
                SimSpeed.ToString("0.0", CultureInfo.InvariantCulture),
                UseAllCores,
                UseMaxSimSpeed,
                StartTm,
                Comment ?? string.Empty,
                RetroSync,
                VolumeIncrDynAssign.ToString("0.0", CultureInfo.InvariantCulture));

        /// <summary>
        /// Rules run in a fixed order and stop at the first failure. The SimBreakAt check relies on
        /// SimPeriod having already passed its own range check.
        /// </summary>
        public string Validate()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;

            if (SimPeriod < 1 || SimPeriod > MaxSimPeriod)
            {
                return string.Format(culture, "Simulation period must be between 1 and {0} s.", MaxSimPeriod);
            }

            if (StartTm < 0 || StartTm >= SecondsPerDay)
            {
                return "Start time must be between 00:00:00 and 23:59:59.";
            }

            if (SimRes < 1 || SimRes > MaxSimRes)
            {
                return "Time steps per sec must be between 1 and " + MaxSimRes + ".";
            }

            if (RandSeed < 1)
            {
                return "Random seed must be at least 1.";
            }

            if (NumRuns < 1 || NumRuns > MaxNumRuns)
            {
                return "Number of runs must be between 1 and " + MaxNumRuns + ".";
            }

            if (RandSeedIncr < 1)
            {
                return "Random seed increment must be at least 1.";
            }

            // Computes the last run's seed in long to avoid int overflow; for example seed 42,
            // increment 1 and 10 runs end at 51. NumRuns is already at least 1 here, so NumRuns -
            // 1 is never negative.
            if (RandSeed + ((long)RandSeedIncr * (NumRuns - 1)) > int.MaxValue)
            {
                return "Random seeds will be exhausted; use a smaller random seed or increment.";
            }

            if (VolumeIncrDynAssign < 0 || VolumeIncrDynAssign > 100)
            {
                return "Dynamic assignment volume increment must be between 0 and 100.";
            }

            // SimSpeed is only checked when a fixed speed is used.
            if (!UseMaxSimSpeed && (SimSpeed <= 0 || SimSpeed > MaxSimSpeed))
            {
                return string.Format(culture, "Simulation speed must be greater than 0 and up to {0}.", MaxSimSpeed);
            }

            if (SimBreakAt < 0 || SimBreakAt > SimPeriod)
            {
                return "Simulation break must be between 0 s and the simulation period.";
            }

            // NumCores is only checked when not all cores are used.
            if (!UseAllCores && (NumCores < 1 || NumCores > MaxNumCores))
            {
                return "Number of cores must be between 1 and " + MaxNumCores + ".";
            }

            return null;
        }

        public const int MaxSimPeriod = 999999;
        public const int MaxSimRes = 20;
        public const int MaxNumRuns = 999;
        public const int MaxNumCores = 256;
        public const float MaxSimSpeed = 1000f;
        public const int SecondsPerDay = 86400;
    }
}
