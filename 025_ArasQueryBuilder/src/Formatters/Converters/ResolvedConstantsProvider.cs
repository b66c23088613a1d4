using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Aras.QueryBuilder.Formatters.Converters
{
	internal class ResolvedConstantsProvider: IResolvedConstantsProvider
	{
#if NET35
		private readonly Dictionary<string, List<string>> _constantsByRefId = new Dictionary<string, List<string>>();
#else
		private readonly Dictionary<string, List<string>> _constantsByRefId = new();
#endif
		
		public void Parse(QueryItem rootQueryItem)
		{
			ProcessQueryItem(rootQueryItem, new HashSet<string>());
		}

		private void ProcessQueryItem(QueryItem queryItem, HashSet<string> startedToProcessRefIds)
		{
			if (startedToProcessRefIds.Contains(queryItem.RefId))
			{
				return;
			}

			startedToProcessRefIds.Add(queryItem.RefId);

			List<string> resolvedConstants = QueryItemWithDescendantsConverter.CalculateConstants(queryItem);
			_constantsByRefId[queryItem.RefId] = resolvedConstants.Distinct().ToList();

			foreach (QueryReference outgoingReference in queryItem.OutgoingReferences)
			{
				ProcessQueryItem(outgoingReference.ChildQueryItem, startedToProcessRefIds);
			}
		}

		public List<string> GetResolvedConstants(string queryItemRefId)
		{
			return _constantsByRefId[queryItemRefId];
		}
	}
}
