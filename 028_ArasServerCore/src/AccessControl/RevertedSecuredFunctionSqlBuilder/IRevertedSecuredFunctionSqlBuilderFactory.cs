/*
 * Creates the reverted secured function SQL builder for one item type.
 */
namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder
{
    internal interface IRevertedSecuredFunctionSqlBuilderFactory
    {
        IRevertedSecuredFunctionSqlBuilder Create(ItemTypeInfo itemType);
    }
}
