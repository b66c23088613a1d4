/*
 * Lists the related ids of an identity's membership rows by walking the data set returned from a
 * dispatched query.
 */
using System.Collections.Generic;
using Aras.Mediator;

using SvrCoreAbstractionsInternal = Aras.Server.Core.Abstractions.Internal;
using EvaluationDelegation = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Adding.Identities
{
  internal sealed class GetIdentityMembershipsHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding.Identities.GetIdentityMemberships, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;
    
    public GetIdentityMembershipsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Being an iterator, this method runs nothing until the result is enumerated: the query is
    /// dispatched on the first MoveNext. Each related_id is yielded before the data set advances,
    /// and enumerating the result twice runs the query twice.
    /// </summary>
    public IEnumerable<string> Invoke(EvaluationDelegation.Assignments.Adding.Identities.GetIdentityMemberships action)
    {
      SvrCoreAbstractionsInternal.IInnovatorDataSet membersRs = _actionProcessor.Process(new global::Aras.Server.Workflow.Abstractions.Internal.Activities.Delegation.Assignments.Identities.DataAccess.GetIdentityMembershipsDataSet(action.IdentityId));
      while (!membersRs.Eof)
      {
        yield return membersRs.GetValue<string>("related_id");
        membersRs.MoveNext();
      }
    }
  }
}
