/*
 * Replaces the contents of the outbound document with a result item built from the task id, so the
 * caller receives the id as the method result.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN;

internal sealed class UpdateResultItemHandler(IServerConnection serverConnection) : IActionHandler<UpdateResultItem>
{
    public void Invoke(UpdateResultItem action)
    {
        var resultXml = action.OutDom;
        var taskId = action.TaskId;

        var inn = new IOM.Innovator(serverConnection);
        IOM.Item taskResult = inn.newResult(taskId);

        // Clearing first leaves only the task id result in the document.
        resultXml.RemoveAll();
        BaseXml.ImportNode(
            taskResult.dom.DocumentElement!,
            resultXml,
            resultXml);
    }
}
