/*
 * Keeps Morphae relationship rows on the two fixed ItemTypes unidr_Departure and unidr_Destination
 * in step with relationship families as their lifecycle state changes. After a promote, the code
 * reads the dr_Relationship rows of each family promoted to Persisting and merges their departure
 * and destination ItemType ids in as Morphae rows. For each family promoted to Preliminary, it
 * deletes the same ids unless another Active or Persisting family still uses them. Ids build up in
 * the instance's sets, so families handled in one call share state and their order matters. Each
 * family's changes go to the server as one AML batch, and any server error throws.
 */
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Aras.Cryptography;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.DerivedRelationships;

internal class AddOrUpdateUniversalPolysources : IInternalMethod
{
    private readonly Innovator _innovator;
    /// <summary>
    /// The merge sets are never cleared, so ids collected for one family are sent again for every later
    /// family handled by the same instance; "merge" keeps that repetition harmless.
    /// </summary>
    private readonly HashSet<string> _departureItemTypeIds = new HashSet<string>();
    private readonly HashSet<string> _destinationItemTypeIds = new HashSet<string>();
    /// <summary>
    /// Ids queued for deletion; like the merge sets they only ever grow, and RemovePolysources
    /// relies on that to find the ids that are new for each family by set difference.
    /// </summary>
    private readonly HashSet<string> _departureItemTypeIdsToRemove = new HashSet<string>();
    private readonly HashSet<string> _destinationItemTypeIdsToRemove = new HashSet<string>();

    public AddOrUpdateUniversalPolysources(IServerConnection serverConnection)
    {
        _innovator = new Innovator(serverConnection);
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        var eventArg = eventData as OnAfterPromoteEventArgs;
        if (eventArg == null)
        {
            return;
        }

        // Persisting families are handled before Preliminary ones. ToList is needed to reach
        // List.ForEach, and an exception thrown for one family stops all the families after it.
        eventArg.ItemTransitions
            .Where(i => IsPromoteToPersisting(i.Value))
            .Select(p => p.Key)
            .ToList()
            .ForEach(CreatePolysources);

        var eventArgs = eventData as OnAfterPromoteEventArgs;
        if (eventArgs == null)
        {
            return;
        }

        eventArgs.ItemTransitions
            .Where(i => IsPromoteToPreliminary(i.Value))
            .Select(p => p.Key)
            .ToList()
            .ForEach(RemovePolysources);
    }

    /// <summary>
    /// Adds this family's ItemType ids to the accumulated sets, then merges Morphae rows for every
    /// id collected so far, not only this family's.
    /// </summary>
    private void CreatePolysources(string id)
    {
        this.CollectItemTypeIds(id);
        this.ProcessPolysources(this._departureItemTypeIds, this._destinationItemTypeIds, "merge");
    }

    private void RemovePolysources(string id)
    {
        // Ids already removed for an earlier family of the same batch are not deleted again.
        var removedDepartureItemTypeIds = new HashSet<string>(this._departureItemTypeIdsToRemove);
        var removedDestinationItemTypeIds = new HashSet<string>(this._destinationItemTypeIdsToRemove);
        this.CollectItemTypeIdsToRemove(id);
        // Example: if an earlier family removed departure id X and this family now collects X and
        // Y, only Y is sent for deletion.
        this.ProcessPolysources(
            new HashSet<string>(this._departureItemTypeIdsToRemove.Except(removedDepartureItemTypeIds)),
            new HashSet<string>(this._destinationItemTypeIdsToRemove.Except(removedDestinationItemTypeIds)),
            "delete");
    }

