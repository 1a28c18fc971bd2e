namespace VHelper
{
    /// <summary>
    /// A single destination override rule. Source Link + original Destination
    /// identify one routing decision row; NewDestinationLinkId is the link
    /// to assign as that row's new destination.
    /// </summary>
    public class DestinationOverrideRule
    {
        /// <summary>Source link of the routing decision row to rewrite.</summary>
        public long OriginLinkId { get; set; }

        /// <summary>Destination link of the routing decision row we're rewriting.</summary>
        public long OriginalDestinationLinkId { get; set; }

        /// <summary>The new destination link to assign to that row.</summary>
        public long NewDestinationLinkId { get; set; }
    }
}
