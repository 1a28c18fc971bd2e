/*
 * One entry of a vehicle-input row in the data browser: the input's place in its row, the input
 * itself with the values the grid shows, its time interval and its vehicle composition as text.
 */
namespace CorridorEditor
{
    public sealed class VehicleInputEntry
    {
        private VehicleInput input;

        public int Number { get; set; }

        public string TimeInterval { get; set; }

        public string CompositionLabel { get; set; }

        public VehicleInput Input
        {
            get
            {
                return input;
            }
        }

        public bool Cont => input.Cont;

        public double Volume => input.Volume;

        public string VolType => input.VolType;

        public int StartTime => input.StartTime;

        public void ApplyInput(VehicleInput value)
        {
            input = value;
        }
    }
}
