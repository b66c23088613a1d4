using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that the last item segment is CWS item ID for POST method.
    /// </summary>
    internal class ODataPathRuleForHttpMethodPost : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // POST creates an item, so the path must end at an entity set or a collection.
            if (context.ODataPath.LastSegment is not EntitySetSegment &&
                !ODataPathSegmentValidationHelper.IsCollectionElement(context.ODataPath.LastSegment))
            {
                return new FailedValidationResult(ValidationViolation.BadRequest);
            }

            return new SuccessfulValidationResult();
        }
    }
}
