/*
 * Holds a CorridorODMEResultRecord, a SignalSettings value and a list of LinkSegment2 items. Each
 * member reads or writes its field directly, with no checks or copying, so anything never set
 * stays null.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class OdmeResultHolder
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private VHelper.CorridorODMEResultRecord odmeResult;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private SignalSettings vehicleClass;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private List<LinkSegment2> vehicles;

  public VHelper.CorridorODMEResultRecord GetOdmeResult() => this.odmeResult;

  public void SetOdmeResult(VHelper.CorridorODMEResultRecord value) => this.odmeResult = value;

  public SignalSettings VehicleClass
  {
    get => this.vehicleClass;
    set => this.vehicleClass = value;
  }

  /// <summary>
  /// Returns the stored list itself, so a caller's changes are seen by every other holder of this
  /// object.
  /// </summary>
  public List<LinkSegment2> GetVehicles() => this.vehicles;

  public void SetVehicles(List<LinkSegment2> value) => this.vehicles = value;
}
