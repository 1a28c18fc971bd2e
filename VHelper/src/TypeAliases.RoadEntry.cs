// Global alias (its target is not in the build yet; this file builds once it is).
// Browser/route-editor object-kind row: new RoadEntry(kind, header, count), .Type; ApplyEditorMode/CreateOptionNode take ObjectPanel.
global using RoadEntry = ObjectPanel;
