/*
 * Handles one OData request from its raw body, URI, HTTP method, headers and service root, and
 * returns an OData response object.
 */
using Aras.Server.OData;
using System;
using System.Collections.Specialized;
using SystemContract = System.ServiceModel;

namespace Aras.Server.Services
{
    internal interface IODataService
    {
        IODataResponse ProcessODataRequest(
            string requestBody,
            Uri requestUri, 
            string requestMethod, 
            NameValueCollection headers,
            string serviceRoot);
    }
}
