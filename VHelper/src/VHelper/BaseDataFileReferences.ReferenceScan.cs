/*
 * Builds a reverse index of the numeric ID references found in an XML document, so a caller can
 * ask which referring elements point at a given ID of a given kind, and how often. Scan creates an
 * instance and walks the document element recursively through ScanElement. ScanElement uses the
 * static lookup tables to decide which attributes and nested elements hold references. Each match
 * goes to AddReferences, which splits space-separated ID lists and increments a count in the
 * shared _references index under a label for the referring element. SourcesOf reads that index;
 * within this class only Scan fills it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace VHelper {
  /// <summary>
  /// An instance made with the public constructor holds no references, so SourcesOf on it returns
  /// an empty result for every query.
  /// </summary>
  public sealed class BaseDataFileReferences {
    /// <summary>
    /// Maps an attribute name to the kind of ID its value holds, and several names can share one
    /// kind. Lookup is case-sensitive because of the ordinal comparer. A match is still ignored
    /// when its element and attribute pair is listed in ExcludedAttributes.
    /// </summary>
    private static readonly Dictionary<string, bai> AttributeKinds = new Dictionary<string, bai>(StringComparer.Ordinal) {
      { ResourceStrings.GetString(752251901), bai.LinkType },
      { ResourceStrings.GetString(752251887), bai.LinkType },
      { ResourceStrings.GetString(752251845), bai.LinkType },
      { ResourceStrings.GetString(752251704), bai.LinkType },
      { ResourceStrings.GetString(752251679), bai.LinkType },
      { ResourceStrings.GetString(752251765), bai.LinkType },
      { ResourceStrings.GetString(752251756), bai.LinkType },
      { ResourceStrings.GetString(752251738), bai.LinkType },
      { ResourceStrings.GetString(752251061), bai.LinkType },
      { ResourceStrings.GetString(752250069), bai.Baukasten },
      { ResourceStrings.GetString(752251041), bai.ConflictArea },
      { ResourceStrings.GetString(752251026), bai.ConflictArea },
      { ResourceStrings.GetString(752251020), bai.ConflictArea },
      { ResourceStrings.GetString(752251134), bai.ConflictArea },
      { ResourceStrings.GetString(752251112), bai.ConflictArea },
      { ResourceStrings.GetString(752251098), bai.ConflictArea },
      { ResourceStrings.GetString(752250935), bai.ConflictArea },
      { ResourceStrings.GetString(752250925), bai.ConflictArea },
      { ResourceStrings.GetString(752250886), bai.ConflictArea },
      { ResourceStrings.GetString(752251004), bai.Blockage },
      { ResourceStrings.GetString(752250985), bai.Blockage },
      { ResourceStrings.GetString(752250970), bai.RoutingDecision },
      { ResourceStrings.GetString(752250954), bai.PrioritySignal },
      { ResourceStrings.GetString(752251302), bai.PrioritySignal },
      { ResourceStrings.GetString(752247908), bai.VehicleInput },
      { ResourceStrings.GetString(752250788), bai.VehicleInput },
      { ResourceStrings.GetString(752251293), bai.VehicleInput },
      { ResourceStrings.GetString(752251272), bai.VehicleInput },
      { ResourceStrings.GetString(752251365), bai.VehicleInput },
      { ResourceStrings.GetString(752251345), bai.VehicleInput },
      { ResourceStrings.GetString(752251340), bai.VehicleInput },
      { ResourceStrings.GetString(752251199), bai.VehicleInput },
      { ResourceStrings.GetString(752251179), bai.VehicleInput },
      { ResourceStrings.GetString(752251142), bai.VehicleInput },
      { ResourceStrings.GetString(752251252), bai.VehicleComposition },
      { ResourceStrings.GetString(752251233), bai.VehicleComposition },
      { ResourceStrings.GetString(752251225), bai.VehicleRoute },
      { ResourceStrings.GetString(752251215), bai.VehicleRoute },
      { ResourceStrings.GetString(752252581), bai.VehicleRoute },
      { ResourceStrings.GetString(752252569), bai.VehicleType },
      { ResourceStrings.GetString(752252552), bai.VehicleCategory },
      { ResourceStrings.GetString(752252664), bai.VehicleCategory },
      { ResourceStrings.GetString(752252651), bai.VehicleClass },
      { ResourceStrings.GetString(752252615), bai.VehicleClass },
      { ResourceStrings.GetString(752252475), bai.VehicleClass },
    };

    /// <summary>
    /// Keyed by a parent element's name rather than an attribute name. When a child with the
    /// element name checked in ScanElement sits under one of these parents, the child's ID
    /// attribute is recorded as a reference of the mapped kind.
    /// </summary>
    private static readonly Dictionary<string, bai> NestedReferenceKinds = new Dictionary<string, bai>(StringComparer.Ordinal) {
      { ResourceStrings.GetString(752252443), bai.VehicleType },
      { ResourceStrings.GetString(752252532), bai.VehicleType },
      { ResourceStrings.GetString(752252519), bai.VehicleType },
      { ResourceStrings.GetString(752252511), bai.VehicleType },
      { ResourceStrings.GetString(752252856), bai.VehicleRoute },
    };

    /// <summary>
    /// Holds element-name and attribute-name pairs joined by a separator string. A listed pair is
    /// not treated as a reference even when the attribute name appears in AttributeKinds. The
    /// nested case checks grandparent and parent names the same way.
    /// </summary>
    private static readonly HashSet<string> ExcludedAttributes = new HashSet<string>(StringComparer.Ordinal) {
      ResourceStrings.GetString(752252847),
      ResourceStrings.GetString(752252806),
      ResourceStrings.GetString(752252925),
      ResourceStrings.GetString(752252887),
      ResourceStrings.GetString(752252874),
      ResourceStrings.GetString(752252731),
      ResourceStrings.GetString(752252695),
      ResourceStrings.GetString(752252684),
      ResourceStrings.GetString(752252773),
      ResourceStrings.GetString(752252766),
      ResourceStrings.GetString(752252090),
      ResourceStrings.GetString(752252034),
      ResourceStrings.GetString(752252137),
      ResourceStrings.GetString(752252107),
      ResourceStrings.GetString(752251922),
      ResourceStrings.GetString(752252027),
      ResourceStrings.GetString(752251983),
      ResourceStrings.GetString(752252332),
      ResourceStrings.GetString(752252415),
      ResourceStrings.GetString(752252364),
      ResourceStrings.GetString(752252177),
      ResourceStrings.GetString(752252279),
      ResourceStrings.GetString(752252240),
      ResourceStrings.GetString(752253605),
      ResourceStrings.GetString(752253680),
      ResourceStrings.GetString(752253633),
      ResourceStrings.GetString(752253461),
      ResourceStrings.GetString(752253560),
      ResourceStrings.GetString(752253510),
      ResourceStrings.GetString(752253875),
      ResourceStrings.GetString(752253846),
      ResourceStrings.GetString(752253832),
      ResourceStrings.GetString(752253934),
      ResourceStrings.GetString(752253896),
      ResourceStrings.GetString(752253742),
      ResourceStrings.GetString(752253709),
      ResourceStrings.GetString(752253803),
      ResourceStrings.GetString(752253775),
      ResourceStrings.GetString(752253100),
      ResourceStrings.GetString(752253066),
      ResourceStrings.GetString(752253155),
      ResourceStrings.GetString(752253124),
      ResourceStrings.GetString(752252984),
      ResourceStrings.GetString(752252958),
      ResourceStrings.GetString(752253054),
      ResourceStrings.GetString(752253008),
      ResourceStrings.GetString(752253370),
      ResourceStrings.GetString(752253320),
      ResourceStrings.GetString(752253407),
    };

    /// <summary>
    /// Turns the referring element's name into the label stored in the index. Several names can
    /// share one label, which merges their counts. Names missing here fall back to ToLabel. The
    /// default string comparer used here is also case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, string> SourceLabels = new Dictionary<string, string>() {
      { ResourceStrings.GetString(752253230), ResourceStrings.GetString(752253208) },
      { ResourceStrings.GetString(752253298), ResourceStrings.GetString(752253208) },
      { ResourceStrings.GetString(752253266), ResourceStrings.GetString(752253208) },
      { ResourceStrings.GetString(752254643), ResourceStrings.GetString(752254633) },
      { ResourceStrings.GetString(752254593), ResourceStrings.GetString(752254713) },
      { ResourceStrings.GetString(752254684), ResourceStrings.GetString(752254665) },
      { ResourceStrings.GetString(752254496), ResourceStrings.GetString(752254472) },
      { ResourceStrings.GetString(752254574), ResourceStrings.GetString(752254532) },
      { ResourceStrings.GetString(752254908), ResourceStrings.GetString(752254888) },
      { ResourceStrings.GetString(752254855), ResourceStrings.GetString(752254973) },
      { ResourceStrings.GetString(752254955), ResourceStrings.GetString(752254775) },
      { ResourceStrings.GetString(752254751), ResourceStrings.GetString(752254819) },
      { ResourceStrings.GetString(752254797), ResourceStrings.GetString(752254115) },
      { ResourceStrings.GetString(752254083), ResourceStrings.GetString(752254191) },
      { ResourceStrings.GetString(752254159), ResourceStrings.GetString(752254009) },
      { ResourceStrings.GetString(752253957), ResourceStrings.GetString(752254070) },
      { ResourceStrings.GetString(752254063), ResourceStrings.GetString(752254044) },
      { ResourceStrings.GetString(752254384), ResourceStrings.GetString(752254382) },
    };

    /// <summary>
    /// An element named here is cut off together with its whole subtree: neither its attributes nor
    /// any descendant are scanned.
    /// </summary>
    private static readonly HashSet<string> SkippedElements = new HashSet<string>(StringComparer.Ordinal) {
      ResourceStrings.GetString(752254342),
      ResourceStrings.GetString(752254453),
      ResourceStrings.GetString(752254459),
      ResourceStrings.GetString(752254442),
      ResourceStrings.GetString(752254424),
    };

    /// <summary>
    /// Index filled by AddReferences: kind, then the ID in canonical decimal form, then source
    /// label, then how many times that source referred to the ID.
    /// </summary>
    private readonly Dictionary<bai, Dictionary<string, Dictionary<string, int>>> _references = new Dictionary<bai, Dictionary<string, Dictionary<string, int>>>();

    public BaseDataFileReferences() {
    }

    /// <summary>
    /// Returns an empty instance rather than null when the document or its root element is missing,
    /// so callers can always query the result.
    /// </summary>
    public static BaseDataFileReferences Scan(XmlDocument xml) {
      var references = new BaseDataFileReferences();

      if (xml?.DocumentElement != null) {
        references.ScanElement(xml.DocumentElement);
      }

      return references;
    }

    /// <summary>
    /// Returns the stored inner dictionary itself when both the kind and the ID are known,
    /// otherwise a new empty dictionary. The ID must be in the canonical form AddReferences stores,
    /// e.g. "7" rather than "007".
    /// </summary>
    public IReadOnlyDictionary<string, int> SourcesOf(bai kind, string id) {
      Dictionary<string, Dictionary<string, int>> references;
      Dictionary<string, int> sources = null;
      System.Collections.Generic.IReadOnlyDictionary<string, int> returns;

      if (_references.TryGetValue(kind, out references) && references.TryGetValue(id, out sources)) { returns = sources; } else { returns = new Dictionary<string, int>(); }
      return returns;
    }

    /// <summary>
    /// Handles one element in a fixed order: the skip check, its own reference attributes, the
    /// nested-reference case, then its child elements depth first. Recursion depth therefore
    /// follows the XML nesting depth.
    /// </summary>
    private void ScanElement(XmlElement context) {
      XmlElement parent;
      bai nestedKind;
      string grandparentName;
      XmlElement child;

      if (SkippedElements.Contains(context.Name)) {
        return;
      }

      foreach (XmlAttribute attribute in context.Attributes) {
        bai kind;

        // The exclusion key combines the current element's name with the attribute name, so the
        // same attribute can count under one element and be ignored under another.
        if (AttributeKinds.TryGetValue(attribute.Name, out kind) && !ExcludedAttributes.Contains(context.Name + ResourceStrings.GetString(752254410) + attribute.Name)) {
          this.AddReferences(kind, attribute.Value, context.Name);
        }
      }

      // Nested case: the current element must carry the specific name and have an element parent
      // whose name is in NestedReferenceKinds. The parent is captured by the assignment inside the
      // condition.
      if (context.Name == ResourceStrings.GetString(752254258) && context.ParentNode is XmlElement && NestedReferenceKinds.TryGetValue((parent = (XmlElement)context.ParentNode).Name, out nestedKind)) {
        // Empty when the parent sits directly under the document node rather than under another
        // element. That empty name then goes into the exclusion key and becomes the source label.
        grandparentName = (parent.ParentNode as XmlElement)?.Name ?? string.Empty;

        if (!ExcludedAttributes.Contains(grandparentName + ResourceStrings.GetString(752254253) + parent.Name)) {
          // The reference is credited to the grandparent, not to the current element or its
          // parent. GetAttribute yields an empty string when the attribute is absent, and
          // AddReferences turns that into no entries.
          this.AddReferences(nestedKind, context.GetAttribute(ResourceStrings.GetString(752254229)), grandparentName);
        }
      }

      // Non-element children such as text and comments are passed over; only XmlElement nodes are
      // recursed into.
      foreach (XmlNode node in context.ChildNodes) {
        child = node as XmlElement;

        if (child is object) {
          this.ScanElement(child);
        }
      }
    }

    /// <summary>
    /// Each space-separated token becomes one count, so the list "12 12 5" adds 2 to ID 12 and 1 to
    /// ID 5 for the same source. A null list adds nothing.
    /// </summary>
    private void AddReferences(bai kind, string idList, string source) {
      foreach (string id in (idList ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
        Dictionary<string, Dictionary<string, int>> references;
        string key;
        Dictionary<string, int> sources;
        int value;
        string mappedSource;

        // Tokens that do not parse as a 32-bit integer in the invariant culture are dropped, as
        // are tokens that parse to zero. NumberStyles.Integer accepts a leading sign, so "-3" is
        // kept.
        if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value == 0) {
          continue;
        }

        // Inner dictionaries are created on first use, so only kinds and IDs that actually occur
        // get entries.
        if (!this._references.TryGetValue(kind, out references)) {
          this._references[kind] = references = new Dictionary<string, Dictionary<string, int>>();
        }

        // Formatting the parsed value again normalizes the key: "007" and "+7" both become "7" and
        // are counted together.
        key = value.ToString(CultureInfo.InvariantCulture);
        if (!references.TryGetValue(key, out sources)) {
          references[key] = sources = new Dictionary<string, int>();
        }

        // The label is resolved for each token. An unmapped name goes through ToLabel, so an empty
        // grandparent name yields an empty label.
        mappedSource = SourceLabels.TryGetValue(source, out mappedSource) ? mappedSource : ToLabel(source);
        int count;
        // TryGetValue leaves count at 0 for a new source, so the first reference stores 1.
        sources.TryGetValue(mappedSource, out count);
        sources[mappedSource] = count + 1;
      }
    }

    /// <summary>
    /// Lowercases every character and puts a space before each uppercase letter except the first
    /// character, e.g. "VehicleInput" becomes "vehicle input" and "ABC" becomes "a b c". An empty
    /// input gives an empty label.
    /// </summary>
    private static string ToLabel(string value) {
      var label = new StringBuilder();

      foreach (char character in value) {
        if (char.IsUpper(character) && label.Length > 0) {
          label.Append(' ');
        }

        label.Append(char.ToLowerInvariant(character));
      }

      return label.ToString();
    }
  }
}
