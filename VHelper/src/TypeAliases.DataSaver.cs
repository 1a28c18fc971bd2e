// Global alias (its target is not in the build yet; this file builds once it is).
// Link/conflict window the corridor editor opens (Window; an EventHandler and an EventHandler<LinkEventArgs> to subscribe; network setter) = CorridorEditor.FilterSet.
global using DataSaver = CorridorEditor.FilterSet;
