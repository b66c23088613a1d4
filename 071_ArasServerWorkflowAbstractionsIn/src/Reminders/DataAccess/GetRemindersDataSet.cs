/*
 * Parameterless request whose only content is its declared IInnovatorDataSet result type.
 */
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet
using Aras.Mediator; // For IAction

namespace Aras.Server.Workflow.Abstractions.Internal.Reminders.DataAccess
{
    public sealed class GetRemindersDataSet : IAction<IInnovatorDataSet>
    {
    }
}
