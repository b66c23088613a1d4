/*
 * Loads one effs_scope row (id, name and builder method id) from the database by scope id and
 * wraps it as a cacheable value. GetKey builds the cache key and GetItemTypeDependencies names the
 * item type region, while GetGuidsItemDependsOn ties the entry to the scope's own id.
 */
#region

using System.Collections;
using Aras.IOME;
using Aras.Server.Core;

#endregion

namespace Aras.Server.EffectivityServices
{
    internal class EffectivityServicesScopeInfo : ICacheable
    {
        internal string Id { get; }

        internal string Name { get; }

        internal string BuilderMethodId { get; }

        private EffectivityServicesScopeInfo(string scopeId, string scopeName, string scopeBuilderMethodId)
        { 
            Id = scopeId;
            Name = scopeName;
            BuilderMethodId = scopeBuilderMethodId;
        }

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[]
            {
                "effs_scope"
            });
        }

        internal static ArrayList GetKey(string scopeId)
        {
            // The key pairs a fixed operation name with the scope id, so each scope id gets its
            // own entry.
            return new ArrayList{"GetEffsScopeBuilderMethodIdByScopeId", scopeId};
        }

        internal static EffectivityServicesScopeInfo GetInstance(string scopeId, IInnovatorDatabase innovatorDb)
        {
            // The scope id is passed as the @scopeId parameter rather than placed in the SQL text;
            // the table name and isolation hints come from the database object.
            string sql = @"SELECT [id] as [SCOPE_ID], [NAME] as [SCOPE_NAME], [BUILDER_METHOD] as [BUILDER_METHOD_ID] FROM " +
                         innovatorDb.GetTableName("effs_scope") + innovatorDb.GetIsolationLevelSqlHintsForCacheQueries(true) +
                         @" WHERE [id] = @scopeId";

            var dbCommandParameters = new InnovatorDBCommandParameterCollection();
            dbCommandParameters.Add("@scopeId", InnovatorDataType.String, scopeId);

            using (var itemsDs = innovatorDb.ExecuteSelectCommand(sql, dbCommandParameters))
            {
                // Only the first row is read. When no row matches, the data set is disposed and
                // null is returned. Missing column values fall back to string.Empty before
                // ToString.
                if (!itemsDs.Eof)
                {
                    string scopeId_;
                    string scopeName;
                    string scopeBuilderMethodId;

                    scopeId_ = itemsDs["SCOPE_ID", string.Empty].ToString();
                    scopeName = itemsDs["SCOPE_NAME", string.Empty].ToString();
                    scopeBuilderMethodId = itemsDs["BUILDER_METHOD_ID", string.Empty].ToString();

                    // The Id comes from the row's SCOPE_ID, not from the scopeId argument.
                    return new EffectivityServicesScopeInfo(scopeId_, scopeName, scopeBuilderMethodId);
                }
            }

            return null;
        }

        public string[] GetGuidsItemDependsOn()
        {
            return new[] { Id };
        }
    }
}
