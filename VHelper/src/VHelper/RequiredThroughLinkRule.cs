/*
 * Holds three 64-bit link IDs that tie a required link to one origin and destination pair. All
 * three default to zero, and nothing here checks that they differ or exist.
 */
namespace VHelper
{
    using System.Data.SQLite;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Links označené v poli <see cref="RequiredLinkId"/> jsou povinnými zastávkami na cestě definované v příslušném routingu.
    /// </summary>
    public class RequiredThroughLinkRule
    {
        public long OriginLinkId { get; set; }

        public long DestinationLinkId { get; set; }

        public long RequiredLinkId { get; set; }
    }
}
