/*
 * Data for one rule; RoutingGenerationSettings indexes RequiredLinkId by this rule's origin and
 * destination pair.
 */
namespace VHelper
{
    public class RequiredThroughLinkRule
    {
        public long OriginLinkId { get; set; }
        public long DestinationLinkId { get; set; }
        public long RequiredLinkId { get; set; }
    }
}
