/*
 * Groups PatternItem objects under one timestamp and derives counts from them. Create stamps a new
 * instance with the given time or the current local time and copies the items into its list.
 * Outcomes, SumValues and DistinctIds then flatten that list. The setters are private, so only
 * Create sets the time, though callers can still change the list returned by Items().
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VHelper
{
    public sealed class Snapshot
    {
        public Snapshot()
        {
            this.Items(new List<PatternItem>());
        }

        public DateTime Timestamp()
        {
            return this.timestamp;
        }

        private void Timestamp(DateTime value)
        {
            this.timestamp = value;
        }

        public List<PatternItem> Items()
        {
            return this.items;
        }

        private void Items(List<PatternItem> value)
        {
            this.items = value;
        }

        public IEnumerable<ReportRow> Outcomes()
        {
            // The query is lazy, so it reflects the contents of Items() at the moment it is
            // enumerated.
            return from dv in this.Items()
                   from vcm in dv.GetItems()
                   select vcm;
        }

        public int SumValues()
        {
            // Adds the Count of each item's GetItems(); an empty list gives 0.
            return this.Items().Sum((PatternItem dv) => dv.GetItems().Count);
        }

        public int DistinctIds()
        {
            // A key that appears in several items counts once: items keyed {1,2} and {2,3} give 3.
            return (from dv in this.Items()
                    from key in dv.GetNameLookup().Keys
                    select key).Distinct<long>().Count<long>();
        }

        public static Snapshot Create(IEnumerable<PatternItem> items)
        {
            return Snapshot.Create(items, DateTime.Now);
        }

        public static Snapshot Create(IEnumerable<PatternItem> items, DateTime timeSource)
        {
            Snapshot snapshot = new Snapshot();
            snapshot.Timestamp(timeSource);
            // A null sequence yields an empty snapshot instead of throwing.
            if (items != null)
            {
                snapshot.Items().AddRange(items);
            }
            return snapshot;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime timestamp;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<PatternItem> items;
    }
}
