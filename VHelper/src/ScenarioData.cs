/*
 * Holds names, SearchState routes, LinkInfo rows and a count. The constructor copies the given
 * names into a new list, and a null argument gives an empty one. Because the setters are private,
 * the three lists are never null, though their contents can change through the getters. The count
 * is set separately and is not tied to any list's size.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class ScenarioData
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private List<string> names;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private List<SearchState> routes;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private List<LinkInfo> rows;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private int count;

  public ScenarioData(IList<string> names)
  {
    this.SetNames(names != null ? names.ToList<string>() : new List<string>());
    this.SetRoutes(new List<SearchState>());
    this.SetRows(new List<LinkInfo>());
  }

  public List<string> GetNames() => this.names;

  private void SetNames(List<string> value) => this.names = value;

  public List<SearchState> GetRoutes() => this.routes;

  private void SetRoutes(List<SearchState> value) => this.routes = value;

  public List<LinkInfo> GetRows() => this.rows;

  private void SetRows(List<LinkInfo> value) => this.rows = value;

  public int GetCount() => this.count;

  public void SetCount(int value) => this.count = value;
}
