/*
 * Answers a get-element request and returns every matching element as one AML item. ProcessAction
 * parses the incoming item into a model, finds its content type and builds an optional condition
 * tree. It then takes one of two paths: an id or idlist attribute leads to GetByElementIds, and
 * otherwise GetByDocumentOrParent is used. Each element that is found goes through the same chain.
 * A get request is built with document, id, reference and parent-reference filters and applied.
 * Responses whose document or parent reference do not match are dropped. The parent id is
 * resolved, properties are loaded through the document's property relationships, and the requested
 * child relationships are loaded recursively.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.CMF.PublicAPI.Models;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal class GetElementController : IActionController
    {
        private readonly IInnovatorContext _innovator;
        private readonly IContentTypeCache _cache;
        private readonly Aras.Server.Core.ICacheItemType _cacheItemType;
        private readonly IExceptionModule _exceptionModule;
        /// <summary>
        /// Built per controller from the same Innovator context that runs every query here.
        /// </summary>
        private readonly ConditionModule _conditionModule;

        public GetElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache, Aras.Server.Core.ICacheItemType cacheItemType)
        {
            _innovator = innovator;
            _exceptionModule = exceptionModule;
            _cache = cache;
            _cacheItemType = cacheItemType;
            _conditionModule = new ConditionModule(innovator);
        }

        public IOM.Item ProcessAction(IOM.Item item)
        {
            if (item == null)
            {
                throw _exceptionModule.GetSourceItemIsNullException(item);
            }

            // Both attributes are read before parsing; GetByElementIds rejects requests that set
            // both of them.
            string id = item.getAttribute("id");
            string idList = item.getAttribute("idlist");
            
            var sourceModel = new ElementInfoModel(_cache);
            // The model filled here supplies ElementType, DocumentId, ParentId, Properties and
            // Relationships, and those values drive every later query.
            sourceModel.ParseFromApiItem(item);

            var contentTypeInfo = _cache.GetContentTypeInfo(sourceModel.ElementType);
            // This is the declaration of the requested element type. Its ParentId and property
            // types are used later to find parent elements and default properties.
            var contextElementType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, sourceModel.ElementType, System.StringComparison.OrdinalIgnoreCase));

            List<TreeNode> conditionTree = null;
            try
            {
                 // A null tree means no reference-id filter is applied further down.
                 conditionTree = _conditionModule.GetConditionTree(sourceModel, new ContentTypeWrapper(contentTypeInfo));
            }
            catch (ItemNotFoundException)
            {
                // An ItemNotFoundException raised while building the tree becomes a not-found
                // result item instead of propagating to the caller.
                return _exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }

            // Either attribute selects the id path; with neither, elements are found by document
            // and parent alone.
            if (!string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(idList))
            {
                return GetByElementIds(id, idList, sourceModel, contentTypeInfo, contextElementType, conditionTree);
            }

            return GetByDocumentOrParent(sourceModel, contentTypeInfo, contextElementType, conditionTree);
        }

        private IOM.Item GetByDocumentOrParent(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, List<TreeNode> conditionTree)
        { 
            TreeNode parentNode = null;
            if (conditionTree != null)
            {
                // Wrapping the top-level nodes in a synthetic parent lets GetElementsByRequest
                // read node.Children the same way at the top level and at nested levels.
                parentNode = new TreeNode
                {
                    Children = conditionTree
                };
            }
            var results =  GetElementsByRequest(sourceModel, contentTypeInfo, contextElementType, parentNode);
            return GetResultItem(results, sourceModel);
        }

        /// <summary>
        /// Queries all elements of the model's type that match its filters and fills each one.
        /// Returns null when the request cannot be built or when Soap.HasZeroFault flags the
        /// response; otherwise returns a list, which may be empty.
        /// </summary>
        private List<ElementInfoModel> GetElementsByRequest(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, TreeNode parentNode)
        {
            var referenceIds = string.Empty;
            if (parentNode != null)
            {
                // Only child nodes of the requested element type contribute. Each reference id is
                // quoted and the results are comma-joined; for example, nodes A and B give
                // 'A','B'. When none match, referenceIds stays empty and no reference filter is
                // set.
                var childrenIds = parentNode.Children.Where(x => x.Type == sourceModel.ElementType)
                    .Select(x =>"'" + x.Id + "'")
                    .ToList();
                referenceIds = string.Join(",", childrenIds);
            }
            
            // Passing a null elementId means the query is not narrowed to a single id.
            var request = GetItemRequstForElement(sourceModel, contentTypeInfo, contextElementType, null, referenceIds);
            if (request == null)
            {
                return null;
            }
            var response = request.apply();
            if (Soap.HasZeroFault(response.dom))
            {
                return null;
            }
            var results = new List<ElementInfoModel>();
            for (var i = 0; i < response.getItemCount(); i++)
            {
                var responseItem = response.getItemByIndex(i);
                var responseModel = new ElementInfoModel();
                responseModel.ParseFromAmlItem(responseItem, sourceModel.ParentId);
                // The response is checked against the parent reference that was actually put on
                // the request. When the source has no ParentId, that property is unset and only
                // the document is compared.
                if (!CheckIfResponseIsCorrect(sourceModel, responseModel, request.getProperty("parent_reference_id")))
                {
                    continue;
                }
                FillElementParentId(sourceModel, responseModel, contentTypeInfo, contextElementType);
                FillProperties(sourceModel, contentTypeInfo, contextElementType, responseModel);
                // When a reference filter was used, this response's own tree node is passed down,
                // so its children constrain the nested relationship queries.
                if (!string.IsNullOrEmpty(referenceIds))
                {
                    var childNode = parentNode.Children.First(x => x.Id == responseModel.ReferenceId);
                    FillRelationships(sourceModel, responseModel, contentTypeInfo, childNode);
                }
                else
                {
                    // Without a reference filter, the nested queries run unconstrained.
                    FillRelationships(sourceModel, responseModel, contentTypeInfo, null);
                }

                results.Add(responseModel);
            }

            return results;
        }

        private IOM.Item GetByElementIds(string id, string idList, ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, List<TreeNode> conditionTree)
        {
            // An id together with an idlist is rejected with an exception.
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idList))
            {
                throw _exceptionModule.GetMultiIdException();
            }
            if (!string.IsNullOrEmpty(id))
            {
                // Only the first id is kept; for example, "A,B" in the id attribute becomes "A".
                var commaIndex = id.IndexOf(',');
                if (commaIndex > -1)
                {
                    id = id.Substring(0, commaIndex);
                }
                idList = id;
            }
            var results = new List<ElementInfoModel>();
            // Blank entries are skipped, so "A,,B" queries A and then B. Ids that yield no element
            // are left out silently, and if none yields one, GetResultItem returns the not-found
            // item.
            foreach (var elementId in idList.Split(','))
            {
                if (string.IsNullOrWhiteSpace(elementId))
                {
                    continue;
                }
                var result = GetByElementId(sourceModel, contentTypeInfo, contextElementType, elementId, conditionTree);
                if (result != null)
                {
                    results.Add(result);
                }
            }

            return GetResultItem(results, sourceModel);
        }

        /// <summary>
        /// Converts each model to an item and appends its outer XML. The fragments are wrapped in a
        /// single AML root and loaded into a new item, so the caller receives every element in
        /// result order.
        /// </summary>
        private IOM.Item GetResultItem(List<ElementInfoModel> results, ElementInfoModel sourceModel)
        {
            if (results == null || results.Count == 0)
            {
               // Reached when the results are null or empty, which covers unresolvable parents and
               // empty queries alike.
               return _exceptionModule.GetNotFoundItem(sourceModel.ElementType, sourceModel.SourceItem);
            }
            var xmlFragment = string.Empty;
            foreach (var item in results)
            {
                var elementItem = item.ConvertIntoItem(_innovator);
                xmlFragment += elementItem.node.OuterXml;
            }
            var resultItem = _innovator.newItem();
            resultItem.loadAML($"<AML>{xmlFragment}</AML>");
            return resultItem;
        }

        private ElementInfoModel GetByElementId(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, string elementId, List<TreeNode> conditionTree)
        {
            string referenceIds = string.Empty;
            if (conditionTree != null)
            {
                // Unlike GetElementsByRequest, this filter uses every top-level node of the tree,
                // whatever its type.
                referenceIds = string.Join(",", conditionTree.Select(x =>"'" + x.Id + "'").ToArray());
            }

            // Trimming lets entries such as " B" from "A, B" still match an id.
            elementId = elementId.Trim();
            var elementItem = GetItemRequstForElement(sourceModel, contentTypeInfo, contextElementType, elementId, referenceIds);
            // elementItem is null when the parent reference could not be resolved, and the
            // null-conditional carries that through as no result.
            var resultItem = elementItem?.apply();
            if (resultItem == null || Soap.HasZeroFault(resultItem.dom))
            {
                return null;
            }
            var responseModel = new ElementInfoModel();
            responseModel.ParseFromAmlItem(resultItem, sourceModel.ParentId);
            if (!CheckIfResponseIsCorrect(sourceModel, responseModel, elementItem.getProperty("parent_reference_id")))
            {
                return null;
            }
            
            FillElementParentId(sourceModel, responseModel, contentTypeInfo, contextElementType);
            FillProperties(sourceModel, contentTypeInfo, contextElementType, responseModel);
            // With a tree but no node for this element's reference id, no relationships are filled
            // at all. Without a tree, they are filled unconstrained.
            if (conditionTree != null)
            {
                var childNode = conditionTree.FirstOrDefault(x => x.Id == responseModel.ReferenceId);
                if (childNode != null)
                {
                    FillRelationships(sourceModel, responseModel, contentTypeInfo, childNode);
                }
            }
            else
            {
                FillRelationships(sourceModel, responseModel, contentTypeInfo, null);
            }
            
            return responseModel;
        }

        /// <summary>
        /// Builds a get on the element type, filtered by document through source_id, by an optional
        /// id and by an optional reference list. Returns null when the source names a parent whose
        /// reference id cannot be found, and callers treat that as no result.
        /// </summary>
        private IOM.Item GetItemRequstForElement(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, string elementId,  string referenceIds)
        {
            var request = _innovator.newItem(sourceModel.ElementType, "get");
            if (!string.IsNullOrEmpty(sourceModel.DocumentId))
            {
                request.setProperty("source_id", sourceModel.DocumentId);
            }
            if (!string.IsNullOrEmpty(elementId))
            {
                request.setID(elementId);
            }

            if (!string.IsNullOrEmpty(referenceIds))
            {
                request.setProperty("reference_id", referenceIds);
                // The "in" condition turns the quoted, comma-joined list into a membership test on
                // reference_id.
                request.setPropertyCondition("reference_id", "in");
            }
            // Only these columns are selected; the parsed response model and the later parent and
            // property lookups rely on reference_id, parent_reference_id and source_id.
            request.setAttribute("select", "reference_id, sort_order, parent_reference_id,bound_item_id,bound_item_config_id,tracking_mode,resolution_mode, source_id");
            var parentReferenceId = string.Empty;
            if (!string.IsNullOrEmpty(sourceModel.ParentId))
            {
                parentReferenceId = GetParentReferenceId(sourceModel.ParentId, contentTypeInfo, contextElementType);
                if (string.IsNullOrEmpty(parentReferenceId))
                {
                    return null;
                }
                // The parent element is matched through its reference id, because the element rows
                // store the parent's reference rather than its item id.
                request.setProperty("parent_reference_id", parentReferenceId);
            }
            return request;
        }

        private void FillElementParentId(ElementInfoModel sourceModel, ElementInfoModel responseModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // Resolves the parent id only when the response carries a parent reference but no
            // parent id. If the lookup fails, ParentId stays empty.
            if (!string.IsNullOrEmpty(responseModel.ParentReferenceId) && string.IsNullOrEmpty(responseModel.ParentId))
            {
                var parentId = GetParentItemIdByReference(responseModel.ParentReferenceId, contentTypeInfo, contextElementType);
                if (!string.IsNullOrEmpty(parentId))
                {
                    responseModel.ParentId = parentId;
                }
            }
        }

        /// <summary>
        /// The document is compared only when the source names one, and the parent reference only
        /// when the request set one. Both comparisons are case-insensitive.
        /// </summary>
        private static bool CheckIfResponseIsCorrect(ElementInfoModel sourceModel, ElementInfoModel responseModel, string parentReferenceId)
        {
            if (!string.IsNullOrEmpty(sourceModel.DocumentId) && !string.Equals(responseModel.DocumentId, sourceModel.DocumentId, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(parentReferenceId) 
                && !string.Equals(responseModel.ParentReferenceId, parentReferenceId, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each child relationship requested in the source model, the child template is
        /// retargeted to the current response and queried with GetElementsByRequest. That call
        /// fills its own relationships, so nesting depth follows the source model. The templates
        /// are changed in place, so each response overwrites the previous response's parent and
        /// document values before its query runs.
        /// </summary>
        private void FillRelationships(ElementInfoModel sourceModel, ElementInfoModel responseModel, ContentTypeInfo contentTypeInfo, TreeNode node)
        {
            foreach (var child in sourceModel.Relationships)
            {
                child.ParentId = responseModel.ElementId;
                child.ParentReferenceId = responseModel.ReferenceId;
                child.DocumentId = responseModel.DocumentId;
                var childContextElementType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => string.Equals(x.Name, child.ElementType, System.StringComparison.OrdinalIgnoreCase));
                var results = GetElementsByRequest(child, contentTypeInfo, childContextElementType, node);
                if (results != null)
                {
                    foreach (var item in results)
                    {
                        responseModel.Relationships.Add(item);
                    }
                }
            }
        }

        private void FillProperties(ElementInfoModel sourceModel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType, ElementInfoModel responseModel)
        {
            // Queries the content type's linked item type for the response's document and selects
            // only id; the property values arrive as relationships of that query.
            var requestDocumentItem = GetDocumentRequestItem(contentTypeInfo.GetLinkedItemType(_cacheItemType).Name,null);
            requestDocumentItem.setAttribute("id", responseModel.DocumentId);
            requestDocumentItem.setAttribute("select", "id");
            var elementReferenceId = responseModel.ReferenceId;
            var responseProperties = GetPropertiesForElement(sourceModel, elementReferenceId, requestDocumentItem, contextElementType);
            if (responseProperties == null)
            {
                return;
            }
            // Properties named in the request take precedence; when none are named, every property
            // type in the element type's metadata is used.
            if (sourceModel.Properties.Count > 0)
            {
                ParsePropertiesFromSourceModel(sourceModel, responseProperties, elementReferenceId, responseModel);
            }
            else
            {
                ParsePropertiesFromMetadata(contextElementType, responseProperties, responseModel);
            }
        }

        /// <summary>
        /// A property whose first response belongs to another element reference is skipped. A
        /// property with no response is still added, marked AccessDenied, so a missing value is
        /// reported as denied rather than dropped.
        /// </summary>
        private static void ParsePropertiesFromSourceModel(ElementInfoModel sourceModel, IOM.Item responseProperties,
            string elementReferenceId, ElementInfoModel responseModel)
        {
            foreach (var property in sourceModel.Properties)
            {
                var responseProperty = GetPropertyByType(property.TypeName, responseProperties);
                if (responseProperty != null)
                {
                    if (responseProperty.ElementReferenceId != elementReferenceId)
                    {
                        continue;
                    }
                }
                else
                {
                    responseProperty = CreateAccessDeniedProperty(property.TypeName, property.Name);
                }
                responseModel.Properties.Add(responseProperty);
            }
        }

        /// <summary>
        /// Every metadata property ends up in the model. A missing one becomes access-denied, with
        /// spaces in its name turned into underscores; for example, "Part Number" becomes
        /// "Part_Number".
        /// </summary>
        private static void ParsePropertiesFromMetadata(ContentElementType contextElementType, IOM.Item responseProperties,
            ElementInfoModel responseModel)
        {
            foreach (var property in contextElementType.ContentElementPropertyTypes)
            {
                var responseProperty = GetPropertyByType(property.Name, responseProperties);
                if (responseProperty == null)
                {
                    responseProperty = CreateAccessDeniedProperty(property.Name, property.Name.Replace(' ','_'));
                }
                responseModel.Properties.Add(responseProperty);
            }
        }

        private static PropertyInfoModel CreateAccessDeniedProperty(string typeName, string name)
        {
            return new PropertyInfoModel()
            {
                TypeName = typeName,
                Name = name,
                AccessDenied = true
            };
        }

        /// <summary>
        /// Returns the first relationship whose item type matches case-insensitively, parsed into a
        /// model, or null when none matches.
        /// </summary>
        private static PropertyInfoModel GetPropertyByType(string typeName, IOM.Item responseProperties)
        {
            for (var i = 0; i < responseProperties.getItemCount(); i++)
            {
                var prop = responseProperties.getItemByIndex(i);
                if (!string.Equals(prop.getType(), typeName, System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var propertyModel = new PropertyInfoModel();
                propertyModel.ParseFromAml(prop);
                return propertyModel;
            }
            return null;
        }

        /// <summary>
        /// Finds the parent element type through the context element type's ParentId, then reads
        /// the parent's reference_id. Returns null when there is no parent type, or when the query
        /// errors or does not return exactly one item.
        /// </summary>
        private string GetParentReferenceId(string parentId,ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            var parentElementTypeInfo = contentTypeInfo.ContentElementTypes.FirstOrDefault(x =>
                string.Equals(x.Id, contextElementType.ParentId, System.StringComparison.OrdinalIgnoreCase));
            if (parentElementTypeInfo != null)
            {
                var parentRequest = _innovator.newItem(parentElementTypeInfo.Name, "get");
                parentRequest.setAttribute("id", parentId);
                parentRequest.setAttribute("select", "reference_id");
                var result = parentRequest.apply();
                if (result != null && !result.isError() && result.getItemCount() == 1)
                {
                    return result.getItemByIndex(0).getProperty("reference_id");
                }
            }

            return null;
        }

        /// <summary>
        /// The reverse of GetParentReferenceId: it queries the same parent type by reference_id and
        /// returns the item id, under the same exactly-one rule.
        /// </summary>
        private string GetParentItemIdByReference(string parentReferenceId, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            var parentElementTypeInfo = contentTypeInfo.ContentElementTypes.FirstOrDefault(x =>
                string.Equals(x.Id, contextElementType.ParentId, System.StringComparison.OrdinalIgnoreCase));
            if (parentElementTypeInfo != null)
            {
                var parentRequest = _innovator.newItem(parentElementTypeInfo.Name, "get");
                parentRequest.setAttribute("select", "id");
                parentRequest.setProperty("reference_id", parentReferenceId);
                var result = parentRequest.apply();
                if (result != null && !result.isError() && result.getItemCount() == 1)
                {
                    return result.getItemByIndex(0).getID();
                }
            }

            return null;
        }

        private IOM.Item GetPropertiesForElement(ElementInfoModel sourceModel, string elementReferenceId, IOM.Item requestDocumentItem, ContentElementType contextElementType)
        {
            if (sourceModel.Properties.Count > 0)
            {
                foreach (var property in sourceModel.Properties)
                {
                    AddRequestOnPropertyIntoItem(property.TypeName, elementReferenceId, requestDocumentItem);
                }
            }
            else
            {
                // The only null return, which leaves the model's properties untouched in
                // FillProperties.
                if (contextElementType.ContentElementPropertyTypes.Count == 0)
                {
                    return null;
                }
                foreach (var property in contextElementType.ContentElementPropertyTypes)
                {
                    AddRequestOnPropertyIntoItem(property.Name, elementReferenceId, requestDocumentItem);
                }
            }
            return requestDocumentItem.apply().getRelationships();
        }

        /// <summary>
        /// Each property request is filtered by element_reference_id so that only this element's
        /// values come back. Setting isCriteria to 0 keeps the nested request from filtering the
        /// document query itself.
        /// </summary>
        private void AddRequestOnPropertyIntoItem(string propertyName, string elementReferenceId, IOM.Item sourceRequest)
        {
            var request = _innovator.newItem(propertyName, "get");
            request.setProperty("element_reference_id", elementReferenceId);
            request.setAttribute("select", "cmf_style, permission_id, value, element_reference_id");
            request.setAttribute("isCriteria", "0");
            sourceRequest.addRelationship(request);
        }

        private IOM.Item GetDocumentRequestItem(string documentType,string documentId)
        {
            // The only caller passes a null documentId and sets the id afterwards as an attribute.
            var request = _innovator.newItem(documentType, "get");
            if (!string.IsNullOrEmpty(documentId))
            {
                request.setID(documentId);   
            }
            return request;
        }
    }
}
