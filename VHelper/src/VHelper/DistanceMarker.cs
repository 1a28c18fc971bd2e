/*
 * One count-section choice on a link: its key (Auto, Edge:<id> or Untagged), the text shown for it
 * and, for an edge section, the distances where it starts and ends.
 */
namespace VHelper
{
    public sealed class DistanceMarker
    {
        private double endDistance;

        public string Key { get; set; }

        public string Label { get; set; }

        public double StartDistance { get; set; }

        public double GetEndDistance() => endDistance;

        public void SetEndDistance(double value) => endDistance = value;
    }
}
