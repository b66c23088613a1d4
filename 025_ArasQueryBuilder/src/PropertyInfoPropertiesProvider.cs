/*
 * Builds the list of properties a query item can expose: the item type's cached non-translation
 * properties, its allowed extended properties, two synthetic query-reference properties, and any
 * extra properties passed in by the caller. Each property built here gets a reference id from
 * CalculatePropertyRefId, which hashes the query item's ref id and one property part separately.
 * For system properties and the two synthetic names that part is the property name; for every
 * other property it is the property id.
 */
using Aras.Cryptography;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Constants = Aras.Server.Core.Constants;

namespace Aras.QueryBuilder;

internal sealed class PropertyInfoPropertiesProvider : IPropertiesProvider
{
    private const string QueryReferenceRefIdPropertyName = "QB_query_reference_ref_id";
    private const string QueryReferencePathPropertyName = "QB_query_reference_path";

    private readonly ICacheProperties _cacheProperties;
    private readonly IGuidModule _guid;
    private readonly IErrorLookup _errorLookup;
    private readonly IXProperties _xProperties;
    private readonly IEnumerable<QueryItemPropertyModel> _outerProperties;

    public PropertyInfoPropertiesProvider(ICacheProperties cacheProperties, IGuidModule guid, IErrorLookup errorLookup, IXProperties xProperties)
    : this(cacheProperties, guid, errorLookup, xProperties, null)
    {
    }

    public PropertyInfoPropertiesProvider(
        ICacheProperties cacheProperties,
        IGuidModule guid,
        IErrorLookup errorLookup,
        IXProperties xProperties,
        IEnumerable<QueryItemPropertyModel> outerProperties)
    {
        _cacheProperties = cacheProperties;
        _guid = guid;
        _errorLookup = errorLookup;
        _xProperties = xProperties;
        // A null outer list becomes empty, so GetAvailableProperties can always concatenate it
        // without a check.
        _outerProperties = outerProperties ?? [];
    }

    public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel)
    {
        var itemTypeId = queryItemModel.ItemTypeId;

        // A null list from the cache throws instead of returning no properties. Translation
        // properties are filtered out before any model is built.
        var propertiesList = _cacheProperties.GetPropertiesList(itemTypeId)?.Where(p => !p.IsTranslation) ?? throw new InvalidOperationException("Properties metadata is unavailable");

        // The result keeps this order: regular properties, extended properties, the ref id
        // property, the path property, then the outer properties. Outer properties are appended
        // unchanged and keep their own ref ids. Nothing is deduplicated.
        return propertiesList
            .Select(p => CreateQueryItemAvailableProperty(p, queryItemModel))
            .Concat(_xProperties.GetAllowedXProperties(itemTypeId, true).Select(p => CreateQueryItemAvailableProperty(p, queryItemModel)))
            .Concat(new List<QueryItemPropertyModel>
            {
                CreateQueryReferenceRefIdProperty(queryItemModel),
                CreateQueryReferencePathProperty(queryItemModel)
            })
            .Concat(_outerProperties)
            .ToList();
    }

    private static QueryItemPropertyModel CreateQueryItemAvailableProperty(PropertyInfo property, QueryItemModel queryItemModel)
    {
        // Property names matched by SystemProperties and the two synthetic names are hashed by
        // name; every other property is hashed by its id.
        string propertyNameForRefId = Constants.SystemProperties.IsMatch(property.Name) || property.Name == QueryReferenceRefIdPropertyName || property.Name == QueryReferencePathPropertyName ? property.Name : property.Id;
        var refId = CalculatePropertyRefId(queryItemModel.RefId, propertyNameForRefId);
        // The label falls back to the property name when it is null.
        return new QueryItemPropertyModel(property.Id, property.Name, property.Label ?? property.Name, DataTypesConverter.InnDataTypesToString(property.DataType), property.IsFederated, refId, queryItemModel.RefId);
    }

    /// <summary>
    /// The Id comes from a new GUID on every call. The ref id depends only on the query item's ref
    /// id and the constant name, so it stays the same across calls.
    /// </summary>
    private QueryItemPropertyModel CreateQueryReferenceRefIdProperty(QueryItemModel queryItemModel)
    {
        return new QueryItemPropertyModel(
            _guid.NewId(),
            QueryReferenceRefIdPropertyName,
            _errorLookup.Lookup("qry_QueryReferenceRefIdPropertyLabel"),
            DataTypesConverter.InnDataTypesToString(InnovatorDataType.Integer),
            false,
            CalculatePropertyRefId(queryItemModel.RefId, QueryReferenceRefIdPropertyName),
            queryItemModel.RefId);
    }
    /// <summary>
    /// Built the same way as the ref id property, and also typed as Integer.
    /// </summary>
    private QueryItemPropertyModel CreateQueryReferencePathProperty(QueryItemModel queryItemModel)
    {
        return new QueryItemPropertyModel(
            _guid.NewId(),
            QueryReferencePathPropertyName,
            _errorLookup.Lookup("qry_QueryReferencePathPropertyLabel"),
            DataTypesConverter.InnDataTypesToString(InnovatorDataType.Integer),
            false,
            CalculatePropertyRefId(queryItemModel.RefId, QueryReferencePathPropertyName),
            queryItemModel.RefId);
    }

    /// <summary>
    /// For example, an 8-byte xxHash64 digest formats as "AB-CD-..." (23 characters). Two of these
    /// joined with their dashes removed give a 32-character uppercase hex string.
    /// </summary>
    private static string CalculatePropertyRefId(string itemPart, string propertyPart)
    {
        IHashAlgorithm hashAlgorithm = ((IHashAlgorithmProvider)new HashAlgorithmProvider()).CreateXxHash64Algorithm();

        // Each part is hashed on its own, so swapping itemPart and propertyPart gives a different
        // id.
        string itemPartHash = BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(itemPart)));
        string propertyPartHash = BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(propertyPart)));

        return string.Format(CultureInfo.InvariantCulture, "{0}{1}", itemPartHash, propertyPartHash).Replace("-", string.Empty);
    }
}
