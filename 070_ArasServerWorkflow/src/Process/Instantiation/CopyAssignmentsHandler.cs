/*
 * Copies the assignment templates of the source activities onto their cloned activities. It loads
 * the team's identities once and queries the assignment templates for every activity id in the
 * dictionary. It then walks the result row by row, resolving each row's related identity through
 * the identity cache. Team identities go to one action together with the team list; any other
 * identity is copied directly by a second action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments.DataAccess;
using Aras.Server.Workflow.Process.Instantiation.Assignments;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class CopyAssignmentsHandler : IActionHandler<CopyAssignments>
{
  private readonly ICacheTeam _cacheTeam;
  private readonly IActionProcessor _actionProcessor;
  private readonly ICacheIdentity _cacheIdentity;

  public CopyAssignmentsHandler(
    ICacheTeam cacheTeam,
    IActionProcessor actionProcessor,
    ICacheIdentity cacheIdentity)
  {
    _cacheTeam = cacheTeam;
    _actionProcessor = actionProcessor;
    _cacheIdentity = cacheIdentity;
  }
  
  public void Invoke(CopyAssignments action)
  {
    Dictionary<string, System.Xml.XmlElement> act_dict = action.ActivitiesDictionary;
    // Loaded once before the loop and passed to every row whose related identity is a team.
    TeamIdentitiesList team_list = _cacheTeam.GetTeamIdentities(action.TeamId);

    IInnovatorDataSet rs_assignment = _actionProcessor.Process<IInnovatorDataSet>(
      new GetActivityAssignmentsTemplatesDataSet(
        act_dict.Keys.ToArray()));

    // Runs RowsNumber times. cnt starts at 1 and serves only as a multiplier, while the data set's
    // own cursor, advanced by MoveNext at the end of each pass, selects the row.
    for(
      int cnt = 1;
      cnt <= rs_assignment.RowsNumber;
      cnt++)
    {
      int order = Convert.ToInt32(rs_assignment["sort_order", 0]);
      string related_id = rs_assignment.GetValue<string>("related_id");
      System.Xml.XmlElement act_root = act_dict[rs_assignment.GetValue<string>("source_id")];
      IdentityInfo rs_related_info = _cacheIdentity.GetIdentityInfo(
        CriteriaType.Id,
        related_id,
        true);

      if(rs_related_info.IsTeam)
      {
        // The team branch receives cnt * order instead of order; for example, the third row (cnt
        // 3) with order 128 passes 384.
        _actionProcessor.Process(
          new CreateActivityAssignmentCopyForTeam(
            rs_related_info.Name,
            team_list,
            act_root,
            rs_assignment,
            related_id,
            cnt * order));
      }
      else
      {
        _actionProcessor.Process(
          new CreateActivityAssignmentCopy(
            act_root,
            related_id,
            order,
            rs_assignment));
      }

      rs_assignment.MoveNext();
    }
  }
}
