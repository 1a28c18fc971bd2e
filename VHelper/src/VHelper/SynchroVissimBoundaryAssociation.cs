/*
 * Holds one boundary association record and builds its identity string from role, zone and node
 * pair. Two records with the same four values share a key whatever link they point to, and the key
 * is computed on each read and left out of JSON.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace VHelper
{
    /// <summary>
    /// Associates a Synchro boundary entry (role, zone and from/to node pair) with a VISSIM link.
    /// </summary>
    internal sealed class SynchroVissimBoundaryAssociation
    {
        public SynchroVissimBoundaryAssociation() { }

        public string Role { get; set; }

        /// <summary>
        /// MakeKey formats the ids with the invariant culture, so the key text does not change with
        /// regional settings; for example, role "In", zone 5, from 10 and to 20 give "In:5:10:20",
        /// and a null role gives ":5:10:20".
        /// </summary>
        public long ZoneId { get; set; }
        public long FromNodeId { get; set; }
        public long ToNodeId { get; set; }

        /// <summary>The associated VISSIM link id, or null when none is set.</summary>
        public long? VissimLinkId { get; set; }

        /// <summary>The composite identity of this association, built by MakeKey.</summary>
        [JsonIgnore]
        public string Key => MakeKey(Role, ZoneId, FromNodeId, ToNodeId);

        /// <summary>
        /// Builds the composite key from role, zone and the from/to node pair.
        /// </summary>
        public static string MakeKey(string role, long zone, long from, long to)
            => role + ":" + zone.ToString(CultureInfo.InvariantCulture) + ":" + from.ToString(CultureInfo.InvariantCulture) + ":" + to.ToString(CultureInfo.InvariantCulture);
    }
}
