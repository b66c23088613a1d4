/*
 * Lists the ids of an identity's members by reading the related_id column of the member record set
 * for that identity.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities.DataAccess;
using Aras.Mediator;

namespace Aras.Server.Workflow.Activities.Activation.Assignments.Creation.Identities
{
  [ActionHandler]
  internal sealed class GetIdentityMembersIdsHandler
    : IActionHandler<GetIdentityMembersIds, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetIdentityMembersIdsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<string> Invoke(GetIdentityMembersIds action)
    {
      var rs = _actionProcessor.Process(new GetIdentityMembersIdsDataSet(action.IdentityId));
      // An empty record set yields null rather than an empty sequence, and callers test for null;
      // otherwise the result is a lazy projection, so rows are read only when it is enumerated.
      if (rs.Eof)
        return null;
      else
        return rs.Enumerate().Select(rs => rs.GetValue<string>("related_id"));
    }
  }
}
