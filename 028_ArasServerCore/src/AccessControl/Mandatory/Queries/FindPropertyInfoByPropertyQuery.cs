namespace Aras.Server.Core.AccessControl.Mandatory.Queries;

/// <summary>
/// The definition a condition's property stands for: an item attribute of that name, as a
/// property of the attribute's data type, or else the property (extended or not) of its query
/// item's type.
/// </summary>
internal sealed class FindPropertyInfoByPropertyQuery : IQuery<QueryBuilder.Property, PropertyInfo>
{
    private readonly IXProperties _xProperties;
    private readonly ICachePermissions _cachePermissions;

    public FindPropertyInfoByPropertyQuery(IXProperties xProperties, ICachePermissions cachePermissions)
    {
        _xProperties = xProperties;
        _cachePermissions = cachePermissions;
    }

    public PropertyInfo Ask(QueryBuilder.Property context)
    {
        var name = context.QueryItemProperty.Name;
        var itemAttribute = _cachePermissions.GetItemAttributeByName(name);
        if (itemAttribute != null)
        {
            return new PropertyInfo { Id = itemAttribute.Id, Name = itemAttribute.Name, DataType = itemAttribute.Type };
        }

        return _xProperties.GetPropertyInfoForItemType(context.QueryItemProperty.QueryItem.ItemTypeId, name);
    }
}
