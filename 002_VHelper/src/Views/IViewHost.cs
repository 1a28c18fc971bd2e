/*
 * The host a view or window reports back to (the main window): network, map and evaluation
 * button refreshes, and batched updates of compositions and vehicle inputs.
 */
namespace Views
{
    internal interface IViewHost
    {
        void RefreshDisplay();
        void Refresh(NetworkObjectKind kind);
        void BeginUpdate();
        void EndUpdate();
        void OnCompositionsChanged();
        void OnVehicleInputsChanged();
        void OnNetworkLoaded(TrafficAssignment assignment);
        void RefreshMap();
        void BeginEvaluationImport();
        void EvalButton1Status();
        void EvalButton2Status();
    }
}
