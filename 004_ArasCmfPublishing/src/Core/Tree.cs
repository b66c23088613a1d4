/*
 * Gives access to the top-level document elements, which are the children of the data store's
 * element with id "root", and to the element type collection. It also adds an XmlNode attribute
 * reader.
 */
using System.Collections.Generic;
using System.Xml;

namespace Aras.Cmf.Publishing.Core;

internal class Tree(DataStore dataStore, DocElementCollection docElementTypes)
{
    private readonly DataStore _dataStore = dataStore;
    private readonly DocElementCollection _docElementTypes = docElementTypes;

    public List<TreeItemModel> getRootElements()
    {
        TreeItemModel rootNode = _dataStore.getDocElement("root");
        List<TreeItemModel> rootChildren = _dataStore.getDocElementChildren(rootNode, true);

        return rootChildren;
    }

    public DocElementCollection getDocElemCollection()
    {
        return _docElementTypes;
    }
}

public static class XmlNodeExtesions
{
    /// <summary>
    /// Returns null when the node is null or lacks the attribute; otherwise returns the attribute's
    /// value.
    /// </summary>
    public static string? getAttribute(this XmlNode node, string attributeName)
    {
        var attribute = node?.Attributes[attributeName];
        if (attribute == null)
        {
            return null;
        }
        return attribute.Value;
    }
}
