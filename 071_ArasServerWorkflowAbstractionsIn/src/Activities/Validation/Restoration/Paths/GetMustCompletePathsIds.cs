/*
 * Request taking the restoration paths and the validation context, typed to return a list of path
 * ids as strings.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;

public sealed record GetMustCompletePathsIds(
    List<WorkflowProcessPath> RestorationPaths,
    WorkflowProcessValidation ProcessValidation) : IAction<List<string>>;
