// Global alias (its target is not in the build yet; this file builds once it is).
// Main window's document model: GetDocumentModel() returns the changeTracker field, a NetworkSession.
global using DocumentModel = NetworkSession;
