/*
 * Carries out schema-editing queries for the client. Each request builds a validator helper from
 * the submitted default schema and a schema stored in the project resources, then dispatches by
 * action name to validation, expected-particle, type, attribute or placement checks. Every action
 * first requires the submitted schema to be valid; otherwise only ValidateSchema returns details
 * and the rest return a fixed marker string. The action methods read their own fields from the
 * request dictionary and return dictionaries, arrays or lists that the controller serializes to
 * JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Aras.Client.Properties;
using System.Xml;
using System.Xml.Schema;
using Newtonsoft.Json;

namespace Aras.Client
{
    public class XmlSchemaHelper : IXmlSchemaHelper
    {
        #region "Actions"

        /// <summary>
        /// Processes action by name
        /// </summary>
        /// <param name="actionName"> The name of the action</param>
        /// <param name="actionData">The parameter of action</param>
        /// <returns>
        /// Returns valid response regardless of the success of validation. 
        /// In the processing of custom logic in the case of an error return the string "InvalidSchema"
        ///</returns>
        public object ProcessAction(string actionName, IDictionary<string, string> actionData)
        {
            // Only the dictionary is checked; a null actionName falls through to the default
            // branch or to the InvalidSchema reply.
            if (actionData == null)
                throw new ArgumentNullException("actionData");
            
            object response = null;
            // The helper is built before the action name is looked at, so every request, even one
            // with an unknown action, needs a defaultSchemaXml field or the dictionary lookup
            // throws.
            XmlSchemaValidatorHelper validatorHelper = CreateValidationHelper(actionData);
            if (validatorHelper.IsSchemaValid)
            {
                switch (actionName)
                {
                    case "ValidateSchemaElementXml":
                        response = ValidateSchemaElementXml(actionData, validatorHelper);
                        break;
                    case "GetExpectedParticles":
                        response = GetExpectedParticles(actionData, validatorHelper);
                        break;
                    case "GetNodeTypeByNodeName":
                        response = GetNodeTypeByNodeName(actionData, validatorHelper);
                        break;
                    case "GetSchemaElementsInfo":
                        response = GetSchemaElementsInfo(validatorHelper);
                        break;
                    case "GetNodeAttrsByNodeName":
                        response = GetNodeAttrsByNodeName(actionData, validatorHelper);
                        break;
                    case "TryCandidatesAt":
                        response = TryCandidatesAt(actionData, validatorHelper);
                        break;
                    case "TryCandidatesEverywhere":
                        response = TryCandidatesEverywhere(actionData, validatorHelper);
                        break;
                    // ValidateSchema also lands here when the schema is valid, so a valid schema
                    // yields null and the controller sends an empty OK with no error list.
                    default:
                        // "custom logic" is done on the client side
                        response = null;
                        break;
                }
            }
            else
            {
                // With an invalid schema only ValidateSchema gets the collected errors; every
                // other action gets the literal InvalidSchema text.
                if (actionName == "ValidateSchema")
                    response = validatorHelper.ValidationErrors;
                else
                    response = "InvalidSchema";
            }
            return response;
        }
       
        #endregion

        #region "Не экшны"

        /// <summary>
        /// Actions are entry points. To comply with the principle of DRY[don't repeat yourself] use method below.
        /// Validates schema item by serialized to xml data;
        /// </summary>
        /// <param name="requestParameters"></param>
        /// <param name="validatorHelper"></param>
        /// <returns>returns list of validation errors</returns>
        internal static IEnumerable<XmlSchemaValidationError> ValidateSchemaElementXml(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            // A missing schemaElementXml field throws KeyNotFoundException before any parsing
            // starts.
            string schemaElementXml = requestParameters["schemaElementXml"];
            List<XmlSchemaValidationError> validationErrors = new List<XmlSchemaValidationError>();
            using (TextReader strReader = new StringReader(schemaElementXml))
            {
                // Attaching the helper's schema set means the submitted fragment is validated
                // against whatever schemas the helper loaded.
                XmlReaderSettings settings = new XmlReaderSettings()
                {
                    ValidationType = ValidationType.Schema,
                    Schemas = validatorHelper.schemaSet
                };
                // With a handler attached, validation problems are collected instead of thrown,
                // and each one is tagged Compilation rather than the Schema default.
                settings.ValidationEventHandler += new ValidationEventHandler(
                    (sender, e) => validationErrors.Add(new XmlSchemaValidationError
                                                        {
                                                            Message = e.Exception.Message,
                                                            LineNumber = e.Exception.LineNumber,
                                                            ColumnNumber = e.Exception.LinePosition,
                                                            Severity = e.Severity.ToString(),
                                                            ValidationType = XmlValidationType.Compilation
                                                        }));

                // Reading to the end pushes the whole fragment through validation. Malformed XML
                // is not a validation event, so its XmlException escapes from Read to the caller.
                using(XmlReader reader = XmlReader.Create(strReader, settings))
                {
                    while(reader.Read()) ;
                }
            }
            return validationErrors;
        }

        /// <summary>
        /// Gets expected particles by types fron xml representation of element
        /// </summary>
        internal static IDictionary GetExpectedParticles(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            string contextNodeXml = requestParameters["contextNodeXml"];
            // The kinds asked for arrive as one string and are matched by substring below.
            string particlesType = requestParameters["particlesType"];
            

            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities named in the
            // client's XML.
            doc.XmlResolver = null;
            Dictionary<string, object> result = new Dictionary<string, object>();
            doc.LoadXml(contextNodeXml);
            // Kinds are matched as substrings, so a value like "append,insert" fills both keys. A
            // value containing "childs" takes priority and returns only the insert candidates of
            // the root, without reading childIndexInContextNode.
            if (particlesType.Contains("childs", StringComparison.Ordinal))
            {
                var childs = validatorHelper.GetInsertElements(doc.DocumentElement);
                result["childs"] = childs;
            }
            else
            {
                // Parsed with the invariant culture; a missing or non-numeric index throws.
                int childIndexInContextNode = int.Parse(requestParameters["childIndexInContextNode"], CultureInfo.InvariantCulture);
                if (particlesType.Contains("append", StringComparison.Ordinal))
                {
                    XmlNode contextNode = doc.DocumentElement;
                    // Append candidates use the root and the raw index, not a located child, and
                    // are then sorted by each entry's name ignoring case, so "beta" follows
                    // "Alpha".
                    var appendParticles = validatorHelper.GetAppendElements(contextNode, childIndexInContextNode);
                    // add a bit of alphabetical sorting for convenience
                    Array.Sort(appendParticles, (x, y) => String.Compare((string)x["name"], (string)y["name"], StringComparison.OrdinalIgnoreCase));
                    result["append"] = appendParticles;
                }
                if (particlesType.Contains("insert", StringComparison.Ordinal))
                {
                    XmlNode contextNode = null;
                    // -1 selects the root itself. Any other value picks a child by counting only
                    // element and text children, so an index past them gives a null context node.
                    if (childIndexInContextNode == -1)
                        contextNode = doc.DocumentElement;
                    else
                        contextNode = doc.DocumentElement.GetNodeByIndex(childIndexInContextNode);

                    var insertParticles = validatorHelper.GetInsertElements(contextNode);
                    // add a bit of alphabetical sorting for convenience
                    Array.Sort(insertParticles, (x, y) => String.Compare((string)x["name"], (string)y["name"], StringComparison.OrdinalIgnoreCase));
                    result["insert"] = insertParticles;
                }
            }
             
            return result;
        }

        /// <summary>
        ///  Checks is xmlNode[from the tree] can be inserted at position.
        /// </summary>
        internal static IDictionary TryCandidatesAt(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            string xmlContext = requestParameters["xmlContext"];
            string xmlNode = requestParameters["xmlNode"];
            // Parsed with the invariant culture; a missing or non-numeric position throws.
            int position = int.Parse(requestParameters["position"], CultureInfo.InvariantCulture);
            XmlDocument xmlContextDoc = new XmlDocument();
            XmlDocument candidateDoc = new XmlDocument();
            xmlContextDoc.XmlResolver = null;
            candidateDoc.XmlResolver = null;

            xmlContextDoc.LoadXml(xmlContext); //"<wright_action><note1/><it_guy_action/>text<note2/><rule>

            // Only the children of the candidate document's root are tried, so that root works as
            // a wrapper: <w><a/><b/></w> tries a and b together in that order.
            candidateDoc.LoadXml(xmlNode);     //"<text/>"

            XmlNode candidateXmlNode = candidateDoc.DocumentElement;

            XmlNode contextNode = xmlContextDoc.DocumentElement;

            Dictionary<string, object> resultValue = new Dictionary<string, object>();
            // The reply is a single boolean under isValid.
            resultValue["isValid"] = validatorHelper.TryCandidatesAt(contextNode, candidateXmlNode.ChildNodes, position);
            return resultValue;
        }
        /// <summary>
        ///  Try candidates in all context nodes. For example: if nodes=["<child><grand_child/>text</child>"] is created
        ///  to insert in <parent>|</parent>, function will:
        ///  - Try to insert the node
        ///  - Try to insert the node into begin and end of all children of contextNode: <parent><child><child ...
        ///  - Try to insert the node into position foreach child in <child/>, <grand_child/>: <child><grand_child/><child>...
        /// Err... looks like a bit of head-smash, so in pseudocode:
        /// Node can be inserted in context node if there is a child wich includes entire node and node can be inserted into the child.
        /// </summary>
        internal static List<IDictionary> TryCandidatesEverywhere(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            string xmlContext = requestParameters["xmlContext"];
            string xmlNodes = requestParameters["xmlNodes"];
            // xmlNodes is a JSON array of XML strings, one per candidate, and resultList keeps the
            // same order as that array.
            string[] nodesWithId = JsonConvert.DeserializeObject<string[]>(xmlNodes);
            var resultList = new List<IDictionary>();
            XmlDocument xmlContextDoc = new XmlDocument();
            xmlContextDoc.XmlResolver = null;
            xmlContextDoc.LoadXml(xmlContext); //"<wright_action><note1/><it_guy_action/>text<note2/><rule>
            XmlNode contextNode = xmlContextDoc.DocumentElement;
            // One document is reused, and each LoadXml replaces its content, so nothing from an
            // earlier candidate carries over.
            var nodesDoc = new XmlDocument();
            nodesDoc.XmlResolver = null;
            for(int i = 0; i < nodesWithId.Length; i++)
            {
                string xmlNodeWithId = nodesWithId[i];
                var item = new Dictionary<string, object>();
                nodesDoc.LoadXml(xmlNodeWithId);     //"<text/>"

                XmlNode candidateXmlNode = nodesDoc.DocumentElement;
                XmlNodeList elements = contextNode.SelectNodes("//*");
                foreach(var node in elements)
                {
                    var xmlNode = node as XmlElement;
                    // The prefixed id attribute is the key, so elements sharing an id overwrite
                    // each other's entry in the dictionary for this candidate.
                    string nodeId = xmlNode.GetAttribute("aras:id");
                    // There is one slot per possible position, from before the first child to
                    // after the last, counting all child nodes including text. For example, an
                    // element with two children gets three results.
                    var resultsForAllChilds = new bool[xmlNode.ChildNodes.Count + 1];
                    for(int childIndex = 0; childIndex <= xmlNode.ChildNodes.Count; childIndex++)
                    {
                        resultsForAllChilds[childIndex] = validatorHelper.TryCandidatesAt(xmlNode, candidateXmlNode.ChildNodes, childIndex);
                    }
                    item[nodeId] = resultsForAllChilds;
                }
                resultList.Add(item);
            }
           
            return resultList;
        }

        /// <summary>
        /// Creates validation helper with schema.
        /// </summary>
        /// <param name="actionData">The Dictionary of request data (includes xml representation of schema)</param>
        /// <returns>Validation helper</returns>
        internal static XmlSchemaValidatorHelper CreateValidationHelper(IDictionary<string, string> actionData)
        {
            // Both schemas go to the helper through string readers, the submitted one and the one
            // stored in the project resources.
            ISchemaReadProvider defSchemaReader = new StringSchemaReadProvider(actionData["defaultSchemaXml"]);
            ISchemaReadProvider arasSchemaReader = new StringSchemaReadProvider(Resources.Aras);
            return new XmlSchemaValidatorHelper(defSchemaReader, arasSchemaReader);
        }

        /// <summary>
        /// Returns information about all of schema elements.
        /// </summary>
        /// <param name="validatorHelper">The validator helper</param>
        /// <returns>A dictionary of shema elements</returns>
        internal static IDictionary<string, IDictionary> GetSchemaElementsInfo(XmlSchemaValidatorHelper validatorHelper)
        {
            // The helper builds the per-element dictionaries; this action only passes them
            // through.
            return validatorHelper.GetAllSchemaElementsInfo();
        }

        /// <summary>
        /// Get node's type - simple or complex
        /// </summary>
        /// <param name="requestParameters">The Dictionary of incomming parameters of request</param>
        /// <param name="validatorHelper">The validator helper</param>
        /// <returns>Type of node</returns>
        internal static SchemaNodeDataTypes GetNodeTypeByNodeName(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            
            string nodeNameWithPrefix = requestParameters["nodeNameWithPrefix"];
            // The prefixed name is resolved to a qualified name first, and the type lookup goes by
            // that qualified name.
            XmlQualifiedName qName = validatorHelper.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);
            return validatorHelper.GetXmlSchemaTypeByNodeName(qName);
        }

        /// <summary>
        /// Get info about attributes.
        /// </summary>
        /// <param name="requestParameters">The Dictionary of incomming parameters of request</param>
        /// <param name="validatorHelper">The validator helper</param>
        /// <returns>List of attributes</returns>
        internal static IList<XmlSchemaAttributeExtended> GetNodeAttrsByNodeName(IDictionary<string, string> requestParameters,
            XmlSchemaValidatorHelper validatorHelper)
        {
            string nodeNameWithPrefix = requestParameters["nodeNameWithPrefix"];
            // Same name resolution as the type lookup, then the helper returns its extended
            // attribute descriptions for that element.
            XmlQualifiedName qName = validatorHelper.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);
            return validatorHelper.GetNodeAttributesExByNodeName(qName);
        }

        internal static XmlSchema ReadXmlSchemaFromString(string content)
        {
            using (var stringReader = new StringReader(content))
            using (var reader = XmlReader.Create(stringReader))
            {
                // The empty handler drops schema validation events, so only malformed XML
                // surfaces, as an XmlException to the caller.
                return XmlSchema.Read(reader, (sender, e) => { });
            }
        }
        #endregion
    }
}
