/*
 * Holds the working state of one analysis run: its source, a running flag, the diagnostic issues
 * and findings collected so far, and point lists keyed by long id.
 */
using System.Collections.Generic;

internal sealed class AnalysisState {
    internal OsmFileSource Source;
    internal bool IsRunning;
    internal readonly VHelper.VISSIMDiagnosticIssues Issues = new VHelper.VISSIMDiagnosticIssues();
    internal readonly List<VHelper.GradeSeparatedConflictFinding> Findings = new List<VHelper.GradeSeparatedConflictFinding>();
    internal readonly Dictionary<long, List<System.Windows.Point>> PointsByKey = new Dictionary<long, List<System.Windows.Point>>();
}
