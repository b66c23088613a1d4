/*
 * Checks POST bodies, which may create an item together with nested items. Each object is matched
 * against its schema type: its "add" action must be allowed, every required property must be
 * present and non-null, and unknown names are rejected. Object values recurse through the base
 * class's ValidateObjectProperties with the property's type, and arrays recurse per element with
 * the relationship's type, so the checks repeat at every level. The first problem found is thrown
 * as ValidationException, which the base Validate turns into a failed result.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// Validation rule to ensure that no read only properties are specified in POST JSON body.
    /// </summary>
    internal class JsonBodyRuleForHttpMethodPost : JsonBodyShouldCorrespondSchemaDefinitionRule
    {
        /// <summary>
        /// Runs for the root and for every nested object, so one nested type lacking "add" fails
        /// the whole request. A null Actions list counts as not allowed.
        /// </summary>
        protected override void ValidateItemPropertyAction(TypeDefinition type, string typeName)
        {
            if (type.Actions == null || !type.Actions.Contains("add"))
            {
                throw new ValidationException(
                    ValidationViolation.ActionIsNotAllowedInJsonBody,
                    $"Action \"add\" is not allowed for type \"{typeName}\".");
            }
        }

        protected override void ValidateRequiredProperties(ValidationContext context, JsonElement currentElementToValidate,
            TypeDefinition schemaType)
        {
            var requiredProps = schemaType.Properties
                .Where(prop => prop.Value.IsRequired)
                .Select(prop => prop.Key)
                .ToHashSet();

            // A separate copy that shrinks as body properties are seen; whatever is left at the
            // end was never sent.
            var requiredPropsLeft = requiredProps.ToHashSet();
            
            foreach (var jsonProperty in currentElementToValidate.EnumerateObject())
            {
                string cwsPropName = jsonProperty.Name.Split('@')[0];
                
                // Removal happens for every property, so a name sent only with an '@' suffix also
                // counts as present.
                requiredPropsLeft.Remove(cwsPropName);
                
                if (requiredProps.Contains(cwsPropName) && 
                    jsonProperty.Value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                {
                    throw new ValidationException(ValidationViolation.MissingRequiredProperty,
                        $"Required property \"{jsonProperty.Name}\" should have a valid value.");
                }
            }

            // With required {name, number} and body {"name":"A"}, {number} is left, giving "Some
            // required properties are missing: number".
            if (requiredPropsLeft.Count != 0)
            {
                throw new ValidationException(ValidationViolation.MissingRequiredProperty,
                    $"Some required properties are missing: {string.Join(", ", requiredPropsLeft)}");
            }
        }

        protected override void ValidateJsonProperty(ValidationContext context, JsonProperty jsonProperty, TypeDefinition type)
        {
            switch (jsonProperty.Value.ValueKind)
            {
                case JsonValueKind.Object:
                    // Object values are looked up under the full name, without stripping an '@'
                    // suffix, and then recurse into that property's own type.
                    if (!type.Properties.TryGetValue(jsonProperty.Name, out PropertyDefinition subTypeName))
                    {
                        throw new ValidationException(ValidationViolation.ForbiddenPropertyInJsonBody,
                            $"Property \"{jsonProperty.Name}\" is not found.");
                    }

                    ValidateObjectProperties(context, jsonProperty.Value, subTypeName.Type);
                    break;

                case JsonValueKind.Array:
                    // Arrays are looked up in Relationships rather than Properties.
                    ValidateJsonArray(context, type, jsonProperty);
                    break;
                
                default:
                    // A scalar only needs its name, cut at the first '@', to exist among the
                    // type's properties.
                    string cwsPropName = jsonProperty.Name.Split('@')[0];

                    if (!type.Properties.ContainsKey(cwsPropName))
                    {
                        throw new ValidationException(ValidationViolation.ForbiddenPropertyInJsonBody,
                            $"Property \"{jsonProperty.Name}\" is not found.");
                    }

                    break;
            }
        }

        private void ValidateJsonArray(ValidationContext context, TypeDefinition type, JsonProperty jsonProperty)
        {
            if (!type.Relationships.TryGetValue(jsonProperty.Name, out RelationshipDefinition propType))
            {
                throw new ValidationException(ValidationViolation.ForbiddenPropertyInJsonBody,
                    $"Property \"{jsonProperty.Name}\" is not found.");
            }

            // An empty array passes without validating anything.
            foreach (var jsonElement in jsonProperty.Value.EnumerateArray())
            {
                ValidateObjectProperties(context, jsonElement, propType.Type);
            }
        }
    }
}
