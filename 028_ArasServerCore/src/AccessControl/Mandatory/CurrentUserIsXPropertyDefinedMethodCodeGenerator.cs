/*
 * Specializes the IsXPropertyDefined generator for the current user. The target table alias is
 * "user", and the target item type is always the User type read from the item type cache by a
 * fixed id, whatever the call's arguments. The x-properties, database and error lookup go only to
 * the base generator.
 */
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory;

/// <summary>
/// Checks the current user, whose row is aliased "user" and whose type is User.
/// </summary>
internal sealed class CurrentUserIsXPropertyDefinedMethodCodeGenerator : IsXPropertyDefinedMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentUser.IsXPropertyDefined", ConstantType.Instance);

    private const string UserItemTypeId = "45E899CD2859442982EB22BB2DF683E5"; // User item type id
    private readonly ICacheItemType _itemTypeCache;

    protected override string TargetTableAlias { get; } = "user";

    public CurrentUserIsXPropertyDefinedMethodCodeGenerator(
        ICacheItemType itemTypeCache,
        IXProperties xProperties,
        InnovatorDatabase database,
        IErrorLookup errorLookup) : base(xProperties, database, errorLookup)
    {
        _itemTypeCache = itemTypeCache;
    }

    /// <summary>
    /// The expression and context are not consulted, so every call resolves to the same User item
    /// type.
    /// </summary>
    protected override ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context)
    {
        return _itemTypeCache.GetItemType(CriteriaType.Id, UserItemTypeId);
    }
}
