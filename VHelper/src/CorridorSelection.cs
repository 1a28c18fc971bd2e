/*
 * A plain mutable holder with no checks: each setter overwrites its value, each getter returns the
 * last value set, and everything, Route included, stays null until it is assigned.
 */
using MapControl;
using VHelper;

/// <summary>
/// Holds the state of a freeway corridor selection: the selected input, the route,
/// the primary and secondary corridor definitions and an optional id.
/// </summary>
internal sealed class CorridorSelection
{
  private VehicleInput2 _selection;
  private FreewayCorridorDefinition _primaryCorridor;
  private FreewayCorridorDefinition _secondaryCorridor;
  /// <summary>
  /// Nullable, so "no id" is kept apart from any real value.
  /// </summary>
  private long? _id;

  public VehicleInput2 GetSelection() { return _selection; }
  public void SetSelection(VehicleInput2 selection) { _selection = selection; }
  public RouteChoice Route { get; set; }
  public FreewayCorridorDefinition GetPrimaryCorridor() { return _primaryCorridor; }
  public void SetPrimaryCorridor(FreewayCorridorDefinition definition) { _primaryCorridor = definition; }
  public FreewayCorridorDefinition GetSecondaryCorridor() { return _secondaryCorridor; }
  public void SetSecondaryCorridor(FreewayCorridorDefinition definition) { _secondaryCorridor = definition; }
  public long? GetId() { return _id; }
  public void SetId(long? id) { _id = id; }
}
