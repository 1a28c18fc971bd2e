// Global alias, in a file of its own until its target type is in the build.
// A movement phase group: SignalPhaseExporter iterates SynchroNode.MovementPhases (Dictionary<string, MovementGroup>) values as cei.
global using cei = MovementGroup;
