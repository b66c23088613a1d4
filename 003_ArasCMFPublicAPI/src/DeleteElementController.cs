/*
 * Deletes content elements named by id or idlist. It checks that exactly one of the two is given
 * and that the type is a known content type, applies a "delete" item, and on success returns a
 * bare item of the same type that echoes the id or idlist. Server errors are returned unchanged.
 */
using System;
using System.Globalization;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
  internal class DeleteElementController : IActionController
  {
    private readonly IInnovatorContext _innovator;
    private readonly IContentTypeCache _cache;
    private readonly IExceptionModule _exceptionModule;


    internal DeleteElementController(IInnovatorContext innovator, IExceptionModule exceptionModule, IContentTypeCache cache)
    {
      _innovator = innovator;
      _cache = cache;
      _exceptionModule = exceptionModule;
    }

    public Item ProcessAction(Item sourceItem)
    {
      if (sourceItem == null)
      {
        throw _exceptionModule.GetSourceItemIsNullException(sourceItem);
      }

      string elementType = sourceItem.getType();
      string elementId = sourceItem.getAttribute("id");
      string idlist = sourceItem.getAttribute("idlist");

      CheckCorrectIdAndIdlist(elementId, idlist);
      CheckElementType(elementType);

      Item resultItem = _innovator.newItem(elementType, "delete");
      SetIdOrIdlistToItem(resultItem, elementId, idlist);
      Item response = resultItem.apply();
      if (response.isError())
      {
        return response;
      }
      // The reply carries only the identifiers, not the deleted data.
      response = _innovator.newItem(elementType);
      SetIdOrIdlistToItem(response, elementId, idlist);
      return response;
    }

    /// <summary>
    /// Only non-empty values are set. CheckCorrectIdAndIdlist has already ensured that exactly one
    /// of them is present.
    /// </summary>
    private static void SetIdOrIdlistToItem(Item item, string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id))
      {
        item.setID(id);
      }
      if (!string.IsNullOrEmpty(idlist))
      {
        item.setAttribute("idlist", idlist);
      }
    }

    /// <summary>
    /// Throws a plain ArgumentException for a type the content-type cache does not know.
    /// </summary>
    private void CheckElementType(string type)
    {
      ContentTypeInfo cachedContentTypeInfo = _cache.GetContentTypeInfo(type);
      if (cachedContentTypeInfo == null)
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", type));
      }
    }
    /// <summary>
    /// Giving both throws the multi-id exception, and giving neither throws the id-required
    /// FormatException.
    /// </summary>
    private void CheckCorrectIdAndIdlist(string id, string idlist)
    {
      if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(idlist))
      {
        throw _exceptionModule.GetMultiIdException();
      }
      if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idlist))
      {
        throw _exceptionModule.GetIdAttributeShouldBeSpecifiedException();
      }
    }
  }
}
