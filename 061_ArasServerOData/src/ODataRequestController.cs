/*
 * Turns OData HTTP requests into AML documents, runs them through the request executor, and turns
 * the AML result or SOAP fault into an OData response. ProcessODataRequest handles a single
 * request in this order: validate, build AML, fill in ids of related items, execute, redirect file
 * content reads to the vault, re-query with a get after an add or edit, apply $count, then
 * serialize to JSON. For a $batch request, each part's request line is first rewritten to a path
 * with a Host header and the body is parsed. Each plain part then runs through ProcessODataRequest
 * again, while each changeset is packed into one ODataBatchChangesetExecute method call.
 * Exceptions become HTTP status codes in ProcessException, and the static tree-grid dictionary is
 * shared by every request in the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.IOM;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Primitives = Microsoft.Extensions.Primitives;

namespace Aras.Server.OData {
  internal class ODataRequestController : IODataRequestController {
    /// <summary>
    /// Properties skipped when re-resolving ids of related items after an edit;
    /// IsPropertyUnprocessable matches them case-insensitively.
    /// </summary>
    private static readonly HashSet<string> UnprocessableProperties = new HashSet<string> {"created_by_id", "modified_by_id"};
    /// <summary>
    /// Shared by all requests in the process. Keys are "rb_GetTreeGridData" followed by a new id
    /// for each request. This class only removes entries, right after the AML call, and a value
    /// found under the request's key is returned verbatim as a 200 JSON body.
    /// </summary>
    internal static ConcurrentDictionary<string, string> GetTreeGridDataConcurrentDictionary = new ConcurrentDictionary<string, string>();

    /// <summary>
    /// URLs are rewritten before parsing so every part carries a path-only request line plus a Host
    /// header. Parts run in order, and the first part that fails ends the loop unless the
    /// continue-on-error preference is set; later parts are then left unprocessed. Only an
    /// AggregateException is caught here, and only its inner exception is mapped; any other
    /// exception reaches the caller.
    /// </summary>
    internal static IODataResponse ProcessBatchRequest(string requestBody, IODataRules parentODataRules, IODataMetadata metadata, IServerConnection serverConnection, IInnovatorRequestsExecutor requestExecutor, IGuidModule guidModule, ILogger logger) {
      try{
        requestBody = FixUrlsInBatchRequest(requestBody, parentODataRules.ServiceRootUrl);
        BatchRequest batchRequest = BatchRequest.Parse(requestBody, parentODataRules.RequestHeaders["Content-Type"]);
        foreach(IBatchRequestPart part in batchRequest.RequestParts){
          bool isSuccess = ProcessBatchRequestPart(part, parentODataRules, metadata, serverConnection,requestExecutor, guidModule, logger);
          if(!isSuccess && !parentODataRules.Preferences.ContinueOnError){
            break;
          }
        }
        return batchRequest.GetODataResponse(parentODataRules.Preferences.ContinueOnError);
      }
      catch(AggregateException aEx){
        return ProcessException(aEx.InnerException, logger);
      }
    }

    /// <summary>
    /// Returns false only when an exception was caught, which is what lets the batch loop stop. A
    /// SOAP fault from a changeset marks the part as an error but still returns true. Exceptions
    /// for which IsSnapshotIsolationLevelProblem is true are not caught, so they leave the whole
    /// batch.
    /// </summary>
    internal static bool ProcessBatchRequestPart(IBatchRequestPart part, IODataRules parentODataRules, IODataMetadata metadata,IServerConnection serverConnection, IInnovatorRequestsExecutor requestExecutor, IGuidModule guidModule, ILogger logger){
      IODataResponse odataResponse;
      try{
        if(!part.ContainsChangesets){
          // QueryHelpers yields StringValues, which convert to a comma-joined string when added,
          // so "a=1&a=2" becomes one entry a="1,2".
          NameValueCollection partODataUrlParameters = QueryHelpers.ParseQuery(part.RequestData.RequestUri.Query).Aggregate(new NameValueCollection(), (seed, current) => {seed.Add(current.Key, current.Value); return seed;});
          // Each plain part gets its own rules from its own URI, method and headers, while sharing
          // the parent's service root and metadata. It then goes through the full single-request
          // path, so a nested $batch would recurse.
          IODataRules oDataRules = new ODataRules(part.RequestData.RequestUri, parentODataRules.ServiceRootUrl, part.RequestData.Method, part.RequestData.Headers, partODataUrlParameters, metadata);
          odataResponse = ProcessODataRequest(part.RequestData.RequestBody, metadata, oDataRules, serverConnection, requestExecutor, guidModule, logger);
          part.ResponseData.StatusCode = odataResponse.StatusCode;
          part.ResponseData.ResponseContent = odataResponse.ResponseContent;
          part.ResponseData.Headers = odataResponse.GetResponseHeaders();
        }
        else{
          // Validation runs before any AML is built, so an invalid changeset throws into the catch
          // below and produces an error response for the whole part.
          RequestValidator.ValidateBatchWithChangeset(part);
          // One method call carries every changeset part. Each part becomes a changeset_part
          // element holding its method, URL, body, the parent's service root, its content id and
          // one header element per request header.
          XmlDocument requestAml = Aras.Server.Core.BaseXml.CreateNewXMLDocument(@"<Item type=""Method"" action=""ODataBatchChangesetExecute""><changeset></changeset></Item>");
          XmlNode changesetNode = requestAml.SelectSingleNode("./Item/changeset");
          foreach(IBatchRequestPart changesetPart in part.Changesets){
            XmlElement part_node = requestAml.CreateElement("changeset_part");
            changesetNode.AppendChild(part_node);
            XmlItem.SetItemProperty(part_node, "request_method", changesetPart.RequestData.Method);
            XmlItem.SetItemProperty(part_node, "request_url", changesetPart.RequestData.RequestUri.ToString());
            XmlItem.SetItemProperty(part_node, "request_body", changesetPart.RequestData.RequestBody);
            XmlItem.SetItemProperty(part_node, "service_root", parentODataRules.ServiceRootUrl.ToString());
            XmlItem.SetItemProperty(part_node, "content_id", changesetPart.ContentId);
            XmlNode headers_node = part_node.AppendNewElementIfNotExist("headers");
            part_node.AppendChild(headers_node);
            foreach(string k in changesetPart.RequestData.Headers.Keys){
              XmlElement header_node = requestAml.CreateElement("header");
              header_node.SetAttribute("name", k);
              header_node.SetAttribute("value", changesetPart.RequestData.Headers[k]);
              headers_node.AppendChild(header_node);
            }
          }
          // The whole changeset is sent as a single POST, so its parts succeed or fail as one
          // response from the server.
          XmlDocument responseAml = requestExecutor.ApplyAML(requestAml, HttpRequestMethod.Post);
          // On any fault, only the outer part receives the error response, and the individual
          // changeset parts' response data is left untouched.
          if(Soap.HasAnyFault(responseAml)){
            odataResponse = ProcessSoapFault(responseAml);
            part.ResponseData.StatusCode = odataResponse.StatusCode;
            part.ResponseData.ResponseContent = odataResponse.ResponseContent;
            part.ResponseData.Headers = odataResponse.GetResponseHeaders();
            part.ResponseData.ContainsError = true;
          }
          else{
            // Each part's result is matched by content_id among the changeset_part_result nodes.
            // If two parts share an id, both read the first matching node.
            XmlNode resultNode = responseAml.GetResultNodeFromResponse();
            foreach(IBatchRequestPart changesetPart in part.Changesets){
              XmlNode changesetPartNode = resultNode.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "changeset_part_result[content_id='{0}']", changesetPart.ContentId));
              // The status code is parsed with the invariant culture, so text such as "201"
              // becomes 201; non-numeric text throws a FormatException, which the catch below maps
              // to 415.
              changesetPart.ResponseData.StatusCode = int.Parse(AmlXml.GetItemProperty(changesetPartNode, "status_code"), CultureInfo.InvariantCulture);
              changesetPart.ResponseData.ResponseContent = AmlXml.GetItemProperty(changesetPartNode, "response_content");
              changesetPart.ResponseData.Headers = new NameValueCollection();
              foreach(XmlElement headerNode in changesetPartNode.SelectNodes("./headers/header")){
                changesetPart.ResponseData.Headers.Add(headerNode.GetAttribute("name"), headerNode.GetAttribute("value"));
              }
            }
          }
        }
        return true;
      }
      catch(Exception ex) when (!ex.IsSnapshotIsolationLevelProblem()){
        odataResponse = ProcessException(ex, logger);
        part.ResponseData.StatusCode = odataResponse.StatusCode;
        part.ResponseData.ResponseContent = odataResponse.ResponseContent;
        part.ResponseData.Headers = odataResponse.GetResponseHeaders();
        part.ResponseData.ContainsError = true;
        return false;
      }
    }

    /// <summary>
    /// All validators run before anything is executed, and any of them can throw. When called for a
    /// batch part, those exceptions are caught by ProcessBatchRequestPart; otherwise they go to the
    /// caller.
    /// </summary>
    internal static IODataResponse ProcessODataRequest(string requestBody, IODataMetadata metadata, IODataRules oDataRules, IServerConnection serverConnection, IInnovatorRequestsExecutor requestExecutor, IGuidModule guidModule, ILogger logger) {
      //validations
      RequestValidator.ValidateCanonicalUrl(oDataRules);
      RequestValidator.ValidatePreferReturnValue(oDataRules);
      RequestValidator.ValidateCompatibilityOfUrlAndRequestMethod(oDataRules);
      RequestValidator.PreValidateQueryString(oDataRules.QueryOptions.RawQueryOptionsCollection, oDataRules.RequestUrl);
      RequestValidator.ValidateODataMaxVersion(oDataRules);
      RequestValidator.ValidateSelectStatement(oDataRules, metadata);

      //check unimplemented abilities
      if (oDataRules.ResourceSegments.Count == 0) {
        throw new NotImplementedException("Service document not implemented");
      }
      if (oDataRules.ResourceSegments.Count == 1 && oDataRules.ResourceSegments.ElementAt(0).SegmentName.Equals("$metadata", StringComparison.OrdinalIgnoreCase)) {
        throw new NotImplementedException("Metadata not implemented");
      }
      // $batch is routed before the content type check because a batch body is multipart rather
      // than JSON.
      if (oDataRules.ResourceSegments.Count == 1 && oDataRules.ResourceSegments.ElementAt(0).SegmentName.Equals("$batch", StringComparison.OrdinalIgnoreCase)) {
        return ProcessBatchRequest(requestBody, oDataRules, metadata,serverConnection, requestExecutor, guidModule, logger);
      }

      const ContentType expectedContentType = ContentType.JSON;
      oDataRules.ValidateContentType(expectedContentType);

      // The built document is kept as is for NeedDoAdditionalGetRequest and
      // TransformAmlFromAddToGet; only the copy made below is sent.
      var amlDocument = GetAmlRequestDocument(oDataRules, requestBody, metadata, guidModule);
      var getTreeGridDataNode = amlDocument.SelectSingleNode("Item[@action='rb_GetTreeGridData']");
      //unique guid is generated for cache hashing. It inserted in aml. But this unique id will be used in Acts_s_GetTreeGridData for avoiding query to cache
      //aml is request to cache. it contains unique part. If hashing is ok then we return json from cache (if exists). Otherwise we parse result from AML to json and put it into cache with generated id 
      string guidForCaching = "rb_GetTreeGridData" + guidModule.NewId();
      // The guid is generated for every request, but the key attribute is added only when the
      // document element itself is an Item with action rb_GetTreeGridData.
      if(getTreeGridDataNode != null) {
        XmlAttribute uniqId = amlDocument.CreateAttribute("odata_unique_request_key");
        uniqId.Value = guidForCaching;
        getTreeGridDataNode.Attributes.Append(uniqId);
      }
      // The request is sent from this copy, and FixIdsOfRelatedItems writes ids only into the
      // copy. The follow-up get built from amlDocument therefore does not include those ids.
      XmlDocument amlRequestDocument = BaseXml.CreateNewXMLDocument();
      amlRequestDocument.AppendChild(amlRequestDocument.ImportNode(amlDocument.DocumentElement, true));
      var requestIsForUpsert = false;
      // Existence must be checked before the AML runs, because afterwards the item exists either
      // way. When it already existed, JSONBuilder.Parse receives false.
      if (oDataRules.UpsertRequestType == UpsertType.InsertOrUpdate) {
        requestIsForUpsert = requestExecutor.IsItemExists(oDataRules.ResourceSegments.Last().SegmentName, oDataRules.ResourceSegments.Last().KeyValue);
      }

      FixIdsOfRelatedItems(amlRequestDocument, oDataRules, requestExecutor);

      string jsonFromCache = null;
      XmlDocument innovatorJsonFromUtilResponse;
      try {
        // The finally block removes the cache entry even when ApplyAML throws, so no key is left
        // behind for a failed call.
        innovatorJsonFromUtilResponse = requestExecutor.ApplyAML(amlRequestDocument, oDataRules.RequestHttpMethod);
      } finally {
        if (getTreeGridDataNode != null) {
          GetTreeGridDataConcurrentDictionary.TryRemove(guidForCaching, out jsonFromCache);
        }
      }

      IODataResponse odataResponse;
      //process aml
      //there is a problem on Innovator server with non zero fault for actions: (GetVersionFiles, GetCurrentVersions, GetFileRelatedItems)
      var innovatorErrorFromUtilResponse = Soap.HasNonZeroFault(innovatorJsonFromUtilResponse);
      if (innovatorErrorFromUtilResponse) {
        odataResponse = ProcessSoapFault(innovatorJsonFromUtilResponse);
      }
      else {
        //connection parameter is used for getting Vault url
        odataResponse = RedirectToVaultIfNeeded(oDataRules, innovatorJsonFromUtilResponse, serverConnection);
        if(odataResponse != null){
          return odataResponse;
        }
        // sometimes it is needed to do additional request to get data from result xml. in such case Get request with all same query options shold be done.
        if(NeedDoAdditionalGetRequest(oDataRules, amlDocument, innovatorJsonFromUtilResponse)) {
          //after execution the URL is modified
          TransformAmlFromAddToGet(amlDocument, innovatorJsonFromUtilResponse, ref oDataRules, metadata, requestExecutor, logger);
          // The follow-up get uses amlDocument after TransformAmlFromAddToGet has set its actions
          // to get and its top id. Because oDataRules was replaced through ref, $count and
          // JSONBuilder see the rebuilt rules with the derived $expand.
          innovatorJsonFromUtilResponse = requestExecutor.ApplyAML(amlDocument, HttpRequestMethod.Get);
        }

        // Checked again because the response may now come from the follow-up get.
        if (Soap.HasNonZeroFault(innovatorJsonFromUtilResponse)) {
          odataResponse = ProcessSoapFault(innovatorJsonFromUtilResponse);
        }
        else if(jsonFromCache!=null) {
          odataResponse = new JSONResponse(jsonFromCache, (int)HttpStatusCode.OK);
        } else {
          //post process $count query option
          try{
            // Only an InnovatorServerException is caught. Its mapped response is returned
            // directly, without MetadataLevel or Charset being set.
            PostProcessCountQueryOptionIfNeeded(ref innovatorJsonFromUtilResponse, oDataRules, metadata, requestExecutor);
          }
          catch(InnovatorServerException ex){
            return ProcessException(ex, logger);
          }

          //process json to internal request or internalRequest gets 'entity..' message or some xml-object (file content e.g.)
          var jsonBuilder = new JSONBuilder(oDataRules,metadata);
          odataResponse = jsonBuilder.Parse(innovatorJsonFromUtilResponse, !requestIsForUpsert);
        }
      }

      // This is an exact type comparison, so a subclass of JSONResponse would not receive
      // MetadataLevel.
      if (odataResponse.GetType() == typeof(JSONResponse)) ((JSONResponse)odataResponse).MetadataLevel = oDataRules.MetadataLevel;
      odataResponse.Charset = oDataRules.Charset;
      return odataResponse;
    }

    /// <summary>
    /// Builds a path of node names from the document element down to the given element, with no
    /// positions or predicates. For
    /// &lt;Item&gt;&lt;owned_by_id&gt;&lt;Item/&gt;&lt;/owned_by_id&gt;&lt;/Item&gt;, the inner
    /// Item gives "Item/owned_by_id/Item". The element must belong to a document, because the loop
    /// ends only at the Document node.
    /// </summary>
    internal static string GetXPathForRelatedItemNode(XmlNode element) {
      StringBuilder xpath = new StringBuilder(element.LocalName);
      for (XmlNode parent = element.ParentNode; parent.NodeType != XmlNodeType.Document; parent = parent.ParentNode) {
        xpath.Insert(0, "/");
        xpath.Insert(0, parent.Name);
      }
      return xpath.ToString();
    }

    /// <summary>
    /// Runs only for a non-GET request with more than one segment whose last segment is not a
    /// method, and only when some Item outside Relationships lacks an id. In that case it sends a
    /// get-only copy of the request, asking for just the id of the last item, and copies each
    /// returned id back onto the matching id-less Item found by its node-name path.
    /// </summary>
    internal static void FixIdsOfRelatedItems(XmlDocument amlDocument, IODataRules oDataRules, IInnovatorRequestsExecutor requestExecutor) {
      if(oDataRules.ResourceSegments.Count > 1 && oDataRules.ResourceSegments.Last().SegmentType != SegmentType.Method &&
         oDataRules.RequestHttpMethod != HttpRequestMethod.Get && amlDocument.SelectSingleNode("//Item[not(@id) and name(..)!='Relationships' and @action!='add' and @action!='create']") != null) {
        //create AML document to get ids of related items
        XmlDocument amlCopy = amlDocument.CloneNode(true) as XmlDocument;
        //delete Items need to be created
        foreach(XmlNode itemToAdd in amlCopy.SelectNodes("//Item[@action='add' or @action='create']")){
          // Items being added or created do not exist yet, so they are dropped from the lookup.
          itemToAdd.ParentNode.RemoveChild(itemToAdd);
        }
        //clear Item
        var items = amlCopy.SelectNodes("//Item[@action!='get']");
        var lastItem = (XmlElement) items[items.Count - 1];
        var type = lastItem.GetAttribute("type");
        // RemoveAll clears the attributes as well as the children, which is why type was read
        // first and is restored below.
        lastItem.RemoveAll();
        foreach (XmlElement item in items) {
          item.SetAttribute("action", "get");
        }

        lastItem.SetAttribute("select", "id");
        if (!string.IsNullOrEmpty(type))
          lastItem.SetAttribute("type", type);

        amlCopy = requestExecutor.ApplyAML(amlCopy, HttpRequestMethod.Get);

        // On any fault nothing is filled in, and the original request goes on with its id-less
        // items.
        if (!Soap.HasAnyFault(amlCopy)) {
          //can be related item without id in request document, build xpath to this element
          var notIdendifiedElements = amlDocument.SelectNodes("//Item[not(@id) and name(..)!='Relationships']");
          var resultItem = amlCopy.GetResultNodeFromResponse();
          foreach (XmlElement element in notIdendifiedElements) {
            var xpath = GetXPathForRelatedItemNode(element);
            var itemInTempResponse = resultItem.SelectSingleNode(xpath) as XmlElement;
            if (itemInTempResponse != null && itemInTempResponse.HasAttribute("id"))
              element.SetAttribute("id", itemInTempResponse.GetAttribute("id"));
          }
        }
      }
    }

    /// <summary>
    /// True only when the response has no fault, the method is POST, PATCH or PUT, some Item nested
    /// below another Item has an action other than get or skip, and the last segment is not a
    /// method. For example, a PATCH that adds a nested relationship returns true, while a PATCH of
    /// plain properties returns false.
    /// </summary>
    internal static bool NeedDoAdditionalGetRequest(IODataRules oDataRules, XmlDocument requestDocument, XmlDocument responseDocument) {
      if (!Soap.HasAnyFault(responseDocument)) {
        //in such case the query should be always done with ResourceSegments.Count == 1
        if (oDataRules.RequestHttpMethod == HttpRequestMethod.Post || oDataRules.RequestHttpMethod == HttpRequestMethod.Patch ||
            oDataRules.RequestHttpMethod == HttpRequestMethod.Put) {
          if(requestDocument.SelectSingleNode("//Item/.//Item[@action and not(@action='get') and not(@action='skip')]")!=null && oDataRules.ResourceSegments.Last().SegmentType != SegmentType.Method) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// True for an edit-style method (not GET, POST or Unknown) on a path of more than one segment
    /// in which some ItemType segment is versionable according to metadata. Such an edit changes
    /// the ids the request refers to, so they are looked up again.
    /// </summary>
    internal static bool NeedUpdateRelationshipsIDs(IODataRules oDataRules, IODataMetadata metadata) {
      return oDataRules.RequestHttpMethod != HttpRequestMethod.Get && oDataRules.RequestHttpMethod != HttpRequestMethod.Unknown &&
             oDataRules.RequestHttpMethod != HttpRequestMethod.Post && oDataRules.ResourceSegments.Count > 1 &&
             oDataRules.ResourceSegments.Any(resourceSegment => resourceSegment.SegmentType == SegmentType.ItemType && metadata.IsItemTypeVersionable(resourceSegment.SegmentName));
    }

    /// <summary>
    /// Makes two queries. The first reads the old relationship by type and id to get its
    /// sort_order, although a sort_order given in the request node takes precedence. The second
    /// finds the relationship of the same type with that sort_order under the new source id. For
    /// example, old id A with sort_order 128 and new source S gives the id of the item of that type
    /// with sort_order 128 and source_id S.
    /// </summary>
    internal static string GetNewRelationshipId(XmlElement relationshipNode, IInnovatorRequestsExecutor requestsExecutor, string newSourceId, ILogger logger) {
      var type = relationshipNode.GetAttribute("type");
      var oldId = relationshipNode.GetAttribute("id");
      var sortOrder = AmlXml.GetItemProperty(relationshipNode, "sort_order");

      //get new relationship Id
      XmlDocument amlRequestDocument = BaseXml.CreateNewXMLDocument("<Item action='get' />");
      amlRequestDocument.DocumentElement.SetAttribute("type", type);
      amlRequestDocument.DocumentElement.SetAttribute("id", oldId);
      amlRequestDocument.DocumentElement.SetAttribute("related_expand", "0");
      amlRequestDocument.DocumentElement.SetAttribute("select", "sort_order");
      var response = requestsExecutor.ApplyAML(amlRequestDocument, HttpRequestMethod.Get);
      // A zero fault on the lookup of the old relationship is turned into an ArgumentException,
      // which ProcessException maps to 400.
      if (Soap.HasZeroFault(response)) {
        throw new ArgumentException("Can not get new version of relationship because it old version is unavailable");
      }
      XmlElement currentVersionOfNewRelationship = response.SelectSingleNode("//Result/Item") as XmlElement;
      // Without a sort_order from either the request or the stored item, the second query cannot
      // be built, so the method throws here.
      if (string.IsNullOrEmpty(sortOrder) && !BaseXml.TryGetNotEmptyElementValue(currentVersionOfNewRelationship, "sort_order", out sortOrder)) {
        throw new MissingCriteriaException("Missed required property", new FailedItemDetails(string.Empty, CriteriaType.Property, "sort_order"));
      }
      amlRequestDocument = BaseXml.CreateNewXMLDocument("<Item action='get' select='id' />");
      amlRequestDocument.DocumentElement.SetAttribute("type", type);
      XmlItem.SetItemProperty(amlRequestDocument.DocumentElement, "sort_order", sortOrder);
      XmlItem.SetItemProperty(amlRequestDocument.DocumentElement, "source_id", newSourceId);
      var nextVersion = requestsExecutor.ApplyAML(amlRequestDocument, HttpRequestMethod.Get);
      if (Soap.HasAnyFault(nextVersion)) {
        throw new ArgumentException("New version of relationship was not found");
      }
      var possibleRelationships = nextVersion.GetResultNodeFromResponse().SelectNodes("./Item");
      // Several relationships with the same sort_order cannot be told apart. The ids are logged
      // and the first one is returned.
      if (possibleRelationships.Count > 1) {
        logger.LogError(
          $"Item[{newSourceId}] has {possibleRelationships.Count} relationships with the same sort_order value. " +
          "Because of it, correct relationship Id of versionable Item can not be found and in the response will be used first of it. " +
          "Relationship IDs: " + string.Join(", ", possibleRelationships.Cast<XmlNode>().Select(relationship => ((XmlElement) relationship).GetAttribute("id"))));
      }
      return ((XmlElement) possibleRelationships[0]).GetAttribute("id");
    }

    /// <summary>
    /// Always produces a 500 response. The error code is the SOAP faultcode when it is present and
    /// not blank, otherwise "InternalError", and the message is the human-readable fault text.
    /// </summary>
    internal static IODataResponse ProcessSoapFault(XmlDocument responseDocument) {
      var errorText = Soap.GetHumanReadableFaultMessage(responseDocument);
      // Matching by local name and namespace URI accepts an envelope in either the standard SOAP
      // envelope namespace or no namespace at all.
      XmlNode faultCode = responseDocument.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                            "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                            "/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/faultcode");
      return new JSONResponse(JSONBuilder.FormatErrorMessage((faultCode!=null && !string.IsNullOrWhiteSpace(faultCode.InnerText))?faultCode.InnerText:"InternalError", errorText, isJson: true), (int)HttpStatusCode.InternalServerError);
    }

    internal static XmlDocument GetAmlRequestDocument(IODataRules oDataRules, string requestBody, IODataMetadata metadata,
      IGuidModule guidModule) {
      // A fresh builder is made for each call, using the caller's guid module.
      AMLBuilder amlBuilder = new AMLBuilder(oDataRules, metadata, guidModule);
      var amlRequestDocument=amlBuilder.Parse(requestBody);
      return amlRequestDocument;
    }

    /// <summary>
    /// Returns null unless a GET whose last segment is exactly "$value" (case-sensitive) succeeded
    /// and the result node is a File item. In that case it returns an empty 303 See Other response
    /// whose Location is the directed vault read URL for the file.
    /// </summary>
    internal static IODataResponse RedirectToVaultIfNeeded(IODataRules oDataRules, XmlDocument responseDocument, IServerConnection connection){
      IODataResponse odataResponse = null;
      if(!Soap.HasAnyFault(responseDocument) && oDataRules.RequestHttpMethod == HttpRequestMethod.Get &&
        oDataRules.ResourceSegments.Last().SegmentName.Equals("$value", StringComparison.Ordinal)){
        // This means that the user is trying to get only the 'File'-record. It is represented by aml like this:
        // "<Item type="File" select="locked_by_id,filename" id="1d6880e5329d4da5aedcb8a458ea60c0" action="get" />"
        // We need to redirect the request to Vault, so it will be processed there.
        XmlElement fileElement = responseDocument.SelectSingleNode(oDataRules.ResultXPath) as XmlElement;
        if(fileElement != null && fileElement.GetAttribute("type").Equals("File", StringComparison.OrdinalIgnoreCase)){
          // The id comes from the first of three sources that gives it: the id attribute, then the
          // id of a File child Item, then the element's inner text.
          string id = fileElement.GetAttribute("id");
          if(string.IsNullOrEmpty(id)){ //Older versions of Vault(12.0 patch 01 or older?) do not send element's id,  vaultId or locked_by_id back to Server.
            XmlElement unlockedFileElement = fileElement["Item"]; //Unlocked 'File'-records contain an extra Item element.
            if(unlockedFileElement != null && unlockedFileElement.GetAttribute("type").Equals("File", StringComparison.OrdinalIgnoreCase)){ //Double-check just in case VAULTGET changes in future.
              id = unlockedFileElement.GetAttribute("id");
            }
            else{ // If it is not there, get the file id from text and add it as id-attribute.
              id = fileElement.InnerText;
            }
          }
          string fileUrl = connection.getFileUrl(id, UrlType.DirectedVaultReadUrl, VaultUrlType.SourceVaultServer);
          odataResponse = new TextResponse(string.Empty, (int)HttpStatusCode.SeeOther);
          odataResponse.Headers.Add("Location", fileUrl);
        }
      }
      return odataResponse;
    }

    /// <summary>
    /// The checks run in order, so an exception matching several branches gets the first. The
    /// mapping is ArgumentException (including its subclasses) to 400, ItemNotFoundException to
    /// 404, FormatException to 415, NotImplementedException to 501 and InnovatorServerException to
    /// 400. Anything else becomes 500, and only that last case is logged.
    /// </summary>
    internal static IODataResponse ProcessException(Exception ex, ILogger logger) {
      IODataResponse response;

      if (ex is ArgumentException) {
        response = new JSONResponse(JSONBuilder.FormatErrorMessage("BadRequest", ex.Message, isJson: true),
          (int) HttpStatusCode.BadRequest);
      }
      else if (ex is ItemNotFoundException) {
        response = new JSONResponse(JSONBuilder.FormatErrorMessage("NotFound", ex.Message, isJson: true),
          (int) HttpStatusCode.NotFound);
      }
      else if (ex is FormatException) {
        response = new JSONResponse(JSONBuilder.FormatErrorMessage("UnsupportedMediaType", ex.Message, isJson: true), (int)HttpStatusCode.UnsupportedMediaType);
      }
      else if (ex is NotImplementedException) {
        response = new JSONResponse(JSONBuilder.FormatErrorMessage("NotImplemented", ex.Message, isJson: true), (int)HttpStatusCode.NotImplemented);
      }
      else if (ex is InnovatorServerException) {
        var innovatorException = ex as InnovatorServerException;
        var responseDocument = innovatorException.ToSoapFault();
        var errorMessage = Soap.GetHumanReadableFaultMessage(responseDocument);
        XmlNode faultCode = responseDocument.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                              "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                              "/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/faultcode");
        // Unlike ProcessSoapFault, blank faultcode text is kept as it is, "400" is used only when
        // the faultcode node is missing, and the status is always 400.
        response = new JSONResponse(JSONBuilder.FormatErrorMessage((faultCode!=null)?faultCode.InnerText:"400", errorMessage, isJson: true), (int)HttpStatusCode.BadRequest);
      }
      else {
        logger.LogError(ex, ex.Message);
        response = new JSONResponse(JSONBuilder.FormatErrorMessage("InternalError", ex.Message, isJson: true), (int)HttpStatusCode.InternalServerError);
      }
      return response;
    }

    internal static void TransformAmlFromAddToGet(XmlDocument amlDocument, XmlDocument responseDocument, ref IODataRules odataRules, IODataMetadata metadata, IInnovatorRequestsExecutor requestsExecutor, ILogger logger) {
      // Let's say our url is /odata/a_Typename == PUT /innovator/proc.aspx?__action=Add&__type=Typename&__select=* 
      // Then aml document result would be something like this: <Result><Item type="Typename" id="AddedId" action="add"><Property>PropertyValue</Property></Item></Result>
      var amlNodes = amlDocument.SelectNodes("//Item");
      // Every Item, including nested relationships and related items, is switched to get so that
      // the follow-up request only reads.
      foreach (XmlElement element in amlNodes) {
        element.SetAttribute("action", "get");
      }

      // The first Item in the response is the one just added or edited, and its id is placed on
      // the first Item of the request. A null response is tolerated.
      var resultTopNode = responseDocument?.SelectSingleNode("//Item") as XmlElement;
      if (resultTopNode != null && amlNodes.Count > 0) {
        ((XmlElement)amlNodes[0]).SetAttribute("id", resultTopNode.GetAttribute("id"));
      }

      var amlTopNode = amlDocument.SelectSingleNode("//Item") as XmlElement;
      // Only the top Item is walked. The ids of its relationships and related items are looked up
      // again, starting from the top Item's id.
      if (NeedUpdateRelationshipsIDs(odataRules, metadata)) {
        EnumeratePropertiesAndUpdateTheirRelationshipsIDs(amlTopNode, requestsExecutor, metadata, logger);
      }
            
      // aml will become something like this: /aml=<Item id="AddedId" type="Typename" select="*" action="get">     
      // because query options changed we need to recreate innovator url parameters in our ODataRules object

      NameValueCollection queryOptionsCollection = new NameValueCollection(odataRules.QueryOptions.RawQueryOptionsCollection);
      // Turning "//Result" into "/" moves the result path onto the request document; for example
      // "//Result/Item" becomes "//Item".
      queryOptionsCollection["$expand"] = GetExpandStatementForItem(amlDocument.SelectSingleNode(odataRules.ResultXPath.Replace("//Result", "/")));
      // The URL, service root, method and headers are kept. Only the query options change, and the
      // caller receives the new rules through ref.
      odataRules = new ODataRules(odataRules.RequestUrl, odataRules.ServiceRootUrl, odataRules.RequestHttpMethod.ToString(), odataRules.RequestHeaders, queryOptionsCollection, metadata);
    }

    /// <summary>
    /// A null node does nothing. Each relationship first gets its new id, with the parent's new id
    /// as source. That id is then the source for its nested Relationships and the owner for its
    /// property lookups, which is why it is set before the recursion.
    /// </summary>
    internal static void UpdateRelationshipsIds(XmlNode relationshipsNode, IInnovatorRequestsExecutor requestsExecutor, IODataMetadata metadata, string newSourceId, ILogger logger) {
      if (relationshipsNode != null) {
        foreach (XmlElement relationship in relationshipsNode.SelectNodes("./Item")) {
          string relationshipId = GetNewRelationshipId(relationship, requestsExecutor, newSourceId, logger);
          relationship.SetAttribute("id", relationshipId);
          var subRelationshipNode = relationship.SelectSingleNode("./Relationships");
          UpdateRelationshipsIds(subRelationshipNode, requestsExecutor, metadata, relationshipId, logger);
          EnumeratePropertiesAndUpdateTheirRelationshipsIDs(relationship, requestsExecutor, metadata, logger);
        }
      }
    }

    /// <summary>
    /// Expects the item's id to be current already. For each property the metadata lists for the
    /// item's type, except created_by_id and modified_by_id, a nested Item has its id replaced by
    /// the value stored on the owning item, and the method then recurses into it. Finally the
    /// item's relationships are resolved with the item's id as source.
    /// </summary>
    internal static void EnumeratePropertiesAndUpdateTheirRelationshipsIDs(XmlElement item, IInnovatorRequestsExecutor requestsExecutor, IODataMetadata metadata, ILogger logger) {
      //item properties
      foreach (var itemPropertyName in metadata.GetItemPropertiesNamesForItemType(item.GetAttribute("type"))) {
        if (IsPropertyUnprocessable(itemPropertyName))
          continue;
        // Only properties that hold a nested Item element are looked up; plain values need no new
        // id.
        XmlElement itemPropertyValue = item.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "./{0}/Item", itemPropertyName)) as XmlElement;
        if (itemPropertyValue != null) {
          XmlDocument relatedItemQuery = BaseXml.CreateNewXMLDocument("<Item action='get' related_expand='0' />");
          relatedItemQuery.DocumentElement.SetAttribute("type", item.GetAttribute("type"));
          relatedItemQuery.DocumentElement.SetAttribute("id", item.GetAttribute("id"));
          relatedItemQuery.DocumentElement.SetAttribute("select", itemPropertyName);
          var relatedItemResponse = requestsExecutor.ApplyAML(relatedItemQuery, HttpRequestMethod.Get);
          // Any fault while reading the property ends the whole update with an ArgumentException,
          // which ProcessException maps to 400.
          if (Soap.HasAnyFault(relatedItemResponse)) {
            throw new ArgumentException("Can not get new version of related item");
          }
          string relatedItemId = AmlXml.GetItemProperty(relatedItemResponse.SelectSingleNode("//Result/Item") as XmlElement, itemPropertyName);
          itemPropertyValue.SetAttribute("id", relatedItemId);
          EnumeratePropertiesAndUpdateTheirRelationshipsIDs(itemPropertyValue, requestsExecutor, metadata, logger);
        }
      }
      UpdateRelationshipsIds(item.SelectSingleNode("Relationships"), requestsExecutor, metadata, item.GetAttribute("id"), logger);
    }

    /// <summary>
    /// Strips the 8-character "$expand=" prefix. For
    /// &lt;Item&gt;&lt;owned_by_id&gt;&lt;Item/&gt;&lt;/owned_by_id&gt;&lt;Relationships&gt;&lt;Item
    /// type="Rel"/&gt;&lt;/Relationships&gt;&lt;/Item&gt;, "$expand=owned_by_id,Rel" becomes
    /// "owned_by_id,Rel".
    /// </summary>
    internal static string GetExpandStatementForItem(XmlNode item) {
      var result = GetExpandStatementByItem(item);
      if (!string.IsNullOrWhiteSpace(result)) {
        //we need to remove "$expand=" from beginning of the result string
        return result.Substring(8, result.Length - 8);
      }

      return result;
    }

    /// <summary>
    /// A child counts only when it is Relationships or has a direct Item child. Inner results keep
    /// their prefix inside the parentheses, so owned_by_id/Item/manager/Item gives
    /// "owned_by_id($expand=manager)". A blank result is returned without the prefix.
    /// </summary>
    private static string GetExpandStatementByItem(XmlNode item) {
      var expandStatementsList = new List<string>();
      foreach (XmlNode childNode in item.ChildNodes) {
        if (childNode.Name == "Relationships") {
          expandStatementsList.Add(GetExpandStatementForRelationships(childNode));
        }
        else if (childNode.SelectSingleNode("Item") != null) {
          var propertyExpandStatementForItem = childNode.Name;
          var insideSelectExpandStatement =
            GetExpandStatementByItem(childNode.SelectSingleNode("Item"));
          if(!string.IsNullOrEmpty(insideSelectExpandStatement)) propertyExpandStatementForItem += "(" + insideSelectExpandStatement + ")";
          expandStatementsList.Add(propertyExpandStatementForItem);
        }
      }
      var expandStatement = string.Join(",", expandStatementsList);
      if (expandStatementsList.Count > 0) expandStatement = "$expand=" + expandStatement;
      return expandStatement;
    }

    /// <summary>
    /// Builds one entry per relationship type, and when the same type appears more than once the
    /// longest statement is kept. For two Rel items, one plain and one holding related_id/Item,
    /// "Rel($expand=related_id)" wins over "Rel".
    /// </summary>
    internal static string GetExpandStatementForRelationships(XmlNode relationshipsNode) {
      var expandStatementsDictionary = new Dictionary<string, string>();
      foreach (XmlElement childNode in relationshipsNode.ChildNodes) {
        var relationshipType = childNode.GetAttribute("type");
        var relationshipExpandStatement = relationshipType;
        //select related properties
        var relationshipItemExpandStatement = GetExpandStatementByItem(childNode);
        if (!string.IsNullOrEmpty(relationshipItemExpandStatement)) {
          relationshipExpandStatement += "(" + relationshipItemExpandStatement + ")";
        }
        //declare expand statements for this relationship(if exist)
        string expandStatement;
        expandStatementsDictionary.TryGetValue(relationshipType, out expandStatement);
        if (expandStatement == null)
          expandStatement = string.Empty;
        //try to find biggest statement from existent to future (e.g. we maybe select id only in first query, but we maybe select title in the next, so find and select biggest)
        if (expandStatement.Length < relationshipExpandStatement.Length)
          expandStatement = relationshipExpandStatement;
        expandStatementsDictionary[relationshipType] = expandStatement;
      }
      return string.Format("{0}", string.Join(",", expandStatementsDictionary.Values));
    }

    /// <summary>
    /// Splits the text into CRLF lines, skipping empty ones, and splits each line at its first
    /// colon only. Lines without a colon are dropped, and names and values are trimmed, so "Host:
    /// h:8080" gives Host="h:8080". Null or blank input gives an empty collection.
    /// </summary>
    internal static NameValueCollection HeadersStringToCollection(string data) {
      NameValueCollection headersCollection = new NameValueCollection();
      if (!string.IsNullOrWhiteSpace(data)) {
        // RB-9962: getfile ODataFunctionality+ACL will get null-pointer exception. It doesn't have any data, so no need to construct the header properties.
        var headers = data.Split(new []{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
        foreach (var header in headers) {
          var parts = header.Split(new[] { ':' }, 2);
          if (parts.Length == 2)
            headersCollection.Add(parts[0].Trim(), parts[1].Trim());
        }
      }

      return headersCollection;
    }

    //It should be preprocessed before than "ODataFunctionality" will get header values.
    internal static string FixUrlsInBatchRequest(string content, Uri serviceRoot) {
      serviceRoot = new Uri(serviceRoot.ToString().TrimEnd(new[] { '/' }) + "/");
      // Matches a request line that follows a blank line, for one of five methods with HTTP/1.1,
      // together with its headers up to the next blank line. Singleline lets the lazy groups cross
      // line breaks; any other request line is left untouched.
      var regex = new Regex(@"(?:\r\n\r\n)(?<method>POST|GET|PATCH|DELETE|PUT)\s(?<url>.*?)\s(?<protocol>HTTP/1.1)(?<headers>.*?)\r\n\r\n", RegexOptions.Singleline);
      return regex.Replace(content, (match) => {
        StringBuilder sb = new StringBuilder();
        var headers = HeadersStringToCollection(match.Groups["headers"].Value);
        if(!headers.AllKeys.Contains("host", StringComparer.OrdinalIgnoreCase)) { //odata relative path - replace with absolute path
          if(!Uri.TryCreate(match.Groups["url"].Value?.TrimStart('/'),UriKind.Absolute, out Uri url)){
            // The untrimmed URL is resolved here, so "/odata/Part" is taken relative to the host
            // root rather than to the service root.
            url = new Uri(serviceRoot, match.Groups["url"].Value);
          }
          var hostPortInformation = (url.Port != 80 ? ":" + url.Port.ToString(CultureInfo.InvariantCulture) : string.Empty);
          var hostHeaderValue = url.Host + hostPortInformation;
          headers.Add("Host", hostHeaderValue);
          sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n\r\n{0} {1} {2}\r\n", match.Groups["method"].Value, url.PathAndQuery, match.Groups["protocol"].Value);
          // Headers are written again from the NameValueCollection, so a repeated header name
          // comes out once, with its values joined by commas.
          foreach (var key in headers.AllKeys) {
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}\r\n", key, headers[key]);
          }
          sb.AppendWindowsLine();
          return sb.ToString();
        }
        else if(Uri.TryCreate(match.Groups["url"].Value?.TrimStart('/'),UriKind.Absolute,out Uri url)) {
          sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n\r\n{0} {1} {2}\r\n", match.Groups["method"].Value, url.PathAndQuery, match.Groups["protocol"].Value);
          foreach (var key in headers.AllKeys) {
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}\r\n", key, headers[key]);
          }
          sb.AppendWindowsLine();
          return sb.ToString();
        }
        return match.ToString();
      });
    }

    private static bool IsPropertyUnprocessable(string itemPropertyName) {
      // The comparer makes "Created_By_Id" count as unprocessable too.
      return UnprocessableProperties.Contains(itemPropertyName, StringComparer.OrdinalIgnoreCase);
    }
    internal static void PostProcessCountQueryOptionIfNeeded(ref XmlDocument responseDocument, IODataRules odataRules, IODataMetadata metadata,
      IInnovatorRequestsExecutor innovatorRequestExecutor) {
      // Applies only to GET. The query is URL-decoded first, so "%24count%3Dtrue" matches, and the
      // regex ignores case and allows spaces around "=". "$count=false" leaves the response
      // unchanged.
      if (odataRules.RequestHttpMethod == HttpRequestMethod.Get && Regex.Match(HttpUtility.UrlDecode(odataRules.RequestUrl.Query), @"\$count\s*=\s*true", RegexOptions.IgnoreCase).Success) {
        // This builder uses a new GuidModuleInternal instead of the request's guid module, and the
        // processor may replace the response document through ref.
        var amlBuilder = new AMLBuilder(odataRules, metadata, new GuidModuleInternal());
        var countQueryOptionProcessor = new CountQueryOptionProcessor(odataRules, metadata, innovatorRequestExecutor, amlBuilder);
        countQueryOptionProcessor.SetCountQueryDataToResponse(ref responseDocument);
      }
    }
  }
}
