using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Net.Http;

namespace VHelper
{
    public class DCMEvalResult
    {
        public DCMEvalResult()
        {
        }
        public string SimRun { get; set; }
        public long ID { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public long Vehicles { get; set; }
        public double SpeedArithmetic { get; set; }
        public double SpeedHarmonic { get; set; }
        public double OccupanyRate { get; set; }
        public double QueueDelay { get; set; }
        public string DCPIDsOutputString { get; set; }


        public string ToTitleString()
        {
            string output = "SimRun, DataCollectionMeasurementNumber, StartTime, EndTime, Vehicles, SpeedArithmetic, SpeedHarmonic, OccupancyRate, QueueDelay, DCPIDs";
            return output;
        }
        public override string ToString()
        {
            string output = (SimRun + "," + ID.ToString() + ","
                    + StartTime.ToString() + "," + EndTime.ToString() + "," + Vehicles.ToString() + "," + SpeedArithmetic.ToString() + ","
                    + SpeedHarmonic.ToString() + "," + OccupanyRate.ToString() + "," + QueueDelay.ToString() + "," + DCPIDsOutputString);

            return output;
        }


    }
    public class DataCollectionEvalVehClass
    {
        public DataCollectionEvalVehClass()
        {
        }
        public string ARG_TIMEINTERVAL { get; set; }
        public string ARG_VEHICLECLASS { get; set; }
        public string OBJECT_ID { get; set; }
        public double ACCELERATION { get; set; }
        public double DIST { get; set; }
        public double LENGTH { get; set; }
        public long VEHS { get; set; }
        public long PERS { get; set; }
        public double OCCUPTM { get; set; }
        public double QUEUEDELAY { get; set; }

        public double SPEEDAVGARITH { get; set; }
        public double SPEEDAVGHARM { get; set; }

        public double OCCUPRATE { get; set; }

    }
}
