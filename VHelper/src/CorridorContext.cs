/*
 * Holds the inputs and outputs of one corridor calibration step in private fields, reachable only
 * through paired Get and Set methods within the assembly. The setters store what they are given
 * with no checks, so null is accepted. Nothing is initialized, so each getter returns null, false
 * or zero until its setter has run. Callers must therefore set a value before they read it.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class CorridorContext {
    private VISSIMNetwork network;
    private FreewayCorridorDefinition corridorDefinition;
    private CorridorDemandClass demandClass;
    private SignalSettings settings;
    /// <summary>
    /// The lists are stored by reference, so changes made through the caller's list after
    /// SetRecords are seen by later GetRecords calls.
    /// </summary>
    private IList<NetworkElement> records;
    private IList<NetworkElement> secondaryRecords;
    private CorridorRouter options;
    private bool isEnabled;
    private RoutingEnums.VehicleClass mode;
    /// <summary>
    /// state and result are set independently, and nothing here keeps them consistent with each
    /// other.
    /// </summary>
    private CalibrationResult state;
    /// <summary>
    /// Starts at 0; SetIndex accepts any int, including negative values, and checks no bounds
    /// against either list.
    /// </summary>
    private int index;
    private CorridorODMEResultRecord result;

    internal VISSIMNetwork GetNetwork() {
        return network;
    }

    internal void SetNetwork(VISSIMNetwork value) {
        network = value;
    }

    internal FreewayCorridorDefinition GetCorridorDefinition() {
        return corridorDefinition;
    }

    internal void SetCorridorDefinition(FreewayCorridorDefinition value) {
        corridorDefinition = value;
    }

    internal CorridorDemandClass GetDemandClass() {
        return demandClass;
    }

    internal void SetDemandClass(CorridorDemandClass value) {
        demandClass = value;
    }

    internal SignalSettings GetSettings() {
        return settings;
    }

    internal void SetSettings(SignalSettings value) {
        settings = value;
    }

    internal IList<NetworkElement> GetRecords() {
        return records;
    }

    internal void SetRecords(IList<NetworkElement> value) {
        records = value;
    }

    internal IList<NetworkElement> GetSecondaryRecords() {
        return secondaryRecords;
    }

    internal void SetSecondaryRecords(IList<NetworkElement> value) {
        secondaryRecords = value;
    }

    internal CorridorRouter GetOptions() {
        return options;
    }

    internal void SetOptions(CorridorRouter value) {
        options = value;
    }

    internal bool GetIsEnabled() {
        return isEnabled;
    }

    internal void SetIsEnabled(bool value) {
        isEnabled = value;
    }

    internal RoutingEnums.VehicleClass GetMode() {
        return mode;
    }

    internal void SetMode(RoutingEnums.VehicleClass value) {
        mode = value;
    }

    internal CalibrationResult GetState() {
        return state;
    }

    internal void SetState(CalibrationResult value) {
        state = value;
    }

    internal int GetIndex() {
        return index;
    }

    internal void SetIndex(int value) {
        index = value;
    }

    internal CorridorODMEResultRecord GetResult() {
        return result;
    }

    internal void SetResult(CorridorODMEResultRecord value) {
        result = value;
    }
}
