/*
 * Immutable value holding an attached item's id, source table name and source name.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments
{
    public sealed record WorkflowAttachedItem(string Id, string SourceItTableName, string SourceItName);
}
