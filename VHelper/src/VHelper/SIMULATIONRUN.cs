/*
 * Holds one simulation run's fields as settable properties, with start and end times as doubles.
 * The timestamp and start date are unparsed strings, and there is no logic.
 */
namespace VHelper
{
    public class SIMULATIONRUN
    {
        public int NO { get; set; }
        public string TIMESTAMP { get; set; }
        public int RANDSEED { get; set; }
        public int SIMPERIOD { get; set; }
        public double STARTTM { get; set; }
        public string STARTDATE { get; set; }
        public double SIMEND { get; set; }
        public int DYNASSIGNCONV { get; set; }
        public string VISSIMVER { get; set; }
        public string COMMENT { get; set; }
        public string FILENAME { get; set; }
    }
}
