using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Aras.Server.OData
{
    /// <summary>
    /// The server method ODataRequestConvert, which the vault server asks about the OData request of a
    /// transaction's commit (method, url, service_root, headers). With the action toAML it answers the
    /// request_body's JSON as the AML the OData controller builds for the request; with toJSON it answers
    /// the request's OData reply to the AML item that request_body holds (a write's item the vault
    /// applied, read back as the controller does after a write, or the vault's answer) as an Item with
    /// status_code, headers (one "name:value" line each) and body.
    /// </summary>
    internal class ODataRequestConvert : IInternalMethod
    {
        private readonly IApplyItem _applyItem;
        private readonly IGetItem _getItem;
        private readonly IGuidModule _guid;
        private readonly IODataMetadata _metadata;
        private readonly ILogger _logger;

        public ODataRequestConvert(IApplyItem applyItem, IGetItem getItem, IGuidModule guid, IODataMetadata metadata, ILogger<ODataRequestConvert> logger)
        {
            _applyItem = applyItem;
            _getItem = getItem;
            _guid = guid;
            _metadata = metadata;
            _logger = logger;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var request = (XmlElement)inDom.SelectSingleNode("Item");
            var requestUrl = new Uri(request.GetItemProperty("url"));
            NameValueCollection urlParameters = QueryHelpers.ParseQuery(requestUrl.Query).Aggregate(new NameValueCollection(), (seed, current) => { seed.Add(current.Key, current.Value); return seed; });
            IODataRules oDataRules = new ODataRules(requestUrl, new Uri(request.GetItemProperty("service_root")), request.GetItemProperty("method"),
                ODataRequestController.HeadersStringToCollection(request.GetItemProperty("headers")), urlParameters, _metadata);
            XmlElement result = outDom.MakeBordersImplementation();
            if (string.Equals(request.GetItemProperty("action"), "toAML", StringComparison.Ordinal))
            {
                XmlDocument amlDocument = ODataRequestController.GetAmlRequestDocument(oDataRules, request.GetItemProperty("request_body"), _metadata, _guid);
                result.AppendChild(outDom.ImportNode(amlDocument.DocumentElement, true));
                return;
            }

            var requestExecutor = new ODataBatchChangesetExecute.ChangesetRequestsExecutor(_applyItem, _getItem);
            XmlNode item = request.SelectSingleNode("request_body/Item");
            XmlDocument aml = BaseXml.CreateNewXMLDocument();
            aml.AppendChild(aml.ImportNode(item, true));
            XmlDocument response = BaseXml.CreateNewXMLDocument();
            response.MakeBordersImplementation().AppendChild(response.ImportNode(item, true));
            if (ODataRequestController.NeedDoAdditionalGetRequest(oDataRules, aml, response))
            {
                ODataRequestController.TransformAmlFromAddToGet(aml, response, ref oDataRules, _metadata, requestExecutor, _logger);
                response = requestExecutor.ApplyAML(aml, HttpRequestMethod.Get);
            }

            IODataResponse odataResponse = Soap.HasNonZeroFault(response) ? ODataRequestController.ProcessSoapFault(response) : new JSONBuilder(oDataRules, _metadata).Parse(response, true);
            if (odataResponse is JSONResponse jsonResponse) jsonResponse.MetadataLevel = oDataRules.MetadataLevel;
            odataResponse.Charset = oDataRules.Charset;
            var headers = new StringBuilder();
            NameValueCollection responseHeaders = odataResponse.GetResponseHeaders();
            foreach (string name in responseHeaders.Keys)
            {
                var escaped = HeaderEscaper.EscapeHeaderValue(name, responseHeaders[name]);
                headers.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}\r\n", escaped.Name, escaped.Value);
            }

            XmlElement answer = (XmlElement)result.AppendChild(outDom.CreateElement("Item"));
            answer.SetItemProperty("status_code", odataResponse.StatusCode.ToString(CultureInfo.InvariantCulture));
            answer.SetItemProperty("headers", headers.ToString());
            answer.SetItemProperty("body", odataResponse.ResponseContent);
        }
    }
}
