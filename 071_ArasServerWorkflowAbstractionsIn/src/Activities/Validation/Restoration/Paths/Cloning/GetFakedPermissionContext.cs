/*
 * Request keyed by one activity id, typed to return FakedPermissionsInfo.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

public sealed record GetFakedPermissionContext(string ActivityId) : IAction<FakedPermissionsInfo>;
