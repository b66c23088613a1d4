/*
 * Updates one or more content elements of a document in a single action. ProcessAction validates
 * the request, parses it into an ElementInfoModel and loads the content-type and element metadata
 * from the cache into fields. For each id it fetches the stored element with cmf_getElement,
 * checks read-only bound properties, and builds an update on the linked document that carries the
 * binding and property edits as relationships. Each document update is applied before the next id
 * is handled, and the first failure throws and ends the loop. The responses are joined into one
 * AML result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.CMF.PublicAPI.Models;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal class UpdateElementController : IActionController
    {
        private readonly IInnovatorContext _innovator;
        private readonly IContentTypeCache _cache;
        private readonly ICacheItemType _cacheItemType;
        /// <summary>
        /// These two fields are set by InitMetadataFromCache on each ProcessAction call. The
        /// binding, read-only and linked-type steps read them, so those steps must run after it.
        /// </summary>
        private ContentTypeInfo _contentTypeMetadata;
        private ContentElementType _elementMetadata;
        private readonly IExceptionModule _exceptionModule;

        internal UpdateElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache, ICacheItemType cacheItemType)
        {
            _innovator = innovator;
            _cache = cache;
            _cacheItemType = cacheItemType;
            _exceptionModule = exceptionModule;
        }

        public Item ProcessAction(Item sourceItem)
        {
            // Validation comes before any parsing, so a null request fails through the exception
            // module rather than inside GetIdlist.
            CheckInputDataOnNull(sourceItem);
            // Exactly one of the id and idlist attributes must be present; this call throws when
            // both or neither are given.
            string[] idList = GetIdlist(sourceItem);
            ElementInfoModel sourceElementInfo = this.LoadElementInfo(sourceItem);

            // This must run before the loop, because CheckOnReadOnlyProperties, FillBindings and
            // the linked item type lookup use the metadata fields it sets.
            InitMetadataFromCache(sourceElementInfo);

            List<Item> results = new List<Item>();

            foreach (string id in idList)
            {
                // Each pass sets ElementId to the current id from the list, so the lookup, the
                // response and any error for this pass use that id.
                ElementInfoModel elementInfoModel = sourceElementInfo;
                elementInfoModel.ElementId = id;
                // A null result means cmf_getElement returned an error, which is reported as the
                // document not having this element.
                ElementInfoModel existingElement = GetExistingElement(elementInfoModel);
                if (existingElement == null)
                {
                    throw this._exceptionModule.GetDocumentNotHaveElementException(sourceElementInfo.DocumentId, sourceElementInfo.ElementType, sourceElementInfo.ElementId);
                }

                this.CheckOnReadOnlyProperties(sourceElementInfo, existingElement);
                // The container is an update of the document in the item type linked to the
                // content type. The binding and property edits are added to it as relationships,
                // so each element costs one request.
                Item documentRequestItem = this.GetDocumentRequestItem(this._contentTypeMetadata.GetLinkedItemType(this._cacheItemType).Name, sourceElementInfo.DocumentId);
                this.FillBindings(documentRequestItem, sourceElementInfo, existingElement);
                this.FillProperties(documentRequestItem, sourceElementInfo, existingElement);
                // The document update for this id is sent before the next id is processed.
                Item item3 = documentRequestItem.apply();
                if (!item3.isError())
                {
                    results.Add(this.GenerateResponseItem(sourceElementInfo));
                }
                else
                {
                    // An error result is wrapped in ItemErrorException and ends the whole action,
                    // so no response items are built for later ids.
                    throw new ItemErrorException(item3);
                }
            }
            
            return GetResultItem(results, sourceElementInfo);
        }

        private Item GetResultItem(List<Item> results, ElementInfoModel sourceModel)
        {
            // An empty result list gives the exception module's not-found item for the element
            // type instead of an empty AML.
            if (results == null || results.Count == 0)
            {
                return this._exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }

            var result = string.Empty;
            // The XML of the response nodes is joined and wrapped in one AML root, so two ids give
            // <AML><Item/><Item/></AML> loaded as a single result item.
            foreach (var resultElement in results) 
            {
                result += resultElement.node.OuterXml;
            }
            var resultItems = this._innovator.newItem();
            resultItems.loadAML("<AML>" + result + "</AML>");
            return resultItems;
        }

        private Item GenerateResponseItem(ElementInfoModel parsedData)
        {
            // Only DoGetItem equal to "1" fetches the stored element again. Otherwise, or when
            // that fetch comes back empty, the response carries just the type and id.
            if (!string.IsNullOrEmpty(parsedData.DoGetItem) && parsedData.DoGetItem == "1")
            {
                Item item = _innovator.newItem(parsedData.ElementType, "cmf_getElement");
                item.setID(parsedData.ElementId);
                Item item2 = item.apply();
                return item2.isEmpty() ? this.GetEmpyElementItem(parsedData) : item2;
            }

            return this.GetEmpyElementItem(parsedData);
        }

        private Item GetEmpyElementItem(ElementInfoModel parsedData)
        {
            Item item = this._innovator.newItem(parsedData.ElementType);
            item.setID(parsedData.ElementId);
            return item;
        }

        private string[] GetIdlist(Item sourceItem)
        {
            var idAttribute = sourceItem.getAttribute("id");
            var idList = sourceItem.getAttribute("idlist");
            if (string.IsNullOrEmpty(idAttribute) && string.IsNullOrEmpty(idList))
            {
                throw _exceptionModule.GetIdAttributeShouldBeSpecifiedException();
            }
            if (!string.IsNullOrEmpty(idAttribute) && !string.IsNullOrEmpty(idList))
            {
                throw _exceptionModule.GetMultiIdException();
            }
            if (!string.IsNullOrEmpty(idAttribute))
            {
                return new[] { idAttribute.Trim() };
            }
            // Each entry is trimmed, so the idlist " a, b" gives ["a","b"].
            return idList.Split(',').Select(x => x.Trim()).ToArray();
        }

        private ElementInfoModel GetExistingElement(ElementInfoModel sourceElementInfo)
        {
            var result = this.GetCmfElement(sourceElementInfo);
            return result;
        }

        /// <summary>
        /// Get existing element in docuemnt
        /// </summary>
        /// <returns></returns>
        private ElementInfoModel GetCmfElement(ElementInfoModel sourceElementInfo)
        {
            // Any error from cmf_getElement, including a missing element, becomes null here, and
            // the caller turns null into the not-found exception.
            Item elementItem = _innovator.newItem(sourceElementInfo.ElementType, "cmf_getElement");
            elementItem.setID(sourceElementInfo.ElementId);
            Item element = elementItem.apply();
            if (element.isError())
            {
                return null;
            }

            // The stored element is parsed the same way as the request, so both models can be
            // compared property by property.
            var result = new ElementInfoModel(this._cache);
            result.ParseFromApiItem(element);

            return result;
        }

        private void FillBindings(Item containerItem, ElementInfoModel parsedData, ElementInfoModel existingElement)
        {
            // Only the first binding type of the element is used. Without a bound id, only the
            // ReferenceRequired check at the end applies.
            var binding = _elementMetadata.ContentElementBindingTypes.FirstOrDefault();
            if (!string.IsNullOrEmpty(parsedData.BoundElementId) && binding != null)
            {
                Item boundItem = GetBoundItem(binding, parsedData);
                // Exactly one bound item must come back. An error, no item or several items all
                // throw with the requested bound id.
                if (boundItem == null || boundItem.isError() || boundItem.getItemCount() != 1)
                {
                    throw this._exceptionModule.GetBoundItemNotFoundException(parsedData.BoundElementId);
                }

                boundItem = boundItem.getItemByIndex(0);

                foreach (var bindingProperty in binding.ContentElementPropertyBindingTypes)
                {
                    var referenceProperty = _cache.GetPropertyInfoByIdFromCache(binding.GetReferenceType(_cacheItemType).Id ,bindingProperty.ReferenceTypePropertyId);
                    if (referenceProperty == null)
                    {
                        // Reference properties missing from the cache are skipped, just as in
                        // GetBoundItem, so the select list and the copied values stay in step.
                        continue;
                    }
                    var boundValue = boundItem.getProperty(referenceProperty.Name);
                    // First throws if the binding names a property id that is absent from the
                    // element metadata.
                    var propertyMetadata = _elementMetadata.ContentElementPropertyTypes.First(x => string.Equals(x.Id, bindingProperty.PropertyId, StringComparison.OrdinalIgnoreCase));
                    Item propertyItem = _innovator.newItem(propertyMetadata.Name, "update");
                    propertyItem.setProperty("value", boundValue);

                    var existingPropertyInfo = existingElement.Properties.FirstOrDefault(x => string.Equals(x.TypeName, propertyMetadata.Name, StringComparison.OrdinalIgnoreCase));
                    // Properties the stored element lacks, or that the user cannot access, get no
                    // copied value.
                    if (existingPropertyInfo != null && !existingPropertyInfo.AccessDenied)
                    {
                        //update existing property
                        propertyItem.setID(existingPropertyInfo.Id);
                        containerItem.addRelationship(propertyItem);
                    }
                }
                // The element itself is updated to point at the bound item's id and config_id.
                // Both come from the fetched item, not from the request.
                Item bindedItem = _innovator.newItem(parsedData.ElementType, "update");
                bindedItem.setID(parsedData.ElementId);
                bindedItem.setProperty("bound_item_id", boundItem.getID());
                bindedItem.setProperty("bound_item_config_id", boundItem.getProperty("config_id"));
                containerItem.addRelationship(bindedItem);
                return;
            }

            if (binding != null && binding.ReferenceRequired && string.IsNullOrEmpty(parsedData.BoundElementId))
            {
                throw this._exceptionModule.GetItemPropertyIsRequired("bound_item_id");
            }
        }

        private Item GetBoundItem(ContentElementBindingType binding, ElementInfoModel parsedData) {
            // Only config_id and each cached reference property are selected, so the properties
            // title and rev give select "config_id,title,rev".
            Item boundItemRequest = this._innovator.newItem(binding.GetReferenceType(_cacheItemType).Name, "get");
            var boundProps = "config_id";
            foreach(var prop in binding.ContentElementPropertyBindingTypes)
            {
                var referenceProperty = _cache.GetPropertyInfoByIdFromCache(binding.GetReferenceType(_cacheItemType).Id, prop.ReferenceTypePropertyId);
                if (referenceProperty == null)
                {
                    continue;
                }
                boundProps = boundProps + "," + referenceProperty.Name;
            }
            boundItemRequest.setAttribute("select", boundProps);
            boundItemRequest.setID(parsedData.BoundElementId);
            return boundItemRequest.apply();
        }

        private void FillProperties(Item containerItem, ElementInfoModel parsedData, ElementInfoModel existingElement)
        {
            // Request properties absent from the stored element are skipped without error. An
            // access-denied property throws.
            foreach (PropertyInfoModel property in parsedData.Properties)
            {
                var existingPropertyInfo = existingElement.Properties.FirstOrDefault(x => string.Equals(x.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                if (existingPropertyInfo == null)
                {
                    continue;
                }

                if (existingPropertyInfo.AccessDenied)
                {
                    throw this._exceptionModule.GetInsuficientPermissionException(PermissionType.ItemType,
                        existingPropertyInfo.TypeName, new List<string>());
                }

                // FillBindings runs first and may already have added an update for this property
                // id. Reusing that item lets the requested value replace the bound value instead
                // of adding a second relationship.
                Item existingPropertyItem = GetPropertyItem(containerItem, property.Name, existingPropertyInfo.Id);
                //Update property
                Item propertyItem = existingPropertyItem ?? this._innovator.newItem(property.TypeName, "update");
                propertyItem.setProperty("value", property.Value);

                // IsNull is sent as the is_null="1" attribute on value, so a null is marked
                // explicitly and not left as an empty value.
                if (property.IsNull)
                {
                    propertyItem.setPropertyAttribute("value", "is_null", "1");
                }

                // The id always comes from the stored element, so the request cannot point the
                // update at another property row.
                propertyItem.setID(existingPropertyInfo.Id);

                this.FillPropertyStyle(property, propertyItem);

                if (existingPropertyItem == null)
                {
                    containerItem.addRelationship(propertyItem);
                }
            }
        }

        private void FillPropertyStyle(PropertyInfoModel property, Item propertyItem)
        {
            // A null style leaves cmf_style out of the update. An empty style is written without
            // the format check, and a non-empty style is validated first.
            if (property.Style != null)
            {
                if (property.Style.Length != 0)
                {
                    PropertyInfoModel.CheckStyleFormat(this._innovator.newItem(), property.Style, property.Name, this._exceptionModule);
                }

                propertyItem.setProperty("cmf_style", property.Style);
            }
        }

        private static Item GetPropertyItem(Item containerItem, string propertyName, string propertyId)
        {
            // The XPath matches a property update item in the container by its type name and id.
            string xpath = string.Format(CultureInfo.InvariantCulture, "//Item[@type=\"{0}\" and id=\"{1}\"]", propertyName, propertyId);
            Item properties = containerItem.getItemsByXPath(xpath);
            if (properties != null && !properties.isEmpty() && properties.getItemCount() > 0)
            {
                return properties.getItemByIndex(0);
            }
            return null;
        }

        private void CheckOnReadOnlyProperties(ElementInfoModel elementInfo, ElementInfoModel existingElement)
        {
            // A check happens only when the element has a binding type, the request sets a
            // property that the first binding marks ReadOnly, and the stored element is already
            // bound.
            if (this._elementMetadata.ContentElementBindingTypes.Count > 0)
            {
                ContentElementBindingType contentElementBindingType = this._elementMetadata.ContentElementBindingTypes.FirstOrDefault();
                foreach (ContentElementPropertyBindingType readOnlyProperty in contentElementBindingType.ContentElementPropertyBindingTypes.Where(x => x.ReadOnly).ToList())
                {
                    ContentElementPropertyType readOnlyPropertyItemType = this._elementMetadata.ContentElementPropertyTypes.FirstOrDefault(x => string.Equals(x.Id, readOnlyProperty.PropertyId, StringComparison.OrdinalIgnoreCase));
                    if (readOnlyPropertyItemType != null)
                    {
                        List<PropertyInfoModel> propertiesWhichSet = elementInfo.Properties.Where(x => string.Equals(x.TypeName, readOnlyPropertyItemType.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                        if (propertiesWhichSet.Count > 0 && !string.IsNullOrEmpty(existingElement.BoundElementId))
                        {
                            this.CheckReadOnlyPropertyWhichAlreadySet(propertiesWhichSet, elementInfo, existingElement);
                        }
                    }
                }
            }
        }

        private void CheckReadOnlyPropertyWhichAlreadySet(List<PropertyInfoModel> propertiesWhichSet, ElementInfoModel elementInfo, ElementInfoModel existingElement)
        {
            // A request property without a style throws at once. With a style, it throws only when
            // the stored value is accessible and differs by ordinal comparison, so sending the
            // same value again passes.
            foreach (PropertyInfoModel property in propertiesWhichSet)
            {
                if (property.Style != null)
                {
                    var existingPropertyInfo = existingElement.Properties.FirstOrDefault(x => string.Equals(x.TypeName, property.TypeName, StringComparison.OrdinalIgnoreCase));
                    if (existingPropertyInfo != null && !existingPropertyInfo.AccessDenied && !string.Equals(existingPropertyInfo.Value, property.Value, StringComparison.Ordinal))
                    {
                        throw this._exceptionModule.GetPropertyIsReadOnlyException(property.Name, elementInfo.ElementType, elementInfo.ElementId);
                    }
                }
                else
                {
                    throw this._exceptionModule.GetPropertyIsReadOnlyException(property.Name, elementInfo.ElementType, elementInfo.ElementId);
                }
            }
        }

        private Item GetDocumentRequestItem(string documentType, string documentId)
        {
            Item item = this._innovator.newItem(documentType, "update");
            // By this point LoadElementInfo has already required a valid document id.
            if (!string.IsNullOrEmpty(documentId))
            {
                item.setID(documentId);
            }
            return item;
        }

        private void CheckInputDataOnNull(Item item)
        {
            if (item == null)
            {
                throw this._exceptionModule.GetSourceItemIsNullException(item);
            }
        }

        private ElementInfoModel LoadElementInfo(Item sourceItem)
        {
            // Parsing is followed by the document id check, so every later step can rely on
            // DocumentId being set.
            var result = new ElementInfoModel(this._cache);
            result.ParseFromApiItem(sourceItem);
            this.CheckOnValidDocumentId(result.DocumentId);
            return result;
        }

        private void InitMetadataFromCache(ElementInfoModel parsedData)
        {
            // The content type is looked up by the element type name. The element metadata is the
            // element type with that name, ignoring case, and is null if none matches.
            var typeInfo = this._cache.GetContentTypeInfo(parsedData.ElementType);
            this._contentTypeMetadata = typeInfo;
            var elementType = typeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, parsedData.ElementType, StringComparison.OrdinalIgnoreCase));
            this._elementMetadata = elementType;
        }

        private void CheckOnValidDocumentId(string documentId)
        {
            // An empty document_id is reported as required, and a non-empty one that fails
            // GuidModuleInternal.IsIdValid is reported as invalid.
            if (string.IsNullOrEmpty(documentId))
            {
                throw this._exceptionModule.GetItemPropertyIsRequired("document_id");
            }
            if (!GuidModuleInternal.IsIdValid(documentId, false))
            {
                throw this._exceptionModule.GetItemPropertyHasInvalidValue("document_id");
            }
        }
    }
}
