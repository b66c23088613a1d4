/*
 * Adds or removes Morphae relationships between a polymorphic ItemType and other item types
 * through IOM requests, and checks whether one such relationship exists.
 */
using System.Collections.Generic;
using System.Globalization;
using Aras.IOM;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class PolymorphicQueue
    {
        private const string ActionAdd = "add";
        private const string ActionDelete = "delete";

        public readonly List<string> DocumentTypes = new List<string>();
        public readonly List<string> ElementTypes = new List<string>();
        public readonly List<string> PropertyTypes = new List<string>();

        public static void ModifyPolymorphic(Innovator innovator, IEnumerable<string> itemTypes, string polymorphicId, string action)
        {
            // All relationships go into one edit of the polymorphic ItemType, which the single
            // apply at the end sends.
            var morph = innovator.newItem("ItemType", "edit");
            morph.setID(polymorphicId);
            foreach (var itemTypeId in itemTypes)
            {
                var relationship = innovator.newItem("Morphae", action);
                switch (action)
                {
                    case ActionAdd:
                        relationship.setProperty("related_id", itemTypeId);
                        break;
                    case ActionDelete:
                        // Removal matches on related_id with single quotes doubled, so a'b gives
                        // (related_id='a''b').
                        relationship.setAttribute("where", string.Format(CultureInfo.InvariantCulture, "({0}='{1}')", "related_id", itemTypeId?.Replace("'", "''")));
                        break;
                    default:
                        // An unknown action throws before apply, so no change is sent; with no
                        // item types at all, the action is never checked.
                        throw new System.Exception("Unknown action type");
                }
                morph.addRelationship(relationship);
            }
            morph.apply();
        }

        public static bool IsAddedToPoly(Innovator innovator, string polymorphic, string polysource)
        {
            var query = innovator.newItem("Morphae", "get");
            query.setAttribute("select", "id");
            query.setProperty("source_id", polymorphic);
            query.setProperty("related_id", polysource);
            // Only the id is selected, and any count above zero means the relationship exists.
            return query.apply().getItemCount() > 0;
        }
    }
}
