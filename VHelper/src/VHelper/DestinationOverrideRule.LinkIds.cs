/*
 * Names an origin link, a destination link to be replaced and its replacement, all by id.
 */
using VHelper;

namespace VHelper
{
    public class DestinationOverrideRule
    {
        public DestinationOverrideRule()
        {
        }
        public long OriginLinkId { get; set; }
        public long OriginalDestinationLinkId { get; set; }  
        public long NewDestinationLinkId { get; set; }
    }
}
