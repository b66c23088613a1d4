/*
 * Fetches the file whose id is stored in a named property of a given item, setting the requested
 * file type extension on the request. It returns the applied file item, or null when the property
 * is empty or nothing is found.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.FileRepresentations;

namespace Aras.Server.LORRELIN
{
  internal sealed class GetFileFromItemHandler: IActionHandler<GetFileFromItem, Item>
  {
    private readonly Innovator _innovator;

    public GetFileFromItemHandler(IServerConnection serverConnection)
    {
      _innovator = new Innovator(serverConnection);
    }

    public Item Invoke(GetFileFromItem action)
    {
      var item = action.Item;
      var propertyName = action.PropertyName;
      var extension = action.Extension;

      var fileId = item.getProperty(propertyName);
      if (string.IsNullOrEmpty(fileId))
      {
        return null;
      }

      var file = FileRepresentationUtils.CreateFileRequest(_innovator, fileId);
      file.getPropertyItem("file_type").setProperty("extension", extension);
      file = file.apply();
      // This is checked ahead of isError, so an empty result returns null and only other faults
      // throw.
      if (file.isEmpty())
      {
        return null;
      }

      if (file.isError())
      {
        throw new InnovatorServerException(file.dom);
      }

      return file;
    }
  }
}
