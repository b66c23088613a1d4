/*
 * Converts AML item XML into OData request descriptions and into OData JSON entity payloads.
 * ItemToRequestData picks the path: a single Item goes through ProcessSingleItem, and several
 * Items go through ProcessAML, which wraps each single-item result in one multipart $batch body.
 * For a standard action, GetResourcePathAndXPath chooses the URL, HTTP method and the XPath of the
 * element whose JSON becomes the body. GET requests take their query string from QueryOptions, and
 * all other requests take their body from TransformToJSON. While building JSON, the request
 * executor is called only to look up the id of a referenced item that is given by criteria instead
 * of an id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.OData
{
	/// <summary>
	/// Stateless helpers; every method works only on its arguments, and the XML elements it creates
	/// belong to the caller's document or to a new document.
	/// </summary>
	internal static class AmlTransformer
    {
        /// <summary>
        /// Actions that map onto OData verbs. IsMethodCall treats any other action as a server
        /// method call, including an empty string when the attribute is absent. The comparison is
        /// case-sensitive, so "Add" counts as a method call.
        /// </summary>
        private static readonly string[] StandardActions = new[]
        {
		    "get",
		    "add",
            "create",
            "update",
            "merge",
            "delete",
		    "purge",
            "edit"
	    };

        /// <summary>
        /// Produces the indented JSON text that ProcessSingleItem sends as the request body for
        /// non-GET standard actions.
        /// </summary>
        internal static string TransformToJSON(XmlElement itemElement, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor)
        {
            return JsonSerializeHelper.SerializeJObject(TransformToJSONObject(itemElement, metadata, requestExecutor), Newtonsoft.Json.Formatting.Indented);
        }

        internal static JObject TransformToJSONObject(XmlElement itemElement, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor)
        {
            return ProcessItem(itemElement, metadata, requestExecutor);
        }

        private static JObject ProcessItem(XmlElement itemElement, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor)
        {
            JObject resultObject = new JObject();

            var typeName = itemElement.GetAttribute("type");
            var id = itemElement.GetAttribute("id");
            var action = itemElement.GetAttribute("action");

            if ("delete".Equals(action, StringComparison.Ordinal))
            {
                return resultObject;
            }
            else if ("purge".Equals(action, StringComparison.Ordinal))
            {
                resultObject.Add(new JProperty("@aras.action", action));
                return resultObject;
            }
            else if (!"get".Equals(action, StringComparison.Ordinal))
            {
                resultObject.Add(new JProperty("@aras.action", action));
            }

            if (!string.IsNullOrEmpty(typeName))
            {
                // The type name is wrapped in quotes and parsed, so the token is a JSON string.
                resultObject.Add("@odata.type", JToken.Parse("\"" + typeName + "\""));
            }

            if (!string.IsNullOrEmpty(id))
            {
                resultObject.Add("id", JToken.Parse("\"" + id + "\""));
            }

            // Every direct child element except Relationships is a property. Assigning through the
            // indexer means a repeated element name keeps the last value.
            var properties = itemElement.SelectNodes("*[name()!='Relationships']");
            foreach (XmlElement property in properties)
            {
                var jProperty = ProcessProperty(itemElement, property, metadata, requestExecutor);
                resultObject[jProperty.Name] = jProperty.Value;
            }

            // Relationship arrays are added after all scalar and reference properties.
            return ProcessRelationships(resultObject, itemElement, metadata, requestExecutor);
        }

        /// <summary>
        /// Groups relationship Items into arrays keyed by their type attribute, creating each array
        /// on its first occurrence. For example, two Items of type "BOM" become "BOM": [ {...},
        /// {...} ], and each element is built recursively by ProcessItem.
        /// </summary>
        private static JObject ProcessRelationships(JObject resultObject, XmlElement itemNode, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor)
        {
            if (itemNode["Relationships"] != null)
            {
                var relationships = itemNode["Relationships"].SelectNodes("./Item");
                foreach (XmlElement relationship in relationships)
                {
                    var type = relationship.GetAttribute("type");
                    if (resultObject[type] == null)
                    {
                        resultObject.Add(type, new JArray());
                    }

                    ((JArray)resultObject[type]).Add(ProcessItem(relationship, metadata, requestExecutor));
                }
            }

            return resultObject;
        }

        private static JProperty ProcessProperty(XmlElement parentElement, XmlElement propertyElement, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor)
        {
            string name = propertyElement.LocalName;
            if (propertyElement.GetAttribute("is_null") == "1")
            {
                return new JProperty(name, null);
            }

            string realPropValue;
            string realPropTypeName;
            // The related type comes from the nested Item's type attribute when present, otherwise
            // from metadata for the parent type and this property name.
            if (propertyElement["Item"] != null && propertyElement["Item"].HasAttribute("type"))
            {
                realPropTypeName = propertyElement["Item"].GetAttribute("type");
            }
            else
            {
                try
                {
                    realPropTypeName = metadata.GetTypeOfRelatedItem(parentElement.GetAttribute("type"), name);
                }
                catch (ItemNotFoundException)
                {
                    // workaround to handle case when prop type name retrieval on on relationship name
                    realPropTypeName = null;
                }
                catch (ArgumentNullException)
                {
                    // A null type means the property is later emitted as plain text instead of a
                    // bind reference.
                    realPropTypeName = null;
                }
            }

            // A nested Item that only identifies an existing item becomes a reference to it, not
            // inline content.
            if (propertyElement["Item"] != null &&
                (!propertyElement["Item"].HasAttribute("action") ||
                 "get".Equals(propertyElement["Item"].GetAttribute("action"), StringComparison.Ordinal)))
            {
                string propItemId = propertyElement["Item"].GetAttribute("id");
                if (string.IsNullOrEmpty(propItemId))
                {
                    // When the nested Item has no id, it is run as an AML get, and the id is read
                    // from the response at //Result/Item/id.
                    XmlDocument searchItemDoc = BaseXml.CreateNewXMLDocument(propertyElement["Item"].OuterXml);
                    propItemId = AmlXml.GetItemProperty(requestExecutor.ApplyAML(searchItemDoc, HttpRequestMethod.Get), "//Result/Item/id");
                }

                if (string.IsNullOrEmpty(propItemId))
                {
                    // A reference needs a single id, so criteria that yield no id stop the
                    // conversion here.
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Getting related items using filtering is not implemented. Criteria: {0}", propertyElement["Item"].OuterXml));
                }

                realPropValue = string.Format(CultureInfo.InvariantCulture, "{0}('{1}')", realPropTypeName, propItemId);
                name = string.Format(CultureInfo.InvariantCulture, "{0}@odata.bind", name);
                return new JProperty(name, realPropValue);
            }

            // Reached only when the nested Item has an action other than "get". Any such action
            // except "skip" is serialized inline as a nested entity, with its own "@aras.action".
            if (propertyElement["Item"] != null && !"skip".Equals(propertyElement["Item"].GetAttribute("action"), StringComparison.Ordinal))
            {
                return new JProperty(propertyElement.LocalName, ProcessItem(propertyElement["Item"], metadata, requestExecutor));
            }

            // Here there is either no nested Item, or a nested Item with action "skip". A known
            // related type turns the id into a bind reference. Without a nested Item, the element
            // text is used as the id.
            if (!string.IsNullOrEmpty(realPropTypeName))
            {
                string id = propertyElement["Item"] != null ?
                    propertyElement["Item"].GetAttribute("id") :
                    propertyElement.InnerText;

                realPropValue = string.Format(CultureInfo.InvariantCulture, "{0}('{1}')", realPropTypeName, id);
                name = string.Format(CultureInfo.InvariantCulture, "{0}@odata.bind", name);
            }
            else
            {
                // Plain properties keep their raw text, so numbers and booleans are emitted as
                // JSON strings.
                realPropValue = propertyElement.InnerText;
            }

            return new JProperty(name, realPropValue);
        }

        /// <summary>
        /// True for any action outside StandardActions; such items are sent as POST requests to a
        /// bound "method." path.
        /// </summary>
        private static bool IsMethodCall(XmlElement item)
        {
            var action = item.GetAttribute("action");
            return !StandardActions.Contains(action);
        }

        /// <summary>
        /// Accepts either Item children directly under the given element or under an AML wrapper;
        /// the wrapper is checked only when there are no direct Item children. Two or more Items
        /// produce one $batch request, and exactly one produces a plain request.
        /// </summary>
        internal static XmlElement ItemToRequestData(XmlElement item, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor, IGuidModule guidModule)
        {
            var itemNodes = item.SelectNodes("Item");
            if (itemNodes.Count == 0)
            {
                itemNodes = item.SelectNodes("./AML/Item");
            }

            if (itemNodes.Count > 1)
            {
                return ProcessAML(itemNodes, metadata, requestExecutor, guidModule);
            }

            if (itemNodes.Count == 1)
            {
                return ProcessSingleItem(itemNodes[0] as XmlElement, metadata, false, requestExecutor);
            }

            // Zero Items in both places is an error.
            throw new ArgumentException("Items in AML were not found");
        }

        /// <summary>
        /// Returns a new Item element carrying url, method, request_body and headers. It is created
        /// in the input's document but not attached to it. When forAml is true, headers are written
        /// as "Name: value" lines for a batch part; otherwise they are a JSON object.
        /// </summary>
        private static XmlElement ProcessSingleItem(XmlElement itemNode, IODataMetadata metadata, bool forAml, IInnovatorRequestsExecutor requestExecutor)
        {
            IDictionary<string, string> headers = new Dictionary<string, string>();
            string resourcePath;
            string queryOptions = string.Empty;
            // Items with a where attribute are rejected before any other processing.
            if (itemNode.HasAttribute("where"))
            {
                throw new NotImplementedException("Where condition is not implemented");
            }

            string itemBody;
            string itemAction = itemNode.GetAttribute("action");
            HttpRequestMethod requestMethod;
            // Method calls are bound to one item when an id is present, for example
            // Part('A1')/method.Promote; otherwise they are bound to the type, as in
            // Part/method.Promote. The whole Item, attributes included, becomes the POST body.
            if (IsMethodCall(itemNode))
            {
                if(itemNode.HasAttribute("id"))
                {
                    resourcePath = string.Format(CultureInfo.InvariantCulture, "{0}('{1}')/method.{2}", itemNode.GetAttribute("type"), itemNode.GetAttribute("id"), itemAction);
                } else
                {
                    resourcePath = string.Format(CultureInfo.InvariantCulture, "{0}/method.{1}", itemNode.GetAttribute("type"), itemAction);
                }

                itemBody = JsonSerializeHelper.SerializeXmlNode(itemNode, Newtonsoft.Json.Formatting.Indented, true);
                // Renames JSON keys that start with "@", which is how attributes appear in the
                // serialized XML. For example, "@type": becomes "@aras.type":. Only keys are
                // matched, because the pattern requires the closing quote and a colon.
                var regExp = new Regex("\"(@.*?)\":");
                itemBody = regExp.Replace(itemBody, match => match.Value.Replace("@", "@aras."));
                requestMethod = HttpRequestMethod.Post;
            }
            else
            {
                string xpathToBody;

                // requestMethod is a verb string such as "PATCH"; the parse ignores case and maps
                // it onto the enum.
                GetResourcePathAndXPath(itemNode, out resourcePath, out xpathToBody, out string requestMethodString);
                requestMethod = (HttpRequestMethod)Enum.Parse(typeof(HttpRequestMethod), requestMethodString, true);
                // A minimal-response preference is asked for only when doGetItem is "0" and the
                // verb is PATCH or DELETE; GET and POST never get it.
                if (itemNode.GetAttribute("doGetItem") == "0" && requestMethod != HttpRequestMethod.Get && requestMethod != HttpRequestMethod.Post)
                {
                    headers.Add("Prefer", "return=minimal");
                }

                // maxRecords adds a page-size preference to any existing Prefer value. For
                // example, doGetItem="0", PATCH and maxRecords="50" give
                // "return=minimal;odata.maxpagesize=50", while a GET with maxRecords="50" gives
                // only "odata.maxpagesize=50".
                if (itemNode.HasAttribute("maxRecords"))
                {
                    if (headers.ContainsKey("Prefer"))
                    {
                        headers["Prefer"] += ";odata.maxpagesize=" + itemNode.GetAttribute("maxRecords");
                    } else
                    {
                        headers["Prefer"] = "odata.maxpagesize=" + itemNode.GetAttribute("maxRecords");
                    }
                }

                itemBody = string.Empty;
                // GET requests carry their criteria in the query string and have an empty body.
                // Every other verb sends the JSON of the element found at xpathToBody.
                if (requestMethod == HttpRequestMethod.Get)
                {
                    queryOptions = QueryOptions.ParseFromXmlItem(itemNode, metadata).ToString();
                }
                else
                {
                    var bodyNode = itemNode.SelectSingleNode(xpathToBody) as XmlElement;
                    var bodyNodeAction = bodyNode.GetAttribute("action");
                    // add, create and merge may carry inline related entities (deep insert); every
                    // other action rejects nested Items other than "get" references.
                    if (bodyNodeAction != "add" && bodyNodeAction != "create" && bodyNodeAction != "merge")
                    {
                        // In other cases, the entity in request body MUST NOT contain related entities as inline content. Otherwise, the service MUST return an error indicating that the request could not be processed.
                        var relatedElementsInEntity = bodyNode.SelectNodes("./*/Item[not(@action='get')]").Count;
                        if (relatedElementsInEntity > 0 && bodyNode.ChildNodes.Count > 0)
                        {
                            throw new ArgumentException("The entity in request payload MUST NOT contain related entities as inline content");
                        }
                    }

                    // The body element can be a nested Item and not the top one. For example,
                    // after an update of a single property the XPath is "./owned_by_id/Item", so
                    // only that nested Item is serialized.
                    itemBody = TransformToJSON(itemNode.SelectSingleNode(xpathToBody) as XmlElement, metadata, requestExecutor);
                }

                if (!string.IsNullOrWhiteSpace(queryOptions))
                {
                    // The query string is appended without further encoding, for example
                    // Part?$filter=name eq 'A'&$top=10.
                    resourcePath = resourcePath + "?" + queryOptions;
                }
            }

            var itemElement = itemNode.OwnerDocument.CreateElement("Item");
            XmlItem.SetItemProperty(itemElement, "url", resourcePath);
            // The enum name is upper-cased, so Patch becomes "PATCH".
            XmlItem.SetItemProperty(itemElement, "method", requestMethod.ToString().ToUpperInvariant());
            XmlItem.SetItemProperty(itemElement, "request_body", itemBody);

            if (!forAml)
            {
                // A standalone request keeps its headers as JSON, for example
                // {"Prefer":"return=minimal"}, or {} when there are none.
                XmlItem.SetItemProperty(itemElement, "headers", JsonConvert.SerializeObject(headers));
            } else
            {
                XmlItem.SetItemProperty(itemElement, "headers", string.Join("\r\n", headers.Select(x => x.Key + ": " + x.Value)));
            }

            return itemElement;
        }

        /// <summary>
        /// Builds one POST to $batch whose body holds every Item as a part of a single changeset.
        /// Any Item whose action is "get" in any letter case is rejected before any part is
        /// written. Each part is built by ProcessSingleItem with forAml set, so its headers are
        /// already text lines.
        /// </summary>
        internal static XmlElement ProcessAML(XmlNodeList itemNodes, IODataMetadata metadata, IInnovatorRequestsExecutor requestExecutor, IGuidModule guidModule)
        {
            var document = BaseXml.CreateNewXMLDocument("<Item />");
            var itemElement = document.DocumentElement;

            List<XmlElement> items = [];
            foreach (XmlElement itemNode in itemNodes)
            {
                if ("get".Equals(itemNode.GetAttribute("action"), StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotImplementedException("Get method inside batch requests is not implemented");
                }

                items.Add(ProcessSingleItem(itemNode, metadata, true, requestExecutor));
            }

            // Both boundaries get a fresh id from guidModule, so they are distinct within this
            // request.
            var batchBoundary = "batch_" + guidModule.NewId();
            var changesetBoundary = "changeset_" + guidModule.NewId();

            StringBuilder requestBody = new StringBuilder();
            // With no parts, the body is only the closing batch boundary, and no changeset is
            // written.
            if (items.Count > 0)
            {
                requestBody.AppendFormat(CultureInfo.InvariantCulture, "--{0}", batchBoundary);
                requestBody.AppendWindowsLine();
                requestBody.AppendFormat(CultureInfo.InvariantCulture, "Content-Type: multipart/mixed; boundary={0}", changesetBoundary);
                requestBody.AppendWindowsLine();
                requestBody.AppendWindowsLine();

                // Content-ID numbers the parts 1, 2, 3 and so on, in the order of the input Items.
                var contentId = 1;
                foreach (var item in items)
                {
                    // Every part declares a JSON content type ahead of its own headers. Trimming
                    // removes the line break left when a part has no headers, so "Content-Type:
                    // application/json\r\n" becomes a single header line.
                    var itemHeaders = "Content-Type: application/json\r\n" + AmlXml.GetItemProperty(item, "headers");
                    itemHeaders = itemHeaders.Trim('\r', '\n');
                    requestBody.AppendFormat(CultureInfo.InvariantCulture, "--{0}", changesetBoundary);
                    requestBody.AppendWindowsLine();
                    requestBody.Append("Content-Type: application/http");
                    requestBody.AppendWindowsLine();
                    requestBody.AppendFormat(CultureInfo.InvariantCulture, "Content-ID: {0}", contentId);
                    requestBody.AppendWindowsLine();
                    requestBody.AppendWindowsLine();

                    // The request line uses the relative URL from ProcessSingleItem, for example
                    // "PATCH Part('A1') HTTP/1.1".
                    requestBody.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} HTTP/1.1", AmlXml.GetItemProperty(item, "method"), AmlXml.GetItemProperty(item, "url"));
                    requestBody.AppendWindowsLine();
                    requestBody.Append(itemHeaders);
                    // The blank line after the headers separates them from the part body, as HTTP
                    // requires.
                    requestBody.AppendWindowsLine();
                    requestBody.AppendWindowsLine();

                    requestBody.Append(AmlXml.GetItemProperty(item, "request_body"));
                    requestBody.AppendWindowsLine();
                    contentId++;
                }

                // The changeset is closed before the batch boundary that ends the whole body.
                requestBody.AppendFormat(CultureInfo.InvariantCulture, "--{0}--", changesetBoundary);
                requestBody.AppendWindowsLine();
            }

            requestBody.AppendFormat(CultureInfo.InvariantCulture, "--{0}--", batchBoundary);

            XmlItem.SetItemProperty(itemElement, "url", "$batch");
            XmlItem.SetItemProperty(itemElement, "request_body", requestBody.ToString());
            XmlItem.SetItemProperty(itemElement, "method", "POST");

            // The outer Content-Type must name the batch boundary so the receiver can split the
            // parts; doubled braces in the format string produce literal JSON braces.
            var headers = string.Format(CultureInfo.InvariantCulture, "{{\"Content-Type\": \"multipart/mixed; boundary={0}\"}}", batchBoundary);
            XmlItem.SetItemProperty(itemElement, "headers", headers);

            return itemElement;
        }

        /// <summary>
        /// Counts direct children, other than Relationships, that contain an Item element.
        /// GetResourcePathAndXPathForUpdate uses this count to tell whether an update targets
        /// exactly one nested item.
        /// </summary>
        private static int GetCountOfItemProperties(XmlElement item)
        {
            int count = 0;
            if (item.HasChildNodes)
            {
                for (int i = 0; i < item.ChildNodes.Count; i++)
                {
                    if (!item.ChildNodes[i].Name.Equals("Relationships", StringComparison.Ordinal) && item.ChildNodes[i]["Item"] != null)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Refines an update into a request on a single nested item or relationship by appending to
        /// both builders and changing requestMethod. It recurses while the target keeps exactly one
        /// nested child. When neither case matches, the URL and XPath stay unchanged, and the whole
        /// item is sent as PATCH.
        /// </summary>
        internal static void GetResourcePathAndXPathForUpdate(XmlElement item, StringBuilder resourcePathSb, StringBuilder xPathSb, ref string requestMethod)
        {
            requestMethod = "PATCH";
            // An update is rejected if it has more than one child and any child property holds an
            // add or update Item, or if more than one nested Item is not a plain "get" reference.
            if ((item.ChildNodes.Count > 1 && item.SelectNodes("./*/Item[@action='add' or @action='update']").Count != 0) ||
                item.SelectNodes("./*/Item[not(@action='get')]").Count > 1)
            {
                throw new ArgumentException("PATCH request can't contain nested items");
            }

            // With exactly one child that holds an Item, the request moves onto that navigation
            // property. For example, Part('A1') with owned_by_id containing an add Item gives POST
            // Part('A1')/owned_by_id with body XPath "./owned_by_id/Item".
            if (item.ChildNodes.Count == 1 && GetCountOfItemProperties(item) == 1)
            {
                if ("add".Equals(item.ChildNodes[0]["Item"].GetAttribute("action"), StringComparison.Ordinal))
                {
                    requestMethod = "POST";
                    xPathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}/Item", item.ChildNodes[0].Name);
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}", item.ChildNodes[0].Name);
                }
                else if ("delete".Equals(item.ChildNodes[0]["Item"].GetAttribute("action"), StringComparison.Ordinal))
                {
                    requestMethod = "DELETE";
                    xPathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}/Item", item.ChildNodes[0].Name);
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}", item.ChildNodes[0].Name);
                }
                else
                {
                    requestMethod = "PATCH";
                    xPathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}/Item", item.ChildNodes[0].Name);
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}", item.ChildNodes[0].Name);
                    // Any other action on the nested Item keeps PATCH and continues one level
                    // deeper with the same builders.
                    GetResourcePathAndXPathForUpdate(item.ChildNodes[0]["Item"], resourcePathSb, xPathSb, ref requestMethod);
                }
            }
            else if (item.ChildNodes.Count == 1 && item["Relationships"] != null && item["Relationships"].ChildNodes.Count == 1)
            {
                var relationship = item["Relationships"]["Item"];
                if ("add".Equals(relationship.GetAttribute("action"), StringComparison.Ordinal))
                {
                    requestMethod = "POST";
                    xPathSb.Append("/Relationships/Item");
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}", relationship.GetAttribute("type"));
                }
                else if ("delete".Equals(relationship.GetAttribute("action"), StringComparison.Ordinal))
                {
                    requestMethod = "DELETE";
                    xPathSb.Append("/Relationships/Item");
                    // Deleting a relationship removes the reference. For example, type BOM with id
                    // R1 under Part('A1') gives DELETE Part('A1')/BOM/$ref?$id=BOM('R1').
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}/$ref?$id={0}('{1}')", relationship.GetAttribute("type"), relationship.GetAttribute("id"));
                }
                else
                {
                    // Any other relationship action addresses that relationship by key, for
                    // example Part('A1')/BOM('R1'), and recurses into it to look for a deeper
                    // single target.
                    resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "/{0}('{1}')", relationship.GetAttribute("type"), relationship.GetAttribute("id"));
                    requestMethod = "PATCH";
                    xPathSb.Append("/Relationships/Item");
                    GetResourcePathAndXPathForUpdate(item.ChildNodes[0]["Item"], resourcePathSb, xPathSb, ref requestMethod);
                }
            }
        }

        /// <summary>
        /// Maps an Item to its base URL, body XPath and HTTP verb. The URL is Type('id') when id is
        /// non-empty and Type otherwise. The XPath starts at ".", so the body defaults to the Item
        /// itself. Verbs: get becomes GET; add or create becomes POST; delete or purge becomes
        /// DELETE; anything else becomes PATCH refined by GetResourcePathAndXPathForUpdate.
        /// </summary>
        internal static void GetResourcePathAndXPath(XmlElement item, out string resourcePath, out string xPath, out string requestMethod)
        {
            StringBuilder resourcePathSb = new StringBuilder();
            StringBuilder xPathSb = new StringBuilder(".");

            if (!string.IsNullOrEmpty(item.GetAttribute("id")))
            {
                resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "{0}('{1}')", item.GetAttribute("type"), item.GetAttribute("id"));
            }
            else
            {
                resourcePathSb.AppendFormat(CultureInfo.InvariantCulture, "{0}", item.GetAttribute("type"));
            }

            if ("get".Equals(item.GetAttribute("action"), StringComparison.Ordinal))
            {
                requestMethod = "GET";
            }
            else if ("add".Equals(item.GetAttribute("action"), StringComparison.Ordinal) || "create".Equals(item.GetAttribute("action"), StringComparison.Ordinal))
            {
                requestMethod = "POST";
            }
            else if ("delete".Equals(item.GetAttribute("action"), StringComparison.Ordinal) || "purge".Equals(item.GetAttribute("action"), StringComparison.Ordinal))
            {
                requestMethod = "DELETE";
            }
            else
            {
                requestMethod = "PATCH";
                GetResourcePathAndXPathForUpdate(item, resourcePathSb, xPathSb, ref requestMethod);
            }

            resourcePath = resourcePathSb.ToString();
            xPath = xPathSb.ToString();
        }

        /// <summary>
        /// Holds OData system query options for one entity set, nested through Expand for expanded
        /// navigation properties, and renders them as a query string.
        /// </summary>
        internal class QueryOptions : AmlTransformer.IQueryOptions
        {
            /// <summary>
            /// Splits a select entry such as "owned_by_id(name,login_name)" into the name before
            /// the first "(" and everything up to the last ")". For example, "a(b(c))" gives "a"
            /// and "b(c)".
            /// </summary>
            private static readonly Regex NestedExpandRegexp = new Regex(@"(?<expand_prop_name>.*?)\((?<expand_select_statement>.*)\)");

            private QueryOptions()
            {
            }

            /// <summary>
            /// Parses a select attribute for one item type. Plain names are kept only if metadata
            /// lists them or they are "*". An entry with parentheses becomes both a Select name and
            /// an Expand entry built recursively for the related type. Names not known to metadata
            /// are dropped.
            /// </summary>
            private QueryOptions(string itemTypeName, string selectAttributeValue, IODataMetadata metadata)
            {
                var predicateSelect = new List<string>();
                Expand = new Dictionary<string, AmlTransformer.IQueryOptions>();
                Select = predicateSelect;

                var properties = SplitSelectCondition(selectAttributeValue);
                var itemProperties = metadata.GetPropertiesNamesForItemType(itemTypeName);
                foreach (var property in properties)
                {
                    if (NestedExpandRegexp.IsMatch(property))
                    {
                        var match = NestedExpandRegexp.Match(property);
                        if (match.Groups["expand_prop_name"].Value == "*" ||
                            itemProperties.Contains(match.Groups["expand_prop_name"].Value))
                        {
                            string nestedPropertyNavItemTypeName;
                            try
                            {
                                // The related item type drives the nested parse; when metadata
                                // throws ArgumentNullException, the nested parse gets null as its
                                // type name.
                                nestedPropertyNavItemTypeName = metadata.GetTypeOfRelatedItem(itemTypeName, match.Groups["expand_prop_name"].Value);
                            }
                            catch (ArgumentNullException)
                            {
                                nestedPropertyNavItemTypeName = null;
                            }

                            Expand.Add(match.Groups["expand_prop_name"].Value, new AmlTransformer.QueryOptions(nestedPropertyNavItemTypeName, match.Groups["expand_select_statement"].Value, metadata));
                            predicateSelect.Add(match.Groups["expand_prop_name"].Value);
                        }
                    }
                    else if (property == "*" || itemProperties.Contains(property))
                    {
                        predicateSelect.Add(property);
                    }
                }
            }

            /// <summary>
            /// Turns an AML get Item into query options. Child criteria become $filter, nested
            /// Items marked isCriteria="0" become $expand, order_by or orderBy becomes $orderby
            /// (orderBy wins when both are present), and pagesize and page become $top and $skip.
            /// </summary>
            internal static AmlTransformer.IQueryOptions ParseFromXmlItem(XmlElement item, IODataMetadata metadata)
            {
                var queryOptions = new AmlTransformer.QueryOptions();

                queryOptions.Filter = GetFilterByNestedItems(item, string.Empty);

                queryOptions.Expand = GetExpandForItem(item, metadata);

                // Select starts empty, so only the select attribute can add names to it.
                queryOptions.Select = [];
                if (item.HasAttribute("order_by"))
                {
                    queryOptions.OrderBy = item.GetAttribute("order_by");
                }

                if (item.HasAttribute("orderBy"))
                {
                    queryOptions.OrderBy = item.GetAttribute("orderBy");
                }

                if (item.HasAttribute("pagesize"))
                {
                    // A pagesize that is not an integer makes int.Parse throw.
                    queryOptions.Top = int.Parse(item.GetAttribute("pagesize"), CultureInfo.InvariantCulture);
                }
                else
                {
                    queryOptions.Top = 0;
                }

                if (item.HasAttribute("page") && item.HasAttribute("pagesize"))
                {
                    // Skip is the number of rows in earlier pages: page 3 with pagesize 10 gives
                    // (3-1)*10 = 20. Page 0 gives -10, which is raised to 0.
                    queryOptions.Skip = (int.Parse(item.GetAttribute("page"), CultureInfo.InvariantCulture) - 1) * queryOptions.Top;
                    if (queryOptions.Skip < 0)
                    {
                        queryOptions.Skip = 0;
                    }
                }
                else
                {
                    queryOptions.Skip = 0;
                }

                // This must be the last statement of the method to merge select with expand
                if (item.HasAttribute("select"))
                {
                    // Options parsed from select are merged in, so a property expanded both by a
                    // nested Item and by select ends up as one expand entry.
                    AmlTransformer.IQueryOptions selectAndExpand = new AmlTransformer.QueryOptions(item.GetAttribute("type"), item.GetAttribute("select"), metadata);
                    queryOptions.MergeSelectAndExpand(selectAndExpand);
                }

                return queryOptions;
            }

            /// <summary>
            /// Unions the Select names with duplicates removed. Expand entries with the same key
            /// are merged recursively, and new keys are added as they are. The cast holds because
            /// every expand value is created by this class.
            /// </summary>
            private void MergeSelectAndExpand(AmlTransformer.IQueryOptions queryOptions)
            {
                Select = Select.Union(queryOptions.Select);

                foreach (var optionExpand in queryOptions.Expand)
                {
                    if (Expand.ContainsKey(optionExpand.Key))
                    {
                        ((QueryOptions)Expand[optionExpand.Key]).MergeSelectAndExpand(optionExpand.Value);
                    }
                    else
                    {
                        Expand.Add(optionExpand);
                    }
                }
            }

            /// <summary>
            /// Splits on commas only at parenthesis depth zero and trims each piece. For example,
            /// "id, owned_by_id(name,login_name), state" gives "id", "owned_by_id(name,login_name)"
            /// and "state". An empty string gives one empty entry. Unbalanced parentheses throw
            /// after the scan.
            /// </summary>
            private static IEnumerable<string> SplitSelectCondition(string selectCondition)
            {
                IList<string> result = [];
                var parenthesesCount = 0;
                string property;
                var previousCommaIndex = 0;

                for (int i = 0; i < selectCondition.Length; i++)
                {
                    var symbol = selectCondition[i];
                    if (symbol == '(')
                    {
                        parenthesesCount++;
                    }
                    else if (symbol == ')')
                    {
                        parenthesesCount--;
                    }
                    else if (symbol == ',' && parenthesesCount == 0)
                    {
                        property = selectCondition.Substring(previousCommaIndex, i - previousCommaIndex);
                        result.Add(property.Trim());
                        previousCommaIndex = i + 1;
                    }
                }

                property = selectCondition.Substring(previousCommaIndex, selectCondition.Length - previousCommaIndex);
                result.Add(property.Trim());

                if (parenthesesCount != 0)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid select statement near \"{0}\"", selectCondition));
                }

                return result;
            }

            /// <summary>
            /// Names containing a space are bracketed, for example "Part BOM" becomes "[Part BOM]";
            /// other names are returned unchanged.
            /// </summary>
            private static string EscapeRelTypeName(string relTypeName)
            {
                if (relTypeName.IndexOf(' ') != -1)
                {
                    return string.Format(CultureInfo.InvariantCulture, "[{0}]", relTypeName);
                }

                return relTypeName;
            }

            /// <summary>
            /// Builds a $filter expression by joining each child's condition with logicExpression.
            /// and, or and not elements become parenthesized groups. Relationship Items and nested
            /// criteria Items recurse with a longer navigation path, and Items marked
            /// isCriteria="0" are skipped because they become $expand instead. For example,
            /// &lt;state&gt;Released&lt;/state&gt;&lt;or&gt;&lt;name
            /// condition="like"&gt;A%&lt;/name&gt;&lt;name
            /// condition="like"&gt;%B&lt;/name&gt;&lt;/or&gt; gives "state eq 'Released' and
            /// (startswith(name, 'A') or endswith(name, 'B'))".
            /// </summary>
            private static string GetFilterByNestedItems(XmlElement item, string parentFilterPath, string logicExpression = "and")
            {
                var filter = string.Empty;

                foreach (XmlElement property in item.ChildNodes)
                {
                    string propName;
                    if (string.IsNullOrWhiteSpace(parentFilterPath))
                    {
                        propName = property.LocalName;
                    }
                    else
                    {
                        propName = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", parentFilterPath, property.LocalName);
                    }

                    string filterCondition;
                    if (property.Name.Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        // Logical groups pass on parentFilterPath, not propName, so conditions
                        // inside them keep the same navigation prefix as their siblings.
                        filterCondition = string.Format(CultureInfo.InvariantCulture, "({0})", GetFilterByNestedItems(property, parentFilterPath, "and"));
                    }
                    else if (property.Name.Equals("or", StringComparison.OrdinalIgnoreCase))
                    {
                        filterCondition = string.Format(CultureInfo.InvariantCulture, "({0})", GetFilterByNestedItems(property, parentFilterPath, "or"));
                    }
                    else if (property.Name.Equals("not", StringComparison.OrdinalIgnoreCase))
                    {
                        filterCondition = string.Format(CultureInfo.InvariantCulture, "not ({0})", GetFilterByNestedItems(property, parentFilterPath, "and"));
                    }
                    else if (property.Name == "Relationships")
                    {
                        var relationships = property.SelectNodes("Item");
                        foreach (XmlElement relationship in relationships)
                        {
                            if (!string.Equals(relationship.GetAttribute("isCriteria"), "0", StringComparison.Ordinal))
                            {
                                string relatedNavigationPath;
                                if (string.IsNullOrWhiteSpace(parentFilterPath))
                                {
                                    // At the top level the relationship type alone is the
                                    // navigation path; inside a nested item it is appended after
                                    // the parent path.
                                    relatedNavigationPath = EscapeRelTypeName(relationship.GetAttribute("type"));
                                }
                                else
                                {
                                    relatedNavigationPath = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", parentFilterPath, EscapeRelTypeName(relationship.GetAttribute("type")));
                                }

                                filterCondition = GetFilterByNestedItems(relationship, relatedNavigationPath);
                                // Each relationship's conditions are joined into the filter here,
                                // and empty results are skipped; the continue below bypasses the
                                // shared join at the end of the loop.
                                filter = string.Join(" " + logicExpression + " ", new string[] { filter, filterCondition }.Where(x => !string.IsNullOrEmpty(x)));
                            }
                        }

                        // we should not process any other entities except "Relationships"
                        continue;
                    }
                    else if (property["Item"] != null && property["Item"].GetAttribute("isCriteria") != "0")
                    {
                        // A nested criteria Item filters through the navigation property. For
                        // example, owned_by_id/Item with <name>Admin</name> gives
                        // "owned_by_id/name eq 'Admin'".
                        filterCondition = GetFilterByNestedItems(property["Item"], propName, "and");
                    }
                    else if (property["Item"] != null && property["Item"].GetAttribute("isCriteria") == "0")
                    {
                        // we should not process any other entities except "nested item with isCriteria=1"
                        continue;
                    }
                    else
                    {
                        filterCondition = GetFilterExpressionByElementCondition(propName, property.InnerText, property.GetAttribute("condition"));
                    }

                    // Empty conditions, such as a group with no children, add nothing and no stray
                    // operator.
                    if (string.IsNullOrWhiteSpace(filter))
                    {
                        filter = filterCondition;
                    }
                    else if (!string.IsNullOrWhiteSpace(filterCondition))
                    {
                        filter = filter + " " + logicExpression + " " + filterCondition;
                    }
                }

                return filter;
            }

            /// <summary>
            /// Converts one AML condition to OData syntax. A missing condition means "eq". like
            /// with % at both ends gives contains, a leading % gives endswith, and a trailing %
            /// gives startswith; like without % throws. "is null" and "is not null" compare with
            /// null. Any other condition is written through as the operator against a quoted value,
            /// for example "gt" with 5 gives "prop gt '5'".
            /// </summary>
            private static string GetFilterExpressionByElementCondition(string propName, string propValue, string condition)
            {
                if (string.IsNullOrWhiteSpace(condition))
                {
                    condition = "eq";
                }

                string filterExpression;
                // The length check keeps a lone "%" out of this branch; it falls to the endswith
                // branch with an empty value.
                if (condition == "like" && propValue.Length > 1 && propValue.StartsWith("%", StringComparison.Ordinal) && propValue.EndsWith("%", StringComparison.Ordinal))
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "contains({0}, '{1}')", propName, EscapeFilterPropertyValue(propValue.Substring(1, propValue.Length - 2)));
                }
                else if (condition == "like" && propValue.StartsWith("%", StringComparison.Ordinal))
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "endswith({0}, '{1}')", propName, EscapeFilterPropertyValue(propValue.Substring(1)));
                }
                else if (condition == "like" && propValue.EndsWith("%", StringComparison.Ordinal))
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "startswith({0}, '{1}')", propName, EscapeFilterPropertyValue(propValue.Substring(0, propValue.Length - 1)));
                }
                else if (condition == "like")
                {
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Condition like for property '{0}' is not implemented", propValue));
                }
                else if (condition == "is null")
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "{0} eq null", propName);
                }
                else if (condition == "is not null")
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "{0} ne null", propName);
                }
                else
                {
                    filterExpression = string.Format(CultureInfo.InvariantCulture, "{0} {1} '{2}'", propName, condition, EscapeFilterPropertyValue(propValue));
                }

                return filterExpression;
            }

            /// <summary>
            /// Collects expand entries from the children marked isCriteria="0". Relationships are
            /// keyed by type, with a later duplicate replacing the earlier one; property Items are
            /// keyed by element name, and each entry is parsed recursively as its own get.
            /// </summary>
            private static IDictionary<string, AmlTransformer.IQueryOptions> GetExpandForItem(XmlNode item, IODataMetadata metadata)
            {
                IDictionary<string, AmlTransformer.IQueryOptions> expand = new Dictionary<string, AmlTransformer.IQueryOptions>();
                foreach (XmlNode property in item.ChildNodes)
                {
                    if (property.Name == "Relationships")
                    {
                        var relationships = property.SelectNodes("./Item[@isCriteria='0']");
                        foreach (XmlElement relationship in relationships)
                        {
                            expand[relationship.GetAttribute("type")] = ParseFromXmlItem(relationship, metadata);
                        }
                    }
                    else if (property["Item"] != null && property["Item"].GetAttribute("isCriteria") == "0")
                    {
                        expand.Add(property.Name, ParseFromXmlItem(property["Item"], metadata));
                    }
                }

                return expand;
            }

            /// <summary>
            /// Renders the options in the order expand, select, filter, orderby, top, skip, and
            /// skips empty ones. Nested expands use ";" inside parentheses, for example
            /// "$expand=owned_by_id($select=name)&amp;$top=10". An expand with no content is
            /// written as its bare name.
            /// </summary>
            public string ToString(string separator)
            {
                var expandString = string.Join(",", Expand
                    .Select(x => x.Value.HasContent ? string.Format(CultureInfo.InvariantCulture, "{0}({1})", x.Key, x.Value.ToString(";")) : x.Key)
                );
                expandString = string.IsNullOrWhiteSpace(expandString) ? string.Empty : "$expand=" + expandString;

                var filterString = string.IsNullOrWhiteSpace(Filter) ? string.Empty : "$filter=" + Filter;
                var selectString = !Select.Any() ? string.Empty : "$select=" + string.Join(",", Select);
                var orderString = string.IsNullOrWhiteSpace(OrderBy) ? string.Empty : "$orderby=" + OrderBy;
                // Top and Skip appear only when greater than zero; both default to 0 from
                // ParseFromXmlItem.
                var topString = Top > 0 ? "$top=" + Top.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                var skipString = Skip > 0 ? "$skip=" + Skip.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;

                return string.Join(separator, new[] { expandString, selectString, filterString, orderString, topString, skipString }.Where(x => !string.IsNullOrWhiteSpace(x)));
            }

            public override string ToString()
            {
                return ToString("&");
            }

            /// <summary>
            /// Decides whether a nested expand gets a parenthesized option list. Top and Skip are
            /// not considered, so a nested entry with only paging is written as its bare name.
            /// </summary>
            public bool HasContent
            {
                get
                {
                    return !string.IsNullOrEmpty(this.Filter) || this.Expand.Count > 0 || this.Select.Any() || !string.IsNullOrEmpty(OrderBy);
                }
            }

            /// <summary>
            /// Doubles single quotes as OData string literals require, for example O'Brien becomes
            /// O''Brien.
            /// </summary>
            private static string EscapeFilterPropertyValue(string value)
            {
                return value.Replace("'", "''");
            }

            /// <summary>
            /// Keyed by navigation property or relationship type name; ToString writes the keys as
            /// given.
            /// </summary>
            public IDictionary<string, AmlTransformer.IQueryOptions> Expand
            {
                get; private set;
            }

            /// <summary>
            /// ParseFromXmlItem starts this empty; it grows only from a select attribute and from
            /// merging.
            /// </summary>
            public IEnumerable<string> Select
            {
                get; private set;
            }

            public string Filter
            {
                get; private set;
            }

            public string OrderBy
            {
                get; private set;
            }

            /// <summary>
            /// Nullable, but ParseFromXmlItem always assigns a value; ToString reads it only after
            /// checking that it is greater than zero.
            /// </summary>
            public int? Top
            {
                get; private set;
            }

            public int? Skip
            {
                get; private set;
            }
        }

        /// <summary>
        /// Read-only view of query options used for Expand values and for merging; it exposes the
        /// separator-aware ToString used for nested expands, but not Top or Skip.
        /// </summary>
        internal interface IQueryOptions
        {
            IDictionary<string, AmlTransformer.IQueryOptions> Expand
            {
                get;
            }

            IEnumerable<string> Select
            {
                get;
            }

            string Filter
            {
                get;
            }

            string ToString(string separator);

            string OrderBy
            {
                get;
            }

            bool HasContent
            {
                get;
            }
        }
    }
}
