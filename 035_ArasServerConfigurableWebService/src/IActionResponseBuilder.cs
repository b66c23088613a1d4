/*
 * Declares the step that turns the AML response of an action call into an OData response, given
 * the OData path, the schema definition and a JSON builder.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

internal interface IActionResponseBuilder
{
    IODataResponse BuildActionResponse(XmlDocument amlResponse, JSONBuilder jsonBuilder, ODataPath odataPath, SchemaDefinition schemaDefinition);
}
