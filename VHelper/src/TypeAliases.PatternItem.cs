// Global alias (its target is not in the build yet; this file builds once it is).
// StreetLight O-D import entry (Source, mapping settings, link->zone names, List<ReportRow>) = DataSourceHolder.
global using PatternItem = DataSourceHolder;
