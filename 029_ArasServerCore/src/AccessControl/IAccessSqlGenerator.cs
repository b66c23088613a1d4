/*
 * Builds an AccessControlStatement for an item type from a contravariant, caller-chosen context
 * type.
 */
namespace Aras.Server.Core.AccessControl
{
    internal interface IAccessSqlGenerator<in TContext>
	{
        AccessControlStatement GenerateSql(ItemTypeInfo itemType, TContext context);
    }
}
