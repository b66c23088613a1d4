using System.Xml;

namespace Aras.Server.Core
{
    /// <summary>Item type definitions by name or id, through the server cache.</summary>
    public interface ICacheItemType
    {
        /// <summary>The type of the AML item, by its "type" name, else its "typeId".</summary>
        ItemTypeInfo GetItemType(XmlElement item);

        /// <summary>Throws when the item type does not exist.</summary>
        ItemTypeInfo GetItemType(CriteriaType criteriaType, string criteria);

        /// <summary>Null when the item type does not exist.</summary>
        ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria);

        ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria, bool doCacheNullValue);

        /// <summary>The id of the named item type, or null.</summary>
        string GetItemTypeId(string name);
    }
}
