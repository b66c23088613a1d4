/*
 * Declares running a request from its processing context. It returns the XML result together with
 * the OData rules, so the caller gets both from one call.
 */
using System.Xml;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsRequestExecutor
{
    (XmlDocument XmlResult, IODataRules ODataRules) Run(CwsProcessingContext processingContext);
}
