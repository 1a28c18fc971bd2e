/*
 * Calls DemandCalculator.mix on the request alone and discards that result, then calls
 * DemandConfig.aczb with 0.1, and returns the full overload's result.
 */
using System;
using System.Threading;

namespace VHelper.Api
{
    public static class DemandApi
    {
        public static DemandResult Calculate(DemandRequest request, Action<string> progress = null, CancellationToken cancellation = default(CancellationToken))
        {
            DemandCalculator.mix(request);
            DemandConfig.aczb(0.1);
            DemandResult result = DemandCalculator.mix(request, progress, cancellation);
            return result;
        }
    }
}
