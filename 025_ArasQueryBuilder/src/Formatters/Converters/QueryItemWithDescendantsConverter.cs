using System.Collections.Generic;

#nullable enable
namespace Aras.QueryBuilder.Formatters.Converters
{
	internal static class QueryItemWithDescendantsConverter
	{
		internal static List<string> CalculateConstants(QueryItem queryItem)
		{
#if NET35
			List<string> result = new List<string>();
			HashSet<string> startedToProcessRefIds = new HashSet<string>();
#else
			List<string> result = [];
			HashSet<string> startedToProcessRefIds = [];
#endif

			foreach (QueryReference queryReference in queryItem.OutgoingReferences)
			{
				List<string> constantsForDescendant = GetConstantsForQueryReference(queryReference, startedToProcessRefIds);
				result.AddRange(constantsForDescendant);
			}

			return result;
		}

		private static List<string> GetConstantsForQueryItem(QueryItem queryItem, HashSet<string> startedToProcessRefIds)
		{
			if (startedToProcessRefIds.Contains(queryItem.RefId))
			{
#if NET35
				return new List<string>();
#else
				return [];
#endif
			}

			startedToProcessRefIds.Add(queryItem.RefId);
			
			List<string> result = ConditionConverter.GetConstants(queryItem.Condition);

			foreach (FetchOffsetConfiguration executionPathConfiguration in queryItem.FetchOffsetConfiguration)
			{
				if (!string.IsNullOrEmpty(executionPathConfiguration.ExecutionPath))
				{
					List<string> constantsInFetchOffsetConfiguration = PatternToListStringConverter.Convert(executionPathConfiguration.ExecutionPath);
					result.AddRange(constantsInFetchOffsetConfiguration);
				}
			}

			foreach (QueryReference queryReference in queryItem.OutgoingReferences)
			{
				List<string> constantsFromQueryReference = GetConstantsForQueryReference(queryReference, startedToProcessRefIds);
				result.AddRange(constantsFromQueryReference);
			}

			return result;
		}
		
		private static List<string> GetConstantsForQueryReference(QueryReference qr, HashSet<string> startedToProcessRefIds)
		{
			List<string> resultForQr = ConditionConverter.GetConstants(qr.Condition);
			List<string> forChildQueryItem = GetConstantsForQueryItem(qr.ChildQueryItem, startedToProcessRefIds);
			resultForQr.AddRange(forChildQueryItem);

			return resultForQr;
		}
	}
}
