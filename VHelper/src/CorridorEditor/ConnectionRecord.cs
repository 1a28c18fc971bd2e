/*
 * One corridor zone as the zone check reports it: the corridor, the zone and its connector, the
 * connector's link and source link and whether each lies in the corridor, whether the zone is a
 * boundary (and leaving it), and a status text.
 */
namespace CorridorEditor
{
    internal sealed class ConnectionRecord
    {
        public int CorridorId { get; set; }

        public string CorridorName { get; set; }

        public int ZoneId { get; set; }

        public EndpointRole ZoneType { get; set; }

        public long ConnectorId { get; set; }

        public long? LinkConnectorId { get; set; }

        public long? LinkId { get; set; }

        public long? SourceId { get; set; }

        public bool? LinkInCorridor { get; set; }

        public bool? SourceInCorridor { get; set; }

        public bool IsBoundary { get; set; }

        public bool IsOutbound { get; set; }

        public string Status { get; set; }
    }
}
