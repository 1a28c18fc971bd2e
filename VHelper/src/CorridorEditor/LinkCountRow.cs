/*
 * One imported link-count column of the data manager: a key made from the interval start and
 * vehicle class, the header label, the interval start time and the vehicle class counted.
 */
namespace CorridorEditor
{
    internal sealed class LinkCountRow
    {
        private string label;

        public string Key { get; set; }

        public int StartTime { get; set; }

        public VehicleClass CountType { get; set; }

        public string GetLabel() => label;

        public void SetLabel(string value) => label = value;
    }
}
