/*
 * Loads a default schema and an Aras schema, compiles them into one XmlSchemaSet, and answers
 * schema questions for an XML editor. It reports which elements may be inserted or appended at a
 * position and each element's role flags, and it describes elements and their attributes as
 * dictionaries ready for JSON. Read and compile errors go into one list that IsSchemaValid checks.
 * A namespace manager maps the prefix "aras" to the Aras schema and the empty prefix to the
 * default schema, and every name lookup goes through it. If either schema is missing, the set and
 * the manager stay null and most query methods throw when called.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Aras.Client
{
    /// <summary>
    /// Provides validation in relation to Aras Xml Schema and default Microsoft Xml Schema.
    /// </summary>
    internal class XmlSchemaValidatorHelper
    {
        /// <summary>
        /// Holds schema read errors from the first constructor and errors raised while compiling
        /// the set; nothing removes entries, so IsSchemaValid stays false once one is recorded.
        /// </summary>
        private readonly List<XmlSchemaValidationError> _validationErrors = new List<XmlSchemaValidationError>();
        /// <summary>
        /// Memoizes role flags per qualified name; it is filled by GetXmlSchemaTypeByNodeName,
        /// never cleared, and also stores None for names the set does not declare.
        /// </summary>
        private readonly Dictionary<XmlQualifiedName, SchemaNodeDataTypes> _schemaTypesHash = new Dictionary<XmlQualifiedName, SchemaNodeDataTypes>();

        private readonly XmlSchema _defaultSchema;
        private readonly XmlSchema _arasSchema;

        public XmlSchemaSet schemaSet { get; private set; }

        /// <summary>
        /// Built by Initialize; because the setter is public, a replacement changes how every
        /// prefix resolves, while flags already memoized keep their old values.
        /// </summary>
        public XmlNamespaceManager XmlNamespaceManager { get; set; }

        public bool IsSchemaValid => _validationErrors.Count == 0;

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public XmlSchemaValidationError[] ValidationErrors => _validationErrors.ToArray();

        /// <summary>
        /// Read errors are recorded even when a schema comes back null; in that case Initialize
        /// skips building the set.
        /// </summary>
        internal XmlSchemaValidatorHelper(ISchemaReadProvider defaultSchemaProvider, ISchemaReadProvider arasSchemaProvider)
        {
            _defaultSchema = defaultSchemaProvider.ReadSchema(out var defaultSchemaReadErrors);
            this._validationErrors.AddRange(defaultSchemaReadErrors);
            _arasSchema = arasSchemaProvider.ReadSchema(out var arasSchemaReadErrors);
            this._validationErrors.AddRange(arasSchemaReadErrors);

            Initialize();
        }

        /// <summary>
        /// Takes schemas already in hand, so only compile errors can reach the error list.
        /// </summary>
        internal XmlSchemaValidatorHelper(XmlSchema defaultSchema, XmlSchema arasSchema)
        {
            this._defaultSchema = defaultSchema;
            this._arasSchema = arasSchema;

            Initialize();
        }

        private bool Initialize()
        {
            if (this._defaultSchema != null && this._arasSchema != null)
            {
                // The Aras schema is added before the default one; with a handler attached,
                // Compile reports problems through SchemaValidationEventHandler instead of
                // throwing.
                this.schemaSet = new XmlSchemaSet();

                this.schemaSet.ValidationEventHandler += SchemaValidationEventHandler;
                this.schemaSet.Add(this._arasSchema);
                this.schemaSet.Add(this._defaultSchema);
                this.schemaSet.Compile();

                this.XmlNamespaceManager = new XmlNamespaceManager(new NameTable());
                this.XmlNamespaceManager.AddNamespace("aras", this._arasSchema.TargetNamespace);
                // Binding the empty prefix makes unprefixed names resolve to the default schema's
                // namespace, and DefaultNamespace then returns it for the namespace checks in the
                // insert and append queries.
                this.XmlNamespaceManager.AddNamespace(string.Empty, this._defaultSchema.TargetNamespace);
            }

            return this.schemaSet != null;
        }

        private void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Each compile problem is stored with its line and column in the schema source and its
            // severity name, "Error" or "Warning", and is tagged as a compilation error.
            this._validationErrors.Add(new XmlSchemaValidationError
            {
                Message = e.Exception.Message,
                LineNumber = e.Exception.LineNumber,
                ColumnNumber = e.Exception.LinePosition,
                Severity = e.Severity.ToString(),
                ValidationType = XmlValidationType.Compilation
            });
        }

        /// <summary>
        /// An element in the default namespace comes back bare and an Aras element with an "aras:"
        /// prefix; a namespace with no bound prefix also gives a bare name, and a null element
        /// gives an empty string.
        /// </summary>
        internal string GetXmlSchemaElementName(XmlSchemaElement schemaElement)
        {
            if (schemaElement != null)
            {
                string schemaElementPrefix = this.XmlNamespaceManager.LookupPrefix(schemaElement.QualifiedName.Namespace);

                return (!string.IsNullOrEmpty(schemaElementPrefix) ? schemaElementPrefix + ":" : string.Empty) + schemaElement.QualifiedName.Name;
            }

            return string.Empty;
        }

        internal bool TryCandidatesAt(XmlNode contextNode, XmlNodeList valueNodes, int position)
        {
            // The names of the context node and of each value node are resolved through the
            // namespace manager in document order, and the check runs on a validator started at
            // the context node's declaration.
            XmlQualifiedName nodeName = this.GetXmlQualifiedNameByNodeName(contextNode.Name);
            List<XmlQualifiedName> xmlValueElements = new List<XmlQualifiedName>();

            for (int i = 0; i < valueNodes.Count; i++)
            {
                xmlValueElements.Add(this.GetXmlQualifiedNameByNodeName(valueNodes[i].Name));
            }

            XmlSchemaValidator validator = this.InitializeNewValidator(nodeName);

            return validator.TryCandidatesAt(this, contextNode, position, xmlValueElements);
        }

        // Returns: True if the element or its complex type is abstract (can not be instantiated).
        private static bool CheckForAbstract(XmlSchemaElement candidate)
        {
            // An element counts as abstract if either its declaration or its complex type is
            // abstract; such elements cannot appear as they are, so the candidate lists and
            // element listings skip them.
            bool isElementTypeAbstract = (candidate.ElementSchemaType is XmlSchemaComplexType) && (bool?)((candidate.ElementSchemaType as XmlSchemaComplexType)?.IsAbstract) == true;
            bool isElementAbstract = candidate.IsAbstract;

            return isElementTypeAbstract || isElementAbstract;
        }

        /// <summary>
        /// Describes a pseudo-element such as "#text": it is optional (minOccurs 0), has no type
        /// flags and no maxOccurs key, and a null or empty name gives null.
        /// </summary>
        private static IDictionary GetElementDescriptionJSON(string elementName)
        {
            if (!string.IsNullOrEmpty(elementName))
            {
                Dictionary<string, object> elementDescription = new Dictionary<string, object>
                {
                    { "name", elementName },
                    { "minOccurs", 0 },
                    { "schemaType", SchemaNodeDataTypes.None }
                };

                return elementDescription;
            }

            return null;
        }

        /// <summary>
        /// maxOccurs is added only when it is bounded; an unset maxOccurs is the schema default of 1.
        /// When it is "unbounded" the key is left out, so clients must treat a missing key as no limit.
        /// </summary>
        private IDictionary GetElementDescriptionJSON(XmlSchemaElement schemaElement)
        {
            if (schemaElement != null)
            {
                Dictionary<string, object> elementDescription = new Dictionary<string, object>();

                string schemaElementPrefix = this.XmlNamespaceManager.LookupPrefix(schemaElement.QualifiedName.Namespace);
                string schemaElementName = string.IsNullOrEmpty(schemaElementPrefix)
                    ? schemaElement.QualifiedName.Name
                    : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", schemaElementPrefix, schemaElement.QualifiedName.Name);
                // The flags come from the memoized lookup, so describing an element also fills the
                // cache for it.
                SchemaNodeDataTypes schemaElementDataType = this.GetXmlSchemaTypeByNodeName(schemaElement.QualifiedName);

                elementDescription.Add("name", schemaElementName);
                // MinOccurs falls back to the schema default of 1 when the attribute is not set.
                elementDescription.Add("minOccurs", Convert.ToInt32(schemaElement.MinOccurs, System.Globalization.CultureInfo.InvariantCulture));
                elementDescription.Add("schemaType", schemaElementDataType);

                if (schemaElement.MaxOccurs != decimal.MaxValue)
                {
                    // Convert.ToInt32 throws OverflowException for a bound beyond the int range.
                    elementDescription.Add("maxOccurs", Convert.ToInt32(schemaElement.MaxOccurs, System.Globalization.CultureInfo.InvariantCulture));
                }

                return elementDescription;
            }

            return null;
        }

        internal IDictionary[] GetInsertElements(XmlNode contextNode)
        {
            List<IDictionary> insertElements = new List<IDictionary>();

            XmlQualifiedName contextNodeName = this.GetXmlQualifiedNameByNodeName(contextNode.Name);
            SchemaNodeDataTypes schemaNodeDataType = this.GetXmlSchemaTypeByNodeName(contextNodeName);

            // "#text" comes first whenever the context element allows mixed content.
            if ((schemaNodeDataType & SchemaNodeDataTypes.Mixed) != 0)
            {
                insertElements.Add(GetElementDescriptionJSON("#text"));
            }

            XmlSchemaValidator validator = this.InitializeNewValidator(contextNodeName);
            // Candidates come from the validator's GetInsertCandidates extension for this context
            // node.
            XmlSchemaParticle[] schemaInsertCandidates = validator.GetInsertCandidates(this, contextNode);

            // A lone wildcard is replaced by every top-level element of the default schema,
            // whatever namespaces the wildcard lists.
            if (schemaInsertCandidates.Length == 1 && schemaInsertCandidates[0] is XmlSchemaAny)
            {
                schemaInsertCandidates = this.GetAnyCandidates((XmlSchemaAny)schemaInsertCandidates[0]);
            }

            foreach (var xmlSchemaParticle in schemaInsertCandidates)
            {
                // The cast requires every remaining candidate to be an element declaration; any
                // other particle type throws InvalidCastException.
                XmlSchemaElement xmlSchemaElement = (XmlSchemaElement)xmlSchemaParticle;

                // Only non-abstract elements of the default namespace are offered, so
                // Aras-namespace elements never appear in the result.
                if (!CheckForAbstract(xmlSchemaElement) && xmlSchemaElement.QualifiedName.Namespace == this.XmlNamespaceManager.DefaultNamespace)
                {
                    // Each trial starts from a new validator at the context element, so one
                    // candidate's outcome cannot affect the next.
                    validator = this.InitializeNewValidator(contextNodeName);

                    // Position 0 tests the candidate as the first child, which is the insert
                    // point.
                    if (validator.TryCandidateAt(this, contextNode, 0, xmlSchemaElement.QualifiedName))
                    {
                        insertElements.Add(this.GetElementDescriptionJSON(xmlSchemaElement));
                    }
                }
            }

            return insertElements.ToArray();
        }

        internal IDictionary[] GetAppendElements(XmlNode contextNode, int childIndexInContextNode)
        {
            List<IDictionary> appendElements = new List<IDictionary>();

            XmlQualifiedName contextNodeName = this.GetXmlQualifiedNameByNodeName(contextNode.Name);
            SchemaNodeDataTypes schemaNodeDataType = this.GetXmlSchemaTypeByNodeName(contextNodeName);

            XmlSchemaValidator validator = this.InitializeNewValidator(contextNodeName);
            XmlSchemaParticle[] schemaInsertCandidates = validator.GetAppendCandidates(this, contextNode, childIndexInContextNode);

            // "#text" is still placed ahead of the element candidates, so the result order matches
            // GetInsertElements.
            if ((schemaNodeDataType & SchemaNodeDataTypes.Mixed) != 0)
            {
                appendElements.Add(GetElementDescriptionJSON("#text"));
            }

            if (schemaInsertCandidates.Length == 1 && schemaInsertCandidates[0] is XmlSchemaAny)
            {
                schemaInsertCandidates = this.GetAnyCandidates((XmlSchemaAny)schemaInsertCandidates[0]);
            }

            foreach (var xmlSchemaParticle in schemaInsertCandidates)
            {
                XmlSchemaElement xmlSchemaElement = (XmlSchemaElement)xmlSchemaParticle;

                if (!CheckForAbstract(xmlSchemaElement) && xmlSchemaElement.QualifiedName.Namespace == this.XmlNamespaceManager.DefaultNamespace)
                {
                    validator = this.InitializeNewValidator(contextNodeName);

                    // The candidate is tried right after the child at childIndexInContextNode; for
                    // index 2 it is tested at position 3.
                    if (validator.TryCandidateAt(this, contextNode, childIndexInContextNode + 1, xmlSchemaElement.QualifiedName))
                    {
                        appendElements.Add(this.GetElementDescriptionJSON(xmlSchemaElement));
                    }
                }
            }

            return appendElements.ToArray();
        }

        internal XmlSchemaParticle[] GetAnyCandidates(XmlSchemaAny xmlSchemaAny)
        {
            List<XmlSchemaParticle> anyCandidates = new List<XmlSchemaParticle>();

            // The result depends only on the default schema: all of its top-level element
            // declarations in table order, and none from the Aras schema.
            foreach (var schemaElementObject in this._defaultSchema.Elements.Values)
            {
                if (schemaElementObject is XmlSchemaElement xmlSchemaElement)
                {
                    anyCandidates.Add(xmlSchemaElement);
                }
            }

            return anyCandidates.ToArray();
        }

        /// <summary>
        /// Created a new instance of Schema validator based "this" instance of <see cref="XmlSchemaValidatorHelper"/>
        /// </summary>
        private XmlSchemaValidator InitializeNewValidator(XmlQualifiedName nodeName)
        {
            // Each validator gets its own name table and an empty namespace resolver, and the None
            // flags turn off identity constraints, inline schemas, schema locations and warnings.
            XmlSchemaValidator schemaValidator = new XmlSchemaValidator(
                    nameTable: new NameTable(),
                    schemas: this.schemaSet,
                    namespaceResolver: new XmlNamespaceManager(new NameTable()),
                    validationFlags: XmlSchemaValidationFlags.None);

            // With a name, validation is partial and starts at that element's declaration; without
            // one, it starts at document level, where any global element may appear.
            if (nodeName != null)
            {
                XmlSchemaElement xmlSchemaElement = this.GetXmlSchemaElementByName(nodeName);
                schemaValidator.Initialize(xmlSchemaElement);
            }
            else
            {
                schemaValidator.Initialize();
            }

            return schemaValidator;
        }

        public XmlSchemaElement GetXmlSchemaElementByName(XmlQualifiedName nodeName)
        {
            // GlobalElements returns null for a name the compiled set does not declare, and the
            // cast passes that null through.
            XmlSchemaElement xmlSchemaElement = ((XmlSchemaElement)this.schemaSet.GlobalElements[nodeName]);

            return xmlSchemaElement;
        }

        public IList<XmlSchemaElement> GetSchemaElementsByType(SchemaNodeDataTypes schemaType)
        {
            List<XmlSchemaElement> elements = new List<XmlSchemaElement>();
            
            foreach (var xmlSchemaElement in schemaSet.GlobalElements.Values)
            {
                if (CheckForAbstract((XmlSchemaElement)xmlSchemaElement))
                    continue;

                SchemaNodeDataTypes xmlSchemaTypeByNodeName = this.GetXmlSchemaTypeByNodeName(((XmlSchemaElement)xmlSchemaElement).QualifiedName);
                
                // HasFlag is true only when every bit of schemaType is set, so
                // Block|InteractiveElement matches only elements carrying both flags, and None
                // matches every non-abstract global element.
                if (xmlSchemaTypeByNodeName.HasFlag(schemaType))
                {
                    elements.Add((XmlSchemaElement)xmlSchemaElement);
                }
            }

            return elements;
        }
        
        /// <summary>
        /// Keys are the prefixed names from GetXmlSchemaElementName, and each value is the element
        /// description plus an "elementAttributes" list; Dictionary.Add throws if two elements
        /// yield the same key.
        /// </summary>
        public IDictionary<string, IDictionary> GetAllSchemaElementsInfo()
        {
            Dictionary<string, IDictionary> elements = new Dictionary<string, IDictionary>();
            
            foreach (var xmlSchemaElement in schemaSet.GlobalElements.Values)
            {
                if (CheckForAbstract((XmlSchemaElement)xmlSchemaElement))
                    continue;
                
                SchemaNodeDataTypes xmlSchemaTypeByNodeName = this.GetXmlSchemaTypeByNodeName(((XmlSchemaElement)xmlSchemaElement).QualifiedName);
                string elementName = this.GetXmlSchemaElementName(((XmlSchemaElement)xmlSchemaElement));
                var elementDescription = this.GetElementDescriptionJSON(((XmlSchemaElement)xmlSchemaElement));

                elementDescription.Add("elementAttributes", GetNodeAttributesExByNodeName(((XmlSchemaElement)xmlSchemaElement).QualifiedName));

                elements.Add(elementName, elementDescription);
            }
            
            return elements;
        }

        public XmlSchemaElement GetXmlSchemaElementByName(string nodeNameWithPrefix)
        {
            XmlQualifiedName nodeName = this.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return this.GetXmlSchemaElementByName(nodeName);
        }

        public bool IsSchemaContains(string nodeNameWithPrefix)
        {
            XmlQualifiedName nodeName = this.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return this.GetXmlSchemaElementByName(nodeName) != null;
        }

        public XmlQualifiedName GetXmlQualifiedNameByNodeName(string nodeNameWithPrefix)
        {
            // Only a name with exactly one colon is split. "aras:block" yields prefix "aras" and
            // local name "block". "x" uses the empty prefix and so the default namespace. "a:b:c"
            // keeps only "a" under the empty prefix.
            string[] nodeNameParts = nodeNameWithPrefix.Split(':');

            string elementPrefix = string.Empty;
            string elementName;
            if (nodeNameParts.Length == 2)
            {
                elementPrefix = nodeNameParts[0];
                elementName = nodeNameParts[1];
            }
            else
            {
                elementName = nodeNameParts[0];
            }

            // An unbound prefix gives a null namespace, which XmlQualifiedName stores as empty, so
            // such a name is looked up in no namespace.
            string namespaceUri = this.XmlNamespaceManager.LookupNamespace(elementPrefix);
            XmlQualifiedName nodeName = new XmlQualifiedName(elementName, namespaceUri);

            return nodeName;
        }

        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(string nodeNameWithPrefix)
        {
            XmlQualifiedName nodeName = this.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);

            return this.GetXmlSchemaTypeByNodeName(nodeName);
        }

        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(XmlQualifiedName nodeName)
        {
            if (nodeName == null)
                throw new ArgumentNullException(nameof(nodeName));

            // A memoized answer is returned without touching the schema set.
            if (this._schemaTypesHash.TryGetValue(nodeName, out var schemaNodeDataTypes))
            {
                return schemaNodeDataTypes;
            }

            var xmlSchemaElement = this.GetXmlSchemaElementByName(nodeName);
            var nodeType = SchemaNodeDataTypes.None;

            if (xmlSchemaElement != null)
            {
                XmlQualifiedName elementTagName = xmlSchemaElement.QualifiedName;
                // In the Aras namespace, "block" is both a block and interactive, and every other
                // Aras element is a system element; any element from another namespace, such as
                // the default schema's, is interactive.
                if (elementTagName.Namespace == this.XmlNamespaceManager.LookupNamespace("aras"))
                {
                    // the element is defined in a global _Aras_ schema level
                    switch (elementTagName.Name)
                    {
                        case "block":
                            nodeType |= SchemaNodeDataTypes.Block;
                            nodeType |= SchemaNodeDataTypes.InteractiveElement;
                            break;
                        default:
                            nodeType |= SchemaNodeDataTypes.SystemElement;
                            break;
                    }
                }
                else
                {
                    nodeType |= SchemaNodeDataTypes.InteractiveElement;
                }

                // Mixed content is checked on the element's type and on its immediate base type.
                if (xmlSchemaElement.ElementSchemaType.IsMixed || xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType is { IsMixed: true })
                {
                    nodeType |= SchemaNodeDataTypes.Mixed;
                }

                // Only the immediate base type is examined, and when it is a named Aras type one
                // content flag is added. A default-namespace element whose mixed type extends the
                // Aras "text" type gets InteractiveElement | Mixed | Text.
                if (xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType != null)
                {
                    XmlQualifiedName xmlSchemaTypeQName = xmlSchemaElement.ElementSchemaType.BaseXmlSchemaType.QualifiedName;

                    if (xmlSchemaTypeQName.Namespace == this.XmlNamespaceManager.LookupNamespace("aras"))
                    {
                        // the element's type is defined in a global _Aras_ schema level
                        switch (xmlSchemaTypeQName.Name)
                        {
                            case "text":
                                nodeType |= SchemaNodeDataTypes.Text;
                                break;
                            case "string":
                                nodeType |= SchemaNodeDataTypes.String;
                                break;
                            case "list":
                                nodeType |= SchemaNodeDataTypes.List;
                                break;
                            case "listitemType":
                                nodeType |= SchemaNodeDataTypes.ListItem;
                                break;
                            case "imageType":
                                nodeType |= SchemaNodeDataTypes.Image;
                                break;
                            case "itemType":
                                nodeType |= SchemaNodeDataTypes.Item;
                                break;
                            case "itemProperty":
                                nodeType |= SchemaNodeDataTypes.ItemProperty;
                                break;
                            case "table":
                                nodeType |= SchemaNodeDataTypes.Table;
                                break;
                            case "tr":
                                nodeType |= SchemaNodeDataTypes.TableRow;
                                break;
                            case "td":
                                nodeType |= SchemaNodeDataTypes.TableCell;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // The result is stored, None included, so later lookups skip the schema walk; Add
            // cannot collide because the key was just found missing.
            schemaNodeDataTypes = nodeType;
            this._schemaTypesHash.Add(nodeName, schemaNodeDataTypes);

            return schemaNodeDataTypes;
        }

        public IList<XmlSchemaAttributeExtended> GetNodeAttributesExByNodeName(XmlQualifiedName nodeName)
        {
            // An undeclared name gives null here, and the type check below then throws
            // NullReferenceException.
            var elem = this.GetXmlSchemaElementByName(nodeName);

            List<XmlSchemaAttributeExtended> schemaAttributeExList = new List<XmlSchemaAttributeExtended>();
            if (elem.ElementSchemaType is XmlSchemaComplexType xmlSchemaComplexType)
            {
                // AttributeUses is filled by compilation and includes attributes from base types
                // and attribute groups; elements with a simple type yield an empty list.
                List<XmlSchemaAttribute> schemaAttributes = xmlSchemaComplexType.AttributeUses.Values.Cast<XmlSchemaAttribute>().ToList();
                foreach (XmlSchemaAttribute schemaAttribute in schemaAttributes)
                {
                    XmlSchemaAttributeExtended schemaAttributeEx = new XmlSchemaAttributeExtended(schemaAttribute);
                    schemaAttributeExList.Add(schemaAttributeEx);
                }
            }

            return schemaAttributeExList;
        }
    }
}
