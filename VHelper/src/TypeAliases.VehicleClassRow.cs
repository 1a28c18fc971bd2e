// An alias in its own file, so it builds once its target does.
global using VehicleClassRow = VehicleTypeItem; // the vehicle-class row of the base-data view: DrivingBehaviorWindows builds it from (index, class, network) as NetworkDataView builds VehicleTypeItem.CreateFromComposition(i + 1, class, network)
