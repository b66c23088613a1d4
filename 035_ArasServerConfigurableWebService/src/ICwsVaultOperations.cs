/*
 * Declares the vault steps: answering with a redirect to the vault when the rules and response
 * call for it, and carrying out a vault operation named by an OData path.
 */
using Aras.IOM;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.OData;
using Microsoft.OData.UriParser;
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Xml;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsVaultOperations
{
    IODataResponse RedirectToVaultIfNeeded(IODataRules odataRules, XmlDocument responseDocument);
    IODataResponse ProcessVaultOperation(ODataPath odataPath, string serviceRoot, string requestBody);
}
