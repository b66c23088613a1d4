/*
 * Specialises the extended-property check for the current item. The target item type comes
 * directly from the generator context, and the SQL targets the item table alias, while the base
 * generator receives the extended properties, database and error lookup.
 */
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class CurrentItemIsXPropertyDefinedMethodCodeGenerator : IsXPropertyDefinedMethodCodeGenerator
{
    public static MethodDefinition Definition { get; } =
        new MethodDefinition("MacPolicy.CurrentItem.IsXPropertyDefined", ConstantType.Instance);

    protected override string TargetTableAlias { get; } = "item";

    public CurrentItemIsXPropertyDefinedMethodCodeGenerator(
        IXProperties xProperties,
        InnovatorDatabase database,
        IErrorLookup errorLookup) : base(xProperties, database, errorLookup)
    {
    }

    protected override ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context)
    {
        return context.ItemTypeInfo;
    }
}
