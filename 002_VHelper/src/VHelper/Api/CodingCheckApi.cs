/*
 * Runs a coding check by passing the request, progress callback and cancellation token straight to
 * CodingCheckMapper.CheckCoding and returning its result.
 */
using System;
using System.Threading;

namespace VHelper.Api
{
    public static class CodingCheckApi
    {
        public static CodingCheckResult Run(CodingCheckRequest request, Action<string> progress = null, CancellationToken cancellation = default)
        {
            return CodingCheckMapper.CheckCoding(request, progress, cancellation);
        }
    }
}
