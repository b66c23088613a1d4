/*
 * Declares the steps run on AML around a request. They check a response for a SOAP fault, decide
 * whether a follow-up get is needed, rewrite an add into a get, and add related item ids or
 * calculated related items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Microsoft.AspNetCore.OData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Aras.Server.Core;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices;

internal interface IAmlPreprocessor
{
    /// <summary>
    /// Takes both request and response, so it can only be asked once a response exists.
    /// </summary>
    bool IsAdditionalGetRequestProcessingNeeded(IODataRules odataRules, XmlDocument amlRequest, XmlDocument amlResponse);
    /// <summary>
    /// The rules are passed by ref, so after the call the caller may hold a different rules object.
    /// </summary>
    void TransformAmlFromAddToGet(XmlDocument amlRequest, XmlDocument amlResponse, ref IODataRules odataRules, IODataMetadata odataMetadata);
    void InsertRelatedItemsIdsInAmlRequest(XmlDocument amlRequest, IODataRules odataRules);
    void CheckForSoapFault(XmlDocument amlResponse);
    void HandleCalculatedRelatedItems(XmlDocument amlRequest, IODataRules odataRules);
}
