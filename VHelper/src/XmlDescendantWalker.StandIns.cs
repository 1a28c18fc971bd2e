using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Stand-ins for the passes ConvertFile calls whose bodies are not built: WriteClipElements,
/// RemoveInvalidEntries and PruneElements stand moved aside in XmlDescendantWalker.Aside.cs, and the
/// three projection/prune passes have no body in the project. Until a body is supplied, each call
/// is left out and ConvertFile runs the remaining passes.
/// </summary>
public sealed partial class XmlDescendantWalker
{
    static partial void ProjectPublishedControlNodes(XmlNode links2Node, RouteSet routeSet, ISet<long> validIds, ParseReport report);

    static partial void ProjectCachedLinks(XmlDocument document, RouteSet routeSet, ISet<long> validIds, ParseReport report);

    static partial void WriteClipElements(XmlDocument document, RouteSet routeSet, ParseReport report);

    static partial void RemoveInvalidEntries(XmlNode parent, RouteSet routeSet, ISet<long> validIds, ParseReport report);

    static partial void PruneElements(XmlNode parent, ParseReport report);

    static partial void PruneLegacyDiversionAnchors(XmlNode parent, RouteSet routeSet, ISet<long> validIds);
}
