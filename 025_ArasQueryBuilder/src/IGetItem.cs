/*
 * Runs a get for a query item under a condition, returning XML, or a join result under an extra
 * external restriction.
 */
using System.Xml;

#nullable enable
namespace Aras.QueryBuilder
{
	internal interface IGetItem
	{
		XmlDocument Execute(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration);

		JoinInfo ExecuteJoinQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction);
	}
}
