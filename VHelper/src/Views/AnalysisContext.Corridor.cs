/*
 * The members of the main window's host interface that the corridor analysis window calls and that
 * have no counterpart among the members in Interfaces.cs. The window's calls to obfuscated host
 * members that stand nowhere else are moved aside (CorridorAnalysisWindow.Aside.cs). Calls whose argument type matches exactly one member in Interfaces.cs go to
 * that member (ZoomToExtent(FitMetrics) = ShowArea, Update(NetworkSelection) = ShowSelection,
 * Update(int) = SetProgress, GetViewControl = GetResultsView, BeginBatch/EndBatch =
 * BeginUpdate/EndUpdate, AddRefreshRequestedHandler and the obfuscated remover beside it =
 * AddStateChangedHandler/RemoveStateChangedHandler).
 */
using System;

internal partial interface AnalysisContext
{
    void ClearOutput();
    void ClearResults();
    void ClearSelection();
    void CommitCalibration();
    void CommitOptimization();
    /// <summary>
    /// False while an edit in the host cannot be committed.
    /// </summary>
    bool CommitPendingEdits();
    void EndRun();
    void Invalidate();
    bool IsMapVisible();
    void MarkFileDirty();
    void NotifyNetworkChanged();
    void OnResultsApplied();
    void OnStaticRoutingsCleared();
    void OnVehicleCompositionsCleared();
    void OnVehicleInputsCleared();
    void Refresh();
    void RefreshMapOverlays();
    void ResetDefaults();
    void ResetView();
    void ShowLinkConnectorLabels();
    void ShowWarnings();
}
