using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting
{
  /// <summary>
  /// Represents a handler for updating activity assignment voting weight and comments.
  /// </summary>
  internal sealed class UpdateVotingWeightAndCloseAssignmentHandler : IActionHandler<UpdateVotingWeightAndCloseAssignment>
  {
    #region private protected members

    /// <summary>
    /// Represents the database.
    /// </summary>
    private readonly IDatabase _db;

    /// <summary>
    /// Represents an instance of <typeparamref name="ILogonUserInfo"/> used to retrieve information about the user
    /// currently logged on to the Innovator server.
    /// </summary>
    private readonly ILogonUserInfo _logonUserInfo;

    #endregion


    #region Constructors

    public UpdateVotingWeightAndCloseAssignmentHandler(
      IDatabase db,
      ILogonUserInfo logonUserInfo)
    {
      _db = db;
      _logonUserInfo = logonUserInfo;
    }

    #endregion Constructors

    #region public methods

    /// <summary>
    /// Closes the assignment as of the current UTC time, recorded as closed by the logged-on user,
    /// and stores the path, comments and weight. It leaves is_disabled as false so the row still
    /// counts.
    /// </summary>
    public void Invoke(UpdateVotingWeightAndCloseAssignment action)
    {
      var dbInn = _db.InnDatabase;
      var activityAssignmentTableName = dbInn.GetTableName("ACTIVITY_ASSIGNMENT");
      var sql = " UPDATE " + activityAssignmentTableName +
                "    SET [voting_weight]=@voting_weight, " +
                "        [closed_on]=@utcNow, " +
                "        [closed_by]=@closed_by, " +
                "        [is_disabled]=@is_disabled, " +
                "        [path]=@path, " +
                "        [comments]=@comments" +
                "  WHERE [id]=@id";

      var parms = new InnovatorDBCommandParameterCollection();
      // The value is the number, bound as a Float parameter.
      // How that value is converted is up to the database layer.
      parms.Add("@voting_weight", InnovatorDataType.Float, action.VotingWeight);
      parms.Add("@utcNow", InnovatorDataType.Date, System.DateTime.UtcNow);
      parms.Add("@closed_by", InnovatorDataType.String, _logonUserInfo.ArasUserId);
      parms.Add("@id", InnovatorDataType.String, action.AssignmentId);
      parms.Add("@path", InnovatorDataType.Text, action.PathToComplete);
      parms.Add("@comments", InnovatorDataType.Text, action.Comments);

      parms.Add("@is_disabled", InnovatorDataType.Boolean, "0");

      // Only the row with the given id is changed, and no affected-row count is checked.
      dbInn.ExecuteSQL(sql, parms);
    }

    #endregion public methods
  }
}
