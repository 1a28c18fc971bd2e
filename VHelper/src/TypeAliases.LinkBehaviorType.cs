// An alias in its own file, so it builds once its target does.
global using LinkBehaviorType = VehicleTypeMix; // VISSIMNetwork.11 types LinkBehaviorTypes with it; VISSIMNetwork.3 declares the same property as Dictionary<int, VehicleTypeMix> (ID, Name)
