/*
 * Holds the run-level details of one simulation evaluation run and renders them as a
 * comma-separated header and data row.
 */
using System;

namespace VHelper
{
    /// <summary>
    /// Simulation Evaluation Result (Run level)
    /// </summary>
    public class SimulationEvalResult
    {
        public SimulationEvalResult()
        { }


        /// <summary>
        /// Each property reads and writes its backing field directly, with no checks.
        /// </summary>
        string _simRun;
        public string SimRun
        {
            get { return _simRun; }
            set { _simRun = value; }
        }

        int _randomSeed;
        public int RandomSeed
        {
            get { return _randomSeed; }
            set { _randomSeed = value; }
        }

        string _startTime;
        public string StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// End time is stored as an integer, while StartTime is kept as text.
        /// </summary>
        int _endTime;
        public int EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        string _timestamp;
        public string TIMESTAMP
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        string _vissimver;
        public string VISSIMVER
        {
            get { return _vissimver; }
            set { _vissimver = value; }
        }

        string _filename;
        public string FILENAME
        {
            get { return _filename; }
            set { _filename = value; }
        }

        bool _dynassignconv;
        public bool DYNASSIGNCONV
        {
            get { return _dynassignconv; }
            set { _dynassignconv = value; }
        }

        string _comment;
        public string COMMENT
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public String ToTitleString()
        {
            // Column order here matches the order of values that ToString writes.
            string str = "SIMRUN, TIMESTAMP, RANDOM_SEED, STARTTIME, ENDTIME, VISSIMVER, FILENAME, DYNASSIGNCONV, COMMENT";
            return str;
        }

        public override string ToString()
        {
            // Values are joined without quoting or escaping, so a comma inside COMMENT or FILENAME
            // splits that field in two. Null strings become empty fields, and the bool is written
            // as True or False.
            return SimRun + "," + TIMESTAMP + "," +
                RandomSeed.ToString() + "," +
                StartTime + "," +
                EndTime.ToString() + "," +
                VISSIMVER + "," +
                FILENAME + "," +
                DYNASSIGNCONV.ToString() + "," + COMMENT;
        }
    }
}