    private void ProcessPolysources(HashSet<string> departureItemTypes, HashSet<string> destinationItemTypes, string action)
    {
        const string itemMorphaeTemplate = "<Item type=\"Morphae\" action=\"{0}\" id=\"{1}\">";
        // Fills in the action now and puts "{0}" back in the id slot, so tmpl is itself a format
        // string that the loops fill with each Morphae id.
        var tmpl = string.Format(
            CultureInfo.InvariantCulture,
            itemMorphaeTemplate,
            action,
            "{0}");

        var query = new StringBuilder("<AML>");

        // Each departure id becomes an edit of the fixed unidr_Departure ItemType carrying one
        // Morphae relationship whose related_id is the ItemType being added or removed;
        // doGetItem="0" asks the server not to return the edited item.
        foreach (var departureItemTypeId in departureItemTypes)
        {
            // The Morphae id is derived only from the side name and the ItemType id, so one
            // ItemType always maps to the same row, which lets a merge reuse that row and a delete
            // find it.
            var id = SecurityElement.Escape(CalculateMorphaeItemId("DEPARTURE", departureItemTypeId));
            query.Append(
               "<Item type=\"ItemType\" id=\"0FA846C0B45C4AE89B6659C4A99B78C2\" action=\"edit\" doGetItem=\"0\">");
            query.Append("<Relationships>");
            query.Append(string.Format(CultureInfo.InvariantCulture, tmpl, SecurityElement.Escape(id)));
            query.Append("<source_id keyed_name=\"unidr_Departure\">0FA846C0B45C4AE89B6659C4A99B78C2</source_id>");
            query.Append(string.Format(
                CultureInfo.InvariantCulture,
                "<related_id>{0}</related_id>",
                SecurityElement.Escape(departureItemTypeId)));
            query.Append("</Item></Relationships></Item>");
        }

        // Same shape as the departure loop, aimed at the unidr_Destination ItemType.
        foreach (var destinationItemTypeId in destinationItemTypes)
        {
            var id = SecurityElement.Escape(CalculateMorphaeItemId("DESTINATION", destinationItemTypeId));
            query.Append("<Item type=\"ItemType\" id=\"8B32420C8DAF465AB593550730AA1C0F\" action=\"edit\" doGetItem=\"0\">");
            query.Append("<Relationships>");
            query.Append(string.Format(CultureInfo.InvariantCulture, tmpl, SecurityElement.Escape(id)));
            query.Append("<source_id keyed_name=\"unidr_Destination\">8B32420C8DAF465AB593550730AA1C0F</source_id>");
            query.Append(string.Format(
                CultureInfo.InvariantCulture,
                "<related_id>{0}</related_id>",
                SecurityElement.Escape(destinationItemTypeId)));
            query.Append("</Item></Relationships></Item>");
        }

        query.Append("</AML>");

        // Both loops share one request; with both sets empty, an AML element with no items is
        // still sent.
        var item = this._innovator.applyAML(query.ToString());
        if (item.isError())
        {
            throw new InnovatorServerException(item.ToString());
        }
    }

    /// <summary>
    /// Reads the family's dr_FamilyElement rows, then fetches each referenced dr_Relationship one
    /// at a time to get its two ItemType ids. A family with no elements adds nothing, and the
    /// HashSets drop an id repeated by several relationships.
    /// </summary>
    private void CollectItemTypeIds(string id)
    {
        var relationshipFamilyItem = this._innovator.newItem("dr_RelationshipFamily", "get");
        relationshipFamilyItem.setID(id);
        relationshipFamilyItem.setAttribute("select", "id");
        var familyElementItem = this._innovator.newItem("dr_FamilyElement", "get");
        familyElementItem.setAttribute("select", "dr_relationship_id");
        relationshipFamilyItem.addRelationship(familyElementItem);
        relationshipFamilyItem = relationshipFamilyItem.apply();
        if (relationshipFamilyItem.isError())
        {
            throw new InnovatorServerException(relationshipFamilyItem.getErrorString());
        }

        var relationships = relationshipFamilyItem.getRelationships("dr_FamilyElement");
        for (var i = 0; i < relationships.getItemCount(); i++)
        {
            var relationshipId = relationships.getItemByIndex(i).getProperty("dr_relationship_id");
            var relationshipItem = this._innovator.newItem("dr_Relationship", "get");
            relationshipItem.setID(relationshipId);
            relationshipItem.setAttribute("select", "id, departure_itemtype_id, destination_itemtype_id");
            relationshipItem = relationshipItem.apply();
            if (relationshipItem.isError())
            {
                throw new InnovatorServerException(relationshipItem.getErrorString());
            }

            _departureItemTypeIds.Add(relationshipItem.getProperty("departure_itemtype_id"));
            _destinationItemTypeIds.Add(relationshipItem.getProperty("destination_itemtype_id"));
        }
    }

