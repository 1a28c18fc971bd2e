/*
 * Keeps the state of one open network session: file path, helper settings file, loaded network, a
 * lazily built editor and two caches, and republishes changes to them as events. Each event field
 * has a lock-free add and remove pair, and each raise site copies the field to a local before
 * invoking it. ChangeNetwork is the hub: it moves the editor and edit-tracker handlers from the
 * old network to the new one, then announces the switch and any change in readiness. Path, helper
 * file and network raise their events only when the new value differs from the stored one.
 */
using System;
using VHelper;

internal sealed partial class NetworkSession
{
    /// <summary>
    /// Built on the first GetNetworkWrapper call after a network exists and set back to null by
    /// ChangeNetwork, so a new network gets a new editor.
    /// </summary>
    private NetworkEditor networkEditor;
    private string filePath;
    private VISSIMNetwork network;
    /// <summary>
    /// Each of these delegate fields is null while no handler is attached, which is why every raise
    /// site checks for null first.
    /// </summary>
    private EventHandler<ChangeEventArgs> changed;
    private EventHandler refreshed;
    private EventHandler fileChanged;
    private EventHandler pathChanged;
    private EventHandler<ItemEventArgs> itemChanged;
    private EventHandler availabilityChanged;
    private EventHandler reset;
    private EventHandler committed;
    private VHelperFile helperFile;
    /// <summary>
    /// Created with the session and, being readonly, never replaced; GetCache and GetLookupTable
    /// return these same instances for the whole life of the session.
    /// </summary>
    private readonly FilterState filterState = new FilterState();
    private readonly JobCollection jobs = new JobCollection();

    internal NetworkSession()
    {
        // Starts with a fresh helper file, so GetHelperFile returns an object before any file is
        // loaded; only ChangeHelperFile replaces it.
        helperFile = new VHelperFile();
    }

    internal string GetFilePath()
    {
        return this.filePath;
    }

    /// <summary>
    /// Stores the path without raising pathChanged; UpdateFilePath is the route that notifies
    /// listeners.
    /// </summary>
    private void SetFilePath(string path)
    {
        this.filePath = path;
    }

    internal VHelperFile GetHelperFile()
    {
        return this.helperFile;
    }

    internal VISSIMNetwork GetNetwork()
    {
        return this.network;
    }

    private void SetNetwork(VISSIMNetwork value)
    {
        this.network = value;
    }

    /// <summary>
    /// Returns null while no network is loaded. The first call after a network is set builds the
    /// editor and subscribes OnEditorNotification to its changeHandler, so the editor's notifications come back
    /// out as itemChanged with SourceItem.Editor.
    /// </summary>
    internal NetworkEditor GetNetworkWrapper()
    {
        bool needsEditor = this.networkEditor == null && this.GetNetwork() != null;
        if (needsEditor)
        {
            this.networkEditor = new NetworkEditor(this.GetNetwork());
            this.networkEditor.changeHandler += new EventHandler<NotificationArgs>(this.OnEditorNotification);
        }
        return this.networkEditor;
    }

    /// <summary>
    /// A null, empty or whitespace-only path gives false even when a network is loaded, and a valid
    /// path gives false without a network.
    /// </summary>
    internal bool HasNetworkFile()
    {
        return !string.IsNullOrWhiteSpace(this.GetFilePath()) && this.GetNetwork() != null;
    }

    /// <summary>
    /// With no network the &amp;&amp; stops before the edit tracker is touched and the result is
    /// false; otherwise readiness is whatever IsSettled() on the tracker returns.
    /// </summary>
    internal bool IsNetworkReady()
    {
        return this.GetNetwork() != null && this.GetNetwork().GetEditTracker().IsSettled();
    }

    /// <summary>
    /// Two paths name the same file when their full forms match, ignoring letter case as the
    /// file system does; a null or empty path matches nothing.
    /// </summary>
    internal static bool IsSamePath(string first, string second)
    {
        return !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second)
            && string.Equals(System.IO.Path.GetFullPath(first), System.IO.Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
    }

    internal FilterState GetCache()
    {
        return this.filterState;
    }

    internal JobCollection GetLookupTable()
    {
        return this.jobs;
    }

