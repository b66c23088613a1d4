using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>No item type has the name or id looked up.</summary>
    public class ItemTypeNotFoundException : InnovatorServerException
    {
        private ItemTypeNotFoundException(string message, FailedItemDetails details) : base(message)
        {
            Details = details;
        }

        /// <summary>The item whose type was looked up, or null.</summary>
        public FailedItemDetails Details { get; }

        public static ItemTypeNotFoundException Create(IErrorLookup errorLookup, CriteriaType criteriaType, string criteria, XmlElement contextItem)
        {
            var criteriaName = criteriaType == CriteriaType.Id ? "id" : "name";
            return new ItemTypeNotFoundException(errorLookup.Lookup("ItemTypeNotFound", criteriaName, criteria),
                contextItem == null ? null : new FailedItemDetails(contextItem));
        }
    }
}
