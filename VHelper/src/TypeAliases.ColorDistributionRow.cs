// An alias in its own file, so it builds once its target does.
global using ColorDistributionRow = Item; // the colour distribution row of the base-data view: DrivingBehaviorWindows builds it with Create(index + 1, distribution) as NetworkDataView builds Item rows (Item.Create(number, NamedItemGroup)) with the colour entries for the detail grid
