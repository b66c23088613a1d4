/*
 * Parameterless request declared to yield a sequence of ReminderInfo items.
 */
using Aras.Mediator; // Required for IAction
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders
{
    public sealed class GetReminders : IAction<IEnumerable<ReminderInfo>>
    {
    }
}
