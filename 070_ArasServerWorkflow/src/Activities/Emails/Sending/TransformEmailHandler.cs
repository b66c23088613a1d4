/*
 * Produces the final email info for sending: resolves the sender's login name, runs the email's
 * query string to rebuild the data document, then substitutes values from that document into the
 * body and subject.
 */
using System.Diagnostics.CodeAnalysis;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Emails.Sending;

[ExcludeFromCodeCoverage]
internal sealed class TransformEmailHandler : IActionHandler<TransformEmail, WorkflowEmailInfo>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly ITransformation _transformation;

    public TransformEmailHandler(IActionProcessor actionProcessor, ITransformation transformation)
    {
        _actionProcessor = actionProcessor;
        _transformation = transformation;
    }

    public WorkflowEmailInfo Invoke(TransformEmail action)
    {
        var email = action.EmailInfo;
        var dXml = action.EmailDom;
        // When no login name is found, the original FromUser value is kept.
        var userLoginName = _actionProcessor.Process(new GetUserLoginName(email.FromUser));
        // This must run before the substitutions below, since it rebuilds dXml with the query
        // results, or the email item, that they read from.
        var queryString = _actionProcessor.Process(new TransformAndApplyQueryString(email.QueryString, action.EmailItem, dXml, action.OutDom));
        // The with expression builds a new value with the changed fields and leaves
        // action.EmailInfo as it was; null or empty bodies and subject are kept unchanged and skip
        // substitution.
        email = email with
        {
            FromUser = userLoginName ?? email.FromUser,
            QueryString = queryString,
            HtmlBody = string.IsNullOrEmpty(email.HtmlBody) ? email.HtmlBody : _transformation.Substitution(email.HtmlBody, true, "AML", dXml.DocumentElement),
            PlainBody = string.IsNullOrEmpty(email.PlainBody) ? email.PlainBody : _transformation.Substitution(email.PlainBody, true, "AML", dXml.DocumentElement),
            Subject = string.IsNullOrEmpty(email.Subject) ? email.Subject : _transformation.Substitution(email.Subject, true, "AML", dXml.DocumentElement)
        };
        return email;
    }
}
