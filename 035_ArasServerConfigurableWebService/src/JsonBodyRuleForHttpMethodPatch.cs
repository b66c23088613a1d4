/*
 * Checks PATCH bodies against the schema type of the target. Each top-level property must be a
 * scalar that exists on the type, and required properties may be left out but not sent as null. It
 * plugs into the base rule's walk through three overrides. Because objects and arrays are refused,
 * the walk never goes below the root object.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that no read only properties are modified by the PATCH request.
    /// </summary>
    internal class JsonBodyRuleForHttpMethodPatch : JsonBodyShouldCorrespondSchemaDefinitionRule
    {
        /// <summary>
        /// Left empty, so PATCH runs no per-type action check during the walk.
        /// </summary>
        protected override void ValidateItemPropertyAction(TypeDefinition type, string typeName)
        {
        }
        protected override void ValidateRequiredProperties(ValidationContext context, JsonElement currentElementToValidate,
            TypeDefinition schemaType)
        {
            // Names of required properties, spelled as the schema dictionary keys them.
            var requiredProps = schemaType.Properties
                .Where(prop => prop.Value.IsRequired)
                .Select(prop => prop.Key)
                .ToHashSet();

            // With nothing required there is nothing to check, so the body is not enumerated.
            if (requiredProps.Count == 0)
            {
                return;
            }
            
            foreach (var jsonProperty in currentElementToValidate.EnumerateObject())
            {
                string cwsPropName = jsonProperty.Name.Split('@')[0];
                
                // Unlike POST, an absent required property passes; only one that is present with a
                // null value fails.
                if (requiredProps.Contains(cwsPropName) && 
                    jsonProperty.Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                {
                    throw new ValidationException(ValidationViolation.MissingRequiredProperty,
                        $"Required property \"{jsonProperty.Name}\" should have a valid value.");
                }
            }
        }

        protected override void ValidateJsonProperty(ValidationContext context, JsonProperty jsonProperty, TypeDefinition type)
        {
            // Nested objects and arrays are rejected before the name lookup, so even a known
            // relationship name fails here.
            if (jsonProperty.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
            {
                throw new ValidationException(ValidationViolation.ActionIsNotAllowedInJsonBody,
                    $"\"{jsonProperty.Name}\" Object or Array properties are not allowed for PATCH requests.");
            }
            
            string cwsPropName = jsonProperty.Name.Split('@')[0];

            if (!type.Properties.ContainsKey(cwsPropName))
            {
                throw new ValidationException(ValidationViolation.ForbiddenPropertyInJsonBody,
                    $"Property \"{jsonProperty.Name}\" is not found.");
            }
        }
    }
}
