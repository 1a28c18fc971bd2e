/*
 * Compares two network documents section by section and returns a report of added, removed and
 * changed objects, each with per-field old and new values and a category. CompareDocuments pairs
 * the root's child sections by display name and hands each pair to CompareElements.
 * CompareElements reports the section's own attribute changes, then pairs the child objects and
 * turns each pair into a record. CollectChildChanges recurses through nested elements, building
 * dotted paths and carrying a category down. Each value is tested with ValuesEquivalent, and
 * changed geometry sequences are reduced to a count summary; the static tables are only read, and
 * the cancellation token is checked at every step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Views;

/// <summary>
/// Provides semantic differences between
/// two network documents
/// </summary>
public static partial class XmlDiffer
{
    /// <summary>
    /// Attributes tried in order when keying sibling elements
    /// </summary>
    private static readonly string[] KeyAttributeCandidates = new string[]
    {
        RuntimeGuard.Lookup(1924553212),
        RuntimeGuard.Lookup(1924468117),
        RuntimeGuard.Lookup(1924213171),
        RuntimeGuard.Lookup(1924549307),
        RuntimeGuard.Lookup(1924548987),
        RuntimeGuard.Lookup(1924468123),
        RuntimeGuard.Lookup(1924479951),
        RuntimeGuard.Lookup(1924479838),
        "FromPt",
        RuntimeGuard.Lookup(1924531681),
        RuntimeGuard.Lookup(1924551991),
        RuntimeGuard.Lookup(1924213159),
        RuntimeGuard.Lookup(1924213145),
        RuntimeGuard.Lookup(1924547831),
        RuntimeGuard.Lookup(1924553860)
    };

    /// <summary>
    /// Characters used to split atomic geometry values
    /// </summary>
    private static readonly char[] ValueSeparators = new char[] { ' ', ',', ':' };

    /// <summary>
    /// Root containers belonging to the display category
    /// </summary>
    private static readonly HashSet<string> DisplayElements = new HashSet<string>(StringComparer.Ordinal)
    {
        "Links",
        "Vehicles",
        "Times",
        "LinkEvaluation",
        "ConnEvaluation",
        "Conflicts",
        "Detectors",
        "Pedestrian",
        "Traffic",
        "InTimeVectors",
        "Vehicles_FallBack",
        "VehCls"
    };

    /// <summary>
    /// Root containers belonging to the evaluation category
    /// </summary>
    private static readonly HashSet<string> EvaluationElements = new HashSet<string>(StringComparer.Ordinal)
    {
        RuntimeGuard.Lookup(1924551719),
        RuntimeGuard.Lookup(1924213087),
        RuntimeGuard.Lookup(1924160656),
        RuntimeGuard.Lookup(1924213065)
    };

    /// <summary>
    /// Root containers belonging to the settings category
    /// </summary>
    private static readonly HashSet<string> SettingsElements = new HashSet<string>(StringComparer.Ordinal)
    {
        RuntimeGuard.Lookup(1924198944),
        RuntimeGuard.Lookup(1924467152),
        RuntimeGuard.Lookup(1924551118),
        RuntimeGuard.Lookup(1924213413),
        RuntimeGuard.Lookup(1924213405),
        RuntimeGuard.Lookup(1924213391),
        RuntimeGuard.Lookup(1924213475)
    };

    /// <summary>
    /// Attribute names that fall back to the display category
    /// </summary>
    private static readonly HashSet<string> DisplayFallbackNames = new HashSet<string>(StringComparer.Ordinal)
    {
        RuntimeGuard.Lookup(1924548511),
        RuntimeGuard.Lookup(1924465124),
        RuntimeGuard.Lookup(1924158371),
        RuntimeGuard.Lookup(1924158423),
        RuntimeGuard.Lookup(1924213460),
        RuntimeGuard.Lookup(1924466092),
        RuntimeGuard.Lookup(1924213444),
        RuntimeGuard.Lookup(1924213449),
        RuntimeGuard.Lookup(1924213298),
        RuntimeGuard.Lookup(1924213282),
        RuntimeGuard.Lookup(1924158401),
        RuntimeGuard.Lookup(1924213277),
        RuntimeGuard.Lookup(1924465689),
        RuntimeGuard.Lookup(1924158355),
        RuntimeGuard.Lookup(1924158339),
        RuntimeGuard.Lookup(1924548419),
        RuntimeGuard.Lookup(1924548786),
        RuntimeGuard.Lookup(1924548780),
        RuntimeGuard.Lookup(1924548766),
        RuntimeGuard.Lookup(1924548744),
        RuntimeGuard.Lookup(1924158679),
        RuntimeGuard.Lookup(1924213250),
        RuntimeGuard.Lookup(1924213368),
        RuntimeGuard.Lookup(1924213359),
        RuntimeGuard.Lookup(1924213343),
        RuntimeGuard.Lookup(1924213324),
        RuntimeGuard.Lookup(1924465756),
        RuntimeGuard.Lookup(1924465713),
        RuntimeGuard.Lookup(1924468665),
        RuntimeGuard.Lookup(1924481014),
        RuntimeGuard.Lookup(1924480982),
        RuntimeGuard.Lookup(1924468951),
        RuntimeGuard.Lookup(1924160135),
        RuntimeGuard.Lookup(1924213669),
        RuntimeGuard.Lookup(1924160432)
    };

    /// <summary>
    /// Elements that switch an uncategorized subtree to the display category
    /// </summary>
    private static readonly HashSet<string> DisplayOnlyElements = new HashSet<string>(StringComparer.Ordinal)
    {
        RuntimeGuard.Lookup(1924421679),
        RuntimeGuard.Lookup(1924466076),
        RuntimeGuard.Lookup(1924213652),
        RuntimeGuard.Lookup(1924213633)
    };

    /// <summary>
    /// Attribute names that fall back to the evaluation category
    /// </summary>
    private static readonly HashSet<string> EvaluationFallbackNames = new HashSet<string>(StringComparer.Ordinal)
    {
        RuntimeGuard.Lookup(1924465795),
        RuntimeGuard.Lookup(1924465917),
        RuntimeGuard.Lookup(1924213756),
        RuntimeGuard.Lookup(1924181419),
        RuntimeGuard.Lookup(1924213730),
        RuntimeGuard.Lookup(1924468360),
        RuntimeGuard.Lookup(1924468224),
        RuntimeGuard.Lookup(1924468622),
        RuntimeGuard.Lookup(1924480804)
    };

    /// <summary>
    /// Renames legacy root containers to current display names
    /// </summary>
    private static readonly Dictionary<string, string> ElementAliases = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["Attributes"] = "Parameters",
        ["Sensors"] = "Detectors"
    };

    /// <summary>
    /// Readable labels of known element names
    /// </summary>
    private static readonly Dictionary<string, string> LabelTexts = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [RuntimeGuard.Lookup(1924545839)] = RuntimeGuard.Lookup(1924540278),
        [RuntimeGuard.Lookup(1924479976)] = RuntimeGuard.Lookup(1924163382),
        [RuntimeGuard.Lookup(1924480304)] = RuntimeGuard.Lookup(1924213723),
        [RuntimeGuard.Lookup(1924213561)] = RuntimeGuard.Lookup(1924213509),
        [RuntimeGuard.Lookup(1924551853)] = RuntimeGuard.Lookup(1924213626),
        [RuntimeGuard.Lookup(1924213595)] = RuntimeGuard.Lookup(1924213927),
        [RuntimeGuard.Lookup(1924213892)] = RuntimeGuard.Lookup(1924213999),
        [RuntimeGuard.Lookup(1924213962)] = RuntimeGuard.Lookup(1924213782),
        [RuntimeGuard.Lookup(1924213879)] = RuntimeGuard.Lookup(1924213853),
        [RuntimeGuard.Lookup(1924329954)] = RuntimeGuard.Lookup(1924214207),
        [RuntimeGuard.Lookup(1924329802)] = RuntimeGuard.Lookup(1924214162),
        [RuntimeGuard.Lookup(1924214261)] = RuntimeGuard.Lookup(1924418391),
        [RuntimeGuard.Lookup(1924329543)] = RuntimeGuard.Lookup(1924214242),
        [RuntimeGuard.Lookup(1924330470)] = RuntimeGuard.Lookup(1924414840),
        [RuntimeGuard.Lookup(1924330299)] = RuntimeGuard.Lookup(1924214236),
        [RuntimeGuard.Lookup(1924329894)] = RuntimeGuard.Lookup(1924214216),
        [RuntimeGuard.Lookup(1924466709)] = RuntimeGuard.Lookup(1924509662),
        [RuntimeGuard.Lookup(1924469143)] = RuntimeGuard.Lookup(1924214072),
        [RuntimeGuard.Lookup(1924466703)] = RuntimeGuard.Lookup(1924416114),
        [RuntimeGuard.Lookup(1924214042)] = RuntimeGuard.Lookup(1924214131),
        [RuntimeGuard.Lookup(1924330429)] = RuntimeGuard.Lookup(1924417021),
        [RuntimeGuard.Lookup(1924652234)] = RuntimeGuard.Lookup(1924540283),
        [RuntimeGuard.Lookup(1924272890)] = RuntimeGuard.Lookup(1924515658),
        [RuntimeGuard.Lookup(1924466792)] = RuntimeGuard.Lookup(1924214123),
        [RuntimeGuard.Lookup(1924480247)] = RuntimeGuard.Lookup(1924509490),
        [RuntimeGuard.Lookup(1924466779)] = RuntimeGuard.Lookup(1924214085),
        [RuntimeGuard.Lookup(1924279263)] = RuntimeGuard.Lookup(1924402967),
        [RuntimeGuard.Lookup(1924214091)] = RuntimeGuard.Lookup(1924214436),
        [RuntimeGuard.Lookup(1924551913)] = RuntimeGuard.Lookup(1924350324),
        [RuntimeGuard.Lookup(1924468206)] = RuntimeGuard.Lookup(1924214416),
        ["Detectors"] = RuntimeGuard.Lookup(1924214410),
        [RuntimeGuard.Lookup(1924551760)] = RuntimeGuard.Lookup(1924604802),
        [RuntimeGuard.Lookup(1924553520)] = RuntimeGuard.Lookup(1924214485),
        [RuntimeGuard.Lookup(1924548511)] = RuntimeGuard.Lookup(1924330316),
        [RuntimeGuard.Lookup(1924480712)] = RuntimeGuard.Lookup(1924214476),
        [RuntimeGuard.Lookup(1924214308)] = RuntimeGuard.Lookup(1924214297),
        [RuntimeGuard.Lookup(1924329754)] = RuntimeGuard.Lookup(1924214396),
        [RuntimeGuard.Lookup(1924329984)] = RuntimeGuard.Lookup(1924214367),
        [RuntimeGuard.Lookup(1924284227)] = RuntimeGuard.Lookup(1924515667),
        [RuntimeGuard.Lookup(1924653802)] = RuntimeGuard.Lookup(1924572606),
        [RuntimeGuard.Lookup(1924287490)] = RuntimeGuard.Lookup(1924160417),
        [RuntimeGuard.Lookup(1924547831)] = RuntimeGuard.Lookup(1924300318),
        [RuntimeGuard.Lookup(1924551182)] = RuntimeGuard.Lookup(1924214708),
        [RuntimeGuard.Lookup(1924214701)] = RuntimeGuard.Lookup(1924214661),
        [RuntimeGuard.Lookup(1924553191)] = RuntimeGuard.Lookup(1924214780),
        [RuntimeGuard.Lookup(1924214740)] = RuntimeGuard.Lookup(1924214728),
        [RuntimeGuard.Lookup(1924548730)] = RuntimeGuard.Lookup(1924214575),
        [RuntimeGuard.Lookup(1924214553)] = RuntimeGuard.Lookup(1924214653),
        [RuntimeGuard.Lookup(1924198944)] = RuntimeGuard.Lookup(1924466904),
        [RuntimeGuard.Lookup(1924467152)] = RuntimeGuard.Lookup(1924214610),
        [RuntimeGuard.Lookup(1924551719)] = RuntimeGuard.Lookup(1924214603),
        [RuntimeGuard.Lookup(1924213413)] = RuntimeGuard.Lookup(1924344203),
        [RuntimeGuard.Lookup(1924551118)] = RuntimeGuard.Lookup(1924214952),
        [RuntimeGuard.Lookup(1924158184)] = RuntimeGuard.Lookup(1924214917),
        [RuntimeGuard.Lookup(1924158206)] = RuntimeGuard.Lookup(1924215013),
        [RuntimeGuard.Lookup(1924215001)] = RuntimeGuard.Lookup(1924214991),
        [RuntimeGuard.Lookup(1924551689)] = RuntimeGuard.Lookup(1924214804),
        [RuntimeGuard.Lookup(1924214902)] = RuntimeGuard.Lookup(1924214884),
        [RuntimeGuard.Lookup(1924214854)] = RuntimeGuard.Lookup(1924215219),
        [RuntimeGuard.Lookup(1924215195)] = RuntimeGuard.Lookup(1924215285),
        [RuntimeGuard.Lookup(1924215257)] = RuntimeGuard.Lookup(1924215246)
    };

    /// <summary>
    /// Gets a value indicating whether
    /// the supplied XML element is
    /// a primitive value element
    /// </summary>
    private static bool IsLeafElement(
        XElement element
    ) => (element.Name.LocalName.EndsWith(
        "List",
        StringComparison.Ordinal
    ) && !element.Name.LocalName.EndsWith(
        "SList",
        StringComparison.Ordinal)) || (element.Name.LocalName.EndsWith(
        "SList",
        StringComparison.Ordinal
    ) && !element.Elements().Any(
        child => child.Name.LocalName.EndsWith(
            "SList",
            StringComparison.Ordinal)))
    || element.Name.LocalName == "ErrorRedist"
    || element.Name.LocalName == "TimeVector" ||
    (element.HasElements &&
    element.Elements().All(
        child =>
        !child.HasElements &&
        !child.HasAttributes));

    /// <summary>
    /// Gets the properly formed name
    /// of the supplied root container element
    /// </summary>
    private static string GetDisplayName(
        XElement element)
    {
        string alias;
        // Only aliased names are rewritten; an older section named Sensors maps to Detectors, so
        // it pairs with a newer Detectors section, and any name absent from ElementAliases is
        // returned unchanged.
        return ElementAliases.TryGetValue(
            element.Name.LocalName,
            out alias) ? alias :
            element.Name.LocalName;
    }

    /// <summary>
    /// Gets the detected semantic difference between
    /// the old and new documents
    /// </summary>
    public static ReportSection2 CompareDocuments(
        XDocument olderDocument,
        XDocument newerDocument,
        decimal numericTolerance,
        CancellationToken cancellationToken)
    {
        // A null document or a null root stops the comparison with an ArgumentException before any
        // work is done; a root with no children is allowed and yields an empty report.
        if (olderDocument?.Root == null ||
            newerDocument?.Root == null)
        {
            throw new ArgumentException(
                "定义文档为空。");
        }

        // Collects every change record for the whole comparison; because the list is local, a
        // cancellation exception thrown midway discards all partial results.
        List<NetworkChangeRecord> operations =
            new List<NetworkChangeRecord>();
        List<XElement> olderChildren =
            olderDocument.Root.Elements().ToList();
        List<XElement> newerChildren =
            newerDocument.Root.Elements().ToList();
        // Newer sections are keyed by display name, so a legacy alias in one document still
        // matches the current name in the other; a lookup allows duplicate names and gives an
        // empty sequence, not an exception, for an absent key.
        ILookup<string, XElement>
            newerChildrenLookup =
            newerChildren.ToLookup(GetDisplayName);
        // Display names of the older sections, used by the second loop to find newer sections that
        // have no older counterpart.
        HashSet<string> existingNames =
            new HashSet<string>(
                olderChildren.Select(GetDisplayName));
        // Counts each section element plus all its descendants, excluding the root; a section with
        // 3 children that each hold 2 elements counts 1 + 3 + 6 = 10.
        int oldCount =
            olderChildren.Sum(
            child => child.Descendants().Count() + 1);
        int newCount =
            newerChildren.Sum(
            child => child.Descendants().Count() + 1);

        foreach (XElement olderChild in olderChildren)
        {
            // Checking per section lets a long comparison be abandoned between sections, with the
            // exception reaching the caller.
            cancellationToken.ThrowIfCancellationRequested();

            // Only the first newer section with the same display name is paired; when there is
            // none, CompareElements receives a null newer container.
            XElement newerChild =
                newerChildrenLookup[GetDisplayName(olderChild)]
                .FirstOrDefault();

            CompareElements(
                olderChild,
                newerChild,
                numericTolerance,
                operations,
                cancellationToken);
        }
        // This second pass handles sections found only in the newer document; later newer sections
        // that share a display name with an older section are visited in neither loop.
        foreach (
            XElement newerSection in
            newerChildren.Where(
                newerSection =>
                !existingNames.Contains(
                    GetDisplayName(newerSection))))
        {
            cancellationToken.ThrowIfCancellationRequested();
            CompareElements(
                null,
                newerSection,
                numericTolerance,
                operations,
                cancellationToken);
        }

        // The timestamps are read with the explicit string conversion, so a missing timeStamp
        // attribute on either root gives null instead of throwing.
        return new ReportSection2(
            operations,
            oldCount,
            newCount,
            (string)olderDocument.Root.Attribute(
                "timeStamp"),
            (string)newerDocument.Root.Attribute(
                "timeStamp"));
    }

    /// <summary>
    /// Appends semantic changes
    /// between two root containers
    /// </summary>
    private static void CompareElements(
        XElement olderContainer,
        XElement newerContainer,
        decimal numericTolerance,
        List<NetworkChangeRecord> operations,
        CancellationToken cancellationToken)
    {
        // Both callers pass at least one non-null container; the section name and default category
        // come from that element's raw local name, not its aliased display name.
        XElement container =
            olderContainer ?? newerContainer;
        string sectionName =
            container.Name.LocalName;
        SettingsCategory sectionCategory =
            GetDefaultCategory(sectionName);
        // Attributes on the section element itself are compared apart from its child objects and,
        // when any differ, are reported as one Changed record for the whole section.
        bool hasContainerAttributes =
            olderContainer?.HasAttributes == true ||
            (newerContainer?.HasAttributes ?? false);

        if (hasContainerAttributes)
        {
            List<PathReference> changes =
                new List<PathReference>();

            CollectAttributeChanges(
                olderContainer,
                newerContainer,
                string.Empty,
                sectionCategory,
                numericTolerance,
                changes);

            if (changes.Count > 0)
            {
                // The record has empty identity and original-name strings and an empty id array,
                // because the section is not an object with identifiers; PickDominantCategory is
                // called only with a non-empty list, since it takes First of the categories sorted
                // by enum value.
                operations.Add(
                    new NetworkChangeRecord(
                        ChangeKind.Changed,
                        sectionName,
                        sectionName,
                        ToDisplayLabel(sectionName),
                        string.Empty,
                        string.Empty,
                        PickDominantCategory(changes),
                        new long[0],
                        changes));
            }
        }

        // Each pair matches one older child object with one newer one; a null Left means the
        // object exists only in the newer document, and a null Right means it exists only in the
        // older one.
        foreach (ElementPair pair in
            PairElements(
                olderContainer?.Elements(),
                newerContainer?.Elements()))
        {
            // Checking per object lets a large section be abandoned midway.
            cancellationToken.ThrowIfCancellationRequested();

            // The newer element is preferred for the label, identity and original name, so an
            // object is shown as it now appears.
            XElement representative =
                pair.Right ?? pair.Left;
            string displayName =
                GetLabel(representative);
            // Identity is the element's identifier attribute when present, otherwise the pair's
            // qualifier.
            string identity =
                GetIdOrDefault(
                    representative,
                    pair.Qualifier);
            string originalName =
                (string)(pair.Right ?? pair.Left).Attribute(
                    RuntimeGuard.Lookup(1924553860)) ?? string.Empty;
            // Ids come from the newer element first, and from the older one only when the newer
            // yields none.
            List<long> sourceIds =
                CollectIds(pair.Left, pair.Right);

            // A one-sided object becomes a single Added or Removed record that has the section's
            // default category and a null change list; its fields are not listed.
            if (pair.Left == null || pair.Right == null)
            {
                operations.Add(
                    new NetworkChangeRecord(
                        pair.Left == null ?
                        ChangeKind.Added :
                        ChangeKind.Removed,
                        sectionName,
                        representative.Name.LocalName,
                        displayName,
                        identity,
                        originalName,
                        sectionCategory,
                        sourceIds,
                        null));

                continue;
            }

            List<PathReference>
                childChanges = new List<PathReference>();

            // The walk starts with an empty path prefix, so the recorded paths are relative to the
            // object: an attribute name alone, or child names joined by dots and ending in an
            // attribute.
            CollectChildChanges(
                pair.Left,
                pair.Right,
                string.Empty,
                sectionCategory,
                numericTolerance,
                childChanges,
                cancellationToken);

            // An object whose attributes and children are all equivalent within the tolerance
            // produces no record.
            if (childChanges.Count == 0)
            {
                continue;
            }

            // The record's category is the lowest-valued category among its field changes, so an
            // object that touches several categories is filed under one.
            operations.Add(
                new NetworkChangeRecord(
                    ChangeKind.Changed,
                    sectionName,
                    representative.Name.LocalName,
                    displayName,
                    identity,
                    originalName,
                    PickDominantCategory(childChanges),
                    sourceIds,
                    childChanges));
        }
    }

    /// <summary>
    /// Appends semantic changes to a domain object
    /// </summary>
    private static void CollectChildChanges(
        XElement olderElement,
        XElement newerElement,
        string prefix,
        SettingsCategory fallbackCategory,
        decimal numericTolerance,
        List<PathReference> changes,
        CancellationToken cancellationToken)
    {
        // Attributes of the current pair are compared first, so their changes come before those of
        // nested children in the list.
        CollectAttributeChanges(
            olderElement,
            newerElement,
            prefix,
            fallbackCategory,
            numericTolerance,
            changes);

        foreach (ElementPair pair in
            PairElements(
                olderElement.Elements(),
                newerElement.Elements()))
        {
            // Cancellation is also checked at every nested level, since a single object can hold
            // long child sequences.
            cancellationToken.ThrowIfCancellationRequested();

            // The representative is whichever side exists, and the older one when both do.
            XElement representative =
                pair.Left ?? pair.Right;
            // The segment is the child name, plus the separator and qualifier when the pair has a
            // qualifier; AppendPath joins it with a dot, so prefix "Lanes" and child "Lane" with
            // an empty qualifier give "Lanes.Lane", while an empty prefix gives just "Lane".
            string path =
                AppendPath(
                    prefix,
                    representative.Name.LocalName +
                    (pair.Qualifier.Length > 0 ?
                    RuntimeGuard.Lookup(1924540373) + pair.Qualifier :
                    string.Empty));

            SettingsCategory category =
                fallbackCategory;

            // Leaf elements are always filed as Geometry: names ending in List (an SList only when
            // it holds no nested SList), the names
            // ErrorRedist and TimeVector, or elements whose children all lack both attributes and
            // children. Other children inherit the parent's category, which switches to Display
            // only when it is still Unknown and the name is in DisplayOnlyElements.
            if (IsLeafElement(representative))
            {
                category =
                    SettingsCategory.Geometry;
            }
            else if (category == SettingsCategory.Unknown &&
                DisplayOnlyElements.Contains(
                    representative.Name.LocalName))
            {
                category =
                    SettingsCategory.Display;
            }

            if (pair.Left == null || pair.Right == null)
            {
                // An unmatched child is recorded once, with its description on the side where it
                // exists and null on the other, so a null old value marks an addition and a null
                // new value a removal.
                string valueText =
                    DescribeElement(representative);

                changes.Add(new PathReference(
                    path,
                    pair.Left == null ?
                    null : valueText,
                    pair.Right == null ?
                    null : valueText,
                    category));

                continue;
            }

            // Geometry leaves are not recursed into; their children are compared by position and
            // reduced to one summary change, which is null when nothing differs. A non-leaf child
            // under an inherited Geometry category still recurses.
            if (category == SettingsCategory.Geometry &&
                IsLeafElement(pair.Left))
            {
                PathReference aggregateChange =
                    SummarizeChildCountChange(
                        pair.Left,
                        pair.Right,
                        path,
                        numericTolerance);

                if (aggregateChange != null)
                {
                    changes.Add(aggregateChange);
                }

                continue;
            }

            // The recursion carries the extended path and this child's category down, so nested
            // attribute changes are filed under that category.
            CollectChildChanges(
                pair.Left,
                pair.Right,
                path,
                category,
                numericTolerance,
                changes,
                cancellationToken);
        }
    }

    /// <summary>
    /// Appends semantic changes to
    /// the primitive values of a domain object
    /// </summary>
    private static void CollectAttributeChanges(
        XElement oldElement,
        XElement newElement,
        string prefix,
        SettingsCategory category,
        decimal numericTolerance,
        List<PathReference> changes)
    {
        // Names are gathered in order of first appearance, older attributes first and then names
        // found only on the newer element, matched by local name alone; the set drops the second
        // sighting of a shared name, and namespace declarations are not compared as fields.
        List<string> names = new List<string>();
        HashSet<string> seenNames =
            new HashSet<string>(StringComparer.Ordinal);

        foreach (XAttribute attribute in
            (oldElement?.Attributes() ??
            Enumerable.Empty<XAttribute>()).Concat(
            newElement?.Attributes() ??
            Enumerable.Empty<XAttribute>()))
        {
            if (attribute.IsNamespaceDeclaration ||
                !seenNames.Add(
                    attribute.Name.LocalName))
            {
                continue;
            }

            names.Add(
                attribute.Name.LocalName);
        }

        foreach (string name in names)
        {
            // Either element may be null, in which case every value on that side is null and each
            // attribute of the other side is reported against null; because ValuesEquivalent
            // treats null and empty as equal, an attribute that goes missing while empty is not
            // reported.
            string oldValue =
                oldElement?.Attribute(name)?.Value;
            string newValue =
                newElement?.Attribute(name)?.Value;

            if (ValuesEquivalent(
                oldValue,
                newValue,
                numericTolerance))
            {
                continue;
            }

            // The recorded category is the supplied one unless it is Unknown, in which case
            // ResolveCategory chooses it from the attribute name.
            changes.Add(
                new PathReference(
                    AppendPath(prefix, name),
                    oldValue,
                    newValue,
                    ResolveCategory(name, category)));
        }
    }

    /// <summary>
    /// Gets a compact aggregate change for every
    /// unnamed element in a changed geometry sequence
    /// </summary>
    private static PathReference SummarizeChildCountChange(
        XElement olderGeometry,
        XElement newerGeometry,
        string path,
        decimal numericTolerance)
    {
        // Children are matched strictly by position, not by key; with 5 older and 7 newer
        // elements, the first 5 are compared pairwise and the remaining 2 count as added.
        List<XElement>
            olderElements =
            olderGeometry.Elements().ToList();
        List<XElement>
            newerElements =
            newerGeometry.Elements().ToList();

        int sharedCount = Math.Min(
            olderElements.Count,
            newerElements.Count);

        int changedValueCount = 0;
        for (int i = 0; i < sharedCount; i++)
        {
            List<PathReference>
                itemChanges = new List<PathReference>();

            // Only whether a position has some attribute difference matters here; the individual
            // changes are discarded and the position is counted once.
            CollectAttributeChanges(
                olderElements[i],
                newerElements[i],
                string.Empty,
                SettingsCategory
                .Geometry,
                numericTolerance,
                itemChanges);

            if (itemChanges.Count > 0)
            {
                changedValueCount++;
            }
        }

        // At most one of added and removed is positive, since the shared count is the length of
        // the shorter list.
        int added =
            newerElements.Count -
            sharedCount;
        int removed =
            olderElements.Count -
            sharedCount;

        // No summary is made when every shared item matches and both lengths are equal.
        if (changedValueCount == 0 &&
            added == 0 && removed == 0)
        {
            return null;
        }

        List<string> parts = new List<string>();
        if (changedValueCount > 0)
        {
            parts.Add(
                changedValueCount +
                " 项存在差异");
        }
        if (added > 0)
        {
            parts.Add(
                added + " 项新增");
        }
        if (removed > 0)
        {
            parts.Add(
                removed + " 项已移除");
        }

        // The summary replaces per-item detail: for 5 older and 7 newer items with 2 differing
        // positions, the old text is 5 with the component suffix, and the new text is 7 with that
        // suffix followed by the parts for 2 differing and 2 added items, joined by a comma.
        return new PathReference(
            path,
            olderElements.Count +
            " 个分量",
            newerElements.Count +
            " 个分量；" +
            string.Join("，", parts) +
            "。",
            SettingsCategory.Geometry);
    }

    /// <summary>
    /// Gets the key attribute shared by all
    /// supplied sibling elements
    /// </summary>
    private static string[] FindKeyAttributes(
        IEnumerable<XElement> children)
    {
        // The children are materialized so they can be scanned once for each candidate; an empty
        // set yields no key fields.
        List<XElement> childItems =
            children.ToList();

        if (childItems.Count == 0)
        {
            return new string[0];
        }

        // Candidates are tried in declared order, and the first attribute present on every sibling
        // wins, so at most one field is returned; one sibling that lacks an attribute rules that
        // candidate out.
        foreach (string field in KeyAttributeCandidates)
        {
            if (childItems.All(
                child => child.Attribute(field) != null))
            {
                // The candidate that is also read as an object's original name is skipped when
                // fewer than half the siblings have distinct values; 10 siblings with 4 distinct
                // values give 4 × 2 = 8 < 10, so the next candidate is tried.
                if (field == RuntimeGuard.Lookup(1924553860) &&
                    childItems.Select(
                        child =>
                        (string)child.Attribute(
                            RuntimeGuard.Lookup(1924553860)))
                    .Distinct()
                    .Count() * 2 <
                    childItems.Count)
                {
                    continue;
                }

                return new[] { field };
            }
        }

        return new string[0];
    }

    /// <summary>
    /// Gets a locator segment from the key attributes of an element
    /// </summary>
    private static string BuildElementKey(
        XElement element,
        string[] fields)
        => string.Join(
            RuntimeGuard.Lookup(1924540373),
            fields.Select(
                field =>
                (string)
                element.Attribute(
                    field) ??
                "?"));

    /// <summary>
    /// Gets the identifier of an element or the supplied fallback
    /// </summary>
    private static string GetIdOrDefault(
        XElement element,
        string fallback)
    {
        // The first key candidate serves as the identifier; the explicit string conversion yields
        // null for a missing attribute, which selects the fallback.
        string value =
            (string)
            element.Attribute(
                RuntimeGuard.Lookup(1924553212));

        return value ?? fallback;
    }

    /// <summary>
    /// Gets a readable value for an aggregate element
    /// </summary>
    private static string DescribeElement(
        XElement element)
    {
        // A pure container, with children but no attributes, is described by its child count, the
        // separator, the first child's name, and an ellipsis when there are several children;
        // three Pt children read as 3, the separator, Pt and the ellipsis.
        if (!element.HasAttributes &&
            element.HasElements)
        {
            int childCount =
                element.Elements()
                .Count();
            return childCount + RuntimeGuard.Lookup(1924540373) +
                element.Elements()
                .First().Name.LocalName +
                (element.Elements()
                .Count() == 1 ?
                string.Empty : "…");
        }

        // Otherwise each attribute except namespace declarations becomes a name and value pair,
        // with start and target attributes in either capitalization given short prefixes, all
        // joined by the separator; an element with neither attributes nor children yields an empty
        // string.
        return string.Join(
            RuntimeGuard.Lookup(1924540373),
            element
            .Attributes()
            .Where(
                attribute =>
                !attribute
                .IsNamespaceDeclaration)
            .Select(
                attribute =>
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "FromPt":
                        case "fromPt":
                            return "起:" + attribute.Value;
                        case "ToLink":
                        case "toLink":
                            return "落:" + attribute.Value;
                        case "FromPos":
                        case "fromPos":
                            return "起S:" +
                                attribute.Value;
                        case "ToPos":
                        case "toPos":
                            return "落S:" +
                                attribute.Value;
                        case "ToLane":
                        case "toLane":
                            return "落Q:" +
                                attribute.Value;
                        default:
                            // The full XName is written, so an attribute in a namespace shows that
                            // namespace in braces before its local name.
                            return attribute.Name +
                                "=" +
                                attribute.Value;
                    }
                }));
    }

    /// <summary>
    /// Gets whether the supplied values represent
    /// the same geometric datum
    /// </summary>
    internal static bool ValuesEquivalent(
        string oldValue,
        string newValue,
        decimal numericTolerance)
    {
        // Null and empty count as equal to each other and as unequal to any non-empty value.
        if (string.IsNullOrEmpty(oldValue) ||
            string.IsNullOrEmpty(newValue))
        {
            return string.IsNullOrEmpty(oldValue) &&
                string.IsNullOrEmpty(newValue);
        }

        if (string.Equals(
            oldValue,
            newValue,
            StringComparison.Ordinal))
        {
            return true;
        }

        // Values are split on spaces, commas and colons with empty entries removed, so "1,2" and
        // "1, 2" both yield two parts; a value made only of separators yields none and is treated
        // as different.
        string[] oldParts =
            oldValue.Split(
                ValueSeparators,
                StringSplitOptions.RemoveEmptyEntries);
        string[] newParts =
            newValue.Split(
                ValueSeparators,
                StringSplitOptions.RemoveEmptyEntries);

        if (oldParts.Length != newParts.Length ||
            oldParts.Length == 0)
        {
            return false;
        }

        // Parts are compared by position: identical text passes, differing non-numeric text fails,
        // two integers must match exactly, and any decimal part may differ by up to the tolerance
        // inclusive; with tolerance 0.001, "10.0000 5" against "10.0004 5" is equivalent.
        for (int i = 0; i < oldParts.Length; i++)
        {
            if (string.Equals(
                oldParts[i],
                newParts[i],
                StringComparison.Ordinal))
            {
                continue;
            }

            decimal oldNumber;
            decimal newNumber;
            if (!TryParseNumber(oldParts[i], out oldNumber) ||
                !TryParseNumber(newParts[i], out newNumber))
            {
                return false;
            }

            // Integer text is an optional leading minus followed by digits only; "3" against "4"
            // differs even with tolerance 5, while "3" against "3.0" falls through to the
            // tolerance check and matches with a difference of zero.
            if (IsIntegerText(oldParts[i]) &&
                IsIntegerText(newParts[i]))
            {
                if (oldNumber != newNumber)
                {
                    return false;
                }
            }
            else if (Math.Abs(
                oldNumber - newNumber) >
                numericTolerance)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gets whether the supplied value
    /// is an integer number
    /// </summary>
    private static bool IsIntegerText(string value)
        => value.Length > 0 &&
        value.Skip(
        value[0] ==
        '-' ? 1 : 0)
        .All(
        character =>
        character >= '0' &&
        character <= '9');

    /// <summary>
    /// Attempts to parse a finite invariant
    /// decimal value
    /// </summary>
    private static bool TryParseNumber(
        string value,
        out decimal number)
    {
        // The invariant culture keeps the dot as the decimal separator whatever the machine's
        // locale; NumberStyles.Float also accepts a sign, an exponent and surrounding whitespace.
        if (decimal.TryParse(
            value,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out number))
        {
            return true;
        }

        // Text that decimal parsing rejects is retried as a double; infinities and NaN are
        // refused, and a finite double too large for decimal throws on conversion, which is caught
        // and reported as unparsable.
        double floatingNumber;
        if (double.TryParse(
            value,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out floatingNumber) &&
            !double.IsInfinity(
            floatingNumber) &&
            !double.IsNaN(
            floatingNumber))
        {
            try
            {
                number = (decimal)floatingNumber;
                return true;
            }
            catch (OverflowException)
            {
            }
        }

        // On failure the out value is reset to zero before returning false.
        number = default(decimal);
        return false;
    }

    /// <summary>
    /// Gets the readable label of an object
    /// </summary>
    public static string GetLabel(
        XElement element)
    {
        // Aliases are applied first, so a legacy element gets the label of its current name.
        string elementName = GetDisplayName(element);

        // One element type receives a fixed label when it contains a particular child element,
        // which overrides its LabelTexts entry.
        if (elementName == RuntimeGuard.Lookup(1924545839) &&
            element.Element(
                RuntimeGuard.Lookup(1924465528)) != null)
        {
            return "Timzble";
        }

        string label;
        // Known names use their LabelTexts entry; all others get the generated form from
        // ToDisplayLabel.
        return LabelTexts
            .TryGetValue(
                elementName,
                out label) ? label
            : ToDisplayLabel(elementName);
    }

    /// <summary>
    /// Gets the readable fallback label of an object type
    /// </summary>
    public static string ToDisplayLabel(
        string elementName)
    {
        string translatedTitle;
        // A LabelTexts entry takes precedence over the generated form.
        if (LabelTexts
            .TryGetValue(
                elementName,
                out translatedTitle))
        {
            return translatedTitle;
        }

        var identifierCharacters =
            new StringBuilder();

        // The generated label capitalizes the first character and puts a space before each capital
        // that follows a non-capital, lowering that capital; "ConnEvaluation" becomes "Conn
        // evaluation", while a run of capitals stays together, so "IDList" stays "IDList", and an
        // empty name returns an empty string.
        for (int i = 0;
            i < elementName.Length;
            i++)
        {
            char character = elementName[i];
            if (i == 0)
            {
                identifierCharacters.Append(
                    char.ToUpperInvariant(
                        character));
                continue;
            }

            if (char.IsUpper(character) &&
                !char.IsUpper(
                elementName[i - 1]))
            {
                identifierCharacters.Append(
                    ' ');
                identifierCharacters.Append(
                    char.ToLowerInvariant(
                        character));
                continue;
            }

            identifierCharacters.Append(
                character);
        }

        return identifierCharacters.ToString();
    }

    /// <summary>
    /// Gets a category from object type
    /// </summary>
    private static SettingsCategory GetDefaultCategory(string name)
    {
        // The sets are checked in the order Display, Evaluation, Settings, and any other section
        // defaults to Traffic, so this never returns Unknown.
        if (DisplayElements.Contains(name))
        {
            return SettingsCategory
                   .Display;
        }
        else if (EvaluationElements.Contains(name))
        {
            return SettingsCategory
                   .Evaluation;
        }
        else if (SettingsElements.Contains(name))
        {
            return SettingsCategory
                   .Settings;
        }

        return
        SettingsCategory.Traffic;
    }

    /// <summary>
    /// Gets a category from attribute
    /// </summary>
    private static SettingsCategory ResolveCategory(
        string name,
        SettingsCategory fallback)
    {
        // A known fallback always wins; attribute names are consulted only when the inherited
        // category is Unknown, checking the display list before the evaluation list and defaulting
        // to Traffic.
        if (fallback !=
            SettingsCategory.Unknown)
        {
            return fallback;
        }

        if (DisplayFallbackNames.Contains(name))
        {
            return
            SettingsCategory
                   .Display;
        }
        else if (EvaluationFallbackNames.Contains(name))
        {
            return
            SettingsCategory
                   .Evaluation;
        }

        return
        SettingsCategory.Traffic;
    }

    /// <summary>
    /// Gets the highest-priority category
    /// represented by operation changes
    /// </summary>
    private static SettingsCategory PickDominantCategory(
        List<PathReference> changes
    ) => changes.Select(
        change => change.Category)
        .OrderBy(
        component => component)
        .First();

    /// <summary>
    /// Gets semantic identifiers that should be attached to an operation
    /// </summary>
    private static List<long> CollectIds(
        XElement older,
        XElement newer)
    {
        // Ids keep their insertion order, and each appears once.
        List<long> ids = new List<long>();

        // The newer element is examined first; the older one is examined only when the newer is
        // null or contributed no valid id.
        foreach (XElement element in new[]
        {
            newer,
            older
        })
        {
            if (element == null)
            {
                continue;
            }

            // For this element type only its own identifier attribute is used, and the loop ends
            // even when that value is missing or invalid, which leaves the list empty.
            if (element.Name.LocalName ==
                RuntimeGuard.Lookup(1924545839))
            {
                AddIdIfValid(
                    ids,
                    (string)element.Attribute(
                        RuntimeGuard.Lookup(1924553212)));
                break;
            }

            // Other elements contribute every positive integer reference found among a fixed set
            // of attributes; FromPt contributes only its first word, so "12 0.5" yields id 12.
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924545839)));
            AddIdIfValid(ids,
            FirstWord((string)element.Attribute(
                "FromPt")));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924532231)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924532235)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924215475)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924215459)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924215441)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924215430)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924480372)));
            AddIdIfValid(ids,
            (string)element.Attribute(
                RuntimeGuard.Lookup(1924464707)));

            // Child elements are probed as well: the first word of FromPt on two named children,
            // and the reference attribute of fromLink and toLink children; a missing child gives
            // null through the null-conditional access and is ignored.
            foreach (string childName in new[]
            {
                RuntimeGuard.Lookup(1924465528),
                "ConnPointsEx"
            })
            {
                AddIdIfValid(ids,
                FirstWord((string)
                element.Element(
                    childName)?.Attribute(
                    "FromPt")));
            }

            foreach (string childName in new[]
            {
                "fromLink",
                "toLink"
            })
            {
                AddIdIfValid(ids,
                (string)
                element.Element(
                    childName)?.Attribute(
                    RuntimeGuard.Lookup(1924545839)));
            }

            if (ids.Count > 0)
            {
                break;
            }
        }

        return ids;
    }

    /// <summary>
    /// Gets the first space-separated token of a value
    /// </summary>
    private static string FirstWord(string value)
    {
        // Blank text yields null, which AddIdIfValid ignores; only the space character separates
        // words, so a tab-separated value is returned whole.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        int separatorIndex =
            value.IndexOf(' ');

        return separatorIndex < 0 ?
            value :
            value.Substring(0, separatorIndex);
    }

    /// <summary>
    /// Appends an identifier once when it is positive
    /// </summary>
    private static void AddIdIfValid(
        List<long> ids,
        string value)
    {
        long id;
        // Only text that parses as a positive long is accepted, so "0", "-3" and non-numeric text
        // are dropped, "007" adds 7, and an id already in the list is not added again.
        if (value != null &&
            long.TryParse(
                value,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out id) &&
            id > 0 &&
            !ids.Contains(id))
        {
            ids.Add(id);
        }
    }

    /// <summary>
    /// Combines a parent path and relative path
    /// </summary>
    private static string AppendPath(
        string parentPath,
        string relativePath)
        => parentPath.Length == 0 ?
        relativePath : parentPath + "." + relativePath;

    /// <summary>
    /// Holds the matched elements of both documents
    /// </summary>
    private struct ElementPair
    {
        /// <summary>
        /// Element from the older document, null when the object exists only in the newer one.
        /// </summary>
        public XElement Left;
        /// <summary>
        /// Element from the newer document, null when the object exists only in the older one.
        /// </summary>
        public XElement Right;
        /// <summary>
        /// Extra key text for the pair; it must be non-null, and empty when there is none, since
        /// its Length is read when building paths, and it serves as the identity when the element
        /// has no identifier attribute.
        /// </summary>
        public string Qualifier;
    }
}
