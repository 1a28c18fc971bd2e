/*
 * Collects the measures from repeated runs of one network, together with their mean, standard
 * deviation and coefficient of variation; each of the three stays null until assigned.
 */
using System.Collections.Generic;

namespace VHelper.Calibration
{
    /// <summary>
    /// How the same measurements stood up across successive runs of the
    /// same network.
    /// </summary>
    public sealed class CalibrationConsistency
    {
        public List<CalibrationRunMeasures> Runs { get; set; } = new List<CalibrationRunMeasures>();

        public CalibrationConsistency() { }

        public CalibrationRunMeasures Mean { get; set; }
        public CalibrationRunMeasures StandardDeviation { get; set; }
        public CalibrationRunMeasures CoefficientOfVariation { get; set; }
    }
}
