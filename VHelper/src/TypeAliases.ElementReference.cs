// Global alias (its target is not in the build yet; this file builds once it is).
// Stored position on an element (target, value getter/setter, optional getter/setter, Kind, ID, SetAttachment, SetIdSetter) = ValueBinding.
global using ElementReference = ValueBinding;
