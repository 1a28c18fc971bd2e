/*
 * Data record for one signal head: its IDs, lane, distance and name, plus two signal-group
 * references kept as strings rather than numbers.
 */
namespace VHelper
{
    public class VISSIMSignalHead
    {
        public long ID { get; set; }
        public long LinkConnectorID { get; set; }

        public int LaneID { get; set; }

        public double Distance { get; set; }

        public string Name { get; set; }

        public string SignalGroup { get; set; }
        public string OrSignalGroup { get; set; }
    }
}
