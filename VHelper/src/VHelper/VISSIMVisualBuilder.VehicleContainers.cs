/*
 * Lists the links and connectors to draw, keeping only those whose level the network reports as
 * visible.
 */
using System.Collections.Generic;

namespace VHelper
{
    /// <summary>
    /// Provides visual rendering logic by translating network geometric data 
    /// into WPF drawing groups based on the current UI state.
    /// Separates geometric data from UI rendering logic.
    /// </summary>
    public partial class VISSIMVisualBuilder
    {
        public IEnumerable<ConflictRecord> AllVehicleContainers
        {
            get
            {
                // Links are yielded before connectors, and visibility is tested lazily, at
                // enumeration time.
                foreach (var link in Network.Links.Values)
                {
                    if (Network.IsLevelVisible(link.Level))
                        yield return link;
                }
                foreach (var connector in Network.Connectors)
                {
                    // Connectors are checked through LCLevelVisible, which also receives the
                    // dictionary key, not IsLevelVisible as links are.
                    if (Network.LCLevelVisible(connector.Key, connector.Value.Level))
                        yield return connector.Value;
                }
            }
        }
    }
}
