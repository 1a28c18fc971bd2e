// Global alias, in a file of its own until its target type is in the build.
// The Synchro network drawing: NetworkView builds it from (SynchroNetwork, bool) and shows its visual, as NetworkRenderer.SynchroNetwork does (ezm = GetVisual).
global using SynchroSession = NetworkRenderer;
