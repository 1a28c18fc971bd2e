/*
 * The other version's names for recording a review issue on a network; each leads to
 * AppUtilities.AddIssueRecord. Left at null, the issue list is the network's own.
 */
using System.Collections.Generic;
using System.Windows;
using VHelper;
using Views;

internal static partial class DiagnosticReporter
{
	internal static void AddVISSIMDiagnosticIssue(VISSIMNetwork network, string oldobject, string newobject, string type, Point coord, ZoneType? zonetype = null, long? linkid = null, long? lanenumber = null, long? linkindex = null, ReviewRecord record = null, bool copiedobject = false, VISSIMDiagnosticIssues issues = null, IssueSeverity group = default(IssueSeverity), IEnumerable<long> relatedids = null)
	{
		AppUtilities.AddIssueRecord(network, oldobject, newobject, type, coord, zonetype, linkid, lanenumber, linkindex, record, copiedobject, issues, group, relatedids);
	}

	internal static void AddIssue(VISSIMNetwork network, string oldobject, string newobject, string type, Point coord, ZoneType? zonetype, long? linkid, long? lanenumber, long? linkindex, ReviewRecord record, bool copiedobject, VISSIMDiagnosticIssues issues, IssueSeverity severity, IEnumerable<long> relatedids)
	{
		AppUtilities.AddIssueRecord(network, oldobject, newobject, type, coord, zonetype, linkid, lanenumber, linkindex, record, copiedobject, issues, severity, relatedids);
	}

	internal static void ReportIssue(VISSIMNetwork network, string oldobject, string newobject, string type, Point coord, ZoneType? zonetype, long? linkid, long? lanenumber, long? linkindex, ReviewRecord record, bool copiedobject, VISSIMDiagnosticIssues issues, IssueSeverity severity, IEnumerable<long> relatedids)
	{
		AppUtilities.AddIssueRecord(network, oldobject, newobject, type, coord, zonetype, linkid, lanenumber, linkindex, record, copiedobject, issues, severity, relatedids);
	}

	internal static void Report(VISSIMNetwork network, string oldobject, string newobject, string type, Point coord = default(Point), ZoneType? zonetype = null, long? linkid = null, long? lanenumber = null, long? linkindex = null, ReviewRecord record = null, bool copiedobject = false, VISSIMDiagnosticIssues issues = null, IssueSeverity severity = default(IssueSeverity), IEnumerable<long> relatedids = null)
	{
		AppUtilities.AddIssueRecord(network, oldobject, newobject, type, coord, zonetype, linkid, lanenumber, linkindex, record, copiedobject, issues, severity, relatedids);
	}

	internal static void EventCenterMessageBox(VISSIMNetwork network, string title, string message, string type)
	{
		AppUtilities.AddIssueRecord(network, title, message, type, default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
	}

	/// <summary>
	/// Recorded as an error; the link, decision and route the callers name are always null.
	/// </summary>
	internal static void Error(VISSIMNetwork network, string title, string message, string type, Point coord, object link = null, object decision = null, object route = null)
	{
		AppUtilities.AddIssueRecord(network, title, message, type, coord, null, null, null, null, null, false, null, IssueSeverity.Error, null);
	}
}
