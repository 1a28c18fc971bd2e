// An alias in its own file, so it builds once its target does.
global using OverlayKind = CalcResult; // the overlay kinds CorridorEditor.MainWindow2 asks about (VolumeBandwidth, QueueZones) are the CalcResult kinds Views.MainWindow2 asks NetworkSelection2 about
