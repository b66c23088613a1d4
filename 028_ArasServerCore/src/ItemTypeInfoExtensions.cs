using System.Linq;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    internal static class ItemTypeInfoExtensions
    {
        /// <summary>Whether the current user may add the item (of this type), its classification read from the item.</summary>
        public static bool HasCanAdd(this ItemTypeInfo itemType, IErrorLookup errorLookup, IGetItem getItem, XmlElement item, bool checkPermissions,
            ISecurityPermissions securityPermissions)
        {
            return itemType.HasCanAdd(errorLookup, getItem, item, XmlItem.GetItemProperty(item, "classification"), checkPermissions, securityPermissions);
        }

        /// <summary>
        /// Whether the current user may add an item of this type: one of the user's identities is
        /// named by a Can Add relationship of the type with can_add set. The relationships are read
        /// with the permission check only when checkPermissions is set. Every classification of the
        /// type shares its Can Add relationships.
        /// </summary>
        public static bool HasCanAdd(this ItemTypeInfo itemType, IErrorLookup errorLookup, IGetItem getItem, XmlElement item, string classification,
            bool checkPermissions, ISecurityPermissions securityPermissions)
        {
            var query = BaseXml.CreateNewXMLDocument();
            var canAdd = query.AppendChild(query.CreateElement("Item")) as XmlElement;
            canAdd.SetAttribute("type", "Can Add");
            canAdd.SetAttribute("action", "get");
            canAdd.SetAttribute("select", "related_id");
            canAdd.SetItemProperty("source_id", itemType.Id);
            canAdd.SetItemProperty("can_add", "1");

            var result = BaseXml.CreateNewXMLDocument();
            getItem.GetItem_Implementation(canAdd, checkPermissions, 0, -1, false, result);
            if (Soap.HasNonZeroFault(result))
            {
                throw new InnovatorServerException(result);
            }

            var identities = securityPermissions.CurrentUserIdentitiesList;
            return result.SelectNodes("//Result/Item").Cast<XmlElement>()
                .Select(i => XmlItem.GetItemProperty(i, "related_id"))
                .Any(id => identities.Contains(id, GuidModuleInternal.EqualityComparer));
        }
    }
}
