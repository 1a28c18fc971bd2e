/*
 * What the bottleneck report's rows show in a cell that has no value.
 */
namespace VHelper
{
    internal static class CorsimReport
    {
        // The same "(none)" the other bottleneck rows write for a missing value.
        internal const string Placeholder = "(none)";
    }
}
