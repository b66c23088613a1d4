/*
 * Locates a child node by a position that counts only element and text children.
 */
using System.Xml;

namespace Aras.Client
{
    static class XmlNodeExtensions
    {
        /// <summary>
        /// Seaches for node by index. Assumes that only comments, ProcessiongInstructions and whitespace nodes are skipped.
        /// </summary>
        static internal XmlNode GetNodeByIndex(this XmlNode node, int childIndex)
        {
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode childNode = node.ChildNodes[i];
                switch (childNode.NodeType)
                {
                    case XmlNodeType.Element:
                    case XmlNodeType.Text:
                        // Each counted child uses up one step of the index, and the child that
                        // drives it to -1 is returned. For example, children comment, a, text, b
                        // with index 1 give the text node; an index past the last counted child
                        // returns null.
                        childIndex--;
                        if (childIndex == -1)
                            return childNode;
                        break;
                    //skip all other types of node
                    default: continue;
                }
            }
            return null;
        }
    }
}
