/*
 * Holds one immutable network change whose null number, name, link list and breakdown list become
 * empty values, so readers never test these for null. Category queries depend on the kind: a
 * Changed record is judged only through its breakdown items, and any other record only through its
 * headline category.
 */
using Views;
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// One change at a single network element. A change carries its
/// <see cref="SettingsCategory"/> category, the implicated link ids and, for changed
/// elements, a per-item <see cref="PathReference"/> breakdown.
/// </summary>
public sealed class NetworkChangeRecord
{
  private readonly ChangeKind _kind;
  private readonly string _id;
  private readonly string _element;
  private readonly string _typeName;
  private readonly string _number;
  private readonly string _name;
  private readonly SettingsCategory _category;
  private readonly IReadOnlyList<long> _links;
  private readonly IReadOnlyList<PathReference> _lanes;

  /// <summary>
  /// id, element and typeName are stored exactly as given, null included.
  /// </summary>
  public NetworkChangeRecord(ChangeKind kind, string id, string element, string typeName, string number, string name, SettingsCategory category, IReadOnlyList<long> links, IReadOnlyList<PathReference> lanes)
  {
    _kind = kind;
    _id = id;
    _element = element;
    _typeName = typeName;
    _number = number ?? string.Empty;
    _name = name ?? string.Empty;
    _category = category;
    _links = links ?? Array.Empty<long>();
    _lanes = lanes ?? Array.Empty<PathReference>();
  }

  public ChangeKind Kind { get { return _kind; } }
  public string GetKey() { return _id; }
  public string Element { get { return _element; } }
  public string TypeName { get { return _typeName; } }
  public string Number { get { return _number; } }
  public string Name { get { return _name; } }

  /// <summary>Headline category.</summary>
  public SettingsCategory Category { get { return _category; } }

  /// <summary>The link ids implicated by the change (empty when none were given).</summary>
  public IReadOnlyList<long> Links { get { return _links; } }

  /// <summary>Per-item breakdown; empty when none was given.</summary>
  public IReadOnlyList<PathReference> GetItems() { return _lanes; }

  /// <summary>True when the change falls into any of the requested categories — at the
  /// element level, or for changed elements through a contributing breakdown item.</summary>
  public bool MatchesCategories(ISet<SettingsCategory> categories)
  {
    // A Changed record with no breakdown items never matches, even if its headline category is
    // requested.
    if (Kind != ChangeKind.Changed)
      return categories.Contains(Category);
    return GetItems().Any(l => l.AtCategory(categories));
  }

  /// <summary>The breakdown items that fall into the requested categories.</summary>
  public IEnumerable<PathReference> FilterItems(ISet<SettingsCategory> categories)
  {
    // Deferred LINQ: the filter runs each time the result is enumerated.
    return GetItems().Where(l => l.AtCategory(categories));
  }
}
