/*
 * Request for a sequence of strings, keyed by a path id and a path method type.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods;

public sealed record GetWorkflowProcessPathMethodsNames(
  string PathId,
  TypeOfWorkflowMapPathMethod MethodType
) : IAction<IEnumerable<string>>;
