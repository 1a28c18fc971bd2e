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
    }
}
