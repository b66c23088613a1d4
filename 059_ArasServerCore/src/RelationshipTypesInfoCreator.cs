/*
 * Loads every relationship type in one query, joining ItemType three times. Those joins supply the
 * names of the relationship, source and related item types, and the relationship type's
 * instance_data and use_src_access.
 */
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Reads every relationship type, with the names of its item types, in one query.</summary>
    internal static class RelationshipTypesInfoCreator
    {
        internal static RelationshipTypesInfo GetInstance(IInnovatorDatabase database, ISessionI18nContext i18nContext)
        {
            var itemType = database.GetTableName("ItemType");
            var list = new List<RelationshipTypeInfo>();
            // LEFT JOINs keep a relationship type whose item types are missing; those names and
            // columns are then null.
            using var rs = database.ExecuteSelectCommand(
                "SELECT rt.[id],rt.[name],rt.[label],rt.[source_id],rt.[related_id],rt.[relationship_id],rt.[grid_view]," +
                "rt.[hide_in_all],rt.[sort_order],it.[name] AS item_type_name,it.[instance_data],it.[use_src_access]," +
                "src.[name] AS parent_name,rel.[name] AS related_name FROM " + database.GetTableName("RelationshipType") + " rt" +
                " LEFT JOIN " + itemType + " it ON it.[id]=rt.[relationship_id]" +
                " LEFT JOIN " + itemType + " src ON src.[id]=rt.[source_id]" +
                " LEFT JOIN " + itemType + " rel ON rel.[id]=rt.[related_id]");
            // Rows are added in the order the query returns them; no ORDER BY is given.
            for (; !rs.Eof; rs.MoveNext())
            {
                list.Add(new RelationshipTypeInfo
                {
                    Id = rs.GetValue<string>("id"),
                    Name = rs.GetValue<string>("name"),
                    Label = rs.GetValue<string>("label"),
                    SourceId = rs.GetValue<string>("source_id"),
                    RelatedId = rs.GetValue<string>("related_id"),
                    RelationshipId = rs.GetValue<string>("relationship_id"),
                    GridView = rs.GetValue<string>("grid_view"),
                    HideInAll = ItemTypeInfoCreator.IsSet(rs["hide_in_all"]),
                    SortOrder = rs.IsNull("sort_order") ? null : System.Convert.ToInt32(rs["sort_order"], System.Globalization.CultureInfo.InvariantCulture),
                    ItemTypeName = rs.GetValue<string>("item_type_name"),
                    InstanceData = rs.GetValue<string>("instance_data"),
                    UseSrcAccess = ItemTypeInfoCreator.IsSet(rs["use_src_access"]),
                    ParentItemTypeName = rs.GetValue<string>("parent_name"),
                    RelatedItemTypeName = rs.GetValue<string>("related_name"),
                });
            }

            // The whole list is passed on at once; an empty table gives an empty list.
            return new RelationshipTypesInfo(list);
        }
    }
}
