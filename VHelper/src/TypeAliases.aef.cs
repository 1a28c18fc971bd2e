// Global alias (its target is not in the build yet; this file builds once it is).
// Field-data study of a FieldDataStudyItem (kind, site, date, analyst, FilePath): the other version types Study as ServiceRecord.
global using aef = ServiceRecord;
