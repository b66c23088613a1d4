/*
 * Declares how an AML request document is built from the OData rules, the OData metadata and the
 * request body.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices;

internal interface IAmlRequestBuilder
{
    XmlDocument BuildAmlRequest(IODataRules odataRules, IODataMetadata odataMetadata, string requestBody);
}
