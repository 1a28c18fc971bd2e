// Global alias (its target is not in the build yet; this file builds once it is).
// O-D estimation session (IsVissim, Original, Targets, Zones; djt = the static link key) = VHelper.NetworkODMESession.
global using NetworkScenario = VHelper.NetworkODMESession;
