/*
 * Represents one data collection measurement from a simulation run and writes it as a
 * comma-separated line, with ToTitleString giving the matching header whose ten names follow the
 * same order as the values in ToString.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using System.Net.Http;
using System.Globalization;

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
            return "SimRun, DataCollectionMeasurementNumber, StartTime, EndTime, Vehicles, SpeedArithmetic, SpeedHarmonic, OccupancyRate, QueueDelay, DCPIDs";
        }
        public override string ToString()
        {
            // The four doubles use the invariant culture so the decimal separator is always a
            // point and cannot be taken for a column comma; the whole numbers use default
            // formatting and no field is quoted.
            return (SimRun + "," + ID.ToString() + ","
                    + StartTime.ToString() + "," + EndTime.ToString() + "," + Vehicles.ToString() + "," + SpeedArithmetic.ToString(CultureInfo.InvariantCulture) + ","
                    + SpeedHarmonic.ToString(CultureInfo.InvariantCulture) + "," + OccupanyRate.ToString(CultureInfo.InvariantCulture) + "," + QueueDelay.ToString(CultureInfo.InvariantCulture) + "," + DCPIDsOutputString);
        }


    }
}
