/*
 * Fails a DELETE request with MethodIsNotAllowed unless the item type's allowed actions for the
 * OData path exist and include "delete"; a null list counts as a failure.
 */
using System.Collections.Generic;

namespace Aras.Server.ConfigurableWebServices
{
	internal class AllowedActionsRuleForHttpMethodDelete : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			IList<string> allowedActions = ItemTypeAllowedActionsProvider.GetAllowedActionsList(context.ODataPath, context.SchemaDefinition);

			if (allowedActions == null || !allowedActions.Contains("delete"))
			{
				return new FailedValidationResult(ValidationViolation.MethodIsNotAllowed);
			}

			return new SuccessfulValidationResult();
		}
	}
}
