/*
 * Keeps XML elements in step with in-memory values. Each setter compares the current attribute
 * text with the wanted value and writes only when they differ, returning true on a write so
 * callers can OR many results into one changed flag. Rule tables pair identifiers with check or
 * handler delegates, and name sets mark attributes as ignored, required or known. SyncItems runs
 * the per-item pass: it remaps renumbered items first, then creates or updates one element per id,
 * then runs element handlers for the ids it collected. The insert and sync helpers place children
 * by id or name order and copy nearby whitespace, so the file keeps its indentation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter
{
    //~~~~~~~Link和Connector相关

    private static readonly (string Id, Func<NetworkElementIndex, bool> Checker)[] AttributeRules = {
        (RuntimeGuard.Lookup(1924466311), a => ProcessLinks(a.GetNetwork(), a.GetDocument(), a.GetElementsById(), a.GetElementPrefix())),
        (RuntimeGuard.Lookup(1924466417), a => SyncLinks(a.GetNetwork(), a.GetDocument(), a.GetElementsById(), a.GetElementSet())),
        (RuntimeGuard.Lookup(1924466391), a => SyncLaneAttributes(a.GetNetwork(), a.GetDocument(), a.GetElementsById(), a.GetElementSet())),
        (RuntimeGuard.Lookup(1924466231), UpdateRoadLinks),
        (RuntimeGuard.Lookup(1924466210), ApplyUnmatchedRoads),
        (RuntimeGuard.Lookup(1924466288), a => CollectCopiedPoints(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466258), RemoveOrphanElements),
        (RuntimeGuard.Lookup(1924466620), a => SyncVehicleVolumes(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466607), a => SyncVehicleCompositions(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466584), a => SyncStopSigns(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466674), a => SyncSignalHeads(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466640), a => SyncPriorityRules(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924543303), a => SyncConflictAreas(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924610595), a => WriteNetworkHeaderRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924610799), a => WriteSignalRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924610764), a => WriteConnectorRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466624), a => WriteTravelTimeRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466477), a => WriteMeasurementLinks(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466462), a => WriteDetectorRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924552413), a => WriteParkingLotRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466447), a => WriteSignalControllerRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466535), a => WriteBusLineRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466516), a => WriteDataCollectionRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466500), a => WriteConflictAreaRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466867), a => WriteNodeRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466845), a => WriteVehicleTypeRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466824), a => WriteVehicleAttributeRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466919), a => WritePriorityRuleRecords(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924610707), a => SyncRoutingDecisions(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466904), a => SyncSimulationSettings(a.GetNetwork(), a.GetDocument())),
        (RuntimeGuard.Lookup(1924466748), a => SyncEvalSettings(a.GetNetwork(), a.GetDocument()))
    };

    /// <summary>
    /// Unlike AttributeRules, each delegate here receives the network, an element and a string set,
    /// not a NetworkElementIndex.
    /// </summary>
    private static readonly (string Id,
        Func<VISSIMNetwork, XmlElement, ISet<string>, bool> CheckerAndSetter)[] ElementHandlers ={
        (RuntimeGuard.Lookup(1924466709), (a, b, c) => RemoveMatchingNodes(b, RuntimeGuard.Lookup(1924480361), c)),
        (RuntimeGuard.Lookup(1924466703), (a, b, c) => UpdateDetectorLinks(a, b, c, new HashSet<string>())),
        (RuntimeGuard.Lookup(1924466792), UpdateParkingLotRefs),
        (RuntimeGuard.Lookup(1924480247), (a, b, c) => HasReferenceTo(b, c) | UpdateDetectorLinks(a, b, new HashSet<string>(), c)),
        (RuntimeGuard.Lookup(1924466779), (a, b, c) => RemoveMatchingNodes(b, RuntimeGuard.Lookup(1924467614), c))
    };

    //~~~~~~~Lane相关

    private static readonly HashSet<string> IgnoredNames = new HashSet<string>(StringComparer.Ordinal){
        RuntimeGuard.Lookup(1924466766), RuntimeGuard.Lookup(1924467111),
        RuntimeGuard.Lookup(1924467090), RuntimeGuard.Lookup(1924467074), RuntimeGuard.Lookup(1924467192), RuntimeGuard.Lookup(1924467180)
    };

    /// <summary>
    /// Ordinal comparison makes membership tests in these sets case-sensitive and independent of
    /// culture.
    /// </summary>
    private static readonly HashSet<string> RequiredNames = new HashSet<string>(StringComparer.Ordinal){
        RuntimeGuard.Lookup(1924467152), RuntimeGuard.Lookup(1924532520),
        RuntimeGuard.Lookup(1924533100), RuntimeGuard.Lookup(1924552326), RuntimeGuard.Lookup(1924552439)
    };

    //~~~~~~~MappingData

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<LinkModel,
        List<KeyValuePair<string, string>>> ExtraAttributes = new System.Runtime.CompilerServices.ConditionalWeakTable<LinkModel, List<KeyValuePair<string, string>>>();

    /// <summary>
    /// 所有可能被匹配器设置的属性名称。
    /// </summary>
    private static readonly HashSet<string> KnownNames = new HashSet<string>(StringComparer.Ordinal){
        RuntimeGuard.Lookup(1924532520), RuntimeGuard.Lookup(1924533100),
        RuntimeGuard.Lookup(1924552326), RuntimeGuard.Lookup(1924467152), RuntimeGuard.Lookup(1924551719), RuntimeGuard.Lookup(1924467142), RuntimeGuard.Lookup(1924547712),
        RuntimeGuard.Lookup(1924467007), RuntimeGuard.Lookup(1924553639), RuntimeGuard.Lookup(1924553294), RuntimeGuard.Lookup(1924466984), RuntimeGuard.Lookup(1924466949),
        RuntimeGuard.Lookup(1924467056),
        RuntimeGuard.Lookup(1924467050), RuntimeGuard.Lookup(1924467008), RuntimeGuard.Lookup(1924467384), RuntimeGuard.Lookup(1924466766), RuntimeGuard.Lookup(1924453592)
    };

    //~~~~~~~Link和Connector相关

    private static bool SetFlagAttribute(System.Xml.XmlElement a, string b, string d, bool e)
    {
        // The value counts as unchanged when the text already equals d and either the attribute
        // exists, or d is empty with e set. GetAttribute returns "" for a missing attribute. For
        // example, a missing attribute with d "" and e true is left alone, but with e false it is
        // written as an empty attribute and true is returned.
        var f = a.GetAttribute(b) == d && (a.HasAttribute(b) || d.Length == 0 & e);
        bool result;
        if (f)
        {
            result = false;
        }
        else
        {
            // With e set, an empty value is stored by removing the attribute rather than writing
            // it empty.
            var h = d.Length == 0 & e;
            if (h)
            {
                a.RemoveAttribute(b);
            }
            else
            {
                a.SetAttribute(b, d);
            }

            result = true;
        }

        return result;
    }
    private static bool SetDoubleAttribute(System.Xml.XmlElement a, string b, double d)
    {
        double e;
        // A missing or unparsable attribute always counts as different. The exact comparison comes
        // first because it matches equal infinities, whose difference is not below the tolerance.
        // The absolute tolerance lets "1.0000000001" against 1.0 (difference 1e-10) count as
        // equal, so nothing is rewritten.
        var f = XmlValueParser.TryParseValue(a.GetAttribute(b), out e) && (e == d || Math.Abs(e - d) < 1e-09);
        bool result;
        if (f)
        {
            result = false;
        }
        else
        {
            a.SetAttribute(b, XmlValueParser.FormatDouble(d));
            result = true;
        }

        return result;
    }
    private static bool SetBoolAttribute(System.Xml.XmlElement a, string b, bool d)
    {
        bool e;
        // A missing or unparsable attribute fails the parse, so it is written and reported as a
        // change.
        var f = XmlValueParser.TryParseValue(a.GetAttribute(b), out e) && e == d;
        bool result;
        if (f)
        {
            result = false;
        }
        else
        {
            a.SetAttribute(b, XmlValueParser.FormatBool(d));
            result = true;
        }

        return result;
    }
    private static bool SetStringAttribute(System.Xml.XmlElement a, string b, string d)
    {
        // The attribute must exist to count as equal. A missing attribute is written even when d
        // is "", and the comparison goes through ValuesEqual, so "1" and "1.0" need no write.
        var e = a.HasAttribute(b) && ValuesEqual(a.GetAttribute(b), d);
        bool result;
        if (e)
        {
            result = false;
        }
        else
        {
            a.SetAttribute(b, d);
            result = true;
        }

        return result;
    }
    private static bool SetAttributeIfMissing(System.Xml.XmlElement a, string b, string d, string e)
    {
        // A missing attribute is left missing when the wanted value d equals the default e; for
        // example, d "0" and e "0.0" compare equal numerically. In every other case, including a
        // present attribute, this falls through to SetStringAttribute.
        var f = !a.HasAttribute(b) && ValuesEqual(d, e);
        bool result;
        if (f)
        {
            result = false;
        }
        else
        {
            result = SetStringAttribute(a, b, d);
        }

        return result;
    }
    /// <summary>
    /// Equality is tried in three steps: exact text, then both texts parsed as numbers with a 1e-9
    /// tolerance, then both parsed as booleans. Two strings that parse as neither are unequal
    /// unless their text is identical.
    /// </summary>
    private static bool ValuesEqual(string a, string b)
    {
        bool result;
        double c, d;
        var e = a == b;
        if (e)
        {
            result = true;
        }
        else
        {
            if (XmlValueParser.TryParseValue(a, out c) && XmlValueParser.TryParseValue(b, out d))
            {
                result = c == d || Math.Abs(c - d) < 1e-09;
            }
            else
            {
                bool x, y;
                result = XmlValueParser.TryParseValue(a, out x) && XmlValueParser.TryParseValue(b, out y) && x == y;
            }
        }

        return result;
    }
    /// <summary>
    /// This is a deep comparison. Name and attribute count must match, no attribute of a may be
    /// reported changed by the detector holding b, and element children must match pairwise in
    /// order through recursion. Text and whitespace children are not compared.
    /// </summary>
    private static bool ElementsEqual(System.Xml.XmlElement a, System.Xml.XmlElement b)
    {
        var d = new AttributeChangeDetector { element = b };
        var e = a.Name != d.element.Name || a.Attributes.Count != d.element.Attributes.Count || a.Attributes.OfType<XmlAttribute>().Any(d.IsChangedAttribute);
        bool result;
        if (e)
        {
            result = false;
        }
        else
        {
            var f = a.ChildNodes.OfType<XmlElement>().ToList();
            var i = d.element.ChildNodes.OfType<XmlElement>().ToList();
            result = f.Count == i.Count && f.Zip(i, ElementsEqual).All(j => j);
        }

        return result;
    }
    private static XmlElement SortAttributes(XmlElement a)
    {
        // The list is built before RemoveAll so the same attribute nodes can be appended again in
        // ordinal name order, where uppercase sorts before lowercase.
        var b = a.Attributes.OfType<XmlAttribute>().OrderBy(c => c.Name, StringComparer.Ordinal).ToList();
        a.Attributes.RemoveAll();
        foreach (var d in b)
        {
            a.Attributes.Append(d);
        }

        return a;
    }

    //~~~~~~~Lane相关

    private static bool SyncItems<T>(VISSIMNetwork a, XmlDocument b, NetworkElementProvider<T> d, string[][] e, Func<T, XmlElement, bool> i, Func<long, T> j, IEnumerable<long> n, ElementCursor t) where T : class, INumberedItem
    {
        // When no cursor is passed in, a new one is built from the document, provider and network.
        t = t ?? new ElementCursor(b, d, a);
        var writer = new MatchingElementWriter<T> { Cache = t, Source = d, Network = a, Document = b };
        // When no id list is given and the selection's vnj() check holds, the method returns false
        // without touching the document.
        var flag = n == null && t.GetSelection().IsEmpty();
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            var item = false;
            var dictionary = t.GetSelection().GetRelocatedKeys();
            var hashSet = new HashSet<long>(dictionary.Values);
            // The mapping is inverted to value-to-key and keeps only the pairs the writer reports
            // with HasMappedKey. The kept values must be distinct, or ToDictionary throws.
            var dictionary2 = (from x in dictionary where writer.HasMappedKey(x) select x).ToDictionary((KeyValuePair<long, long> x) => x.Value, x => x.Key);
            var flag2 = dictionary2.Count > 0;
            if (flag2)
            {
                // For restricted providers, reference rewrites are collected against the old
                // numbering before RemapElements renumbers the elements. They run only afterwards,
                // so each one still finds its target.
                var collection = d.IsRestricted() ? BuildRenumberActions(b.DocumentElement, d.GetCode(), dictionary2) : new List<Action>();
                t.RemapElements(dictionary2, writer.WriteMatchingElements);
                foreach (var action in collection)
                {
                    action();
                }

                item = true;
            }

            var hashSet2 = new HashSet<string>(StringComparer.Ordinal);
            // An explicit id list takes priority over every id the cursor enumerates.
            foreach (var num in n ?? t.EnumerateIds())
            {
                // The optional lookup j replaces the provider's aash lookup for each id.
                var obj = j != null ? j(num) : d.FindTypedItem(a, num);
                var flag3 = obj != null;
                // On restricted providers, an id is collected when its item is missing or the
                // selection's vnm accepts it. Ids that appear as a key or a value in the remap are
                // excluded, because renumbering has already dealt with them.
                var flag4 = d.IsRestricted() && (!flag3 || t.GetSelection().IsRemoved(num)) && !dictionary.ContainsKey(num) && !hashSet.Contains(num);
                if (flag4)
                {
                    // Invariant culture gives plain digits, such as "1234", so the handler set
                    // matches the id text used in the XML.
                    hashSet2.Add(num.ToString(CultureInfo.InvariantCulture));
                }

                // The cursor may return null, and it can set the changed flag through ref when it
                // creates an element.
                var xmlElement = t.GetOrCreateElement(num, flag3, e, ref item);
                var flag5 = xmlElement != null;
                if (flag5)
                {
                    // The |= operator, unlike ||, still calls the writer when an earlier change
                    // was already recorded.
                    item |= i(obj, xmlElement);
                }
            }

            {
                var flag6 = d.IsRestricted();
                if (flag6)
                {
                    // The handlers run once, after all items are written, and receive every id
                    // collected in the loop.
                    item |= RunElementHandler(a, b.DocumentElement, d.GetCode(), hashSet2);
                }

                result = item;
            }
        }

        return result;
    }

    /// <summary>
    /// The new element gets a whitespace child, so it is not written as a self-closing tag. It is
    /// placed before the first root child with the same name, so elements of one name stay
    /// together.
    /// </summary>
    private static XmlElement AddChildElement(XmlDocument a, string b)
    {
        var documentElement = a.DocumentElement;
        var xmlElement = a.CreateElement(b);
        xmlElement.AppendChild(a.CreateWhitespace(RuntimeGuard.Lookup(1924467359)));
        var xmlElement2 = (from XmlElement x in documentElement.ChildNodes where x.Name == b select x).FirstOrDefault();
        var flag2 = xmlElement2 != null;
        if (flag2)
        {
            // Putting the new whitespace between the new element and the old one leaves the old
            // one's leading whitespace in front of the new element.
            documentElement.InsertBefore(xmlElement, xmlElement2);
            documentElement.InsertBefore(a.CreateWhitespace(RuntimeGuard.Lookup(1924467359)), xmlElement2);
        }
        else
        {
            // Without a same-named sibling, the element goes before the root's trailing
            // whitespace, so the closing tag keeps its line. When there is no trailing whitespace,
            // InsertBefore with null appends.
            var xmlNode = documentElement.LastChild is XmlWhitespace ? documentElement.LastChild : null;
            documentElement.InsertBefore(a.CreateWhitespace(RuntimeGuard.Lookup(1924467359)), xmlNode);
            documentElement.InsertBefore(xmlElement, xmlNode);
        }

        return xmlElement;
    }

    private static void InsertElementAt(XmlElement a, XmlElement b, long d, XmlElement e)
    {
        var ownerDocument = a.OwnerDocument;
        var ownerDocument2 = a.ChildNodes.OfType<XmlElement>().FirstOrDefault();

        string whiteSpace;
        var xmlWhitespace = ownerDocument2?.PreviousSibling as XmlWhitespace;
        // The indentation is copied from the whitespace before the first child element, with a
        // fallback when the parent has no child elements.
        whiteSpace = xmlWhitespace != null ? xmlWhitespace.Value : RuntimeGuard.Lookup(1924480778);

        var flag = e != null;
        if (flag)
        {
            a.InsertBefore(b, e);
            a.InsertBefore(ownerDocument.CreateWhitespace(whiteSpace), e);
        }
        else
        {
            var xmlNode = a.LastChild is XmlWhitespace ? a.LastChild : null;
            a.InsertBefore(ownerDocument.CreateWhitespace(whiteSpace), xmlNode);
            a.InsertBefore(b, xmlNode);
        }
    }

    private static void InsertElementById(XmlElement a, XmlElement b, long d)
    {
        // The new child goes before the first child element that the matcher accepts for threshold
        // d, or at the end when none is accepted.
        var matcher = new IdMatcher { MinimumId = d };
        var xmlElement = a.ChildNodes.OfType<XmlElement>().FirstOrDefault(matcher.IsIdAboveThreshold);
        InsertChildBefore(a, b, xmlElement, null);
    }

    private static void InsertElementByNames(XmlElement a, XmlElement b, IList<string> d)
    {
        var comparer = new ElementOrderComparer { order = d, referenceElement = b };
        // d may be null, as SyncChildElements passes. The ordering decision is left entirely to
        // ElementOrderComparer.
        var xmlElement = a.ChildNodes.OfType<XmlElement>().FirstOrDefault(comparer.IsAfterReference);
        InsertChildBefore(a, comparer.referenceElement, xmlElement, null);
    }

    private static void InsertChildBefore(XmlElement a, XmlElement b, XmlElement d, string e)
    {
        var ownerDocument = a.OwnerDocument;
        // e is the indentation of the parent's closing tag, taken by default from the whitespace
        // before the parent. Children are indented by e plus one extra level.
        e = e ?? GetIndentOrDefault(a, RuntimeGuard.Lookup(1924552366));
        var hasChildElementNodes = a.ChildNodes.OfType<XmlElement>().Any();
        if (hasChildElementNodes == false)
        {
            while (a.HasChildNodes) a.RemoveChild(a.FirstChild);
            a.AppendChild(ownerDocument.CreateWhitespace(e + RuntimeGuard.Lookup(1924639647)));
            a.AppendChild(b);
            a.AppendChild(ownerDocument.CreateWhitespace(e));
        }
        else
        {
            var flag = d != null;
            if (flag)
            {
                // The new child takes over d's leading whitespace, and fresh whitespace is added
                // between the new child and d.
                a.InsertBefore(b, d);
                a.InsertBefore(ownerDocument.CreateWhitespace(e + RuntimeGuard.Lookup(1924639647)), d);
            }
            else
            {
                // Inserting before the trailing whitespace keeps the parent's closing tag
                // indented; with null the nodes are appended.
                var xmlNode = a.LastChild is XmlWhitespace ? a.LastChild : null;
                a.InsertBefore(ownerDocument.CreateWhitespace(e + RuntimeGuard.Lookup(1924639647)), xmlNode);
                a.InsertBefore(b, xmlNode);
            }
        }
    }

    private static string GetIndentOrDefault(XmlNode a, string b)
    {
        // The whole whitespace node before a is returned, including its newline, not just its
        // spaces.
        var result = a.PreviousSibling as XmlWhitespace;
        return result != null ? result.Value : b;
    }

    private static void ReplaceChildren(XmlElement a, IEnumerable<XmlElement> b, string d)
    {
        // Children are indented one level deeper than d, and the closing tag gets d itself.
        ReplaceChildrenWithIndent(a, b, d + RuntimeGuard.Lookup(1924639647), d);
    }
    private static void ReplaceChildrenWithIndent(XmlNode a, IEnumerable<XmlElement> b, string d, string e)
    {
        var ownerDocument = a.OwnerDocument;
        // All existing nodes are removed first, so the result is exactly whitespace d before each
        // child, then e before the closing tag; for example, two children give ws, c1, ws, c2, e.
        while (a.HasChildNodes)
            a.RemoveChild(a.FirstChild);
        foreach (var child in b)
        {
            a.AppendChild(ownerDocument.CreateWhitespace(d));
            a.AppendChild(child);
        }

        a.AppendChild(ownerDocument.CreateWhitespace(e));
    }

    private static void SetChildList(XmlElement a, string b, IList<XmlElement> d, string e)
    {
        // With items, a new wrapper named b is filled and appended at the end of a. This does not
        // remove an existing b, which both callers remove beforehand.
        var flag = d.Count > 0;
        if (flag)
        {
            var element = a.OwnerDocument.CreateElement(b);
            ReplaceChildren(element, d, e + RuntimeGuard.Lookup(1924639647));
            InsertChildBefore(a, element, null, e);
        }
        else
        {
            // With no items, a is cleared only when it has no child elements, which drops leftover
            // whitespace without deleting real content.
            var hasChildElementNodes = a.ChildNodes.OfType<XmlElement>().Any();
            if (hasChildElementNodes == false)
            {
                while (a.HasChildNodes)
                    a.RemoveChild(a.FirstChild);
            }
        }
    }

    private static List<XmlElement> CreateElements(XmlDocument a, IEnumerable<string> b,
        string d)
    {
        var factory = new ElementFactory { document = a, elementName = d };
        return b.Select(factory.CreateNamedElement).ToList();
    }

    private static bool SyncStringListChild(XmlElement a, string b, string d,
        List<string[][]> e)
    {
        var state = new ChildListState { AttributeRows = e, ElementName = d };
        var intermediateLanes = a[b];
        var listInner = (intermediateLanes?.ChildNodes.OfType<XmlElement>()) ?? Enumerable.Empty<XmlElement>();
        state.Elements = listInner.ToList();
        // Rows are filtered through FilterAttributes before the comparison, so the stored element
        // state and the rows are matched under the same filter.
        state.AttributeRows = state.AttributeRows.Select(state.FilterAttributes).ToList();
        // Counts must agree, and each existing element must match the row at its position through
        // MatchesRow.
        var result = state.Elements.Count == state.AttributeRows.Count && state.Elements.Select(state.MatchesRow).All(f => f);
        bool result2;
        var flag = result;
        if (flag)
        {
            result2 = false;
        }
        else
        {
            var flag2 = intermediateLanes != null;
            if (flag2)
            {
                // On any difference the whole wrapper is removed together with its whitespace and
                // rebuilt, rather than patched.
                RemoveNodeWithWhitespace(intermediateLanes);
            }

            // Document must be set before CreateElement runs in the select below.
            state.Document = a.OwnerDocument;
            SetChildList(a, b, state.AttributeRows.Select(state.CreateElement).ToList(), GetIndentOrDefault(a, RuntimeGuard.Lookup(1924480778)));
            result2 = true;
        }

        return result2;
    }

    private static bool SyncChildElements(XmlElement a, string b,
        List<XmlElement> d)
    {
        var xmlElement = a[b];
        var list = xmlElement?.ChildNodes.OfType<XmlElement>().ToList() ?? new List<XmlElement>();
        bool result;
        // SequenceEqual compares XmlElement by reference, so only the same node instances in the
        // same order count as unchanged. A missing wrapper with an empty list also counts as
        // equal, which keeps null away from RemoveNodeWithWhitespace.
        var flag = list.SequenceEqual(d);
        if (flag)
        {
            result = false;
        }
        else
        {
            var flag2 = d.Count == 0;
            if (flag2)
            {
                RemoveNodeWithWhitespace(xmlElement);
                result = true;
            }
            else
            {
                var ownerDocument = a.OwnerDocument;
                var flag3 = xmlElement == null;
                if (flag3)
                {
                    // A missing wrapper is created and placed by name order before it is filled.
                    xmlElement = ownerDocument.CreateElement(b);
                    InsertElementByNames(a, xmlElement, null);
                }

                // AppendChild inside ReplaceChildren moves the given nodes from any previous
                // parent into this wrapper.
                ReplaceChildren(xmlElement, d, GetIndentOrDefault(xmlElement, RuntimeGuard.Lookup(1924552366)));
                result = true;
            }
        }

        return result;
    }

    private static bool SyncElementList(XmlElement a, string b, List<XmlElement> d)
    {
        var copier = new ElementCopier();
        var xmlElement = a[b];
        // Unlike SyncChildElements, this compares copies deeply through ElementsEqual, so equal
        // content in different node instances means no write.
        var flag = xmlElement != null && xmlElement.ChildNodes.OfType<XmlElement>().ToList() is var list &&
                   list.Count == d.Count && list.Zip(d, ElementsEqual).All(c => c);
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            // A missing wrapper with nothing to write is not a change.
            var flag2 = xmlElement == null && d.Count == 0;
            if (flag2)
            {
                result = false;
            }
            else
            {
                var flag3 = xmlElement != null;
                if (flag3)
                {
                    RemoveNodeWithWhitespace(xmlElement);
                }

                var flag4 = d.Count == 0;
                if (flag4)
                {
                    result = true;
                }
                else
                {
                    copier.Document = a.OwnerDocument;
                    // The elements are imported into a's document through the copier before the
                    // wrapper is rebuilt, so the given elements themselves are not inserted.
                    SetChildList(a, b, d.Select(copier.ImportElement).ToList(),
                        GetIndentOrDefault(a, RuntimeGuard.Lookup(1924480778)));
                    result = true;
                }
            }
        }

        return result;
    }
}
