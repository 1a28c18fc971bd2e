// An alias in its own file, so it builds once its target does.
global using DisplayItem = ObjectPanel; // the object-type row of a browser list: new DisplayItem(NetworkObjectKind, name, count) as ObjectPanel(type, displayName, count), with Type/DisplayName/Count/IconSource/DisplayControlsVisibility
