using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes
{
    /// <summary>
    /// This holds the inputs for an item attribute query. Ask above takes the user context, not
    /// this one.
    /// </summary>
    internal class MacCurrentItemAttributesQueryContext
    {
        /// <summary>
        /// Dictionary of attributes to collect where a key is an attribute name and value holds an sql query to
        /// collect the attribute.
        /// </summary>
        public IReadOnlyDictionary<string, MacDerivedAttributeInfo> AttributesToCollect { get; }

        /// <summary>
        /// A list of item ids for which an attribute dictionary should be returned.
        /// </summary>
        public IEnumerable<string> ItemIdList { get; }

        /// <summary>
        /// Type of the item that should be included to the result.
        /// </summary>
        public string ItemTypeName { get; }

        public MacCurrentItemAttributesQueryContext(
            IReadOnlyDictionary<string, MacDerivedAttributeInfo> attributesToCollect,
            IEnumerable<string> itemIdList,
            string itemTypeName)
        {
            // The arguments are stored as given, with no null or empty check.
            AttributesToCollect = attributesToCollect;
            ItemIdList = itemIdList;
            ItemTypeName = itemTypeName;
        }
    }
}
