using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess;
/// <summary>
/// Gets the workflow process path methods dataset by the specified parameters.
/// </summary>
/// <param name="PathId">Path of id.</param>
/// <param name="MethodType">Type of <see cref="TypeOfWorkflowMapPathMethod"/> method.</param>
/// <returns><see cref="IInnovatorDataSet"/> containing methods as an 'aras.inn_map' items for the specified path and method type.</returns>
/// <exception cref="ArgumentException">Thrown when <paramref name="PathId"/> is <see cref="string.IsNullOrEmpty(string?)"/>.</exception>
public sealed record GetWorkflowProcessPathMethodsDataSet(string PathId, TypeOfWorkflowMapPathMethod MethodType) : Aras.Mediator.IAction<IInnovatorDataSet>;
