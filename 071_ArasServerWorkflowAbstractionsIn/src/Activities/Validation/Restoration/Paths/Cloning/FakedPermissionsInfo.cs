/*
 * Record holding two permission ids and a flag marking them faked.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

public record FakedPermissionsInfo(
    string OldActivityPermissionId,
    string DefaultPermissionId,
    bool IsFaked);
