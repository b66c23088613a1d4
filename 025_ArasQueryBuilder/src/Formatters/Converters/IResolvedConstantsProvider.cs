/*
 * Parse must run on the root query item before GetResolvedConstants looks up constants by ref id.
 */
using System.Collections.Generic;

#nullable enable
namespace Aras.QueryBuilder.Formatters.Converters
{
	internal interface IResolvedConstantsProvider
	{
		List<string> GetResolvedConstants(string queryItemRefId);
		void Parse(QueryItem rootQueryItem);
	}
}
