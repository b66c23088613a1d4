/*
 * Generates the SQL predicate for MacPolicy.CurrentUser.IsMemberOf when its single argument is an
 * item property. The property name selects a cached item attribute, and the query item is turned
 * into an item type whose definition on that attribute must exist. The attribute SQL generator
 * then yields a subquery of identity rows for the item or user. That subquery is wrapped in
 * EXISTS, so the predicate holds when any yielded identity id is found in the @identity_list
 * parameter.
 */
using System;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Mandatory;

/// <summary>
/// IsMemberOf with an item attribute (a derived attribute collection of identities): true when any
/// identity the attribute yields for the item or user is one of the current user's.
/// </summary>
internal sealed class CurrentUserIsMemberOfMacdaCodeGenerator : IMethodCodeGenerator
{
    /// <summary>
    /// Binds this generator to the method name with an Item collection type.
    /// </summary>
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentUser.IsMemberOf", CollectionType.Item);

    private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;
    private readonly ICachePermissions _cachePermissions;
    private readonly ItemAttributeSqlGenerator _itemAttributeSqlGenerator;
    private readonly IErrorLookup _errorLookup;

    public CurrentUserIsMemberOfMacdaCodeGenerator(
        IQueryItemToItemTypeConverter queryItemToItemTypeConverter,
        ICachePermissions cachePermissions,
        ItemAttributeSqlGenerator itemAttributeSqlGenerator,
        IXProperties xProperties,
        IErrorLookup errorLookup)
    {
        _queryItemToItemTypeConverter = queryItemToItemTypeConverter;
        _cachePermissions = cachePermissions;
        _itemAttributeSqlGenerator = itemAttributeSqlGenerator;
        _errorLookup = errorLookup;
    }

    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        // Single throws unless the call has exactly one parameter, and the cast throws unless that
        // parameter is a Property.
        var property = ((Property)expression.Parameters.Single()).QueryItemProperty;
        var itemAttribute = _cachePermissions.GetItemAttributeByName(property.Name);
        var itemType = _queryItemToItemTypeConverter.ConvertToItemTypeInfo(property.QueryItem.Alias, property.QueryItem.ItemTypeId, context);
        // An item type with no definition on the attribute fails generation with the looked-up
        // message, naming the item type's display label and the attribute.
        var definition = itemAttribute.FindItemAttributeDefinition(itemType)
            ?? throw new InvalidOperationException(_errorLookup.Lookup("mp_ItemTypeShouldBeDefinedOnItemAttribute", itemType.GetLabelForDisplay(), itemAttribute.Name));

        // The entity type is taken from the query item's alias, so the subquery is tied to the row
        // that alias names.
        var attributeSql = _itemAttributeSqlGenerator.Generate(itemAttribute, itemType, CurrentEntityTypeGetter.GetEntityType(property.QueryItem.Alias));
        // The definition's property name is passed through GetSafeDbObjectName before it is used
        // as a column.
        var column = SqlQueryHelper.GetSafeDbObjectName(definition.PropertyName);

        // CHARINDEX returns the 1-based position of the identity id inside @identity_list, or 0
        // when absent; an id found at position 34 passes the "> 0" test. The binary collation
        // makes the match exact and case-sensitive. An empty subquery makes EXISTS false.
        return FormattableString.Invariant(
            $"EXISTS(SELECT 1 FROM ({attributeSql}) arg1 WHERE CHARINDEX(arg1.{column} COLLATE Latin1_General_BIN2, @identity_list) > 0)");
    }
}
