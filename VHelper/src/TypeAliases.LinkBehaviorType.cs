// An alias in its own file, so it builds once its target does.
global using LinkBehaviorType = VehicleTypeMix; // VISSIMNetwork.ChangeFlags types LinkBehaviorTypes with it; VISSIMNetwork.Import declares the same property as Dictionary<int, VehicleTypeMix> (ID, Name)
