using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core;

/// <summary>The class structure of an item type as the client reads it.</summary>
internal static class ClassStructureLegacy
{
    /// <summary>
    /// Loads the stored class structure into doc, or an empty root class when there is none, and
    /// names the root class after the item type's label (or its name) where it has no name.
    /// </summary>
    public static XmlElement ToXml(ClassStructure classStructure, XmlDocument doc, ItemTypeInfo itemType, string itemTypeLabel,
        ICacheLifecycle cacheLifecycle, IGetItem getItem, IErrorLookup errorLookup, ISecurityPermissions securityPermissions)
    {
        doc.LoadXml(string.IsNullOrEmpty(classStructure?.Xml) ? "<class/>" : classStructure.Xml);
        XmlElement root = doc.DocumentElement;
        if (string.IsNullOrEmpty(root.GetAttribute("name")))
        {
            root.SetAttribute("name", string.IsNullOrEmpty(itemTypeLabel) ? itemType.Name : itemTypeLabel);
        }

        return root;
    }
}
