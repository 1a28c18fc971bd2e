using System.Windows;

namespace VHelper
{
    /// <summary>
    /// View model value object for a VISSIM vehicle input and one interval row.
    /// </summary>
    public sealed class VehicleInputIntervalBrowserRow
    {
        public VehicleInputIntervalBrowserRow()
        {
        }

        public string InputID { get; set; }

        public int InputSortNumber { get; set; }

        public int Number { get; set; }

        public VehicleInput Input { get; set; }

        public string TimeInterval { get; set; }

        public string CompositionDisplay { get; set; }

        public bool Cont => Input.Cont;

        public double Volume => Input.Volume;

        public string VolType => Input.VolType;

        public float StartTime => Input.StartTime;
    }
}
