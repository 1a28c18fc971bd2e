/*
 * Holds one row of network performance figures for a simulation run over a start-to-end interval,
 * and turns it into text. ToTitleString gives the header row and ToString gives the matching data
 * row, with columns in the same order. Every property is settable and starts at its default, so a
 * row can be filled field by field.
 */
using Microsoft.Win32;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using VISSIMLIB;

namespace VHelper
{
    public class VehicleNetPerformanceEvalResult
    {
        public VehicleNetPerformanceEvalResult()
        {
        }

        public string SimRun { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public double AverageDelay { get; set; }
        public double AverageStops { get; set; }
        public double AverageSpeed { get; set; }
        public double AverageDelayStop { get; set; }
        public double TotalDistance { get; set; }
        public double TotalTravelTime { get; set; }
        public double TotalDelay { get; set; }
        public double TotalStops { get; set; }
        public double TotalDelayStop { get; set; }
        public long VehicleActive { get; set; }
        public long VehicleArrived { get; set; }
        public double LatentDelay { get; set; }
        public double LatentDemand { get; set; }

        public string ToTitleString()
        {
            // The sixteen column names must stay in the same order as the sixteen values ToString
            // writes. Adding or moving a property means changing both methods.
            return "SimRun	StartTime	EndTime	AverageDelay	AverageStops	AverageSpeed	AverageDelayStop	TotalDistance	TotalTravelTime	TotalDelay	TotalStops	TotalDelayStop	VehicleActive	VehicleArrived	LatentDelay	LatentDemand";

        }
        public override string ToString()
        {
            // Each number is formatted with the current culture, so decimal separators follow
            // machine settings. A null SimRun becomes an empty first column, because string
            // concatenation treats null as empty. There is no trailing tab or newline.
            return this.SimRun + "\t" + this.StartTime.ToString() + "\t" + this.EndTime.ToString() + "\t" + this.AverageDelay.ToString() + "\t" + this.AverageStops.ToString() + "\t" + this.AverageSpeed.ToString() + "\t" + this.AverageDelayStop.ToString() + "\t" + this.TotalDistance.ToString() + "\t" + this.TotalTravelTime.ToString() + "\t" + this.TotalDelay.ToString() + "\t" +
                this.TotalStops.ToString() +"\t" + this.TotalDelayStop.ToString() + "\t" + this.VehicleActive.ToString() + "\t" + this.VehicleArrived.ToString() + "\t" + this.LatentDelay.ToString() + "\t" + this.LatentDemand.ToString();
        }
    }
}
