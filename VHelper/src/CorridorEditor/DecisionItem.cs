/*
 * One row of the vehicle-input list in the data browser: the inputs that share one number, shown
 * by that number, name and link, with the first input and one entry per input.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    public sealed class DecisionItem
    {
        private VehicleInput input;
        private List<VehicleInputEntry> entries;

        public string ID { get; set; }

        public int SortNumber { get; set; }

        public string Name { get; set; }

        public long LinkID { get; set; }

        public string LinkLabel { get; set; }

        public void SetInput(VehicleInput value)
        {
            input = value;
        }

        public List<VehicleInputEntry> GetEntries()
        {
            return entries;
        }

        public void SetEntries(List<VehicleInputEntry> value)
        {
            entries = value;
        }
    }
}
