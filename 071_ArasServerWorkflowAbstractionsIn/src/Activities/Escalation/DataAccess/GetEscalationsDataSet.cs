using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation.DataAccess;

/// <summary>
/// Represents a <see cref="IAction{T}"/> that gets escalated workflow items from the database.
/// </summary>
/// <returns>
/// It returns the corresponding <see cref="IInnovatorDataSet" />.
/// </returns>
public sealed class GetEscalationsDataSet : IAction<IInnovatorDataSet>
{
}