    /// <summary>
    /// Lock-free subscribe: snapshot the field, build the combined delegate, and store it with
    /// CompareExchange only if the field still holds the snapshot. If another thread changed it
    /// meanwhile, the returned value becomes the new snapshot and the loop retries, so no
    /// concurrent add or remove is lost. Every Remove method below runs the same loop with
    /// Delegate.Remove, which leaves the list unchanged when the handler was never added.
    /// </summary>
    internal void AddItemChangedHandler(EventHandler<ChangeEventArgs> value)
    {
        EventHandler<ChangeEventArgs> eventHandler = changed;
        EventHandler<ChangeEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler<ChangeEventArgs>)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveItemChangedHandler(EventHandler<ChangeEventArgs> value)
    {
        EventHandler<ChangeEventArgs> eventHandler = changed;
        EventHandler<ChangeEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler<ChangeEventArgs>)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// Despite the shared name, this overload attaches to refreshed, the event fired by
    /// RaiseRefreshed; the overload is picked by the handler's delegate type.
    /// </summary>
    internal void AddItemChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = refreshed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref refreshed, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveItemChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = refreshed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref refreshed, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void AddFileChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = fileChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref fileChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveFileChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = fileChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref fileChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void AddPathChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = pathChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref pathChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemovePathChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = pathChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref pathChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    /// <summary>
    /// This overload attaches to itemChanged, which ChangeNetwork, ApplyState and editor
    /// notifications raise.
    /// </summary>
    internal void AddItemChangedHandler(EventHandler<ItemEventArgs> value)
    {
        EventHandler<ItemEventArgs> eventHandler = itemChanged;
        EventHandler<ItemEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler<ItemEventArgs>)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref itemChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveItemChangedHandler(EventHandler<ItemEventArgs> value)
    {
        EventHandler<ItemEventArgs> eventHandler = itemChanged;
        EventHandler<ItemEventArgs> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler<ItemEventArgs>)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref itemChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void AddAvailabilityChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = availabilityChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref availabilityChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveAvailabilityChangedHandler(EventHandler value)
    {
        EventHandler eventHandler = availabilityChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref availabilityChanged, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void AddResetHandler(EventHandler value)
    {
        EventHandler eventHandler = reset;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref reset, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RemoveResetHandler(EventHandler value)
    {
        EventHandler eventHandler = reset;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            var value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref reset, value2, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    internal void RaiseItemChanged(CalcState state, string path)
    {
        // samePath is true only for CalcState.OK together with a path that IsSamePath matches
        // against the current file; for any other state IsSamePath is never called and samePath is
        // false.
        bool samePath = state == CalcState.OK && IsSamePath(this.GetFilePath(), path);
        // Copying the field to a local before the null check means a handler removed on another
        // thread between the check and the call cannot leave a null delegate to invoke.
        EventHandler<ChangeEventArgs> eventHandler = this.changed;
        if (eventHandler != null)
        {
            eventHandler(this, new ChangeEventArgs(state, path, samePath));
        }
    }

    internal void UpdateFilePath(string path)
    {
        // String equality is ordinal and case-sensitive, so a path that differs only in letter
        // case counts as a change and raises pathChanged.
        bool unchanged = this.GetFilePath() == path;
        if (!unchanged)
        {
            this.SetFilePath(path);
            EventHandler eventHandler = this.pathChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }

    internal void ChangeHelperFile(VHelperFile file)
    {
        // Passing the instance already held does nothing; any other value, null included, is
        // stored and announced through fileChanged.
        bool unchanged = this.helperFile == file;
        if (!unchanged)
        {
            this.helperFile = file;
            EventHandler eventHandler = this.fileChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Order matters: the old editor and tracker get their handlers handed back before the field is
    /// replaced, because after SetNetwork the old network is no longer reachable here, and
    /// readiness is sampled before and after the swap. Example: switching from no network to one
    /// whose tracker's IsSettled() returns true gives wasReady false and then true, so
    /// availabilityChanged fires after itemChanged.
    /// </summary>
    internal void ChangeNetwork(VISSIMNetwork value)
    {
        bool unchanged = this.network == value;
        if (!unchanged)
        {
            bool hasEditor = this.networkEditor != null;
            if (hasEditor)
            {
                this.networkEditor.changeHandler -= new EventHandler<NotificationArgs>(this.OnEditorNotification);
            }
            // Cleared so the next GetNetworkWrapper builds an editor around the new network
            // instead of reusing one bound to the old network.
            this.networkEditor = null;
            bool wasReady = this.IsNetworkReady();
            bool hadNetwork = this.network != null;
            if (hadNetwork)
            {
                // OnEditTrackerChanged is removed from the outgoing tracker while that tracker
                // can still be reached.
                this.network.GetEditTracker().RemoveChangedHandler(new EventHandler(this.OnEditTrackerChanged));
            }
            this.SetNetwork(value);
            bool hasNetwork = this.network != null;
            if (hasNetwork)
            {
                // The incoming tracker receives the same handler.
                this.network.GetEditTracker().AddChangedHandler(new EventHandler(this.OnEditTrackerChanged));
            }
            EventHandler<ItemEventArgs> eventHandler = this.itemChanged;
            if (eventHandler != null)
            {
                // Raised on every real change of network, including to or from null, with
                // SourceItem.All and no notification details.
                eventHandler(this, new ItemEventArgs(SourceItem.All, null));
            }
            bool readinessChanged = wasReady != this.IsNetworkReady();
            if (readinessChanged)
            {
                EventHandler eventHandler2 = this.availabilityChanged;
                if (eventHandler2 != null)
                {
                    eventHandler2(this, EventArgs.Empty);
                }
            }
        }
    }

    internal void RaiseRefreshed()
    {
        EventHandler eventHandler = this.refreshed;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    internal void AddCommittedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.committed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.committed, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    internal void RemoveCommittedHandler(EventHandler value)
    {
        EventHandler eventHandler = this.committed;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.committed, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    internal void RaiseCommitted()
    {
        EventHandler handler = this.committed;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// With a value, that feature goes to the tracker's AddItem; with null, AddItem gets
    /// NetworkFeature.All only when IsSettled() reports false, so a ready tracker is left as it is.
    /// itemChanged with SourceItem.State is raised in every case, even when no network is loaded
    /// and the tracker was not touched.
    /// </summary>
    internal void ApplyState(NetworkFeature? state)
    {
        bool hasNetwork = this.GetNetwork() != null;
        if (hasNetwork)
        {
            bool hasValue = state.HasValue;
            if (hasValue)
            {
                this.GetNetwork().GetEditTracker().AddItem(state.Value);
            }
            else
            {
                bool notReady = !this.GetNetwork().GetEditTracker().IsSettled();
                if (notReady)
                {
                    this.GetNetwork().GetEditTracker().AddItem(NetworkFeature.All);
                }
            }
        }
        EventHandler<ItemEventArgs> eventHandler = this.itemChanged;
        if (eventHandler != null)
        {
            eventHandler(this, new ItemEventArgs(SourceItem.State, null));
        }
    }

    internal void RaiseReset()
    {
        EventHandler eventHandler = this.reset;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    private void OnEditorNotification(object sender, NotificationArgs e)
    {
        EventHandler<ItemEventArgs> eventHandler = this.itemChanged;
        if (eventHandler != null)
        {
            eventHandler(this, new ItemEventArgs(SourceItem.Editor, e));
        }
    }

    /// <summary>
    /// Forwards any tracker event as availabilityChanged without checking whether readiness really
    /// changed, unlike ChangeNetwork, which compares before and after.
    /// </summary>
    private void OnEditTrackerChanged(object sender, EventArgs e)
    {
        EventHandler eventHandler = this.availabilityChanged;
        if (eventHandler != null)
        {
            eventHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Does nothing once the helper file has been set to null. Each of the three routing start
    /// times is recomputed by GetFirstInRange from the matching list on the network and the file's
    /// WorkingPeriodStartTime, with 0 as the last argument; with no network the ?. operator passes
    /// the lists as null.
    /// </summary>
    internal void RefreshRoutingStartTimes()
    {
        bool noFile = this.helperFile == null;
        if (!noFile)
        {
            this.helperFile.RoutingStartTime = FreewayVolumeCalculator.GetFirstInRange(this.GetNetwork()?.StaticRoutingStartTimes, this.helperFile.WorkingPeriodStartTime, 0);
            this.helperFile.PartialRoutingStartTime = FreewayVolumeCalculator.GetFirstInRange(this.GetNetwork()?.PartialRoutingStartTimes, this.helperFile.WorkingPeriodStartTime, 0);
            this.helperFile.ParkingRoutingStartTime = FreewayVolumeCalculator.GetFirstInRange(this.GetNetwork()?.ParkingRoutingStartTimes, this.helperFile.WorkingPeriodStartTime, 0);
        }
    }
}
