/*
 * Brings sections of a network XML document into line with the in-memory network model, and each
 * Sync method returns true only when it altered the document. Vehicle inputs are grouped by number
 * and matched to existing child elements by a parsed numeric id. Unmatched or duplicate elements
 * are removed and missing ones are inserted. Each input's volumes are then matched by a
 * millisecond timestamp taken from the last token of an interval attribute. Compositions, stop
 * signs, signal heads, priority rules and conflict areas use shared cursor and SyncItems helpers.
 * Link elements take attributes cached for the link or an ancestor, or else version-filtered
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using VHelper;

internal static partial class NetworkXmlWriter
{
    /// <summary>
    /// Combines the start-time group result with the input-section result, and returns false before
    /// reading the document when the tracker holds no vehicle-input change.
    /// </summary>
    private static bool SyncVehicleVolumes(VISSIMNetwork network, XmlDocument document)
    {
        if (!(network.GetEditTracker().ContainsItem(NetworkFeature.VehicleInputs)))
        {
            return false;
        }
        // The start-time group is synced first and seeds changed, so its edits are reported even
        // when the method returns early below.
        bool changed = SyncStartTimeGroup(document, RuntimeGuard.Lookup(1924560513), network.VehicleInputTimeIntervals);
        // Inputs sharing one number become one list, which is later written as a single element
        // holding several volume entries. Each delegate is cached in a static field through ??=,
        // so it is built only once.
        Dictionary<long, List<VehicleInput>> inputsByNumber = network.VehicleInputs.Values.GroupBy<VehicleInput, long>(DelegateCache.AfuKey ??= new Func<VehicleInput, long>(DelegateCache.Shared.GetInputNumber)).Where<IGrouping<long, VehicleInput>>(DelegateCache.GroupHasItems ??= new Func<IGrouping<long, VehicleInput>, bool>(DelegateCache.Shared.HasInputs)).ToDictionary<IGrouping<long, VehicleInput>, long, List<VehicleInput>>(DelegateCache.GroupKey ??= new Func<IGrouping<long, VehicleInput>, long>(DelegateCache.Shared.GetInputGroupKey), DelegateCache.GroupItems ??= new Func<IGrouping<long, VehicleInput>, List<VehicleInput>>(DelegateCache.Shared.ToInputList));
        XmlElement inputsElement = document.DocumentElement[RuntimeGuard.Lookup(1924467913)];
        // With no section in the file and nothing to write, the document is left untouched instead
        // of gaining an empty section.
        if (inputsElement == null && inputsByNumber.Count == 0)
        {
            return changed;
        }
        if (inputsElement == null)
        {
            inputsElement = AddChildElement(document, RuntimeGuard.Lookup(1924467913));
            changed = true;
        }
        // This is captured before pruning, so the section is deleted at the end only when it had
        // children and all were removed. A section that was already empty stays.
        bool hadChildren = inputsElement.ChildNodes.OfType<XmlElement>().Any<XmlElement>();
        Dictionary<long, XmlElement> existing = new Dictionary<long, XmlElement>();
        // The ToList snapshot is needed because RemoveNodeWithWhitespace changes ChildNodes while
        // the loop runs.
        foreach (XmlElement child in inputsElement.ChildNodes.OfType<XmlElement>().Where<XmlElement>(DelegateCache.ElementMatches ??= new Func<XmlElement, bool>(DelegateCache.Shared.IsInputElement)).ToList<XmlElement>())
        {
            // An element is dropped if its id does not parse, has no input group, or was already
            // claimed. For example, with children 3, 3, 7 and inputs only for 3, the first 3 is
            // kept and the second 3 and the 7 are removed.
            if (!XmlValueParser.TryParseValue<long>(child.GetAttribute(RuntimeGuard.Lookup(1924553212)), out long number) || !(inputsByNumber.ContainsKey(number)) || existing.ContainsKey(number))
            {
                RemoveNodeWithWhitespace(child);
                changed = true;
            }
            else
            {
                existing[number] = child;
            }
        }
        // The interval prefix comes from the first token of a document-level element's attribute.
        // A looked-up default is used when that element is missing or its attribute has no space.
        string timeInterval = ReadFirstToken(document.DocumentElement.SelectSingleNode(RuntimeGuard.Lookup(1924467749)) as XmlElement) ?? RuntimeGuard.Lookup(1924610369);
        foreach (KeyValuePair<long, List<VehicleInput>> entry in inputsByNumber.OrderBy<KeyValuePair<long, List<VehicleInput>>, long>(DelegateCache.GroupListKey ??= new Func<KeyValuePair<long, List<VehicleInput>>, long>(DelegateCache.Shared.GetInputListKey)))
        {
            if (!(existing.TryGetValue(entry.Key, out XmlElement inputElement)))
            {
                inputElement = document.CreateElement(RuntimeGuard.Lookup(1924479976));
                // A new element takes its attributes from the group's first input. WriteVolumeNode
                // then rewrites the same attributes, so new and reused elements end up alike.
                VehicleInput first = entry.Value[0];
                // The model keeps no value for this flag, so a new element gets its default, as
                // elements built by XmlDescendantWalker do.
                inputElement.SetAttribute(RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774));
                inputElement.SetAttribute(RuntimeGuard.Lookup(1924545839), first.LinkID.ToString(CultureInfo.InvariantCulture));
                inputElement.SetAttribute(RuntimeGuard.Lookup(1924553860), first.Name ?? string.Empty);
                inputElement.SetAttribute(RuntimeGuard.Lookup(1924553212), entry.Key.ToString(CultureInfo.InvariantCulture));
                // Insertion is positioned by id, so new elements fall among the existing ones in
                // number order.
                InsertElementById(inputsElement, inputElement, entry.Key);
                changed = true;
            }
            changed |= WriteVolumeNode(inputElement, entry.Key, entry.Value, timeInterval);
        }
        // If every element was pruned and none was added, the emptied section itself is removed.
        if (hadChildren && !(inputsElement.ChildNodes.OfType<XmlElement>().Any<XmlElement>()))
        {
            RemoveNodeWithWhitespace(inputsElement);
            changed = true;
        }
        return changed;
    }
    /// <summary>
    /// Rewrites one input element's header attributes and rebuilds its volume list, reusing
    /// existing volume entries whose timestamps match the inputs.
    /// </summary>
    private static bool WriteVolumeNode(XmlElement inputElement, long number, List<VehicleInput> inputs, string timeInterval)
    {
        VehicleInput first = inputs[0];
        bool hadChildren = inputElement.ChildNodes.OfType<XmlElement>().Any<XmlElement>();
        // The flag goes through SetAttributeIfMissing, unlike the link, name and number
        // attributes, which are rewritten with SetStringAttribute each time. The model keeps no
        // value for it, so the file's own value stands and a missing one stays at its default.
        bool changed = SetAttributeIfMissing(inputElement, RuntimeGuard.Lookup(1924467811), inputElement.HasAttribute(RuntimeGuard.Lookup(1924467811)) ? inputElement.GetAttribute(RuntimeGuard.Lookup(1924467811)) : RuntimeGuard.Lookup(1924480774), RuntimeGuard.Lookup(1924480774));
        changed |= SetStringAttribute(inputElement, RuntimeGuard.Lookup(1924545839), first.LinkID.ToString(CultureInfo.InvariantCulture));
        changed |= SetStringAttribute(inputElement, RuntimeGuard.Lookup(1924553860), first.Name ?? string.Empty);
        changed |= SetStringAttribute(inputElement, RuntimeGuard.Lookup(1924553212), number.ToString(CultureInfo.InvariantCulture));
        XmlElement volumesElement = inputElement[RuntimeGuard.Lookup(1924467793)];
        Dictionary<long, XmlElement> existing = new Dictionary<long, XmlElement>();
        // Entries whose timestamp does not parse, or repeats an earlier one, are never put in the
        // map and so are never reused.
        foreach (XmlElement volumeElement in volumesElement?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
        {
            if (TryGetTimeStamp(volumeElement, out long timeStamp) && !(existing.ContainsKey(timeStamp)))
            {
                existing[timeStamp] = volumeElement;
            }
        }
        // The first existing entry's prefix takes priority over the passed default, so new entries
        // copy the prefix already used in this element.
        timeInterval = ReadFirstToken(existing.Values.FirstOrDefault<XmlElement>()) ?? timeInterval;
        List<XmlElement> volumeElements = new List<XmlElement>();
        // Only inputs whose composition the network knows are written, in ascending start time.
        foreach (VehicleInput input in inputs.Where<VehicleInput>(DelegateCache.AfuMatches ??= new Func<VehicleInput, bool>(DelegateCache.Shared.HasKnownComposition)).OrderBy<VehicleInput, float>(DelegateCache.AfuValue ??= new Func<VehicleInput, float>(DelegateCache.Shared.GetInputStart)))
        {
            // Start time is scaled by 1000 and rounded, so 1.5 becomes 1500 and 0.0004 becomes 0.
            // This is the same unit TryGetTimeStamp reads back from stored entries.
            long timeStamp = (long)Math.Round(input.StartTime * 1000.0);
            if (!(existing.TryGetValue(timeStamp, out XmlElement volumeElement)))
            {
                volumeElement = inputElement.OwnerDocument.CreateElement(RuntimeGuard.Lookup(1924467788));
                volumeElement.SetAttribute(RuntimeGuard.Lookup(1924468128), XmlValueParser.FormatBool(input.Cont));
                // The attribute joins the prefix and the timestamp so that ReadFirstToken and
                // TryGetTimeStamp can later take them apart again.
                volumeElement.SetAttribute(RuntimeGuard.Lookup(1924468117), timeInterval + RuntimeGuard.Lookup(1924540373) + timeStamp.ToString(CultureInfo.InvariantCulture));
                volumeElement.SetAttribute(RuntimeGuard.Lookup(1924468123), input.Composition.ToString(CultureInfo.InvariantCulture));
                volumeElement.SetAttribute(RuntimeGuard.Lookup(1924468105), input.VolType ?? RuntimeGuard.Lookup(1924468223));
                volumeElement.SetAttribute(RuntimeGuard.Lookup(1924533173), XmlValueParser.FormatFloat((float)input.Volume));
                changed = true;
            }
            else
            {
                // Removing the entry from the map means a second input that rounds to the same
                // timestamp creates a new element instead of reusing this one.
                existing.Remove(timeStamp);
                changed |= SetStringAttribute(volumeElement, RuntimeGuard.Lookup(1924468128), XmlValueParser.FormatBool(input.Cont));
                changed |= SetStringAttribute(volumeElement, RuntimeGuard.Lookup(1924468123), input.Composition.ToString(CultureInfo.InvariantCulture));
                changed |= SetStringAttribute(volumeElement, RuntimeGuard.Lookup(1924468105), input.VolType ?? RuntimeGuard.Lookup(1924468223));
                // A stored value that parses to the same float is left as it is, even if its text
                // differs.
                changed |= WriteFloatAttribute(volumeElement, RuntimeGuard.Lookup(1924533173), (float)input.Volume);
            }
            volumeElements.Add(volumeElement);
        }
        changed |= SyncChildElements(inputElement, RuntimeGuard.Lookup(1924467793), volumeElements);
        // The non-short-circuit | makes ClearChildNodes run even when changed is already true.
        return changed | ClearChildNodes(inputElement, hadChildren);
    }
    /// <summary>
    /// Returns the text before the first space of the trimmed interval attribute, or null when
    /// there is no space or no element. For example, "a b c" gives "a" and "abc" gives null.
    /// Callers depend on null for their ?? fallback.
    /// </summary>
    private static string ReadFirstToken(XmlElement element)
    {
        string text = (element?.GetAttribute(RuntimeGuard.Lookup(1924468117)).Trim()) ?? string.Empty;
        int spaceIndex = text.IndexOf(' ');
        return spaceIndex > 0 ? text.Substring(0, spaceIndex) : null;
    }
    /// <summary>
    /// Parses the token after the last space, or the whole text when there is no space because
    /// LastIndexOf returns -1. The value is rounded, so "x 1500.4" gives 1500. On failure the
    /// timestamp is 0 and the result is false.
    /// </summary>
    private static bool TryGetTimeStamp(XmlElement element, out long timeStamp)
    {
        string text = element.GetAttribute(RuntimeGuard.Lookup(1924468117)).Trim();
        bool parsed = XmlValueParser.TryParseValue<double>(text.Substring(text.LastIndexOf(' ') + 1), out double value);
        timeStamp = parsed ? (long)Math.Round(value) : 0L;
        return parsed;
    }
    private static bool SyncVehicleCompositions(VISSIMNetwork network, XmlDocument document)
    {
        bool changed = false;
        ElementCursor cursor = new ElementCursor(document, RuntimeGuard.Lookup(1924467056), RuntimeGuard.Lookup(1924468206));
        // Composition keys are widened to long so they can be merged by the cursor with the ids
        // found in the file.
        foreach (long number in cursor.CollectIds(Enumerable.Empty<long>(), network.GetEditTracker().ContainsItem(NetworkFeature.VehicleCompositions), network.VehicleCompositions.Keys.Select<int, long>(DelegateCache.IntToLink ??= new Func<int, long>(DelegateCache.Shared.ToLong))))
        {
            ItemInfo composition = null;
            // A number above int.MaxValue cannot be a composition key, so the cast is skipped and
            // exists stays false.
            bool exists = number <= int.MaxValue && network.VehicleCompositions.TryGetValue((int)number, out composition);
            // The pairs are attribute defaults passed to the cursor. A null result means this
            // number gets no element and is skipped.
            XmlElement compositionElement = cursor.GetOrCreateElement(number, exists, new string[][]
            {
                new string[]{ RuntimeGuard.Lookup(1924553860), string.Empty },
                new string[]{ RuntimeGuard.Lookup(1924553212), string.Empty }
            }, ref changed);
            if (compositionElement == null)
            {
                continue;
            }
            // Captured before the flow list is rebuilt, for ClearChildNodes at the end.
            bool hadChildren = compositionElement.ChildNodes.OfType<XmlElement>().Any<XmlElement>();
            changed |= SetStringAttribute(compositionElement, RuntimeGuard.Lookup(1924553860), composition.Name ?? string.Empty);
            Dictionary<int, XmlElement> existing = new Dictionary<int, XmlElement>();
            // Existing flow entries are indexed by their int key attribute, and the first element
            // with a given key wins.
            foreach (XmlElement flowElement in compositionElement[RuntimeGuard.Lookup(1924468161)]?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            {
                if (XmlValueParser.TryParseValue<int>(flowElement.GetAttribute(RuntimeGuard.Lookup(1924548987)), out int key) && !(existing.ContainsKey(key)))
                {
                    existing[key] = flowElement;
                }
            }
            List<XmlElement> flowElements = new List<XmlElement>();
            foreach (KeyValuePair<int, float> weight in composition.GetWeights())
            {
                // When GetCounts has no entry for this weight's key, a looked-up default string is
                // used instead.
                string countText = composition.GetCounts().TryGetValue(weight.Key, out int count) ? count.ToString(CultureInfo.InvariantCulture) : RuntimeGuard.Lookup(1924468031);
                if (!(existing.TryGetValue(weight.Key, out XmlElement flowElement)))
                {
                    flowElement = document.CreateElement(RuntimeGuard.Lookup(1924468007));
                    flowElement.SetAttribute(RuntimeGuard.Lookup(1924548714), countText);
                    flowElement.SetAttribute(RuntimeGuard.Lookup(1924480876), XmlValueParser.FormatFloat(weight.Value));
                    flowElement.SetAttribute(RuntimeGuard.Lookup(1924548987), weight.Key.ToString(CultureInfo.InvariantCulture));
                    changed = true;
                }
                else
                {
                    // Removing the key stops a repeated weight key from reusing the same element
                    // twice.
                    existing.Remove(weight.Key);
                    changed |= SetStringAttribute(flowElement, RuntimeGuard.Lookup(1924548714), countText);
                    changed |= WriteFloatAttribute(flowElement, RuntimeGuard.Lookup(1924480876), weight.Value);
                }
                flowElements.Add(flowElement);
            }
            changed |= SyncChildElements(compositionElement, RuntimeGuard.Lookup(1924468161), flowElements);
            changed |= ClearChildNodes(compositionElement, hadChildren);
        }
        return changed;
    }
    /// <summary>
    /// Returns false only when the attribute exists, parses, and equals the value exactly.
    /// Otherwise the formatted value is written. A NaN value never compares equal, so it is always
    /// rewritten.
    /// </summary>
    private static bool WriteFloatAttribute(XmlElement element, string name, float value)
    {
        if (element.HasAttribute(name) && XmlValueParser.TryParseValue<float>(element.GetAttribute(name), out float current) && current == value)
        {
            return false;
        }
        element.SetAttribute(name, XmlValueParser.FormatFloat(value));
        return true;
    }
    /// <summary>
    /// Stores a snapshot of the element's attributes for the link returned by the tracker lookup.
    /// Results that are not a LinkModel are ignored.
    /// </summary>
    private static void CacheLinkAttributes(VISSIMNetwork network, long linkNumber, XmlElement element)
    {
        if (network.GetEditTracker().GetRoadCache().GetStoredValue(linkNumber) is LinkModel link)
        {
            // The old entry is removed first, so Add never meets an existing key for this link.
            ExtraAttributes.Remove(link);
            ExtraAttributes.Add(link, ToAttributePairs(element));
        }
    }
    /// <summary>
    /// Copies the attribute names and values into a new list, so later edits to the element do not
    /// change the copy.
    /// </summary>
    private static List<KeyValuePair<string, string>> ToAttributePairs(XmlElement element) => element.Attributes.OfType<XmlAttribute>().Select<XmlAttribute, KeyValuePair<string, string>>(DelegateCache.AttributePair ??= new Func<XmlAttribute, KeyValuePair<string, string>>(DelegateCache.Shared.ToAttributePair)).ToList<KeyValuePair<string, string>>();
    /// <summary>
    /// Attributes come from the nearest cached or mapped link in the parent chain, or from the
    /// version defaults when none is found. LaneXmlWriter then writes the link's content into the
    /// element.
    /// </summary>
    internal static XmlElement BuildNodeElement(XmlDocument document, LinkModel link, int version, IReadOnlyDictionary<LinkModel, XmlElement> elements = null)
    {
        XmlElement linkElement = document.CreateElement(RuntimeGuard.Lookup(1924545839));
        foreach (KeyValuePair<string, string> attribute in ResolveInheritedAttributes(link, elements) ?? DefaultAttributes(version))
        {
            linkElement.SetAttribute(attribute.Key, attribute.Value);
        }
        new LaneXmlWriter(document, link, version).WriteLink(linkElement);
        return linkElement;
    }
    /// <summary>
    /// Uses a fresh whitespace-preserving document and no element map, so only cached attributes or
    /// the defaults can apply.
    /// </summary>
    internal static XmlElement BuildNodeElementDefault(LinkModel link, int version) => BuildNodeElement(new XmlDocument { PreserveWhitespace = true }, link, version, null);
    /// <summary>
    /// Walks from the link up through its parents, and the visited set stops the walk if the chain
    /// loops. Cached attributes win at any level, including the starting link, but the element map
    /// is checked only for ancestors. Returns null when nothing is found.
    /// </summary>
    private static List<KeyValuePair<string, string>> ResolveInheritedAttributes(LinkModel link, IReadOnlyDictionary<LinkModel, XmlElement> elements)
    {
        HashSet<LinkModel> visited = new HashSet<LinkModel>();
        for (LinkModel current = link; current != null && visited.Add(current); current = current.GetParentLink())
        {
            if (ExtraAttributes.TryGetValue(current, out List<KeyValuePair<string, string>> attributes))
            {
                return attributes;
            }
            else if (current != link && elements != null && elements.TryGetValue(current, out XmlElement element))
            {
                return ToAttributePairs(element);
            }
        }
        return null;
    }
    /// <summary>
    /// Each row holds a name, an added version, a removed version and a value. The context's
    /// IsInRange keeps the rows valid for the given version, and ToAttributePair turns string and
    /// double values into attribute pairs. Both steps run lazily, when BuildNodeElement enumerates
    /// the result.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, string>> DefaultAttributes(int version)
    {
        DefaultAttributeContext context = new DefaultAttributeContext();
        context.Value = version;
        return new (string Name, int AddedVersion, int RemovedVersion, object Value)[]
        {
            (RuntimeGuard.Lookup(1924467970), 1300, int.MaxValue, RuntimeGuard.Lookup(1924468092)),
            (RuntimeGuard.Lookup(1924468070), 201, int.MaxValue, 60.0),
            (RuntimeGuard.Lookup(1924468060), 600, int.MaxValue, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924468042), 600, int.MaxValue, RuntimeGuard.Lookup(1924468391)),
            (RuntimeGuard.Lookup(1924468392), 900, int.MaxValue, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924468379), 201, int.MaxValue, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924468360), 0, int.MaxValue, RuntimeGuard.Lookup(1924481005)),
            (RuntimeGuard.Lookup(1924468453), 201, int.MaxValue, 500.0),
            (RuntimeGuard.Lookup(1924468434), 201, int.MaxValue, 0.0),
            (RuntimeGuard.Lookup(1924468424), 201, int.MaxValue, 50.0),
            (RuntimeGuard.Lookup(1924468280), 201, int.MaxValue, RuntimeGuard.Lookup(1924468247)),
            (RuntimeGuard.Lookup(1924468224), 600, int.MaxValue, RuntimeGuard.Lookup(1924481005)),
            (RuntimeGuard.Lookup(1924468351), 0, 101, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924468334), 201, int.MaxValue, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924468318), 201, int.MaxValue, 1.3),
            (RuntimeGuard.Lookup(1924468299), 900, int.MaxValue, RuntimeGuard.Lookup(1924480774)),
            (RuntimeGuard.Lookup(1924481014), 0, int.MaxValue, RuntimeGuard.Lookup(1924481005)),
            (RuntimeGuard.Lookup(1924468665), 201, int.MaxValue, RuntimeGuard.Lookup(1924481005)),
            (RuntimeGuard.Lookup(1924468651), 600, int.MaxValue, RuntimeGuard.Lookup(1924468634)),
            (RuntimeGuard.Lookup(1924468622), 0, int.MaxValue, RuntimeGuard.Lookup(1924481005))
        }.Where<(string Name, int AddedVersion, int RemovedVersion, object Value)>(new Func<(string Name, int AddedVersion, int RemovedVersion, object Value), bool>(context.IsInRange)).Select<(string Name, int AddedVersion, int RemovedVersion, object Value), KeyValuePair<string, string>>(new Func<(string Name, int AddedVersion, int RemovedVersion, object Value), KeyValuePair<string, string>>(context.ToAttributePair));
    }
    /// <summary>
    /// Stop signs pass their attribute defaults and match delegate to SyncItems, with no find
    /// delegate or extra hooks.
    /// </summary>
    private static bool SyncStopSigns(VISSIMNetwork network, XmlDocument document) => SyncItems<VISSIMStopSign>(network, document, ConflictMarkerRules.StopSigns, new string[][]
    {
        new string[] { RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774) },
        new string[] { RuntimeGuard.Lookup(1924531688), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924553860), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924553212), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) }
    }, DelegateCache.StopSignMatches ??= new Func<VISSIMStopSign, XmlElement, bool>(DelegateCache.Shared.WriteStopSign), null, null, null);
    /// <summary>
    /// Signal heads are indexed by their id and only the first head of each group is kept, so
    /// heads sharing a key collapse into one. The index's methods act as SyncItems' writer and
    /// lookup.
    /// </summary>
    private static bool SyncSignalHeads(VISSIMNetwork network, XmlDocument document)
    {
        SignalHeadIndex index = new SignalHeadIndex();
        index.HeadsById = network.AllSignalHeads.GroupBy<VISSIMSignalHead, long>(DelegateCache.SignalHeadLink ??= new Func<VISSIMSignalHead, long>(DelegateCache.Shared.GetSignalHeadId)).ToDictionary<IGrouping<long, VISSIMSignalHead>, long, VISSIMSignalHead>(DelegateCache.SignalHeadGroupKey ??= new Func<IGrouping<long, VISSIMSignalHead>, long>(DelegateCache.Shared.GetSignalHeadGroupKey), DelegateCache.SignalHeadGroupFirst ??= new Func<IGrouping<long, VISSIMSignalHead>, VISSIMSignalHead>(DelegateCache.Shared.GetFirstSignalHead));
        // Documents whose version number is 1400 or more switch the index to secondary groups.
        index.UseSecondaryGroups = ReadVersionNumber(document) >= 1400;
        return SyncItems<VISSIMSignalHead>(network, document, ConflictMarkerRules.SignalHeads, new string[][]
        {
            new string[] { RuntimeGuard.Lookup(1924468734), RuntimeGuard.Lookup(1924481005) },
            new string[] { RuntimeGuard.Lookup(1924480030), RuntimeGuard.Lookup(1924481005) },
            new string[] { RuntimeGuard.Lookup(1924480550), RuntimeGuard.Lookup(1924610369) },
            new string[] { RuntimeGuard.Lookup(1924480534), RuntimeGuard.Lookup(1924480774) },
            new string[] { RuntimeGuard.Lookup(1924480512), RuntimeGuard.Lookup(1924480774) },
            new string[] { RuntimeGuard.Lookup(1924531688), string.Empty },
            new string[] { RuntimeGuard.Lookup(1924553860), string.Empty },
            new string[] { RuntimeGuard.Lookup(1924553212), string.Empty },
            new string[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
            new string[] { RuntimeGuard.Lookup(1924468712), RuntimeGuard.Lookup(1924464972) },
            new string[] { RuntimeGuard.Lookup(1924532354), RuntimeGuard.Lookup(1924480627) },
            new string[] { RuntimeGuard.Lookup(1924480608), RuntimeGuard.Lookup(1924554142) }
        }, new Func<VISSIMSignalHead, XmlElement, bool>(index.WriteSignalHead), new Func<long, VISSIMSignalHead>(index.FindSignalHead), null, null);
    }
    /// <summary>
    /// A null list is treated as empty, and wanted ids are deduplicated. File values are not
    /// deduplicated, so a file list of 2, 2, 5 against wanted 2, 5 counts as changed and is
    /// rebuilt.
    /// </summary>
    private static bool SyncIdList(XmlElement element, IList<int> ids)
    {
        List<int> wanted = (ids ?? new List<int>()).Distinct<int>().OrderBy<int, int>(DelegateCache.IntIdentity ??= new Func<int, int>(DelegateCache.Shared.SameInt)).ToList<int>();
        XmlElement listElement = element[RuntimeGuard.Lookup(1924549157)];
        List<int> current = listElement == null ? new List<int>() : listElement.SelectNodes(RuntimeGuard.Lookup(1924552146)).OfType<XmlElement>().Select<XmlElement, int>(DelegateCache.ElementInt ??= new Func<XmlElement, int>(DelegateCache.Shared.ReadIdValue)).OrderBy<int, int>(DelegateCache.IntSame ??= new Func<int, int>(DelegateCache.Shared.SameInt)).ToList<int>();
        bool unchanged = current.SequenceEqual<int>(wanted);
        if (unchanged)
        {
            return false;
        }
        if (listElement != null)
        {
            // The old list is removed entirely and rebuilt, not edited in place.
            RemoveNodeWithWhitespace(listElement);
        }
        // Indentation is copied from the element when it can be read, with a looked-up default
        // otherwise, so the new list matches the surrounding layout.
        SetChildList(element, RuntimeGuard.Lookup(1924549157), CreateElements(element.OwnerDocument, wanted.Select<int, string>(DelegateCache.IntText ??= new Func<int, string>(DelegateCache.Shared.FormatInt)), RuntimeGuard.Lookup(1924552146)), GetIndentOrDefault(element, RuntimeGuard.Lookup(1924480778)));
        return true;
    }
    /// <summary>
    /// Priority rules run through the same SyncItems path with their own defaults and match
    /// delegate.
    /// </summary>
    private static bool SyncPriorityRules(VISSIMNetwork network, XmlDocument document) => SyncItems<LaneSegment>(network, document, ConflictMarkerRules.Zones, new string[][]
    {
        new string[] { RuntimeGuard.Lookup(1924531688), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924531885), RuntimeGuard.Lookup(1924554142) },
        new string[] { RuntimeGuard.Lookup(1924553860), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924553212), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
        new string[] { RuntimeGuard.Lookup(1924479798), RuntimeGuard.Lookup(1924554142) },
        new string[] { RuntimeGuard.Lookup(1924479783), RuntimeGuard.Lookup(1924554142) }
    }, DelegateCache.AbfMatches ??= new Func<LaneSegment, XmlElement, bool>(DelegateCache.Shared.WritePrioritySegment), null, null, null);
    /// <summary>
    /// Rebuilds the rule list from the segment's vehicle-class counts unless the existing rows
    /// already match.
    /// </summary>
    private static bool SyncRuleSet(XmlElement element, LaneSegment segment)
    {
        PriorityRuleContext context = new PriorityRuleContext();
        context.Priority = segment;
        XmlElement rulesElement = element[RuntimeGuard.Lookup(1924468677)];
        IEnumerable<XmlElement> ruleElements = rulesElement?.SelectNodes(RuntimeGuard.Lookup(1924480915)).OfType<XmlElement>();
        // ToDictionary needs distinct keys, so two existing rule elements with the same key throw
        // here.
        context.ElementsByKey = (ruleElements ?? Enumerable.Empty<XmlElement>()).ToDictionary<XmlElement, string, XmlElement>(DelegateCache.ElementName ??= new Func<XmlElement, string>(DelegateCache.Shared.GetRowKey), DelegateCache.ElementSelf ??= new Func<XmlElement, XmlElement>(DelegateCache.Shared.SameElement));
        // Builds one row per vehicle-class count pair, ordered by the pair's key.
        List<string[]> rows = context.Priority.GetVehicleClassCounts().OrderBy<KeyValuePair<int, int>, int>(DelegateCache.PairKeyInt ??= new Func<KeyValuePair<int, int>, int>(DelegateCache.Shared.GetPairKey)).Select<KeyValuePair<int, int>, string[]>(new Func<KeyValuePair<int, int>, string[]>(context.BuildSignalRow)).ToList<string[]>();
        // The method reports no change only when the counts match and every row passes the
        // context's MatchesExistingRow check.
        if (context.ElementsByKey.Count == rows.Count && rows.All<string[]>(new Func<string[], bool>(context.MatchesExistingRow)))
        {
            return false;
        }
        if (rulesElement != null)
        {
            RemoveNodeWithWhitespace(rulesElement);
        }
        // The owner document is set only here, because only the rebuild path creates row elements.
        context.Document = element.OwnerDocument;
        SetChildList(element, RuntimeGuard.Lookup(1924468677), rows.Select<string[], XmlElement>(new Func<string[], XmlElement>(context.CreateRowElement)).ToList<XmlElement>(), GetIndentOrDefault(element, RuntimeGuard.Lookup(1924480778)));
        return true;
    }
    /// <summary>
    /// Conflict areas reuse SyncItems with their own defaults and match delegate.
    /// </summary>
    private static bool SyncConflictAreas(VISSIMNetwork network, XmlDocument document) => SyncItems<LaneSpeedRecord>(network, document, ConflictMarkerRules.VehicleTypes, new string[][]
    {
        new string[] { RuntimeGuard.Lookup(1924467811), RuntimeGuard.Lookup(1924480774) },
        new string[] { RuntimeGuard.Lookup(1924531688), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924553860), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924553212), string.Empty },
        new string[] { RuntimeGuard.Lookup(1924479941), RuntimeGuard.Lookup(1924554142) },
        new string[] { RuntimeGuard.Lookup(1924479798), RuntimeGuard.Lookup(1924554142) },
        new string[] { RuntimeGuard.Lookup(1924479783), RuntimeGuard.Lookup(1924554142) }
    }, DelegateCache.CsaMatches ??= new Func<LaneSpeedRecord, XmlElement, bool>(DelegateCache.Shared.WriteSpeedRecord), null, null, null);
}
