/*
 * Declares the contracts that other classes implement: getting a state handler from a provider,
 * reporting progress on cancellable work, loading path entries, routes or link counters from a
 * file path, and resetting. It also declares a delegate for mapping one value to another. No
 * behaviour lives here.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal interface INodeProvider
{
    IStateHandler GetStateHandler();
}

internal interface IStateHandler
{
    bool IsReady();

    object GetState();

    void Release();
}

internal interface IInitializable
{
    void Initialize();
}

internal interface IProgressWorker
{
    void Run(IProgress<int> progress, CancellationToken cancellationToken, bool enabled, List<VHelper.GapTime> gapTimes);

    void Run(int value);

    void Run(bool value);
}

public interface IPathSource
{
    IReadOnlyList<PathEntry> LoadEntries(string path, WorksheetRangeBinding binding);
}

public interface IRouteSource
{
    IReadOnlyList<RouteDescriptor> LoadRoutes(string path, WorksheetRangeBinding binding);
}

public interface ILinkSource
{
    /// <summary>
    /// Unlike the two loaders above, this one is driven by a LinkSet rather than a worksheet range
    /// binding.
    /// </summary>
    IReadOnlyList<KeyCounter> LoadLinks(string path, LinkSet links);
}

public interface IResettable
{
    void Reset();
}

public delegate object ValueTransform(object value);
