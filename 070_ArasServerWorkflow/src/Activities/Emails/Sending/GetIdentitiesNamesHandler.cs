/*
 * Looks up the names of the identities that should receive a transformed email and returns them as
 * a sequence of strings.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Emails.Sending
{
  internal sealed class GetIdentitiesNamesHandler : IActionHandler<GetIdentitiesNames, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetIdentitiesNamesHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<string> Invoke(GetIdentitiesNames action)
    {
      var rs = _actionProcessor.Process(new GetIdentityNamesDataSet(action.EventArgs, action.Email));
      // A null data set becomes an empty sequence, so callers can loop over the result without a
      // null check.
      if (rs == null)
        return Enumerable.Empty<string>();
      // The projection is lazy, and each row contributes its name column.
      return rs.Enumerate().Select(rs => rs.GetValue<string>("name"));
    }
  }
}
