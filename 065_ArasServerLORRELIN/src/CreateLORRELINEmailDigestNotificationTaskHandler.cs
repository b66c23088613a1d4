/*
 * Reads the Force.Disable.LORRELIN.Notifications server variable and the request's check_existence
 * attribute. Unless the variable disables notifications, it passes the flag to
 * CreateLORRELINEmailDigestNotificationTaskIfNecessary through the action processor, and it always
 * copies the input document into the output.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using System;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Schedules the email digest task unless the server variable forces LORRELIN notifications off.
    /// </summary>
    internal sealed class CreateLORRELINEmailDigestNotificationTaskHandler : IActionHandler<CreateLORRELINEmailDigestNotificationTaskAction>
    {
        private readonly IInnovatorVariables _innovatorVariables;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public CreateLORRELINEmailDigestNotificationTaskHandler(IInnovatorVariables innovatorVariables, IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _innovatorVariables = innovatorVariables;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateLORRELINEmailDigestNotificationTaskAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            // The comparison is ordinal against "1", so any other value, including a missing
            // variable read as "0", leaves notifications enabled.
            if (!string.Equals("1", _innovatorVariables.GetVariableValue("Force.Disable.LORRELIN.Notifications", "0"), StringComparison.Ordinal))
            {
                var request = Soap.GetNotNullRequestItem(inDom, _errorLookup);
                // Only the exact string "1" sets the flag; an absent or different value passes
                // false.
                var checkExistence = request.GetAttribute("check_existence") == "1";

                _actionProcessor.Process(new CreateLORRELINEmailDigestNotificationTaskIfNecessary(checkExistence));
            }

            // Runs in both branches, so the caller gets the request echoed back whether or not a
            // task was requested.
            outDom.LoadXml(inDom.OuterXml);
        }
    }
}
