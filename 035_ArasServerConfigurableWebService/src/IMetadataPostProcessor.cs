/*
 * Declares the metadata step that replaces types in one JSON property with the schema's types. It
 * is given the result node, the OData path, the service root URL and the request data.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices;

internal interface IMetadataPostProcessor
{
    /// <summary>
    /// The out parameter hands back a property value to rename, and C# makes the method assign it
    /// on every return.
    /// </summary>
    void ReplaceTypesInPropertiesToSchemaTypes(JObject jsonObject, SchemaDefinition schemaDefinition, string jsonPropertyName, string schemaType, string serviceRootUrl, XmlNode resultNode, ODataPath odataPath, CwsRequestData requestData, out string propertyValueToRename);
}
