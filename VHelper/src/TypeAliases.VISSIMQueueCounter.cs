// Global alias, in a file of its own until its target type is in the build.
// A queue counter: VISSIMNetwork.3 and MainWindow2.3 hold QueueCounters as Dictionary<long, LinkConnector>; VISSIMNetwork.2.2/.11 name the value VISSIMQueueCounter.
global using VISSIMQueueCounter = LinkConnector;
