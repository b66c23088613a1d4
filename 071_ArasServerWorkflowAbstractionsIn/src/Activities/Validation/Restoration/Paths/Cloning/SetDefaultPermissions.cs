/*
 * Same members as RestoreFakedPermissions, but a separate record type, so instances of the two
 * never compare equal.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

public sealed record SetDefaultPermissions(
    string ActivityId,
    FakedPermissionsInfo FakedPermissionContext) : IAction;
