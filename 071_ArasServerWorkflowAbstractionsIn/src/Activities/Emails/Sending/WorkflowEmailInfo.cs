namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>
/// One e-mail of an activity event: its texts, sender and query string, and whom it targets
/// (Target, and AlternateIdentity when the target is "Alternate").
/// </summary>
public sealed record WorkflowEmailInfo(
    string Subject,
    string PlainBody,
    string HtmlBody,
    string FromUser,
    string QueryString,
    string Target,
    string AlternateIdentity);
