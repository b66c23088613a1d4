/*
 * Handles a CreateConversionTask action by creating a ConversionTask item with the rule id, file
 * id and file type. It applies the item through an Innovator built on the injected server
 * connection and throws if the result is an error.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
  internal sealed class CreateConversionTaskHandler: IActionHandler<CreateConversionTask>
  {
    private readonly Innovator _innovator;

    public CreateConversionTaskHandler(IServerConnection serverConnection)
    {
      _innovator = new Innovator(serverConnection);
    }

    public void Invoke(CreateConversionTask action)
    {
      var ruleId = action.RuleId;
      var fileId = action.FileId;
      var sourceFileType = action.FileType;
      var conversionTaskItem = _innovator.newItem("ConversionTask", "CreateConversionTask");

      conversionTaskItem.setProperty("rule_id", ruleId);
      conversionTaskItem.setProperty("file_id", fileId);
      conversionTaskItem.setProperty("file_type", sourceFileType);
      // apply returns a new Item holding the server's reply, so the variable is reassigned before
      // the error check runs.
      conversionTaskItem = conversionTaskItem.apply();
      if (conversionTaskItem.isError())
      {
        throw new InnovatorServerException(conversionTaskItem.dom);
      }
    }
  }
}
