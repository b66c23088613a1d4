/*
 * Mediator request carrying an XmlDocument and a root WhereUsedItem; being a non-generic IAction,
 * it declares no result type.
 */
using Aras.Mediator;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.Helpers
{
	public sealed record WriteResultToResponse(
		System.Xml.XmlDocument ResponseDom,
		WhereUsedItem Root
	) : IAction;
}
