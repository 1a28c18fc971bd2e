// Global alias, in a file of its own until its target type is in the build.
// A queue counter: VISSIMNetwork.Import and MainWindow2.MapViewAndExport hold QueueCounters as Dictionary<long, LinkConnector>; VISSIMNetwork.GraphAndLaneChange/.ChangeFlags name the value VISSIMQueueCounter.
global using VISSIMQueueCounter = LinkConnector;
