/*
 * Where a connector leaves (or, for a merge, joins) a link part-way along it in an ODME session:
 * the link, the connector and the distance along the link.
 */
namespace VHelper
{
    internal sealed class ODMECountAttachment
    {
        public long LinkId { get; set; }
        public long ConnectorId { get; set; }
        public double Distance { get; set; }
        /// <summary>True where the connector joins the link, false where it leaves it.</summary>
        public bool IsMerge { get; set; }
        /// <summary>Names the section cut for count-section labels ("Upstream of connector 12").</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Name => "connector " + ConnectorId.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
