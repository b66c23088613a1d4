/*
 * Specializes the linked-item search handler for root lookups by applying criteria to the indexed
 * table alias, ordering each id pair indexed-first, and naming result elements "root".
 */
namespace Aras.Server.Core.EnterpriseSearch
{
    using System.Collections.Generic;
    using Aras.Server.Core.Abstractions.Internal;

    internal class EnterpriseSearchGetRootsHandler : EnterpriseSearchGetLinkedHandler
    {
        public EnterpriseSearchGetRootsHandler(
            ICacheEnterpriseSearch cacheEnterpriseSerach,
            IDatabase database,
            IErrorLookup errorLookup)
            : base(cacheEnterpriseSerach, database, errorLookup)
        {
        }

        protected override string GetCriteriaTableAlias() => ParsedDiscoveryPath.IndexedTableAlias;

        /// <summary>
        /// Reverses the parameter order, so the pair's key is indexedId and its value is rootId;
        /// for example, ("R1", "I7") yields key "I7", value "R1".
        /// </summary>
        protected override KeyValuePair<string, string> ArrangeIds(string rootId, string indexedId) =>
            new(indexedId, rootId);

        protected override string GetLinkedItemTagName() => "root";
    }
}
