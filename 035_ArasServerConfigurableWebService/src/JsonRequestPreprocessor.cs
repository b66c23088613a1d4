/*
 * Rewrites the JSON body of POST requests so that collection properties named by their schema
 * alias are renamed to the ItemType of that collection's schema type.
 * ReplaceRelationshipsAliasesInBody parses the body and hands the root object and the context's
 * RootType to ReplaceRelationships. ReplaceRelationships recurses into nested objects and arrays,
 * passing the schema type of each node; bodies sent with other HTTP methods pass through as
 * received.
 */
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices
{
    internal class JsonRequestPreprocessor : IJsonRequestPreprocessor
    {
        public string ReplaceRelationshipsAliasesInBody(CwsProcessingContext processingContext)
        {
            var renewedBody = processingContext.Request.Body;

            // Only POST bodies are parsed; for any other method the original string is returned
            // without parsing it.
            if (Microsoft.AspNetCore.Http.HttpMethods.IsPost(processingContext.Request.HttpMethod))
            {
                var jsonObject = JObject.Parse(processingContext.Request.Body);
                ReplaceRelationships(jsonObject, processingContext.RootType!, processingContext.SchemaDefinition!);
                renewedBody = jsonObject.ToString();
            }

            return renewedBody;
        }

        private static void ReplaceRelationships(JObject jsonObject, TypeDefinition nodeType, SchemaDefinition schemaDefinition)
        {
            // Renames are collected here and applied after the loop, because replacing a property
            // while the object is being enumerated would break the enumeration.
            var relationshipsProperties = new Dictionary<JToken, string>();

            foreach (var (propertyName, property) in jsonObject)
            {
                // Example: if "Docs" is a collection whose schema type has ItemType "Document",
                // the pair (value of Docs, "Document") is recorded, and the property later becomes
                // "Document" holding the same value.
                if (nodeType.Collections.TryGetValue(propertyName, out var schemaCollection)) // collection or relationship
                {
                    var innovatorTypeName = schemaDefinition!.Types[schemaCollection.Type].ItemType;
                    relationshipsProperties.Add(property, innovatorTypeName);
                }

                if (property is JObject innerObject) // single navigation property
                {
                    // Precondition: an object-valued property must be declared in
                    // nodeType.Properties, otherwise this lookup throws.
                    var reference = schemaDefinition.Types[nodeType.Properties[propertyName].Type];
                    ReplaceRelationships(innerObject, reference, schemaDefinition);
                    continue;
                }

                if (property is JArray innerCollection) // expandded navigation or multi relationship
                {
                    var reference = schemaDefinition.Types[nodeType.Collections[propertyName].Type];

                    foreach (var item in innerCollection)
                    {
                        // Each array element must be a JSON object; the cast throws for primitive
                        // elements.
                        ReplaceRelationships((JObject)item, reference, schemaDefinition);
                    }
                }
            }

            foreach (var (relationshipProperty, innovatorType) in relationshipsProperties)
            {
                var parent = relationshipProperty.Parent!;
                // The replacement keeps the value and only changes the name to the backend item
                // type.
                var newParent = new JProperty(innovatorType, relationshipProperty);
                parent.Replace(newParent);
            }
        }
    }
}
