/*
 * Builds an ItemTypeInfo from several queries, all bound to the same @id parameter collection. The
 * ItemType row supplies the scalar fields, and when it is missing the method returns null before
 * any other query runs. Morphae rows give the related and source ids in both directions. Lifecycle
 * rows map class paths to lifecycle ids, and the default Allowed Permission supplies the
 * permission id. Relationship item types finally get their source id from the relationship type
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>Reads an item type's definition from its ItemType row and its Morphae and lifecycle rows.</summary>
    internal static class ItemTypeInfoCreator
    {
        /// <summary>Null when no item type has the id.</summary>
        internal static ItemTypeInfo GetInstance(string itemTypeId, ICacheItemType cacheItemType,
            ICacheRelationshipType cacheRelationshipType, IInnovatorDatabase database, ISessionI18nContext i18nContext)
        {
            // This one collection is reused by every query below, so all of them filter on the
            // same id.
            var idParameter = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, itemTypeId } };
            ItemTypeInfo info;
            using (var rs = database.ExecuteSelectCommand(
                "SELECT [id],[name],[label],[instance_data],[implementation_type],[is_versionable],[revisions],[is_relationship]," +
                "[use_src_access],[open_icon],[class_structure],[enforce_discovery],[hide_where_used] FROM " +
                database.GetTableName("ItemType") + " WHERE [id]=@id", idParameter))
            {
                // Returning here skips every later query for an unknown id.
                if (rs.Eof)
                {
                    return null;
                }

                info = new ItemTypeInfo
                {
                    Id = rs.GetValue<string>("id"),
                    Name = rs.GetValue<string>("name"),
                    Label = rs.GetValue<string>("label"),
                    InstanceData = rs.GetValue<string>("instance_data"),
                    ImplementationType = Enum.TryParse(rs.GetValue<string>("implementation_type"), true, out ImplementationType type) ? type : ImplementationType.Table,
                    IsVersionable = IsSet(rs["is_versionable"]),
                    Revisions = rs.GetValue<string>("revisions"),
                    IsRelationship = IsSet(rs["is_relationship"]),
                    UseSrcAccess = IsSet(rs["use_src_access"]),
                    OpenIcon = rs.GetValue<string>("open_icon"),
                    ClassStructure = rs.GetValue<string>("class_structure"),
                    EnforceDiscovery = IsSet(rs["enforce_discovery"]),
                    HideItemTypeInstancesInWhereUsedAndStructure = IsSet(rs["hide_where_used"]),
                };
            }

            var morphae = database.GetTableName("Morphae");
            // Ids of the item types in this type's Morphae, where this type is the source.
            info.MorphaeRelatedIds = ReadIds(database, "related_id", morphae, "source_id", idParameter);
            // Ids of the types whose Morphae list this type, where this type is the related item.
            info.MorphaeSourceIds = ReadIds(database, "source_id", morphae, "related_id", idParameter);
            // The type's own id comes first: id X with Morphae sources A and B gives [X, A, B].
            info.PossibleIDsInPropertyDataSource = new[] { info.Id }.Concat(info.MorphaeSourceIds).ToArray();

            using (var rs = database.ExecuteSelectCommand("SELECT [class_path],[related_id] FROM " +
                database.GetTableName("ItemType Life Cycle") + " WHERE [source_id]=@id", idParameter))
            {
                for (; !rs.Eof; rs.MoveNext())
                {
                    // Dictionary.Add throws if two lifecycle rows share a class_path.
                    info.LCMapIDs.Add(rs.GetValue<string>("class_path"), rs.GetValue<string>("related_id"));
                }
            }

            // The item type's default permission: the one of its Allowed Permissions marked default.
            info.DefaultPermissionId = ReadIds(database, "related_id", database.GetTableName("Allowed Permission"), "source_id", idParameter, " AND [is_default]='1'").FirstOrDefault();

            if (info.IsRelationship)
            {
                // Null when no relationship type uses this item type as its relationship.
                info.SourceIdIfRelationship = cacheRelationshipType.TryGetRelTypeInfo(CriteriaForRelationshipType.RelationshipId, info.Id)?.SourceId;
            }

            return info;
        }

        /// <summary>Flags are stored as "1" or 1.</summary>
        internal static bool IsSet(object value) => value != null && Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) == "1";

        private static string[] ReadIds(IInnovatorDatabase database, string column, string table, string byColumn,
            InnovatorDBCommandParameterCollection parameters, string condition = "")
        {
            var ids = new List<string>();
            // Column and table names are placed in the SQL text, while the id always goes through
            // @id; condition is appended as written.
            using var rs = database.ExecuteSelectCommand($"SELECT [{column}] FROM {table} WHERE [{byColumn}]=@id{condition}", parameters);
            for (; !rs.Eof; rs.MoveNext())
            {
                ids.Add(rs.GetValue<string>(column));
            }

            return ids.ToArray();
        }
    }
}
