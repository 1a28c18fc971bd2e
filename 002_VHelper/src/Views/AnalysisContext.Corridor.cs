/*
 * The members of the main window's host interface that the corridor analysis window calls and that
 * have no counterpart among the members in Interfaces.cs. The window calls several of them under
 * obfuscated names that stand nowhere else; those keep the names the callers write, with the
 * overloads they call. Calls whose argument type matches exactly one member in Interfaces.cs go to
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
    void __n00a3b1e79256a6fb87324742();
    void __n1315a5926771000d2b7bd9f1();
    void __n5340b81367db3dd06047ed82();
    void __na306bf8805f1d273fddc2330();
    void __nb36fc6911590081097fda7fe();
    bool __nc72510b94307cb70d1f8a8ac();
    void ꓸ();
}
