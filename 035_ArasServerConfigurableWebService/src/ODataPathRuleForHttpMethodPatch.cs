using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that the last item segment is CWS item ID for PATCH method.
    /// </summary>
    internal class ODataPathRuleForHttpMethodPatch : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // PATCH must address one item, either by key or as a single navigation-property item.
            if (context.ODataPath.LastSegment is not KeySegment &&
                !ODataPathSegmentValidationHelper.IsNavigationPropertyItem(context.ODataPath.LastSegment))
            {
                return new FailedValidationResult(ValidationViolation.BadRequest);
            }
            
            return new SuccessfulValidationResult();
        }
    }
}
