/*
 * Rejects GET paths that end in $value or $ref where those segments don't fit: $value must follow
 * a property or an entity of type File, and $ref must not sit directly on an entity set or on a
 * keyed entity directly under one.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class ODataPathRuleForHttpMethodGet : IValidationRule
	{
		public ValidationResult Validate(ValidationContext context)
		{
			if (
				context.ODataPath.LastSegment is ValueSegment && IsIncorrectValueSegment(context.ODataPath)
				|| context.ODataPath.LastSegment is ReferenceSegment && IsIncorrectReference(context.ODataPath)
			)
			{
				return new FailedValidationResult(ValidationViolation.BadRequest);
			}

			return new SuccessfulValidationResult();
		}

		private static bool IsIncorrectValueSegment(ODataPath odataPath)
		{
			return !(odataPath.SecondLast() is PropertySegment) && (odataPath.SecondLast().EdmType as IEdmEntityType)?.Name != "File";
		}

		private static bool IsIncorrectReference(ODataPath odataPath)
		{
			// Example: Set/$ref and Set(key)/$ref fail, while Set(key)/Nav/$ref passes; && binds
			// tighter than ||.
			return odataPath.SecondLast() is EntitySetSegment || odataPath.SecondLast() is KeySegment && odataPath.ThirdLast() is EntitySetSegment;
		}
	}
}
