/*
 * Specialises the classification check for the current user. The SQL targets the user table alias,
 * with the @cur_user_id parameter as the item identifier. The item type is loaded from the cache
 * by a fixed id instead of being taken from the generator context.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class CurrentUserIsClassifiedByXClassMethodCodeGenerator : IsClassifiedByXClassMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentUser.IsClassifiedByXClass", ConstantType.Instance);

    protected override string TargetTableAlias { get; } = "user";
    protected override string TargetItemIdSqlClause { get; } = "@cur_user_id";

    private const string UserItemTypeId = "45E899CD2859442982EB22BB2DF683E5"; // User item type id
    private readonly ICacheItemType _itemTypeCache;

    public CurrentUserIsClassifiedByXClassMethodCodeGenerator(
        ICacheItemType itemTypeCache,
        ICacheXProperties cacheXProperties) : base(itemTypeCache, cacheXProperties)
    {
        _itemTypeCache = itemTypeCache;
    }

    /// <summary>
    /// The cache is asked for the type on every call, so no ItemTypeInfo is held by this generator.
    /// </summary>
    protected override ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context)
    {
        return _itemTypeCache.GetItemType(CriteriaType.Id, UserItemTypeId);
    }
}
