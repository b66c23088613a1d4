/*
 * Base for the POST and PATCH body rules. Validate requires a parsed JSON object, resolves the
 * schema type named by the OData path, then walks the body with ValidateObjectProperties. For each
 * object it runs the subclass's action check and then its required-property check. Next, for every
 * property, it runs a sort_order null check and then the subclass's per-property check. Subclasses
 * report problems by throwing the nested ValidationException, which Validate catches, logs and
 * turns into a failed result carrying its violation; other exceptions are not caught.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// JSON body rule validation base class.
    /// Used for POST and PATCH methods.
    /// </summary>
    internal abstract class JsonBodyShouldCorrespondSchemaDefinitionRule : IValidationRule
    {
        protected abstract void ValidateRequiredProperties(ValidationContext context, JsonElement currentElementToValidate, TypeDefinition schemaType);

        protected abstract void ValidateJsonProperty(ValidationContext context, JsonProperty jsonProperty, TypeDefinition type);
        
        protected abstract void ValidateItemPropertyAction(TypeDefinition type, string typeName);

        public ValidationResult Validate(ValidationContext context)
        {
            if (!context.TryGetRootBodyElement(out JsonElement bodyRootElement))
            {
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }
            
            if (bodyRootElement.ValueKind != JsonValueKind.Object)
            {
                context.Logger.LogError("JSON object is expected as the request body root.");
                return new FailedValidationResult(ValidationViolation.InvalidJsonBody);
            }

            try
            {
                // The type is taken from the path, not from the body.
                string schemaTypeName = GetRootNodeTypeName(context.ODataPath);

                ValidateObjectProperties(context, schemaTypeName);
            }
            catch (ValidationException validationException)
            {
                context.Logger.LogError(validationException, "JSON body validation failed.");
                return new FailedValidationResult(validationException.Violation);
            }
            
            return new SuccessfulValidationResult();
        }

        /// <summary>
        /// Reads the root through GetBodyAsJsonDocument, which returns the same cached document
        /// already checked in Validate.
        /// </summary>
        protected void ValidateObjectProperties(ValidationContext context, string schemaTypeName)
            => ValidateObjectProperties(context, context.GetBodyAsJsonDocument().RootElement, schemaTypeName);


        protected void ValidateObjectProperties(ValidationContext context, JsonElement currentElementToValidate, string schemaTypeName)
        {
            // Looked up by name on each call, so nested objects recurse with their own type name.
            TypeDefinition schemaType = context.SchemaDefinition.Types[schemaTypeName];
            
            // Runs against the original definition, because the copy built next carries only
            // Relationships and Properties.
            ValidateItemPropertyAction(schemaType, schemaTypeName);

            // Fresh dictionaries copied from the schema entry, so the checks below work on their
            // own copies rather than on the shared schema.
            schemaType = new TypeDefinition
            {
                Relationships = new Dictionary<string, RelationshipDefinition>(schemaType.Relationships),
                Properties = new Dictionary<string, PropertyDefinition>(schemaType.Properties)
            };
            
            // Required properties are checked before the per-property loop, so a missing required
            // property is reported ahead of an unknown one.
            ValidateRequiredProperties(context, currentElementToValidate, schemaType);

            foreach (var jsonProperty in currentElementToValidate.EnumerateObject())
            {
                // sort_order is checked in every object at every level before the subclass sees
                // it, and a null value fails as a missing system property.
                if (PropertyHelper.IsSortOrderProperty(jsonProperty.Name))
                {
                    if (jsonProperty.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
                    {
                        throw new ValidationException(ValidationViolation.MissingSystemProperty, "sort_order");
                    }
                }

                ValidateJsonProperty(context, jsonProperty, schemaType);
            }
        }
        
        private static string GetRootNodeTypeName(ODataPath odataPath)
        {
            // The checks run in order: a collection element gives its element type, an
            // entity-typed segment gives its type name, and anything else falls back to the
            // segment identifier.
            if (ODataPathSegmentValidationHelper.IsCollectionElement(odataPath.LastSegment, out var collectionElementType))
            {
                return ((Microsoft.OData.Edm.EdmEntityType)collectionElementType.ElementType.Definition).Name;
            }
            
            if (odataPath.LastSegment.EdmType is Microsoft.OData.Edm.EdmEntityType edmEntityType)
            {
                return edmEntityType.Name;
            }
            
            return odataPath.LastSegment.Identifier;
        }
        
        /// <summary>
        /// Carries the violation so Validate can report it; the message reaches only the log.
        /// </summary>
        protected class ValidationException : Exception
        {
            public ValidationViolation Violation { get; }

            public ValidationException(ValidationViolation violation, string message) : base(message)
                => Violation = violation;
        }
    }
}
