using System.Xml;

namespace Aras.Server.Core
{
    /// <summary>The item an error is about: its type and the criteria it was looked up by.</summary>
    public class FailedItemDetails
    {
        public FailedItemDetails(string itemTypeName, CriteriaType criteriaType, string criteria)
        {
            ItemTypeName = itemTypeName;
            CriteriaType = criteriaType;
            Criteria = criteria;
        }

        /// <summary>The AML item, by its type and id.</summary>
        public FailedItemDetails(XmlElement item) : this(item?.GetAttribute("type"), CriteriaType.Id, item?.GetAttribute("id"))
        {
        }

        /// <summary>The items the criteria select.</summary>
        public FailedItemDetails(string itemTypeName, ItemCriteria criteria)
            : this(itemTypeName, criteria.CriteriaType == ItemCriteriaType.WhereClause ? CriteriaType.Property : CriteriaType.Id, criteria.CriteriaValue)
        {
        }

        public string ItemTypeName { get; }

        public CriteriaType CriteriaType { get; }

        public string Criteria { get; }
    }
}
