/*
 * Runs every changeset_part of a change set through the OData controller's single-request path and
 * writes one result element per part. Main works on a whitespace-free copy of the request. It
 * builds one ChangesetRequestsExecutor that all parts share, then walks the parts in document
 * order. ProcessChangesetRequest rebuilds the URL, headers, query and ODataRules of a part before
 * calling ODataRequestController.ProcessODataRequest. The first response outside 2xx throws, so
 * later parts never run.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Aras.Server.OData
{
    /// <summary>
    /// The server method ODataBatchChangesetExecute, to which the OData controller sends each change
    /// set of a $batch: every changeset_part (request_method, request_url, request_body, service_root,
    /// content_id, headers/header) is run as the controller runs a single request, in the one
    /// transaction of the method's request, and answered as a changeset_part_result of its content_id
    /// (status_code, response_content, headers/header). A part that fails fails the method, so nothing
    /// of the change set stays.
    /// </summary>
    internal class ODataBatchChangesetExecute : IInternalMethod
    {
        private readonly IApplyItem _applyItem;
        private readonly IGetItem _getItem;
        private readonly IGuidModule _guid;
        private readonly IODataMetadata _metadata;
        private readonly IServerConnection _serverConnection;
        private readonly ILogger _logger;

        public ODataBatchChangesetExecute(IApplyItem applyItem, IGetItem getItem, IGuidModule guid, IODataMetadata metadata, IServerConnection serverConnection, ILogger<ODataBatchChangesetExecute> logger)
        {
            _applyItem = applyItem;
            _getItem = getItem;
            _guid = guid;
            _metadata = metadata;
            _serverConnection = serverConnection;
            _logger = logger;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // Works on a copy, so inDom itself is left as it came.
            XmlDocument request = GetInDomWithoutWhitespaces(inDom);
            var requestExecutor = new ChangesetRequestsExecutor(_applyItem, _getItem);
            // Each part's result is appended under the element returned here.
            XmlElement result = outDom.MakeBordersImplementation();
            foreach (XmlNode changesetPart in request.SelectNodes("Item/changeset/changeset_part"))
            {
                IODataResponse response = ProcessChangesetRequest(changesetPart, requestExecutor);
                // Only 2xx counts as success. For example, 204 passes, while 304 or 400 throw.
                if (response.StatusCode < 200 || response.StatusCode >= 300)
                {
                    // The message comes from error.message in the response JSON. A missing token
                    // gives a null message, and a body that is not JSON makes JObject.Parse throw
                    // instead.
                    throw new InnovatorServerException((string)JObject.Parse(response.ResponseContent).SelectToken("error.message"));
                }

                // Results follow part order, each tagged with its part's content_id so the caller
                // can pair them.
                XmlElement partResult = (XmlElement)result.AppendChild(outDom.CreateElement("changeset_part_result"));
                partResult.SetItemProperty("content_id", changesetPart.GetItemProperty("content_id"));
                partResult.SetItemProperty("status_code", response.StatusCode.ToString(CultureInfo.InvariantCulture));
                partResult.SetItemProperty("response_content", response.ResponseContent);
                XmlElement headers = partResult.AppendNewElementIfNotExist("headers");
                // A header with several values arrives as NameValueCollection's comma-joined
                // string.
                NameValueCollection responseHeaders = response.GetResponseHeaders();
                foreach (string name in responseHeaders.Keys)
                {
                    XmlElement header = (XmlElement)headers.AppendChild(outDom.CreateElement("header"));
                    header.SetAttribute("name", name);
                    header.SetAttribute("value", responseHeaders[name]);
                }
            }
        }

        /// <summary>A copy of the request without the whitespace between its elements.</summary>
        protected virtual XmlDocument GetInDomWithoutWhitespaces(XmlDocument inDom)
        {
            // With PreserveWhitespace false, LoadXml drops whitespace-only text between elements.
            // A null XmlResolver keeps the reload from resolving external resources.
            var result = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
            result.LoadXml(inDom.OuterXml);
            return result;
        }

        /// <summary>Runs one part as the OData controller runs a single request.</summary>
        protected virtual IODataResponse ProcessChangesetRequest(XmlNode changesetPart, IInnovatorRequestsExecutor requestExecutor)
        {
            // request_url must be absolute: new Uri throws on a relative or null value.
            var requestUrl = new Uri(changesetPart.GetItemProperty("request_url"));
            var headers = new NameValueCollection();
            foreach (XmlElement header in changesetPart.SelectNodes("./headers/header"))
            {
                // Add keeps a repeated header name as extra values rather than replacing the
                // first.
                headers.Add(header.GetAttribute("name"), header.GetAttribute("value"));
            }

            // Example: "?$top=5&$filter=x" gives two entries. A key repeated in the query arrives
            // as one StringValues, added as one comma-joined value.
            NameValueCollection urlParameters = QueryHelpers.ParseQuery(requestUrl.Query).Aggregate(new NameValueCollection(), (seed, current) => { seed.Add(current.Key, current.Value); return seed; });
            IODataRules oDataRules = new ODataRules(requestUrl, new Uri(changesetPart.GetItemProperty("service_root")), changesetPart.GetItemProperty("request_method"), headers, urlParameters, _metadata);
            // The shared executor routes each part's AML to this method's IApplyItem and IGetItem.
            return ODataRequestController.ProcessODataRequest(changesetPart.GetItemProperty("request_body"), _metadata, oDataRules, _serverConnection, requestExecutor, _guid, _logger);
        }

        /// <summary>Runs the parts' AML in the method's own request: its reads as gets, the rest as its items.</summary>
        internal sealed class ChangesetRequestsExecutor : IInnovatorRequestsExecutor
        {
            private readonly IApplyItem _applyItem;
            private readonly IGetItem _getItem;

            public ChangesetRequestsExecutor(IApplyItem applyItem, IGetItem getItem)
            {
                _applyItem = applyItem;
                _getItem = getItem;
            }

            public XmlDocument ApplyAML(XmlDocument amlRequest, HttpRequestMethod method)
            {
                // GET requests go through GetItemWithPropertyConditions, and its document is
                // returned as is.
                if (method == HttpRequestMethod.Get)
                {
                    return _getItem.GetItemWithPropertyConditions(amlRequest);
                }

                // Other verbs get a fresh response document that ApplyItem fills.
                XmlDocument response = BaseXml.CreateNewXMLDocument();
                _applyItem.ApplyItem(amlRequest, response);
                return response;
            }

            /// <summary>
            /// The check fetches the item by id, selecting only id. Any fault in that answer, not
            /// only a missing item, counts as not existing.
            /// </summary>
            public bool IsItemExists(string itemTypeName, string id) =>
                !Soap.HasAnyFault(_getItem.GetItemByCriteria(itemTypeName, CriteriaType.Id, id, "id"));
        }
    }
}
