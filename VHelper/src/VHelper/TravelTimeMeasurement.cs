/*
 * Describes a travel-time measurement by its start and end link positions and exposes it as a
 * numbered item whose number is its ID.
 */
using Newtonsoft.Json;

namespace VHelper
{
    public partial class TravelTimeMeasurement : INumberedItem
    {
        public TravelTimeMeasurement() { }
        long INumberedItem.Number => this.ID;
        string INumberedItem.Name => this.Name;
        public long ID { get; set; }
        public string Name { get; set; }
        public long StartLinkID { get; set; }
        public double StartLinkPos { get; set; }
        public long EndLinkID { get; set; }
        public double EndLinkPos { get; set; }
        public double CumulativeStartLinkPos { get; set; }
        public double CumulativeEndLinkPos { get; set; }

        /// <summary>
        /// For ID 7, name "A" and links 3 and 9 this gives "[ID:7]A (StartLink:3, EndLink:9)".
        /// </summary>
        override public string ToString() {
            return $"[ID:{this.ID}]{this.Name} (StartLink:{this.StartLinkID}, EndLink:{this.EndLinkID})";
        }

    }
}
