// Global alias.
// NumberComparer.IsFinite (NetworkODMESession's snapshot and input checks) = FloatingPointExtensions.IsFinite.
global using NumberComparer = FloatingPointExtensions;
