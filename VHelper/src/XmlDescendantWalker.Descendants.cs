/*
 * Walks an XML tree depth-first with an explicit stack, yielding the root and its element
 * descendants.
 */
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;
using System.Xml;

public sealed partial class XmlDescendantWalker
{
    /// <summary>
    /// Children are pushed in order, so later siblings are yielded first, and non-element children
    /// are skipped.
    /// </summary>
    private IEnumerable<XmlNode> XmlDescendantEnumerator(XmlNode root) { var pending = new Stack<XmlNode>(); pending.Push(root); while (pending.Count > 0) { var node = pending.Pop(); yield return node; foreach (XmlNode child in node.ChildNodes) if (child.NodeType == XmlNodeType.Element) pending.Push(child); } }
}
