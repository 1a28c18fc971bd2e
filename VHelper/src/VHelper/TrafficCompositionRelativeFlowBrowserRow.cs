/*
 * Holds one relative-flow entry, keeping raw ids next to their display strings and the parent
 * composition's id in CompositionID.
 */
using Newtonsoft.Json;

namespace VHelper
{
    /// <summary>
    /// One relative-flow entry within a traffic composition, shown beneath its parent
    /// composition's row (see <see cref="TrafficCompositionBrowserRow.RelativeFlows"/>).
    /// </summary>
    public sealed class TrafficCompositionRelativeFlowBrowserRow
    {
        public TrafficCompositionRelativeFlowBrowserRow() { }

        public int CompositionID { get; set; }
        public int Number { get; set; }

        public int VehicleTypeID { get; set; }
        public string VehicleTypeDisplay { get; set; }

        /// <summary>
        /// Nullable, so an entry can lack a desired speed distribution; its display text is stored
        /// separately from the id.
        /// </summary>
        public int? DesiredSpeedDistributionID { get; set; }
        public string DesiredSpeedDistributionDisplay { get; set; }

        /// <summary>
        /// Nullable, so an absent flow is kept apart from a flow of zero.
        /// </summary>
        public float? RelativeFlow { get; set; }
    }
}
