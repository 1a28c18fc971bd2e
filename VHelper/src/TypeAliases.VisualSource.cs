// Global alias, in a file of its own until its target type is in the build.
// Ring-barrier controller file root: callers read only .Controller (Sequence, signal groups, detectors), as on VHelper.PRBC.
global using VisualSource = VHelper.PRBC;
