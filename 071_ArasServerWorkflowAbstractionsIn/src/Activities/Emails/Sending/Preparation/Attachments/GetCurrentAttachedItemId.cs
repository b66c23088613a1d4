using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments;

/// <summary>The id of the current generation among the attached items.</summary>
public sealed record GetCurrentAttachedItemId(WorkflowAttachedItem[] WorkflowAttachedItems, string SourceItTableName) : IAction<string>;
