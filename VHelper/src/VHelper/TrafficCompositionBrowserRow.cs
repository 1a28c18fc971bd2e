/*
 * Pairs one wrapped composition object with its relative-flow rows for display in a browser tree.
 */
using System.Collections.Generic;

namespace VHelper
{
    /// <summary>
    /// Browser-tree view-model for one traffic composition. Wraps a <see cref="Composition"/>
    /// object rather than carrying copied fields: ID and Name simply forward to the wrapped object.
    /// </summary>
    public sealed class TrafficCompositionBrowserRow
    {
        public TrafficCompositionBrowserRow() { }

        /// <summary>
        /// The wrapped composition object.
        /// </summary>
        public ItemInfo Composition { get; set; }

        /// <summary>
        /// Both read through Composition on every access, so they reflect later changes to it and
        /// throw NullReferenceException while Composition is unset.
        /// </summary>
        public int ID => Composition.ID;
        public string Name => Composition.Name;

        /// <summary>
        /// This composition's relative-flow entries.
        /// </summary>
        public IList<TrafficCompositionRelativeFlowBrowserRow> RelativeFlows { get; set; }
    }
}
