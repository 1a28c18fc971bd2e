/*
 * The members of the main window's host interface that the routing settings window calls and that
 * have no single counterpart among the members in Interfaces.cs (each takes no argument, and
 * several argument-less members stand there). Map() is GetEditor() (the one member that hands out
 * the NetworkEditor whose DeleteStaticRoutingDecisions the window calls) and Map(FitMetrics) is
 * ShowArea; RefreshDisplay, OnCompositionsChanged and OnVehicleInputsChanged are RefreshView,
 * ShowTrafficCompositions and ShowVehicleInputs (TypeAliases.MainWindow2.cs); the window calls
 * those directly.
 */
internal partial interface AnalysisContext
{
    void RefreshRouting();
    void SaveState();
}
