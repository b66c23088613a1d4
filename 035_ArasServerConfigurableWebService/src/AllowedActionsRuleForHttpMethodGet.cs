/*
 * Rejects a GET on a bare entity set, meaning a path of exactly one EntitySetSegment, when the
 * item type's allowed actions lack "getlist"; every other GET path passes this rule.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class AllowedActionsRuleForHttpMethodGet : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			// Longer paths, such as a key, property or navigation, are not checked for getlist
			// here.
			if (context.ODataPath.Count == 1)
			{
				var entitySetSegment = context.ODataPath.First() as EntitySetSegment;

				if (entitySetSegment != null)
				{
					IList<string> allowedActions = ItemTypeAllowedActionsProvider.GetActionsForEntitySetSegment(entitySetSegment, context.SchemaDefinition);

					if (!allowedActions.Contains("getlist"))
					{
						return new FailedValidationResult(ValidationViolation.MethodIsNotAllowed);
					}
				}
			}

			return new SuccessfulValidationResult();
		}
	}
}
