/*
 * Reads the email definitions for an activity and event type from a data set. Each row is mapped
 * into a WorkflowEmailInfo, and missing text columns default to empty strings.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Emails.Sending
{
  internal sealed class GetEmailsHandler : IActionHandler<GetEmails, IEnumerable<WorkflowEmailInfo>?>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetEmailsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<WorkflowEmailInfo>? Invoke(GetEmails action)
    {
      var rs = _actionProcessor.Process(new GetEmailsDataSet(action.ActivityId, action.EventType));
      // An empty data set yields null rather than an empty sequence, and the sender treats null as
      // nothing to send.
      if (rs.Eof)
        return null;
      // The projection is lazy, so rows are read only when the caller enumerates the result.
      // Target and alternate_identity are left as read, with no empty-string default.
      return rs.Enumerate().Select(rs => {
        var subject = rs.GetValue<string>("subject");
        if (subject == null)
          subject = string.Empty;
        var plainBody = rs.GetValue<string>("body_plain") ?? string.Empty;
        var htmlBody = rs.GetValue<string>("body_html") ?? string.Empty;
        var fromUser = rs.GetValue<string>("from_user") ?? string.Empty;
        var queryString = rs.GetValue<string>("query_string") ?? string.Empty;
        var target = rs.GetValue<string>("target");
        var alternateIdentity = rs.GetValue<string?>("alternate_identity");
        return new WorkflowEmailInfo(subject, plainBody, htmlBody, fromUser, queryString, target, alternateIdentity);
      });
    }
  }
}
