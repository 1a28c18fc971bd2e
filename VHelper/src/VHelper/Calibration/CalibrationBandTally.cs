/*
 * Records one volume band's label, how many counts were checked in it, and how many passed.
 */
namespace VHelper.Calibration
{
    /// <summary>
    /// How the counts checked against one volume band turned out.
    /// </summary>
    public sealed class CalibrationBandTally
    {
        public string Band { get; set; } = string.Empty;

        public CalibrationBandTally() { }

        public int Checked { get; set; }
        public int Passing { get; set; }
    }
}
