/*
 * Groups share entries under a numeric ID and a name, and the whole entries list can be replaced.
 */
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using OsmSharp.API;
using QuickGraph;
using RBush;
using System.Collections.Generic;
using System.Diagnostics;

#nullable disable
public sealed class RouteGroup
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int id;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string name;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private List<ShareItem> entries = new List<ShareItem>();

  public int ID
  {
    get => id;
    set => id = value;
  }

  public string Name
  {
    get => name;
    set => name = value;
  }

  public List<ShareItem> GetEntries() => entries;

  /// <summary>
  /// Replaces the list reference, so a list fetched earlier through GetEntries no longer belongs to
  /// the group.
  /// </summary>
  public void SetEntries(List<ShareItem> a) => entries = a;
}
