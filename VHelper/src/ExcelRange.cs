/*
 * Holds a worksheet name, a range address, a string callback and a VISSIMNetwork reference. Each
 * member only stores or returns its field. The callback is only kept and handed back here, and no
 * value is checked, so anything not set stays null.
 */
using System;
using System.Diagnostics;

public sealed class ExcelRange
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string worksheetName;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string rangeAddress;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private Action<string> onWrite;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private VHelper.VISSIMNetwork network;

  public string WorksheetName
  {
    get => this.worksheetName;
    set => this.worksheetName = value;
  }

  public string RangeAddress
  {
    get => this.rangeAddress;
    set => this.rangeAddress = value;
  }

  public Action<string> GetOnWrite() => this.onWrite;

  public void SetOnWrite(Action<string> value) => this.onWrite = value;

  public VHelper.VISSIMNetwork GetNetwork() => this.network;

  public void SetNetwork(VHelper.VISSIMNetwork value) => this.network = value;
}
