/*
 * Serializes schema-based content to XML by picking an element renderer for a root node and
 * letting it write into a caller-supplied XmlWriter. A raw XmlDocument is rendered against a
 * schema chosen by id. Conversion infos are wrapped in a ConversionResult element, with one
 * Document element per rendered entry. Inherited state (ElementFactory, SchemaValidator,
 * NamespaceManager) is assigned before rendering, and CreateElementRenderer maps schema node types
 * to renderer subclasses.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.TDF.Base;


namespace Aras.Publishing.Rendering {
    public class XmlDocumentRenderer : DocumentRenderer {
        #region Constructor
        public XmlDocumentRenderer(Innovator innovator) : base(innovator) { }

        public XmlDocumentRenderer(Innovator innovator, ConversionSettings settings) : base(innovator, settings) { }
        #endregion Constructor

        #region Public Methods 
        /// <summary>
        /// Returns without writing anything when the document or writer is null; otherwise the
        /// document start and end are written even if the root has no XmlElementRenderer and no
        /// content follows.
        /// </summary>
        public virtual void Render(XmlDocument contentDocument, string schemaId, XmlWriter xmlWriter) {
            if (contentDocument == null || xmlWriter == null) {
                return;
            }
            xmlWriter.WriteStartDocument();
            ElementFactory = GetFactory(schemaId);
            SchemaValidator = ElementFactory.ValidationHelper;
            var rootElement = contentDocument.DocumentElement;
            var renderer = GetElementRenderer(rootElement) as XmlElementRenderer;
            if (renderer != null) {
                // The namespace manager is built from this document only when a renderer was
                // found, right before rendering.
                NamespaceManager = DocumentationUtilities.CreateNamespaceManager(contentDocument);
                renderer.RenderElement(rootElement, xmlWriter);
            }
            xmlWriter.WriteEndDocument();
        }

        /// <summary>
        /// Wraps the single info in a one-item list, so the output has the same
        /// ConversionResult/Document shape as RenderGroup.
        /// </summary>
        public virtual void Render(DocumentConversionInfo documentInfo, XmlWriter xmlWriter) {
            var conversionList = new List<DocumentConversionInfo>();
            conversionList.Add(documentInfo);
            RenderGroup(conversionList, xmlWriter);
        }

        public virtual void RenderGroup(IList<DocumentConversionInfo> conversionList, XmlWriter xmlWriter) {
            if (conversionList == null || xmlWriter == null) {
                return;
            }

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("ConversionResult");

            // An empty list yields just an empty ConversionResult element.
            if (conversionList.Count > 0) {
                foreach (var info in conversionList) {
                    // Entries whose document element has no aras:content child are skipped and get
                    // no Document wrapper.
                    if (info.Xml.DocumentElement.SelectSingleNode("aras:content", info.NamespaceManager) == null) {
                        continue;
                    }

                    Init(info);
                    var docSchemaNode = ElementFactory.ParseDocument(info.Xml);
                    if (docSchemaNode == null) {
                        continue;
                    }
                    var renderer = GetElementRenderer(docSchemaNode) as XmlElementRenderer;
                    if (renderer != null) {
                        // Each rendered entry gets its own Document element tagged with its
                        // documentId; entries that parse to null or lack an XmlElementRenderer
                        // emit nothing.
                        xmlWriter.WriteStartElement("Document");
                        xmlWriter.WriteAttributeString("documentId", info.DocumentId);
                        renderer.RenderElement(docSchemaNode, xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                }
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }
        #endregion Public Methods

        #region Protected Methods
        /// <summary>
        /// Flags are tested in order, so a type with several flags, such as itemElement plus block,
        /// gets the item renderer; a type with none of the three falls back to the plain
        /// XmlElementRenderer.
        /// </summary>
        protected override ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType) {
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.itemElement)) {
                return new ItemXmlElementRenderer(this);
            } else if (schemaNodeType.HasFlag(SchemaNodeDataTypes.block)) {
                return new BlockXmlElementRenderer(this);
            } else if (schemaNodeType.HasFlag(SchemaNodeDataTypes.itemPropertyElement)) {
                return new ItemPropertyXmlElementRenderer(this);
            } else {
                return new XmlElementRenderer(this);
            }
        }
        #endregion Protected Methods
    }
}
