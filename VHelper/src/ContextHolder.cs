/*
 * Holds a ModeKind, a CorridorMatrices value, a FratarResult, a ValidationReport3 and two names,
 * each behind a plain get and set pair with no checks. The fields start as their defaults, null
 * for the objects and names.
 */
using System.Diagnostics;

internal sealed class ContextHolder
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private ModeKind modeKind;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private CorridorMatrices settings;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private FratarResult importOptions;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private ValidationReport3 exportOptions;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string settingsName;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string outputName;

  internal ModeKind GetModeKind() => this.modeKind;

  internal void SetModeKind(ModeKind value) => this.modeKind = value;

  internal CorridorMatrices GetSettings() => this.settings;

  internal void SetSettings(CorridorMatrices value) => this.settings = value;

  internal FratarResult GetImportOptions() => this.importOptions;

  internal void SetImportOptions(FratarResult value) => this.importOptions = value;

  internal ValidationReport3 GetExportOptions() => this.exportOptions;

  internal void SetExportOptions(ValidationReport3 value) => this.exportOptions = value;

  internal string GetSettingsName() => this.settingsName;

  internal void SetSettingsName(string value) => this.settingsName = value;

  internal string GetOutputName() => this.outputName;

  internal void SetOutputName(string value) => this.outputName = value;

  /// <summary>
  /// True when the mode kind equals default(ModeKind). That is also its value until SetModeKind is
  /// called, so a new holder reports true.
  /// </summary>
  internal bool IsModeZero() => this.GetModeKind() == default(ModeKind);
}
