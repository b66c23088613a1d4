/*
 * Collects item type ids in three lists and turns them into Morphae relationship edits on fixed
 * polymorphic item types. Apply sends one ItemType edit for each non-empty list through
 * ModifyPolymorphic. ModifyPolymorphic adds or deletes one Morphae row per id in a single request
 * and throws InvalidOperationException if the server returns an error. ApplyUntypedDelete instead
 * deletes the matching Morphae rows of the item types in its idlist in one request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Aras.IOM;
using System.Linq;

namespace Aras.CMF.PublicAPI
{
    internal class PolymorphicQueue
    {
        public readonly List<string> DocumentTypes = new List<string>();
        public readonly List<string> ElementTypes = new List<string>();
        public readonly List<string> PropertyTypes = new List<string>();
        /// <summary>
        /// Each list goes to its own fixed polymorphic id, in the order documents, elements,
        /// properties. A failure in one list throws, and the later lists are then not sent.
        /// </summary>
        public void Apply(ItemObjectContext context, string action)
        {
            if (this.DocumentTypes.Count > 0)
            {
                ModifyPolymorphic(context.Innovator, DocumentTypes, "EFC5E36233D541FDA5B23B7BD374653C", action);
            }

            if (this.ElementTypes.Count > 0)
            {
                ModifyPolymorphic(context.Innovator, ElementTypes, "FC1A83F673B542C7AC8EEC29F25C602E", action);
            }

            if (this.PropertyTypes.Count > 0)
            {
                ModifyPolymorphic(context.Innovator, PropertyTypes, "D003393AB1E447B3A8D3B274CAA70F69", action);
            }
        }

        public static void ApplyUntypedDelete(ItemObjectContext context, IEnumerable<string> itemTypeIds)
        {
            var itemType = context.Innovator.newItem("ItemType", "edit");
            itemType.setAttribute("idlist", string.Format(CultureInfo.InvariantCulture, "{0},{1}", "FC1A83F673B542C7AC8EEC29F25C602E", "D003393AB1E447B3A8D3B274CAA70F69"));
            var morphae = context.Innovator.newItem("Morphae", "delete");
            // All ids go into one IN clause, and single quotes are doubled, so the id a'b becomes
            // 'a''b'. The ids x and y give [related_id] in ('x','y').
            morphae.setAttribute("where", string.Format(CultureInfo.InvariantCulture, "[related_id] in ('{0}')", string.Join("','", itemTypeIds.Select(id => id?.Replace("'", "''")))));
            itemType.addRelationship(morphae);
            var result = itemType.apply();
            if (result.isError())
            {
                throw new InvalidOperationException(result.getErrorString());
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        public static void ModifyPolymorphic(Innovator innovator, IEnumerable<string> itemTypes, string polymorphicId, string action)
        {
            var polymorphicItemType = innovator.newItem("ItemType", "edit");
            polymorphicItemType.setID(polymorphicId);

            foreach (var itemTypeId in itemTypes)
            {
                var morphin = innovator.newItem("Morphae", action);
                // The action decides how the Morphae row targets its item type: add sets
                // related_id directly, and delete matches by a where clause with quotes doubled.
                // Any other action throws before anything is sent.
                switch (action)
                {
                    case "add":
                        morphin.setProperty("related_id", itemTypeId);
                        break;
                    case "delete":
                        morphin.setAttribute("where", string.Format(CultureInfo.InvariantCulture, "({0}='{1}')", "related_id", itemTypeId?.Replace("'", "''")));
                        break;
                    default:
                        throw new Exception("Unknown action type");
                }

                polymorphicItemType.addRelationship(morphin);
            }
            var result = polymorphicItemType.apply();
            if (result.isError())
            {
                throw new InvalidOperationException(result.getErrorString());
            }
        }

    }
}
