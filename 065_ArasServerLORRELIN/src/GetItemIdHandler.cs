/*
 * Returns the id of the item carried by a GetItemId action. When that id is null or empty, it
 * throws an ItemNotFoundException built from the item's root element and the error lookup.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
  internal sealed class GetItemIdHandler: IActionHandler<GetItemId, string>
  {
    private readonly IErrorLookup _errorLookup;

    public GetItemIdHandler(IErrorLookup errorLookup)
    {
      _errorLookup = errorLookup;
    }

    public string Invoke(GetItemId action)
    {
      var fileItem = action.Item;
      var id = fileItem.getID();
      if (string.IsNullOrEmpty(id))
      {
        throw ItemNotFoundException.Create(
          _errorLookup,
          new FailedItemDetails(fileItem.dom.DocumentElement));
      }

      return id;
    }
  }
}
