/*
 * Renders XML content documents to a string by choosing an ElementRenderer for each document's
 * top-level element and appending what it renders. Renderers are cached by schema node type, and
 * element factories are cached by schema id for as long as the instance lives. For a group, each
 * document clears the renderer cache and runs Init, which takes the factory, validator and
 * namespace manager from that document's schema. Without a validator, every node maps to the
 * Undefined type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Aras.TDF.Base;
using Aras.IOM;

namespace Aras.Publishing.Rendering
{
  public class DocumentRenderer
  {
    public Innovator InnovatorInstance
    {
      get;
      protected set;
    }

    public XmlNamespaceManager NamespaceManager
    {
      get;
      protected set;
    }

    public ConversionSettings Settings
    {
      get;
      protected set;
    }

    internal MetadataProvider MetadataProvider
    {
      get;
      set;
    }

    protected SchemaElementFactoryBase ElementFactory
    {
      get;
      set;
    }

    protected XmlSchemaValidatorHelper SchemaValidator
    {
      get;
      set;
    }

    protected Hashtable RenderersCache
    {
      get;
    }

    protected IDictionary<string, SchemaElementFactoryBase> ElementFactoryCache
    {
      get;
    }

    /// <summary>
    /// Passes on a newly built default ConversionSettings.
    /// </summary>
    public DocumentRenderer(Innovator innovator) : this(innovator, new ConversionSettings())
    {
    }

    public DocumentRenderer(Innovator innovator, ConversionSettings settings)
    {
      this.InnovatorInstance = innovator;
      this.Settings = settings;

      this.RenderersCache = new Hashtable();
      this.ElementFactoryCache = new Dictionary<string, SchemaElementFactoryBase>();
      this.MetadataProvider = new MetadataProvider(innovator);
    }

    /// <summary>
    /// Rejects a null argument. It gets the factory through GetFactory, so a repeated schema id
    /// reuses one factory. It then clears the renderer cache, so renderers created under an earlier
    /// schema are not reused.
    /// </summary>
    protected virtual void Init(DocumentConversionInfo documentInfo)
    {
      if (documentInfo == null)
      {
        throw new ArgumentNullException("documentInfo");
      }

      this.ElementFactory = GetFactory(documentInfo.SchemaId);
      this.SchemaValidator = this.ElementFactory.ValidationHelper;
      this.NamespaceManager = documentInfo.NamespaceManager;
      this.RenderersCache.Clear();
    }

    /// <summary>
    /// Creates the factory on the first request for a schema id and returns the cached one after
    /// that. A null schemaId makes the Dictionary lookup throw.
    /// </summary>
    protected SchemaElementFactoryBase GetFactory(string schemaId)
    {
      if (!this.ElementFactoryCache.ContainsKey(schemaId))
      {
        this.ElementFactoryCache.Add(schemaId, new SchemaElementFactoryBase(InnovatorInstance, schemaId));
      }

      return this.ElementFactoryCache[schemaId];
    }

    /// <summary>
    /// Returns an empty string for a null document. It does not call Init, so lookup uses whatever
    /// validator was set last, or maps to Undefined if none was set.
    /// </summary>
    public virtual string Render(XmlDocument contentDocument)
    {
      StringBuilder strBuilder = new StringBuilder();

      if (contentDocument != null)
      {
        XmlElement topLevelElement = contentDocument.DocumentElement;
        ElementRenderer topLevelElementRenderer = GetElementRenderer(topLevelElement);
        // Assigned after the lookup but before RenderElement, so rendering sees this document's
        // namespaces.
        this.NamespaceManager = DocumentationUtilities.CreateNamespaceManager(contentDocument);
        strBuilder.Append(topLevelElementRenderer.RenderElement(topLevelElement));
      }

      return strBuilder.ToString();
    }

    public virtual string RenderGroup(IList<DocumentConversionInfo> conversionList)
    {
      StringBuilder strBuilder = new StringBuilder();
      // A null or empty list, or null entries in it, add nothing to the output.
      if (conversionList != null && conversionList.Count > 0)
      {
        foreach (DocumentConversionInfo documentInfo in conversionList)
        {
          if (documentInfo != null)
          {
            // Renderers are dropped per document so none carries over, and the factory and
            // validator are set from each document's schema.
            this.ClearCache();
            this.Init(documentInfo);
            XmlElement topLevelElement =  documentInfo.Xml.DocumentElement;
            ElementRenderer topLevelElementRenderer = GetElementRenderer(topLevelElement);
            this.NamespaceManager = documentInfo.NamespaceManager;
            strBuilder.Append(topLevelElementRenderer.RenderElement(topLevelElement));
          }
        }
      }

      return strBuilder.ToString();
    }

    /// <summary>
    /// Resolves the node name to a qualified name and then to a schema type. Every node that
    /// resolves to the same type shares one cached renderer instance.
    /// </summary>
    public virtual ElementRenderer GetElementRenderer(XmlNode targetElement)
    {
      if (targetElement != null)
      {
        var schemaType = SchemaNodeDataTypes.Undefined;
        if (this.SchemaValidator != null)
        {
          XmlQualifiedName qname = SchemaValidator.GetXmlQualifiedNameByNodeName(targetElement.Name);
          schemaType = SchemaValidator.GetXmlSchemaTypeByNodeName(qname);
        }

        if (!this.RenderersCache.ContainsKey(schemaType))
        {
          this.RenderersCache.Add(schemaType, CreateElementRenderer(schemaType));
        }
        return (ElementRenderer)this.RenderersCache[schemaType];
      }

      return null;
    }

    /// <summary>
    /// Uses the same cache but takes the type already stored on the schema node.
    /// </summary>
    public virtual ElementRenderer GetElementRenderer(DocumentSchemaNode targetElement)
    {
      if (targetElement != null)
      {
        SchemaNodeDataTypes schemaType = targetElement.SchemaType;
        if (!this.RenderersCache.ContainsKey(schemaType))
        {
          this.RenderersCache.Add(schemaType, CreateElementRenderer(schemaType));
        }

        return (ElementRenderer)this.RenderersCache[schemaType];
      }

      return null;
    }

    /// <summary>
    /// The base version returns a generic renderer bound to this DocumentRenderer whatever the
    /// type.
    /// </summary>
    protected virtual ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType)
    {
      return new ElementRenderer(this);
    }

    /// <summary>
    /// Empties only the renderer cache and leaves the factory cache as it is.
    /// </summary>
    protected void ClearCache()
    {
      this.RenderersCache.Clear();
    }
  }
}
