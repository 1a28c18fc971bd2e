/*
 * Holds one bottleneck measurement as display text, along with the links it touches, its behavior
 * label and whether it met its criterion.
 */
using System.Collections.Generic;

namespace VHelper.Calibration
{
    /// <summary>
    /// A single measurement taken at a bottleneck, prepared for display.
    /// </summary>
    public sealed class CalibrationBottleneckRow
    {
        public string Corridor { get; set; } = string.Empty;
        public string Bottleneck { get; set; } = string.Empty;
        public string Measure { get; set; } = string.Empty;
        public string Field { get; set; } = string.Empty;
        public string Vissim { get; set; } = string.Empty;
        public string Difference { get; set; } = string.Empty;
        public string Tolerance { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;

        public List<long> MapLinks { get; set; } = new List<long>();

        public List<long> Roads { get; set; } = new List<long>();
        public string Behavior { get; set; } = string.Empty;
        public long Link { get; set; }
        public bool? Met { get; set; }
        /// <summary>
        /// A check mark for met, a cross for not met, and a dash when Met is null because the
        /// measure was not judged.
        /// </summary>
        public string MetText => Met == true ? "✓" : Met == false ? "✗" : "—";

        /// <summary>
        /// Both seconds values stay null unless a caller assigns them.
        /// </summary>
        public double? Cc1Seconds { get; set; }
        public double? ProposedCc1Seconds { get; set; }
    }
}
