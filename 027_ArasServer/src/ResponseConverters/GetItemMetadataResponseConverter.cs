/*
 * Renders any IGetItemMetadataResponse as OData JSON. It derives the OData service root from the
 * request URL, builds OData rules from the response's entity path and query options, and lets
 * JSONBuilder parse the stored XML.
 */
namespace Aras.Server.ResponseConverters
{
    using System;
    using System.Collections.Specialized;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using Aras.Server.Core;
    using Aras.Server.Models;
    using Aras.Server.OData;
    using Aras.Server.Utils;
    using Microsoft.AspNetCore.WebUtilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class GetItemMetadataResponseConverter : JsonConverter<IGetItemMetadataResponse>
    {
        public override void WriteJson(JsonWriter writer, IGetItemMetadataResponse value, JsonSerializer serializer)
        {
            var queryOptionsString = value.GetRequestQueryOptions();
            // The response's query string, e.g. $select=id,name&$expand=..., is split into options
            // and passed to the OData rules as the request query.
            var queryOptions = QueryHelpers.ParseQuery(queryOptionsString);
            var query = RequestHandlingUtils.ToNameValueCollection(queryOptions, ";");

            // Swaps MetaData.asmx/<ServiceMethod> in the path for odata/, ignoring case, e.g.
            // .../MetaData.asmx/GetItemType becomes .../odata/. GetLeftPart drops the query and
            // fragment first.
            var serviceRootUrlString = Regex.Replace(
                value.RequestUrl.GetLeftPart(UriPartial.Path),
                $@"MetaData\.asmx\/{value.ServiceMethod}",
                @"odata/",
                RegexOptions.IgnoreCase);

            var serviceRootUrl = new Uri(serviceRootUrlString);

            // The rules are built as for a GET with no headers, whatever method the original
            // request used.
            IODataRules oDataRules = new ODataRules(
                value.GetRequestSpecificUrl(serviceRootUrl),
                serviceRootUrl,
                HttpMethod.Get.Method,
                new NameValueCollection(),
                query,
                value.ODataMetadata);

            var oDataResponseBuilder = new JSONBuilder(oDataRules, value.ODataMetadata);
            IODataResponse oDataResponse;
            try
            {
                oDataResponse = oDataResponseBuilder.Parse(value.Response);
            }
            catch (ItemNotFoundException e)
            {
                // A missing item becomes a 404 response with code NotFound instead of an
                // exception.
                oDataResponse = new JSONResponse(JSONBuilder.FormatErrorMessage("NotFound", e.Message, true), 404);
            }

            var json = JToken.Parse(oDataResponse.ResponseContent);

            writer.WriteRaw(JsonConvert.SerializeObject(json));
        }

        public override IGetItemMetadataResponse ReadJson(JsonReader reader, Type objectType, IGetItemMetadataResponse existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
