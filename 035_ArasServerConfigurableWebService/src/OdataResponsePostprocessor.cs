/*
 * Adjusts a built OData response so that it names schema types. The JSON body is walked
 * recursively, starting from the schema name of RootType; the metadata post-processor rewrites
 * each property's OData metadata, and properties the schema type does not know are dropped. The
 * Location and Odata-EntityId headers are then rebuilt. Per-request values are stored in fields at
 * the start of AdjustInnovatorTypesInResponseWithSchemaTypesIfNeeded and read by the private
 * methods, so one run must finish before another begins.
 */
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData.UriParser;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices
{
    internal class OdataResponsePostprocessor : IOdataResponsePostprocessor
    {
        // Pattern for parsing stuff between brackets in context fragment (example (Id='09D212A1AB9C48A8B041E7F95EE3CD8C', Type='Part', AMLLevel=2))
        private const string BracketsPattern = @"\(.*?\)";

        private readonly IMetadataPostProcessor _metadataPostProcessor;
        private CwsRequestData _requestData = null!;
        private SchemaDefinition _schemaDefinition = null!;
        private IODataResponse _odataResponse = null!;
        private IODataRules _odataRules = null!;
        private ODataPath _odataPath = null!;
        private XmlNode _resultNode = null!;

        // If json object has property 'value' then it should be renamed by odata to right schemaType. So, we
        // allow this property name only in this case
        private bool _specialValueAllowed;

        public OdataResponsePostprocessor(IMetadataPostProcessor metadataResponsePostProcessor)
        {
            _metadataPostProcessor = metadataResponsePostProcessor;
        }

        public void AdjustInnovatorTypesInResponseWithSchemaTypesIfNeeded(CwsProcessingContext processingContext, IODataResponse odataResponse)
        {
            // Without a RootType neither the body nor the headers are touched.
            if (processingContext.RootType is null) return;

            _requestData = processingContext.Request;
            _schemaDefinition = processingContext.SchemaDefinition!;
            _odataRules = processingContext.ODataRules!;
            _odataResponse = odataResponse;

            // The top-level "value" array is kept only when the request path ends in a property,
            // an entity set, a collection element or an action.
            _specialValueAllowed = processingContext.ODataUri.Path.LastSegment is PropertySegment 
                || processingContext.ODataUri.Path.LastSegment is EntitySetSegment
                || processingContext.ODataUri.Path.LastSegment.IsCollectionElement()
                || processingContext.ODataUri.Path.IsActionRequest();

            _odataPath = processingContext.ODataUri.Path;

            // The root name is the dictionary key whose TypeDefinition equals RootType; First
            // throws if none does.
            var rootTypeName = _schemaDefinition.Types
                .First(type => type.Value == processingContext.RootType).Key;

            if (_odataResponse is JSONResponse)
            {
                // A 500 body is left as it is, and this return also skips the header rewrite
                // below.
                if (_odataResponse.StatusCode == 500) return;

                _resultNode = processingContext.AmlResponse!.SelectSingleNode(_odataRules.ResultXPath!)!;
                AdjustJsonResponse(rootTypeName);
            }

            ReplaceInnovatorTypesWithTypesFromSchemaInHeader(rootTypeName, "Location", _odataResponse.Headers["Location"]);
            ReplaceInnovatorTypesWithTypesFromSchemaInHeader(rootTypeName, "Odata-EntityId", _odataResponse.Headers["Odata-EntityId"]);
        }

        private void AdjustJsonResponse(string rootTypeName)
        {
            var responseObject = JObject.Parse(_odataResponse.ResponseContent);
            PostProcessJsonObject(responseObject, rootTypeName);
            _odataResponse.ResponseContent = responseObject.ToString();
        }

        private void ReplaceInnovatorTypesWithTypesFromSchemaInHeader(string rootTypeName, string headerName, string? headerOldValue)
        {
            if (headerOldValue != null)
            {
                // Example: a header ending in "Part('1')" becomes service root + root schema name
                // + "('1')"; unlike the metadata post-processor, this uses the first bracket
                // group.
                _odataResponse.Headers[headerName] = _odataRules.ServiceRootUrl?.ToString() + rootTypeName + GetPartWithBrackets(headerOldValue);
            }
        }

        private void PostProcessJsonObject(JObject jsonObject, string typeName)
        {
            var type = _schemaDefinition.Types[typeName];
            // Only the response's top object counts as root, which decides whether "value" may
            // stay.
            var isRootObject = jsonObject == jsonObject.Root;

            var propertiesToRemove = new List<JToken>();
            var propertiesToRename = new Dictionary<string, string>();

            foreach (var (jsonPropertyName, jsonPropertyValue) in jsonObject)
            {
                _metadataPostProcessor.ReplaceTypesInPropertiesToSchemaTypes(jsonObject, _schemaDefinition!,
                    jsonPropertyName, typeName,
                    _odataRules.ServiceRootUrl!.ToString(), _resultNode, 
                    _odataPath, _requestData, out var newNextLinkPropertyName);

                // Only nextLink properties report a new name; for others it stays null.
                if (newNextLinkPropertyName is not null)
                {
                    propertiesToRename.Add(jsonPropertyName, newNextLinkPropertyName);
                }

                if (JsonPropertyNameAllowed(jsonPropertyName, type, isRootObject))
                {
                    ProcessNestedItem(jsonPropertyValue, jsonPropertyName, typeName, type);
                    continue;
                }

                // Removals and renames wait until the loop ends, since changing the object's
                // property list during enumeration would invalidate it.
                propertiesToRemove.Add(jsonPropertyValue.Parent!); // parent is a property, not value
            }

            foreach (var jsonProperty in propertiesToRemove)
            {
                jsonProperty.Remove();
            }

            // Renames run after removals; each replaces the JProperty with one under the new name
            // holding the same value.
            foreach (var (oldName, newName) in propertiesToRename)
            {
                var jsonProperty = jsonObject[oldName]!.Parent!;
                jsonProperty.Replace(new JProperty(newName, jsonObject[oldName]));
            }
        }

        private void ProcessNestedItem(JToken jsonPropertyValue, string jsonPropertyName, string parentDataSource, TypeDefinition parentItemType)
        {
            string innovatorType;
            if (jsonPropertyValue is JObject jsonPropertyValueObject)
            {
                innovatorType = parentItemType.Properties[jsonPropertyName].Type;
                PostProcessJsonObject(jsonPropertyValueObject, innovatorType);
                return;
            }

            if (jsonPropertyValue is not JArray jsonPropertyValueArray)
            {
                return;
            }

            // A "value" array sitting directly on the root object holds items of the parent's own
            // type; any other array must be a relationship of the parent type, or the lookup
            // throws.
            innovatorType = (jsonPropertyName == "value" && jsonPropertyValue.Root == jsonPropertyValue.Parent!.Parent)
                ? parentDataSource
                : parentItemType.Relationships[jsonPropertyName].Type;

            // Every array element is taken to be a JSON object; the foreach cast throws otherwise.
            foreach (JObject nestedJsonItem in jsonPropertyValueArray)
            {
                PostProcessJsonObject(nestedJsonItem, innovatorType);
            }
        }

        private bool JsonPropertyNameAllowed(string jsonPropertyName, TypeDefinition type, bool rootProperty)
        {
            // SDK needs removal of "odata.associationLink" and "odata.navigationLink" similar
            // to the removal of Aras OData representation
            if (jsonPropertyName.Contains("@odata.associationLink", StringComparison.Ordinal)
                || jsonPropertyName.Contains("@odata.navigationLink", StringComparison.Ordinal))
            {
                return false;
            }

            if (jsonPropertyName.Contains("@odata.nextLink", StringComparison.Ordinal)) return true;

            if (jsonPropertyName.StartsWith("@odata", StringComparison.Ordinal)) return true;

            if (rootProperty && _specialValueAllowed && jsonPropertyName == "value")
            {
                return true;
            }

            var propertyNameAndAlias = jsonPropertyName.Split('@', 2);
            var propertyName = propertyNameAndAlias[0];
            if (!type.Properties.ContainsKey(propertyName) && !type.Relationships.ContainsKey(propertyName)) return false;

            // for cases if odata response contains any aliased property which is not metadata (for example x@CustomNamespace.some_custom_metadata) or special aras odata values (x@misadex.lang)
            if (propertyNameAndAlias.Length == 2)
            {
                var propertyAlias = propertyNameAndAlias[1];
                if (propertyAlias.StartsWith("odata", StringComparison.Ordinal)) return true;
                if (propertyAlias.StartsWith("aras.lang", StringComparison.Ordinal)) return true;
                return false;
            }

            return true;
        }

        private static string GetPartWithBrackets(string value)
        {
            Match fragm = Regex.Match(value, BracketsPattern);
            return fragm.Value;
        }
    }
}
