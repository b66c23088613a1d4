/*
 * Turns a MacPolicy Collection.Overlaps call on two collection properties into an EXISTS test that
 * both row sets share a value. Each property is resolved the same way: its attribute by name, its
 * item type through IQueryItemToItemTypeConverter, and its row source from
 * ItemAttributeSqlGenerator, along with the column that holds the attribute's value on that item
 * type. Generate then inner-joins the two row sets on those columns, so the predicate is true when
 * at least one value appears in both.
 */
using System;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class CollectionOverlapsMethodCodeGenerator : IMethodCodeGenerator
{
    /// <summary>
    /// Both arguments must be collections of the same element type; no definition here mixes
    /// element types.
    /// </summary>
    public static MethodDefinition StringCollectionDefinition { get; } =
        new MethodDefinition("MacPolicy.Collection.Overlaps", CollectionType.String, CollectionType.String);

    public static MethodDefinition IntegerCollectionDefinition { get; } =
        new MethodDefinition("MacPolicy.Collection.Overlaps", CollectionType.Integer, CollectionType.Integer);

    public static MethodDefinition BooleanCollectionDefinition { get; } =
        new MethodDefinition("MacPolicy.Collection.Overlaps", CollectionType.Boolean, CollectionType.Boolean);

    public static MethodDefinition ItemCollectionDefinition { get; } =
        new MethodDefinition("MacPolicy.Collection.Overlaps", CollectionType.Item, CollectionType.Item);

    public static MethodDefinition ListCollectionDefinition { get; } =
        new MethodDefinition("MacPolicy.Collection.Overlaps", CollectionType.List, CollectionType.List);

    private readonly ItemAttributeSqlGenerator _itemAttributeSqlGenerator;
    private readonly ICachePermissions _cachePermissions;
    private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;

    public CollectionOverlapsMethodCodeGenerator(
        ItemAttributeSqlGenerator itemAttributeSqlGenerator,
        ICachePermissions cachePermissions,
        IQueryItemToItemTypeConverter queryItemToItemTypeConverter)
    {
        _itemAttributeSqlGenerator = itemAttributeSqlGenerator;
        _cachePermissions = cachePermissions;
        _queryItemToItemTypeConverter = queryItemToItemTypeConverter;
    }

    /// <summary>
    /// Returns the row-source SQL together with the name of the column to join on. The column is
    /// the PropertyName of the first attribute definition whose DefinedOnItemTypeId equals the
    /// resolved item type's id. If no definition matches, First throws InvalidOperationException.
    /// The name goes through GetSafeDbObjectName before it is placed in SQL.
    /// </summary>
    private (string attributeSqlCode, string columnName) GetAttributeSqlCodeWithPropertyName(
        Property attribute,
        MethodGeneratorContext context)
    {
        var property = attribute.QueryItemProperty;
        var itemAttributeInfo = _cachePermissions.GetItemAttributeByName(property.Name);
        var alias = property.QueryItem.Alias;
        var itemTypeInfo = _queryItemToItemTypeConverter.ConvertToItemTypeInfo(alias,
            property.QueryItem.ItemTypeId,
            context);
        var entityType = CurrentEntityTypeGetter.GetEntityType(property.QueryItem.Alias);
        var columnName =
            SqlQueryHelper.GetSafeDbObjectName(itemAttributeInfo.AttributeDefinitions
                .First(d => GuidModuleInternal.EqualityComparer.Equals(d.DefinedOnItemTypeId, itemTypeInfo.Id))
                .PropertyName);

        return new(_itemAttributeSqlGenerator.Generate(itemAttributeInfo, itemTypeInfo, entityType), columnName);
    }

    /// <summary>
    /// Example: two string collections with rows {a, b} and {b, c} join on b, so EXISTS is true;
    /// with {a} and {c} the join is empty and the result is false. The placeholders arg1 and arg2
    /// name the two derived tables so the ON clause can tell their columns apart.
    /// </summary>
    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        var (attributeSqlCode, columnForJoin) =
            GetAttributeSqlCodeWithPropertyName((Property)expression.Parameters[0], context);
        var (containingAttributeSqlCode, containingColumnForJoin) =
            GetAttributeSqlCodeWithPropertyName((Property)expression.Parameters[1], context);
        const string rowSetNamePlaceholder = "arg1";
        const string containingSetNamePlaceholder = "arg2";
        return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"EXISTS(\r\n" +
                                           $"    SELECT 1 FROM\r\n" +
                                           $"    ({attributeSqlCode}) {rowSetNamePlaceholder}\r\n" +
                                           $"    INNER JOIN\r\n" +
                                           $"    ({containingAttributeSqlCode}) {containingSetNamePlaceholder}\r\n" +
                                           $"    ON {rowSetNamePlaceholder}.{columnForJoin} = {containingSetNamePlaceholder}.{containingColumnForJoin}\r\n" +
                                           $")");
    }
}
