/*
 * DELETE may only address one entity by key or a reference link; any other last path segment
 * yields BadRequest.
 */
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class ODataPathRuleForHttpMethodDelete : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			if (!(context.ODataPath.LastSegment is KeySegment) && !(context.ODataPath.LastSegment is NavigationPropertyLinkSegment))
			{
				return new FailedValidationResult(ValidationViolation.BadRequest);
			}

			return new SuccessfulValidationResult();
		}
	}
}
