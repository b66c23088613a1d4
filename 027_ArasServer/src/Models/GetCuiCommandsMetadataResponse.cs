/*
 * Supplies the entity path and query options that the shared converter uses to render the command
 * metadata response as OData JSON.
 */
namespace Aras.Server.Models
{
    using System;
    using System.Xml;
    using Aras.Server.OData;

    internal class GetCuiCommandsMetadataResponse : GetItemMetadataResponse
    {
        public GetCuiCommandsMetadataResponse(
            XmlDocument response,
            IODataMetadata oDataMetadata,
            Uri requestUri)
            : base(
                response,
                oDataMetadata,
                requestUri)
        {
            ServiceMethod = "GetCuiCommands";
        }

        public override Uri GetRequestSpecificUrl(Uri serviceRootUrl)
        {
            return new Uri(serviceRootUrl, "CuiCommand");
        }

        public override string GetRequestQueryOptions()
        {
            // Besides the four selected fields, this string also sets the $format option, which
            // asks for JSON without OData metadata annotations.
            return "$select=id" +
                   ",name" +
                   ",execute_handler" +
                   ",can_execute" +
                   "&$format=application/json;odata.metadata=none";
        }
    }
}
