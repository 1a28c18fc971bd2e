/*
 * Records a review issue on a network, skipping one that matches an issue already recorded.
 */
using System.Collections.Generic;
using System.Windows;
using VHelper;
using Views;

internal static partial class AppUtilities
{
    public static void AddIssueRecord(VISSIMNetwork network, string oldobject, string newobject, string type, Point coord = default(Point), ZoneType? zonetype = null, long? linkid = null, long? lanenumber = null, long? linkindex = null, ReviewRecord record = null, bool copiedobject = false, VISSIMDiagnosticIssues errordiagnoses = null, IssueSeverity severity = default(IssueSeverity), IEnumerable<long> relatedids = null)
    {
        ReviewIssue issue = new ReviewIssue(oldobject, newobject, type, coord, zonetype, linkid, lanenumber, linkindex, record, copiedobject);
        issue.SetCategory(severity);
        issue.SetLinkIds(relatedids == null ? new System.Collections.Generic.List<long>() : new System.Collections.Generic.List<long>(relatedids));
        // Falls back to the network's own ErrorMessages when no list is given. The lock makes the
        // existence test and the add one step, so concurrent callers cannot both add matching
        // issues.
        errordiagnoses = errordiagnoses ?? network.ErrorMessages;
        lock (errordiagnoses)
        {
            if (!errordiagnoses.Exists(e => e.Item == issue.Item && e.Description == issue.Description && e.ActionOrOutcome == issue.ActionOrOutcome))
            {
                errordiagnoses.Add(issue);
            }
        }
    }
}
