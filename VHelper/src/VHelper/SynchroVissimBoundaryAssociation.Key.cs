using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace VHelper
{
    /// <summary>
    /// One logical linkage: {Role}:{Zone}:{FromSynchroNode}:{ToSynchroNode}.
    /// </summary>
    internal sealed class SynchroVissimBoundaryAssociation
    {
        /// <summary>
        /// The two roles, spelled as the target kinds the associations are built from (Kind.ToString()).
        /// </summary>
        public const string RoleOrigin = "Origin";
        public const string RoleDestination = "Destination";

        /// <summary>
        /// Prefix of the logical association key before the first colon.
        /// </summary>
        public string Role { get; set; }

        public long ZoneId { get; set; }

        public long FromNodeId { get; set; }

        public long ToNodeId { get; set; }

        /// <summary>
        /// Matched Vissim boundary link number, if any.
        /// </summary>
        public long? VissimLinkId { get; set; }

        [JsonIgnore]
        public string Key => MakeKey(Role, ZoneId, FromNodeId, ToNodeId);

        public SynchroVissimBoundaryAssociation Clone() => (SynchroVissimBoundaryAssociation)MemberwiseClone();

        public static string MakeKey(string role, long zone, long from, long to)
        {
            return role + ":" + zone.ToString(CultureInfo.InvariantCulture) + ":" + from.ToString(CultureInfo.InvariantCulture) + ":" + to.ToString(CultureInfo.InvariantCulture);
        }
    }
}
