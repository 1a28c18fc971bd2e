// An alias in its own file, so it builds once its target does.
global using EditedItemsProvider = NetworkEditor; // the map's editing engine: built from the VISSIMNetwork (new EditedItemsProvider(network), as VHelper.Support builds NetworkEditor) and held by the map view
