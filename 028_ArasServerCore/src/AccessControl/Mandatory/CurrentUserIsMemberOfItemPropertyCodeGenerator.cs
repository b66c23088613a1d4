using System;
using System.Linq;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

/// <summary>
/// IsMemberOf with an item property: true when the identity the property points at is one of the
/// current user's (@identity_list), matched exactly under a binary collation.
/// </summary>
internal sealed class CurrentUserIsMemberOfItemPropertyCodeGenerator : IMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentUser.IsMemberOf", PropertyType.Item);

    private readonly InnovatorDatabase _database;
    private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;
    private readonly IXProperties _xProperties;
    private readonly DbParameterReplacer _parameterReplacer;

    public CurrentUserIsMemberOfItemPropertyCodeGenerator(
        InnovatorDatabase database,
        IQueryItemToItemTypeConverter queryItemToItemTypeConverter,
        IXProperties xProperties)
    {
        _database = database;
        _queryItemToItemTypeConverter = queryItemToItemTypeConverter;
        _xProperties = xProperties;
        _parameterReplacer = new DbParameterReplacer(database);
    }

    public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
    {
        var property = (Property)expression.Parameters.Single();
        var propertyIdentifier = GetPropertyIdentifier(property, context);

        return FormattableString.Invariant($"EXISTS(SELECT * FROM (SELECT CHARINDEX({propertyIdentifier} COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)");
    }

    /// <summary>
    /// The column of the item (alias "item") or the user (alias "user"); an extended property is
    /// read from its values table, whose join is added to the context.
    /// </summary>
    private string GetPropertyIdentifier(Property property, MethodGeneratorContext context)
    {
        var queryItem = property.QueryItemProperty.QueryItem;
        var tableAlias = CurrentEntityTypeGetter.GetEntityType(queryItem.Alias) == CurrentEntityType.CurrentUser ? "user" : "item";
        var propertyInfo = _xProperties.GetPropertyInfoForItemType(queryItem.ItemTypeId, property.QueryItemProperty.Name);
        var tableName = _database.QuoteName(tableAlias);
        if (propertyInfo is AllowedXProperty)
        {
            var builder = propertyInfo.GetSqlQueryBuilderInstance();
            tableName = _database.QuoteName(builder.GetForeignTableAlias(tableAlias));
            var info = new DumbQueryDataInfo(_queryItemToItemTypeConverter.ConvertToItemTypeInfo(queryItem.Alias, queryItem.ItemTypeId, context));
            builder.AddJoinForXPropertyValuesTable(tableAlias, info, true, _database);
            context.JoinStatements.UnionWith(info.JoinStatements.Select(s => _parameterReplacer.Replace(s, info.DbCommandParameters, propertyInfo)));
        }

        return FormattableString.Invariant($"{tableName}.{_database.QuoteName(propertyInfo.Name)}");
    }
}
