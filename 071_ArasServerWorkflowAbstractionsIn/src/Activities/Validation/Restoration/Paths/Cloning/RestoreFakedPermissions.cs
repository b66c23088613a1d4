/*
 * Action record pairing an activity id with a FakedPermissionsInfo; it declares no result type.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

public sealed record RestoreFakedPermissions(
    string ActivityId,
    FakedPermissionsInfo FakedPermissionContext) : IAction;
