/*
 * Checks the implementation query of a derived relationship used for item attribute definitions
 * and returns localized reasons why it is invalid, or an empty list. Two checks run: whether the
 * configured query depth limit is a positive integer, and whether the query's chain of references
 * fits within that limit. The limit is read and parsed once per instance, on first use, and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class ItemAttributeDefinitionDrImplementationQueryValidator : IItemAttributeDefinitionDrImplementationQueryValidator
	{
		private readonly IAttrDefinitionQueryDepthLimitProvider _queryDepthLimitProvider;
		private readonly IErrorLookup _errorLookup;
		private readonly ICacheItemType _cacheItemType;
		/// <summary>
		/// Stays null until the first read of QueryDepthLimit fills it.
		/// </summary>
		private QueryDepthLimitValue _queryDepthLimit;

		private QueryDepthLimitValue QueryDepthLimit => _queryDepthLimit ?? (_queryDepthLimit = GetQueryDepthLimit());

		public ItemAttributeDefinitionDrImplementationQueryValidator(IAttrDefinitionQueryDepthLimitProvider queryDepthLimitProvider,
			IErrorLookup errorLookup, ICacheItemType cacheItemType)
		{
			_queryDepthLimitProvider = queryDepthLimitProvider;
			_errorLookup = errorLookup;
			_cacheItemType = cacheItemType;
		}

		public IReadOnlyCollection<string> Validate(QueryDefinition queryDefinition)
		{
			return IsQueryDepthLimitVariableValid(queryDefinition).Concat(
				DoesImplementationQueryContainAllowedNumberOfJoins(queryDefinition)).ToList(); // ToList is needed for explicit evaluation in method body
		}

		private IEnumerable<string> IsQueryDepthLimitVariableValid(QueryDefinition queryDefinition)
		{
			var invalidationReasons = new List<string>(1);
			if (!QueryDepthLimit.IsValid)
			{
				// The reason names the item type of the root query item, found by its id in the
				// item type cache.
				var reason = _errorLookup.Lookup("ac_AttrDefinitionDrQueryInvalid", GetItemTypeNameByQuery(queryDefinition), QueryDepthLimit.ErrorMessage);
				invalidationReasons.Add(reason);
			}

			return invalidationReasons;
		}

		private IEnumerable<string> DoesImplementationQueryContainAllowedNumberOfJoins(QueryDefinition queryDefinition)
		{
			var invalidationReasons = new List<string>(1);
			// A null query or an invalid limit adds no reason here; an invalid limit is already
			// reported by the other check, so it appears only once.
			if (queryDefinition == null || !QueryDepthLimit.IsValid)
			{
				return invalidationReasons;
			}

			var actualJoinsCount = GetQueryJoinsCount(queryDefinition.QueryItem);
			// Example: with a limit of 2, the chain root→A→B→C has 3 references and adds a reason,
			// while root→A→B passes.
			if (actualJoinsCount > QueryDepthLimit.Value)
			{
				var reason =
					_errorLookup.Lookup("ac_AttrDefinitionDrQueryInvalid", GetItemTypeNameByQuery(queryDefinition),
						_errorLookup.Lookup("ac_AttrDefinitionDrQueryDepthExceeds", QueryDepthLimit.ActualValue.ToString()));
				invalidationReasons.Add(reason);
			}

			return invalidationReasons;
		}

		private string GetItemTypeNameByQuery(QueryDefinition queryDefinition)
		{
			return _cacheItemType.GetItemType(CriteriaType.Id, queryDefinition.QueryItem.ItemTypeId).Name;
		}

		private static int GetQueryJoinsCount(QueryItem queryItem)
		{
			// Counts references along a single chain. Each level may have zero or one outgoing
			// reference, so the total is the number of levels below the root.
			var outgoingReferencesCount = queryItem.OutgoingReferences.Count;
			ThrowIfOutgoingReferencesCountIsNotSupported(outgoingReferencesCount);
			var queryReference = queryItem.OutgoingReferences.SingleOrDefault();

			if (queryReference != null)
			{
				outgoingReferencesCount += GetQueryJoinsCount(queryReference.ChildQueryItem);
			}

			return outgoingReferencesCount;
		}

		private static void ThrowIfOutgoingReferencesCountIsNotSupported(int count)
		{
			// A branching query aborts Validate with an exception instead of producing a reason
			// string.
			if (count > 1)
			{
				throw new InvalidOperationException("Derived Relationship doesn't support QueryItems with several QueryReferences.");
			}
		}

		private QueryDepthLimitValue GetQueryDepthLimit()
		{
			var queryDepthLimit = _queryDepthLimitProvider.GetQueryDepthLimit();
			var isQueryDepthLimitValid = true;
			string queryDepthLimitErrorMessage = null;
			var queryDepthLimitConvertedToInt = 0;
			// A null, non-numeric, zero or negative setting marks the limit invalid. For example,
			// '0' and 'abc' fail, and '5' gives Value 5.
			if (!int.TryParse(queryDepthLimit, out queryDepthLimitConvertedToInt) || queryDepthLimitConvertedToInt <= 0)
			{
				isQueryDepthLimitValid = false;
				queryDepthLimitErrorMessage = _errorLookup.Lookup("ac_QueryDepthInvalid", queryDepthLimit);
			}

			return new QueryDepthLimitValue(queryDepthLimit, queryDepthLimitConvertedToInt, isQueryDepthLimitValid, queryDepthLimitErrorMessage);
		}

		/// <summary>
		/// ActualValue keeps the raw setting text for messages. Value is 0 whenever parsing failed.
		/// </summary>
		private class QueryDepthLimitValue
		{
			public QueryDepthLimitValue(string actualValue, int value, bool isValid, string errorMessage)
			{
				ActualValue = actualValue;
				Value = value;
				IsValid = isValid;
				ErrorMessage = errorMessage;
			}

			public string ActualValue { get; }
			public int Value { get; }
			public bool IsValid { get; }
			public string ErrorMessage { get; }
		}
	}
}
