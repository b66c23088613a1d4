using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution.DataAccess;

/// <summary>
/// Query to get workflow process versions.
/// </summary>
/// <param name="WorkflowProcessId">Workflow process id</param>
public sealed record GetAllProcessVersionsDataSet(string WorkflowProcessId) : IAction<IInnovatorDataSet>;
