// VHelper.NetworkStateTracker
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VHelper
{
    /// <summary>Tracks pending network changes and reports when the pending state changes.</summary>
    internal sealed partial class NetworkStateTracker
    {
        /// <summary>
        /// Guards all tracked collections and version fields. Monitor locks are re-entrant, so
        /// IsSettled and IsEmpty can lock again when called from SetVersion and Mutate.
        /// </summary>
        private readonly object gate = new object();

        /// <summary>
        /// Holds one cache per rule type in ConflictMarkerRules.SignalControls, filled in the
        /// constructor. GetNodeCache throws KeyNotFoundException for any other type.
        /// </summary>
        private readonly Dictionary<RuleBase, ChangeTrackingCache> nodeCaches = new Dictionary<RuleBase, ChangeTrackingCache>();

        private readonly HashSet<NetworkFeature> items = new HashSet<NetworkFeature>();

        private readonly Dictionary<long, List<object>> rowSlots = new Dictionary<long, List<object>>();

        private readonly ChangeTrackingCache roadCache;

        private readonly Dictionary<long, List<object>> extraRowSlots = new Dictionary<long, List<object>>();

        private readonly List<Statistics> addedItems = new List<Statistics>();

        private readonly HashSet<long> pendingIds = new HashSet<long>();

        private readonly HashSet<long> invalidatedIds = new HashSet<long>();

        private readonly HashSet<long> dirtyIds = new HashSet<long>();

        /// <summary>
        /// The handler list, changed only through the compare-exchange loops in AddChangedHandler
        /// and RemoveChangedHandler.
        /// </summary>
        private EventHandler? changed;

        /// <summary>
        /// SetVersion writes desiredVersion and ResetState copies it into appliedVersion. Any
        /// difference between the two counts toward IsSettled.
        /// </summary>
        private long desiredVersion;

        private long appliedVersion;

        /// <summary>
        /// Mutate sets this when the calling thread is not inside this tracker's EnterScope. Only
        /// ResetState clears it.
        /// </summary>
        private bool hasExternalChanges;

        /// <summary>
        /// Per-thread marker for the tracker whose scope the thread is in. Mutate compares against
        /// it to tell scoped changes from outside ones.
        /// </summary>
        [ThreadStatic]
        private static NetworkStateTracker? current;

        /// <summary>
        /// Goes up by one on each ResetState and is read without the lock.
        /// </summary>
        private int generation;

        /// <summary>
        /// Counts every Mutate call, including ones whose action changes nothing.
        /// </summary>
        private int updateCount;

        internal NetworkStateTracker(VISSIMNetwork network)
        {
            foreach (RuleBase type in ConflictMarkerRules.SignalControls)
            {
                // Each foreach iteration has its own type variable, so every lambda looks items up
                // with its own rule type.
                this.nodeCaches[type] = new ChangeTrackingCache(this, id => type.FindItem(network, id));
            }
            this.roadCache = new ChangeTrackingCache(this, id => network.GetRoad(id));
        }

        public void AddChangedHandler(EventHandler value)
        {
            EventHandler? current = this.changed;
            // Lock-free add: combine with the last seen list and publish only if nobody replaced
            // it meanwhile. For example, if another thread adds handler B first, the exchange
            // returns the list holding B and the loop retries on that.
            for (; ; )
            {
                EventHandler? next = (EventHandler?)Delegate.Combine(current, value);
                EventHandler? witness = Interlocked.CompareExchange(ref this.changed, next, current);
                if (ReferenceEquals(witness, current)) return;
                current = witness;
            }
        }

        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler? current = this.changed;
            for (; ; )
            {
                // Uses the same retry loop as AddChangedHandler. Removing a handler that is not
                // present leaves the list unchanged.
                EventHandler? next = (EventHandler?)Delegate.Remove(current, value);
                EventHandler? witness = Interlocked.CompareExchange(ref this.changed, next, current);
                if (ReferenceEquals(witness, current)) return;
                current = witness;
            }
        }

        public bool IsSettled()
        {
            lock (this.gate)
            {
                // True only when something is tracked and either an outside change was recorded or
                // the desired version differs from the applied one. An empty tracker always gives
                // false.
                return !this.IsEmpty() && (this.hasExternalChanges || this.desiredVersion != this.appliedVersion);
            }
        }

        /// <summary>Claims the current thread until the returned scope is disposed.</summary>
        internal IDisposable EnterScope() { return new ThreadScope(this); }

        internal void SetVersion(long version)
        {
            bool previous, current;
            // Both samples are taken inside one lock so the comparison reflects only this change.
            // The event is raised after the lock is released.
            lock (this.gate)
            {
                previous = this.IsSettled();
                this.desiredVersion = version;
                current = this.IsSettled();
            }
            // Example: a non-empty tracker with no outside changes and both versions at 3 reads
            // false. SetVersion(4) makes it true and raises changed once, and a second
            // SetVersion(4) raises nothing.
            if (previous != current)
            {
                // The handler is copied to a local first so a concurrent removal cannot null it
                // between the check and the call.
                EventHandler? handler = this.changed;
                if (handler is not null) handler(this, EventArgs.Empty);
            }
        }

        public bool IsEmpty()
        {
            lock (this.gate)
            {
                // Every cache, set and map must be empty. The version fields and
                // hasExternalChanges play no part here.
                return this.nodeCaches.Values.All(cache => cache.IsEmpty())
                    && this.GetRoadCache().IsEmpty()
                    && this.items.Count == 0
                    && this.pendingIds.Count == 0
                    && this.invalidatedIds.Count == 0
                    && this.rowSlots.Count == 0
                    && this.extraRowSlots.Count == 0
                    && this.addedItems.Count == 0
                    && this.dirtyIds.Count == 0;
            }
        }

        public int GetGeneration()
        {
            return this.generation;
        }

        private void SetGeneration(int value)
        {
            this.generation = value;
        }

        public int GetUpdateCount()
        {
            return Volatile.Read(ref this.updateCount);
        }

        internal void ScheduleReset()
        {
            // Runs Mutate with no action, so the only effects are the outside-change flag, the
            // update count and a possible changed event.
            this.Mutate(() => { });
        }

        public ChangeTrackingCache GetNodeCache(RuleBase type)
        {
            return this.nodeCaches[type];
        }

        public ChangeTrackingCache GetRoadCache()
        {
            return this.roadCache;
        }

        /// <summary>
        /// Returns the live set itself without taking the lock. The other collection getters below
        /// do the same.
        /// </summary>
        public IReadOnlyCollection<long> GetPendingIds()
        {
            return this.pendingIds;
        }

        public IReadOnlyCollection<long> GetInvalidatedIds()
        {
            return this.invalidatedIds;
        }

        public IReadOnlyDictionary<long, List<object>> GetRowSlots()
        {
            return this.rowSlots;
        }

        public IReadOnlyDictionary<long, List<object>> GetExtraRowSlots()
        {
            return this.extraRowSlots;
        }

        public IReadOnlyList<Statistics> GetAddedItems()
        {
            return this.addedItems;
        }

        public IReadOnlyCollection<long> GetDirtyIds()
        {
            return this.dirtyIds;
        }

        public bool ContainsItem(NetworkFeature element)
        {
            lock (this.gate) return this.items.Contains(element);
        }

        public void AddItem(NetworkFeature element)
        {
            RequestScope scope = new RequestScope { owner = this, item = element };
            this.Mutate(scope.Apply);
        }

        public void RemoveItem(NetworkFeature element)
        {
            ItemRemoveScope scope = new ItemRemoveScope { owner = this, item = element };
            this.Mutate(scope.Apply);
        }

        public void FlushNode(RuleBase type)
        {
            // Delegates to the cache without going through Mutate, so neither updateCount nor
            // changed is touched here.
            this.GetNodeCache(type).ScheduleMarkAll();
        }

        public void AddNodeIds(RuleBase type, IEnumerable<long> ids)
        {
            ChangeTrackingCache cache = this.GetNodeCache(type);
            // Each id is passed to ScheduleRemove on that rule type's cache.
            foreach (long id in ids) cache.ScheduleRemove(id);
        }

        public void AddRoadIds(IEnumerable<long> ids)
        {
            foreach (long id in ids) this.GetRoadCache().ScheduleRemove(id);
        }

        public void RemoveIds(IEnumerable<long> ids)
        {
            RangeAddScope scope = new RangeAddScope { owner = this, ids = ids };
            // The arguments are captured in a scope object whose Apply runs inside Mutate, under
            // the lock.
            this.Mutate(scope.Apply);
        }

        public void InvalidateIds(IEnumerable<long> ids)
        {
            RangeRemoveScope scope = new RangeRemoveScope { owner = this, ids = ids };
            this.Mutate(scope.Apply);
        }

        public void RemoveId(long id)
        {
            IdRemoveScope scope = new IdRemoveScope { owner = this, id = id };
            this.Mutate(scope.Apply);
        }

        public void AddRow(LinkModel row)
        {
            RowAddScope scope = new RowAddScope { owner = this, row = row };
            // A null row, or one whose ID already has a slot, is skipped without calling Mutate.
            // Repeated adds therefore neither overwrite the slot nor count as updates.
            lock (this.gate) if (scope.row != null && !this.rowSlots.ContainsKey(scope.row.ID))
            {
                this.Mutate(scope.Apply);
            }
        }

        public void AddExtraRow(LinkModel row)
        {
            lock (this.gate) if (row != null && !this.extraRowSlots.ContainsKey(row.ID))
            {
                // Stores the row's 3D points, boxed as objects, keyed by row ID.
                this.Mutate(() => this.extraRowSlots[row.ID] = row.GetPoints3D().Select(point =>
                    (object)point).ToList());
            }
        }

        internal void SetRows(long id, List<object>? rows)
        {
            this.Mutate(() =>
            {
                // A null list removes the slot, and any other list replaces it.
                if (rows is null) this.rowSlots.Remove(id);
                else this.rowSlots[id] = rows;
            });
        }

        internal void SetExtraRows(long id, List<object>? rows)
        {
            this.Mutate(() =>
            {
                if (rows is null) this.extraRowSlots.Remove(id);
                else this.extraRowSlots[id] = rows;
            });
        }

        internal void AddItemRecord(Statistics record)
        {
            this.Mutate(() => this.addedItems.Add(record));
        }

        internal void RemoveItemRecord(Statistics record)
        {
            // Removes only the first matching record and ignores a missing one.
            this.Mutate(() => this.addedItems.Remove(record));
        }

        internal void Invalidate()
        {
            // Clears everything under the lock, which leaves the tracker empty and IsSettled
            // false.
            this.Mutate(this.ResetState);
        }

        internal void Mutate(Action action)
        {
            bool previous, current, external;
            lock (this.gate)
            {
                previous = this.IsSettled();
                // Any mutation made outside a scope entered on this thread marks the tracker as
                // externally changed before the action runs.
                external = !ReferenceEquals(NetworkStateTracker.current, this);
                if (external) this.hasExternalChanges = true;
                // If the action throws, the count is not increased and no event is raised, but
                // whatever the action already changed remains.
                action();
                current = this.IsSettled();
                // Incremented inside the lock and read through Volatile.Read in GetUpdateCount.
                Interlocked.Increment(ref this.updateCount);
            }
            if (previous != current)
            {
                EventHandler? handler = this.changed;
                if (handler is not null) handler(this, EventArgs.Empty);
            }
        }

        private void ResetState()
        {
            // Marks the desired version as applied, so the version test in IsSettled stays false
            // until SetVersion changes it.
            this.appliedVersion = this.desiredVersion;
            this.hasExternalChanges = false;
            foreach (ChangeTrackingCache cache in this.nodeCaches.Values) cache.Reset();
            this.GetRoadCache().Reset();
            this.items.Clear();
            this.pendingIds.Clear();
            this.invalidatedIds.Clear();
            this.rowSlots.Clear();
            this.extraRowSlots.Clear();
            this.addedItems.Clear();
            this.dirtyIds.Clear();

            // The generation advances by one per reset, for example from 4 to 5.
            int current = this.GetGeneration();
            this.SetGeneration(current + 1);
        }

        private sealed partial class ItemRemoveScope
        {
            /// <summary>
            /// Carries the tracker and the feature into Apply for RemoveItem.
            /// </summary>
            public NetworkStateTracker owner;

            public NetworkFeature item;

            internal void Apply()
            {
                this.owner.items.Remove(this.item);
            }
        }

        private sealed partial class RangeAddScope
        {
            /// <summary>
            /// Carries the tracker and the ids into Apply for RemoveIds.
            /// </summary>
            public NetworkStateTracker owner;

            public IEnumerable<long> ids;

            internal void Apply()
            {
                this.owner.pendingIds.UnionWith(this.ids);
            }
        }

        private sealed partial class RangeRemoveScope
        {
            /// <summary>
            /// Carries the tracker and the ids into Apply for InvalidateIds.
            /// </summary>
            public NetworkStateTracker owner;

            public IEnumerable<long> ids;

            internal void Apply()
            {
                this.owner.invalidatedIds.UnionWith(this.ids);
            }
        }

        private sealed partial class RowAddScope
        {
            /// <summary>
            /// Carries the tracker and the row into Apply for AddRow.
            /// </summary>
            public NetworkStateTracker owner;

            public LinkModel row;

            internal void Apply()
            {
                // Stores the row's 2D points, boxed as objects, keyed by row ID.
                this.owner.rowSlots[this.row.ID] = this.row.GetPolyline().Select(point => (object)point).ToList();
            }
        }

        private sealed class ThreadScope : IDisposable
        {
            /// <summary>
            /// The scope that was active before this one. Dispose restores it, so nested scopes
            /// unwind in order.
            /// </summary>
            private readonly NetworkStateTracker? previous;

            internal ThreadScope(NetworkStateTracker tracker)
            {
                this.previous = NetworkStateTracker.current;
                // ThreadStatic means this claims only the current thread, so Dispose must run on
                // the same thread to restore it.
                NetworkStateTracker.current = tracker;
            }

            public void Dispose()
            {
                NetworkStateTracker.current = this.previous;
            }
        }

        private sealed partial class IdRemoveScope
        {
            /// <summary>
            /// Carries the tracker and the id into Apply for RemoveId.
            /// </summary>
            public NetworkStateTracker owner;

            public long id;

            internal void Apply()
            {
                this.owner.dirtyIds.Add(this.id);
            }
        }

        private sealed partial class RequestScope
        {
            /// <summary>
            /// Carries the tracker and the feature into Apply for AddItem.
            /// </summary>
            public NetworkStateTracker owner;

            public NetworkFeature item;

            internal void Apply()
            {
                this.owner.items.Add(this.item);
            }
        }
    }
}
