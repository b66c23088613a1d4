/*
 * Queues a PRC-to-SCS conversion for a PRC file. It finds the conversion rule, then creates a task
 * for the rule id, the file id and the file's file_type value, unless a task for those three
 * values already exists. When no rule is found, nothing happens.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="PrcFile">PRC file</param>
internal sealed record ScheduleScsConversion
(
    Item PrcFile
): IAction;

internal sealed class ScheduleScsConversionHandler: IActionHandler<ScheduleScsConversion>
{
    private readonly IActionProcessor _actionProcessor;

    public ScheduleScsConversionHandler
    (
       IActionProcessor actionProcessor
    )
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(ScheduleScsConversion action)
    {
        var prcFile = action.PrcFile;

        var conversionRuleItem = _actionProcessor.Process(new GetConversionRule());
        if (conversionRuleItem is null)
        {
            return;
        }

        var ruleId = conversionRuleItem.getID();
        var prcFileId = prcFile.getID();
        var folderId = prcFile.getProperty("file_type");

        // This existence check keeps a second task from being queued when the same file is
        // selected again.
        var isConversionExists = _actionProcessor.Process(new IsConversionTaskExist(ruleId, prcFileId, folderId));
        if (!isConversionExists)
        {
            _actionProcessor.Process(new CreateConversionTask(ruleId, prcFileId, folderId));
        }
    }
}
