/*
 * Turns an OData request body into an AML request document, using the given rules and metadata.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices
{
    internal class AmlRequestBuilder : IAmlRequestBuilder
    {
        public XmlDocument BuildAmlRequest(IODataRules odataRules, IODataMetadata odataMetadata, string requestBody)
        {
            // A new GuidModuleInternal is created for each call rather than shared between
            // requests.
            var amlBuilder = new AMLBuilder(odataRules, odataMetadata, (IGuidModule)new Core.GuidModuleInternal());
            var amlRequest = amlBuilder.Parse(requestBody);
            return amlRequest;
        }
    }
}