    /// <summary>
    /// Performs the same reads as CollectItemTypeIds, but queues an ItemType id for deletion only
    /// when no Active or Persisting family has a relationship using it on the same side.
    /// </summary>
    private void CollectItemTypeIdsToRemove(string id)
    {
        var relationshipFamilyItem = this._innovator.newItem("dr_RelationshipFamily", "get");
        relationshipFamilyItem.setID(id);
        relationshipFamilyItem.setAttribute("select", "id");
        var familyElementItem = this._innovator.newItem("dr_FamilyElement", "get");
        familyElementItem.setAttribute("select", "dr_relationship_id");
        relationshipFamilyItem.addRelationship(familyElementItem);
        relationshipFamilyItem = relationshipFamilyItem.apply();
        if (relationshipFamilyItem.isError())
        {
            throw new InnovatorServerException(relationshipFamilyItem.getErrorString());
        }

        var relationships = relationshipFamilyItem.getRelationships("dr_FamilyElement");
        for (var i = 0; i < relationships.getItemCount(); i++)
        {
            var relationshipId = relationships.getItemByIndex(i).getProperty("dr_relationship_id");
            var relationshipItem = this._innovator.newItem("dr_Relationship", "get");
            relationshipItem.setID(relationshipId);
            relationshipItem.setAttribute("select", "id, departure_itemtype_id, destination_itemtype_id");
            relationshipItem = relationshipItem.apply();
            if (relationshipItem.isError())
            {
                throw new InnovatorServerException(relationshipItem.getErrorString());
            }

            var departureItemTypeId = relationshipItem.getProperty("departure_itemtype_id");
            var destinationItemTypeId = relationshipItem.getProperty("destination_itemtype_id");
            if (!IsUsedInOtherActiveRelationahipFamily("departure_itemtype_id", departureItemTypeId))
            {
                _departureItemTypeIdsToRemove.Add(departureItemTypeId);
            }

            if (!IsUsedInOtherActiveRelationahipFamily("destination_itemtype_id", destinationItemTypeId))
            {
                _destinationItemTypeIdsToRemove.Add(destinationItemTypeId);
            }
        }
    }

    /// <summary>
    /// Builds one nested query: families in state Active or Persisting that have a dr_FamilyElement
    /// whose dr_relationship_id points to a dr_Relationship with the criteria property equal to
    /// criteriaId. Only an error with code "0", the server's empty-result code, gives false; any
    /// other outcome, other errors included, counts as used, so nothing is deleted then.
    /// </summary>
    private bool IsUsedInOtherActiveRelationahipFamily(string criteria, string criteriaId)
    {
        var relationshipFamilyItem = this._innovator.newItem("dr_RelationshipFamily", "get");
        relationshipFamilyItem.setAttribute("select", "id");
        // The quoted list with the "in" condition matches either of the two state names.
        relationshipFamilyItem.setProperty("state", "'Active','Persisting'");
        relationshipFamilyItem.setPropertyAttribute("state", "condition", "in");
        var familyElementItem = this._innovator.newItem("dr_FamilyElement", "get");
        familyElementItem.setAttribute("select", "dr_relationship_id");
        var relationshipItem = this._innovator.newItem("dr_Relationship", "get");
        relationshipItem.setProperty(criteria, criteriaId);
        relationshipItem.setAttribute("select", "id");
        familyElementItem.setPropertyItem("dr_relationship_id", relationshipItem);
        relationshipFamilyItem.addRelationship(familyElementItem);
        relationshipFamilyItem = relationshipFamilyItem.apply();
        if (relationshipFamilyItem.isError() && relationshipFamilyItem.getErrorCode() == "0")
        {
            return false;
        }

        return true;
    }

    private static bool IsPromoteToPersisting(LifeCycleTransitionInfo info)
    {
        // Ordinal comparison, so the state name must match exactly, including case.
        return string.Equals(info.ToState.Name, "Persisting", StringComparison.Ordinal);
    }

    private static bool IsPromoteToPreliminary(LifeCycleTransitionInfo info)
    {
        return string.Equals(info.ToState.Name, "Preliminary", StringComparison.Ordinal);
    }

    private static string CalculateMorphaeItemId(string polysourceName, string itemTypeId)
    {
        // Example: each xxHash64 digest is 8 bytes, which BitConverter writes as 23 characters
        // such as "1A-2B-…". With the dashes removed, the name part and the ItemType part give 16
        // hex characters each, a 32-character id. The name prefix keeps the departure and
        // destination rows for one ItemType apart.
        IHashAlgorithmProvider hasherProvider = new HashAlgorithmProvider();
        var hasher = hasherProvider.CreateXxHash64Algorithm();
        var polysourceNameHash = BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(polysourceName)));
        var itemTypeIdHash = BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(itemTypeId)));
        return FormattableString.Invariant($"{polysourceNameHash}{itemTypeIdHash}").Replace("-", string.Empty);
    }
}
