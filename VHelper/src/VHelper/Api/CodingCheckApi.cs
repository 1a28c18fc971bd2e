/*
 * Runs a coding check: the network path and the licence are checked first, as DemandApi does, before
 * CodingCheckMapper.CheckCoding, whose body needs the network model's types, runs and returns its result.
 */
using System;
using System.Threading;

namespace VHelper.Api
{
    public static class CodingCheckApi
    {
        public static CodingCheckResult Run(CodingCheckRequest request, Action<string> progress = null, CancellationToken cancellation = default)
        {
            InputHelpers.ValidateFilePath(request?.NetworkPath);
            AppInfo2.Verify(0.1);
            return CodingCheckMapper.CheckCoding(request, progress, cancellation);
        }
    }
}
