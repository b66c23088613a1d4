/*
 * Turns a parsed OData request, held by IODataRules, into an AML XmlDocument. Parse walks the
 * resource segments and builds a chain of Item, property and Relationships elements. When the path
 * ends in a method it hands off to ProcessMethodRequest instead. After the walk,
 * ApplyHttpMethodRules sets the final action, ProcessRequestBody turns the JSON body into property
 * elements, and ApplyQueryOptions adds select, expand, filter and paging attributes. Filter trees
 * become nested AND/OR/NOT and condition elements through ProcessFilterTree and
 * BuildPropertiesChain. Most instance builders write into the _amlDoc field, which Parse recreates
 * on each call, so they need Parse to have run first.
 */
#pragma warning disable IDE0130
namespace Aras.Server.OData
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Globalization;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Xml;
  using Aras.Server.Core;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using Aras.Server.Core.Abstractions.Internal;
#pragma warning restore IDE0130

  /// <summary>
  ///   Class implements logic of AML generation from inner request presentation
  /// </summary>
  internal class AMLBuilder
  {
    #region Fields
    
    /// <summary>
    /// Target document for the current request. Parse replaces it on every call, so elements built
    /// by an earlier call stay in the old document; ProcessMethodRequest and the _amlDoc-based
    /// CreateItemElement overload use whatever Parse last created.
    /// </summary>
    private XmlDocument _amlDoc;

    /// <summary>
    /// Source of item type facts: related item types of properties, relationship names, property
    /// lists and whether a method takes parameters.
    /// </summary>
    private readonly IODataMetadata _metadata;
    
    /// <summary>
    /// Optional id generator; when null, items created for POST get no generated id.
    /// </summary>
    private readonly IGuidModule _guidModule;

    /// <summary>
    /// Supplies the parsed request: HTTP method, resource segments, query options, upsert mode and
    /// preferences such as maxpagesize.
    /// </summary>
    private readonly IODataRules _oDataRules;
    #endregion Fields

    #region Properties
    #region Service dictionaries

    /// <summary>
    ///   Gets a dictionary that realise mapping between inner representation and AML actions in actions context
    /// </summary>
    internal static IDictionary<HttpRequestMethod, string[]> ItemActionsMapping { get; } = new Dictionary<HttpRequestMethod, string[]>()
    {
      { HttpRequestMethod.Get, new string[] { } },
      { HttpRequestMethod.Post, new string[] { "create" } },
      { HttpRequestMethod.Patch, new string[] { "merge", "update", "lock", "unlock", "edit" } },
      { HttpRequestMethod.Put, new string[] { "update" } },
      { HttpRequestMethod.Delete, new string[] { "purge" } }
    };

    /// <summary>
    ///   Gets a dictionary that holds allowed values for count of arguments of functions
    /// </summary>
    /// <remarks>
    ///   Implemented to confirm requirements to OData standard
    ///   http://docs.oasis-open.org/odata/odata/v4.0/errata02/os/complete/part2-url-conventions/odata-v4.0-errata02-os-part2-url-conventions-complete.html#_Toc406398105
    /// </remarks>
    private static readonly IDictionary<string, int[]> FunctionsArgumentsCount = new Dictionary<string, int[]>()
    {
      { "is_defined", new int[] { 1, 2 } },
      { "contains", new int[] { 2 } },
      { "startswith", new int[] { 2 } },
      { "endswith", new int[] { 2 } },
      { "in", new int[] { 4 } },
      { "isof_xclass", new int[] { 1 } },
      { "isof_xclassordescendants", new int[] { 1 } }
    };

    #endregion Service dictionaries

    internal static Regex itemIdRegexp = new Regex(@".*\('(.*)'\)");
    /// <summary>
    /// Matches exactly 32 hex digits; isof_xclass uses it to decide whether its argument is an item
    /// id or an xClass name.
    /// </summary>
    internal static Regex innovatorIdRegexp = new Regex(@"^[a-fA-F0-9]{32}$");

    #endregion Properties

    #region Constructors

    /// <summary>
    ///   Initializes a new instance of <see cref="AMLBuilder" /> 
    /// </summary>
    /// <param name="oDataRules">"The oDataRules" parameter</param>
    /// <param name="metadata">Instanse of class containing logic of proccessing metadata</param>
    public AMLBuilder(IODataRules oDataRules, IODataMetadata metadata)
      : this( oDataRules, metadata, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of <see cref="AMLBuilder" />.
    /// </summary>
    /// <param name="oDataRules">The OData rules.</param>
    /// <param name="metadata">The metadata.</param>
    /// <param name="guidModule">The GUID module.</param>
    /// <exception cref="System.ArgumentNullException">
    /// oDataRules
    /// or
    /// metadata
    /// </exception>
    public AMLBuilder(IODataRules oDataRules, IODataMetadata metadata, IGuidModule guidModule)
    {
      // Rules and metadata are required, and null throws at once; the GUID module may be null and
      // only turns off id generation on POST.
      _oDataRules = oDataRules ?? throw new ArgumentNullException("oDataRules");
      _metadata = metadata ?? throw new ArgumentNullException("metadata");
      _guidModule = guidModule;
    }

    #endregion Constructors

    #region Methods - Private

    /// <summary>
    ///   Handles building of query root node in AML request
    /// </summary>
    /// <param name="body">Body of OData request</param>
    /// <returns>AML Document object</returns>
    /// <remarks>
    ///   Body of OData request that should be serialized to AML. It should be well-formed JSON object. 
    ///   Body processed in cases where <see cref="IODataRules.RequestHttpMethod" /> equals to PUT, PATCH, POST
    /// </remarks>
    internal XmlDocument Parse(string body)
    {
      // Each segment is a typed piece of the URL path; the first must name an item type, later
      // ones are properties, relationship item types, system segments ($count, $ref, $value) or a
      // final method.
      var segments = _oDataRules.ResourceSegments;
      Segment prevSegment = null;
      // Becomes true once a property with no related item type is reached; after that only system
      // segments may follow.
      var lastSegmentIsSimpleProperty = false;
      if (_oDataRules.ResourceSegments.Count == 0)
      {
        throw new ArgumentException("Resource path is empty");
      }

      // A fresh document per call, so one builder can serve several requests in sequence.
      _amlDoc = BaseXml.CreateNewXMLDocument();
      // Only GET reads; every other verb starts as "edit" on each generated Item, and
      // ApplyHttpMethodRules later fixes the action of the last node.
      var methodName = _oDataRules.RequestHttpMethod == HttpRequestMethod.Get ? "get" : "edit";
      var firstSegment = segments.ElementAt(0);
      // A trailing method segment takes a separate path that ignores the other segments' shape and
      // the query options.
      if (segments.Last().SegmentType == SegmentType.Method)
      {
        return ProcessMethodRequest(body);
      }
      else
      {
        var itemNode = _amlDoc.CreateElement("Item");
        itemNode.SetAttribute("type", firstSegment.SegmentName);
        itemNode.SetAttribute("action", methodName);
        if (!string.IsNullOrEmpty(firstSegment.KeyValue))
        {
          // A keyed first segment such as Orders('A1') puts id="A1" on the root Item; without a
          // key the request covers the whole collection.
          itemNode.SetAttribute("id", firstSegment.KeyValue);
        }
        _amlDoc.AppendChild(itemNode);
        // lastNode tracks the deepest element built so far; the loop nests each new element under
        // it, and the body and query options are applied to whatever it points to at the end.
        var lastNode = itemNode;
        var lastItemtypeName = firstSegment.SegmentName;

        for (int i = 1; i < segments.Count; i++)
        {
          var currentSegment = segments.ElementAt(i);
          // Example: for Orders('A1')/name/x, "name" sets the flag and "x" throws here, while
          // Orders('A1')/name/$value passes because $value is a system segment.
          if (lastSegmentIsSimpleProperty && currentSegment.SegmentType != SegmentType.SystemSegment)
          {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Property  \"{0}\" of item type \"{1}\" is not Item property", prevSegment.SegmentName, lastItemtypeName));
          }
          switch (currentSegment.SegmentType)
          {
            case SegmentType.Property:
              // The root's select is narrowed to the navigated property, so the result only needs
              // that column; for a reference property, the nested Item below carries the target
              // type.
              lastNode.SetAttribute("select", currentSegment.SegmentName);
              // Get item type adress to previous resource item type is property contains related Item
              string typeOfRelationship = _metadata.GetTypeOfRelatedItem(lastItemtypeName, currentSegment.SegmentName);
              if (!string.IsNullOrEmpty(typeOfRelationship))
              {
                lastItemtypeName = typeOfRelationship;
                // Should be considered request URI/$ref 
                if (i == (segments.Count - 2) &&
                  (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put || _oDataRules.RequestHttpMethod == HttpRequestMethod.Delete) &&
                  segments.Last().SegmentName.Equals("$ref", StringComparison.OrdinalIgnoreCase))
                {
                  continue;
                }

                // Example: Orders('A1')/customer with customer pointing to type Customer builds
                // <Item type="Orders" select="customer"><customer><Item type="Customer"
                // action="get"/></customer></Item>.
                var propNode = _amlDoc.CreateElement(currentSegment.SegmentName);
                lastNode.AppendChild(propNode);
                lastNode = propNode;

                itemNode = CreateItemElement(typeOfRelationship, methodName);
                // The referenced item is addressed through its owner's property, so it must not
                // carry an id; this also drops any id the GUID module assigned on POST.
                itemNode.RemoveAttribute("id");
                lastNode.AppendChild(itemNode);
                lastNode = itemNode;
              }
              else
              {
                lastSegmentIsSimpleProperty = true;
              }
              break;
            case SegmentType.ItemType:
              // A relationship item type segment nests its Item under a new Relationships element
              // of the current node, giving <Item><Relationships><Item
              // type="rel"/></Relationships></Item>.
              var relationshipsNode = _amlDoc.CreateElement("Relationships");
              lastNode.AppendChild(relationshipsNode);
              lastNode = relationshipsNode;

              // The segment's key, if any, becomes the id of the relationship Item; on POST
              // without a key the GUID module may supply one.
              itemNode = CreateItemElement(currentSegment.SegmentName, methodName, currentSegment.KeyValue);
              // A navigation collection is read among its parent's relationships, as $expand reads
              // them: its key and filter do not narrow the parent.
              if (methodName == "get")
              {
                itemNode.SetAttribute("isCriteria", "0");
              }

              lastNode.AppendChild(itemNode);
              lastNode = itemNode;
              lastItemtypeName = currentSegment.SegmentName;
              break;
            case SegmentType.SystemSegment:
              // Passed by ref because $ref and $value under PUT move lastNode down to a newly
              // created property element.
              ProcessSystemSegment(currentSegment, ref lastNode, lastSegmentIsSimpleProperty);
              break;
            default:
              break;
          }
          // Remembered only to name the offending property in the error thrown when a non-system
          // segment follows a simple property.
          prevSegment = currentSegment;
        }

        // ApplyHttpMethodRules returns false for DELETE of $ref or of a single property; the body
        // is then left out entirely.
        if (ApplyHttpMethodRules(lastNode, lastSegmentIsSimpleProperty))
        {
          ProcessRequestBody(body, lastItemtypeName, lastSegmentIsSimpleProperty, lastNode);
        }

        // Query options always go on the deepest node, so for Orders('A1')/lines the $filter and
        // $top apply to the lines relationship Item, not to the order.
        ApplyQueryOptions(lastNode, _oDataRules.QueryOptions);
        return _amlDoc;
      }
    }

    internal void ProcessSystemSegment(Segment currentSegment, ref XmlElement lastNode,
      bool lastSegmentIsSimpleProperty)
    {
      // $count asks for one row on one page; the builder requests no row data, so the total is
      // presumably taken from the paging information of the response.
      if (currentSegment.SegmentName.Equals("$count", StringComparison.OrdinalIgnoreCase))
      {
        lastNode.SetAttribute("pagesize", "1");
        lastNode.SetAttribute("page", "1");
      }
      else if (currentSegment.SegmentName.Equals("$ref", StringComparison.OrdinalIgnoreCase))
      {
        // The segment just before the system segment is the property or item type it applies to.
        var prevSegment = _oDataRules.ResourceSegments.ElementAt(_oDataRules.ResourceSegments.Count - 2);
        // A primitive property has no entity to reference, so $ref on it is rejected with
        // ItemNotFoundException.
        if (lastSegmentIsSimpleProperty)
        {
          throw new ItemNotFoundException(string.Format(CultureInfo.InvariantCulture,
            "The segment '$ref' in the request URI is not valid. The segment \"{0}\" refers to a primitive property.",
            prevSegment.SegmentName));
        }
        // Only PUT needs the property element here, whose inner text ProcessRequestBody later
        // fills with the referenced id; DELETE of $ref is handled in ApplyHttpMethodRules, and GET
        // adds nothing.
        if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put)
        {
          // Patching single property should be treated in other way
          var propNode = _amlDoc.CreateElement(prevSegment.SegmentName);
          lastNode.AppendChild(propNode);
          lastNode = propNode;
        }
      }
      else if (currentSegment.SegmentName.Equals("$value", StringComparison.OrdinalIgnoreCase))
      {
        // $value means the raw value of the preceding primitive property; only PUT changes the
        // document, and other verbs leave lastNode as it is.
        var prevSegment = _oDataRules.ResourceSegments.ElementAt(_oDataRules.ResourceSegments.Count - 2);
        if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put)
        {
          // PUT .../$value is valid only on a primitive property, whose raw text becomes the new
          // value.
          if (!lastSegmentIsSimpleProperty)
          {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
               "The segment '$value' in the request URI is not valid. The segment \"{0}\" doesn't refers to a primitive property.",
               prevSegment.SegmentName));
          }

          // The new property element becomes lastNode, so ProcessRequestBody writes the raw body
          // text straight into it.
          var propNode = _amlDoc.CreateElement(prevSegment.SegmentName);
          lastNode.AppendChild(propNode);
          lastNode = propNode;

          // Names starting with "xp-" get set="value" here, the same marker the JSON number and
          // string handlers add for such names.
          if (prevSegment.SegmentName.StartsWith("xp-", StringComparison.OrdinalIgnoreCase))
            lastNode.SetAttribute("set", "value");
        }
      }
    }

    /// <summary>
    /// Processes Method call request
    /// </summary>
    /// <param name="requestBody">Request Body</param>
    /// <returns>AML Document</returns>
    internal XmlDocument ProcessMethodRequest(string requestBody)
    {
      // The method name from the last segment becomes the Item's action, e.g.
      // .../Orders('A1')/Approve gives action="Approve".
      var methodName = _oDataRules.ResourceSegments.Last().SegmentName;
      var itemNode = _amlDoc.CreateElement("Item");
      _amlDoc.AppendChild(itemNode);
      itemNode.SetAttribute("action", methodName);
      // With only one segment the method has no owning type, and the fallback at the end sets
      // type="Method".
      if (_oDataRules.ResourceSegments.Count>1)
      {
        var typeSegment = _oDataRules.ResourceSegments.ElementAt(_oDataRules.ResourceSegments.Count - 2);
        itemNode.SetAttribute("type", typeSegment.SegmentName);
        if (typeSegment.HasKey) { 
            itemNode.SetAttribute("id", typeSegment.KeyValue);
        }
      }
      // A blank body adds no parameters; the Item then carries only action, type and maybe id.
      if (!string.IsNullOrWhiteSpace(requestBody))
      {
        // This may replace itemNode in _amlDoc with a new root element, leaving the local itemNode
        // detached.
        FillMethodParametersFromBody(itemNode, methodName, requestBody);
      }
      // Only affects the original node; when CopyParametersFromBody has replaced it, that method
      // set its own type.
      if (!itemNode.HasAttribute("type")){
        //set type=method if there is no item type for method
        itemNode.SetAttribute("type", "Method");
      }
      return _amlDoc;
    }

    /// <summary>
    /// Converts request body to method parameters and fills in method item node
    /// </summary>
    private void FillMethodParametersFromBody(XmlElement itemNode, string methodName, string requestBody)
    {
      // The metadata decides the body shape: a parameterless method gets the whole body as one
      // payload element, others get parameters from the body.
      if (_metadata.IsParameterlessMethod(methodName))
      {
        // A prameterless Aras method will have the payload as a parameter
        BuildPayloadParameterFromBody(itemNode, requestBody);
      }
      else
      {
        CopyParametersFromBody(itemNode, requestBody);
      }
    }

    /// <summary>
    /// Copies a json body to a payload element in method item node
    /// </summary>
    private void BuildPayloadParameterFromBody(XmlElement itemNode, string requestBody)
    {
      // The body text goes in unparsed as inner text; XmlDocument escapes it when the document is
      // serialized.
      var payloadElt = _amlDoc.CreateElement("payload");
      payloadElt.InnerText = requestBody;
      itemNode.AppendChild(payloadElt);
    }
    /// <summary>
    /// Converts request body to method parameters and copy parameters to method item node
    /// </summary>
    private void CopyParametersFromBody(XmlElement itemNode, string requestBody)
    {
      // MethodBodyConverter builds its element in a separate document, so ImportNode with
      // deep=true is needed before it can join _amlDoc.
      var rootNode = MethodBodyConverter.ToXML(requestBody);
      var copiedRootNode = (XmlElement)_amlDoc.ImportNode(rootNode, true);
      // Attributes from the URL (action, type, id) are copied last and so overwrite same-named
      // attributes coming from the body.
      foreach (XmlAttribute attribute in itemNode.Attributes)
      {
        copiedRootNode.SetAttribute(attribute.Name, attribute.Value);
      }

      if (!copiedRootNode.HasAttribute("type"))
      {
        copiedRootNode.SetAttribute("type", "Method");
      }
      // itemNode was appended to _amlDoc in ProcessMethodRequest, so its parent is the document
      // itself and the converted element becomes the new root.
      itemNode.ParentNode.ReplaceChild(copiedRootNode, itemNode);
    }
    /// <summary>
    ///   Applies query options specified in service request
    /// </summary>
    /// <param name="itemElement">XML report about Item FROM wich query options will be taken</param>
    /// <param name="queryOptions">Requests query options</param>
    internal void ApplyQueryOptions(XmlElement itemElement, IQueryOptions queryOptions)
    {
      // Every option is resolved against this element's type, so expanded children are handled by
      // recursion with their own type.
      var itemType = itemElement.GetAttribute("type");
      // Case-insensitive set; TryGetValue below returns the stored casing, so "OWNED_BY" in
      // $expand becomes the property name as the metadata spells it.
      var availablePropertiesAndXproperties = _metadata.GetPropertiesAndXPropertiesNamesForItemType(itemType).ToHashSet(StringComparer.OrdinalIgnoreCase);
      if (queryOptions.Select.SelectProperties.Count != 0)
      {
        // Select names are passed the known properties and extended properties of this type, which
        // the select option uses to build its string; an empty result leaves any select set by
        // Parse in place.
        var query_selectValue = queryOptions.Select.GetStringRepresentation(availablePropertiesAndXproperties);
        if (!string.IsNullOrEmpty(query_selectValue))
        {
          itemElement.SetAttribute("select", query_selectValue);
        }
      }

      if (queryOptions.Expand.Count > 0)
      {
        var relationshipsNames = _metadata.GetRelationshipsNamesForItemType(itemType);

        IEnumerable<string> expandPropertiesNames;
        // $expand=* expands every item property and relationship of the type, each with default
        // options unless it was also named explicitly.
        if (queryOptions.Expand.Keys.Contains("*", StringComparer.OrdinalIgnoreCase))
        {
          expandPropertiesNames = _metadata.GetItemPropertiesAndRelationshipsNamesForItemType(itemType);
        }

        else
        {
          expandPropertiesNames = queryOptions.Expand.Keys;
        }

        // Options parsed from an empty collection stand for "no nested options" and are shared by
        // every expanded name without its own options.
        var defaultExpandOptions = (IQueryOptions)QueryOptions.Parse(new NameValueCollection());
        foreach (var expandPropertyName in expandPropertiesNames)
        {
          IQueryOptions expandgedQueryOptions;
          if (!queryOptions.Expand.TryGetValue(expandPropertyName, out expandgedQueryOptions))
            expandgedQueryOptions = defaultExpandOptions;

          // Relationship names are matched with ordinal case, unlike the property lookup below.
          if (relationshipsNames.Contains(expandPropertyName, StringComparer.Ordinal))
          {
            // Reuses an existing Relationships child so several expanded relationships share one
            // container.
            var relationshipsNode = itemElement["Relationships"];
            if (relationshipsNode == null)
            {
              relationshipsNode = itemElement.OwnerDocument.CreateElement("Relationships");
              itemElement.AppendChild(relationshipsNode);
            }

            var relatedItemElement = (itemElement.OwnerDocument.CreateElement("Item"));
            relatedItemElement.SetAttribute("type", expandPropertyName);
            relatedItemElement.SetAttribute("action", "get");
            // isCriteria="0" makes the expanded relationships part of the result only and keeps
            // them from narrowing the parent.
            relatedItemElement.SetAttribute("isCriteria", "0");
            relationshipsNode.AppendChild(relatedItemElement);

            ApplyQueryOptions(relatedItemElement, expandgedQueryOptions);
          }
          else
          {
            // A single-valued reference property cannot be filtered, so a nested $filter on it is
            // rejected.
            if (expandgedQueryOptions.Filter != null)
            {
              throw new ArgumentException("$filter is applicable for collections only");
            }

            string propertyNameForXPath;
            if (!availablePropertiesAndXproperties.TryGetValue(expandPropertyName, out propertyNameForXPath))
              propertyNameForXPath = expandPropertyName;

            var relatedItemType = _metadata.GetTypeOfRelatedItem(itemType, propertyNameForXPath);
            // A name that is neither a relationship nor an item-valued property is skipped without
            // error.
            if (!string.IsNullOrEmpty(relatedItemType))
            {
              // Add current expand property to select list, (if select defined) in advance even if nested $expand rule will not work
              var select = itemElement.GetAttribute("select");
              // When a narrow select exists, the expanded property is appended, e.g. select="name"
              // with $expand=owner becomes "name,owner"; with select-all nothing is added.
              if (!string.IsNullOrEmpty(select) && !queryOptions.Select.SelectAllProps)
              {
                itemElement.SetAttribute("select", string.Format(CultureInfo.InvariantCulture,
                  "{0},{1}", select, propertyNameForXPath));
              }
              // Reuses the property element if Parse or an earlier expand already created it, so
              // the nested Item ends up under one property element.
              var propertyNode = itemElement[propertyNameForXPath];
              if (propertyNode == null)
              {
                propertyNode = itemElement.OwnerDocument.CreateElement(propertyNameForXPath);
                itemElement.AppendChild(propertyNode);
              }
              var relatedItemElement = itemElement.OwnerDocument.CreateElement("Item");
              relatedItemElement.SetAttribute("action", "get");
              relatedItemElement.SetAttribute("type", relatedItemType);
              propertyNode.AppendChild(relatedItemElement);

              ApplyQueryOptions(relatedItemElement, expandgedQueryOptions);
            }
          }
        }
      }

      if (!string.IsNullOrWhiteSpace(queryOptions.OrderBy))
      {
        itemElement.SetAttribute("orderBy", queryOptions.OrderBy);
      }

      // Negative Top or Skip means "not given"; zero is still written, so $top=0 yields fetch="0".
      if (queryOptions.Top >= 0)
      {
        itemElement.SetAttribute("fetch", queryOptions.Top.ToString(CultureInfo.InvariantCulture));
      }

      if (queryOptions.Skip >= 0)
      {
        itemElement.SetAttribute("offset", queryOptions.Skip.ToString(CultureInfo.InvariantCulture));
      }

      if (queryOptions.Filter != null)
      {
        // By ref only because ProcessFilterTree expects it; the top call never reassigns the
        // element.
        ProcessFilterTree(ref itemElement, queryOptions.Filter);
      }

      if (!string.IsNullOrWhiteSpace(queryOptions.Language))
      {
        itemElement.SetAttribute("language", queryOptions.Language);
      }

      // Runs last, so positive paging values computed there overwrite the fetch and offset set
      // from $top and $skip above.
      ApplyPagingRules(itemElement, queryOptions);
    }

    /// <summary>
    /// Applyes paging direction rules
    /// </summary>
    /// <param name="itemElement">XML node to apply paging rules</param>
    /// <param name="queryOptions">Query options to be applied</param>
    internal void ApplyPagingRules(XmlElement itemElement, IQueryOptions queryOptions)
    {

      // Zero means "leave the attribute alone"; only positive results are written at the end.
      int fetch = 0;
      int offset = 0;

      // take into accaunt request Skip token option
      if (queryOptions.SkipToken.HasValue)
      {
        // With a skip token, the page size comes from the token. Example: MaxPageSize 10, token
        // Skip 20, $top 25: 20 + 10 >= 25, so fetch = 25 - 20 = 5. With $top 50, fetch = 10 + 1 =
        // 11.
        fetch = queryOptions.SkipToken.Value.MaxPageSize;
        if (queryOptions.Top > 0)
        {
          // apply minimum fetch limit
          if ((queryOptions.SkipToken.Value.Skip + fetch) >= queryOptions.Top)
          {
            fetch = queryOptions.Top - queryOptions.SkipToken.Value.Skip;
          }
          else
          {
            // take into accaunt shift caused by skip token parameter 
            fetch++;
          }
        }
        else
        {
          // take into accaunt shift caused by skip token parameter 
          fetch++;
        }

        // Offset adds the token's position to any explicit $skip. Example: token Skip 20 and $skip
        // 5 give offset 25; $skip absent (-1) gives 20.
        offset = queryOptions.SkipToken.Value.Skip + (queryOptions.Skip != -1 ? queryOptions.Skip : 0);
      }
      else
      {
        // USE MAXPAGESIZE HEADER
        var maxPageSize = _oDataRules.Preferences.Maxpagesize;
        if (_oDataRules.QueryOptions.SkipToken.HasValue)
        {
          // The page size comes from the Prefer header unless the request's own skip token
          // supplies one.
          maxPageSize = _oDataRules.QueryOptions.SkipToken.Value.MaxPageSize;
        }

        // 1) Prefer: odata.maxpagesize / $skiptoken=Page(x,y)
        // 2) $top > maxpagesize
        if (maxPageSize > 0)
        {
          fetch = maxPageSize;
          // Example: maxpagesize 10 with $top 5 gives fetch 5; with $top 50 or no $top, fetch is
          // 11, one row past the page size.
          if(queryOptions.Top > 0 && fetch >= queryOptions.Top)
          {
            // fallback to original top query option
            fetch = queryOptions.Top;
          } 
          else {
            // take into account shift caused by skip token parameter
            fetch++;
          }
        }
      }

      if (fetch > 0)
      {
        itemElement.SetAttribute("fetch", fetch.ToString(CultureInfo.InvariantCulture));
      }

      if (offset > 0)
      {
        itemElement.SetAttribute("offset", offset.ToString(CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// Provides processing of filter rule tree to create XML presentation of filtering rules
    /// </summary>
    /// <param name="parentNode">
    ///   Parent node for current processed node. While calling should be set to 
    ///   parent node
    /// </param>
    /// <param name="treeNode">Current node of filter rules tree</param>
    public void ProcessFilterTree(ref XmlElement parentNode, IFilterTreeNode treeNode)
    {
      // Recursive: logical and unary nodes create or reuse group elements and descend, while
      // comparisons and functions append property condition elements to parentNode.
      switch (treeNode.NodeType)
      {
        case FilterTreeNodeType.BinaryOperator:
          var s  = ((BinaryOperationNode)treeNode).OperationType;
          switch (s)
          {
            // handle logical operators
            case BinaryOperationType.and:
              {
                XmlElement andNode;
                // Chains of the same operator are flattened: ((a and b) and c) yields one AND
                // element with three children, since the inner call sees its parent is already
                // AND.
                if (!parentNode.Name.Equals("AND", StringComparison.OrdinalIgnoreCase))
                {
                  andNode = parentNode.OwnerDocument.CreateElement("AND");
                  parentNode.AppendChild(andNode);
                }
                else
                {
                  andNode = parentNode;
                }

                ProcessFilterTree(ref andNode, ((BinaryOperationNode)treeNode).Left);
                ProcessFilterTree(ref andNode, ((BinaryOperationNode)treeNode).Right);
                break;
              }

            case BinaryOperationType.or:
              {
                XmlElement orNode;
                if (!parentNode.Name.Equals("OR", StringComparison.OrdinalIgnoreCase))
                {
                  orNode = parentNode.OwnerDocument.CreateElement("OR");
                  parentNode.AppendChild(orNode);
                }
                else
                {
                  orNode = parentNode;
                }

                ProcessFilterTree(ref orNode, ((BinaryOperationNode)treeNode).Left);
                ProcessFilterTree(ref orNode, ((BinaryOperationNode)treeNode).Right);
                break;
              }

              // handle comparison operstors
            case BinaryOperationType.ne:
            case BinaryOperationType.eq:
              // Comparisons assume a property on the left and a constant on the right; any other
              // shape fails the casts.
              var left = (PropertyNode)((BinaryOperationNode)treeNode).Left;
              var right = (ConstantNode)((BinaryOperationNode)treeNode).Right;
              XmlElement propertyElement;
              // doNotIncludeLastItemNode is true so a comparison against a reference property puts
              // the value on the property element itself, not on an empty nested Item.
              var result = BuildPropertiesChain(left.PropertyName, parentNode, _metadata, out propertyElement, true);

              string condition;
              var type = ((BinaryOperationNode)treeNode).Right.FilterToken.Type;
              // Comparing with null maps to "is null" or "is not null" and writes no inner text.
              if (type == FilterTokenType.Null && ((BinaryOperationNode)treeNode).OperationType == BinaryOperationType.eq)
              {
                condition = "is null";
              }
              else if (((BinaryOperationNode)treeNode).Right.FilterToken.Type == FilterTokenType.Null && ((BinaryOperationNode)treeNode).OperationType == BinaryOperationType.ne)
              {
                condition = "is not null";
              }
              else
              {
                // Otherwise the operator token's own text becomes the condition, and the constant
                // goes in as element text.
                condition = ((BinaryOperationNode)treeNode).FilterToken.Value;
                propertyElement.InnerText = right.Value;
              }
              propertyElement.SetAttribute("condition", condition);
              parentNode.AppendChild(result);
              break;
            // If we don't know this operator, we will treat it like all other comparison operators: eq, gt, lt, ge, le
            default:
              left = (PropertyNode)((BinaryOperationNode)treeNode).Left;
              right = (ConstantNode)((BinaryOperationNode)treeNode).Right;
              result = BuildPropertiesChain(left.PropertyName, parentNode, _metadata, out propertyElement, true);
              // The enum member name is used as the condition, e.g. gt gives condition="gt".
              propertyElement.SetAttribute("condition", ((BinaryOperationNode)treeNode).OperationType.ToString());
              propertyElement.InnerText = right.Value;
              parentNode.AppendChild(result);
              break;

          }
          break;
        case FilterTreeNodeType.FunctionCall:
          ProcessFunctionCallFilterNode(treeNode, parentNode);
          break;
        case FilterTreeNodeType.UnaryOperator:
          var rule = (UnaryOperationNode)treeNode;

          // Because AML does not support unary operators, this code supports only 'not' rule
          var notNode = parentNode.OwnerDocument.CreateElement("NOT");
          parentNode.AppendChild(notNode);
          ProcessFilterTree(ref notNode, rule.Expression);
          break;
      }
    }
    private void ProcessFunctionCallFilterNode(IFilterTreeNode treeNode, XmlElement parentNode)
    {
      var functionsNode = (FunctionCallNode)treeNode;
      // Validates the argument count against FunctionsArgumentsCount; a function name missing from
      // that table makes the indexer throw KeyNotFoundException.
      if (!FunctionsArgumentsCount[functionsNode.Name].Contains(functionsNode.Arguments.Count))
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid count of arguments for function \"{0}\"", functionsNode.Name));
      }

      XmlElement generatedPropertyElement;

      XmlElement propertyNode = null;
      if (functionsNode.Name.Equals("contains", StringComparison.Ordinal))
      {
        // contains(name,'ab') becomes <name condition="like">%ab%</name>; startswith and endswith
        // below drop the leading or trailing % respectively.
        propertyNode = BuildPropertiesChain(functionsNode.Arguments[0], parentNode, _metadata, out generatedPropertyElement);
        generatedPropertyElement.SetAttribute("condition", "like");
        generatedPropertyElement.InnerText = string.Format(CultureInfo.InvariantCulture, "%{0}%", functionsNode.Arguments[1]);
      }
      else if (functionsNode.Name.Equals("startswith",StringComparison.Ordinal))
      {
        propertyNode = BuildPropertiesChain(functionsNode.Arguments[0], parentNode, _metadata, out generatedPropertyElement);
        generatedPropertyElement.SetAttribute("condition", "like");
        generatedPropertyElement.InnerText = string.Format(CultureInfo.InvariantCulture, "{0}%", functionsNode.Arguments[1]);
      }
      else if (functionsNode.Name.Equals("endswith", StringComparison.Ordinal))
      {
        propertyNode = BuildPropertiesChain(functionsNode.Arguments[0], parentNode, _metadata, out generatedPropertyElement);
        generatedPropertyElement.SetAttribute("condition", "like");
        generatedPropertyElement.InnerText = string.Format(CultureInfo.InvariantCulture, "%{0}", functionsNode.Arguments[1]);
      }
      else if (functionsNode.Name.Equals("is_defined", StringComparison.Ordinal))
      {
        // is_defined takes an optional second argument, written to defined_as.
        propertyNode = BuildPropertiesChain(functionsNode.Arguments[0], parentNode, _metadata, out generatedPropertyElement);
        generatedPropertyElement.SetAttribute("condition", "is defined");
        if (functionsNode.Arguments.Count > 1)
        {
          generatedPropertyElement.SetAttribute("defined_as", functionsNode.Arguments[1]);
        }
      }
      else if (functionsNode.Name.Equals("in", StringComparison.Ordinal))
      {
        // in() arguments: [0] the property path, [1] a prefixed related type string, [2] nested
        // query options in expand syntax, [3] the value for the by attribute.
        propertyNode = BuildPropertiesChain(functionsNode.Arguments[0], parentNode, _metadata, out generatedPropertyElement);
        XmlElement relationshipNode;
        IQueryOptions singleItemQueryOptions;
        // Make 'in' rule backward compatible with old API.
        // For old API, use node <Item type=... condition="in" by=...>
        // New way of generating AML is by setting condition on property node:
        // <foo condition="in" by=...>
        if (generatedPropertyElement.Name.Equals("Item", StringComparison.Ordinal))
        {
          // Use old API.
          relationshipNode = generatedPropertyElement;
          ((XmlElement)relationshipNode.ParentNode).SetAttribute("condition", "in");
          ((XmlElement)relationshipNode.ParentNode).SetAttribute("by", functionsNode.Arguments[3]);
        }
        else
        {
          // Use new API.
          generatedPropertyElement.SetAttribute("condition", "in");
          generatedPropertyElement.SetAttribute("by", functionsNode.Arguments[3]);

          // Drops a fixed-length prefix from the second argument to leave the related item type
          // name.
          var relatedType = functionsNode.Arguments[1].Substring(6);
          relationshipNode = parentNode.OwnerDocument.CreateElement("Item");
          relationshipNode.SetAttribute("action", "get");
          relationshipNode.SetAttribute("type", relatedType);
          generatedPropertyElement.AppendChild(relationshipNode);
        }

        // The third argument is parsed like an $expand option string, so it can carry $filter,
        // $select and so on for the related Item.
        singleItemQueryOptions = (IQueryOptions)QueryOptions.Parse(QueryOptions.SplitExpandCondition(functionsNode.Arguments[2]));
        ApplyQueryOptions(relationshipNode, singleItemQueryOptions);
      }
      else if (functionsNode.Name.Equals("isof_xclass", StringComparison.Ordinal) ||
          functionsNode.Name.Equals("isof_xclassordescendants", StringComparison.Ordinal))
      {
        // For implementation of a 'isof_xclass()' function we use 'xClass' relationship:
        // <AML>
        //  <Item type='[itemType]' gat_attr1='attr1' ... >
        //    <Relationships>
        //      <Item type='[itemType]_xClass' action='get'>
        //        <related_id>
        //          <Item type='xClass' action='getxClassAndAllDescendants'>
        //            <name>[XClassName]</name>
        //          </Item>
        //        </related_id>
        //      </Item>
        //    </Relationships>
        //  </Item>
        // </AML>

        var ancestorItemNode = parentNode;
        // The xClass relationship type is derived from the nearest enclosing Item, so the walk
        // climbs past AND/OR/NOT wrappers.
        while (ancestorItemNode != null && !ancestorItemNode.LocalName.Equals("Item", StringComparison.Ordinal))
        {
          ancestorItemNode = ancestorItemNode.ParentNode as XmlElement;
        }

        if (ancestorItemNode == null || string.IsNullOrEmpty(ancestorItemNode.GetAttribute("type")))
        {
          throw new ArgumentException("Can not get type of relationship to xClass");
        }

        // Example: inside <Item type="Order">, the relationship type becomes "Order_xClass".
        string xClassRelationship = string.Format(CultureInfo.InvariantCulture,
          "{0}_xClass", ancestorItemNode.GetAttribute("type"));

        var relationshipsNode = parentNode.OwnerDocument.CreateElement("Relationships");

        var xClassRelationshipNode = parentNode.OwnerDocument.CreateElement("Item");
        xClassRelationshipNode.SetAttribute("type", xClassRelationship);
        xClassRelationshipNode.SetAttribute("action", "get");
        relationshipsNode.AppendChild(xClassRelationshipNode);

        var related_idNode = parentNode.OwnerDocument.CreateElement("related_id");
        xClassRelationshipNode.AppendChild(related_idNode);

        var xClassItemNode = parentNode.OwnerDocument.CreateElement("Item");
        xClassItemNode.SetAttribute("type", "xClass");
        // isof_xclass matches the class only; isof_xclassordescendants also matches classes
        // derived from it.
        xClassItemNode.SetAttribute("action",functionsNode.Name.Equals("isof_xclass", StringComparison.Ordinal) ? "get" : "getxClassAndAllDescendants");
        related_idNode.AppendChild(xClassItemNode);


        // A 32-hex-digit argument is taken as the xClass id, and anything else as its name.
        if (innovatorIdRegexp.IsMatch(functionsNode.Arguments[0]))
        {
          xClassItemNode.SetAttribute("id", functionsNode.Arguments[0]);
        }
        else
        {
          var xClassNameNode = xClassItemNode.OwnerDocument.CreateElement("name");
          xClassItemNode.AppendChild(xClassNameNode);
          xClassNameNode.InnerText = functionsNode.Arguments[0];
        }
    
        propertyNode = relationshipsNode;
      }
      // Branches that build nothing leave propertyNode null, so nothing is appended.
      if (propertyNode!=null){
        parentNode.AppendChild(propertyNode);
      }     
    }

    /// <summary>
    /// Generates XML representation of property Aras Metadata
    /// </summary>
    /// <param name="propertiesPath">
    /// Relative path to Iteme property. Format of field have to be following
    /// for related property: [RelationshipName]/[PropertyName]
    /// for simple item properties: [PropertyName]
    /// </param>
    /// <param name="parentItem">Node of item that contains property with specified path</param>
    /// <param name="metadata">Metadata object to get reference info about Aras models</param>
    /// <param name="propertyElement">Generated xml element to specify enclosure</param>
    /// <param name="doNotIncludeLastItemNode">Specify if no need to generate last item node</param>
    /// <returns>Generated  property node</returns>
    internal static XmlElement BuildPropertiesChain(string propertiesPath, XmlElement parentItem,
      IODataMetadata metadata, out XmlElement propertyElement, bool doNotIncludeLastItemNode = false)
    {
      // Filters may be nested in AND/OR/NOT, so the walk climbs to the nearest Item, whose type
      // resolves the first path segment.
      while (parentItem != null && parentItem.Name != "Item")
      {
        parentItem = parentItem.ParentNode as XmlElement;
      }

      if (parentItem == null)
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
          "Invalid filter expression near '{0}'", propertiesPath));
      }
      var itemType = parentItem.GetAttribute("type");
      var array = propertiesPath.Split('/');
      XmlElement returnValue;
      // Square brackets are stripped from each segment, so "[owner]" and "owner" resolve alike.
      var parsedByXUrl = array[0].Replace("[", string.Empty).Replace("]", string.Empty);
      // The first segment is one of three kinds: a relationship (Relationships/Item), an
      // item-valued property (prop/Item), or a simple property element. itemType becomes the type
      // the next segment resolves against, or empty for a simple property.
      if (metadata.GetRelationshipsNamesForItemType(itemType).Contains(parsedByXUrl))
      {
        var relationshipsNode = parentItem.OwnerDocument.CreateElement("Relationships");
        returnValue = relationshipsNode;
        propertyElement = parentItem.OwnerDocument.CreateElement("Item");
        propertyElement.SetAttribute("type", parsedByXUrl);
        propertyElement.SetAttribute("action", "get");
        relationshipsNode.AppendChild(propertyElement);
        itemType = parsedByXUrl;
      }
      else if (!string.IsNullOrEmpty(itemType = metadata.GetTypeOfRelatedItem(itemType, parsedByXUrl)))
      {
        var referenceNode = parentItem.OwnerDocument.CreateElement((parsedByXUrl));
        returnValue = referenceNode;
        propertyElement =  parentItem.OwnerDocument.CreateElement("Item");
        propertyElement.SetAttribute("type", itemType);
        propertyElement.SetAttribute("action", "get");
        referenceNode.AppendChild(propertyElement);
      }
      else
      {
        // A simple property is both the returned root and the element that receives the condition.
        returnValue = propertyElement = parentItem.OwnerDocument.CreateElement(parsedByXUrl);
      }

      var prevprop = parsedByXUrl;
      // Example: "owner/name" on Order with owner pointing to Person builds <owner><Item
      // type="Person" action="get"><name/></Item></owner>, returning <owner> and leaving
      // propertyElement on <name>.
      for (var segmentNumber = 1; segmentNumber < array.Length; segmentNumber++)
      {
        // Empty itemType means the previous segment was simple, so no further segment can follow
        // it.
        if (string.IsNullOrEmpty(itemType))
        {
          throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
            "Invalid filter expression. Element '{0}' in '{1}' expression is simple property", prevprop,
            propertiesPath));
        }
        parsedByXUrl = array[segmentNumber].Replace("[", string.Empty).Replace("]", string.Empty);
        if (metadata.GetRelationshipsNamesForItemType(itemType).Contains(parsedByXUrl))
        {
          var relationshipsNode = parentItem.OwnerDocument.CreateElement("Relationships");
          var itemNode = parentItem.OwnerDocument.CreateElement("Item");
          itemNode.SetAttribute("type", parsedByXUrl);
          itemNode.SetAttribute("action", "get");
          relationshipsNode.AppendChild(itemNode);

          propertyElement.AppendChild(relationshipsNode);
          propertyElement = itemNode;

          itemType = parsedByXUrl;
        }
        else
        {
          if (!string.IsNullOrEmpty(itemType = metadata.GetTypeOfRelatedItem(itemType, parsedByXUrl)))
          {
            var referenceNode = parentItem.OwnerDocument.CreateElement((parsedByXUrl));
            var itemNode = referenceNode.AppendChild(parentItem.OwnerDocument.CreateElement("Item")) as XmlElement;
            itemNode.SetAttribute("type", itemType);
            itemNode.SetAttribute("action", "get");

            propertyElement.AppendChild(referenceNode);
            propertyElement = itemNode;
          }
          else
          {
            var prop = parentItem.OwnerDocument.CreateElement(parsedByXUrl);
            // propertyElement moves to the new simple property; a later segment then fails the
            // empty itemType check.
            propertyElement = propertyElement.AppendChild(prop) as XmlElement;
          }
        }
        prevprop = parsedByXUrl;
      }

      // When the path ends on an item-valued property, the trailing empty Item is removed and
      // propertyElement moves to the property element, e.g. <owner> receives the value directly.
      if (doNotIncludeLastItemNode && string.Equals(propertyElement.Name, "Item", StringComparison.Ordinal))
      {
        propertyElement = (XmlElement)propertyElement.ParentNode;
        propertyElement.RemoveChild(propertyElement["Item"]);
      }
      // The caller appends this root, so the whole chain enters the document only once it is
      // complete.
      return returnValue;
    }

    internal bool ApplyHttpMethodRules(XmlElement lastNode, bool lastSegmentIsSimpleProperty)
    {
      // Request to insert new Item 
      if (_oDataRules.UpsertRequestType == UpsertType.InsertOrUpdate)
      {
        lastNode.SetAttribute("action", "merge");
      }
      else if (_oDataRules.UpsertRequestType == UpsertType.UpdateOnly)
      {
        lastNode.SetAttribute("action", "edit");
      }
      else if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Post || _oDataRules.UpsertRequestType == UpsertType.InsertOnly)
      {
        lastNode.SetAttribute("action", "add");
      }
      else if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Patch)
      {
        lastNode.SetAttribute("action", "edit");
      }
      else if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Delete)
      {
        if (_oDataRules.ResourceSegments.Last().SegmentName.Equals("$ref", StringComparison.OrdinalIgnoreCase))
        {
          // DELETE on $ref has two forms: on a reference property it needs no $id, while on a
          // relationship collection $id names the relationship to delete.
          var refSource = _oDataRules.ResourceSegments.ElementAt(_oDataRules.ResourceSegments.Count - 2);
          if ((refSource.SegmentType == SegmentType.Property) && (_oDataRules.QueryOptions.ID != null))
          {
            throw new ArgumentException("$ID query options is not applicable in this case");
          }

          if ((refSource.SegmentType == SegmentType.ItemType) && (_oDataRules.QueryOptions.ID == null))
          {
            throw new ArgumentException("$ID query option must be specified in this case");
          }

          if (refSource.SegmentType == SegmentType.ItemType)
          {
            lastNode.SetAttribute("action", "delete");
            lastNode.SetAttribute("id", _oDataRules.QueryOptions.ID.KeyValue);
          }
          else
          {
            // Clearing a reference means nulling the property on the owning item; reassigning
            // lastNode here only affects the local parameter.
            var propNode = _amlDoc.CreateElement(refSource.SegmentName);
            lastNode.AppendChild(propNode);
            lastNode = propNode;
            lastNode.SetAttribute("is_null", "1");
          }
          // Do not process a request body, it could cause problems with some reference types such as related_id
          return false;
        }
        else if (_oDataRules.ResourceSegments.Last().SegmentType == SegmentType.Property)
        {
          // DELETE on a primitive property nulls it with is_null="1"; DELETE on an item-valued
          // property path is rejected.
          if (lastSegmentIsSimpleProperty)
          {
            var propNode = _amlDoc.CreateElement(_oDataRules.ResourceSegments.Last().SegmentName);
            propNode.SetAttribute("is_null", "1");
            lastNode.AppendChild(propNode);
          }
          else
          {
            throw new ArgumentException("DELETE request cannot be apply to this resource");
          }
          // Do not process a request body, it could cause problems with some reference types such as related_id
          return false;
        }
        else
        {
          // A plain DELETE of an item or relationship Item becomes action delete.
          lastNode.SetAttribute("action", "delete");
        }
      }

      // True means the caller should go on to merge the request body into lastNode.
      return true;
    }

    internal void ProcessRequestBody(string requestBody, string lastItemtypeName, bool lastSegmentIsSimpleProperty, XmlElement lastNode)
    {
      if (!string.IsNullOrEmpty(requestBody))
      {
        // PUT .../prop/$value takes the body as raw text for the property element
        // ProcessSystemSegment created, without JSON parsing.
        if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put &&
          _oDataRules.ResourceSegments.Last().SegmentName.Equals("$value", StringComparison.OrdinalIgnoreCase))
        {
          lastNode.InnerText = requestBody;
          return;
        }

        // Floats are read as decimal and dates stay strings, so values reach the XML in their
        // written form instead of going through double or DateTime.
        var jobject = JsonConvert.DeserializeObject<JObject>(requestBody, new JsonSerializerSettings
        {
          // Do not parse date and float values, just copy requested values 
          FloatParseHandling = FloatParseHandling.Decimal,
          DateParseHandling = DateParseHandling.None
        });

        if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put &&
          _oDataRules.ResourceSegments.Last().SegmentName.Equals("$ref", StringComparison.OrdinalIgnoreCase))
        {
          JToken valueId;
          if (!jobject.TryGetValue("@odata.id", out valueId))
          {
            throw new ArgumentException("Incorrect reference in request payload");
          }
          var matchArray = valueId.ToString().Split('/', StringSplitOptions.RemoveEmptyEntries);
          var match = itemIdRegexp.Match(matchArray.Last());
          if (!match.Success)
          {
            throw new ArgumentException("Incorrect reference in request payload");
          }

          // The id goes into the property element ProcessSystemSegment added for PUT $ref.
          lastNode.InnerText = match.Groups[match.Groups.Count - 1].Value;
          JToken action;
          if (jobject.TryGetValue("@aras.action", out action))
          {
            var ownerNode = (XmlElement)lastNode.ParentNode;
            string bodyAction = action.ToString();
            // The action is set on the owning Item, not on the property element, and only if the
            // verb allows it.
            ownerNode.SetAttribute("action", GetItemAction(bodyAction, ownerNode, _oDataRules));
          }
        }
        else if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Put && lastSegmentIsSimpleProperty)
        {
          JToken value;
          // A single-property PUT payload must be shaped like {"value": ...}; the value is handled
          // like any JSON property of that name.
          if (!jobject.TryGetValue("value", out value))
          {
            throw new ArgumentException("Incorrect format of single property payload");
          }

          ProcessJSONObjectProperty(_oDataRules.ResourceSegments.Last().SegmentName, value, lastItemtypeName, lastNode);
          JToken action;
          if (jobject.TryGetValue("@aras.action", out action))
          {
            string bodyAction = action.ToString();
            lastNode.SetAttribute("action", GetItemAction(bodyAction, lastNode, _oDataRules));
          }
        }
        else
        {
          // General case: every JSON member becomes a child element or attribute of lastNode, with
          // nested objects and arrays handled recursively.
          ProcessJSONObject(jobject, lastItemtypeName, lastNode);
        }
      }
    }

    /// <summary>
    /// Processes Boolean property of XML body request
    /// </summary>
    /// <param name="propName">Property name</param>
    /// <param name="propValue">Property value</param>
    /// <param name="currNode">Xml Node where to append property node</param>
    internal static void ProcessJSONBooleanProperty(string propName, bool propValue, XmlElement currNode)
    {
      // JSON booleans become "1" or "0".
      var stringValue = propValue ? "1" : "0";
      if (propName.EndsWith("@aras.explicit", StringComparison.Ordinal))
      {
        var realPropName = propName.Substring(0, propName.IndexOf("@", StringComparison.Ordinal));
        var propNode = currNode[realPropName] ??
          (XmlElement)currNode.AppendChild(currNode.OwnerDocument.CreateElement(realPropName));
        propNode.SetAttribute("set",
          string.IsNullOrEmpty(propNode.GetAttribute("set"))
            ? "explicit"
            : propNode.GetAttribute("set") + "|explicit");
        propNode.SetAttribute("explicit", stringValue);
      }
      else
      {
        var propNode = currNode.OwnerDocument.CreateElement(propName);
        propNode.InnerText = stringValue;
        currNode.AppendChild(propNode);
      }
    }

    /// <summary>
    /// Processes Number property of XML body request
    /// </summary>
    /// <param name="propName">Property name</param>
    /// <param name="propValue">Property value</param>
    /// <param name="currNode">Xml Node where to append property node</param>
    internal static void ProcessJSONNumberProperty(string propName, object propValue, XmlElement currNode)
    {
      // we do not just construct node but try reuse already existing one, to prevent duplicates
      var propNode = currNode[propName] ?? currNode.OwnerDocument.CreateElement(propName);
      // Invariant formatting keeps "." as the decimal separator whatever the server culture.
      propNode.InnerText = string.Format(NumberFormatInfo.InvariantInfo, "{0}", propValue);
      if (propName.StartsWith("xp-", StringComparison.OrdinalIgnoreCase))
        propNode.SetAttribute("set",
          string.IsNullOrEmpty(propNode.GetAttribute("set"))
            ? "value"
            : propNode.GetAttribute("set") + "|value");
      // Appending an element that is already a child moves it to the end; a new one is simply
      // added.
      currNode.AppendChild(propNode);
    }

    /// <summary>
    /// Processes string property of XML body request
    /// </summary>
    /// <param name="propName">Property name</param>
    /// <param name="propValue">Property value</param>
    /// <param name="currNode">Xml Node where to append property node</param>
    internal void ProcessJSONStringProperty(string propName, string propValue, XmlElement currNode)
    {
      if (propName.EndsWith("@odata.bind", StringComparison.Ordinal))
      {
        var relatedName = propName.Substring(0, propName.IndexOf("@", StringComparison.Ordinal));
        var match = itemIdRegexp.Match(propValue);
        var relatedIdNode = currNode.OwnerDocument.CreateElement((relatedName));
        relatedIdNode.InnerText = match.Groups[1].Value;
        currNode.AppendChild(relatedIdNode);
      }
      else if (propName.Equals("@aras.action", StringComparison.Ordinal))
      {
        // A body action replaces the current one only if ItemActionsMapping allows it for the
        // request verb.
        currNode.SetAttribute("action", GetItemAction(propValue, currNode, _oDataRules));
      }
      else if (propName.Equals("id", StringComparison.Ordinal))
      {
        currNode.SetAttribute("id", propValue);
      }
      else if (propName.IndexOf("@aras.lang.", StringComparison.Ordinal) > 0)
      {
        var propIndex = propName.IndexOf("@aras.lang.", StringComparison.Ordinal);
        var realPropName = propName.Substring(0, propIndex);
        var lang = propName.Substring(propIndex + "@aras.lang.".Length);
        if (string.IsNullOrWhiteSpace(lang))
        {
          throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
            "Invalid laguage code '{0}' of '{1}' property", lang, realPropName));
        }
        var propNode = currNode.OwnerDocument.CreateElement("i18n", realPropName, "http://www.vendor.example/I18N");
        propNode.InnerText = propValue;
        propNode.SetAttribute("xml:lang", lang);
        currNode.AppendChild(propNode);
      }
      else if (propName.EndsWith("@aras.permission_id", StringComparison.Ordinal))
      {
        // Same accumulation pattern as @aras.explicit: set gains "permission_id" and the value
        // goes into a permission_id attribute.
        var realPropName = propName.Substring(0, propName.IndexOf("@", StringComparison.Ordinal));
        var propNode = currNode[realPropName] ??
          (XmlElement)currNode.AppendChild(currNode.OwnerDocument.CreateElement(realPropName));
        propNode.SetAttribute("set",
          string.IsNullOrEmpty(propNode.GetAttribute("set"))
            ? "permission_id"
            : propNode.GetAttribute("set") + "|permission_id");
        propNode.SetAttribute("permission_id", propValue);
      }
      else if (propName.IndexOf("@", StringComparison.OrdinalIgnoreCase) == -1)
      {
        var propNode = currNode[propName] ??
             (XmlElement)currNode.AppendChild(currNode.OwnerDocument.CreateElement(propName));
        propNode.InnerText = propValue;
        currNode.AppendChild(propNode);

        // Extended properties, named with an "xp-" prefix, get set="value" added to any existing
        // set list.
        if (propName.StartsWith("xp-", StringComparison.OrdinalIgnoreCase))
          propNode.SetAttribute("set",
                 string.IsNullOrEmpty(propNode.GetAttribute("set"))
                   ? "value"
                   : propNode.GetAttribute("set") + "|value");
      }
    }

    /// <summary>
    /// Processes array property of XML body template: Relationships
    /// </summary>
    /// <param name="propName">Property name</param>
    /// <param name="propertyValue">Property value</param>
    /// <param name="relationshipsNode">Xml Node where to append property node</param>
    internal void ProcessJSONArrayProperty(JArray propertyValue, string propName, XmlElement relationshipsNode)
    {
      for (var i = 0; i < propertyValue.Count; i++)
      {
        // Each array element must be a JSON object; each becomes one added relationship Item of
        // type propName.
        var currObj = (JObject)propertyValue[i];

        // Items built from an array are always "add"; a member "@aras.action" inside the object
        // can change that through ProcessJSONStringProperty.
        var itemNode = CreateItemElement(propName, "add", null, relationshipsNode.OwnerDocument);
        relationshipsNode.AppendChild(itemNode);
        ProcessJSONObject(currObj, propName, itemNode);
      }
    }

    /// <summary>
    /// Processes object property of XML body request
    /// </summary>
    /// <param name="propName">Property name</param>
    /// <param name="propValue">Property value</param>
    /// <param name="itemtype">Itemype name associated with body message</param>
    /// <param name="currNode">Xml Node where to append property node</param>
    internal void ProcessJSONObjectProperty(string propName, JToken propValue, string itemtype, XmlElement currNode)
    {
      var jvalue = propValue as JValue;
      XmlElement propNode;

      if (jvalue != null)
      {
        // A JSON null clears the property with is_null="1" instead of writing empty text.
        if (jvalue.Value == null)
        {
          propNode = currNode.OwnerDocument.CreateElement(propName);
          propNode.SetAttribute("is_null", "1");
          currNode.AppendChild(propNode);
        }
        else if (IsObjectIsNumber(jvalue.Value))
        {
          ProcessJSONNumberProperty(propName, jvalue.Value, currNode);
        }
        else
        {
          var value = jvalue.Value;
          if (value is bool)
          {
            ProcessJSONBooleanProperty(propName, (bool)value, currNode);
          }
          else
          {
            // Any other scalar, such as a date kept as a string, goes through its ToString form.
            ProcessJSONStringProperty(propName, jvalue.Value.ToString(), currNode);
          }
        }
      }
      else
      {
        var jarray = propValue as JArray;

        if (jarray != null)
        {
          // Arrays become relationships; several array members share one Relationships element.
          var relationshipsNode = currNode["Relationships"];
          if (relationshipsNode == null)
          {
            relationshipsNode = currNode.OwnerDocument.CreateElement("Relationships");
            currNode.AppendChild(relationshipsNode);
          }
          ProcessJSONArrayProperty(jarray, propName, relationshipsNode);
        }
        else
        {
          // PATCH rejects nested objects; other verbs create the related item inline.
          if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Patch)
          {
            throw new ArgumentException("The entity in request payload MUST NOT contain related entities as inline content");
          }

          // The nested object's type comes from the metadata for this property, and the nested
          // body is read with that type.
          var propItemType = _metadata.GetTypeOfRelatedItem(itemtype, propName);
          propNode = currNode.OwnerDocument.CreateElement(propName);
          currNode.AppendChild(propNode);
          var itemNode = CreateItemElement(propItemType, "add", null, currNode.OwnerDocument);
          propNode.AppendChild(itemNode);
          ProcessJSONObject((JObject)propValue, propItemType, itemNode);
        }
      }
    }

    internal static bool IsObjectIsNumber(object value)
    {
      // Json.NET gives integers as long and, with the decimal float setting here, fractions as
      // decimal; the list covers every built-in numeric type.
      return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal;
    }
    /// <summary>
    /// Processes XML request body
    /// </summary>
    /// <param name="obj">Json abject representation of XML body request</param>
    /// <param name="itemtype">Itemype name associated with body message</param>
    /// <param name="currNode">Xml Node to generate inner XML</param>
    internal void ProcessJSONObject(JObject obj, string itemtype, XmlElement currNode)
    {
      // Members are handled in body order, so a later "@aras.action" or repeated name can override
      // what an earlier member set.
      foreach (var item in obj)
      {
        var key = item.Key;
        var value = item.Value;

        ProcessJSONObjectProperty(key, value, itemtype, currNode);
      }
    }

    /// <summary>
    /// The default id is the empty string, so only the POST rule below can give the element an id.
    /// </summary>
    private XmlElement CreateItemElement(string itemType, string action = "get", string id = "")
    {
      return CreateItemElement(itemType, action, id, _amlDoc);
    }

    private XmlElement CreateItemElement(string itemType, string action, string id, XmlDocument parentDocument)
    {
      var itemElt = parentDocument.CreateElement("Item");
      itemElt.SetAttribute("type", itemType);
      // Every element starts with type and action; the id is set only when non-empty.
      itemElt.SetAttribute("action", action);

      // On POST every created Item gets an id: the one given, or a new one from the GUID module
      // when one was supplied.
      if (_oDataRules.RequestHttpMethod == HttpRequestMethod.Post && string.IsNullOrEmpty(id) && _guidModule != null)
      {
        id = _guidModule.NewId();
      }

      if (!string.IsNullOrEmpty(id))
      {
        itemElt.SetAttribute("id", id);
      }

      return itemElt;
    }

    internal static string GetItemAction(string actionFromBody, XmlElement itemNode, IODataRules oDataRules)
    {
      // The body may only choose an action listed for the request verb, compared
      // case-insensitively; PATCH may pick lock or unlock, POST only create, and GET nothing.
      // Otherwise the current action is returned unchanged.
      if (!ItemActionsMapping[oDataRules.RequestHttpMethod].Contains(actionFromBody, StringComparer.OrdinalIgnoreCase))
      {
        return itemNode.GetAttribute("action");
      }

      return actionFromBody;
    }

    #endregion Methods - Private
  }
}
