using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation;

/// <summary>The login name of a user; null when there is none.</summary>
public sealed record GetUserLoginName(string UserId) : IAction<string>;
