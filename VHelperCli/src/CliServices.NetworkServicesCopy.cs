/*
 * Holds the command line's API operations as reassignable delegate fields, each bound at
 * construction to a static API method, so callers invoke an operation through an instance rather
 * than the API class directly.
 */
namespace VHelperCli
{
    using System;
    using System.Threading;
    using VHelper.Api;

    /// <summary>
    /// Service aggregator over the API entry points used by the command line.
    /// </summary>
    internal sealed class CliServices
    {
        /// <summary>
        /// Every field is writable, not readonly, so code holding the instance can rebind it; each
        /// delegate takes a request, an Action&lt;string&gt; and a CancellationToken.
        /// </summary>
        internal Func<CodingCheckRequest, Action<string>, CancellationToken, CodingCheckResult> CheckCoding =
            CodingCheckApi.Run;
        internal Func<NetworkRequest, Action<string>, CancellationToken, NetworkSummary> Summary =
            NetworkApi.GetSummary;
        internal Func<ListObjectsRequest, Action<string>, CancellationToken, ListObjectsResult> ListObjects =
            NetworkApi.ListObjects;
        internal Func<EditNetworkRequest, Action<string>, CancellationToken, EditNetworkResult> Edit =
            NetworkApi.EditNetwork;
        internal Func<DemandRequest, Action<string>, CancellationToken, DemandResult> Demand =
            DemandApi.Calculate;
    }
}
