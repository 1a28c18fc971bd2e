using System;
using System.Collections.Generic;
using System.Globalization;

public sealed partial class ReferenceTally {
    /// <summary>
    /// Stand-in for the per-link part of the Levels pass, which is moved aside in
    /// src/ReferenceTally.Levels.Aside.cs (the flag that picks the links is not known).
    /// </summary>
    static partial void AddFlaggedLinkLevels(List<LinkModel> linksAndConnectors, Func<LinkModel, string> keyOf, TallyCollector accumulators);

    private sealed partial class TallyCollector {
        /// <summary>
        /// Counts one reference of the element with this id, under the label naming its referrer.
        /// </summary>
        public void Add(int id, string label) {
            Add(id.ToString(CultureInfo.InvariantCulture), label);
        }

        public void Add(string id, string label) {
            if (id == null)
                return;

            if (!_tallies.TryGetValue(id, out ReferenceTally tally))
                _tallies[id] = tally = new ReferenceTally();

            Dictionary<string, int> counts = tally.GetPrimaryCounts();
            counts.TryGetValue(label, out int count);
            counts[label] = count + 1;
        }

        public Dictionary<string, ReferenceTally> GetTallies() {
            return _tallies;
        }
    }

    private sealed partial class BuildContext {
        /// <summary>
        /// The references shared by the distribution categories. Which objects these are is not
        /// known from the code; AddNetworkSharedReferences stands in for them.
        /// </summary>
        public void AddSharedReferences() {
            AddNetworkSharedReferences();
        }

        partial void AddNetworkSharedReferences();
    }
}
