/*
 * Fails a DELETE whose last segment is a reference link when the owning entity type forbids null
 * for that navigation property, giving AttemptingToDeleteRequiredProperty; every other path
 * passes.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class IsRequiredPropertyForHttpMethodDelete : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			if (
				context.ODataPath.LastSegment is NavigationPropertyLinkSegment navigationPropertyLinkSegment
				&& RequiredPropertiesValidator.IsNullForbidden(context, context.ODataPath.SecondLast().EdmType as EdmEntityType,
					navigationPropertyLinkSegment.NavigationProperty.Name))
			{
				return new FailedValidationResult(ValidationViolation.AttemptingToDeleteRequiredProperty);
			}

			return new SuccessfulValidationResult();
		}
	}
}
