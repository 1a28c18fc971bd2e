// Global alias (its target is not in the build yet; this file builds once it is).
// Base of ExcelRangeReader (reads NameCodeMap rows from a path and a WorksheetRange) = NameCodeReaderBase.
global using mb = NameCodeReaderBase;
