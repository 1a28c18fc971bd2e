/*
 * Describes one count location with its labels, map links, link classification and lane count,
 * plus one hour fit per entry in Hours.
 */
using System.Collections.Generic;

namespace VHelper.Calibration
{
    /// <summary>
    /// One count: the measured total beside what the network produced.
    /// </summary>
    public sealed class CalibrationCountRow
    {
        /// <summary>
        /// String properties default to empty so no displayed field starts out null.
        /// </summary>
        public string Kind { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Movement { get; set; } = string.Empty;

        public string VissimMovements { get; set; } = string.Empty;
        public List<long> MapLinks { get; set; } = new List<long>();
        public string Note { get; set; } = string.Empty;

        public long Id { get; set; }

        public string LinkClass { get; set; } = string.Empty;
        public string ClassReason { get; set; } = string.Empty;
        public string EntryExit { get; set; } = string.Empty;
        public bool ClassSetByUser { get; set; }
        public int Lanes { get; set; }

        public List<CalibrationHourFit> Hours { get; set; } = new List<CalibrationHourFit>();
    }
}
