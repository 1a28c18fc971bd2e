// Global alias, in a file of its own until its target type is in the build.
// The usage-badge row (ID, UsedBy, Usage): VehicleTypeRow derives from RowBase here and from UsageRowBase in Methods.VisualTools.
global using RowBase = UsageRowBase;
