/*
 * Builds SQL text for one discovery path, a chain of members that links a root item type to an
 * indexed item type. The constructor fills Members either by calling
 * ParsedDiscoveryPathMember.Parse or, for the reserved root path with equal types, with an empty
 * list. The query methods then branch on whether Members is empty: a non-empty list gives a FROM
 * on the root table plus one INNER JOIN per consecutive member pair, and an empty list gives a
 * single-table SELECT on the indexed table. GetItemsQuery and GetTrackingRelationshipIdsQuery
 * start from GetAllItemsQuery and append their WHERE text, while GetChildItemsQuery builds its own
 * join chain.
 */
#pragma warning disable SA1649 // FileNamesMustMatchTypeName
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// DiscoveryPath parser.
    /// </summary>
    internal class ParsedDiscoveryPath
    {
        /// <summary>
        /// The join strings built by the members use ParsedDiscoveryPathMember.RootTableAlias, so
        /// this value must stay equal to it for the SELECT columns to resolve.
        /// </summary>
        public static string RootTableAlias { get { return "RT"; } }

        /// <summary>
        /// Must likewise equal ParsedDiscoveryPathMember.IndexedTableAlias, which the End member
        /// receives as its alias.
        /// </summary>
        public static string IndexedTableAlias { get { return "IT"; } }

        public ItemTypeInfo RootType { get; }

        public ItemTypeInfo IndexedType { get; }

        public string OriginalPath { get; }

        public string ParsedPath { get; }

        public List<ParsedDiscoveryPathMember> Members { get; }

        public bool IsRoot => OriginalPath == ParsedDiscoveryPathMember.ReservedRoot;

        public ParsedDiscoveryPath(ItemTypeInfo rootType, ItemTypeInfo indexedType, string discoveryPath, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
        {
            RootType = rootType;
            IndexedType = indexedType;
            OriginalPath = discoveryPath;
            // Any other text goes to Parse, which also rejects a single token other than "@root"
            // and throws on null or empty paths.
            if (discoveryPath != ParsedDiscoveryPathMember.ReservedRoot)
            {
                Members = ParsedDiscoveryPathMember.Parse(RootType, IndexedType, discoveryPath, cacheItemType, cacheProperties);
            }
            else if (rootType.Equals(indexedType))
            {
                // An empty list is what steers every query method into its single-table branch.
                Members = new List<ParsedDiscoveryPathMember>();
            }
            else
            {
                throw new DiscoveryPathParsingException($"If DiscoveryPath == \"{ParsedDiscoveryPathMember.ReservedRoot}\" then RootType should be equal to IndexedType.");
            }

            string separator = "\\";
            // Example: "@root/Part BOM/@IndexedType" with default properties gives
            // "Part(id)\(source_id)Part BOM(related_id)\(id)Part" for root and indexed type Part;
            // the root path gives just the root type name. The backslash is rejected by Parse, so
            // this text cannot be parsed again.
            ParsedPath = string.Join(separator, (Members.Count > 0) ? Members.Select(cm => cm.ToString()) : (IEnumerable<string>)new string[] { rootType.Name });
        }

        /// <summary>
        /// Returns only the SELECT, FROM and JOIN part; the columns are root_id, indexed_id,
        /// modified_on and indexed_on, and callers add the WHERE.
        /// </summary>
        public StringBuilder GetAllItemsQuery(IInnovatorDatabase database, ItemCriteria itemCriteria)
        {
            var discoveryPathQuery = new StringBuilder();

            string indexedTableName = database.GetTableName(IndexedType);
            string rootTableName = database.GetTableName(RootType);

            if (Members.Count > 0)
            {
                var select = new StringBuilder($"{RootTableAlias}.[id] root_id, {IndexedTableAlias}.[id] indexed_id, {IndexedTableAlias}.[modified_on], {IndexedTableAlias}.[indexed_on]");
                var joinClause = new StringBuilder();

                // The first member is the FROM table aliased RT, and each later member is joined
                // to the one before it, so the End member ends up as the IT alias that the SELECT
                // columns use.
                ParsedDiscoveryPathMember lastMember = Members[0];
                for (int i = 1; i < Members.Count; i++)
                {
                    ParsedDiscoveryPathMember member = Members[i];
                    joinClause.AppendWindowsLine(member.GetJoinString(database, lastMember));
                    lastMember = member;
                }

                // For File the Located table is joined by INNER JOIN, so files without a Located
                // row drop out of the result; the name check is case-sensitive.
                if (string.Equals("File", IndexedType.Name, System.StringComparison.Ordinal))
                {
                    string locatedTableName = database.GetTableName("Located");

                    select.Append(System.FormattableString.Invariant($", {IndexedTableAlias}.[file_type], {locatedTableName}.[related_id] vault_id"));
                    joinClause.AppendWindowsLine(System.FormattableString.Invariant($"     INNER JOIN {locatedTableName} ON {locatedTableName}.[SOURCE_ID] = {IndexedTableAlias}.[ID]"));
                }

                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"SELECT {select} FROM {rootTableName} {RootTableAlias} \r\n{joinClause}").ToString());
            }
            else if (itemCriteria.SqlClause.StartsWith("[" + RootTableAlias + "]", System.StringComparison.InvariantCulture))
            {
                // With no members root and indexed are one table, so root_id and indexed_id are
                // the same id; the alias is chosen as RT only when the criteria clause starts with
                // "[RT]", so the clause's column prefixes resolve.
                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"SELECT [id] root_id, [id] indexed_id, [modified_on], [indexed_on] FROM {indexedTableName} {RootTableAlias}").ToString());
            }
            else
            {
                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"SELECT [id] root_id, [id] indexed_id, [modified_on], [indexed_on] FROM {indexedTableName} {IndexedTableAlias}").ToString());
            }

            return discoveryPathQuery;
        }

        /// <summary>
        /// The text ends with a closing parenthesis it never opens, so it is valid SQL only inside
        /// an enclosing expression that supplies the opening one.
        /// </summary>
        public StringBuilder GetChildItemsQuery(IInnovatorDatabase database, string sqlClauseForItem)
        {
            var discoveryPathQuery = new StringBuilder();

            string indexedTableName = database.GetTableName(IndexedType);
            string rootTableName = database.GetTableName(RootType);

            if (Members.Count > 0)
            {
                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"      SELECT {RootTableAlias}.[id] root_id, {RootTableAlias}.[CREATED_ON] , {RootTableAlias}.[INDEXED_ON], {RootTableAlias}.[MODIFIED_ON]"));
                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"      FROM {rootTableName} {RootTableAlias} "));

                for (int i = 0; i < Members.Count - 1; i++)
                {
                    // Each member is joined to its predecessor. Members that link through plain
                    // source_id and related_id also widen the filter, for example "X" becomes "X
                    // OR T1.[MODIFIED_ON] > RT.[INDEXED_ON]", so a root row is also picked up when
                    // such a relationship row changed after the root was indexed.
                    discoveryPathQuery.AppendWindowsLine(Members[i + 1].GetJoinString(database, Members[i]));

                    if (Members[i + 1].IsMiddleRelationship())
                    {
                        string relationshipTableAlias = Members[i + 1].TableAlias;
                        sqlClauseForItem = sqlClauseForItem + System.FormattableString.Invariant($" OR {relationshipTableAlias}.[MODIFIED_ON] > {RootTableAlias}.[INDEXED_ON]");
                    }
                }
            }
            else
            {
                // This branch selects no INDEXED_ON column, uses alias IT and adds no relationship
                // condition, so sqlClauseForItem must refer to IT or to bare column names.
                discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"SELECT [id] root_id, [CREATED_ON], [MODIFIED_ON] FROM {indexedTableName} {IndexedTableAlias}"));
            }

            discoveryPathQuery.AppendWindowsLine(System.FormattableString.Invariant($"      WHERE {sqlClauseForItem} )"));

            return discoveryPathQuery;
        }

        public StringBuilder GetItemsQuery(IInnovatorDatabase database, ItemCriteria itemCriteria, ItemCriteria fileTypeCriteria = null, string additionalCondition = null)
        {
            var itemsQuery = GetAllItemsQuery(database, itemCriteria);

            // The criteria clause is the first condition, and each optional clause is added with
            // AND only when it is not null.
            itemsQuery.AppendWindowsLine("    WHERE " + itemCriteria.SqlClause);

            if (fileTypeCriteria != null)
            {
                itemsQuery.AppendWindowsLine("        AND " + fileTypeCriteria.SqlClause);
            }

            if (additionalCondition != null)
            {
                itemsQuery.AppendWindowsLine("        AND " + additionalCondition);
            }

            return itemsQuery;
        }

        /// <summary>
        /// Gets the full tracking relationship ids query.
        /// </summary>
        /// <param name="database">The database instance.</param>
        /// <param name="trackingRelationshipItemType">The tracking relationship item type.</param>
        /// <param name="itemCriteria">The item criteria.</param>
        /// <returns>The full tracking relationship ids query.</returns>
        public StringBuilder GetTrackingRelationshipIdsQuery(IInnovatorDatabase database, ItemTypeInfo trackingRelationshipItemType, ItemCriteria itemCriteria)
        {
            // The SELECT is built before the member check, so for a root-only path the work is
            // discarded by the exception below.
            var trackingRelationshipIdsQuery = GetAllItemsQuery(database, itemCriteria);

            if (Members.Count > 0)
            {
                // Finds rows for one root and indexed pair that no longer match the criteria; the
                // executing code has to supply values for @indexedId and @rootId.
                trackingRelationshipIdsQuery.AppendWindowsLine($"    WHERE (NOT({itemCriteria.SqlClause})) AND ({IndexedTableAlias}.[id] = @indexedId) AND ({RootTableAlias}.[id] = @rootId)");
            }
            else
            {
                throw new InconsistentEsConfigException($"Tracking relationship isn't possible within \"{ParsedDiscoveryPathMember.ReservedRoot}\" configurations.");
            }

            return trackingRelationshipIdsQuery;
        }

        public List<ItemTypeInfo> GetVersionedItemTypes()
        {
            // Includes the Start and End member types as well, in path order; a type that occurs
            // twice in the path is listed twice, and a root-only path yields an empty list.
            return Members
                .Select(m => m.ItemType)
                .Where(it => it.IsVersionable)
                .ToList();
        }
    }
}
#pragma warning restore SA1649 // FileNamesMustMatchTypeName
