// Global alias (its target is not in the build yet; this file builds once it is).
// Item of VISSIMNetwork.ErrorMessages (Item text, category) = ReviewIssue, the list's element type.
global using DiagnosticIssue = ReviewIssue;
