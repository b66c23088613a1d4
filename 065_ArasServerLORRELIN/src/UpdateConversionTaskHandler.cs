/*
 * Stores new user data on an existing ConversionTask. It builds an update request XML by hand,
 * passes it to the injected item updater and throws an InnovatorServerException when the result
 * has any SOAP fault.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
  internal sealed class UpdateConversionTaskHandler: IActionHandler<UpdateConversionTask>
  {
    private readonly IUpdateItem _updateItem;

    public UpdateConversionTaskHandler(IUpdateItem updateItem)
    {
      _updateItem = updateItem;
    }

    public void Invoke(UpdateConversionTask action)
    {
      var taskId = action.TaskId;
      var userData = action.UserData;
      var resultDoc = BaseXml.CreateNewXMLDocument();
      // The user data is XML-escaped, so it is stored as the text content of user_data rather than
      // parsed as child elements.
      var requestDoc = BaseXml.CreateNewXMLDocument(
        "\r\n<Item type='ConversionTask' action='update' id='" + taskId + "'>\r\n\t<user_data>" +
        BaseXml.EscapeXml(userData) +
        "</user_data>\r\n</Item>");

      _updateItem.UpdateItem(requestDoc, resultDoc);

      if (Soap.HasAnyFault(resultDoc))
      {
        throw new InnovatorServerException(resultDoc);
      }
    }
  }
}
