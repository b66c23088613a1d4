using System.Linq;
using Aras.ConversionFramework.Management;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN;

internal sealed class CreateTaskHandler(IServerConnection iomConnection, ISecurityPermissions secPermissions, IActionProcessor actionProcessor) : IActionHandler<CreateTask, string>
{
    public string Invoke(CreateTask action)
    {
        var userData = action.UserData;
        var ruleName = action.RuleName;
        var iomRule = actionProcessor.Process(new GetRule(ruleName));
        var convMgr = new InnovatorConversionManager(iomConnection);
        var conversionRule = new ConversionRule();
        ((ItemContext)conversionRule).Item = iomRule;

        // The granted identity is held until the method returns, covering task creation.
        using var _ = secPermissions.GrantIdentity(SysIdentities.ConversionManager);
        // The callback sets the caller's data on the new task before it is created.
        var taskId = convMgr.CreateConversionTask(conversionRule, task =>
        {
            task.UserData = userData;
            // Single throws unless the rule yields exactly one OnConvert handler, the one whose user
            // data names the method that the conversion runs.
            var preEvent = task.ConversionTaskEventHandlers.Single(handler => handler.EventType == ConversionTaskEventType.OnConvert);
            // Points that handler at the method that processes the notifications for this task.
            preEvent.UserData = "VCN_ProcessLORRELINNotifications";
        });

        return taskId;
    }
}
