/*
 * Turns a MacPolicy Collection.IsEmpty call into "NOT EXISTS(<attribute rows>)", which holds when
 * the collection attribute yields no rows for the current item or current user. The only argument
 * is a collection property. Its attribute is looked up by name, its item type is chosen by the
 * query item alias, and ItemAttributeSqlGenerator builds the row source.
 */
using System;
using Aras.Server.Core;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class CollectionIsEmptyMethodCodeGenerator : IMethodCodeGenerator
{
    private readonly ICachePermissions _permissionsCache;
    private readonly ItemAttributeSqlGenerator _itemAttributeSqlGenerator;
    private readonly ICacheItemType _itemTypeCache;

    /// <summary>
    /// There is one definition per collection element type. Each takes a single collection argument
    /// and no value to compare.
    /// </summary>
    public static MethodDefinition StringCollection { get; } =
        new MethodDefinition("MacPolicy.Collection.IsEmpty", CollectionType.String);

    public static MethodDefinition IntegerCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.IsEmpty", CollectionType.Integer);

    public static MethodDefinition ListCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.IsEmpty", CollectionType.List);

    public static MethodDefinition BooleanCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.IsEmpty", CollectionType.Boolean);

    public static MethodDefinition ItemCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.IsEmpty", CollectionType.Item);

    public CollectionIsEmptyMethodCodeGenerator(
        ICachePermissions permissionsCache,
        ICacheItemType itemTypeCache,
        ItemAttributeSqlGenerator itemAttributeSqlGenerator)
    {
        _permissionsCache = permissionsCache;
        _itemAttributeSqlGenerator = itemAttributeSqlGenerator;
        _itemTypeCache = itemTypeCache;
    }

    /// <summary>
    /// Parameter 0 must be a Property; any other argument type makes the cast throw. When the
    /// collection attribute has no stored values, the subquery returns nothing and the predicate is
    /// true.
    /// </summary>
    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        var itemAttribute = (Property)expression.Parameters[0];
        var itemAttributeSqlClause = GetItemAttributeSqlClause(itemAttribute, context);
        return FormattableString.Invariant($"NOT EXISTS({itemAttributeSqlClause})");
    }

    private string GetItemAttributeSqlClause(Property collection, MethodGeneratorContext context)
    {
        var itemAttributeInfo = _permissionsCache.GetItemAttributeByName(collection.QueryItemProperty.Name);
        var queryItem = collection.QueryItemProperty.QueryItem;
        var itemTypeInfo = ConvertToItemTypeInfo(queryItem, context);
        var entityType = CurrentEntityTypeGetter.GetEntityType(queryItem.Alias);

        return _itemAttributeSqlGenerator.Generate(itemAttributeInfo, itemTypeInfo, entityType);
    }

    /// <summary>
    /// CurrentItem reuses the context's item type, and CurrentUser reads its type from the cache by
    /// id. Unknown aliases already throw inside GetEntityType, so the default arm is never reached.
    /// </summary>
    private ItemTypeInfo ConvertToItemTypeInfo(QueryItem queryItem, MethodGeneratorContext context) =>
        CurrentEntityTypeGetter.GetEntityType(queryItem.Alias) switch
        {
            CurrentEntityType.CurrentItem => context.ItemTypeInfo,
            CurrentEntityType.CurrentUser => _itemTypeCache.GetItemType(CriteriaType.Id, queryItem.ItemTypeId),
            _ => throw new ArgumentOutOfRangeException("entityType")
        };
}
