// An alias in its own file, so it builds once its target does.
global using EventLogger = NetworkSelection2; // the map overlay selection: CorridorEditor.MainWindow2 asks it IsOverlayShown(OverlayKind.VolumeBandwidth/QueueZones) where Views.MainWindow2 asks its NetworkSelection2 HasKind(CalcResult.VolumeBandwidth/QueueZones)
