/*
 * Pairs a code string with a node and the from-link and to-link it applies between.
 */
namespace VHelper.Calibration
{
    public sealed class CalibrationCodeOverride
    {
        public string Code { get; set; } = string.Empty;
        public long Node { get; set; }
        public long FromLink { get; set; }
        public long ToLink { get; set; }

        public CalibrationCodeOverride() { }
    }
}
