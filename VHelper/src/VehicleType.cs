/*
 * Describes a vehicle type with an ID, a name, a list of allowed integer IDs, a display color and
 * a flag for using that color. The list and the color use paired getter and setter methods instead
 * of properties.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Media;

public sealed class VehicleType
{
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private int id;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private string name;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private List<int> allowedIds = new List<int>();
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private bool useVehicleTypeColor;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private System.Windows.Media.Color color = System.Windows.Media.Colors.Black;

  public VehicleType()
  {
  }

  public int ID
  {
    get
    {
      return this.id;
    }
    set
    {
      this.id = value;
    }
  }

  public string Name
  {
    get
    {
      return this.name;
    }
    set
    {
      this.name = value;
    }
  }

  /// <summary>
  /// Returns the stored list itself, so adding or removing items changes this type's allowed IDs.
  /// </summary>
  public List<int> AllowedIds()
  {
    return this.allowedIds;
  }

  /// <summary>
  /// Keeps the caller's list by reference without copying it, and after null is passed the getter
  /// returns null.
  /// </summary>
  public void AllowedIds(List<int> value)
  {
    this.allowedIds = value;
  }

  public bool UseVehicleTypeColor
  {
    get
    {
      return this.useVehicleTypeColor;
    }
    set
    {
      this.useVehicleTypeColor = value;
    }
  }

  /// <summary>
  /// Returns Black until a color is set, whatever UseVehicleTypeColor holds.
  /// </summary>
  public System.Windows.Media.Color Color()
  {
    return this.color;
  }

  public void Color(System.Windows.Media.Color value)
  {
    this.color = value;
  }
}
