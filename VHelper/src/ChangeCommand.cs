/*
 * Records an undoable network edit as matching lists of apply and revert actions, built by helper
 * methods that each capture what they need when called. Apply runs the link set, then the apply
 * actions in recorded order, then the optional network Action. Revert runs the link set, then the
 * revert actions in reverse order, then the Action again. An optional state provider takes a
 * snapshot string before the first Apply and after each Apply, and CanApply and CanRevert compare
 * the current string with those snapshots.
 */
using System;
using System.Collections.Generic;
using VHelper;

/// <summary>
/// Undoable change to a network, recorded as pairs of apply and revert steps.
/// </summary>
internal sealed partial class ChangeCommand : ChangeTracker
{
    private readonly Func<string> stateProvider;
    private string stateBefore;
    private string stateAfter;
    private readonly List<Action> applySteps = new List<Action>();
    private readonly List<Action> revertSteps = new List<Action>();
    private readonly NetworkActionQueue linkSet = new NetworkActionQueue();

    public ChangeCommand(string description, Func<string> stateProvider = null)
    {
        this.Description = description;
        this.stateProvider = stateProvider;
    }

    public string Description { get; }

    public NetworkActionQueue GetLinkSet()
    {
        return this.linkSet;
    }

    public Action<VISSIMNetwork> Action { get; set; }

    public Func<string> Blocked { get; set; }

    public bool IsUnblocked
    {
        // True only while no step has been recorded.
        get { return this.applySteps.Count == 0; }
    }

    public void AddStep(Action apply, Action revert)
    {
        this.applySteps.Add(apply);
        this.revertSteps.Add(revert);
    }

    public void AddValueChange<T>(Action<T> setter, T oldValue, T newValue)
    {
        AddStep(() => setter(newValue), () => setter(oldValue));
    }

    /// <summary>
    /// The removed value is captured now, when the step is recorded; if the key is absent no step
    /// is added, so a later Revert inserts nothing.
    /// </summary>
    public void RemoveEntry<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
    {
        TValue removed;
        if (!dictionary.TryGetValue(key, out removed))
        {
            return;
        }
        AddStep(() => dictionary.Remove(key), () => dictionary[key] = removed);
    }

    /// <summary>
    /// A missing key leaves previous null, and ApplyEntry treats null as removal, so revert deletes
    /// a key that did not exist before.
    /// </summary>
    public void SetEntry<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue value) where TValue : class
    {
        TValue previous;
        dictionary.TryGetValue(key, out previous);
        AddStep(() => ApplyEntry(dictionary, key, value), () => ApplyEntry(dictionary, key, previous));
    }

    public void RemoveRoad(VISSIMNetwork network, long roadId)
    {
        var context = new RoadLookupContext();
        context.network = network;
        context.roadId = roadId;
        context.road = context.network.GetRoad(context.roadId);
        // No step is added when the road is not in the network, so nothing is removed or restored.
        if (context.road == null)
        {
            return;
        }
        AddStep(context.Apply, context.Revert);
    }

    public void SetRoad(VISSIMNetwork network, long roadId, LinkModel road)
    {
        var context = new RoadAssignmentContext();
        context.network = network;
        context.roadId = roadId;
        context.road = road;
        context.previousRoad = context.network.GetRoad(context.roadId);
        AddStep(context.Apply, context.Revert);
    }

    public void RemoveItem<T>(IList<T> list, T item)
    {
        // The index is captured when the apply action runs, not when the step is recorded. Revert
        // inserts only if the item was found, and clamps the position to the list's current
        // length. Example: removing b from [a, b, c] stores 1; if the list is later [a], revert
        // inserts at 1, giving [a, b].
        int index = -1;
        AddStep(
            () =>
            {
                index = list.IndexOf(item);
                if (index >= 0)
                {
                    list.RemoveAt(index);
                }
            },
            () =>
            {
                if (index >= 0)
                {
                    list.Insert(Math.Min(index, list.Count), item);
                }
            });
    }

    private static void ApplyEntry<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue value) where TValue : class
    {
        if (value == null)
        {
            dictionary.Remove(key);
        }
        else
        {
            dictionary[key] = value;
        }
    }

    public void Apply(VISSIMNetwork network)
    {
        // The before-state is taken only on the first Apply, so a redo keeps the original
        // snapshot.
        if (this.stateBefore == null && this.stateProvider != null)
        {
            this.stateBefore = this.stateProvider();
        }
        GetLinkSet().Apply(network);
        foreach (var step in this.applySteps)
        {
            step();
        }
        this.Action?.Invoke(network);
        if (this.stateProvider != null)
        {
            this.stateAfter = this.stateProvider();
        }
    }

    public void Revert(VISSIMNetwork network)
    {
        GetLinkSet().Apply(network);
        // Reverse order, so each revert action sees the state its apply action left behind.
        for (int i = this.revertSteps.Count - 1; i >= 0; i--)
        {
            this.revertSteps[i]();
        }
        this.Action?.Invoke(network);
    }

    public bool CanRevert(VISSIMNetwork network)
    {
        // Without a provider, reverting is always allowed; otherwise the network must still match
        // the after-state.
        return this.stateProvider == null || this.stateProvider() == this.stateAfter;
    }

    public bool CanApply(VISSIMNetwork network)
    {
        // Also allowed when no Apply has run yet, because stateBefore is still null.
        return this.stateProvider == null || this.stateBefore == null || this.stateProvider() == this.stateBefore;
    }

    private sealed partial class RoadLookupContext
    {
        public VISSIMNetwork network;
        public long roadId;
        public LinkModel road;

        internal void Apply()
        {
            network.RemoveRoad(roadId);
        }

        /// <summary>
        /// Puts the removed road back under its id, wired to its links again.
        /// </summary>
        internal void Revert()
        {
            network.ReplaceRoad(roadId, road);
        }
    }

    private sealed partial class RoadAssignmentContext
    {
        public VISSIMNetwork network;
        public long roadId;
        public LinkModel road;
        public LinkModel previousRoad;

        internal void Apply()
        {
            network.ReplaceRoad(roadId, road);
        }

        /// <summary>
        /// Restores the road held before; when there was none, the id is removed again.
        /// </summary>
        internal void Revert()
        {
            network.ReplaceRoad(roadId, previousRoad);
        }
    }
}
