/*
 * Walks an XML tree depth-first with an explicit stack instead of recursion.
 */
using System.Collections.Generic;
using System.Xml;

public sealed class XmlNodeWalker
{
    /// <summary>返回根节点及其下所有元素节点（深度优先遍历）</summary>
    public static IEnumerable<XmlNode> GetElementNodes(XmlNode root)
    {
        Stack<XmlNode> stack = new Stack<XmlNode>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            XmlNode node = stack.Pop();
            yield return node;
            // Only element children are pushed, so text and comment nodes are dropped; pushing
            // siblings A, B yields B before A.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    stack.Push(child);
                }
            }
        }
    }
}
