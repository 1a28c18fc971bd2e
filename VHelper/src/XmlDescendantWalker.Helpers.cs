using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed partial class XmlDescendantWalker
{
    /// <summary>
    /// A section is known when it is an element whose name is in the given set (the set decides
    /// case).
    /// </summary>
    private static bool IsKnownSection(XmlNode node, ISet<string> knownNames)
    {
        return node.NodeType == XmlNodeType.Element && knownNames.Contains(node.Name);
    }

    /// <summary>
    /// Only elements are entries; the whitespace, text and comment nodes the document keeps stay
    /// in place.
    /// </summary>
    private static bool IsEntryNode(XmlNode node)
    {
        return node.NodeType == XmlNodeType.Element;
    }

    /// <summary>
    /// An entry is valid when every link id it carries, on itself or on any descendant, is one of
    /// the published ids. Attributes that hold no link id are not checked.
    /// </summary>
    private static bool IsReferenceValid(XmlNode node, RouteSet routeSet, ISet<long> validIds)
    {
        foreach (XmlNode current in new[] { node }.Concat(EnumerateDescendants(node)))
        {
            if (current.Attributes == null)
            {
                continue;
            }

            foreach (XmlAttribute attribute in current.Attributes)
            {
                long id;
                if (TryParseIdAttribute(current, attribute, out id) && !validIds.Contains(id))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
