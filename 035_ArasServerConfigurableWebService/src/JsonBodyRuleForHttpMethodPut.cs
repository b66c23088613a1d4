/*
 * Validates PUT bodies for three kinds of target, chosen by the last OData path segment: a
 * property's raw $value, a property, or a navigation property link. Raw values are checked as
 * text. The other two targets require a JSON object with exactly one scalar property, whose name
 * is fixed by the target ("value" or "@odata.id"). Clearing a value is refused for required
 * non-string properties and for sort_order: sort_order is reported as a missing system property
 * and the others as an invalid body. Each failure is logged through the context's logger, and any
 * other last segment gives BadRequest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure there is valid JSON in the request body with one property only.
    /// </summary>
    internal class JsonBodyRuleForHttpMethodPut : IValidationRule
    {
        /// <summary>
        /// Log text shared by the $value and property branches when sort_order would be cleared.
        /// </summary>
        private const string NullOrEmptySortOrder =
            "System property \"sort_order\" can not be null or empty. It's restricted trying to set null or empty \"sort_order\" value.";
        
        public ValidationResult Validate(ValidationContext context)
        {
            ValidationResult httpMethodPutJsonRuleResult;

            // Only the last segment picks the branch; each branch then reads the earlier segments
            // it needs at fixed offsets from the end.
            switch (context.ODataPath.Last())
            {
                case ValueSegment:
                    httpMethodPutJsonRuleResult = ValidateRequestWithLastValueSegment(context);
                    break;
                
                case PropertySegment:
                    httpMethodPutJsonRuleResult = ValidateRequestWithLastPropertySegment(context);
                    break;
                
                case NavigationPropertyLinkSegment:
                    httpMethodPutJsonRuleResult = ValidateRequestWithLastNavigationPropertyLinkSegment(context);
                    break;
                
                default:
                    httpMethodPutJsonRuleResult = new FailedValidationResult(ValidationViolation.BadRequest);
                    break;
            }

            return httpMethodPutJsonRuleResult;
        }

        private static ValidationResult ValidateRequestWithLastValueSegment(ValidationContext context)
        {
            // For a path like Parts(id)/name/$value, the second-last segment is the property and
            // the third-last is the entity whose type names the schema entry.
            var lastPropertyName = context.ODataPath.SecondLast().Identifier;
            var itemTypeName = (context.ODataPath.ThirdLast().EdmType as Microsoft.OData.Edm.EdmEntityType).Name;
            var typeDef = context.SchemaDefinition.Types[itemTypeName];
            var property = typeDef.Properties[lastPropertyName];
            bool isSortOrderProperty = PropertyHelper.IsSortOrderProperty(lastPropertyName);

            // when setting empty/null we should check following cases:
            // pass sort_order, non-string/yes/no property and edited with empty string
            if ((property.IsRequired || isSortOrderProperty) && !PropertyHelper.IsStringProperty(lastPropertyName, typeDef))
            {
                // The raw body text is used here, not parsed JSON, since a $value request carries
                // the bare value.
                var requestBody = context.RequestData.Body;

                // Blank text and the words undefined or null (after trimming) all count as
                // clearing. A body of " null " on a required Integer fails with InvalidJsonBody,
                // while on a required string property it passes, because the outer condition
                // excludes string properties.
                if (string.IsNullOrWhiteSpace(requestBody) || requestBody.Trim() == "undefined" || requestBody.Trim() == "null")
                {
                    if (isSortOrderProperty)
                    {
                        context.Logger.LogError(NullOrEmptySortOrder);
                        return new FailedValidationResult(ValidationViolation.MissingSystemProperty);
                    }
                    else
                    {
                        context.Logger.LogError($"Property \"{lastPropertyName}\" has invalid value.");
                        return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
                    }
                }
            }

            return new SuccessfulValidationResult();
        }

        private static ValidationResult ValidateRequestWithLastPropertySegment(ValidationContext context)
        {
            // A body that doesn't parse ends the check here, before the shape check.
            if (!context.TryGetRootBodyElement(out JsonElement jsonRoot))
            {
                context.Logger.LogError("Invalid JSON object in request body.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            if (!IsJsonRootCorrect(jsonRoot, context))
            {
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            // First cannot fail here, because IsJsonRootCorrect has just confirmed there is
            // exactly one property.
            var property = jsonRoot.EnumerateObject().First();

            // {"value": "abc"} goes on to the null check, while {"val": "abc"} is rejected.
            if (property.Name != "value")
            {
                context.Logger.LogError("Property name is invalid.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            // when delete a value(null-empty-undefined)
            // required string property cannot delete
            // sort_order cannot delete
            // non-string property cannot delete
            if (property.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                // Here the property is the last segment and its entity the second-last, one
                // position later than in the $value branch.
                string lastPropertyName = context.ODataPath.Last().Identifier;
                string itemTypeName = (context.ODataPath.SecondLast().EdmType as Microsoft.OData.Edm.EdmEntityType).Name;
                var typeDef = context.SchemaDefinition.Types[itemTypeName];
                var required = typeDef.Properties[lastPropertyName].IsRequired;
                
                // A string property can be cleared unless it is required; the sort_order and
                // non-string rules below apply only to non-string properties.
                if (PropertyHelper.IsStringProperty(lastPropertyName, typeDef))
                {
                    if (required)
                    {
                        context.Logger.LogError($"Required property \"{lastPropertyName}\" has invalid value.");
                        return new FailedValidationResult(ValidationViolation.MissingRequiredProperty);
                    }

                    return new SuccessfulValidationResult();
                }

                // Matched ignoring case, so "Sort_Order" is caught too.
                if (lastPropertyName.Equals("sort_order", System.StringComparison.OrdinalIgnoreCase))
                {
                    context.Logger.LogError(NullOrEmptySortOrder);
                    return new FailedValidationResult(ValidationViolation.MissingSystemProperty);
                }

                // Any other non-string property rejects a null value, whether or not it is
                // required.
                context.Logger.LogError($"Property \"{lastPropertyName}\" has invalid value.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            return new SuccessfulValidationResult();
        }

        private static ValidationResult ValidateRequestWithLastNavigationPropertyLinkSegment(ValidationContext context)
        {
            if (!context.TryGetRootBodyElement(out JsonElement jsonRoot))
            {
                context.Logger.LogError("Invalid JSON object in request body.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            if (!IsJsonRootCorrect(jsonRoot, context))
            {
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            // As in the property branch, exactly one property exists at this point.
            var property = jsonRoot.EnumerateObject().First();

            // A link body must name its target under the key "@odata.id"; any other single key is
            // rejected.
            if (property.Name != "@odata.id")
            {
                context.Logger.LogError("Property name is invalid.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }
            
            if (property.Value.ValueKind == JsonValueKind.Null)
            {
                throw new System.NotImplementedException($"Null @odata.id value is not implemented.");
            }

            return new SuccessfulValidationResult();
        }
        
        /// <summary>
        /// Shape check shared by the property and link branches. It logs the specific reason and
        /// returns false, and the caller maps that to InvalidJsonBody.
        /// </summary>
        private static bool IsJsonRootCorrect(JsonElement jsonRoot, ValidationContext context)
        {
            if (jsonRoot.ValueKind != JsonValueKind.Object)
            {
                context.Logger.LogError("Request body root is not JSON object.");
                return false;
            }

            // The properties are collected once, so the count and the single element come from the
            // same enumeration.
            var propertyList = new List<JsonProperty>(jsonRoot.EnumerateObject());

            if (propertyList.Count == 0)
            {
                context.Logger.LogError("Request body is empty JSON object.");
                return false;
            }

            // {"value": 1, "extra": 2} fails here.
            if (propertyList.Count > 1)
            {
                context.Logger.LogError("Request body is JSON object with more than one property.");
                return false;
            }

            var onlyProperty = propertyList.First();

            // Only depth one is accepted: {"value": [1]} or {"value": {}} fails, while null,
            // strings, numbers and booleans pass.
            if (onlyProperty.Value.ValueKind == JsonValueKind.Array || onlyProperty.Value.ValueKind == JsonValueKind.Object)
            {
                context.Logger.LogError("Request body is JSON object with a maximum depth more than 1.");
                return false;
            }
            
            return true;
        }
    }
}
