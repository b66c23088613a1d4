using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes
{
    /// <summary>
    /// This is the input for MacCurrentUserItemAttributesQuery. Ask throws when the context is
    /// null, and it returns an empty result when AttributesToCollect is empty.
    /// </summary>
    internal class MacCurrentUserItemAttributesQueryContext
    {
        /// <summary>
        /// Dictionary of attributes to collect where a key is an attribute name and value holds an sql query to
        /// collect the attribute.
        /// </summary>
        public IReadOnlyDictionary<string, MacDerivedAttributeInfo> AttributesToCollect { get; }

        public MacCurrentUserItemAttributesQueryContext(IReadOnlyDictionary<string, MacDerivedAttributeInfo> attributesToCollect)
        {
            AttributesToCollect = attributesToCollect;
        }
    }
}
