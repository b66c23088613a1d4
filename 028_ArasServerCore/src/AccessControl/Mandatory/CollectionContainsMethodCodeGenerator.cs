/*
 * Turns a MacPolicy Collection.Contains call into a SQL predicate of the form "value = ANY
 * (subquery)". The first argument is a collection property whose rows come from
 * ItemAttributeSqlGenerator, resolved against the current item or the current user according to
 * the query item's alias. The second argument becomes the left-hand value: an environment
 * attribute column, a constant cast to the attribute's data type, or a column of the user or item
 * table. For an extended property, that column also needs a join, which is added to
 * context.JoinStatements as a side effect.
 */
using System;
using System.Data;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class CollectionContainsMethodCodeGenerator : IMethodCodeGenerator
{
    /// <summary>
    /// These query item aliases are the only ones GetTableAlias accepts, and each maps to the SQL
    /// table alias declared below it.
    /// </summary>
    private const string UserQueryItemAlias = "CurrentUser";
    private const string ItemQueryItemAlias = "CurrentItem";

    private const string UserTableAlias = "user";
    private const string ItemTableAlias = "item";

    /// <summary>
    /// Environment attribute columns are read from this table alias, and GetParameterIdentifier
    /// puts it in front of the column name.
    /// </summary>
    private const string EnvironmentAttributeTableAlias = "attribute";

    private readonly ICachePermissions _permissionsCache;
    private readonly ItemAttributeSqlGenerator _itemAttributeSqlGenerator;
    private readonly ICacheItemType _itemTypeCache;
    private readonly InnovatorDatabase _database;
    private readonly DbParameterReplacer _parameterReplacer;
    private readonly IXProperties _xProperties;

    /// <summary>
    /// There is one signature per collection element type. The ...Constant set pairs a collection
    /// with a constant, and the ...Property set pairs it with a property of the matching primitive
    /// type.
    /// </summary>
    public static MethodDefinition StringCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.String, ConstantType.Instance);

    public static MethodDefinition IntegerCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Integer, ConstantType.Instance);

    public static MethodDefinition ListCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.List, ConstantType.Instance);

    public static MethodDefinition BooleanCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Boolean, ConstantType.Instance);

    public static MethodDefinition ItemCollectionConstant { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Item, ConstantType.Instance);

    public static MethodDefinition StringCollectionProperty { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.String, PropertyType.String);

    public static MethodDefinition IntegerCollectionProperty { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Integer, PropertyType.Integer);

    public static MethodDefinition ListCollectionProperty { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.List, PropertyType.List);

    public static MethodDefinition BooleanCollectionProperty { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Boolean, PropertyType.Boolean);


    public static MethodDefinition ItemCollectionProperty { get; } =
        new MethodDefinition("MacPolicy.Collection.Contains", CollectionType.Item, PropertyType.Item);

    /// <summary>
    /// The parameter replacer is built here from the same database instance that is injected, not
    /// supplied separately.
    /// </summary>
    public CollectionContainsMethodCodeGenerator(
        ICachePermissions permissionsCache,
        ICacheItemType itemTypeCache,
        IXProperties xProperties,
        ItemAttributeSqlGenerator itemAttributeSqlGenerator,
        InnovatorDatabase database)
    {
        _permissionsCache = permissionsCache;
        _itemAttributeSqlGenerator = itemAttributeSqlGenerator;
        _itemTypeCache = itemTypeCache;
        _database = database;
        _xProperties = xProperties;
        _parameterReplacer = new DbParameterReplacer(database);
    }

    /// <summary>
    /// Parameter 0 must be a Property, or the cast throws InvalidCastException; parameter 1 may be
    /// a Constant or a Property. The value is cast to the attribute's declared type. For example, a
    /// constant compared with an integer collection is cast as Integer, and the result reads
    /// "&lt;value&gt; = ANY (&lt;attribute rows&gt;)", which is true when any row equals the value.
    /// </summary>
    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        var itemAttribute = (Property)expression.Parameters[0];
        var itemAttributeSqlClause = GetItemAttributeSqlClause(itemAttribute, context);

        var constant = expression.Parameters[1];
        var targetDataType = GetConstantTargetDataType(itemAttribute);
        var valueSql = GetValueSql(constant, targetDataType, context);

        return FormattableString.Invariant($"{valueSql} = ANY ({itemAttributeSqlClause})");
    }

    /// <summary>
    /// Looks the attribute up by the property name and picks the item type from the alias: the
    /// context item type for CurrentItem, or the cached type by id for CurrentUser.
    /// ItemAttributeSqlGenerator then builds the row source from these.
    /// </summary>
    private string GetItemAttributeSqlClause(Property collection, MethodGeneratorContext context)
    {
        var itemAttributeInfo = _permissionsCache.GetItemAttributeByName(collection.QueryItemProperty.Name);
        var queryItem = collection.QueryItemProperty.QueryItem;
        var itemTypeInfo = ConvertToItemTypeInfo(queryItem, context);
        var entityType = CurrentEntityTypeGetter.GetEntityType(queryItem.Alias);

        return _itemAttributeSqlGenerator.Generate(itemAttributeInfo, itemTypeInfo, entityType);
    }

    /// <summary>
    /// Environment attributes are tested before the general Constant arm because switch arms are
    /// tried in order. With the arms swapped, the attribute name would be cast as a literal instead
    /// of being read from its column. Any Value other than a Constant or a Property throws
    /// InvalidOperationException.
    /// </summary>
    private string GetValueSql(
        Value value,
        InnovatorDataType targetDataType,
        MethodGeneratorContext context)
    {
        return value switch
        {
            Constant constant when IsEnvironmentAttribute(constant) => GetParameterIdentifier(constant),
            Constant constant => _database.sqlCast(constant.Value, targetDataType),
            Property property => GetPropertyIdentifier(property, context),
            _ => throw new InvalidOperationException(FormattableString.Invariant(
                $"Unsupported argument type: {value.GetType()}"))
        };
    }

    private static bool IsEnvironmentAttribute(Constant constant) =>
        EnvironmentAttributeInfo.IsValidName(constant.RawValue);

    /// <summary>
    /// Drops the first character of the raw value, passes the rest through GetSafeDbObjectName and
    /// qualifies it with the attribute alias, giving "attribute.&lt;name&gt;".
    /// </summary>
    private static string GetParameterIdentifier(Constant parameter)
    {
        var parameterName = SqlQueryHelper.GetSafeDbObjectName(parameter.RawValue[1..]);

        return FormattableString.Invariant($"{EnvironmentAttributeTableAlias}.{parameterName}");
    }

    /// <summary>
    /// Builds a quoted "table.column" reference for a property of CurrentUser or CurrentItem. An
    /// ordinary property is read straight from the user or item table. An AllowedXProperty is read
    /// through its builder's foreign table alias instead. AddJoinForXPropertyValuesTable collects
    /// the join it needs into a throwaway DumbQueryDataInfo, and those statements are merged into
    /// context.JoinStatements.
    /// </summary>
    private string GetPropertyIdentifier(Property property, MethodGeneratorContext context)
    {
        var propertyInfo = ConvertToPropertyInfo(property);
        var sourceItemTypeInfo = ConvertToItemTypeInfo(property.QueryItemProperty.QueryItem, context);

        string tableAlias;
        string columnName;

        var queryItemTableAlias = GetTableAlias(property.QueryItemProperty.QueryItem);
        if (propertyInfo is AllowedXProperty)
        {
            tableAlias = _database.QuoteName(propertyInfo.GetSqlQueryBuilderInstance()
                .GetForeignTableAlias(queryItemTableAlias));
            var queryInfo = new DumbQueryDataInfo(sourceItemTypeInfo);
            propertyInfo.GetSqlQueryBuilderInstance().AddJoinForXPropertyValuesTable(
                queryItemTableAlias,
                queryInfo,
                true,
                _database);
            // The join statements come with DbCommandParameters held by queryInfo, so each
            // statement goes through the replacer with them before it leaves this method.
            // UnionWith merges the statements into the context as a set union.
            var parameters = queryInfo.DbCommandParameters;
            context.JoinStatements.UnionWith(queryInfo.JoinStatements
                .Select(s => _parameterReplacer.Replace(s, parameters, propertyInfo)));
        }
        else
        {
            tableAlias = _database.QuoteName(queryItemTableAlias);
        }

        // Both branches use the property's own name as the column; only the table alias differs
        // between them.
        columnName = _database.QuoteName(propertyInfo.Name);

        return FormattableString.Invariant($"{tableAlias}.{columnName}");
    }

    private Core.PropertyInfo ConvertToPropertyInfo(Property property)
    {
        var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
        var propertyName = property.QueryItemProperty.Name;
        return _xProperties.GetPropertyInfoForItemType(itemTypeId, propertyName);
    }

    /// <summary>
    /// Any alias other than CurrentUser or CurrentItem throws InvalidOperationException, so
    /// properties of other query items cannot be referenced.
    /// </summary>
    private static string GetTableAlias(QueryItem queryItem) =>
        queryItem.Alias switch
        {
            _ when UserQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal) => UserTableAlias,
            _ when ItemQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal) => ItemTableAlias,
            _ => throw new InvalidOperationException(FormattableString.Invariant(
                $"Unknown alias: {queryItem.Alias}"))
        };

    /// <summary>
    /// The target type comes from the attribute named by the collection property, not from the
    /// constant, so the value is converted to the collection's element type.
    /// </summary>
    private InnovatorDataType GetConstantTargetDataType(Property collection) =>
        _permissionsCache.GetItemAttributeByName(collection.QueryItemProperty.Name).Type;

    /// <summary>
    /// CurrentItem reuses the item type already in the generator context, while CurrentUser loads
    /// its item type from the cache by the query item's ItemTypeId. The default arm is never
    /// reached, because GetEntityType itself throws on unknown aliases.
    /// </summary>
    private ItemTypeInfo ConvertToItemTypeInfo(QueryItem queryItem, MethodGeneratorContext context) =>
        CurrentEntityTypeGetter.GetEntityType(queryItem.Alias) switch
        {
            CurrentEntityType.CurrentItem => context.ItemTypeInfo,
            CurrentEntityType.CurrentUser => _itemTypeCache.GetItemType(CriteriaType.Id, queryItem.ItemTypeId),
            _ => throw new ArgumentOutOfRangeException("entityType")
        };
}
