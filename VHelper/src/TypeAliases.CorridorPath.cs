// Global alias, in a file of its own until its target type is in the build.
// A corridor path record: Name, IsValid, GetSegments, entry link (GetFirstLink = GetEntryPath), label (GetValidationMessage = GetLabel), as CorridorPathSet.cs holds it.
global using CorridorPath = FreewayPathRecord;
