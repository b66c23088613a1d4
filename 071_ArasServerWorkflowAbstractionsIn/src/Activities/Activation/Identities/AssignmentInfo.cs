/*
 * An immutable value that pairs an assignment id with an identity name; record struct equality
 * compares both fields.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;

public readonly record struct AssignmentInfo(string Id, string IdentityName);
