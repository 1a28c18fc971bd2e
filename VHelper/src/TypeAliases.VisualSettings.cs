// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkView.LoadVisualNetwork passes it to VISSIMVisualBuilder.CreateMainVisual as odArcData, whose type is ItemCollection2.
global using VisualSettings = ItemCollection2;
