/*
 * Fetches a qry_QueryDefinition item by ID through the IOM API with levels set to 1, and returns
 * whatever apply produces without inspecting it.
 */
using System;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.DerivedRelationships;

internal class FindQueryDefinitionByIdQuery : IQuery<FindQueryDefinitionByIdQueryContext, Item>
{
	private readonly Innovator _innovator;

	public FindQueryDefinitionByIdQuery(Innovator innovator)
	{
		_innovator = innovator;
	}

	public Item? Ask(FindQueryDefinitionByIdQueryContext context)
	{
		if (context == null)
		{
			// A null context throws before any request is built.
			throw new ArgumentNullException(nameof(context));
		}

		return FetchQueryDefinitionItem(context.QueryDefinitionId);
	}

	private Item? FetchQueryDefinitionItem(string queryDefinitionId)
	{
		Item queryDefinitionItem = _innovator.newItem("qry_QueryDefinition", "get");
		queryDefinitionItem.setID(queryDefinitionId);
		queryDefinitionItem.setAttribute("levels", "1");

		return queryDefinitionItem.apply();
	}
}
