// Global alias (its target is not in the build yet; this file builds once it is).
// Per-file batch outcome (path = ccf(), output directory = ccg(), error = tue()): Views/MainWindow2.CommandsAndClosures does the same with ErrorReport.
global using CorridorItem = ErrorReport;
