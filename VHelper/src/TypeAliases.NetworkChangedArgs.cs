// Global alias (its target is not in the build yet; this file builds once it is).
// Map engine change event args: the engine is built from the network with a history like NetworkEditor, whose change event carries NotificationArgs.
global using NetworkChangedArgs = NotificationArgs;
