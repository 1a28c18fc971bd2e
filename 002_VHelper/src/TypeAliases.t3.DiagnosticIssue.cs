// Global alias from helper t3 (its target is not in the build yet; this file builds once it is).
// Item of VISSIMNetwork.ErrorMessages (Item text, GetFixDetail) = ConflictIssue, the list's element type.
global using DiagnosticIssue = ConflictIssue;
