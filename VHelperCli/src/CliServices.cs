/*
 * Bundles the tool's operations as delegate fields. Each takes a request, a string progress
 * callback and a cancellation token, and returns that operation's result. Every field starts bound
 * to a static method in VHelper.Api.
 */
using System;
using System.Threading;
using VHelper.Api;

namespace VHelperCli
{
    /// <summary>
    /// The fields are mutable, so any one can be reassigned on a single instance without affecting
    /// other instances.
    /// </summary>
    internal sealed class CliServices
    {
        internal Func<CodingCheckRequest, Action<string>, CancellationToken, CodingCheckResult> CheckCoding = CodingCheckApi.Run;
        internal Func<NetworkRequest, Action<string>, CancellationToken, NetworkSummary> Summary = NetworkApi.GetSummary;
        internal Func<ListObjectsRequest, Action<string>, CancellationToken, ListObjectsResult> ListObjects = NetworkApi.ListObjects;
        internal Func<EditNetworkRequest, Action<string>, CancellationToken, EditNetworkResult> Edit = NetworkApi.EditNetwork;
        internal Func<DemandRequest, Action<string>, CancellationToken, DemandResult> Demand = DemandApi.Calculate;
        /// <summary>
        /// Summary and ResultsOverview take the same NetworkRequest type but call different API
        /// classes.
        /// </summary>
        internal Func<NetworkRequest, Action<string>, CancellationToken, ResultsOverview> ResultsOverview = ResultsApi.GetOverview;
        internal Func<ResultsRequest, Action<string>, CancellationToken, ResultsTable> ReadResults = ResultsApi.Read;
        internal Func<CountComparisonRequest, Action<string>, CancellationToken, SimulationCountComparison> CompareCounts = ResultsApi.CompareWithCounts;
        internal Func<BottleneckCheckRequest, Action<string>, CancellationToken, BottleneckCheckResult> CheckBottlenecks = ResultsApi.CheckBottlenecks;
    }
}
