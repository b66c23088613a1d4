/*
 * Specializes the linked-item handler for indexed items: criteria use the root table alias, id
 * pairs put the root id first, and each result element is tagged "indexed" and may carry
 * indexed_on and modified_on timestamps.
 */
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchGetIndexedsHandler : EnterpriseSearchGetLinkedHandler
    {
        public EnterpriseSearchGetIndexedsHandler(ICacheEnterpriseSearch cacheEnterpriseSearch, IDatabase database, IErrorLookup errorLookup)
            : base(cacheEnterpriseSearch, database, errorLookup)
        {
        }

        protected override string GetCriteriaTableAlias()
        {
            return ParsedDiscoveryPath.RootTableAlias;
        }

        /// <summary>
        /// Returns the ids in the given order, with the root id as key and the indexed id as value.
        /// </summary>
        protected override KeyValuePair<string, string> ArrangeIds(string rootId, string indexedId)
        {
            return new KeyValuePair<string, string>(rootId, indexedId);
        }

        protected override string GetLinkedItemTagName()
        {
            return "indexed";
        }

        protected override void SetAdditionalAttributes(EnterpriseSearchLinkedObject linkedObject, XmlElement linkedItemNode)
        {
            base.SetAdditionalAttributes(linkedObject, linkedItemNode);
            // Each timestamp is written only when present, using an invariant-culture pattern
            // without fractional seconds or time zone, so output does not vary with server locale.
            if (linkedObject.IndexedOn.HasValue)
            {
                linkedItemNode.SetAttribute("indexed_on", linkedObject.IndexedOn.Value.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            }
            if (linkedObject.ModifiedOn.HasValue)
            {
                linkedItemNode.SetAttribute("modified_on", linkedObject.ModifiedOn.Value.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
