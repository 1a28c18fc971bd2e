/*
 * Holds a label, a ResultStatus mode and an array of nullable doubles, each behind plain accessors
 * with no checks.
 */
using System.Diagnostics;

internal sealed class ResultRecord
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string label;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private ResultStatus mode;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private double?[] values;

  internal string GetLabel() => this.label;

  internal void SetLabel(string value) => this.label = value;

  internal ResultStatus GetMode() => this.mode;

  internal void SetMode(ResultStatus value) => this.mode = value;

  /// <summary>
  /// True only for ResultStatus.Code; until SetMode is called, the mode is the enum's default
  /// value.
  /// </summary>
  internal bool IsModeTwo() => this.GetMode() == ResultStatus.Code;

  internal double?[] GetValues() => this.values;

  internal void SetValues(double?[] value) => this.values = value;
}
