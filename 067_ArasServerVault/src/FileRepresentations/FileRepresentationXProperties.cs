/*
 * Keeps the extended properties that representations allow in step with the characteristics of
 * their representation types, and strips undefined extended properties from a representation item.
 * GetCharacteristicInfo turns a characteristic id or item into the ids the other calls need.
 * DefineXProperty and UndefineXProperty then add or delete ItemType_xPropertyDefinition rows on
 * the fr_Representation item type. Each get goes through Apply, so an empty answer comes back as
 * is and any other error is thrown. Adds and deletes go straight through Check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.FileRepresentations;

/// <summary>
/// The characteristics of a representation type (its fr_RepresentationTypeCharacteristic
/// relationships, each related to an xPropertyDefinition) define the extended properties that the
/// representations (fr_Representation) allow, as their ItemType_xPropertyDefinition rows.
/// </summary>
internal sealed class FileRepresentationXProperties : IFileRepresentationXProperties
{
    /// <summary>
    /// Item type whose ItemType_xPropertyDefinition rows list the allowed extended properties; its
    /// id is looked up through the item type cache.
    /// </summary>
    private const string RepresentationItemType = "fr_Representation";
    /// <summary>
    /// Relationship type whose source is a representation type and whose related item is an
    /// xPropertyDefinition.
    /// </summary>
    private const string CharacteristicItemType = "fr_RepresentationTypeCharacteristic";

    private readonly Innovator _innovator;
    private readonly ICacheItemType _cacheItemType;

    public FileRepresentationXProperties(IServerConnection serverConnection, ICacheItemType cacheItemType)
    {
        _innovator = new Innovator(serverConnection);
        _cacheItemType = cacheItemType;
    }

    /// <summary>Removes the item's xp- properties whose names no characteristic of the type defines.</summary>
    public void FilterXProperties(Item item, FileRepresentationTypeInfo fileRepresentationTypeInfo)
    {
        // Reads every characteristic of the type, selecting only the related property's name.
        Item characteristics = _innovator.newItem(CharacteristicItemType, "get");
        characteristics.setAttribute("select", "related_id(name)");
        characteristics.setProperty("source_id", fileRepresentationTypeInfo.Id);
        characteristics = Apply(characteristics);
        // Case-insensitive, so a characteristic naming "XP-Color" keeps an item element called
        // "xp-color".
        var defined = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < characteristics.getItemCount(); i++)
        {
            // A characteristic without a related item adds null, which never matches an element
            // name.
            defined.Add(characteristics.getItemByIndex(i).getRelatedItem()?.getProperty("name"));
        }

        // ToList copies the matches first, because removing a child while enumerating ChildNodes
        // would change the collection mid-loop.
        foreach (XmlElement property in item.node.ChildNodes.OfType<XmlElement>().Where(p => XProperties.IsXPropertyName(p.LocalName) && !defined.Contains(p.LocalName)).ToList())
        {
            item.node.RemoveChild(property);
        }
    }

    /// <summary>
    /// Throws for a failed read, including an id that finds nothing, since an empty answer also
    /// reports isError.
    /// </summary>
    public CharacteristicInfo GetCharacteristicInfo(string characteristicId)
    {
        Item characteristic = _innovator.newItem(CharacteristicItemType, "get");
        characteristic.setID(characteristicId);
        characteristic.setAttribute("select", "related_id");
        characteristic = Apply(characteristic);
        if (characteristic.isError())
        {
            throw new InnovatorServerException(characteristic.dom);
        }

        return GetCharacteristicInfo(characteristic);
    }

    /// <summary>
    /// With related_id selected, the property holds the related xPropertyDefinition's id.
    /// </summary>
    public CharacteristicInfo GetCharacteristicInfo(Item item)
    {
        return new CharacteristicInfo { Id = item.getID(), XPropertyId = item.getProperty("related_id") };
    }

    /// <summary>The representations allow the characteristic's extended property, unless they already do.</summary>
    public void DefineXProperty(CharacteristicInfo characteristicInfo)
    {
        // Checks for an existing row first, so a second call for the same property adds no
        // duplicate.
        if (Allowed(characteristicInfo).getItemCount() > 0)
        {
            return;
        }

        Item allowed = _innovator.newItem("ItemType_xPropertyDefinition", "add");
        allowed.setProperty("source_id", RepresentationItemTypeId);
        allowed.setProperty("related_id", characteristicInfo.XPropertyId);
        Check(allowed.apply());
    }

    /// <summary>The representations no longer allow the characteristic's extended property, unless another characteristic defines it.</summary>
    public void UndefineXProperty(CharacteristicInfo characteristicInfo)
    {
        // Looks for any other characteristic, on any type, relating the same extended property;
        // the "ne" condition excludes this characteristic's own id.
        Item others = _innovator.newItem(CharacteristicItemType, "get");
        others.setAttribute("select", "id");
        others.setProperty("related_id", characteristicInfo.XPropertyId);
        others.setProperty("id", characteristicInfo.Id);
        others.setPropertyCondition("id", "ne");
        // Another characteristic still needs the property, so the allowed rows stay.
        if (Apply(others).getItemCount() > 0)
        {
            return;
        }

        Item allowed = Allowed(characteristicInfo);
        // Deletes every matching row, so stray duplicates go as well; the first failed delete
        // throws and leaves the rest.
        for (int i = 0; i < allowed.getItemCount(); i++)
        {
            Item delete = _innovator.newItem("ItemType_xPropertyDefinition", "delete");
            delete.setID(allowed.getItemByIndex(i).getID());
            Check(delete.apply());
        }
    }

    /// <summary>
    /// Resolved through the cache on every access, by the item type's name.
    /// </summary>
    private string RepresentationItemTypeId => _cacheItemType.GetItemType(CriteriaType.Name, RepresentationItemType).Id;

    /// <summary>The representations' ItemType_xPropertyDefinition rows of the characteristic's extended property.</summary>
    private Item Allowed(CharacteristicInfo characteristicInfo)
    {
        Item allowed = _innovator.newItem("ItemType_xPropertyDefinition", "get");
        allowed.setAttribute("select", "id");
        allowed.setProperty("source_id", RepresentationItemTypeId);
        allowed.setProperty("related_id", characteristicInfo.XPropertyId);
        return Apply(allowed);
    }

    /// <summary>The get's answer; finding nothing is no fault, any other fault is thrown.</summary>
    private static Item Apply(Item request)
    {
        // In the IOM an empty answer is also an error, so it is returned before Check would throw
        // on it.
        Item result = request.apply();
        return result.isEmpty() ? result : Check(result);
    }

    private static Item Check(Item result)
    {
        if (result.isError())
        {
            throw new InnovatorServerException(result.dom);
        }

        return result;
    }
}
