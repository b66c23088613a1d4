/*
 * Fails any request whose OData path passes through a navigation property named config_id, matched
 * ignoring case. It logs the full path and returns AttemptingToUpdateSystemUnchangeableProperty.
 * Segments of other kinds with that name pass.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.OData.UriParser;
using Microsoft.AspNetCore.OData.Routing;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to check that a query does not try to change the restricted CWS "config_id" property.
    /// </summary>
    internal class PathRuleToCheckForUpdatingUnchangeableProperty : IValidationRule
    {
        public ValidationResult Validate(ValidationContext context)
        {
            // Every segment is scanned, not just the last, so config_id in the middle of a path
            // still fails.
            foreach (var segment in context.ODataPath)
            {
                if (segment is NavigationPropertySegment && string.Equals(segment.Identifier, "config_id", StringComparison.OrdinalIgnoreCase))
                {
                    context.Logger.LogError("Validation of a query failed. This query tries to update unchangeable system property 'config_id'. Query: " + context.ODataPath.GetPathString() + ".");
                    return new FailedValidationResult(ValidationViolation.AttemptingToUpdateSystemUnchangeableProperty);
                }
            }

            return new SuccessfulValidationResult();
        }
    }
}
