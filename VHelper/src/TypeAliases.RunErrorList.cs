// Global alias (its target is not in the build yet; this file builds once it is).
// The network's run error messages (list with Count, Find, Where over RunRecord) = VHelper.VISSIMRunErrorMessages.
global using RunErrorList = VHelper.VISSIMRunErrorMessages;
