/*
 * Specialises the classification check for the current item. The target item type is taken
 * directly from the generator context, and the SQL refers to the item table alias and to item.id
 * as the item identifier.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class CurrentItemIsClassifiedByXClassMethodCodeGenerator : IsClassifiedByXClassMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentItem.IsClassifiedByXClass", ConstantType.Instance);

    protected override string TargetTableAlias { get; } = "item";
    protected override string TargetItemIdSqlClause { get; } = "item.id";

    public CurrentItemIsClassifiedByXClassMethodCodeGenerator(
        ICacheItemType itemTypeCache,
        ICacheXProperties cacheXProperties) : base(itemTypeCache, cacheXProperties)
    {
    }

    protected override ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context)
    {
        return context.ItemTypeInfo;
    }
}
