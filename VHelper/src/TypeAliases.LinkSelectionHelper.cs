// The corridor/path pickers of the corridor editor's windows: TravelTimeImportWindow and DcpBuilderWindow build them
// from (start combo, end combo, button, link-id box) and drive them from the two combos' SelectionChanged and the
// button's Click exactly as ImportWindow and LaneSelectionWindow drive Views.PathSelectionController
// (OnCorridorChanged(file) / OnCorridorChanged() / OnPathChanged() / ShowLinkConnectorSequence()).
global using LinkSelectionHelper = Views.PathSelectionController;
global using PathSelector = Views.PathSelectionController;
