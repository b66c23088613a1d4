/*
 * Fails a GET whose $orderby names the same property twice through the same source, returning
 * OrderByClauseContainsDuplicates.
 */
using System.Collections.Generic;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class SystemQueryOptionsRuleForHttpMethodGet : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			if (!HasOrderByPropertyDuplication(context.ODataUri.OrderBy))
			{
				return new SuccessfulValidationResult();
			}

			return new FailedValidationResult(ValidationViolation.OrderByClauseContainsDuplicates);
		}

		/// <summary>
		/// Walks the ThenBy chain, grouping property names by source: the navigation property name
		/// or the range variable name. Example: name, owner/name, name returns true at the third
		/// item, while name, owner/name passes.
		/// </summary>
		private static bool HasOrderByPropertyDuplication(OrderByClause orderBy)
		{
			var orderByValidatedPropertyMap = new Dictionary<string, HashSet<string>>();

			// A null clause, meaning no $orderby, returns false at once.
			while (orderBy != null)
			{
				// Each order-by item is expected to be a plain property access; the cast throws
				// for any other expression.
				var singlePropertyNode = (SingleValuePropertyAccessNode)orderBy.Expression;
				string propertyName = singlePropertyNode.Property.Name;
				string navigationPropertyName = GetNavigationPropertyName(singlePropertyNode.Source);

				if (orderByValidatedPropertyMap.TryGetValue(navigationPropertyName, out var navigationProperties))
				{
					if (navigationProperties.Contains(propertyName))
					{
						return true;
					}

					navigationProperties.Add(propertyName);
				}
				else
				{
					orderByValidatedPropertyMap.Add(navigationPropertyName, new HashSet<string> { propertyName });
				}

				orderBy = orderBy.ThenBy;
			}

			return false;
		}

		private static string GetNavigationPropertyName(SingleValueNode source)
		{
			// Any source other than a single navigation or the range variable throws
			// NotImplementedException.
			return source.Kind switch
			{
				QueryNodeKind.SingleNavigationNode => (source as SingleNavigationNode).NavigationProperty.Name,
				QueryNodeKind.ResourceRangeVariableReference => (source as ResourceRangeVariableReferenceNode).Name,
				_ => throw new System.NotImplementedException(),
			};
		}
	}
}
