/*
 * Creates one content element of a document from an API request item. It parses the request and
 * validates it, looks up the element's type metadata in the content-type cache, and builds an
 * "add" item with a fresh reference id, a parent reference, a sort order and bound-item data. It
 * then builds an "add" item for each property type declared for the element, joins everything into
 * one AML batch and applies it in a single call. The two metadata fields are set by
 * InitMetadataFromCache and read by the later steps, so the call order in ProcessAction must be
 * kept.
 */
using Aras.CMF.PublicAPI.Models;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.CMF.PublicAPI
{
  internal class AddElementController : IActionController
  {
    private readonly IInnovatorContext _innovator;
    private readonly IGuidModule _guidModule;
    private readonly IContentTypeCache _cache;
    private readonly ICacheItemType _cacheItemType;
    /// <summary>
    /// Content type found in the cache for the request's element type. It is reassigned on every
    /// ProcessAction call and is used to find the parent element type.
    /// </summary>
    private ContentTypeInfo _contentTypeMetadata;
    /// <summary>
    /// Element type entry inside _contentTypeMetadata whose name matches the request type, ignoring
    /// case. It supplies ParentId, binding types and property types, and stays null when no entry
    /// matches.
    /// </summary>
    private ContentElementType _elementMetadata;
    private readonly IExceptionModule _exceptionModule;


    internal AddElementController(IInnovatorContext innovator, IGuidModule guidModule, IExceptionModule exceptionModule, IContentTypeCache cache, ICacheItemType cacheItemType)
    {
      _innovator = innovator;
      _guidModule = guidModule;
      _cache = cache;
      _cacheItemType = cacheItemType;
      _exceptionModule = exceptionModule;
    }

    public Item ProcessAction(Item sourceItem)
    {
      CheckInputDataOnNull(sourceItem);

      ElementInfoModel sourceElement = LoadElementInfo(sourceItem);

      InitMetadataFromCache(sourceElement);

      // Also assigns parsedData.ReferenceId, which GetAllInputProperties later writes into every
      // property item as element_reference_id.
      Item cmfElement = CreateItemAndFillBasicProperties(sourceItem, sourceElement);

      // Sets parsedData.ParentReferenceId before FillSortOrder runs, because the sibling query in
      // GetSortOrderForElement filters on it.
      FillParentElement(cmfElement, sourceElement);

      FillSortOrder(cmfElement, sourceElement);

      // Fills parsedData.BoundProperties, which GetAllInputProperties uses as default values, so
      // it must run first.
      FillBindings(cmfElement, sourceElement);

      List<Item> properties = GetAllInputProperties(sourceElement, sourceItem);

      string sourceItemInAmlFormat = GenerateAml(cmfElement, properties);

      // The element and all its property items go to the server in one applyAML call.
      Item response = _innovator.applyAML(sourceItemInAmlFormat);

      return GenerateResponse(response, sourceElement);
    }

    private void CheckInputDataOnNull(Item item)
    {
      if (item == null)
      {
        throw _exceptionModule.GetSourceItemIsNullException(item);
      }
    }

    /// <summary>
    /// Error responses pass through unchanged. With doGetItem equal to "1", the full response is
    /// parsed back into an ElementInfoModel and converted into an API item. Otherwise the reply is
    /// a bare item of the element type that carries only the new id, or null when the response does
    /// not hold exactly one item of that type.
    /// </summary>
    private Item GenerateResponse(Item response, ElementInfoModel parsedData)
    {
      if (response.isError())
      {
        return response;
      }
      if (!string.IsNullOrEmpty(parsedData.DoGetItem) && (parsedData.DoGetItem == "1"))
      {
        ElementInfoModel changedElementInfo = new ElementInfoModel();
        changedElementInfo.ParseFromAmlItem(response, parsedData, _elementMetadata); ;
        return changedElementInfo.ConvertIntoItem(_innovator);
      }
      // The XPath matches Item nodes of the element type anywhere in the response, so property
      // items of other types are not counted.
      Item items = response.getItemsByXPath($"//Item[@type=\"{parsedData.ElementType}\"]");
      if (items.getItemCount() == 1)
      {
        items = items.getItemByIndex(0);
        Item resultItem = _innovator.newItem(parsedData.ElementType);
        resultItem.setAttribute("id", items.getAttribute("id"));
        return resultItem;
      }
      return null;
    }

    /// <summary>
    /// Rejects a missing or malformed document_id before any cache lookup or server call.
    /// </summary>
    private ElementInfoModel LoadElementInfo(Item sourceItem)
    {
      ElementInfoModel sourceElementItem = new ElementInfoModel();
      sourceElementItem.ParseFromApiItem(sourceItem);
      CheckOnValidDocumentId(sourceElementItem.DocumentId);

      return sourceElementItem;
    }

    /// <summary>
    /// An element type unknown to the cache throws ArgumentException. A type that is cached but has
    /// no matching element entry leaves _elementMetadata null.
    /// </summary>
    private void InitMetadataFromCache(ElementInfoModel parsedData)
    {
      ContentTypeInfo cachedContentTypeInfo = _cache.GetContentTypeInfo(parsedData.ElementType);

      _contentTypeMetadata = cachedContentTypeInfo ?? throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", parsedData.ElementType));

      ContentElementType cachedElementType = cachedContentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, parsedData.ElementType, StringComparison.OrdinalIgnoreCase));

      _elementMetadata = cachedElementType;
    }

    /// <summary>
    /// A new id from the guid module becomes the element's reference_id, which links the element to
    /// its property items. A caller-supplied ElementId becomes the item id. doGetItem is copied
    /// here so GenerateResponse can read it later.
    /// </summary>
    private Item CreateItemAndFillBasicProperties(Item sourceItem, ElementInfoModel parsedData)
    {
      string newReferenceId = _guidModule.NewId();
      parsedData.ReferenceId = newReferenceId;
      parsedData.DoGetItem = sourceItem.getAttribute("doGetItem");

      Item result = _innovator.newItem(parsedData.ElementType, "add");
      result.setProperty("source_id", parsedData.DocumentId);
      result.setProperty("reference_id", newReferenceId);

      if (!string.IsNullOrEmpty(parsedData.ElementId))
      {
        result.setAttribute("id", parsedData.ElementId);
      }

      return result;
    }

    /// <summary>
    /// Puts the element's outer XML first and each property item after it inside one AML root,
    /// giving for example &lt;AML&gt;&lt;Item element/&gt;&lt;Item prop/&gt;&lt;Item
    /// prop/&gt;&lt;/AML&gt;.
    /// </summary>
    private static string GenerateAml(Item cmfElement, List<Item> properties)
    {
      string res = string.Empty;
      res += cmfElement.node.OuterXml;
      foreach (Item property in properties)
      {
        res += property.node.OuterXml;
      }
      return $"<AML>{res}</AML>";
    }

    /// <summary>
    /// Only the first binding type of the element is used, and with no binding type nothing
    /// happens. When a bound id is given, the bound item is fetched, its config_id is stored on the
    /// element, and each non-empty mapped value goes into BoundProperties under the element's
    /// property id. A missing bound item throws. A binding marked ReferenceRequired with no bound
    /// id throws the "bound_item_id" required exception.
    /// </summary>
    private void FillBindings(Item cmfElement, ElementInfoModel parsedData)
    {
      ContentElementBindingType cachedElementBindingType = _elementMetadata.ContentElementBindingTypes.FirstOrDefault();
      if (!string.IsNullOrEmpty(parsedData.BoundElementId) && cachedElementBindingType != null)
      {
        cmfElement.setProperty("bound_item_id", parsedData.BoundElementId);
        Item boundItem = _innovator.newItem(cachedElementBindingType.GetReferenceType(_cacheItemType).Name, "get");
        // Each mapped property that resolves in the cache adds a column. For two properties named
        // a and b the select becomes "config_id,a,b".
        string selectString = "config_id";
        foreach (ContentElementPropertyBindingType propertyBinde in cachedElementBindingType.ContentElementPropertyBindingTypes)
        {
          PropertyInfo currentProp = _cache.GetPropertyInfoByIdFromCache(cachedElementBindingType.GetReferenceType(_cacheItemType).Id, propertyBinde.ReferenceTypePropertyId);
          if (currentProp != null)
          {
            selectString += $",{currentProp.Name}";
          }
        }
        boundItem.setAttribute("select", selectString);
        boundItem.setID(parsedData.BoundElementId);
        Item responseItem = boundItem.apply();
        // Any result other than exactly one item without error, including an error response, is
        // treated as a missing bound item.
        if (responseItem != null && !responseItem.isError() && responseItem.getItemCount() == 1)
        {
          responseItem = responseItem.getItemByIndex(0);
          string configId = responseItem.getProperty("config_id");
          cmfElement.setProperty("bound_item_config_id", configId);
          foreach (ContentElementPropertyBindingType propertyBinde in cachedElementBindingType.ContentElementPropertyBindingTypes)
          {
            PropertyInfo currentProp = _cache.GetPropertyInfoByIdFromCache(cachedElementBindingType.GetReferenceType(_cacheItemType).Id, propertyBinde.ReferenceTypePropertyId);
            if (currentProp != null)
            {
              string propValue = responseItem.getProperty(currentProp.Name);
              if (!string.IsNullOrEmpty(propValue))
              {
                parsedData.BoundProperties.Add(propertyBinde.PropertyId, propValue);
              }
            }
          }

        }
        else
        {
          throw _exceptionModule.GetBoundItemNotFoundException(parsedData.BoundElementId);
        }
      }
      else if (cachedElementBindingType != null && cachedElementBindingType.ReferenceRequired && string.IsNullOrEmpty(parsedData.BoundElementId))
      {
        throw _exceptionModule.GetItemPropertyIsRequired("bound_item_id");
      }
    }

    /// <summary>
    /// With a parent id, the parent's reference_id is looked up and stored both on the element and
    /// in parsedData. Without one, an element type that declares a parent throws
    /// "parent_element_id" required; root element types need no parent.
    /// </summary>
    private void FillParentElement(Item cmfElement, ElementInfoModel parsedData)
    {
      if (!string.IsNullOrEmpty(parsedData.ParentId))
      {
        // Can be null when the parent lookup returns more than one item or the parent type is not
        // cached; in that case parent_reference_id is set to null.
        string parentReferenceId = GetParentReferenceId(parsedData);
        parsedData.ParentReferenceId = parentReferenceId;
        cmfElement.setProperty("parent_reference_id", parentReferenceId);
      }
      else if (!string.IsNullOrEmpty(_elementMetadata.ParentId))
      {
        throw _exceptionModule.GetItemPropertyIsRequired("parent_element_id");
      }
    }

    /// <summary>
    /// An explicit sort order is copied as given. A child element without one is placed after its
    /// siblings, and a root element without one gets no sort_order at all.
    /// </summary>
    private void FillSortOrder(Item cmfElement, ElementInfoModel parsedData)
    {
      if (!string.IsNullOrEmpty(parsedData.ElementSortOrder))
      {
        cmfElement.setProperty("sort_order", parsedData.ElementSortOrder);
      }
      else if (!string.IsNullOrEmpty(parsedData.ParentId))
      {
        string sortOrder = GetSortOrderForElement(parsedData);
        cmfElement.setProperty("sort_order", sortOrder);
      }
    }

    /// <summary>
    /// Fetches every item of the element type under the same parent reference, takes the largest
    /// integer sort_order (skipping empty values) and adds 128. For example, siblings at 128 and
    /// 384 give 512, and no sortable siblings give 128. It also returns "128" when the parent type
    /// is not cached or the query returns an error. A sort_order that is not an integer makes
    /// int.Parse throw FormatException.
    /// </summary>
    private string GetSortOrderForElement(ElementInfoModel elementInfo)
    {
      ContentElementType cachedContentElementType = _contentTypeMetadata.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Id, _elementMetadata.ParentId, StringComparison.OrdinalIgnoreCase));

      if (cachedContentElementType != null)
      {
        Item brotherItems = _innovator.newItem(elementInfo.ElementType, "get");
        brotherItems.setAttribute("select", "sort_order");
        brotherItems.setProperty("parent_reference_id", elementInfo.ParentReferenceId);
        Item result = brotherItems.apply();
        if (result != null && !result.isError())
        {
          int maxSortOrderValue = 0;
          for (int i = 0; i < result.getItemCount(); i++)
          {
            string sortValue = result.getItemByIndex(i).getProperty("sort_order");
            if (!string.IsNullOrEmpty(sortValue))
            {
              int intValue = int.Parse(sortValue, CultureInfo.InvariantCulture);
              if (intValue > maxSortOrderValue)
              {
                maxSortOrderValue = intValue;
              }
            }
          }
          maxSortOrderValue += 128;
          return maxSortOrderValue.ToString(CultureInfo.InvariantCulture);
        }
      }
      return "128";
    }

    /// <summary>
    /// Fetches the parent by id as the type named by the element metadata's ParentId, selecting
    /// only reference_id. Exactly one result returns its reference_id. An error response throws the
    /// document-doesn't-have-element exception. More than one result, or an unknown parent type,
    /// returns null.
    /// </summary>
    private string GetParentReferenceId(ElementInfoModel elementInfo)
    {
      ContentElementType cachedParentElementType = _contentTypeMetadata.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Id, _elementMetadata.ParentId, StringComparison.OrdinalIgnoreCase));
      if (cachedParentElementType != null)
      {
        Item parentItem = _innovator.newItem(cachedParentElementType.Name, "get");
        parentItem.setAttribute("id", elementInfo.ParentId);
        parentItem.setAttribute("select", "reference_id");

        Item result = parentItem.apply();
        if (result != null && !result.isError())
        {
          if (result.getItemCount() == 1)
          {
            return result.getItemByIndex(0).getProperty("reference_id");
          }
        }
        else
        {
          throw _exceptionModule.GetDocumentNotHaveElementException(elementInfo.DocumentId, cachedParentElementType.Name, elementInfo.ParentId);
        }
      }
      return null;
    }

    /// <summary>
    /// Builds an "add" item for every property type of the element, whether or not the request
    /// mentions that property. Each item is typed by the property type's name and is tied to the
    /// element and the document through element_reference_id and source_id.
    /// </summary>
    public List<Item> GetAllInputProperties(ElementInfoModel parsedData, Item sourceItem)
    {
      List<Item> result = new List<Item>();

      foreach (ContentElementPropertyType cachedContentElementPropertyType in _elementMetadata.ContentElementPropertyTypes)
      {
        // Request properties are read under the type name with spaces turned into underscores, so
        // "Part Number" is read as Part_Number.
        string parsedPropertyName = cachedContentElementPropertyType.Name.Replace(' ', '_');
        string currentPropertyValue = sourceItem.getProperty(parsedPropertyName);
        string currentPropertyStyle = sourceItem.getPropertyAttribute(parsedPropertyName, "style");
        string currenPropertyId = sourceItem.getPropertyAttribute(parsedPropertyName, "id");
        Item currentProperty = _innovator.newItem(cachedContentElementPropertyType.Name, "add");
        currentProperty.setProperty("element_reference_id", parsedData.ReferenceId);
        currentProperty.setProperty("source_id", parsedData.DocumentId);

        // When the request gives no value, style or id for a property, the bound value is used if
        // there is one; otherwise value is set to null.
        if (currentPropertyValue == null && currentPropertyStyle == null && currenPropertyId == null)
        {
          if (parsedData.BoundProperties.ContainsKey(cachedContentElementPropertyType.Id))
          {
            currentProperty.setProperty("value", parsedData.BoundProperties[cachedContentElementPropertyType.Id]);
          }
          else
          {
            currentProperty.setProperty("value", null);
          }
        }
        else
        {
          // A supplied id is reused for the property item. A non-empty style is validated and
          // stored as cmf_style, and a missing style stores an empty string.
          if (!string.IsNullOrEmpty(currenPropertyId))
          {
            currentProperty.setAttribute("id", currenPropertyId);
          }
          if (!string.IsNullOrEmpty(currentPropertyStyle))
          {
            PropertyInfoModel.CheckStyleFormat(_innovator.newItem(), currentPropertyStyle, cachedContentElementPropertyType.Name, _exceptionModule);
            currentProperty.setProperty("cmf_style", currentPropertyStyle);
          }
          else
          {
            currentProperty.setProperty("cmf_style", string.Empty);
          }
          // An empty value leaves the value property unset, unlike the null set in the branch
          // above.
          if (!string.IsNullOrEmpty(currentPropertyValue))
          {
            currentProperty.setProperty("value", currentPropertyValue);
          }
        }

        result.Add(currentProperty);
      }

      return result;
    }

    /// <summary>
    /// An empty id throws "document_id" required. A non-empty id that GuidModuleInternal.IsIdValid
    /// rejects throws "document_id" has invalid value.
    /// </summary>
    private void CheckOnValidDocumentId(string documentId)
    {
      if (string.IsNullOrEmpty(documentId))
      {
        throw _exceptionModule.GetItemPropertyIsRequired("document_id");
      }

      if (!GuidModuleInternal.IsIdValid(documentId, false))
      {
        throw _exceptionModule.GetItemPropertyHasInvalidValue("document_id");
      }
    }
  }
}
