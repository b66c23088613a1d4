/*
 * Loads a content type's model for one linked item type. Separate parameterized selects read the
 * content type id, its element types, their property types, the element bindings and the property
 * bindings. Each later step attaches its rows to objects loaded by an earlier step, so the order
 * of the reads must stay the same. Every query binds the same @id parameter through Read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>The content type's element types, with their property types and bindings, read from the cmf_ tables.</summary>
    public partial class ContentTypeInfo
    {
        public List<ContentElementType> ContentElementTypes { get; } = new List<ContentElementType>();

        /// <summary>The content type whose documents are stored as the given item type; it has no element types when none is.</summary>
        public static ContentTypeInfo InitContentTypeInfo(string linkedItemTypeId, IInnovatorDatabase database)
        {
            var info = new ContentTypeInfo { LinkedItemTypeId = linkedItemTypeId };
            string contentType = database.GetTableName("cmf_ContentType");
            string elementType = database.GetTableName("cmf_ElementType");
            string elementBinding = database.GetTableName("cmf_ElementBinding");
            // The shared join tail: x belongs to an element type e, whose source is the content
            // type c linked to the item type. Property types and element bindings reuse it.
            string ofContentType = $" JOIN {elementType} e ON e.[id]=x.[source_id] JOIN {contentType} c ON c.[id]=e.[source_id] WHERE c.[linked_item_type]=@id";

            // If no content type links this item type, Id stays null and every later query returns
            // no rows. If several do, the last row's id is kept.
            Read(database, $"SELECT [id] FROM {contentType} WHERE [linked_item_type]=@id", linkedItemTypeId,
                rs => info.Id = rs.GetValue<string>("id"));
            Read(database, $"SELECT x.[id],x.[name],x.[parent] FROM {elementType} x JOIN {contentType} c ON c.[id]=x.[source_id] WHERE c.[linked_item_type]=@id ORDER BY x.[sort_order]",
                linkedItemTypeId, rs => info.ContentElementTypes.Add(new ContentElementType
                {
                    Id = rs.GetValue<string>("id"),
                    Name = rs.GetValue<string>("name"),
                    ParentId = rs.GetValue<string>("parent"),
                }));
            // Indexes the loaded element types by id so property types and bindings can find their
            // parent. It throws if two element types share an id.
            var elements = info.ContentElementTypes.ToDictionary(e => e.Id);
            // The join limits rows to element types loaded above, so the parent lookup finds a
            // match.
            Read(database, $"SELECT x.[id],x.[name],x.[source_id] FROM {database.GetTableName("cmf_PropertyType")} x" + ofContentType + " ORDER BY x.[sort_order]",
                linkedItemTypeId, rs => elements[rs.GetValue<string>("source_id")].ContentElementPropertyTypes.Add(new ContentElementPropertyType
                {
                    Id = rs.GetValue<string>("id"),
                    Name = rs.GetValue<string>("name"),
                }));
            // Element bindings indexed by id, for the property-binding step below.
            var bindings = new Dictionary<string, ContentElementBindingType>();
            Read(database, $"SELECT x.[id],x.[source_id],x.[reference_type],x.[reference_required] FROM {elementBinding} x" + ofContentType,
                linkedItemTypeId, rs =>
                {
                    var binding = new ContentElementBindingType
                    {
                        Id = rs.GetValue<string>("id"),
                        ReferenceTypeId = rs.GetValue<string>("reference_type"),
                        ReferenceRequired = rs.GetValue<string>("reference_required") == "1",
                    };
                    bindings[binding.Id] = binding;
                    elements[rs.GetValue<string>("source_id")].ContentElementBindingTypes.Add(binding);
                });
            // Joins property bindings through their element binding to the same content type. It
            // must run after the bindings dictionary is filled.
            Read(database, $"SELECT pb.[source_id],pb.[property],pb.[reference_type_property_id],pb.[read_only] FROM {database.GetTableName("cmf_PropertyBinding")} pb" +
                $" JOIN {elementBinding} x ON x.[id]=pb.[source_id]" + ofContentType,
                linkedItemTypeId, rs => bindings[rs.GetValue<string>("source_id")].ContentElementPropertyBindingTypes.Add(new ContentElementPropertyBindingType
                {
                    PropertyId = rs.GetValue<string>("property"),
                    ReferenceTypePropertyId = rs.GetValue<string>("reference_type_property_id"),
                    ReadOnly = rs.GetValue<string>("read_only") == "1",
                }));
            return info;
        }

        private static void Read(IInnovatorDatabase database, string sql, string linkedItemTypeId, System.Action<InnovatorDataSet> row)
        {
            var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.String, linkedItemTypeId } };
            using var rs = database.ExecuteSelectCommand(sql, parameters);
            while (!rs.Eof)
            {
                row(rs);
                rs.MoveNext();
            }
        }
    }
}
