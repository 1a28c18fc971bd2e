/*
 * Keeps a process-wide IAnalysisCommand that callers can swap, falling back to a built-in default.
 * Also defines a handle for one queued job that carries its request and name and may own a
 * cancellation source. Disposing the handle is what unregisters it from its JobCollection and
 * releases the source.
 */
using System;
using System.Threading;

internal static class ServiceLocator
{
    internal static readonly IAnalysisCommand DefaultInstance = new DefaultService();
    internal static readonly string VersionLabel = string.Concat("Version ", AppInfo2.assemblyVersion.ToString(3));
    /// <summary>
    /// Static initializers run in textual order, so DefaultInstance is already set when this field
    /// copies it.
    /// </summary>
    private static IAnalysisCommand currentInstance = DefaultInstance;

    internal static IAnalysisCommand GetInstance()
    {
        return currentInstance;
    }

    /// <summary>
    /// Passing null restores the default instead of storing null.
    /// </summary>
    internal static void SetInstance(IAnalysisCommand runtime)
    {
        currentInstance = runtime ?? DefaultInstance;
    }

    /// <summary>
    /// An explicit argument wins; otherwise the current instance is used.
    /// </summary>
    internal static IAnalysisCommand ResolveOrDefault(IAnalysisCommand runtime)
    {
        return runtime ?? currentInstance;
    }

    /// <summary>
    /// Without a window to show them in, warnings and errors go to the application log.
    /// </summary>
    private sealed class DefaultService : IAnalysisCommand
    {
        public DefaultService()
        {
        }

        public void LogWarning(string message)
        {
            AppUtilities.Log.Warn(message);
        }

        public void LogError(string message, Exception exception)
        {
            AppUtilities.Log.Error(exception, message);
        }
    }
}

internal sealed class CancellableOperation : IDisposable
{
    private readonly JobCollection owner;
    private readonly CancellationTokenSource cancellationSource;
    private readonly TaskKind request;
    private readonly string name;

    /// <summary>
    /// Without createCancellationSource the handle cannot be cancelled, and Cancel2 and Dispose
    /// skip the source.
    /// </summary>
    internal CancellableOperation(JobCollection owner, TaskKind preparedRun, string simulationConfigurationSignature, bool createCancellationSource)
    {
        this.owner = owner;
        request = preparedRun;
        name = simulationConfigurationSignature;
        if (createCancellationSource)
        {
            cancellationSource = new CancellationTokenSource();
        }
    }

    internal TaskKind GetRequest()
    {
        return request;
    }

    internal string GetName()
    {
        return name;
    }

    internal bool IsCancellable()
    {
        return cancellationSource != null;
    }

    /// <summary>
    /// Returns CancellationToken.None for non-cancellable handles, so callers can always pass a
    /// token.
    /// </summary>
    internal CancellationToken GetCancellationToken()
    {
        return cancellationSource != null ? cancellationSource.Token : CancellationToken.None;
    }

    internal ImportResult GetResult()
    {
        return JobCollection.CategorizeState(GetRequest());
    }

    internal void Cancel2()
    {
        if (cancellationSource != null)
        {
            cancellationSource.Cancel();
        }
    }

    /// <summary>
    /// Removes itself from the owner before disposing the source.
    /// </summary>
    public void Dispose()
    {
        owner.RemoveJob(this);
        if (cancellationSource != null)
        {
            cancellationSource.Dispose();
        }
    }
}
