/*
 * Lists the properties a query item may use in a MAC condition: the item type's non-translation
 * properties and allowed extended properties, followed by the item attributes from the permissions
 * cache. Each entry becomes a QueryItemPropertyModel carrying a reference id. That id is derived
 * by hashing the query item's RefId together with a property part, so the same item and property
 * always yield the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Cryptography;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Constants;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class MacPolicyPropertiesProvider : IPropertiesProvider
{
    private readonly ICacheProperties _cacheProperties;
    private readonly IXProperties _xProperties;
    private readonly ICachePermissions _permissions;

    public MacPolicyPropertiesProvider(ICacheProperties cacheProperties,
        IXProperties xProperties,
        ICachePermissions permissions)
    {
        _cacheProperties = cacheProperties;
        _xProperties = xProperties;
        _permissions = permissions;
    }
    
    public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel)
    {
        if (queryItemModel is null)
        {
            throw new ArgumentNullException(nameof(queryItemModel));
        }

        // Item type properties come first and item attributes after them; duplicates between the
        // two lists are not removed.
        return GetPropertiesFromPolymorphic(queryItemModel)
            .Concat(GetPropertiesFromItemAttributes(queryItemModel))
            .ToList();
    }

    private IEnumerable<QueryItemPropertyModel> GetPropertiesFromPolymorphic(QueryItemModel queryItemModel)
    {
        var itemType = queryItemModel.ItemTypeId;
        // Translation properties are left out, and the allowed extended properties for the same
        // item type are appended to the rest.
        var properties = _cacheProperties.GetPropertiesList(itemType)
            .Where(p => p.IsTranslation is false)
            .Concat(_xProperties.GetAllowedXProperties(itemType));
        
        return properties.Select(p => CreateQueryItemAvailableProperty(p, queryItemModel));
    }

    private IEnumerable<QueryItemPropertyModel> GetPropertiesFromItemAttributes(QueryItemModel queryItemModel)
    {
        return _permissions.GetItemAttributes().Select(a => CreateQueryItemAvailableProperty(a, queryItemModel));
    }

    private static QueryItemPropertyModel CreateQueryItemAvailableProperty(PropertyInfo property, QueryItemModel queryItemModel)
    {
        // The reference id uses the name for system properties and the id for all others, so
        // renaming a non-system property keeps its reference id.
        var propertyName = SystemProperties.IsMatch(property.Name) ? property.Name : property.Id;
        var propertyRefId = CalculatePropertyRefId(queryItemModel.RefId, propertyName);
        
        // The label falls back to the name when the property has none.
        return new QueryItemPropertyModel(
            property.Id, 
            property.Name, 
            property.Label ?? property.Name,
            DataTypesConverter.InnDataTypesToString(property.DataType), 
            property.IsFederated, 
            propertyRefId, 
            queryItemModel.RefId);
    }
    
    private static QueryItemPropertyModel CreateQueryItemAvailableProperty(ItemAttributeInfo itemAttribute, QueryItemModel queryItemModel)
    {
        var propertyRefId = CalculatePropertyRefId(queryItemModel.RefId, itemAttribute.Name);
        
        // Item attributes have no separate label or federation flag, so the name serves as the
        // label and IsFederated is false; the name also keys the reference id.
        return new QueryItemPropertyModel(
            itemAttribute.Id, 
            itemAttribute.Name, 
            itemAttribute.Name,
            DataTypesConverter.InnDataTypesToString(itemAttribute.Type), 
            false, 
            propertyRefId, 
            queryItemModel.RefId);
    }
    
    /// <summary>
    /// Hashes each part separately with xxHash64 over its UTF-8 bytes and joins the two hex
    /// strings. Each 8-byte hash prints through BitConverter.ToString as 23 characters like
    /// AB-CD-…, so once the hyphens are removed the result is always 32 hex characters. Because
    /// each part is hashed into a fixed-width half, ("ab","c") and ("a","bc") produce different
    /// ids.
    /// </summary>
    private static string CalculatePropertyRefId(string itemPart, string propertyPart)
    {
        // A new hash algorithm instance is created on each call and used for both parts.
        var hashAlgorithm = new HashAlgorithmProvider().CreateXxHash64Algorithm();
        var itemPartHash = BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(itemPart)));
        var propertyPartHash = BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(propertyPart)));
    
        return FormattableString.Invariant($"{itemPartHash}{propertyPartHash}")
            .Replace("-", string.Empty);
    }
}
