using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that the last URI segment is property for PUT method.
    /// </summary>
    internal class ODataPathRuleForHttpMethodPut : IValidationRule
    {
        /// <summary>
        /// PUT method request should target a property, a property value or a navigation property link.
        /// This rule validates that.
        /// </summary>
        public ValidationResult Validate(ValidationContext context)
        {
            // PUT targets a property, a navigation link, or Property/$value. $value after anything
            // else is rejected.
            if (context.ODataPath.LastSegment is not PropertySegment &&
                !ODataPathSegmentValidationHelper.IsNavigationPropertyLinkItem(context.ODataPath.LastSegment))
            {
                if (context.ODataPath.LastSegment is not ValueSegment || context.ODataPath.SecondLast() is not PropertySegment)
                {
                    return new FailedValidationResult(ValidationViolation.BadRequest);
                }
            }
            
            return new SuccessfulValidationResult();
        }
    }
}
