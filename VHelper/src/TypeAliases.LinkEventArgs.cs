// An alias in its own file, so it builds once its target does.
global using LinkEventArgs = SsamConflictEventArgs; // FilterSet raises it with the double-clicked SSAMConflict, as ConflictWindow raises SsamConflictEventArgs(SSAMConflict)
