/*
 * Keeps an ordered list of operations, each tagged with a TaskKind, and raises one change event
 * whenever an entry is added or removed. AddJob builds the operation with a reference back to this
 * collection, appends it and notifies. RunJob wraps AddJob in a using block, so the operation is
 * disposed after the callback returns or throws. The Find methods return the most recently added
 * match. Static helpers map TaskKind values to an ImportResult category and to idle, terminal and
 * failed checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

sealed class JobCollection
{
    /// <summary>
    /// Private, so handlers are attached and detached only through AddChangedHandler and
    /// RemoveChangedHandler.
    /// </summary>
    event EventHandler changed;
    readonly List<CancellableOperation> jobs = new List<CancellableOperation>();

    internal void AddChangedHandler(EventHandler act)
    {
        // Delegate.Combine returns act unchanged when changed is still null, so the first handler
        // needs no special case.
        changed = (EventHandler)Delegate.Combine(changed, act);
    }

    internal void RemoveChangedHandler(EventHandler act)
    {
        changed = (EventHandler)Delegate.Remove(changed, act);
    }

    internal bool HasJobs()
    {
        return jobs.Count > 0;
    }

    internal CancellableOperation GetLastJob()
    {
        return jobs.LastOrDefault();
    }

    internal bool ContainsState(TaskKind ct)
    {
        return jobs.Any((CancellableOperation x) => x.GetRequest() == ct);
    }

    internal bool HasPendingJob()
    {
        // Pending means a job whose Kind is Cancel; FindLastPendingJob applies the same test.
        return jobs.Any((CancellableOperation x) => x.GetRequest() == TaskKind.Cancel);
    }

    internal CancellableOperation FindLastJob(TaskKind ct)
    {
        return jobs.LastOrDefault((CancellableOperation x) => x.GetRequest() == ct);
    }

    internal CancellableOperation FindLastPendingJob()
    {
        return jobs.LastOrDefault((CancellableOperation x) => x.GetRequest() == TaskKind.Cancel);
    }

    internal void RunJob(TaskKind visVersion, string strStatus, Action<CancellableOperation> act, bool be_QEControl)
    {
        using (CancellableOperation visWork = this.AddJob(visVersion, strStatus, be_QEControl))
        {
            act(visWork);
        }
    }

    internal CancellableOperation AddJob(TaskKind visVersion, string strStatus, bool be_QEControl)
    {
        CancellableOperation visWork = new CancellableOperation(this, visVersion, strStatus, be_QEControl);
        jobs.Add(visWork);
        // Raised after the add, so handlers already see the new job in the list.
        changed?.Invoke(this, EventArgs.Empty);
        return visWork;
    }

    internal void RemoveJob(CancellableOperation visWork)
    {
        // Remove returns false for a job that is not in the list, such as one removed twice, and
        // then no event is raised.
        if (jobs.Remove(visWork))
        {
            changed?.Invoke(this, EventArgs.Empty);
        }
    }

    internal static ImportResult CategorizeState(TaskKind visVersion)
    {
        // Version_9 and Version_11 share one category; any kind not listed here maps to Unknown.
        switch (visVersion)
        {
            case TaskKind.Version_8:
                return ImportResult.vmerge;
            case TaskKind.Version_9:
            case TaskKind.Version_11:
                return ImportResult.phVWR11_0;
            case TaskKind.VersionRTC:
                return ImportResult.Desktop80;
            default:
                return ImportResult.Unknown;
        }
    }

    internal static bool IsIdleState(TaskKind visVersion)
    {
        // Only Version_8 counts as idle, and IsTerminalState also returns true for it.
        return visVersion == TaskKind.Version_8;
    }

    internal static bool IsTerminalState(TaskKind visVersion)
    {
        // Gives true for Version_8, VersionRTC and Version_11, and false for every other kind,
        // including Version_9.
        if (visVersion != TaskKind.Version_8 && visVersion != TaskKind.VersionRTC)
        {
            return visVersion == TaskKind.Version_11;
        }
        return true;
    }

    internal static bool IsFailedState(TaskKind visVersion)
    {
        // Only VersionRTC maps to Desktop80, so this is true for VersionRTC alone.
        return CategorizeState(visVersion) == ImportResult.Desktop80;
    }
}
