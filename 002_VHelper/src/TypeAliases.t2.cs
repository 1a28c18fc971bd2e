// Global aliases (helper t2): a type callers name, joined to the type that holds it under another name.
// Edit results: callers test success, read the message and switch on the payload (object ID), as RouteEditorControl.3 does on ValidationResult.
global using ActionResult = ValidationResult;
global using RoutePlanResult = ValidationResult;
global using LayerData = ValidationResult;
// Same constructor (labels, values, locks, row/column targets, read-only), same accessors under obfuscated names (kpz/kqa/aqjr..aqjv).
global using CalibrationResult = LabeledMatrix;
// One time window: StartTime/EndTime, volume (SetSlot = SetVolume, GetSlot = GetTotalVolume), ramp volumes by link (GetLinkVolumes = GetRampVolumes), as FreewayVolumeCalculator fills it.
global using LaneItem = TimeWindowSettings;
// Volume per vehicle type: indexer by type ID, TotalVolume, VolumebyVehicleType (gmv = ResetToVehicleTypes).
global using PassByComboVolume = VehicleVolumes;
// The 4x16 slot matrix owned by a SlotTable; InternalSolverOptions, SaveDataReader and PatternLayout read its Slots and Owner.
global using SlotGrid = VHelper.SlotGrid;
