// Global alias, in a file of its own until its target type is in the build.
// A controller's phase-conflict map: ConnectorConflictChecker builds it from the PRBC JSON or the controller data and asks it whether two groups conflict, as OverlapPhaseMap (FromJsonWithData, FromControllerData, GetConflictLevel) does.
global using SignalPlan = OverlapPhaseMap;
