/*
 * Runs a demand calculation: the request first goes through DemandBuilder.ValidateDemandRequest
 * and AppInfo2.Verify, and only then does DemandBuilder.Calculate build the result.
 */
using System;
using System.Threading;

namespace VHelper.Api
{
    public static class DemandApi
    {
        public static DemandResult Calculate(DemandRequest request, Action<string> progress = null, CancellationToken cancellation = default)
        {
            DemandBuilder.ValidateDemandRequest(request);
            AppInfo2.Verify(0.1);
            return DemandBuilder.Calculate(request, progress, cancellation);
        }
    }
}
