using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;

/// <summary>
/// Represents a <see cref="IAction{T}"/>.
/// </summary>
/// <returns>
/// It returns a collection of escalations.
/// </returns>
public sealed class GetEscalations : IAction<IEnumerable<EscalationInfo>>
{
}
