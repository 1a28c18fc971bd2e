// Global alias: the corridor editor's object kinds are Views.NetworkObjectKind; the editor's own copy
// (CorridorEditor.NetworkObjectKind, its first 26 members in the same order) stood twice and is dropped.
global using NetworkObjectKind = Views.NetworkObjectKind;
