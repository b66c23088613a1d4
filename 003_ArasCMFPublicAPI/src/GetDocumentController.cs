/*
 * Returns content documents of one type together with their element trees. With an id (only its
 * first comma-separated part) or an idlist, those documents are fetched; with neither, the ids of
 * all documents of the type are gathered first. For each id, every root element type is fetched
 * with the cmf_getElement action and attached as relationships, and only documents that exist are
 * kept. The kept documents are joined into one AML result, or a not-found error item is returned
 * when none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
  internal class GetDocumentController : IActionController
  {
    private readonly IInnovatorContext _innovator;
    private readonly IContentTypeCache _cache;
    private readonly IExceptionModule _exceptionModule;

    internal GetDocumentController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache)
    {
      _innovator = innovator;
      _cache = cache;
      _exceptionModule = exceptionModule;
    }

    public Item ProcessAction(Item item)
    {
      CheckIfItemIsNull(item);

      string id = item.getAttribute("id");
      string idList = item.getAttribute("idlist");
      string documentType = item.getType();

      CheckCorrectIdAndIdlist(id, idList);
      List<ContentElementType> rootElementTypes = GetRootElementTypes(documentType);
      // Only the case with neither id nor idlist falls through to listing every document.
      if (!(string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idList)))
      {
        return GetById(id, idList, documentType, rootElementTypes, item);
      }

      string allIdList = GetIdlistOfAllDocuments(documentType);

      // A null list means the get for all ids returned an error, and a not-found error item is
      // returned.
      return allIdList == null ? _exceptionModule.GetNotFoundItem(documentType, item) : GetById(null, allIdList, documentType, rootElementTypes, item);
    }

    private void CheckIfItemIsNull(Item item)
    {
      if (item == null)
      {
        throw _exceptionModule.GetSourceItemIsNullException(item);
      }
    }

    /// <summary>
    /// Root element types are those with an empty ParentId. An unknown document type throws the
    /// invalid-document-type exception.
    /// </summary>
    private List<ContentElementType> GetRootElementTypes(string documentType)
    {
      ContentTypeInfo cachedContentTypeInfo = _cache.GetContentTypeInfoByType(documentType);
      if (cachedContentTypeInfo == null)
      {
        throw _exceptionModule.GetInvalidDocumentTypeException(documentType);
      }

      return cachedContentTypeInfo.ContentElementTypes.Where(x => string.IsNullOrEmpty(x.ParentId)).ToList();
    }

    private void CheckCorrectIdAndIdlist(string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idlist))
      {
        throw _exceptionModule.GetMultiIdException();
      }
    }

    /// <summary>
    /// A single id takes precedence over idList, and anything after its first comma is dropped; for
    /// example, id "A,B" fetches only A.
    /// </summary>
    private Item GetById(string id, string idList, string documentType, List<ContentElementType> rootElementTypes, Item sourceRequestItem)
    {
      if (!string.IsNullOrEmpty(id))
      {
        int indexOfComma = id.IndexOf(',', StringComparison.Ordinal);
        if (indexOfComma > -1)
        {
          id = id.Substring(0, indexOfComma);
        }
        idList = id;
      }

      List<Item> documents = FetchDocuments(idList, documentType, rootElementTypes);

      return (documents.Count == 0) ? _exceptionModule.GetNotFoundItem(documentType, sourceRequestItem) : GetResultItem(documents);
    }

    /// <summary>
    /// The items are joined and reloaded through loadAML, so the result holds them as one
    /// collection.
    /// </summary>
    private Item GetResultItem(List<Item> listOfItems)
    {
      string itemsOuterXml = string.Empty;
      foreach (Item item in listOfItems)
      {
        itemsOuterXml += item.node.OuterXml;
      }
      Item resultItem = _innovator.newItem();
      resultItem.loadAML($"<AML>{itemsOuterXml}</AML>");
      return resultItem;
    }

    /// <summary>
    /// Ids are trimmed, so "A, B" fetches A and B. Element fetches run before the existence check,
    /// and documents that do not exist are dropped afterwards. An empty idList splits into one
    /// empty id, which fails the existence check and yields no documents.
    /// </summary>
    private List<Item> FetchDocuments(string idList, string documentType, List<ContentElementType> rootElementTypes)
    {
      List<Item> documents = new List<Item>();

      foreach (string id in idList.Split(','))
      {
        Item document = _innovator.newItem(documentType, null);
        string docId = id.Trim();
        document.setID(docId);

        foreach (ContentElementType rootElement in rootElementTypes)
        {
          Item cmfGetElementItem = _innovator.newItem(rootElement.Name, "cmf_getElement");
          cmfGetElementItem.setProperty("document_id", docId);
          cmfGetElementItem.setAttribute("levels", "1000");
          AddRootElementToDocument(cmfGetElementItem.apply(), document);
        }
        if (IsDocumentExist(docId, documentType))
        {
          documents.Add(document);
        }
      }

      return documents;
    }

    /// <summary>
    /// Joins the ids of every document of the type with commas, so ids X and Y give "X,Y". Returns
    /// null on an error response.
    /// </summary>
    private string GetIdlistOfAllDocuments(string documentType)
    {
      Item getAll = _innovator.newItem(documentType, "get");

      getAll.setAttribute("select", "id");

      Item responceItem = getAll.apply();

      if (responceItem.isError())
      {
        return null;
      }

      List<string> idList = new List<string>();

      for (int i = 0; i < responceItem.getItemCount(); i++)
      {
        Item item = responceItem.getItemByIndex(i);

        idList.Add(item.getID());
      }

      return string.Join(",", idList.ToArray());
    }

    /// <summary>
    /// Any error response counts as the document not existing.
    /// </summary>
    private bool IsDocumentExist(string documentId, string documentType)
    {
      Item item = _innovator.newItem(documentType, "get");
      item.setID(documentId);

      return !item.apply().isError();
    }

    /// <summary>
    /// Empty or error responses add nothing. Each returned root element becomes a relationship of
    /// the document item.
    /// </summary>
    private static void AddRootElementToDocument(Item responseItem, Item resultItem)
    {
      if (!responseItem.isEmpty() && !responseItem.isError())
      {
        for (int i = 0; i < responseItem.getItemCount(); i++)
        {
          Item item = responseItem.getItemByIndex(i);
          resultItem.addRelationship(item);
        }
      }
    }
  }
}
