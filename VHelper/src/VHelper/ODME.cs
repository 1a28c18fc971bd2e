/*
 * The status texts of the ODME link-volume rows (NetworkODMELinkVolumes.Status).
 */
namespace VHelper
{
    internal static class ODME
    {
        internal const string CountMismatchedSharedLink = "Count mismatched on shared link";
        internal const string CountMismatchedTwoWayPair = "Count mismatched on two-way pair";
        internal const string NoExactTargetMatch = "No exact target match";
        internal const string Assigned = "Assigned";
        internal const string CompleteOneWayPairRequired = "Complete one-way pair required";
    }
}
